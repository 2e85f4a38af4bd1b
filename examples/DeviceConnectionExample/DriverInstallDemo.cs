/*
 * Runs the driver installer task once for each setup step of a package built in a temp folder: an
 * INF, two MSI steps with different flags, and a shell-script installer. It then installs the MSI
 * again after telling the driver store that the next install needs a reboot, and prints the
 * store's records. It also places a compact driver zip beside the executable. The script writes
 * its arguments to installed.txt, and the run reads that file to show what the installer was
 * given.
 */
using System;
using System.IO;
using System.IO.Compression;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Connection.Config;
using ZALRELIN.Device.Connection.ToolTask;

namespace DeviceConnectionExample
{
    /// <summary>
    /// Installs each kind of driver setup step through the driver tool stand-ins.
    /// </summary>
    public static class DriverInstallDemo
    {
        public const string DeviceId = @"USB\VID_18D1&PID_4EE7\PIXEL0001";

        /// <summary>
        /// A driver package in a new folder: an INF, an MSI and an installer script that writes its
        /// arguments to installed.txt and exits with the code given.
        /// </summary>
        public static USBDriverInfo CreatePackage(string folder, int installerExitCode, params DriverSetupStep[] steps)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "android_winusb.inf"), "[Version]");
            File.WriteAllText(Path.Combine(folder, "adb_driver.msi"), "");
            string script = Path.Combine(folder, "install.sh");
            // The script echoes all its arguments into installed.txt beside itself and exits with
            // installerExitCode. Run passes 0.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/installed.txt\"\nexit " + installerExitCode + "\n");
            // Owner read, write and execute bits, so that the script can be started as a program.
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // The package path points to package.zip in the folder, and the location is given as
            // local.
            return new USBDriverInfo(1, 0x18D1, 0x4EE7, "Google USB Driver", Path.Combine(folder, "package.zip"),
                DriverLocation.Local, 0, 3, steps);
        }

        /// <summary>
        /// Puts a compact driver archive beside the program, as its installer would.
        /// </summary>
        public static string PlaceCompactDriver()
        {
            string zip = Path.Combine(Path.GetDirectoryName(Syromex.Forms.SimpleApplication.ExecutablePath), Consts.CompactDriverZipName);
            string content = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(content);
            File.WriteAllText(Path.Combine(content, "usb.inf"), "[Version]");
            // File.Delete does nothing when the file is absent. Without it, CreateFromDirectory
            // would throw when a zip is left from an earlier run.
            File.Delete(zip);
            ZipFile.CreateFromDirectory(content, zip);
            // The content folder only served to build the zip and is removed with its file.
            Directory.Delete(content, true);
            return zip;
        }

        public static bool Install(USBDriverInfo info, DriverSetupStep step, out bool needReboot)
        {
            // Start runs the task; WaitDone blocks until it ends, and NeedReboot is read only
            // after that.
            DriverInstallerTask task = new DriverInstallerTask(info, step, IntPtr.Zero, DeviceId, DriverDBPlatform.Android);
            task.Start();
            bool result = task.WaitDone();
            needReboot = task.NeedReboot;
            return result;
        }

        public static void Run()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DeviceConnectionExample", Guid.NewGuid().ToString("N"));
            DriverSetupStep inf = new DriverSetupStep(1, 0, "android_winusb.inf", "-i", false);
            DriverSetupStep msi = new DriverSetupStep(1, 1, "adb_driver.msi", "", false, false, false, false);
            DriverSetupStep preinstall = new DriverSetupStep(1, 2, "adb_driver.msi", "", false, false, true, false);
            DriverSetupStep installer = new DriverSetupStep(1, 3, "install.sh", "/S /quiet", false);
            // The four steps carry priorities 0 to 3, and the loop below installs them in the
            // order SetupSteps gives.
            USBDriverInfo info = CreatePackage(folder, 0, inf, msi, preinstall, installer);
            Console.WriteLine("  compact driver beside the program: {0}", PlaceCompactDriver());

            foreach (DriverSetupStep step in info.SetupSteps)
            {
                bool needReboot;
                bool result = Install(info, step, out needReboot);
                Console.WriteLine("  install {0}: result {1}, reboot {2}", step.DriverFileName, result, needReboot);
            }
            // Only install.sh writes this file. With the arguments "/S /quiet", echo writes
            // exactly that text, which Trim cleans of its trailing newline.
            Console.WriteLine("  the installer got: {0}", File.ReadAllText(Path.Combine(folder, "installed.txt")).Trim());

            // Set just before the second MSI install, so that its needReboot output shows the
            // store's answer.
            DriverStore.NextInstallNeedsReboot = true;
            bool reboot;
            bool rebootResult = Install(info, msi, out reboot);
            Console.WriteLine("  install {0} that needs a reboot: result {1}, reboot {2}", msi.DriverFileName, rebootResult, reboot);

            foreach (string record in DriverStore.Records)
            {
                Console.WriteLine("  driver store: {0}", record);
            }
        }
    }
}

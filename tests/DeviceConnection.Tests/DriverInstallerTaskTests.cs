using System;
using System.IO;
using System.Linq;
using DeviceConnectionExample;
using Xunit;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Connection.ToolTask;

namespace DeviceConnection.Tests
{
    public class DriverInstallerTaskTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DeviceConnection.Tests", Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string[] NewRecords(Action install)
        {
            // Records from earlier tests stay in the store, so only those past this count belong
            // to the install.
            int before = DriverStore.Records.Length;
            install();
            return DriverStore.Records.Skip(before).ToArray();
        }

        private bool Install(DriverSetupStep step, int installerExitCode = 0)
        {
            bool needReboot;
            // The reboot flag is dropped here; DirectInstallReportingRestart checks it.
            return DriverInstallDemo.Install(DriverInstallDemo.CreatePackage(folder, installerExitCode, step), step, out needReboot);
        }

        [Fact]
        public void InfStep_IsAddedToTheDriverStoreWithMissingFlags()
        {
            string inf = Path.Combine(folder, "android_winusb.inf");

            // Only -i is given, so -n, -v and -l are appended in that order. In the next case -V
            // counts as -v, so no -v is added there.
            Assert.Equal(new[] { "add-driver " + inf + " -i -n -v -l" },
                NewRecords(() => Assert.True(Install(new DriverSetupStep(1, 0, "android_winusb.inf", "-i", false)))));
            // A flag already there is kept once; one at the very start, with no space before it, is not seen.
            Assert.Equal(new[] { "add-driver " + inf + " -n -x -V -n -l" },
                NewRecords(() => Assert.True(Install(new DriverSetupStep(1, 0, "android_winusb.inf", "-n -x -V", false)))));
            Assert.False(Install(new DriverSetupStep(1, 0, "missing.inf", "", false)));
        }

        [Fact]
        public void MsiStep_InstallsDirectlyOrStages()
        {
            string msi = Path.Combine(folder, "adb_driver.msi");

            // ForceInstall makes the direct install carry the package's hardware id and the force
            // flag.
            Assert.Equal(new[] { "install " + msi + @" for USB\VID_18D1&PID_4EE7 force" },
                NewRecords(() => Assert.True(Install(new DriverSetupStep(1, 0, "adb_driver.msi", "", false) { ForceInstall = true }))));
            // With these constructor flags the MSI is staged in the store instead of being
            // installed to a device.
            Assert.Equal(new[] { "preinstall " + msi },
                NewRecords(() => Assert.True(Install(new DriverSetupStep(1, 0, "adb_driver.msi", "", false, false, true, false)))));
        }

        [Fact]
        public void DirectInstallReportingRestart_SetsNeedReboot()
        {
            DriverSetupStep step = new DriverSetupStep(1, 0, "adb_driver.msi", "", false);
            USBDriverInfo info = DriverInstallDemo.CreatePackage(folder, 0, step);
            // The store then answers 1 for the next direct install only and clears the flag. So
            // the first Install fails with needReboot set and the second succeeds.
            DriverStore.NextInstallNeedsReboot = true;
            bool needReboot;

            Assert.False(DriverInstallDemo.Install(info, step, out needReboot));
            Assert.True(needReboot);
            Assert.True(DriverInstallDemo.Install(info, step, out needReboot));
            Assert.False(needReboot);
        }

        [Fact]
        public void OtherStep_RunsTheInstallerAndFollowsItsExitCode()
        {
            DriverSetupStep step = new DriverSetupStep(1, 0, "install.sh", "/S /quiet", false);

            Assert.True(Install(step));
            // The installer writes its arguments to installed.txt, showing they are passed as
            // given; Trim drops any line end after them.
            Assert.Equal("/S /quiet", File.ReadAllText(Path.Combine(folder, "installed.txt")).Trim());
            // An exit code of 3 makes the same step fail.
            Assert.False(Install(step, 3));
        }

        [Fact]
        public void CompactDriver_IsExtractedOnce()
        {
            string zip = DriverInstallDemo.PlaceCompactDriver();
            string extracted = Path.Combine(Path.GetDirectoryName(zip), Path.GetFileNameWithoutExtension(zip));
            DriverSetupStep step = new DriverSetupStep(1, 0, "adb_driver.msi", "", false);
            try
            {
                Assert.True(Install(step));
                Assert.True(File.Exists(Path.Combine(extracted, "usb.inf")));
                Directory.Delete(extracted, true);
                Assert.True(Install(step));
                // Although the folder was deleted, the second install is expected not to extract
                // the archive again.
                Assert.False(Directory.Exists(extracted));
            }
            finally
            {
                // Dispose removes only the test folder, so the archive placed by
                // PlaceCompactDriver is removed here even when an assertion fails.
                File.Delete(zip);
            }
        }
    }
}

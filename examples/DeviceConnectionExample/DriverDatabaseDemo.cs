/*
 * Exercises the driver manager against a throwaway folder and a local HTTP server. Configure has
 * to run first: it points every driver path and URL there and seeds a version 1.0 database. Run
 * then serves a 2.0 database to the update check and waits for the switch. It queries devices,
 * drivers, vendors and models from the new database, writes device history and a driver start
 * step, and sends an unknown device to the server. Work the library does in the background is
 * awaited only by polling with WaitFor.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Info;
using ZALRELIN.Stubs;

namespace DeviceConnectionExample
{
    /// <summary>
    /// The driver database jobs, on a small database in a folder of its own, against the driver
    /// server stand-in.
    /// </summary>
    public static class DriverDatabaseDemo
    {
        /// <summary>
        /// Points the driver settings at a new folder and at the server.
        /// </summary>
        public static void Configure(string folder, LocalServer server)
        {
            DriversConfig drivers = BaseConfig.Instance.Drivers;
            // Everything goes under the given folder, so a run reads and writes nothing of the
            // machine's usual driver settings.
            BaseConfig.MyAppDataPath = folder;
            drivers.DriversPath = Path.Combine(folder, "Drivers");
            drivers.DriverDbPath = Path.Combine(drivers.DriversPath, "driver.db");
            // The old and current database paths name the same file.
            drivers.OldDriverDbPath = drivers.DriverDbPath;
            drivers.TempDriverDbPath = Path.Combine(drivers.DriversPath, "temp", "driver.db");
            drivers.DeviceHistoryPath = Path.Combine(folder, "device_history.db");
            drivers.DriverVersionURL = server.Url("driver/version");
            drivers.DriversDBUrl = server.Url("driver/db");
            drivers.UploadNewDeviceInfoUrl = server.Url("device/new");
            drivers.SendUnknownDeviceUrl = server.Url("device/unknown");
            Directory.CreateDirectory(drivers.DriversPath);
            // The database the first printout reports, at version 1.0.
            SampleDriverDatabase.Create(drivers.DriverDbPath, "1.0");
        }

        public static void Run()
        {
            // A new GUID-named folder on each run, so databases and history from earlier runs are
            // not picked up.
            string folder = Path.Combine(Path.GetTempPath(), "DeviceConnectionExample", Guid.NewGuid().ToString("N"));
            using (LocalServer server = new LocalServer())
            {
                Configure(folder, server);
                Console.WriteLine("  driver database {0}, version {1}", BaseConfig.Instance.Drivers.DriverDbPath,
                    USBDriverManager.DriverDBVersion);
                // The program checks the server once: a newer database there is downloaded and used.
                string newDb = Path.Combine(folder, "driver-2.0.db");
                SampleDriverDatabase.Create(newDb, "2.0");
                // The version string and the database bytes go on the two URLs Configure set. The
                // update check compares the served version with the local one and fetches the
                // database from the second URL.
                server.Serve("driver/version", "2.0");
                server.Serve("driver/db", File.ReadAllBytes(newDb));
                USBDriverManager.CheckUpdateDriverDB();
                // The update finishes in the background; this waits up to ten seconds for the
                // version to read 2.0, and the next line prints whatever it is by then.
                WaitFor(() => USBDriverManager.DriverDBVersion == "2.0");
                Console.WriteLine("  CheckUpdateDriverDB: version now {0}", USBDriverManager.DriverDBVersion);

                DeviceNodeInfo pixelNode = new DeviceNodeInfo(@"USB\VID_18D1&PID_4EE7\PIXEL0001");
                USBDeviceBaseInfo pixel = USBDriverManager.GetDeviceInfo(pixelNode);
                Console.WriteLine("  GetDeviceInfo {0}: {1} {2}, {3}", pixelNode.Id, pixel.Manufacturer, pixel.Model, pixel.OSPlatform);
                Print("GetGeneralDriverInfo", USBDriverManager.GetGeneralDriverInfo(pixel, DeviceConnectPrepareStatus.None));
                // AllOk with the DriverOk bit masked out describes a device that lacks only its
                // drivers. The sample rows give vendor 1004 two drivers, with priorities 0 and 1.
                Print("GetDriverInfo 1004:0000 missing drivers",
                    USBDriverManager.GetDriverInfo(0x1004, 0, DeviceConnectPrepareStatus.AllOk & ~DeviceConnectPrepareStatus.DriverOk));
                Console.WriteLine("  GetVenderDriverUrl 18D1: {0}", USBDriverManager.GetVenderDriverUrl(0x18D1));
                DeviceBaseInfo byModel = USBDriverManager.FindDeviceInfoByModel("Samsung", "Galaxy Note");
                Console.WriteLine("  FindDeviceInfoByModel Galaxy Note: {0} {1}", byModel.Manufacturer, byModel.Model);
                Console.WriteLine("  GetManufacturers: {0}", Join(USBDriverManager.GetManufacturers()));
                Console.WriteLine("  GetPhoneModels: {0}", Join(USBDriverManager.GetPhoneModels()));

                // The history database has to exist before SaveDeviceHistory writes to it.
                USBDriverManager.CreateDeviceHistoryDataBase();
                DeviceNodeInfo htcNode = new DeviceNodeInfo(@"USB\VID_0BB4&PID_0C02\HTC0001");
                USBDriverManager.SaveDeviceHistory(new USBDeviceBaseInfo(htcNode, "HTC One", "HTC", "", "One",
                    AndroidOSPlatform.Android, "", "", false));
                // Vendor 0BB4 has no row in the sample driver_device rows; the printout shows what
                // GetDeviceInfo returns once the history entry is saved.
                USBDeviceBaseInfo htc = USBDriverManager.GetDeviceInfo(htcNode);
                Console.WriteLine("  history: {0} {1}; unknown-platform device in history: {2}", htc.Manufacturer, htc.Model,
                    USBDriverManager.IsDeviceExistsInHistory(htc));
                // Set, read back and then deleted under driver id "1", so nothing of it is left
                // behind in the database.
                USBDriverManager.SetDriverStartStep("1", 2);
                Console.WriteLine("  driver 1 starts at step {0}", USBDriverManager.GetDriverStartStep("1"));
                USBDriverManager.DeleteDriverStartStep("1");

                DeviceNodeInfo motoNode = new DeviceNodeInfo(@"USB\VID_22B8&PID_2E76\MOTO0001");
                // The earlier id has the same serial but another PID. The sample data has a
                // vid_icon_mapping row for vendor 22B8 but no driver_device row for it.
                motoNode.OldIds = new string[] { @"USB\VID_22B8&PID_2E82\MOTO0001" };
                USBDeviceBaseInfo moto = USBDriverManager.GetDeviceInfo(motoNode);
                Console.WriteLine("  unknown device: {0}, unknown {1}", moto.Manufacturer, moto.IsUnknown);
                USBDriverManager.UploadNewDeviceInfo(moto);
                Console.WriteLine("  SendUnknownDeviceInfo: {0}", USBDriverManager.SendUnknownDeviceInfo(moto, "", "made up", true));
                // Waits up to ten seconds for the two device uploads before listing every request
                // the server received.
                WaitFor(() => server.Received.Length >= 2);

                foreach (ReceivedRequest request in server.Received)
                {
                    Console.WriteLine("  server got {0} {1} {2}", request.Method, request.Path, request.Body);
                }
            }
        }

        /// <summary>
        /// Prints a driver's id, name and URL, then one line for each of its setup steps, in the
        /// order SetupSteps gives them.
        /// </summary>
        private static void Print(string name, USBDriverInfo info)
        {
            Console.WriteLine("  {0}: driver {1} '{2}' at {3}", name, info.DriverId, info.Name, info.DriverUrl);
            foreach (DriverSetupStep step in info.SetupSteps)
            {
                Console.WriteLine("    step {0}: {1} {2}", step.Step, step.DriverFileName, step.DriverArgs);
            }
        }

        private static string Join(DataTable table)
        {
            string[] values = new string[table.Rows.Count];
            for (int i = 0; i < values.Length; i++)
            {
                // Only the first column of each row is kept; the other columns are dropped.
                values[i] = table.Rows[i][0].ToString();
            }
            return String.Join(", ", values);
        }

        /// <summary>
        /// Waits up to ten seconds for what runs in the background; whether it is done.
        /// </summary>
        public static bool WaitFor(Func<bool> done)
        {
            // At most 100 checks with 100 ms sleeps, about ten seconds. The final check after the
            // loop lets a condition that became true during the last sleep still return true. On
            // timeout it returns false rather than throwing.
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            return done();
        }
    }
}

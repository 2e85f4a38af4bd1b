/*
 * Tests the static USBDriverManager against a sample driver database and a LocalServer stub. The
 * constructor uses DriverDatabaseDemo.Configure to point the settings at a new temporary folder
 * and at the server, and turns automatic database updates off. Dispose stops the server and
 * deletes the folder. The tests cover device and driver lookups, local driver files, the device
 * history database, reports posted to the server, and the version check that downloads a newer
 * database. drivers is the shared BaseConfig.Instance.Drivers object, so a setting one test
 * changes stays changed until the next constructor resets it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DeviceConnectionExample;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Info;
using ZALRELIN.Stubs;

namespace DeviceConnection.Tests
{
    public class USBDriverManagerTests : IDisposable
    {
        /// <summary>
        /// A new GUID folder for each test instance keeps the files one test writes, such as local
        /// driver files, away from the others.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DeviceConnection.Tests", Guid.NewGuid().ToString("N"));
        private readonly LocalServer server = new LocalServer();
        private readonly DriversConfig drivers = BaseConfig.Instance.Drivers;

        public USBDriverManagerTests()
        {
            DriverDatabaseDemo.Configure(folder, server);
            // Off by default; only the update test turns it on, and because the setting is shared
            // every constructor turns it off again.
            drivers.AutoUpdateDriverDB = false;
        }

        public void Dispose()
        {
            server.Dispose();
            // The recursive delete removes the history database and the driver files that the
            // tests wrote.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Keeps the maker and model fixed, so cases differ only in id and platform.
        /// </summary>
        private static USBDeviceBaseInfo Device(string id, AndroidOSPlatform platform)
        {
            return new USBDeviceBaseInfo(new DeviceNodeInfo(id), "", "Maker", "", "Model", platform, "", "", false);
        }

        [Fact]
        public void GetDeviceInfo_ByIdAndByNode_ReadsDriverDatabase()
        {
            // A device can be looked up either from its id string or from a node; both answers
            // come from the sample database.
            USBDeviceBaseInfo byId = USBDriverManager.GetDeviceInfo(@"USB\VID_04E8&PID_6860\S21");
            USBDeviceBaseInfo byNode = USBDriverManager.GetDeviceInfo(new DeviceNodeInfo(@"USB\VID_18D1&PID_4EE7\P7"));

            Assert.Equal(new[] { "Samsung", "Galaxy S21", "Samsung Galaxy S21" }, new[] { byId.Manufacturer, byId.Model, byId.DisplayName });
            // OSPlatform holds a MobilePlatformID, so the expected enum value is cast before the
            // comparison.
            Assert.Equal((MobilePlatformID)AndroidOSPlatform.Samsung, byId.OSPlatform);
            Assert.Equal("Pixel 7", byNode.Model);
            Assert.Equal(MobilePlatformID.Android, byNode.OSPlatform);
            Assert.False(byNode.IsUnknown);
            // An empty id gives null, not an unknown-device entry.
            Assert.Null(USBDriverManager.GetDeviceInfo(""));
        }

        [Fact]
        public void GetDriverInfo_ChoosesByPrepareStatusThenByPid()
        {
            // Each status clears one flag from AllOk, so the lookup sees exactly which prepare
            // part is missing.
            DeviceConnectPrepareStatus noDriver = DeviceConnectPrepareStatus.AllOk & ~DeviceConnectPrepareStatus.DriverOk;
            DeviceConnectPrepareStatus noService = DeviceConnectPrepareStatus.AllOk & ~DeviceConnectPrepareStatus.ServiceOk;

            // For the same vendor and product, a missing driver picks driver 3 and a missing
            // service picks driver 2.
            Assert.Equal(3, USBDriverManager.GetDriverInfo(0x1004, 0x633E, noDriver).DriverId);
            Assert.Equal(2, USBDriverManager.GetDriverInfo(0x1004, 0x633E, noService).DriverId);
            USBDriverInfo google = USBDriverManager.GetDriverInfo(0x18D1, 0x4EE7, DeviceConnectPrepareStatus.None);
            Assert.Equal(1, google.DriverId);
            // Driver 1 has two setup steps, and only the second is marked as the last step.
            Assert.Equal(new[] { false, true }, google.SetupSteps.Select(s => s.IsLastStep));
            // A product unknown under a known vendor gives null, and so does an unknown vendor.
            Assert.Null(USBDriverManager.GetDriverInfo(0x18D1, 0x0001, DeviceConnectPrepareStatus.None));
            Assert.Null(USBDriverManager.GetDriverInfo(0x1234, 0x0001, DeviceConnectPrepareStatus.None));
        }

        [Fact]
        public void GetGeneralDriverInfo_FollowsPlatform()
        {
            USBDeviceBaseInfo android = Device(@"USB\VID_18D1&PID_4EE7\P7", AndroidOSPlatform.Android);
            Assert.Equal(1, USBDriverManager.GetGeneralDriverInfo(android, DeviceConnectPrepareStatus.None).DriverId);

            // A driver kept locally for the platform comes first.
            File.WriteAllText(Path.Combine(drivers.DriversPath, @"ios_usb\driver_ios.inf"), "");
            USBDriverInfo local = USBDriverManager.GetGeneralDriverInfo(android, DeviceConnectPrepareStatus.None);
            // With that file present, the general driver for the Android device is the local one,
            // and its only step names InstallUsbDriver.exe.
            Assert.Equal(DriverLocation.Local, local.Location);
            Assert.Equal(new[] { "InstallUsbDriver.exe" }, local.SetupSteps.Select(s => s.DriverFileName));

            USBDeviceBaseInfo iPhone = Device(@"USB\VID_05AC&PID_12A8\I1", AndroidOSPlatform.IOS);
            // The IOS device gets no general driver until driver_androidusb.zip exists; after
            // that, its first step names InstDrv.inf.
            Assert.Null(USBDriverManager.GetGeneralDriverInfo(iPhone, DeviceConnectPrepareStatus.None));
            File.WriteAllText(Path.Combine(drivers.DriversPath, "driver_androidusb.zip"), "");
            Assert.Contains("InstDrv.inf", USBDriverManager.GetGeneralDriverInfo(iPhone, DeviceConnectPrepareStatus.None).SetupSteps[0].DriverFileName);

            // Other platforms go to the database alone.
            USBDeviceBaseInfo other = Device(@"USB\VID_18D1&PID_4EE7\P7", AndroidOSPlatform.BlackBerry);
            // This device has the same ids as the first one, so the database gives driver 1 even
            // though local files now exist.
            Assert.Equal(1, USBDriverManager.GetGeneralDriverInfo(other, DeviceConnectPrepareStatus.None).DriverId);
        }

        [Fact]
        public void Lookups_ReadDriverDatabase()
        {
            Assert.Equal("drivers/google_usb.zip", USBDriverManager.GetVenderDriverUrl(0x18D1));
            // An unknown vendor gives an empty string, not null.
            Assert.Equal("", USBDriverManager.GetVenderDriverUrl(0x1234));
            Assert.Equal("Pixel 7", USBDriverManager.FindDeviceInfoByModel("Google", "Pixel 7").Model);
            // The model lookup may return another entry of the same maker than the one named, and
            // it also matches a name that only contains a stored model.
            Assert.Equal("Galaxy S21", USBDriverManager.FindDeviceInfoByModel("Samsung", "Galaxy Note").Model);
            Assert.Equal("Galaxy S21", USBDriverManager.FindDeviceInfoByModel("Samsung", "SM-Galaxy S21-X").Model);
            // Column reads the first column, so each table is checked as a list of names in the
            // order shown.
            Assert.Equal(new[] { "Google", "Samsung" }, Column(USBDriverManager.GetManufacturers()));
            Assert.Equal(new[] { "Galaxy Note", "Galaxy S21", "Pixel 7" }, Column(USBDriverManager.GetPhoneModels()));
        }

        private static string[] Column(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
        }

        [Fact]
        public void DeviceHistory_IsCreatedSavedAndReadBack()
        {
            // The history database is created at DeviceHistoryPath, which lies inside the
            // temporary folder.
            USBDriverManager.CreateDeviceHistoryDataBase();
            Assert.True(File.Exists(drivers.DeviceHistoryPath));

            DeviceNodeInfo node = new DeviceNodeInfo(@"USB\VID_0BB4&PID_0C02\HTC1");
            USBDriverManager.SaveDeviceHistory(new USBDeviceBaseInfo(node, "", "HTC", "", "One", AndroidOSPlatform.Android, "", "", false));
            // The same node is saved twice, and GetDeviceInfo then returns the later maker and
            // model.
            USBDriverManager.SaveDeviceHistory(new USBDeviceBaseInfo(node, "", "HTC", "", "One M8", AndroidOSPlatform.Android, "", "", false));
            USBDeviceBaseInfo saved = USBDriverManager.GetDeviceInfo(node);
            Assert.Equal(new[] { "HTC", "One M8" }, new[] { saved.Manufacturer, saved.Model });
            Assert.False(USBDriverManager.IsDeviceExistsInHistory(saved));

            // A device saved with no known platform is in the history, but is not read back from it.
            USBDeviceBaseInfo unknown = Device(@"USB\VID_1234&PID_0001\X1", AndroidOSPlatform.UnKnown);
            USBDriverManager.SaveDeviceHistory(unknown);
            Assert.True(USBDriverManager.IsDeviceExistsInHistory(unknown));
            Assert.True(USBDriverManager.GetDeviceInfo((DeviceNodeInfo)unknown.DeviceNode).IsUnknown);
        }

        [Fact]
        public void DeviceReports_ReachTheServer()
        {
            DeviceNodeInfo node = new DeviceNodeInfo(@"USB\VID_22B8&PID_2E76\REPORT1");
            // OldIds gives the node an earlier id, and the upload body below carries the vendor
            // and product from that id in lower-case hex.
            node.OldIds = new[] { @"USB\VID_22B8&PID_2E82\REPORT1" };
            USBDeviceBaseInfo unknown = USBDriverManager.GetDeviceInfo(node);

            USBDriverManager.UploadNewDeviceInfo(unknown);
            // Called with true, the send is expected to return true while the server is up, and
            // false once the server is disposed.
            Assert.True(USBDriverManager.SendUnknownDeviceInfo(unknown, "a@b.c", "new phone", true));

            // The requests arrive asynchronously, so WaitFor polls until the server has both of
            // them.
            Assert.True(DriverDatabaseDemo.WaitFor(() => server.Received.Length == 2));
            ReceivedRequest upload = server.Received.Single(r => r.Path == "/device/new");
            Assert.Equal("VID=22b8&PID=2e82&Manufacturer=Motorola&Model=&OSPlatform=0", upload.Body);
            Assert.Contains("remark=new%20phone", server.Received.Single(r => r.Path == "/device/unknown").Body);
            // Sent in the background, the report keeps its email and comment.
            Assert.False(USBDriverManager.SendUnknownDeviceInfo(unknown, "d@e.f", "later", false));
            // The call with false returns false at once, but the report still arrives as the third
            // request, with its values URL-encoded.
            Assert.True(DriverDatabaseDemo.WaitFor(() => server.Received.Length == 3));
            Assert.Contains("email=d%40e.f&remark=later", server.Received[2].Body);

            server.Dispose();
            // With the server stopped, a send with true reports failure.
            Assert.False(USBDriverManager.SendUnknownDeviceInfo(unknown, "", "", true));
        }

        [Fact]
        public void CheckUpdateDriverDB_DownloadsOnlyANewerVersion()
        {
            // A sample database with version 2.0 is written out, and its bytes are served as
            // driver/db.
            string newDb = Path.Combine(folder, "new.db");
            SampleDriverDatabase.Create(newDb, "2.0");
            server.Serve("driver/db", File.ReadAllBytes(newDb));
            drivers.AutoUpdateDriverDB = true;

            server.Serve("driver/version", "1.0");
            // The server announces 1.0, the same as the local version, so driver/db is never
            // requested.
            CheckOnce();
            Assert.DoesNotContain(server.Received, r => r.Path == "/driver/db");
            Assert.Equal("1.0", USBDriverManager.DriverDBVersion);

            server.Serve("driver/version", "2.0");
            // 2.0 is newer, so the database is downloaded and DriverDBVersion changes to match it.
            CheckOnce();
            Assert.Equal("2.0", USBDriverManager.DriverDBVersion);
        }

        /// <summary>
        /// The manager checks the server once a process; the check is allowed again for the test.
        /// </summary>
        private static void CheckOnce()
        {
            // Both flags are private statics, so reflection finds them by name; renaming either
            // field breaks this helper.
            FieldInfo needCheck = typeof(USBDriverManager).GetField("needCheckUpdateDriverDB", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo updating = typeof(USBDriverManager).GetField("isUpdatingDriverDB", BindingFlags.NonPublic | BindingFlags.Static);
            // Clearing needCheckUpdateDriverDB is what lets CheckUpdateDriverDB run again, as the
            // summary says.
            needCheck.SetValue(null, false);
            USBDriverManager.CheckUpdateDriverDB();
            // The update runs in the background, so the helper waits until isUpdatingDriverDB goes
            // false before the version is read.
            Assert.True(DriverDatabaseDemo.WaitFor(() => !(bool)updating.GetValue(null)));
        }
    }
}

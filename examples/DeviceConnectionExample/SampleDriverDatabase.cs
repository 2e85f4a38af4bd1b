/*
 * Creates a driver database file from the DriverDB.sql schema the library reads, fills it with
 * fixed rows, and stamps it with the version given. The driver database demo builds its 1.0 and
 * 2.0 databases with it, so both hold the same rows and differ only in version.
 */
using System.Data.SQLite;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Connection;

namespace DeviceConnectionExample
{
    /// <summary>
    /// Builds a small driver database from the library's schema, with a few made-up rows.
    /// </summary>
    public static class SampleDriverDatabase
    {
        /// <summary>
        /// The setup-step rows refer to driver ids 1 and 3, and the product-data row ties "Galaxy
        /// Note" to device 2, which FindDeviceInfoByModel looks up. These statements run in the
        /// same batch, after the schema, so the tables and column names must exist in it as
        /// written.
        /// </summary>
        private const string Rows = @"
insert into driver (ID, device_pid, PID, Priority, DeviceResolveProcedure, LocalPath, DriverSign, CommonName) values
  (1, '18D1', '4EE7', 0, 0, 'google/android_winusb.inf', 0, 'Google USB Driver'),
  (2, '1004', '', 0, 4, 'lg/service.exe', 1, 'LG Service'),
  (3, '1004', '', 1, 9, 'lg/driver.msi', 1, 'LG Driver');
insert into driver_setup_step (driver_id, Priority, CmdOrFileName, CmdArguments, ForceInstall) values
  (1, 0, 'android_winusb.inf', '-i', 0),
  (1, 1, 'setup.exe', '/S', 1),
  (3, 0, 'driver.msi', '', 0);
insert into driver_download_url (VID, LocalPath) values ('18D1', 'drivers/google_usb.zip');
insert into driver_device (IDDriverDeviceList, VID, PID, Priority, Model, Manufacturer, device_display_name, AndroidOSPlatform, large_icon, OtherInfo, Catetory) values
  (1, '18D1', '4EE7', 0, 'Pixel 7', 'Google', 'Google Pixel 7', 1, 'pixel7.png', '', 'Phone'),
  (2, '04E8', '6860', 0, 'Galaxy S21', 'Samsung', 'Samsung Galaxy S21', 5, 's21.png', 'Galaxy S21', 'Phone');
insert into driver_product_data (FK_DevideID, ProductName, Category) values (2, 'Galaxy Note', 'Mobile Phone');
insert into vid_icon_mapping (VID, Manufacturer, large_icon, OtherInfo) values ('22B8', 'Motorola', 'moto_small.png', 'moto_large.png');
";

        public static void Create(string path, string version)
        {
            using (SqliteHelper helper = new SqliteHelper(path, "", false))
            {
                // One batch creates the schema and inserts the rows; the version goes in as a
                // separate statement.
                helper.ExecuteNonQuery(USBDriverManager.ReadSchema("DriverDB.sql") + Rows);
                // The version goes in as a parameter, so any text can be used as a version.
                helper.ExecuteNonQuery("insert into driver_version (version) values (@version)",
                    new SQLiteParameter("@version", version));
            }
        }
    }
}

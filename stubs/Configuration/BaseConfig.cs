// Stand-in for the application's configuration, which belongs to the program that hosts this
// library and can't be had here. Paths default to folders under the user's data folder, and the
// server addresses to this machine; the program (here: the example or a test) may set each one.
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Configuration
{
    public class BaseConfig
    {
        /// <summary>
        /// The address the server settings point at unless they are set
        /// </summary>
        public const string DefaultServerUrl = "http://localhost:8790/";

        private static string myAppDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZALRELIN");

        private static readonly BaseConfig instance = new BaseConfig();

        private readonly DriversConfig drivers = new DriversConfig();

        private string dataCollectUrl = DefaultServerUrl + "collect/";

        public static BaseConfig Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The application's data folder
        /// </summary>
        public static string MyAppDataPath
        {
            get { return myAppDataPath; }
            set { myAppDataPath = value; }
        }

        public DriversConfig Drivers
        {
            get { return drivers; }
        }

        /// <summary>
        /// Where collected data and logs are submitted; the table or kind is added to it
        /// </summary>
        public string DataCollectUrl
        {
            get { return dataCollectUrl; }
            set { dataCollectUrl = value; }
        }
    }

    /// <summary>
    /// Settings of the driver database and the driver server.
    /// </summary>
    public class DriversConfig
    {
        private readonly Dictionary<string, int> driverStartSteps = new Dictionary<string, int>();

        public DriversConfig()
        {
            string root = Path.Combine(BaseConfig.MyAppDataPath, "Drivers");
            DriversPath = root;
            DriverDbPath = Path.Combine(root, "driver.db");
            OldDriverDbPath = DriverDbPath;
            TempDriverDbPath = Path.Combine(root, "temp", "driver.db");
            DeviceHistoryPath = Path.Combine(BaseConfig.MyAppDataPath, "device_history.db");
            PassWord = String.Empty;
            AutoUpdateDriverDB = true;
            DriverVersionURL = BaseConfig.DefaultServerUrl + "driver/version";
            DriversDBUrl = BaseConfig.DefaultServerUrl + "driver/db";
            UploadNewDeviceInfoUrl = BaseConfig.DefaultServerUrl + "device/new";
            SendUnknownDeviceUrl = BaseConfig.DefaultServerUrl + "device/unknown";
            DriverDownloadUrl = BaseConfig.DefaultServerUrl + "driver/package/";
            CloudInstallUrl = BaseConfig.DefaultServerUrl + "driver/cloud";
            DriverDownloadEnabled = true;
            DriverZipPassword = String.Empty;
            DriverZipOldPassword = String.Empty;
        }

        public string DriversPath { get; set; }

        public string DriverDbPath { get; set; }

        /// <summary>
        /// Where an older installation kept the driver database
        /// </summary>
        public string OldDriverDbPath { get; set; }

        /// <summary>
        /// Where a downloaded driver database waits before it replaces the current one
        /// </summary>
        public string TempDriverDbPath { get; set; }

        public string DeviceHistoryPath { get; set; }

        public string PassWord { get; set; }

        public bool HistoryTableAltered { get; set; }

        public bool AutoUpdateDriverDB { get; set; }

        public string DriverVersionURL { get; set; }

        public string DriversDBUrl { get; set; }

        public string UploadNewDeviceInfoUrl { get; set; }

        public string SendUnknownDeviceUrl { get; set; }

        /// <summary>
        /// Where driver packages are downloaded from; the file name is added to it
        /// </summary>
        public string DriverDownloadUrl { get; set; }

        /// <summary>
        /// Where a device's drivers are asked to be installed from the cloud
        /// </summary>
        public string CloudInstallUrl { get; set; }

        /// <summary>
        /// Whether a driver update may download packages
        /// </summary>
        public bool DriverDownloadEnabled { get; set; }

        /// <summary>
        /// Whether a driver update may try the cloud install
        /// </summary>
        public bool CloudInstallEnabled { get; set; }

        /// <summary>
        /// The password of driver packages, and the one older packages have
        /// </summary>
        public string DriverZipPassword { get; set; }

        public string DriverZipOldPassword { get; set; }

        /// <summary>
        /// The setup step a driver's install goes on from; 0 when none is kept.
        /// </summary>
        public int GetDriverStartStep(string driverId)
        {
            lock (driverStartSteps)
            {
                int step;
                return driverStartSteps.TryGetValue(driverId, out step) ? step : 0;
            }
        }

        public void SetDriverStartStep(string driverId, int stepId)
        {
            lock (driverStartSteps)
            {
                driverStartSteps[driverId] = stepId;
            }
        }

        public void DeleteDriverStartStep(string driverId)
        {
            lock (driverStartSteps)
            {
                driverStartSteps.Remove(driverId);
            }
        }
    }
}

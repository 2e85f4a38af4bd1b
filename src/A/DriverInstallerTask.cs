using System;
using System.IO;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Driver;
using ZALRELIN.Utility;

namespace A
{
    public class DriverInstallerTask : AsyncTask
	{
        private USBDriverInfo _PackageInfo;
        private DriverSetupStep _StepInfo;
        private bool _NeedReboot;
        private nint _WindowHandle;
        private MobilePlatformID _Platform;
        private string _DeviceId;
        /// <summary>
        /// Static, so once the compact driver is extracted it is skipped for every later instance in
        /// this process.
        /// </summary>
        private static bool _CompactDriverExtracted;

        public DriverInstallerTask(USBDriverInfo packageInfo, 
            DriverSetupStep stepInfo, 
            nint windowHandle, 
            string deviceId, 
            MobilePlatformID platform) {

            this._StepInfo = stepInfo;

			this._PackageInfo = packageInfo;
			this._WindowHandle =windowHandle ;
			this._Platform = platform;
            this._DeviceId = deviceId;
        }

        protected override bool OnWork(object state)
        {
            bool success = true;
            FileInfo fileInfo = new FileInfo(this._StepInfo.DriverFileName);
            string extension = fileInfo.Extension.ToLower();
            // The driver file's extension, compared in lower case, picks the install method;
            // anything unmatched is run as a plain file.
            if (extension == FDB.I(68))
            {
                success = ProcessExeDriverInstaller(this._DeviceId);
            }
            else if (extension == FDB.I(2302))
            {
                success = ProcessInfDriverInstaller(this._DeviceId);
            }
            else
            {
                success = ProcessCommonExeInstaller(this._DeviceId);
            }
            
            return success;
        }

        /// <summary>
        /// 解压精简驱动, 一次连接后只需要解压一次
        /// </summary>
        void ExtractCompactDriver() {
            if (!_CompactDriverExtracted) {
                string driverZip = Path.Combine(Path.GetDirectoryName(Syromex.Forms.SimpleApplication.ExecutablePath),
                    FDB.I(2320));
                // When there is no archive beside the executable, the data folder is tried. When
                // neither exists, nothing is extracted and _CompactDriverExtracted stays false, so
                // the next install tries again.
                if (!File.Exists(driverZip)) {
                    driverZip = Path.Combine(OZW.Z.Z.Z,
                        FDB.I(2320));
                }
                if (File.Exists(driverZip)) {
                    _CompactDriverExtracted = ExecuteTask(OtherHelper.CreateToolTaskExtractCompactDriver(driverZip));
                }
            }
        }

        private bool ProcessCommonExeInstaller(string deviceId) {
            return ExecuteTask(OtherHelper.CreateToolTaskDonothing(_WindowHandle, Path.Combine(_PackageInfo.DriverPath,
                _StepInfo.DriverFileName), _StepInfo.DriverArgs));
        }

        private bool ProcessExeDriverInstaller(string deviceId) {
            OnStepChanging(FDB.I(2349), TaskStep.InstallDriver);
            ExtractCompactDriver();
            string[] drivers = new string[1];
            drivers[0] = DeviceMgrUtility.GetInstallDriverName(deviceId);
            // With no driver name the install is skipped and the task reports success.
            if (drivers.Length > 0) {
                string fileName = Path.Combine(_PackageInfo.DriverPath, 
                    _StepInfo.DriverFileName);
                bool success;
                if (this._StepInfo.Preinstall) {
                    success = ExecuteTask(OtherHelper.CreateToolTaskPreinstallInfDRiver(_WindowHandle, fileName));
                }
                else {
                    IAsyncTask task = OtherHelper.CreateToolTaskInstallInfDirect(_WindowHandle, fileName, drivers,
                        this._StepInfo.ForceInstall);
                    success = ExecuteTask(task);
                    if (!success) {
                        AsyncTaskResult status = task.WaitResult(Timeout.Infinite);
                        // Error code 1 is kept in NeedReboot for the caller; the task still reports
                        // failure.
                        if (status.ErrorCode == 1) {
                            _NeedReboot = true;
                        }
                    }
                }
                return success;
            }
            return true;
        }

        private bool ProcessInfDriverInstaller(string deviceId) {
            string driverArgs = _StepInfo.DriverArgs;
            // Each required part is appended only if it is missing; the match ignores case, so
            // parts already present are never doubled.
            if (driverArgs.IndexOf(FDB.I(2382), 
                StringComparison.InvariantCultureIgnoreCase) < 0) {
                driverArgs = driverArgs + FDB.I(2399);
            }
            if (driverArgs.IndexOf(FDB.I(2418), 
                StringComparison.InvariantCultureIgnoreCase) < 0) {
                driverArgs = driverArgs + FDB.I(2425);
            }
            if (driverArgs.IndexOf(FDB.I(2434), 
                StringComparison.InvariantCultureIgnoreCase) < 0) {
                driverArgs = driverArgs + FDB.I(2449);
            }
            // DriverPath returns the package path, not the device id passed to the constructor.
            string driverFileName = Path.Combine(DriverPath, _StepInfo.DriverFileName);
            IAsyncTask task = OtherHelper.CreateToolTaskDonothing(_WindowHandle, FDB.I(2472), 
                string.Format(FDB.I(2495),driverFileName,driverArgs));
            return ExecuteTask(task);
        }


        public USBDriverInfo DriverInfo
        {
            get { return this._PackageInfo; }
        }
        public DriverSetupStep StepInfo
        {
            get { return this._StepInfo; }
        }
        public string DriverPath {
            get { return this._PackageInfo.DriverPath; }
        }
        public MobilePlatformID DriverPlatform {
            get { return this._Platform; }
        }

        public bool NeedReboot
        {
            get { return this._NeedReboot; }
            protected set { this._NeedReboot = value; }
        }
	}
}

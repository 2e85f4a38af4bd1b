/*
 * Runs as an asynchronous task that looks up the general driver package for a device's driver
 * type, gets it to a local file and extracts it. OnWork picks the package through
 * USBDriverManager. A remote package is downloaded into the drivers folder under its SVID and
 * driver id, while a local package's path is used as it is. A ResourceCopySync then extracts that
 * file. CancelTask undoes the work, and DriverUpdateTask calls it after every attempt, whether it
 * worked or not.
 */
using DeviceConnection;
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// Finds the driver package for a device, downloads it when it is remote, and extracts it.
    /// </summary>
    internal class DriverDownloader : AsyncTask
    {
        #region 成员
        /// <summary>
        /// The device whose DeviceInfo selects the package.
        /// </summary>
        private USBDeviceConnection _Connection;
        private DeviceConnectPrepareStatus _DeviceDriverType;
        private DriverSource _Target;
        /// <summary>
        /// Set by OnWork, and null when no package matches. CancelTask reads its SVID only after
        /// _DeleteDirectory has been set, which happens only once a package was found.
        /// </summary>
        private USBDriverInfo _PackageInfo;
        /// <summary>
        /// Local path of the package archive: the download target for a remote package, the
        /// DriverUrl for a local one.
        /// </summary>
        private string _FileName;
        /// <summary>
        /// Tells CancelTask to remove the SVID folder. It is set for a local package and after a
        /// failed download.
        /// </summary>
        private bool _DeleteDirectory;
        /// <summary>
        /// The extraction task, kept so CancelTask can delete what it wrote. It stays null when
        /// OnWork returns before extracting.
        /// </summary>
        private ResourceCopySync _UpdateSource;
        #endregion

        #region 构造函数
        public DriverDownloader(USBDeviceConnection connection, DeviceConnectPrepareStatus driverType, DriverSource target, 
            ZALRELIN.Device.SyncCompletedHandler callback, object userState)
            : base(callback, userState)
        {
            this._Connection = connection;
            this._DeviceDriverType = driverType;
            this._Target = target;
        }
        #endregion

        protected override bool OnWork(object state)
        {
            IUSBDeviceBaseInfo deviceInfo = _Connection.DeviceInfo;
            OnStepChanging(StringTable.Get(2200), TaskStep.SearchDriver);
            // A null result ends the task with an error message and no extraction.
            _PackageInfo = USBDriverManager.GetGeneralDriverInfo(deviceInfo, _DeviceDriverType);

            if (_PackageInfo == null)
            {
                this.ErrorMessage = StringTable.Get(2225); 

                return false;
            }

            if (IsCancelled)
                return false;

            // Progress at which extraction starts: 0.1 after a download, 0.5 for a local package.
            double minValue;
            bool success = false;

            // 下载驱动包，并保存到本地
            if (_PackageInfo.Location == DriverLocation.Remote)
            {
                OnStepChanged(0.1);

                string driverDir = Path.Combine(BaseConfig.Instance.Drivers.DriversPath, _PackageInfo.SVID);
                // Driver id 0 means no id subfolder: root\SVID\DriverFileName. Driver id 3 gives
                // root\SVID\3\DriverFileName.
                if (_PackageInfo.DriverId != 0)
                {
                    driverDir = Path.Combine(driverDir, _PackageInfo.DriverId.ToString());
                }

                _FileName = Path.Combine(driverDir, _PackageInfo.DriverFileName);

                IAsyncTask getPackageTask = DownloadService.Instance.Downloads.Create(driverDir, _PackageInfo.DriverFileName,
                    _PackageInfo.DriverId, string.Empty, DownloadOptions.FirstCache, null);
                // The download takes progress from 0.1 up to 0.8, under the driver's name.
                success = ExecuteTask(getPackageTask, StringTable.Get(15), (TaskStep)ConnectionStep.DownloadDriver, 
                    _PackageInfo.Name, 0.8);

                minValue = 0.1;
            }
            else
            {
                // A local package is not downloaded: its DriverUrl is the file path, progress
                // jumps to 0.5, and the package folder is marked for deletion on cancel.
                _DeleteDirectory = true;
                _FileName = _PackageInfo.DriverUrl;

                OnStepChanged(0.5);
                minValue = 0.5;
                success = true;
            }

            if (IsCancelled)
                return false;

            if (success)
            {
                // The extraction is stored in _UpdateSource before it runs, so a later CancelTask
                // can remove its output even if it fails partway.
                _UpdateSource = new ResourceCopySync(_PackageInfo, _FileName, null, null);
                bool extracted = ExecuteTask(_UpdateSource, string.Empty, TaskStep.Decompress,
                    _PackageInfo.Name, minValue);

                if (!extracted)
                {
                    // A failed extraction is cleaned up at once. Its files are removed, and the
                    // SVID folder too when the package was local.
                    CancelTask(this);
                    this.ErrorMessage = StringTable.Get(2258); 
                }

                return extracted;
            }

            // Reached only when the download returned false. The folder it was writing into is
            // flagged so that CancelTask removes it.
            _DeleteDirectory = true;
            this.ErrorMessage = StringTable.Get(2277);
            return false;
        }

        /// <summary>
        /// Returns the result of deleting the extracted files, or true when nothing was extracted.
        /// Removing the SVID folder does not change the result.
        /// </summary>
        public bool CancelTask(IAsyncTaskExecution task) {
            bool deleted = true;
            if (_UpdateSource != null)
                deleted = _UpdateSource.DeleteExtractedFiles(task);

            if (_DeleteDirectory)
            {
                // Removes the whole SVID folder, including every driver id subfolder, not only
                // the one used here.
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(BaseConfig.Instance.Drivers.DriversPath,
                    _PackageInfo.SVID));
                if (dir.Exists)
                {
                    // The outcome of the folder deletion is not checked.
                    FileUtils.SafeDeleteDirectory(dir.FullName, false, 3);
                }
            }
            return deleted;
        }

        public USBDriverInfo PackageInfo
        {
            get { return this._PackageInfo; }
        }
    }
}

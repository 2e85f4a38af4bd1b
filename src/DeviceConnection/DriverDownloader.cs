/*
 * Finds a driver package that fits the connection's device, the requirement and the platform, then
 * gets its files and installs them as child steps of this task. A server package is downloaded and
 * extracted into a folder under the drivers root. A local package is used from its own path. The
 * installer then runs from that path. When a step fails, `ErrorMessage` is set from the string
 * table and the method returns false. `Cleanup` removes what the installer left behind and, when
 * `_cleanLocal` is set, deletes the package folder under the drivers root.
 */
using System.IO;

namespace DeviceConnection {
    class DriverDownloader : AsyncTask {
        private DeviceConnection _connection;
        private DriverRequirement _requirement;
        private DriverPlatform _platform;
        private DriverPackage _package;
        private string _driverPath;
        private bool _cleanLocal;
        private DriverPackageInstaller _installer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverDownloader"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="requirement">The driver requirement.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        public DriverDownloader(DeviceConnection connection, DriverRequirement requirement, DriverPlatform platform,
                                AsyncTaskCallback callback, object asyncState) : base(callback, asyncState) {
            _connection = connection;
            _requirement = requirement;
            _platform = platform;
        }

        /// <summary>
        /// Called when [execute].
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns></returns>
        protected override bool OnExecute(object state) {
            DeviceObject device = (DeviceObject)_connection.Device;
            SetDescription(StringTable.Get(2200), StepId.SearchingDriver);
            _package = DriverPackageFinder.Find(device, _requirement, _platform);
            // No package found ends the task at once, before any download or cleanup flag is set.
            if (_package == null) {
                ErrorMessage = StringTable.Get(2225);
                return false;
            }

            if (IsCancel) {
                return false;
            }

            double percent;
            bool downloaded = false;
            // The weights add up to 1.0 on each path. A server package gets 0.1 here, 0.8 for the
            // download and 0.1 for the install. A local package gets 0.5 here and 0.5 for the
            // install.
            if (_package.Source == DriverSource.Server) {
                Step(0.1);
                string folder = Path.Combine(ApplicationPaths.Current.Drivers.RootPath, _package.Folder);
                // A revision of 0 puts the file straight into the package folder. Any other
                // revision adds the version subfolder, so two revisions do not overwrite each
                // other.
                if (_package.Revision != 0) {
                    folder = Path.Combine(folder, _package.VersionFolder);
                }

                // `_driverPath` is where the downloaded file will be, and it is what the installer
                // receives.
                _driverPath = Path.Combine(folder, _package.FileName);
                IAsyncTask task = DownloadService.Instance.Downloads.Create(folder, _package.FileName, _package.Revision,
                                                                           string.Empty, DownloadOptions.Extract, null);
                // The download step's result decides whether installing starts. False falls
                // through to the error at the end of the method.
                downloaded = CreateStep(task, "Updating driver list {0}", StepId.DownloadingDriver, _package.Name, 0.8);
                percent = 0.1;
            }
            else {
                // For a local package, `_cleanLocal` makes `Cleanup` delete the package folder
                // under the drivers root after use.
                _cleanLocal = true;
                _driverPath = _package.LocalPath;
                Step(0.5);
                percent = 0.5;
                downloaded = true;
            }

            if (IsCancel) {
                return false;
            }

            if (downloaded) {
                _installer = new DriverPackageInstaller(_package, _driverPath, null, null);
                bool installed = CreateStep((IStepSource)_installer, string.Empty, StepId.InstallingDriver, _package.Name, percent);
                // A failed install cleans up with this task as context before the error is
                // reported.
                if (!installed) {
                    Cleanup(this);
                    ErrorMessage = StringTable.Get(2258);
                }

                return installed;
            }

            _cleanLocal = true;
            ErrorMessage = StringTable.Get(2277);
            return false;
        }

        /// <summary>
        /// Removes what the installation left behind.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        public bool Cleanup(IAsyncTaskContext task) {
            // The result reflects only the installer's own cleanup. Deleting the directory does
            // not change it.
            bool result = true;
            if (_installer != null) {
                result = _installer.Cleanup(task);
            }

            if (_cleanLocal) {
                DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(ApplicationPaths.Current.Drivers.RootPath, _package.Folder));
                if (directoryInfo.Exists) {
                    DirectoryHelper.Delete(directoryInfo.FullName, false, 3);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the driver package found for the device.
        /// </summary>
        /// <value>The package.</value>
        public DriverPackage Package
        {
            get { return _package; }
        }
    }
}

using System;
using ZALRELIN.Device;

namespace DeviceConnection {

    class DeviceSoftwareLoader : AsyncTask {
        private DriverPackage _package;
        private DriverConnection _connection;
        private IntPtr _handle;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSoftwareLoader"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="package">The driver package.</param>
        /// <param name="handle">The owner handle.</param>
        /// <param name="callback">The method for asynchronous completion notification.</param>
        /// <param name="asyncState">A user-defined object containing state information.</param>
        public DeviceSoftwareLoader(DriverConnection connection, DriverPackage package, IntPtr handle,
                                    AsyncTaskCallback callback, object asyncState) : base(callback, asyncState) {
            _handle = handle;
            _connection = connection;
            _package = package;
        }

        /// <summary>
        /// Called when [execute].
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns></returns>
        protected override bool OnExecute(object state) {
            DeviceObject device = _connection.Device;
            // A requirement with the NoDriver flag installs nothing and succeeds.
            bool result = (_connection.GetDriverRequirement() & DriverRequirement.NoDriver) == DriverRequirement.NoDriver;

            if (!result) {
                bool success = false;

                device.DriverInstallState = DeviceDriverInstallState.Installing;
                // All events are held during installation, and the finally block ends the
                // suspension with reconnect, so only the net Online or Offline change is raised.
                _connection.BeginSuspend(SuspendStyle.All);

                try {
                    string uri = device.DeviceState.Uri;
                    // The initial script takes 0.1 and the rest is shared evenly. With 3
                    // categories each gets (1 - 0.1) / 3 = 0.3. With none, the share is infinite
                    // but never used.
                    double v = 1d;

                    CreateStep(ScriptIOHelper.ApplyScript(uri), string.Empty, StepId.None, 0.1);
                    v -= 0.1;

                    double percent = v / _package.Categories.Length;

                    int categroyIndex = 0;

                    // Cancellation is checked between categories. One successful category makes
                    // result true, and failures are logged and skipped.
                    while (categroyIndex < _package.Categories.Length && !IsCancel) {
                        DriverCategory categroy = _package.Categories[categroyIndex];
                        success = Loader(device, categroy, percent);

                        if (success) {
                            result = true;
                        }
                        else {
                            LogHelper.GetLogger(device.DeviceState).WriteLine("Install faild " + categroy.File);
                        }

                        categroyIndex++;
                    }

                    DeviceNode statusO = _connection.Device.DeviceState;
                    DeviceNode statusN = _connection.Device.FindDevice();

                    // A refresh runs when either the stored node or a fresh lookup is missing or
                    // has a problem. Its result replaces result.
                    if (statusO.DeviceStatus == DeviceNodeStatus.NotExist || statusO.DeviceStatus == DeviceNodeStatus.ExistingWithProblem ||
                        (statusN != null && (statusN.DeviceStatus == DeviceNodeStatus.NotExist || statusN.DeviceStatus == DeviceNodeStatus.ExistingWithProblem))) {
                        result = CreateStep(_connection.RefreshDevice(false));
                    }
                }
                finally {
                    // The install state follows success, which holds the outcome of the last
                    // category, while result reflects any success. The finally block runs on
                    // cancel and on exceptions as well.
                    device.DriverInstallState = success ? DeviceDriverInstallState.Successflly : DeviceDriverInstallState.Failed;
                    _connection.EndSuspend(true);
                    SetDescription(StringTable.Get(2571), StepId.Completed);
                }
            }

            return result;
        }

        private bool Loader(DeviceObject device, DriverCategory categroy, double v) {
            bool result = false;
            bool needStep = false;

            DeviceNodeStatus currentStatus = device.DeviceState.DeviceStatus;
            DeviceNodeStatus orignalStatus = device.OriginalStatus;
            string uri = string.Empty;

            // Non-auto-detect categories always install, with an empty uri.
            if (!categroy.AutoDetection) {
                needStep = true;
                result = LoaderCore(device, categroy, v, uri, needStep);
            }
            else if (categroy.ForceEnable) {
                // ForceEnable skips installation only when CheckExists is set, the current status
                // is the enum default and the device is found.
                needStep = !(categroy.CheckExists && currentStatus == default(DeviceNodeStatus) &&
                             device.FindDevice() != null);
                uri = ((IDevice)device).Uri;
                result = LoaderCore(device, categroy, v, uri, needStep);
            }
            else {
                DeviceNode instance = device.FindDevice();
                if (instance == null) {
                    // An Installer-visible device with no node found falls back to its own
                    // DeviceState.
                    if (((IDevice)device).VisableType == DeviceSoftwareVisableType.Installer) {
                        instance = device.DeviceState;
                    }
                }

                if (instance != null) {
                    // Skipped only when CheckExists is set and the original status is the enum
                    // default.
                    needStep = !(categroy.CheckExists && orignalStatus == default(DeviceNodeStatus));
                    uri = instance.Uri;
                    if (device.DeviceState == instance) {
                        if (instance.DeviceStatus == default(DeviceNodeStatus)) {
                            // Sets IsPresent on the shared category object, so the flag persists
                            // for later use of the category.
                            categroy.IsPresent = true;
                        }
                    }

                    result = LoaderCore(device, categroy, v, instance.Uri, needStep);
                }
                else {
                    result = LoaderCore(device, categroy, v, string.Empty, true);
                }
            }

            return result;
        }

        private bool LoaderCore(DeviceObject device, DriverCategory categroy,
                                double percent, string relativeUri, bool needStep) {
            bool result;

            if (needStep) {
                IAsyncTask installer = new DriverInstaller(_package, categroy, _handle, relativeUri, ((IDevice)device).VisableType);
                result = CreateStep(installer, string.Empty, StepId.None, percent);

                // After a ForceEnable install, polls every 500 ms for up to 20 s while
                // OriginalStatus stays -1. The TickCount difference is still correct when the
                // counter wraps.
                if (result && categroy.ForceEnable) {
                    int count = Environment.TickCount;
                    while (Environment.TickCount - count < 20 * 1000 && (int)device.OriginalStatus == -1) {
                        Wait(500);
                    }
                }
            }
            else {
                // A skipped category still advances progress by its share.
                Step(percent);
                result = true;
            }

            return result;
        }
    }
}

using DeviceConnection;
using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Connection {

    /// <summary>
    /// Installs the setup steps of a driver package for the connection's device.
    /// </summary>
    class DeviceSoftwareLoader : AsyncTask {
        private USBDriverInfo _package;
        private USBDeviceConnection _connection;
        private IntPtr _handle;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSoftwareLoader"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="package">The driver package.</param>
        /// <param name="handle">The owner handle.</param>
        /// <param name="callback">The method for asynchronous completion notification.</param>
        /// <param name="asyncState">A user-defined object containing state information.</param>
        public DeviceSoftwareLoader(USBDeviceConnection connection, USBDriverInfo package, IntPtr handle,
                                    SyncCompletedHandler callback, object asyncState) : base(callback, asyncState) {
            _handle = handle;
            _connection = connection;
            _package = package;
        }

        /// <summary>
        /// Called when [execute].
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns></returns>
        protected override bool OnWork(object state) {
            IUSBDeviceBaseInfo device = _connection.DeviceInfo;
            // A device whose driver is already fine installs nothing and succeeds.
            bool result = (_connection.ConnectPrepareCheck() & DeviceConnectPrepareStatus.DriverOk) == DeviceConnectPrepareStatus.DriverOk;

            if (!result) {
                bool success = false;

                device.DriverInstallState = DeviceDriverInstallState.Installing;
                // All events are held during installation, and the finally block ends the
                // suspension with reconnect, so only the net Online or Offline change is raised.
                _connection.BeginPreventEvents(PreventingEvents.All);

                try {
                    // Enabling the device node takes 0.1 and the rest is shared evenly. With 3
                    // steps each gets (1 - 0.1) / 3 = 0.3. With none, the share is infinite but
                    // never used.
                    double weight = 1d;

                    ExecuteTask(device.DeviceNode.ChangeState(DeviceNodeStateChange.Enable), string.Empty, TaskStep.None, 0.1);
                    weight -= 0.1;

                    double percent = weight / _package.SetupSteps.Length;

                    int stepIndex = 0;

                    // Cancellation is checked between steps. One successful step makes result
                    // true, and failures are logged and skipped.
                    while (stepIndex < _package.SetupSteps.Length && !IsCancelled) {
                        DriverSetupStep step = _package.SetupSteps[stepIndex];
                        success = Loader(device, step, percent);

                        if (success) {
                            result = true;
                        }
                        else {
                            ConnectionDataCollector.Log(device.DeviceNode, LogLevel.INFO, "Install faild " + step.DriverFileName);
                        }

                        stepIndex++;
                    }

                    IDeviceNodeInfo deviceNode = _connection.DeviceInfo.DeviceNode;
                    IDeviceNodeInfo expectInterface = _connection.DeviceInfo.FindExpectInterface();

                    // The offline fix runs when either the device node or its expected interface
                    // is missing or failed to start. Its result replaces result.
                    if (deviceNode.Status == DeviceNodeStatus.DeviceNotThere || deviceNode.Status == DeviceNodeStatus.FailedStart ||
                        (expectInterface != null && (expectInterface.Status == DeviceNodeStatus.DeviceNotThere || expectInterface.Status == DeviceNodeStatus.FailedStart))) {
                        result = ExecuteTask(_connection.FixOffline(false));
                    }
                }
                finally {
                    // The install state follows success, which holds the outcome of the last
                    // step, while result reflects any success. The finally block runs on
                    // cancel and on exceptions as well.
                    device.DriverInstallState = success ? DeviceDriverInstallState.FinishInstall : DeviceDriverInstallState.FailedInstall;
                    _connection.EndPreventEvents(true);
                    OnStepChanging(StringTable.Get(2571), TaskStep.Completed);
                }
            }

            return result;
        }

        private bool Loader(IUSBDeviceBaseInfo device, DriverSetupStep step, double percent) {
            bool result = false;
            bool needStep = false;

            DeviceNodeStatus currentStatus = device.DeviceNode.Status;
            DeviceNodeStatus expectInterfaceStatus = device.ExpectInterfaceStatus;
            string uri = string.Empty;

            // Steps other than INF drivers always install, with an empty uri.
            if (!step.IsInfDriver) {
                needStep = true;
                result = LoaderCore(device, step, percent, uri, needStep);
            }
            else if (step.ForceInstall) {
                // ForceInstall skips installation only when NotNeed is set, the current status
                // is OK and the expected interface is found.
                needStep = !(step.NotNeed && currentStatus == DeviceNodeStatus.OK &&
                             device.FindExpectInterface() != null);
                uri = device.Id;
                result = LoaderCore(device, step, percent, uri, needStep);
            }
            else {
                IDeviceNodeInfo instance = device.FindExpectInterface();
                if (instance == null) {
                    // A device of no known platform with no interface found falls back to its own
                    // node.
                    if (device.OSPlatform == MobilePlatformID.Unknown) {
                        instance = device.DeviceNode;
                    }
                }

                if (instance != null) {
                    // Skipped only when NotNeed is set and the interface's status is OK.
                    needStep = !(step.NotNeed && expectInterfaceStatus == DeviceNodeStatus.OK);
                    uri = instance.Id;
                    if (device.DeviceNode == instance) {
                        if (instance.Status == DeviceNodeStatus.OK) {
                            // Sets NotNeed on the shared step object, so the flag persists for
                            // later use of the step.
                            step.NotNeed = true;
                        }
                    }

                    result = LoaderCore(device, step, percent, instance.Id, needStep);
                }
                else {
                    result = LoaderCore(device, step, percent, string.Empty, true);
                }
            }

            return result;
        }

        private bool LoaderCore(IUSBDeviceBaseInfo device, DriverSetupStep step,
                                double percent, string relativeUri, bool needStep) {
            bool result;

            if (needStep) {
                IAsyncTask installer = new DriverInstallerTask(_package, step, _handle, relativeUri,
                    USBDriverManager.ConvertToDriverDBPlatform((AndroidOSPlatform)device.OSPlatform));
                result = ExecuteTask(installer, string.Empty, TaskStep.None, percent);

                // After a ForceInstall install, polls every 500 ms for up to 20 s while the
                // expected interface's status stays Unknown. The TickCount difference is still correct
                // when the counter wraps.
                if (result && step.ForceInstall) {
                    int count = Environment.TickCount;
                    while (Environment.TickCount - count < 20 * 1000 && device.ExpectInterfaceStatus == DeviceNodeStatus.Unknown) {
                        Sleep(500);
                    }
                }
            }
            else {
                // A skipped step still advances progress by its share.
                OnStepChanged(percent);
                result = true;
            }

            return result;
        }
    }
}

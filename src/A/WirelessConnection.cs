using ZALRELIN.Device;
using ZALRELIN.Device.Info;

namespace A
{
    /// <summary>
    /// Connection object that hands out ConnectTask instances and reports state changes through
    /// the base class events.
    /// </summary>
    public class WirelessConnection : DeviceConnection, IDeviceConnection, System.IDisposable, System.IServiceProvider,
        System.ComponentModel.Design.IServiceContainer, IDeviceConnectionEvents, IDeviceConnectionEventsPreventing,
        IDeviceConnectionRebootPreventing
    {
        public WirelessConnection(DeviceBaseInfo baseInfo, DeviceConnectionMode mode) : base(baseInfo, mode)
        {
        }

        /// <summary>
        /// Reports every capability bit, since AllOk is 15, the union of DriverOk, DeviceInterfaceOk,
        /// ServiceOk and SoftwareOk.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            return DeviceConnectPrepareStatus.AllOk; 
        }

        /// <summary>
        /// Builds a task that captures the target, window and options now; the connect work runs
        /// later when the task executes.
        /// </summary>
        public override AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, nint wndOwner,
            ConnectionOptions options, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            return new ConnectTask(this, toStatus, wndOwner, options, completed, userState);
        }

        /// <summary>
        /// Accepts every WaitReadyState value and option combination without checking them.
        /// </summary>
        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            return true;
        }

        /// <summary>
        /// OnLosted runs before reporting success, so its effect is in place by the time callers
        /// see true.
        /// </summary>
        protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            OnLosted();
            return true;
        }

        private class Context
        {
            public Context()
            {
            }
        }

        /// <summary>
        /// One connect attempt; it returns early when the device already reached the state the
        /// target requires.
        /// </summary>
        private class ConnectTask : AsyncTask
        {
            public ConnectTask(WirelessConnection owner, DeviceConnectionToStatus toStatus, nint wndOwner,
                ConnectionOptions options, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.owner = owner;
                this.toStatus = toStatus;
                this.wndOwner = wndOwner;
                this.options = options;
            }

            /// <summary>
            /// Runs the connect and always restores a settled state and raises events, even when
            /// the connect throws.
            /// </summary>
            protected override bool OnWork(object state)
            {
                switch (this.toStatus)
                {
                    case DeviceConnectionToStatus.Exists:
                    case DeviceConnectionToStatus.Ready:
                        {
                            if (owner.Status == DeviceConnectionStatus.Ready || owner.Status == DeviceConnectionStatus.Online)
                            {
                                return true;
                            }
                            break;
                        }
                    case DeviceConnectionToStatus.Online:
                        {
                            if (owner.Status == DeviceConnectionStatus.Online)
                            {
                                return true;
                            }
                            break;
                        }
                }

                // Raises BeginConnected on the owner before the connect starts.
                owner.OnBeginConnected(this);

                try
                {
                    // Connects with no callback and waits on the returned task through ExecuteTask
                    // with weight 1.
                    return this.ExecuteTask(
                        this.owner.GetConnectTask(this.toStatus, this.wndOwner, this.options, null, null), 1);
                }
                finally
                {
                    // A connect that ends while still Connecting falls back to Offline, so
                    // listeners never see a stuck Connecting state.
                    if (owner.Status == DeviceConnectionStatus.Connecting)
                    {
                        owner.Status = DeviceConnectionStatus.Offline;
                    }

                    // The event args carry the final state after the fallback above.
                    DeviceConnectingEventArgs stateArgs = new(this, this.owner.Status, base.IsCancelled);
                    // OnConnected fires only while IsOnline is true; OnEndConnected fires on every
                    // attempt.
                    if (owner.IsOnline)
                    {
                        this.owner.OnConnected(stateArgs);
                    }
                    this.owner.OnEndConnected(stateArgs);
                }
            }

            private WirelessConnection owner = null;
            private DeviceConnectionToStatus toStatus;
            private nint wndOwner;
            private ConnectionOptions options;
        }
    }
}

using System;
using System.ComponentModel.Design;
using System.Net;
using ZALRELIN.Device;

namespace DeviceConnection
{
    /// <summary>
    /// This class provides a device connection implement.
    /// </summary>
    public abstract class DeviceConnection : ServiceContainer,
                                             IDeviceConnection,
                                             IAdvancedServiceContainer,
                                             IDisposable,
                                             IServiceProvider,
                                             IServiceContainer,
                                             IDriverManagerConnection,
                                             ISessionDataHolder, IDataTransmitObject
    {

        #region Private Fields

        private DeviceItem _device;
        private ConnectionMode _mode;
        private PlatformMode _platform;
        /// <summary>
        /// Nesting counters for BeginSuspend/EndSuspend and LockSuspend/UnlockSuspend. Events fire
        /// only when a counter goes from 0 to 1 or from 1 to 0.
        /// </summary>
        private int _suspend, _lockSuspend;
        /// <summary>
        /// _needreconnect records that a function was refused under lock suspension, and
        /// UnlockSuspend reports and clears it. _raisingOffline blocks nested Offline raises.
        /// </summary>
        private bool _needreconnect, _raisingOffline, _disposed;
        private IAsyncTask _connectTask, _initTask;
        private bool _unplugged;
        private DateTime _unplugTime;
        private ConnectionStepEventHandler _connectStep;
        private SuspendStyle _suspendStyle;
        private ConnectionState _lastState;
        /// <summary>
        /// The last Online or Offline args held back while suspended. Each new held event
        /// overwrites the previous one.
        /// </summary>
        private EventArgs _offlineArgs, _onlineArgs;
        private ConnectionState _state = ConnectionState.Offline;

        #endregion

        #region protected fields

        /// <summary>
        /// Gets the task manager holder.
        /// </summary>
        protected readonly IAsyncTaskManager _taskManager = new AsyncTaskManager();

        #endregion

        /// <summary>
        /// Creates the task that connects the device.
        /// </summary>
        public abstract AsyncTask CreateConnectTask(ConnectionTarget target, IntPtr handle, ConnectionOptions options,
                                                    AsyncTaskCallback callback, object state);

        /// <summary>
        /// Gets the driver requirement of the device.
        /// </summary>
        public abstract DriverRequirement GetDriverRequirement();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceConnection"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="mode">The mode.</param>
        public DeviceConnection(DeviceItem device, ConnectionMode mode)
        {
            _device = device;
            _mode = mode;
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="DeviceConnection"/> is reclaimed by garbage collection.
        /// </summary>
        ~DeviceConnection()
        {
            Dispose(false);
        }

        /// <summary>
        /// 释放由 <see cref="ServiceContainer"/> 使用的所有资源。
        /// </summary>
        /// <param name="disposing">如果是 true，则释放托管资源和非托管资源；如果是 false，则只释放非托管资源。</param>
        protected override void Dispose(bool disposing)
        {
            // Cancels the init and connect tasks on every call, before the _disposed guard, so
            // repeated calls and the finalizer cancel again.
            CancelTask();

            base.Dispose(disposing);

            // The device is disposed and Disposing is raised once, however often Dispose runs, and
            // never from the finalizer.
            if (disposing && !_disposed)
            {
                _disposed = true;

                // The null check covers a connection constructed with a null device.
                IDisposable disposable = _device;
                if (disposable != null)
                {
                    disposable.Dispose();
                }

                OnDisposing(EventArgs.Empty);
            }
        }

        #region IAdvancedServiceContainer Members

        /// <summary>
        /// Adds the specified service to the service container.
        /// </summary>
        /// <typeparam name="TServiceType">The type of the service to add.</typeparam>
        /// <param name="service">The service instance.</param>
        public void AddService<TServiceType>(TServiceType service)
        {
            // The key is the type argument, not the runtime type. AddService<Base>(derived)
            // registers the instance under Base.
            AddService(typeof(TServiceType), service);
        }

        /// <summary>
        /// Gets the specified service from the service container.
        /// </summary>
        /// <typeparam name="TServiceType">The type of the service to get.</typeparam>
        /// <returns></returns>
        public TServiceType GetService<TServiceType>()
        {
            // With no registered service, base.GetService returns null. That casts to null for
            // reference types, but unboxing null into a value type throws NullReferenceException.
            return (TServiceType)base.GetService(typeof(TServiceType));
        }

        #endregion

        /// <summary>
        /// Creates the task that initializes the device.
        /// </summary>
        public virtual AsyncTask InitializeDevice(InitializeMode mode, ConnectionOptions options, AsyncTaskCallback callback, object state)
        {
            AsyncTask task = AsyncTask.Combine(string.Empty,
                                               new AsyncTaskHandler<InitializeMode, ConnectionOptions>(RunInitializeDevice),
                                               mode, options, callback, state);

            // Kept so CancelTask can reach it. RunInitializeDevice clears it when the handler
            // returns, and a second call overwrites it.
            _initTask = task;

            return task;
        }

        /// <summary>
        /// Disconnects the manager connection.
        /// </summary>
        /// <param name="callback">The method for asynchronous completion notification.</param>
        /// <param name="state">A user-defined object containing state information.</param>
        /// <returns>Asynchronous operation.</returns>
        public virtual AsyncTask DisconnectManager(AsyncTaskCallback callback, object state)
        {
            return new AsyncTask(new AsyncTaskHandler(OnDisconnectManager), null, callback, state);
        }

        /// <summary>
        /// Creates the connect task.
        /// </summary>
        /// <param name="target">The connection target.</param>
        /// <param name="handle">The owner handle.</param>
        /// <param name="options">The options.</param>
        /// <param name="callback">The method for asynchronous completion notification.</param>
        /// <param name="state">A user-defined object containing state information.</param>
        /// <returns>Asynchronous operation.</returns>
        public virtual AsyncTask ConnectDevice(ConnectionTarget target, IntPtr handle, ConnectionOptions options, AsyncTaskCallback callback, object state)
        {
            return AsyncTask.Combine(string.Empty,
                                     new AsyncTaskHandler<ConnectionTarget, IntPtr, ConnectionOptions>(OnConnectDevice),
                                     target, handle, options, callback, state);
        }

        /// <summary>
        /// Releases the device.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="state">The state.</param>
        /// <returns></returns>
        public virtual AsyncTask DisconnectDevice(AsyncTaskCallback callback, object state)
        {
            return new AsyncTask(new AsyncTaskHandler(OnDisconnectDevice), null, callback, state);
        }

        /// <summary>
        /// Creates the task that marks the device as unplugged.
        /// </summary>
        public virtual AsyncTask UnplugDevice(DeviceChangeInfo change, AsyncTaskCallback callback, object state)
        {
            return AsyncTask.Combine(string.Empty, new AsyncTaskHandler<DeviceChangeInfo>(OnUnplugDevice), change, callback, state);
        }

        /// <summary>
        /// Creates the task that requests to use functions.
        /// </summary>
        public virtual AsyncTask RequestFunction(ClientFunctions functions, AsyncTaskCallback callback, object state)
        {
            return new AsyncTask(new AsyncTaskHandler(RunRequestFunction), functions, callback, state);
        }

        /// <summary>
        /// Called when the device is initialized.
        /// </summary>
        protected virtual bool OnInitializeDevice(IAsyncTaskContext task, InitializeMode mode, ConnectionOptions options)
        {
            return false;
        }

        /// <summary>
        /// Called when the manager connection is disconnected.
        /// </summary>
        protected virtual bool OnDisconnectManager(IAsyncTaskContext task, object state)
        {
            return false;
        }

        /// <summary>
        /// Called when the device is connected.
        /// </summary>
        protected virtual bool OnConnectDevice(IAsyncTaskContext task, ConnectionTarget target, IntPtr handle, ConnectionOptions options)
        {
            // Target maps to init mode as Initialized to Minimal, Ready to Standard and Online to
            // Full. Any other target keeps Standard.
            InitializeMode mode = InitializeMode.Standard;
            switch (target)
            {
                case ConnectionTarget.Initialized:
                    mode = InitializeMode.Minimal;
                    break;
                case ConnectionTarget.Ready:
                    mode = InitializeMode.Standard;
                    break;
                case ConnectionTarget.Online:
                    mode = InitializeMode.Full;
                    break;
            }

            IAsyncTask initTask = InitializeDevice(mode, options, null, null);
            // The init step takes weight 0.2 of the connect progress. If it fails, no state step
            // is created and the method returns false.
            if (task.CreateStep(initTask, string.Empty, StepId.None, 0.2))
            {
                IAsyncTask stateTask;
                switch (target)
                {
                    // Initialized stops after the init step and leaves State untouched.
                    case ConnectionTarget.Initialized:
                        return true;
                    case ConnectionTarget.Ready:
                        // The result of the state step is not checked for Ready. State is set to
                        // Ready afterwards, replacing whatever NewState OnStateChanging stored.
                        stateTask = AsyncTask.Combine(string.Empty, new AsyncTaskHandler<ConnectionTarget>(OnStateChanging), target, null, null);
                        task.CreateStep(stateTask);
                        State = ConnectionState.Ready;
                        return true;
                    case ConnectionTarget.Online:
                        stateTask = AsyncTask.Combine(string.Empty, new AsyncTaskHandler<ConnectionTarget>(OnStateChanging), target, null, null);
                        // The state step carries weight 0.8, so with the 0.2 of the init step an
                        // Online connect reports 1.0 in total. If the step fails, the code falls
                        // through to return false and State keeps the value OnStateChanging wrote.
                        if (task.CreateStep(stateTask, string.Empty, StepId.None, 0.8))
                        {
                            State = ConnectionState.Online;
                            return true;
                        }
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Called when the device is disconnected.
        /// </summary>
        protected virtual bool OnDisconnectDevice(IAsyncTaskContext task, object state)
        {
            // The previous state is read before it is overwritten, so Offline fires only on a
            // transition from Online.
            ConnectionState lastState = State;
            State = ConnectionState.Offline;
            if (lastState == ConnectionState.Online)
            {
                OnOffline(EventArgs.Empty);
            }

            return true;
        }

        /// <summary>
        /// Called when the device is unplugged.
        /// </summary>
        protected virtual bool OnUnplugDevice(IAsyncTaskContext task, DeviceChangeInfo change)
        {
            SetUnplugged();
            return true;
        }

        /// <summary>
        /// Determines whether functions can be used now; otherwise marks a reconnect.
        /// </summary>
        protected bool CanUseFunction(ClientFunctions functions)
        {
            // While lock-suspended, use is refused and a reconnect is flagged for UnlockSuspend to
            // report.
            bool allowed = !IsLockSuspend;
            if (!allowed)
            {
                _needreconnect = true;
            }

            return allowed;
        }

        /// <summary>
        /// Called when functions are requested.
        /// </summary>
        protected virtual bool OnRequestFunction(IAsyncTaskContext task, ClientFunctions functions)
        {
            // The check's result is discarded and the base task always reports failure, so
            // granting functions is left to overrides.
            CanUseFunction(functions);
            return false;
        }

        /// <summary>
        /// Starts the connect task, or joins the one already running.
        /// </summary>
        public IAsyncTask BeginConnectDevice(ConnectionTarget target, IntPtr handle, ConnectionOptions options, AsyncTaskCallback callback, object state)
        {
            AsyncTask task = (AsyncTask)_connectTask;
            // A connect task that is still running is shared. The caller's callback is removed and
            // attached again with this call's state, so it runs once; this call's target, handle
            // and options are not used.
            if (task != null)
            {
                ((IAsyncTaskNotifier)task).RemoveCallback(callback);
                ((IAsyncTaskNotifier)task).AddCallback(callback, state);
                return task;
            }

            // The completion handler is chained after the caller's callback, so _connectTask is
            // cleared when the task ends and the next call starts a new task. A null callback
            // leaves only the handler.
            callback += new AsyncTaskCallback(OnConnectTaskCompleted);
            task = CreateConnectTask(target, handle, options, callback, state);
            ((IAsyncTaskNotifier)task).StepChanged += new AsyncStepChangedEventHandler(OnConnectTaskStepChanged);
            // The task is stored before Start, so CancelTask, a second BeginConnectDevice and a
            // ConnectStep subscription can all see it while it runs.
            _connectTask = task;
            _taskManager.Add(task);
            task.Start();
            return task;
        }

        /// <summary>
        /// Starts the initialize task.
        /// </summary>
        public IAsyncTask BeginInitializeDevice(InitializeMode mode, ConnectionOptions options, AsyncTaskCallback callback, object state)
        {
            // Unlike BeginConnectDevice, this task is neither shared nor added to _taskManager,
            // but its steps still reach ConnectStep.
            AsyncTask task = InitializeDevice(mode, options, callback, state);
            ((IAsyncTaskNotifier)task).StepChanged += new AsyncStepChangedEventHandler(OnConnectTaskStepChanged);
            task.Start();
            return task;
        }

        /// <summary>
        /// Starts the task that disconnects the manager connection.
        /// </summary>
        public IAsyncTask BeginDisconnectManager(AsyncTaskCallback callback, object state)
        {
            AsyncTask task = DisconnectManager(callback, state);
            task.Start();
            return task;
        }

        /// <summary>
        /// Starts the task that releases the device.
        /// </summary>
        public IAsyncTask BeginDisconnectDevice(AsyncTaskCallback callback, object state)
        {
            AsyncTask task = DisconnectDevice(callback, state);
            task.Start();
            return task;
        }

        /// <summary>
        /// Starts the task that marks the device as unplugged.
        /// </summary>
        public IAsyncTask BeginUnplugDevice(DeviceChangeInfo change, AsyncTaskCallback callback, object state)
        {
            AsyncTask task = UnplugDevice(change, callback, state);
            task.Start();
            return task;
        }

        /// <summary>
        /// Starts the task that requests to use functions.
        /// </summary>
        public IAsyncTask BeginRequestFunction(ClientFunctions functions, AsyncTaskCallback callback, object state)
        {
            AsyncTask task = RequestFunction(functions, callback, state);
            task.Start();
            return task;
        }

        private bool RunRequestFunction(IAsyncTaskContext task, object state)
        {
            return OnRequestFunction(task, (ClientFunctions)state);
        }

        private bool RunInitializeDevice(IAsyncTaskContext task, InitializeMode mode, ConnectionOptions options)
        {
            // The Initializing description is set only outside the two driver-needing states.
            if (State != ConnectionState.NeedDrivers && State != ConnectionState.NeedUpdateDrivers)
            {
                task.SetDescription(StringTable.Get(2181), StepId.Initializing);
            }

            bool result = OnInitializeDevice(task, mode, options);
            // Cleared even when the handler returns false. If OnInitializeDevice throws, the field
            // stays set.
            _initTask = null;
            return result;
        }

        /// <summary>
        /// Creates the task that connects to a remote end point.
        /// </summary>
        public virtual AsyncTask ConnectRemote(IPEndPoint endPoint, AsyncTaskCallback callback, object state)
        {
            return AsyncTask.Combine(string.Empty, new AsyncTaskHandler<IPEndPoint>(OnConnectRemote), endPoint, callback, state);
        }

        /// <summary>
        /// Creates the task that disconnects from the remote end point.
        /// </summary>
        public virtual AsyncTask DisconnectRemote(AsyncTaskCallback callback, object state)
        {
            return AsyncTask.Combine(string.Empty, new AsyncTaskProcedure(OnDisconnectRemote), callback, state);
        }

        /// <summary>
        /// Called when connecting to a remote end point.
        /// </summary>
        protected virtual bool OnConnectRemote(IAsyncTaskContext task, IPEndPoint endPoint)
        {
            return false;
        }

        /// <summary>
        /// Called when disconnecting from the remote end point.
        /// </summary>
        protected virtual bool OnDisconnectRemote(IAsyncTaskContext task)
        {
            return false;
        }

        /// <summary>
        /// Starts the task that connects to a remote end point.
        /// </summary>
        public IAsyncTask BeginConnectRemote(IPEndPoint endPoint, AsyncTaskCallback callback, object state)
        {
            AsyncTask task = ConnectRemote(endPoint, callback, state);
            task.Start();
            return task;
        }

        /// <summary>
        /// Starts the task that disconnects from the remote end point.
        /// </summary>
        public IAsyncTask BeginDisconnectRemote(AsyncTaskCallback callback, object state)
        {
            AsyncTask task = DisconnectRemote(callback, state);
            task.Start();
            return task;
        }

        /// <summary>
        /// Cancels the init task and the connect task.
        /// </summary>
        public void CancelTask()
        {
            // Each field is read into a local before the null check, because completion handlers
            // reset these fields.
            IAsyncTask task = _initTask;
            if (task != null)
            {
                task.Cancel();
            }

            task = _connectTask;
            if (task != null)
            {
                task.Cancel();
            }
        }

        /// <summary>
        /// 挂起连接时钟或则启动时钟间隔。
        /// </summary>
        /// <param name="style">The events held back while suspended.</param>
        public void BeginSuspend(SuspendStyle style = SuspendStyle.All)
        {
            // Calls nest. Only the outermost call snapshots State and raises SuspendChanged, and
            // the styles of all nested calls are OR-ed together. For example, BeginSuspend(Online)
            // followed by BeginSuspend(Offline) holds back both until the matching second
            // EndSuspend.
            _suspend++;
            if (_suspend == 1)
            {
                // The mask is reset on the outermost call, so styles from an earlier suspension do
                // not carry over.
                _suspendStyle = SuspendStyle.None;
                // EndSuspend compares against this snapshot to detect an Online or Offline
                // transition.
                _lastState = State;
                OnSuspend(EventArgs.Empty);
            }
            _suspendStyle |= style;
        }

        /// <summary>
        /// 启动连接服务时钟。
        /// </summary>
        /// <param name="reconnect">Whether the held back events are raised.</param>
        public bool EndSuspend(Boolean reconnect = true)
        {
            bool suspend = false;

            // Must pair with BeginSuspend. Only the call that brings the count back to zero raises
            // SuspendChanged and replays held events.
            _suspend--;
            if (_suspend == 0)
            {
                // The same event is raised on entry and on exit. Here _suspend is zero, so
                // handlers reading IsSuspend see false, whereas on entry they see true.
                OnSuspend(EventArgs.Empty);

                if (reconnect)
                {
                    // Only a net change across the whole suspension is replayed. If the state went
                    // Offline, then Online, then Offline again, IsOnline is false and _lastState
                    // is not Online, so nothing is raised even though an Online event was held
                    // back.
                    if (IsOnline)
                    {
                        // _suspend is already zero here, so IsSuspendStyle returns false and
                        // OnOnline raises the event instead of holding it again. The held args are
                        // cleared first, so the replay happens once.
                        if (_lastState != ConnectionState.Online && (_suspendStyle & SuspendStyle.Online) == SuspendStyle.Online)
                        {
                            EventArgs args = _onlineArgs;

                            if (args != null)
                            {
                                // A true return means a held Online or Offline event was raised
                                // here.
                                suspend = true;

                                _onlineArgs = null;

                                OnOnline(args);
                            }
                        }
                    }
                    else if (_lastState == ConnectionState.Online && (_suspendStyle & SuspendStyle.Offline) == SuspendStyle.Offline)
                    {
                        EventArgs args = _offlineArgs;

                        if (args != null)
                        {
                            suspend = true;

                            _offlineArgs = null;

                            OnOffline(args);
                        }
                    }

                    // Unplugged is raised again whenever the flag is still set at the end, whether
                    // or not it was held back or already raised during the suspension.
                    if (_unplugged)
                    {
                        OnUnplug(EventArgs.Empty);
                    }
                }

                // When reconnect is false, or no transition occurred, a held Online or Offline
                // event is discarded and the style mask is cleared for the next suspension.
                _onlineArgs = null;
                _offlineArgs = null;
                _suspendStyle = SuspendStyle.None;
            }

            return suspend;
        }

        /// <summary>
        /// Determines whether the instance is suspended with the specified style.
        /// </summary>
        /// <param name="style"></param>
        /// <returns>
        ///   <c>true</c> if [is suspend style] [the specified style]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSuspendStyle(SuspendStyle style)
        {
            // Every bit of style must be set, and the result is always false when not suspended.
            return IsSuspend && ((_suspendStyle & style) == style);
        }

        /// <summary>
        /// 挂起建立和传输数据。
        /// </summary>
        public void LockSuspend()
        {
            _lockSuspend++;

            if (_lockSuspend == 1)
            {
                OnLockSuspend(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 解除连接服务挂起状态。
        /// </summary>
        /// <returns>Whether a reconnect was requested while locked.</returns>
        public Boolean UnlockSuspend()
        {
            bool needreconnect = false;

            // The same event is raised as in LockSuspend. The return is true once per locked
            // period in which a function was refused, and the flag is then cleared.
            _lockSuspend--;

            if (_lockSuspend == 0)
            {
                OnLockSuspend(EventArgs.Empty);

                if (_needreconnect)
                {
                    needreconnect = true;
                    _needreconnect = false;
                }
            }

            return needreconnect;
        }

        private void OnConnectTaskStepChanged(object sender, AsyncStepChangedEventArgs e)
        {
            // Only Step-kind changes with a real id are forwarded. The cast keeps the numeric
            // value, so StepId and ConnectionStep values must line up.
            if (e.StepId != StepId.None)
            {
                if (e.Kind == StepKind.Step)
                {
                    ConnectionStep step = (ConnectionStep)e.StepId;
                    // A ConnectStep handler setting Cancel cancels the step. While ConnectStep is
                    // suspended no handler runs, so Cancel stays false.
                    e.Cancel = OnConnectStep(e.Owner, e.Description, step, e.Arguments);
                }
            }
        }

        private void OnConnectTaskCompleted(object sender, AsyncTaskCompletedEventArgs e)
        {
            // Frees the slot so the next BeginConnectDevice creates a new task. A task that ends
            // while still Connecting falls back to Offline.
            _connectTask = null;

            if (State == ConnectionState.Connecting)
            {
                State = ConnectionState.Offline;
            }
        }

        /// <summary>
        /// Called when connect failed.
        /// </summary>
        protected void OnConnectFailed(IAsyncTaskContext task)
        {
            // The context must be the task itself, since it is cast to IAsyncTask to read Error.
            OnConnectFailed(new ConnectFailedEventArgs(task, State, ((IAsyncTask)task).Error));
        }

        /// <summary>
        /// Called when disconnect failed.
        /// </summary>
        protected void OnDisconnectFailed(IAsyncTaskContext task)
        {
            OnDisconnectFailed(new ConnectFailedEventArgs(task, State, ((IAsyncTask)task).Error));
        }

        /// <summary>
        /// Raises the <see cref="Online"/> event, or holds it back while suspended.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnOnline(EventArgs e)
        {
            if (!IsSuspendStyle(SuspendStyle.Online))
            {
                EventHandler ev = Online;

                if (ev != null)
                {
                    ev(this, e);
                }
            }
            else
            {
                // Held rather than dropped, so EndSuspend can replay it.
                _onlineArgs = e;
            }
        }

        /// <summary>
        /// Raises the <see cref="Offline"/> event, or holds it back while suspended.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnOffline(EventArgs e)
        {
            if (!IsSuspendStyle(SuspendStyle.Offline))
            {
                // An Offline raised from inside an Offline handler is dropped, not queued. The
                // finally block resets the flag even if a handler throws.
                if (!_raisingOffline)
                {
                    _raisingOffline = true;
                    try
                    {
                        EventHandler ev = Offline;

                        if (ev != null)
                        {
                            ev(this, e);
                        }
                    }
                    finally
                    {
                        _raisingOffline = false;
                    }
                }
            }
            else
            {
                _offlineArgs = e;
            }
        }

        /// <summary>
        /// Raises the <see cref="ConnectFailed"/> event.
        /// </summary>
        /// <param name="e">The <see cref="ConnectFailedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnConnectFailed(ConnectFailedEventArgs e)
        {
            // Unlike Online and Offline, this event and the DisconnectFailed, ConnectStep, Plug
            // and Unplug events are dropped while their style is suspended, not stored.
            if (!IsSuspendStyle(SuspendStyle.ConnectFailed))
            {
                ConnectFailedEventHandler ev = ConnectFailed;

                if (ev != null)
                {
                    ev(this, e);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="DisconnectFailed"/> event.
        /// </summary>
        /// <param name="e">The <see cref="ConnectFailedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDisconnectFailed(ConnectFailedEventArgs e)
        {
            if (!IsSuspendStyle(SuspendStyle.DisconnectFailed))
            {
                ConnectFailedEventHandler ev = DisconnectFailed;

                if (ev != null)
                {
                    ev(this, e);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="ConnectStep"/> event.
        /// </summary>
        /// <param name="task">The asynchronous task.</param>
        /// <param name="description">The description.</param>
        /// <param name="step">The step.</param>
        /// <param name="args">The description arguments.</param>
        /// <returns></returns>
        private bool OnConnectStep(IAsyncTask task, string description, ConnectionStep step, string args)
        {
            ConnectionStepEventArgs e = new ConnectionStepEventArgs(task, description, step, args);
            OnConnectStep(e);

            return e.Cancel;
        }

        /// <summary>
        /// Raises the <see cref="ConnectStep"/> event.
        /// </summary>
        /// <param name="e">The <see cref="ConnectionStepEventArgs"/> instance containing the event data.</param>
        private void OnConnectStep(ConnectionStepEventArgs e)
        {
            if (!IsSuspendStyle(SuspendStyle.ConnectStep))
            {
                ConnectionStepEventHandler ev = _connectStep;

                if (ev != null)
                {
                    ev(this, e);
                }
            }
        }

        /// <summary>
        /// Called when [asking to use function].
        /// </summary>
        /// <param name="functions">The functions.</param>
        /// <returns></returns>
        protected virtual bool OnAskingUseFunction(ClientFunctions functions)
        {
            AskUseFunctionEventArgs e =
                new AskUseFunctionEventArgs(functions);

            OnAskingUseFunction(e);

            // True when there is no handler or no handler set Cancel.
            return !e.Cancel;
        }

        /// <summary>
        /// Called when [asking to use function].
        /// </summary>
        /// <param name="e">The <see cref="AskUseFunctionEventArgs"/> instance containing the event data.</param>
        protected virtual void OnAskingUseFunction(AskUseFunctionEventArgs e)
        {
            AskUseFunctionHandler ev = AskingUseFunction;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        /// <summary>
        /// Called when [state change].
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="target">The connection target.</param>
        /// <returns></returns>
        protected bool OnStateChanging(IAsyncTaskContext task, ConnectionTarget target)
        {
            // Handlers receive the current state and target and choose NewState.
            StateChangeEventArgs e = new StateChangeEventArgs(task, State, target);
            OnStateChanged(e);
            // Whatever NewState the handlers leave is written to State.
            State = e.NewState;
            // The step succeeds only when a handler left NewState at Online. A Ready target
            // therefore yields a false step result, which is why OnConnectDevice ignores that
            // result for Ready and sets the state itself.
            return e.NewState == ConnectionState.Online;
        }

        /// <summary>
        /// Called when [state change].
        /// </summary>
        /// <param name="e">The <see cref="StateChangeEventArgs"/> instance containing the event data.</param>
        protected virtual void OnStateChanged(StateChangeEventArgs e)
        {
            StateChangeEventHandler ev = StateChanged;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        /// <summary>
        /// Called when [suspend].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnSuspend(EventArgs e)
        {
            EventHandler ev = SuspendChanged;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        /// <summary>
        /// Called when [device lock suspend].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnLockSuspend(EventArgs e)
        {
            EventHandler ev = LockSuspendChanged;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        /// <summary>
        /// Marks the device as plugged.
        /// </summary>
        public void SetPlugged()
        {
            // The state is reset to Offline regardless of its previous value.
            _unplugged = false;
            State = ConnectionState.Offline;
            OnPlug(EventArgs.Empty);
        }

        /// <summary>
        /// Marks the device as unplugged.
        /// </summary>
        public void SetUnplugged()
        {
            _unplugged = true;
            State = ConnectionState.Unplug;
            // Local time, taken after the state change. If Unplugged is suppressed now, EndSuspend
            // raises it later because the flag stays set.
            _unplugTime = DateTime.Now;
            OnUnplug(EventArgs.Empty);
        }

        /// <summary>
        /// Called when [plug].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnPlug(EventArgs e)
        {
            if (!IsSuspendStyle(SuspendStyle.Plug))
            {
                EventHandler ev = Plugged;

                if (ev != null)
                {
                    ev(this, e);
                }
            }
        }

        /// <summary>
        /// Called when [unplug].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnUnplug(EventArgs e)
        {
            if (!IsSuspendStyle(SuspendStyle.Unplug))
            {
                EventHandler ev = Unplugged;

                if (ev != null)
                {
                    ev(this, e);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="Disposing"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnDisposing(EventArgs e)
        {
            EventHandler ev = Disposing;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="Disposed"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnDisposed(EventArgs e)
        {
            EventHandler ev = Disposed;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        #region Properties

        IDevice IDeviceConnection.Device
        {
            get { return _device; }
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>The device.</value>
        public DeviceItem Device
        {
            get { return _device; }
        }

        /// <summary>
        /// Gets a value indicating whether the device is ready to connect to user.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is ready; otherwise, <c>false</c>.
        /// </value>
        public bool IsReady
        {
            // Online also counts as ready.
            get { return State == ConnectionState.Ready || State == ConnectionState.Online; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is online.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is online; otherwise, <c>false</c>.
        /// </value>
        public bool IsOnline
        {
            get { return State == ConnectionState.Online; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is suspend and not end suspend.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is suspend; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuspend
        {
            get { return _suspend > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether [device lock suspend].
        /// </summary>
        /// <value>
        /// <c>true</c> if [device lock suspend]; otherwise, <c>false</c>.
        /// </value>
        public bool IsLockSuspend
        {
            get { return _lockSuspend > 0; }
        }

        /// <summary>
        /// 获取此高级客户端的当前状态。
        /// </summary>
        public ConnectionState State
        {
            get
            {
                return _state;
            }

            set
            {
                // A plain assignment that raises no event. StateChanged is raised only through
                // OnStateChanging.
                _state = value;
            }
        }

        /// <summary>
        /// Gets or sets the platform.
        /// </summary>
        /// <value>The platform.</value>
        public PlatformMode Platform
        {
            get { return _platform; }
            set { _platform = value; }
        }

        /// <summary>
        /// Gets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public ConnectionMode Mode
        {
            get { return _mode; }
        }

        /// <summary>
        /// Gets the unplug time.
        /// </summary>
        /// <value>The unplug time.</value>
        public DateTime UnplugTime
        {
            get { return _unplugTime; }
        }

        /// <summary>
        /// Gets a value indicating whether the device is unplugged.
        /// </summary>
        /// <value><c>true</c> if the device is unplugged; otherwise, <c>false</c>.</value>
        public bool IsUnplugged
        {
            get
            {
                return _unplugged;
            }
        }

        #endregion

        #region Public events

        /// <summary>
        /// Occurs when [connect failed].
        /// </summary>
        public event ConnectFailedEventHandler ConnectFailed;

        /// <summary>
        /// Occurs when [disconnect failed].
        /// </summary>
        public event ConnectFailedEventHandler DisconnectFailed;

        /// <summary>
        /// 当连接步骤发生变化时发生。
        /// </summary>
        public event ConnectionStepEventHandler ConnectStep
        {
            add
            {
                // Handlers live in their own delegate field rather than in a field-like event, so
                // the accessor can reach the running task.
                _connectStep = (ConnectionStepEventHandler)Delegate.Combine(_connectStep, value);

                // When subscribing while the connect task runs, the step handler is removed and
                // then re-added. This keeps a single subscription and moves it to the end of the
                // task's invocation list.
                IAsyncTask task = _connectTask;
                if (value != null && task != null)
                {
                    if (task.State == AsyncTaskState.Running)
                    {
                        ((IAsyncTaskEvents)task).StepChanged -= new AsyncStepChangedEventHandler(OnConnectTaskStepChanged);
                        ((IAsyncTaskEvents)task).StepChanged += new AsyncStepChangedEventHandler(OnConnectTaskStepChanged);
                    }
                }
            }

            remove
            {
                _connectStep = (ConnectionStepEventHandler)Delegate.Remove(_connectStep, value);
            }
        }

        /// <summary>
        /// Occurs when online.
        /// </summary>
        public event EventHandler Online;

        /// <summary>
        /// Occurs when going offline from online.
        /// </summary>
        public event EventHandler Offline;

        /// <summary>
        /// Server ask this client if accept function.
        /// </summary>
        public event AskUseFunctionHandler AskingUseFunction;

        /// <summary>
        /// Occurs when the state changes.
        /// </summary>
        public event StateChangeEventHandler StateChanged;

        /// <summary>
        /// Occurs when [suspend].
        /// </summary>
        public event EventHandler SuspendChanged;

        /// <summary>
        /// Occurs when [device lock suspend].
        /// </summary>
        public event EventHandler LockSuspendChanged;

        /// <summary>
        /// 发生当设备重新连接时。
        /// </summary>
        public event EventHandler Plugged;

        /// <summary>
        /// 发生当设备断开连接时。
        /// </summary>
        public event EventHandler Unplugged;

        /// <summary>
        /// Occurs when the instance is disposed.
        /// </summary>
        public event EventHandler Disposing;

        /// <summary>
        /// Occurs after the instance is disposed.
        /// </summary>
        public event EventHandler Disposed;

        #endregion
    }
}

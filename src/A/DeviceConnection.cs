using System;
using System.ComponentModel.Design;
using System.Net;
using ZALRELIN.Device;
using ZALRELIN.Device.Info;

namespace A
{
    /// <summary>
    /// 设备连接的基类
    /// </summary>
    public abstract class DeviceConnection : ServiceContainer, IDeviceConnection, IConnectionPlugManager,
        IDeviceConnectionEvents, IDeviceConnectionEventsPreventing, IDeviceConnectionRebootPreventing
    {
        #region 成员
        /// <summary>
        /// Disposed together with this connection, but only once, guarded by _Disposed.
        /// </summary>
        private DeviceBaseInfo _Device;                         // 所连接的设备
        private DeviceConnectionMode _Mode;                     // 连接方式
        private DeviceConnectionTipStatus _TipStatus;           // 设备状态提示类型
        private bool _Disposed;                                 // 是否已经释放
        private DeviceConnectionStatus _Status = DeviceConnectionStatus.Offline; // 设备当前状态

        private DateTime _UnplugDateTime;                       // 拔板状态开始时间
        private bool _Unplug;                                   // 拔板状态

        // 等待计算的任务
        private IAsyncTask _ConnectingTask;                     // 连接设备中的任务
        private IAsyncTask _WaitReadyTask;                      // 等待设备准备中的任务

        protected readonly IAsyncTaskScheduler _TaskList = new SingleAsyncTaskScheduler();

        private ConnectionStepChangedEventHandler _ConnectStepChanged;

        #region 忽略/延迟状态变更事件
        /// <summary>
        /// Nesting depth of BeginPreventEvents/EndPreventEvents; above zero means events are being
        /// held back.
        /// </summary>
        private int _PreventEventsLevel;                        // 阻止事件发生的层数

        /// <summary>
        /// Flags gathered from every nested BeginPreventEvents call; they are reset only when the
        /// outermost window opens and closes.
        /// </summary>
        private PreventingEvents _PreventingEvents;             // 当前阻止的事件
        /// <summary>
        /// Status taken when the outermost prevention window opened. EndPreventEvents compares it with
        /// the current status to decide which held-back event to replay.
        /// </summary>
        private DeviceConnectionStatus _BeforeChangeStatus;     // 开始阻止事件前的设备状态

        /// <summary>
        /// Nesting depth of BeginPreventReboot/EndPreventReboot; above zero means
        /// IsPreventingReboot is true.
        /// </summary>
        private int _PreventRebootLevel;

        /// <summary>
        /// Set when a shutdown or reboot was asked for while reboots were prevented.
        /// EndPreventReboot reports it once and then clears it.
        /// </summary>
        private bool _IsRebooting;

        /// <summary>
        /// Re-entrancy guard: a DisConnected raised from inside a DisConnected handler is
        /// dropped, not queued.
        /// </summary>
        private bool _InOnDisConnected;

        /// <summary>
        /// Only the last held-back argument is kept; an earlier one is overwritten.
        /// </summary>
        private EventArgs _DelayedDisConnectedEventArgs;        // 延迟到恢复更新时的事件的参数
        private EventArgs _DelayedConnectedEventArgs;           // 延迟到恢复更新时的事件的参数
        #endregion
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化 DeviceConnection 实例
        /// </summary>
        /// <param name="device"></param>
        /// <param name="mode"></param>
        public DeviceConnection(DeviceBaseInfo device, DeviceConnectionMode mode)
        {
            this._Device = device;
            this._Mode = mode;
        }

        protected override void Dispose(bool disposing)
        {
            // Runs on every call, including from the finalizer and repeated Dispose calls, and
            // before the base cleanup, so pending wait/connect tasks are aborted first.
            CancelConnect();
            base.Dispose(disposing);
            // Makes the device dispose and the Disposed event happen only once however often this
            // is called.
            if (!this._Disposed)
            {
                this._Disposed = true;

                IDisposable device = this._Device;
                if (device != null)
                    device.Dispose();
                OnDisposed(EventArgs.Empty);
            }
        }

        ~DeviceConnection()
        {
            Dispose(false);
        }
        #endregion

        #region 异步连接/断开等
        #region 辅助连接过程方法
        /// <summary>
        /// 创建连接设备的任务
        /// </summary>
        public abstract AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, nint wndOwner,
            ConnectionOptions options,
            SyncCompletedHandler callback, object userState);

        /// <summary>
        /// 连接前的准备检查
        /// </summary>
        /// <returns></returns>
        public abstract DeviceConnectPrepareStatus ConnectPrepareCheck();

        public void AddServiceProvider<T>(T service) {
            base.AddService(typeof(T), service);
        }

        public T GetServiceProvider<T>() {
            return (T)base.GetService(typeof(T));
        }

        /// <summary>
        /// 获取设备等待的异步任务
        /// </summary>
        /// <param name="expectState"></param>
        /// <param name="options"></param>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public virtual AsyncTask GetWaitReadyTask(WaitReadyState expectState, ConnectionOptions options,
            SyncCompletedHandler callback, object userState)
        {
            // Stored so CancelConnect can abort it; ExecuteWaitReady clears it when the wait
            // finishes.
            AsyncTask task = AsyncTask.NewTask<WaitReadyState, ConnectionOptions>(string.Empty,
                new AsyncTaskFunc<WaitReadyState, ConnectionOptions>(ExecuteWaitReady),
                expectState, options, callback, userState);
            _WaitReadyTask = task;
            return task;
        }

        public virtual AsyncTask GetRetryAuthTask(SyncCompletedHandler callback, object userState) {
            return new AsyncTask(new AsyncTaskHandler(DoRetryAuth), null, callback, userState);
        }

        public virtual AsyncTask GetConnectTask(DeviceConnectionToStatus toStatus, nint wndOwner, ConnectionOptions options,
            SyncCompletedHandler callback, object userState) {
            return AsyncTask.NewTask<DeviceConnectionToStatus, nint, ConnectionOptions>(string.Empty,
                new AsyncTaskFunc<DeviceConnectionToStatus, nint, ConnectionOptions>(DoConnection),
                toStatus, wndOwner, options, callback, userState);
        }

        public virtual AsyncTask GetDisConnectTask(SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(new AsyncTaskHandler(DoDisConnect), null, callback, userState);
        }

        /// <summary>
        /// 获取设备的推出异步任务。
        /// </summary>
        /// <remarks>如果推出成功，则会导致设备进入拔板状态。</remarks>
        /// <param name="options"></param>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public virtual AsyncTask GetEjectTask(EjectDeviceOptions options, SyncCompletedHandler callback, object userState) {
            return AsyncTask.NewTask<EjectDeviceOptions>(string.Empty, new AsyncTaskFunc<EjectDeviceOptions>(DoEject),
                options, callback, userState);
        }

        public virtual AsyncTask GetShutdownTask(DeviceShutdownKind kind, SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(new AsyncTaskHandler(DoShutdown), kind, callback, userState);
        }

        /// <summary>
        /// 等待设备准备好
        /// </summary>
        /// <remarks>子类应该重写此方法以改变默认行为</remarks>
        /// <param name="task"></param>
        /// <param name="expectState"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        protected virtual bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            return false;
        }

        /// <summary>
        /// 重新验证并设置进入高权限模式
        /// </summary>
        /// <returns>任务是否继续</returns>
        protected virtual bool DoRetryAuth(IAsyncTaskExecution task, object state)
        {
            return false;
        }

        /// <summary>
        /// 设备连接操作
        /// </summary>
        /// <remarks>子类应该重写此方法以改变默认行为</remarks>
        /// <param name="task"></param>
        /// <param name="toStatus"></param>
        /// <param name="wndOwner"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        protected virtual bool DoConnection(IAsyncTaskExecution task, DeviceConnectionToStatus toStatus, nint wndOwner,
            ConnectionOptions options)
        {
            // 默认实现步骤, 子类可以直接继承
            WaitReadyState expectState = WaitReadyState.Ready;

            switch (toStatus)
            {
                case DeviceConnectionToStatus.Exists:
                    expectState = WaitReadyState.Exists;
                    break;
                case DeviceConnectionToStatus.Ready:
                    expectState = WaitReadyState.Ready;
                    break;
                case DeviceConnectionToStatus.Online:
                    expectState = WaitReadyState.AllReady;
                    break;
            }

            // The wait task reports to the parent task with 0.2 weight. For target Online the
            // second step takes the remaining 0.8.
            AsyncTask waitTask = GetWaitReadyTask(expectState, options, null, null);
            
            // A failed wait ends the attempt with false for every target.
            if (task.ExecuteTask(waitTask, string.Empty, TaskStep.None, 0.2))
            {
                switch (toStatus)
                {
                    case DeviceConnectionToStatus.Exists:
                        return true;
                    case DeviceConnectionToStatus.Ready:
                        AsyncTask finalTask = AsyncTask.NewTask<DeviceConnectionToStatus>(string.Empty,
                            new AsyncTaskFunc<DeviceConnectionToStatus>(OnFinalConnection),
                            toStatus, null, null);
                        // The result of the final-connection step is ignored here; target Ready
                        // always ends as Ready.
                        task.ExecuteTask(finalTask);

                        // Set after the final-connection step, so this overwrites any status the
                        // FinalConnection handlers chose.
                        Status = DeviceConnectionStatus.Ready;
                        return true;
                    case DeviceConnectionToStatus.Online:
                        AsyncTask connTask = AsyncTask.NewTask<DeviceConnectionToStatus>(string.Empty,
                            new AsyncTaskFunc<DeviceConnectionToStatus>(OnFinalConnection),
                            toStatus, null, null);
                        // Online only if the final-connection step succeeds, which means the handlers left
                        // the status as Online.
                        if (task.ExecuteTask(connTask, string.Empty, TaskStep.None, 0.8))
                        {
                            Status = DeviceConnectionStatus.Online;
                            return true;
                        }
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// 使设备进入断开状态
        /// </summary>
        /// <returns>是否已断开</returns>
        protected virtual bool DoDisConnect(IAsyncTaskExecution task, object state)
        {
            DeviceConnectionStatus status = this.Status;
            // The status is changed before the event is raised, so handlers already see Offline.
            // DisConnected fires only when leaving Online.
            Status = DeviceConnectionStatus.Offline;
            if (status == DeviceConnectionStatus.Online)
            {
                OnDisConnected(EventArgs.Empty);
            }
            return true;
        }

        /// <summary>
        /// 设备推出操作
        /// </summary>
        /// <param name="task"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        protected virtual bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            // Ejecting always puts the connection into the unplug state and raises Losted.
            OnLosted();
            return true;
        }

        /// <summary>
        /// 检查是否未阻止关机或重启。
        /// <para>
        /// 当正在阻止关机或重启时返回 False，
        /// 并记录期间发生过重启请求。</para>
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        protected bool CheckAndRecordRebootNotPreventing(DeviceShutdownKind kind)
        {
            // True means the shutdown or reboot can go ahead now. False means reboots are being
            // prevented; the request is only recorded and reported by EndPreventReboot.
            bool notPreventing = !this.IsPreventingReboot;
            if (!notPreventing)
            {
                this._IsRebooting = true;
            }
            return notPreventing;
        }

        /// <summary>
        /// 设备关机和重启操作
        /// </summary>
        /// <returns></returns>
        protected virtual bool DoShutdown(IAsyncTaskExecution task, DeviceShutdownKind kind)
        {
            // Only records the shutdown or reboot request. The task always reports false, whatever the check
            // returned.
            this.CheckAndRecordRebootNotPreventing(kind);

            return false;
        }
        #endregion

        #region 上层调用
        /// <summary>
        /// 建立连接到设备
        /// </summary>
        /// <param name="toStatus">连接的目标状态</param>
        /// <param name="wndOwner">窗口句柄</param>
        /// <param name="options">连接选项</param>
        /// <param name="callback">用于接收异步任务完成通知的代理</param>
        /// <returns>异步任务</returns>
        public IAsyncTask BeginConnect(
            DeviceConnectionToStatus toStatus,
            nint wndOwner,
            ConnectionOptions options,
            SyncCompletedHandler callback, 
            object userState)
        {
            // A connect already in progress is joined: the caller's callback is attached to it and
            // no second task is created.
            AsyncTask task = _ConnectingTask as AsyncTask;
            if (task != null)
            {
                task.RemoveCompleteEvent(callback);
                task.AddCompleteEvent(callback, userState);
                return task;
            }

            // Join Task
            callback = (SyncCompletedHandler)Delegate.Combine(
                callback,
                new SyncCompletedHandler(OnConnectTaskCompleted));
            task = GetBeginConnectTask(toStatus, wndOwner, options, callback, userState);

            // Subscribed before the task starts so that no early step is missed.
            task.StepChanged += OnTaskStepChanged;

            // Stored before starting, so a BeginConnect made while this task runs joins it instead
            // of starting another.
            this._ConnectingTask = task;
            _TaskList.Add(task);
            task.Start();
            return task;
        }

        public IAsyncTask WaitReady(WaitReadyState expectState, ConnectionOptions options,
            SyncCompletedHandler callback, 
            object userState)
        {
            // Here OnWaitReadyCompleted is combined first, so the Completed notification reaches
            // ConnectStepChanged handlers before the caller's callback runs.
            AsyncTask task = GetWaitReadyTask(expectState, options,
                (SyncCompletedHandler)Delegate.Combine(
                    new SyncCompletedHandler(OnWaitReadyCompleted),
                    callback),
                userState);
            task.StepChanged += OnTaskStepChanged;

            task.Start();
            return task;
        }
         
        public IAsyncTask RetryAuth(SyncCompletedHandler callback, object userState) {
            AsyncTask task = GetRetryAuthTask(callback, userState);
            task.Start();
            return task;
        }

        public IAsyncTask DisConnect(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = GetDisConnectTask(callback, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Eject(EjectDeviceOptions options, SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = GetEjectTask(options, callback, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Shutdown(DeviceShutdownKind kind, SyncCompletedHandler callback, object userState) {
            AsyncTask task = GetShutdownTask(kind, callback, userState);
            task.Start();
            return task;
        }

        private bool DoShutdown(IAsyncTaskExecution task, object state)
        {
            return DoShutdown(task, (DeviceShutdownKind)state);
        }

        private bool ExecuteWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            // The progress step is skipped while the status says drivers must be installed or
            // updated.
            if (Status != DeviceConnectionStatus.NeedDrivers && Status != DeviceConnectionStatus.NeedUpdateDrivers)
            {
                task.OnStepChanging(FDB.I(2181), TaskStep.DeviceConnecting);
            }
            bool result = DoWaitReady(task, expectState, options);

            // Cleared whether the wait succeeded or not, so CancelConnect does not abort a
            // finished task.
            _WaitReadyTask = null;
            return result;
        }
        #endregion
        
        #region 辅助
        public virtual AsyncTask GetStartTcpListenTask(IPEndPoint host, 
            SyncCompletedHandler callback, object userState) {
            return AsyncTask.NewTask<IPEndPoint>(string.Empty, new AsyncTaskFunc<IPEndPoint>(DoStartTcpListen),
                host, callback, userState);
        }

        public virtual AsyncTask GetStopTcpListenTask(SyncCompletedHandler callback, object userState) {
            return AsyncTask.NewTask(string.Empty, new AsyncTaskFunc(DoStopTcpListen), callback, userState);
        }
        
        protected virtual bool DoStartTcpListen(IAsyncTaskExecution task, IPEndPoint host) {
            return false;
        }

        protected virtual bool DoStopTcpListen(IAsyncTaskExecution task) {
            return false;
        }

        public IAsyncTask StartTcpListen(IPEndPoint host, SyncCompletedHandler callback, object userState) {
            AsyncTask task = GetStartTcpListenTask(host, callback, userState);
            task.Start();
            return task;
        }

        public IAsyncTask StopTcpListen(SyncCompletedHandler callback, object userState) {
            AsyncTask task = GetStopTcpListenTask(callback, userState);
            task.Start();
            return task;
        }

        public void CancelConnect()
        {
            // Read into locals because completion handlers may null these fields at the same time.
            IAsyncTask waiting = _WaitReadyTask;
            if (waiting != null)
                waiting.Cancel();
            IAsyncTask connecting = _ConnectingTask;
            if (connecting != null)
                connecting.Cancel();
        }
        #endregion
        #endregion

        #region 忽略/延迟状态变更事件
        /// <summary>
        /// 开始预防发生事件
        /// </summary>
        public void BeginPreventEvents(PreventingEvents preventingEvents = PreventingEvents.AllConnect)
        {
            // Nested calls only add flags. Only the first call resets them, takes the status
            // snapshot and raises PreventingEventsChanged.
            _PreventEventsLevel++;
            if (_PreventEventsLevel == 1)
            {
                _PreventingEvents = PreventingEvents.None;
                _BeforeChangeStatus = Status;
                OnPreventingEventsChanged(EventArgs.Empty);
            }

            this._PreventingEvents |= preventingEvents;
        }

        /// <summary>
        /// 结束预防发生事件
        /// </summary>
        /// <returns></returns>
        public bool EndPreventEvents(bool reRaiseEvents = true)
        {
            bool hasOccurs = false;
            // Only the outermost End does anything else. An End without a matching Begin drives
            // the counter below zero, and IsPreventingEvents then stays false.
            _PreventEventsLevel--;
            if (_PreventEventsLevel == 0)
            {
                // Raised before any replay. The counter is already zero, so replayed events pass
                // CheckIsPreventingEvents and are raised directly.
                OnPreventingEventsChanged(EventArgs.Empty);

                if (reRaiseEvents)
                {
                    if (IsOnline)
                    {
                        // The held-back Connected event is replayed only if the device came
                        // online during the window and Connected events were being held back.
                        if (_BeforeChangeStatus != DeviceConnectionStatus.Online
                            && (this._PreventingEvents & PreventingEvents.Connected) == PreventingEvents.Connected)
                        {
                            EventArgs eventArgs = this._DelayedConnectedEventArgs;
                            if (eventArgs != null)
                            {
                                hasOccurs = true;
                                _DelayedConnectedEventArgs = null;
                                OnConnected(eventArgs);
                            }
                        }
                    }
                    else
                    {
                        // The held-back DisConnected event is replayed only if the device went
                        // from Online to not online during the window.
                        if (_BeforeChangeStatus == DeviceConnectionStatus.Online
                            && (this._PreventingEvents & PreventingEvents.DisConnected) == PreventingEvents.DisConnected)
                        {
                            EventArgs eventArgs = this._DelayedDisConnectedEventArgs;
                            if (eventArgs != null)
                            {
                                hasOccurs = true;
                                _DelayedDisConnectedEventArgs = null;
                                OnDisConnected(eventArgs);
                            }
                        }
                    }
                    
                    // If the unplug state is still on, Losted is raised again even if it was
                    // already raised during the window.
                    if (_Unplug)
                    {
                        OnLosted(EventArgs.Empty);
                    }
                }
                // Any Connected event that was not replayed is dropped here, including when
                // reRaiseEvents is false.
                _DelayedConnectedEventArgs = null;
                _PreventingEvents = PreventingEvents.None;
            }

            // True only if a held-back Connected or DisConnected event was replayed.
            return hasOccurs;
        }

        /// <summary>
        /// 检查设备是否防止某种事件发生
        /// </summary>
        /// <param name="preventingEvents">检查是否防止某种事件</param>
        /// <returns></returns>
        public bool CheckIsPreventingEvents(PreventingEvents preventingEvents) {
            // All of the given flags must be set; preventing only some of them does not count.
            return this.IsPreventingEvents 
                && (this._PreventingEvents & preventingEvents) == preventingEvents;
        }

        /// <summary>
        /// 开始预防关机或重启的发生
        /// </summary>
        public void BeginPreventReboot() {
            // Counts nested calls. PreventingRebootChanged is raised only on the first call and on
            // the last matching End.
            this._PreventRebootLevel++;
            if (this._PreventRebootLevel == 1) {
                OnPreventingRebootChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 结束预防关机或重启的发生
        /// </summary>
        /// <returns></returns>
        public bool EndPreventReboot() {
            bool hasOccurs = false;
            this._PreventRebootLevel--;
            if (this._PreventRebootLevel == 0) {
                OnPreventingRebootChanged(EventArgs.Empty);
                // Reports, once, whether a shutdown or reboot was asked for while prevented.
                if (_IsRebooting) {
                    hasOccurs = true;
                    _IsRebooting = false;
                }
            }
            return hasOccurs;
        }
        #endregion

        #region 状态改变通知
        #region 连接结果的回调
        private void OnTaskStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            // Only steps with a value and no status set are forwarded. A handler that sets Cancel
            // asks the running task to stop.
            if (e.Value != TaskStep.None)
            {
                TaskCompletedStatus status = e.Status;
                if (status == TaskCompletedStatus.None)
                {
                    ConnectionStep step = (ConnectionStep)e.Value;
                    e.Cancel = DoConnectStepChanged(e.Task, e.Name, step, e.ValueName);
                }
            }
        }

        private void OnWaitReadyCompleted(object sender, SyncCompletedEventArgs e)
        {
            this.DoConnectStepChanged(e.Task, string.Empty, ConnectionStep.Completed, string.Empty);
        }

        private void OnConnectTaskCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Runs after the caller's callback. It clears the joined task so the next BeginConnect
            // starts a new one, and it turns a status stuck at Connecting back into Offline.
            _ConnectingTask = null;
            _TipStatus = DeviceConnectionTipStatus.None;
            if (Status == DeviceConnectionStatus.Connecting)
                Status = DeviceConnectionStatus.Offline;

            this.DoConnectStepChanged(e.Task, string.Empty, ConnectionStep.Completed, string.Empty);
        }

        protected void OnBeginConnected(IAsyncTaskExecution task)
        {
            OnBeginConnected(new DeviceConnectingEventArgs(task, Status, task.IsCancelled));
        }

        protected void OnEndConnected(IAsyncTaskExecution task)
        {
            OnEndConnected(new DeviceConnectingEventArgs(task, Status, task.IsCancelled));
        }

        /// <summary>
        /// 引发 Connected 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnConnected(EventArgs e)
        {
            // While Connected events are held back, only the latest argument is kept, for
            // EndPreventEvents to replay.
            if (!CheckIsPreventingEvents(PreventingEvents.Connected))
            {
                EventHandler handler = Connected;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
            else
            {
                _DelayedConnectedEventArgs = e;
            }
        }

        /// <summary>
        /// 引发 DisConnected 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDisConnected(EventArgs e)
        {
            // While DisConnected events are held back, only the latest argument is kept, for
            // EndPreventEvents to replay.
            if (!CheckIsPreventingEvents(PreventingEvents.DisConnected))
            {
                if (!_InOnDisConnected)
                {
                    _InOnDisConnected = true;
                    try
                    {
                        EventHandler handler = DisConnected;
                        if (handler != null)
                        {
                            handler(this, e);
                        }
                    }
                    finally
                    {
                        _InOnDisConnected = false;
                    }
                }
            }
            else
            {
                _DelayedDisConnectedEventArgs = e;
            }
        }

        /// <summary>
        /// 引发 BeginConnected 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBeginConnected(DeviceConnectingEventArgs e)
        {
            if (!CheckIsPreventingEvents(PreventingEvents.BeginConnected))
            {
                DeviceConnectingEventHandler handler = BeginConnected;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// 引发 EndConnected 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnEndConnected(DeviceConnectingEventArgs e)
        {
            if (!CheckIsPreventingEvents(PreventingEvents.EndConnected))
            {
                DeviceConnectingEventHandler handler = EndConnected;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// 发送异步通知到任务执行器，如果不需要中断任务，就直接返回
        /// </summary>
        /// <returns></returns>
        private bool DoConnectStepChanged(IAsyncTask task, string stepName, 
                                     ConnectionStep step,
                                     string msg)
        {
            // Handlers report through Cancel. With no handlers, or while the step is being held
            // back, the result is false and the task goes on.
            ConnectionStepChangedEventArgs eventArgs = new ConnectionStepChangedEventArgs(task, stepName, step, msg);
            DoConnectStepChanged(eventArgs);
            return eventArgs.Cancel;
        }

        private bool IsCriticalConnectStep(ConnectionStep step)
        {
            // These steps need the user, or mark the end. They are gated by CriticalConnectStep;
            // all other steps are gated by NormalConnectStep.
            switch (step)
            {
                case ConnectionStep.NeedDebuggingMode:
                case ConnectionStep.NeedAuth:
                case ConnectionStep.NeedUnlock:
                case ConnectionStep.NeedReplug:
                case ConnectionStep.NeedReboot:
                case ConnectionStep.UserDeniedAuth:
                case ConnectionStep.Completed:
                case ConnectionStep.NeedAllowUnknownSource:
                case ConnectionStep.ConfirmInstallDaemon:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 处理连接过程中弹出提示的请求, 确定是否要中断本次设备连接
        /// </summary>
        /// <param name="e"></param>
        private void DoConnectStepChanged(ConnectionStepChangedEventArgs e)
        {
            bool critical = IsCriticalConnectStep(e.Step);
            if (!critical && !CheckIsPreventingEvents(PreventingEvents.NormalConnectStep) || 
                critical && !CheckIsPreventingEvents(PreventingEvents.CriticalConnectStep))
            {
                ConnectionStepChangedEventHandler handler = _ConnectStepChanged;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        protected virtual bool OnShutdowning(DeviceShutdownKind kind) {
            DeviceShutdowningEventArgs args = new DeviceShutdowningEventArgs(kind);
            OnShutdowning(args);
            // True means no handler cancelled.
            return !args.Cancel;
        }

        /// <summary>
        /// 引发 Shutdowning 事件
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnShutdowning(DeviceShutdowningEventArgs args)
        {
            DeviceShutdowningEventHandler handler = Shutdowning;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion
        protected bool OnFinalConnection(IAsyncTaskExecution task, DeviceConnectionToStatus toStatus) {
            // Handlers may change the resulting status through e.Status. It is written back, and
            // only Online counts as success.
            DeviceConnectionEventArgs e = new DeviceConnectionEventArgs(task, Status, toStatus);
            OnFinalConnection(e);
            Status = e.Status;
            return e.Status == DeviceConnectionStatus.Online;
        }

        /// <summary>
        /// 引发 FinalConnection 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnFinalConnection(DeviceConnectionEventArgs e) {
            DeviceConnectionEventHandler handler = FinalConnection;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 引发 PreventingEventsChanged 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPreventingEventsChanged(EventArgs e)
        {
            EventHandler handler = PreventingEventsChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 引发 PreventingRebootChanged 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPreventingRebootChanged(EventArgs e)
        {
            EventHandler handler = PreventingRebootChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 引发 Plugged 事件
        /// </summary>
        public void OnPlugged()
        {
            // Leaving the unplug state. The status is set before Plugged is raised, so
            // handlers see Offline.
            _Unplug = false;
            Status = DeviceConnectionStatus.Offline;
            OnPlugged(EventArgs.Empty);
        }


        /// <summary>
        /// 引发 Losted 事件, 进入拔板状态
        /// </summary>
        public void OnLosted()
        {
            // Enters the unplug state and records when it began. EndPreventEvents raises Losted
            // again while this flag is still set.
            _Unplug = true;
            Status = DeviceConnectionStatus.Unplug;
            _UnplugDateTime = DateTime.Now;
            OnLosted(EventArgs.Empty);
        }

        /// <summary>
        /// 引发 Plugged 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPlugged(EventArgs e)
        {
            if (!CheckIsPreventingEvents(PreventingEvents.Plugged))
            {
                EventHandler handler = Plugged;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// 引发 Losted 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnLosted(EventArgs e)
        {
            if (!CheckIsPreventingEvents(PreventingEvents.Losted))
            {
                EventHandler handler = Losted;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// 引发 Disposed 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDisposed(EventArgs e)
        {
            EventHandler handler = Disposed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 引发 TcpListenChanged 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnTcpListenChanged(EventArgs e) {
            EventHandler handler = TcpListenChanged;
            if (handler != null) {
                handler(this, e);
            }
        }
        #endregion

        #region 属性
        IDeviceBaseInfo IDeviceConnection.DeviceInfo
        {
            get { return this._Device; }
        }

        /// <summary>
        /// 所连接的设备
        /// </summary>
        public DeviceBaseInfo DeviceInfo
        {
            get { return this._Device; }
        }

        /// <summary>
        /// 设备是否已就绪或已连接
        /// </summary>
        public bool IsReady
        {
            // Ready counts as ready but not as online.
            get { return Status == DeviceConnectionStatus.Ready || Status == DeviceConnectionStatus.Online; }
        }

        /// <summary>
        /// 设备是否已连接
        /// </summary>
        public bool IsOnline
        {
            get { return Status == DeviceConnectionStatus.Online; }
        }

        /// <summary>
        /// 是否正在预防发生事件
        /// </summary>
        public bool IsPreventingEvents
        {
            get { return this._PreventEventsLevel > 0; }
        }

        /// <summary>
        /// 是否正在预防关机或重启
        /// </summary>
        public bool IsPreventingReboot
        {
            get { return this._PreventRebootLevel > 0; }
        }

        /// <summary>
        /// 设备当前状态
        /// </summary>
        public DeviceConnectionStatus Status
        {
            get { return this._Status; }
            set { this._Status = value; }
        }

        /// <summary>
        /// 设备状态提示类型
        /// </summary>
        public DeviceConnectionTipStatus TipStatus
        {
            get { return this._TipStatus; }
            set { this._TipStatus = value; }
        }

        /// <summary>
        /// 连接方式
        /// </summary>
        public DeviceConnectionMode Mode
        {
            get { return this._Mode; }
        }

        /// <summary>
        /// 拔板状态开始时间
        /// </summary>
        public DateTime LostTime
        {
            get { return this._UnplugDateTime; }
        }

        /// <summary>
        /// 是否处于拔板状态
        /// </summary>
        public bool IsLosted
        {
            get { return this._Unplug; }
        }
        #endregion

        #region 事件
        public event DeviceConnectingEventHandler BeginConnected;

        public event DeviceConnectingEventHandler EndConnected;

        public event ConnectionStepChangedEventHandler ConnectStepChanged
        {
            add
            {
                // A new handler re-attaches the step listener to a running connect task. It is
                // removed first so that it is never attached twice.
                _ConnectStepChanged = (ConnectionStepChangedEventHandler)Delegate.Combine(_ConnectStepChanged, value);
                IAsyncTask task = _ConnectingTask;
                if (value != null)
                {
                    if (task != null && task.State == AsyncTaskState.Running)
                    {
                        ((IAsyncTaskEvents)task).StepChanged -= OnTaskStepChanged;
                        ((IAsyncTaskEvents)task).StepChanged += OnTaskStepChanged;
                    }
                }
            }
            remove
            {
                _ConnectStepChanged = (ConnectionStepChangedEventHandler)Delegate.Remove(_ConnectStepChanged, value);
            }
        }

        public event EventHandler Connected;

        public event EventHandler DisConnected;

        public event DeviceShutdowningEventHandler Shutdowning;

        public event DeviceConnectionEventHandler FinalConnection;

        public event EventHandler PreventingEventsChanged;

        public event EventHandler PreventingRebootChanged;

        public event EventHandler Plugged;

        public event EventHandler Losted;

        public event EventHandler Disposed;

        public event EventHandler TcpListenChanged;
        #endregion
    }
}

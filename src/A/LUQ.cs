using System;
using System.Net;
using ZALRELIN.Device;

namespace A
{
    /// <summary>
    /// 设备连接的基类
    /// </summary>
    public abstract class LUQ : HYN, RUQ, ZUQ, TUQ, MUQ, AUQ
    {
        #region 成员
        /// <summary>
        /// Disposed together with this connection, but only once, guarded by _Disposed.
        /// </summary>
        private WOB _Device;                                    // 所连接的设备
        private GUQ _Driver;                                    // 设备驱动管理器
        private EUQ _UsbLink;                                   // USB数据通道
        private bool _Disposed;                                 // 是否已经释放
        private YUQ _Status = YUQ.Offline;                      // 设备当前状态

        private DateTime _UnplugDateTime;                       // 拔板状态开始时间
        private bool _Unplug;                                   // 拔板状态

        // 等待计算的任务
        private XJN _ConnectingTask;                            // 连接设备中的任务
        private XJN _LinkingTask;                               // 建立通信中的任务

        protected readonly TJN _TaskList = new PAN();

        private ODB _Handurgan;

        #region 忽略/延迟状态变更事件
        /// <summary>
        /// Nesting depth of BeginIgnoreRefresh/EndIgnoreRefresh; above zero means events are being
        /// held back.
        /// </summary>
        private int _IgnoreCounter;                             // 暂停更新界面刷新计数

        /// <summary>
        /// Flags gathered from every nested BeginIgnoreRefresh call; they are reset only when the
        /// outermost window opens and closes.
        /// </summary>
        private JUQ _IgnoreFlags;                               // 延迟敏感事件标志
        /// <summary>
        /// Status taken when the outermost ignore window opened. EndIgnoreRefresh compares it with
        /// the current status to decide which held-back event to replay.
        /// </summary>
        private YUQ _IgnoreLastStatus;                          // 延迟事件后的状态

        /// <summary>
        /// Nesting depth of BeginObservingRefresh/EndObservingRefresh; above zero means
        /// IsObservingRefresh is true.
        /// </summary>
        private int _StatusSensitiveIgnoreCount;

        /// <summary>
        /// Set when a refresh was asked for while observing. EndObservingRefresh reports it once
        /// and then clears it.
        /// </summary>
        private bool _IgnoreRefreshOccurs;

        /// <summary>
        /// Re-entrancy guard: a StatusChanged raised from inside a StatusChanged handler is
        /// dropped, not queued.
        /// </summary>
        private bool _RaisingStatusChanged;

        /// <summary>
        /// Only the last held-back argument is kept; an earlier one is overwritten.
        /// </summary>
        private EventArgs _DelayedStatusChangedEventArgs;       // 延迟到恢复更新时的事件的参数
        private EventArgs _DelayedWiFiStatusChangedEventArgs;   // 延迟到恢复更新时的事件的参数
        #endregion
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化 DeviceConnection 实例
        /// </summary>
        /// <param name="device"></param>
        /// <param name="driverManager"></param>
        public LUQ(WOB device, GUQ driverManager)
        {
            this._Device = device;
            this._Driver = driverManager;
        }

        protected override void IL(bool disposing)
        {
            // Runs on every call, including from the finalizer and repeated Dispose calls, and
            // before the base cleanup, so pending link/connect tasks are aborted first.
            AbortRuningTask();
            base.IL(disposing);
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

        ~LUQ()
        {
            IL(false);
        }
        #endregion

        #region 异步连接/断开等
        #region 辅助连接过程方法
        /// <summary>
        /// 创建连接设备的任务
        /// </summary>
        public abstract YMN CreateConnectingTask(FUQ target, nint hwindow, SDB identifier,
            SyncCompletedHandler callback, object userState);

        /// <summary>
        /// 获取设备驱动类型
        /// </summary>
        /// <returns></returns>
        public abstract CUQ GetDriverType();

        public void AddServiceProvider<T>(T service) {
            base.AddService(typeof(T), service);
        }

        public T GetServiceProvider<T>() {
            return (T)base.GetService(typeof(T));
        }

        /// <summary>
        /// 建立指定级别的通信
        /// </summary>
        /// <param name="level"></param>
        /// <param name="identifier"></param>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public virtual YMN TryToLink(KUQ level, SDB identifier, SyncCompletedHandler callback, object userState)
        {
            // Stored so AbortRuningTask can abort it; OnLinking clears it when the link step
            // finishes.
            YMN task = YMN.YV<KUQ, SDB>(string.Empty, new KRN<KUQ, SDB>(OnLinking),
                level, identifier, callback, userState);
            _LinkingTask = task;
            return task;
        }

        public virtual YMN TryToOffline(SyncCompletedHandler callback, object userState) {
            return new YMN(new OMN(OnTryToOffline), null, callback, userState);
        }

        public virtual YMN TryToOnline(FUQ target, nint hwindow, SDB identifier,
            SyncCompletedHandler callback, object userState) {
            return YMN.YV<FUQ, nint, SDB>(string.Empty, new FRN<FUQ, nint, SDB>(OnTryToOnline),
                target, hwindow, identifier, callback, userState);
        }

        public virtual YMN GoOffline(SyncCompletedHandler callback, object userState)
        {
            return new YMN(new OMN(OnOffline), null, callback, userState);
        }

        /// <summary>
        /// 尝试提供特征。
        /// </summary>
        /// <remarks>如果提供特征成功，则会导致设备进入拔板状态。</remarks>
        /// <param name="characteristic"></param>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public virtual YMN TryToProvideCharacteristic(UOB characteristic, SyncCompletedHandler callback, object userState) {
            return YMN.YV<UOB>(string.Empty, new ERN<UOB>(OnProvideCharacteristic),
                characteristic, callback, userState);
        }

        public virtual YMN TryToObservingRefresh(LDB target, SyncCompletedHandler callback, object userState)
        {
            return new YMN(new OMN(OnCancelObservingRefresh), target, callback, userState);
        }

        /// <summary>
        /// 尝试建立指定级别的通信
        /// </summary>
        /// <remarks>子类应该重写此方法以改变默认行为</remarks>
        /// <param name="task"></param>
        /// <param name="level"></param>
        /// <param name="identifier"></param>
        /// <returns></returns>
        protected virtual bool OnTryToLink(GJN task, KUQ level, SDB identifier)
        {
            return false;
        }

        /// <summary>
        /// 尝试请求设备断开
        /// </summary>
        /// <returns>是否允许断开</returns>
        protected virtual bool OnTryToOffline(GJN task, object state)
        {
            return false;
        }

        /// <summary>
        /// 尝试请求设备建立连接
        /// </summary>
        /// <remarks>子类应该重写此方法以改变默认行为</remarks>
        /// <param name="task"></param>
        /// <param name="target"></param>
        /// <param name="hwindow"></param>
        /// <param name="identifier"></param>
        /// <returns></returns>
        protected virtual bool OnTryToOnline(GJN task, FUQ target, nint hwindow, SDB identifier)
        {
            // 默认实现步骤, 子类可以直接继承
            KUQ linkLevel = KUQ.DL;

            switch (target)
            {
                case FUQ.I:
                    linkLevel = KUQ.Z;
                    break;
                case FUQ.Z:
                    linkLevel = KUQ.DL;
                    break;
                case FUQ.DL:
                    linkLevel = KUQ.LL;
                    break;
            }

            // The link task reports to the parent task with 0.2 weight. For target DL the second
            // step takes the remaining 0.8.
            YMN linkTask = TryToLink(linkLevel, identifier, null, CDB.I);
            
            // A failed link ends the attempt with false for every target.
            if (task.NB(linkTask, string.Empty, (IAN)0, 0.2))
            {
                switch (target)
                {
                    case FUQ.I:
                        return true;
                    case FUQ.Z:
                        YMN driverTask = YMN.YV<FUQ>(string.Empty, new ERN<FUQ>(OnStatusChangAccredit),
                            target, null, CDB.I);
                        // The result of the accredit step is ignored here; target Z always ends as
                        // Ready.
                        task.NB(driverTask);

                        // Set after the accredit step, so this overwrites any status the
                        // StatusChang handlers chose.
                        Status = YUQ.Ready;
                        return true;
                    case FUQ.DL:
                        YMN connTask = YMN.YV<FUQ>(string.Empty, new ERN<FUQ>(OnStatusChangAccredit),
                            target, null, CDB.I);
                        // Online only if the accredit step succeeds, which means the handlers left
                        // the status as Online.
                        if (task.NB(connTask, string.Empty, (IAN)0, 0.8))
                        {
                            Status = YUQ.Online;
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
        protected virtual bool OnOffline(GJN task, object state)
        {
            YUQ status = this.Status;
            // The status is changed before the event is raised, so handlers already see Offline.
            // StatusChanged fires only when leaving Online.
            Status = YUQ.Offline;
            if (status == YUQ.Online)
            {
                OnStatusChanged(EventArgs.Empty);
            }
            return true;
        }

        /// <summary>
        /// 尝试请求设备提供特征
        /// </summary>
        /// <param name="task"></param>
        /// <param name="characteristic"></param>
        /// <returns></returns>
        protected virtual bool OnProvideCharacteristic(GJN task, UOB characteristic)
        {
            // A successful provide always puts the connection into the unplug state and raises
            // Disconnected.
            OnDisconnected();
            return true;
        }

        /// <summary>
        /// 检查是否可以立即刷新。
        /// <para>
        /// 当正在监视刷新时返回 False，
        /// 并记录期间发生过刷新。</para>
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        protected bool OnObservingRefresh(LDB state)
        {
            // True means the refresh can go ahead now. False means a refresh is being observed;
            // the request is only recorded and reported by EndObservingRefresh.
            bool cancel = !this.IsObservingRefresh;
            if (!cancel)
            {
                this._IgnoreRefreshOccurs = true;
            }
            return cancel;
        }

        /// <summary>
        /// 取消监视刷新
        /// </summary>
        /// <returns></returns>
        protected virtual bool OnCancelObservingRefresh(GJN task, LDB state)
        {
            // Only records the refresh request. The task always reports false, whatever the check
            // returned.
            bool hasOccurs = this.OnObservingRefresh(state);

            return false;
        }
        #endregion

        #region 上层调用
        /// <summary>
        /// 建立连接到设备
        /// </summary>
        /// <param name="targetLevel">通信级别</param>
        /// <param name="hwindow">窗口句柄</param>
        /// <param name="target">匹配器</param>
        /// <param name="callback">用于接收异步任务完成通知的代理</param>
        /// <returns>异步任务</returns>
        public XJN BeginConnect(
            FUQ targetLevel,
            nint hwindow,
            SDB target,
            SyncCompletedHandler callback, 
            object userState)
        {
            // A connect already in progress is joined: the caller's callback is attached to it and
            // no second task is created.
            YMN task = _ConnectingTask as YMN;
            if (task != null)
            {
                ((KMN)task).YV(callback);
                ((KMN)task).YV(callback, userState);
                return task;
            }

            // Join Task
            callback = (SyncCompletedHandler)Delegate.Combine(
                callback,
                new SyncCompletedHandler(OnConnectedCompleted));
            task = CreateConnectingTask(targetLevel, hwindow, target, callback, userState);

            // Subscribed before the task starts so that no early step is missed.
            task.StepChanged += OnConnectingStepChanged;

            // Stored before starting, so a BeginConnect made while this task runs joins it instead
            // of starting another.
            this._ConnectingTask = task;
            _TaskList.LL(task);
            bool start1 = task.PL();
            return task;
        }

        public XJN BeginLink(KUQ level, SDB identifier,
            SyncCompletedHandler callback, 
            object userState)
        {
            // Here OnLinkCompleted is combined first, so the Completed notification reaches
            // Handurgan handlers before the caller's callback runs.
            YMN task = TryToLink(level, identifier,
                (SyncCompletedHandler)Delegate.Combine(
                    new SyncCompletedHandler(OnLinkCompleted),
                    callback),
                userState);
            task.StepChanged += OnConnectingStepChanged;

            bool start = task.PL();
            return task;
        }
         
        public XJN BeginAbortConnecting(SyncCompletedHandler callback, object userState) {
            YMN task = TryToOffline(callback, userState);
            bool start1 = task.PL();
            return task;
        }

        public XJN BeginOffline(SyncCompletedHandler callback, object userState)
        {
            YMN task = GoOffline(callback, userState);
            bool start1 = task.PL();
            return task;
        }

        public XJN BeginProvideCharacteristic(UOB characteristic, SyncCompletedHandler callback, object userState)
        {
            YMN task = TryToProvideCharacteristic(characteristic, callback, userState);
            task.PL();
            return task;
        }

        public XJN BeginObservingRefresh(LDB target, SyncCompletedHandler callback, object userState) {
            YMN task = TryToObservingRefresh(target, callback, userState);
            bool start1 = task.PL();
            return task;
        }

        private bool OnCancelObservingRefresh(GJN task, object state)
        {
            return OnCancelObservingRefresh(task, (LDB)state);
        }

        private bool OnLinking(GJN task, KUQ level, SDB identifier)
        {
            // The progress step is skipped while the status says drivers must be installed or
            // updated.
            if (Status != YUQ.NeedDrivers && Status != YUQ.NeedUpdateDrivers)
            {
                bool success = task.WB(FDB.I(2181), (IAN)20);
            }
            bool result = OnTryToLink(task, level, identifier);

            // Cleared whether the link succeeded or not, so AbortRuningTask does not abort a
            // finished task.
            _LinkingTask = null;
            return result;
        }
        #endregion
        
        #region 辅助
        public virtual YMN TryToAbortConnecting(IPEndPoint hostEntry, 
            SyncCompletedHandler callback, object userState) {
            return YMN.YV<IPEndPoint>(string.Empty, new ERN<IPEndPoint>(OnTryToAbortConnecting),
                hostEntry, callback, userState);
        }

        public virtual YMN TryToProvideCharacteristic(SyncCompletedHandler callback, object userState) {
            return YMN.YV(string.Empty, new YRN(OnProvideCharacteristic), callback, userState);
        }
        
        protected virtual bool OnTryToAbortConnecting(GJN task, IPEndPoint hostEntry) {
            return false;
        }

        protected virtual bool OnProvideCharacteristic(GJN task) {
            return false;
        }

        public XJN BeginTryToAbortConnecting(IPEndPoint hostEntry, SyncCompletedHandler callback, object userState) {
            YMN task = TryToAbortConnecting(hostEntry, callback, userState);
            var start1 = task.PL();
            return task;
        }

        public XJN BeginTryToProvideCharacteristic(SyncCompletedHandler callback, object userState) {
            YMN task = TryToProvideCharacteristic(callback, userState);
            var start1 = task.PL();
            return task;
        }

        public void AbortRuningTask()
        {
            // Read into locals because completion handlers may null these fields at the same time.
            XJN linking = _LinkingTask;
            if (linking != null)
                linking.DL();
            XJN connecting = _ConnectingTask;
            if (connecting != null)
                connecting.DL();
        }
        #endregion
        #endregion

        #region 忽略/延迟状态变更事件
        /// <summary>
        /// 开始忽略界面刷新
        /// </summary>
        public void BeginIgnoreRefresh(JUQ flags = JUQ.SL)
        {
            // Nested calls only add flags. Only the first call resets them, takes the status
            // snapshot and raises IgnoringRefreshChanged.
            _IgnoreCounter++;
            if (_IgnoreCounter == 1)
            {
                _IgnoreFlags = JUQ.I;
                _IgnoreLastStatus = Status;
                OnIgnoringRefreshChanged(EventArgs.Empty);
            }

            this._IgnoreFlags |= flags;
        }

        /// <summary>
        /// 结束忽略界面刷新
        /// </summary>
        /// <returns></returns>
        public bool EndIgnoreRefresh(bool applyEvent = true)
        {
            bool hasOccurs = false;
            // Only the outermost End does anything else. An End without a matching Begin drives
            // the counter below zero, and IsIgnoringRefresh then stays false.
            _IgnoreCounter--;
            if (_IgnoreCounter == 0)
            {
                // Raised before any replay. The counter is already zero, so replayed events pass
                // IsIgnoring and are raised directly.
                OnIgnoringRefreshChanged(EventArgs.Empty);

                if (applyEvent)
                {
                    if (IsOnline)
                    {
                        // The held-back WiFi event is replayed only if the device came online
                        // during the window and WiFi events were being ignored.
                        if (_IgnoreLastStatus != YUQ.Online
                            && (this._IgnoreFlags & JUQ.LL) == JUQ.LL)
                        {
                            EventArgs eventArgs = this._DelayedWiFiStatusChangedEventArgs;
                            if (eventArgs != null)
                            {
                                hasOccurs = true;
                                _DelayedWiFiStatusChangedEventArgs = null;
                                OnWiFiStatusChanged(eventArgs);
                            }
                        }
                    }
                    else
                    {
                        // The held-back status event is replayed only if the device went from
                        // Online to not online during the window.
                        if (_IgnoreLastStatus == YUQ.Online
                            && (this._IgnoreFlags & JUQ.WL) == JUQ.WL)
                        {
                            EventArgs eventArgs = this._DelayedStatusChangedEventArgs;
                            if (eventArgs != null)
                            {
                                hasOccurs = true;
                                _DelayedStatusChangedEventArgs = null;
                                OnStatusChanged(eventArgs);
                            }
                        }
                    }
                    
                    // If the unplug state is still on, Disconnected is raised again even if it was
                    // already raised during the window.
                    if (_Unplug)
                    {
                        OnDisconnected(EventArgs.Empty);
                    }
                }
                // Any WiFi event that was not replayed is dropped here, including when applyEvent
                // is false.
                _DelayedWiFiStatusChangedEventArgs = null;
                _IgnoreFlags = JUQ.I;
            }

            // True only if a held-back WiFi or status event was replayed.
            return hasOccurs;
        }

        /// <summary>
        /// 检查是否正在忽略界面刷新
        /// </summary>
        /// <param name="flags">敏感事件</param>
        /// <returns></returns>
        public bool IsIgnoring(JUQ flags) {
            // All of the given flags must be set; ignoring only some of them does not count.
            return this.IsIgnoringRefresh 
                && (this._IgnoreFlags & flags) == flags;
        }

        /// <summary>
        /// 开始忽略设备状态敏感事件
        /// </summary>
        public void BeginObservingRefresh() {
            // Counts nested calls. ObservingRefresh is raised only on the first call and on the
            // last matching End.
            this._StatusSensitiveIgnoreCount++;
            if (this._StatusSensitiveIgnoreCount == 1) {
                OnObservingRefresh(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 结束忽略设备状态敏感事件 
        /// </summary>
        /// <returns></returns>
        public bool EndObservingRefresh() {
            bool hasOccurs = false;
            this._StatusSensitiveIgnoreCount--;
            if (this._StatusSensitiveIgnoreCount == 0) {
                OnObservingRefresh(EventArgs.Empty);
                // Reports, once, whether a refresh was held back while observing.
                if (_IgnoreRefreshOccurs) {
                    hasOccurs = true;
                    _IgnoreRefreshOccurs = false;
                }
            }
            return hasOccurs;
        }
        #endregion

        #region 状态改变通知
        #region 连接结果的回调
        private void OnConnectingStepChanged(object sender, NAN e)
        {
            // Only steps with a value and no status set are forwarded. A handler that sets Cancel
            // asks the running task to stop.
            if (e.Value != (IAN)0)
            {
                JJN status = e.Status;
                if (status == default(JJN))
                {
                    ConnectionStep step = (ConnectionStep)e.Value;
                    e.Cancel = OnHandurgan(e.Task, e.Name, step, e.ValueName);
                }
            }
        }

        private void OnLinkCompleted(object sender, SyncCompletedEventArgs e)
        {
            bool hand = this.OnHandurgan(e.Task, string.Empty, ConnectionStep.Completed, string.Empty);
        }

        private void OnConnectedCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Runs after the caller's callback. It clears the joined task so the next BeginConnect
            // starts a new one, and it turns a status stuck at Connecting back into Offline.
            _ConnectingTask = null;
            _UsbLink = EUQ.I;
            if (Status == YUQ.Connecting)
                Status = YUQ.Offline;

            bool hand = this.OnHandurgan(e.Task, string.Empty, ConnectionStep.Completed, string.Empty);
        }

        protected void OnTaskStarting(GJN task)
        {
            OnTaskStarting(new VDB(task, Status, ((XJN)task).ZL));
        }

        protected void OnTaskEnded(GJN task)
        {
            OnTaskEnded(new VDB(task, Status, ((XJN)task).ZL));
        }

        /// <summary>
        /// 引发 WiFiStatusChanged 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnWiFiStatusChanged(EventArgs e)
        {
            // While WiFi events are ignored, only the latest argument is kept, for
            // EndIgnoreRefresh to replay.
            if (!IsIgnoring(JUQ.LL))
            {
                EventHandler handler = WiFiStatusChanged;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
            else
            {
                _DelayedWiFiStatusChangedEventArgs = e;
            }
        }

        /// <summary>
        /// 引发 StatusChanged 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStatusChanged(EventArgs e)
        {
            // While status events are ignored, only the latest argument is kept, for
            // EndIgnoreRefresh to replay.
            if (!IsIgnoring(JUQ.WL))
            {
                if (!_RaisingStatusChanged)
                {
                    _RaisingStatusChanged = true;
                    try
                    {
                        EventHandler handler = StatusChanged;
                        if (handler != null)
                        {
                            handler(this, e);
                        }
                    }
                    finally
                    {
                        _RaisingStatusChanged = false;
                    }
                }
            }
            else
            {
                _DelayedStatusChangedEventArgs = e;
            }
        }

        /// <summary>
        /// 引发 TaskStarting 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnTaskStarting(VDB e)
        {
            if (!IsIgnoring(JUQ.Z))
            {
                BDB handler = TaskStarting;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// 引发 TaskEnded 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnTaskEnded(VDB e)
        {
            if (!IsIgnoring(JUQ.DL))
            {
                BDB handler = TaskEnded;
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
        private bool OnHandurgan(XJN task, string commmand, 
                                     ConnectionStep step,
                                     string identifier)
        {
            // Handlers report through Cancel. With no handlers, or while the step is being
            // ignored, the result is false and the task goes on.
            PDB eventArgs = new PDB(task, commmand, step, identifier);
            OnConnecting(eventArgs);
            return eventArgs.Cancel;
        }

        private bool ShouldHanurgan(ConnectionStep step)
        {
            // These steps need the user, or mark the end. They are gated by flag PL; all other
            // steps are gated by flag OL.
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
        private void OnConnecting(PDB e)
        {
            bool remind = ShouldHanurgan(e.I);
            if (!remind && !IsIgnoring(JUQ.OL) || 
                remind && !IsIgnoring(JUQ.PL))
            {
                ODB handurgan = _Handurgan;
                if (handurgan != null)
                {
                    handurgan(this, e);
                }
            }
        }

        protected virtual bool IntelHandurgan(LDB value) {
            DDB args = new DDB(value);
            IntelHandurgan(args);
            // True means no handler cancelled.
            return !args.Cancel;
        }

        /// <summary>
        /// 引发 IntelHandurganMatch 事件
        /// </summary>
        /// <param name="args"></param>
        protected virtual void IntelHandurgan(DDB args)
        {
            UUQ handler = IntelHandurganMatch;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion
        protected bool OnStatusChangAccredit(GJN task, FUQ target) {
            // Handlers may change the resulting status through e.I. It is written back, and only
            // Online counts as success.
            QDB e = new QDB(task, Status, target);
            OnStatusChang(e);
            Status = e.I;
            return e.I == YUQ.Online;
        }

        /// <summary>
        /// 引发 StatusChang 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStatusChang(QDB e) {
            WDB handler = StatusChang;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 引发 IgnoringRefreshChanged 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnIgnoringRefreshChanged(EventArgs e)
        {
            EventHandler handler = IgnoringRefreshChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 引发 ObservingRefresh 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnObservingRefresh(EventArgs e)
        {
            EventHandler handler = ObservingRefresh;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 引发 Disconnecting 事件
        /// </summary>
        public void OnDisconnecting()
        {
            // Leaving the unplug state. The status is set before Disconnecting is raised, so
            // handlers see Offline.
            _Unplug = false;
            Status = YUQ.Offline;
            OnDisconnecting(EventArgs.Empty);
        }


        /// <summary>
        /// 引发 Disconnected 事件, 进入拔板状态
        /// </summary>
        public void OnDisconnected()
        {
            // Enters the unplug state and records when it began. EndIgnoreRefresh raises
            // Disconnected again while this flag is still set.
            _Unplug = true;
            Status = YUQ.Unplug;
            _UnplugDateTime = DateTime.Now;
            OnDisconnected(EventArgs.Empty);
        }

        /// <summary>
        /// 引发 Disconnecting 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDisconnecting(EventArgs e)
        {
            if (!IsIgnoring(JUQ.QL))
            {
                EventHandler handler = Disconnecting;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// 引发 Disconnected 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDisconnected(EventArgs e)
        {
            if (!IsIgnoring(JUQ.BL))
            {
                EventHandler handler = Disconnected;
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
        /// 引发 PasswordWereSet 事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPasswordWereSet(EventArgs e) {
            EventHandler handler = PasswordWereSet;
            if (handler != null) {
                handler(this, e);
            }
        }
        #endregion

        #region 属性
        TOB RUQ.DB
        {
            get { return this._Device; }
        }

        /// <summary>
        /// 所连接的设备
        /// </summary>
        public WOB Device
        {
            get { return this._Device; }
        }

        /// <summary>
        /// 设备是否已就绪或已连接
        /// </summary>
        public bool IsConnected
        {
            // Ready counts as connected but not as online.
            get { return Status == YUQ.Ready || Status == YUQ.Online; }
        }

        /// <summary>
        /// 设备是否已连接
        /// </summary>
        public bool IsOnline
        {
            get { return Status == YUQ.Online; }
        }

        /// <summary>
        /// 是否正在忽略界面刷新
        /// </summary>
        public bool IsIgnoringRefresh
        {
            get { return this._IgnoreCounter > 0; }
        }

        /// <summary>
        /// 是否正在监视刷新
        /// </summary>
        public bool IsObservingRefresh
        {
            get { return this._StatusSensitiveIgnoreCount > 0; }
        }

        /// <summary>
        /// 设备当前状态
        /// </summary>
        public YUQ Status
        {
            get { return this._Status; }
            set { this._Status = value; }
        }

        /// <summary>
        /// USB数据通道
        /// </summary>
        public EUQ UsbLink
        {
            get { return this._UsbLink; }
            set { this._UsbLink = value; }
        }

        /// <summary>
        /// 设备驱动管理器
        /// </summary>
        public GUQ DriverManager
        {
            get { return this._Driver; }
        }

        /// <summary>
        /// 拔板状态开始时间
        /// </summary>
        public DateTime UnplugDateTime
        {
            get { return this._UnplugDateTime; }
        }

        /// <summary>
        /// 是否处于拔板状态
        /// </summary>
        public bool IsUnplug
        {
            get { return this._Unplug; }
        }
        #endregion

        #region 事件
        public event BDB TaskStarting;

        public event BDB TaskEnded;

        public event ODB Handurgan
        {
            add
            {
                // A new handler re-attaches the step listener to a running connect task. It is
                // removed first so that it is never attached twice.
                _Handurgan = (ODB)Delegate.Combine(_Handurgan, value);
                XJN task = _ConnectingTask;
                if (value != null)
                {
                    if (task != null && task.CB == MJN.Running)
                    {
                        ((IAsyncTaskEvents)task).StepChanged -= OnConnectingStepChanged;
                        ((IAsyncTaskEvents)task).StepChanged += OnConnectingStepChanged;
                    }
                }
            }
            remove
            {
                _Handurgan = (ODB)Delegate.Remove(_Handurgan, value);
            }
        }

        public event EventHandler WiFiStatusChanged;

        public event EventHandler StatusChanged;

        public event UUQ IntelHandurganMatch;

        public event WDB StatusChang;

        public event EventHandler IgnoringRefreshChanged;

        public event EventHandler ObservingRefresh;

        public event EventHandler Disconnecting;

        public event EventHandler Disconnected;

        public event EventHandler Disposed;

        public event EventHandler PasswordWereSet;
        #endregion
    }
}

/*
 * Defines an abstract device connection that doubles as a service container and runs each device
 * operation as an asynchronous task. Every operation (connect, wait for readiness, retry
 * authentication, disconnect, eject, shut down, start or stop a TCP listen) has an overridable
 * Get…Task factory that wraps a protected Do… worker, and a public method that builds that task
 * and starts it. Only connect tasks go through the scheduler field and are tracked, so that
 * CancelConnect and IsConnecting can reach them; the current wait-ready task is tracked for the
 * same cancellation. Two nesting counters open spans that suppress events or record shutdown
 * requests. Connected and DisConnected arguments suppressed during an event span are saved and may
 * be raised again when the outermost span closes. Status is a plain field that only the worker
 * methods, the plug and lost handlers, and FinalConnection handlers change.
 */
using System;
using System.ComponentModel.Design;
using System.Net.Sockets;
using ZALRELIN.Device.Info;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// 设备连接基类
    /// 注意，该类的构造函数和方法不是线程安全的，但是部分方法或属性可以多线程执行。
    /// </summary>
    public abstract class DeviceConnection : ServiceContainer, IDeviceConnection
    {
        /// <summary>
        /// 设备除连接外的基本信息
        /// </summary>
        private DeviceBaseInfo baseInfo;

        /// <summary>
        /// 连接方式
        /// </summary>
        private DeviceConnectionMode mode;

        /// <summary>
        /// 设备状态提示类型
        /// </summary>
        private DeviceConnectionTipStatus tipStatus;

        /// <summary>
        /// 阻止事件发生的层数
        /// </summary>
        private int preventEventsLevel;

        /// <summary>
        /// 阻止关机或重启的层数
        /// </summary>
        private int preventRebootLevel;

        /// <summary>
        /// 阻止期间是否有关机或重启请求
        /// </summary>
        private bool isRebooting;

        /// <summary>
        /// 是否正在触发断开事件
        /// </summary>
        private bool inOnDisConnected;

        /// <summary>
        /// 是否已释放
        /// </summary>
        private bool disposed;

        /// <summary>
        /// 正在执行的连接任务
        /// </summary>
        private IAsyncTask connectingTask;

        /// <summary>
        /// 正在执行的等待准备任务
        /// </summary>
        private IAsyncTask waitReadyTask;

        /// <summary>
        /// 设备是否已丢失
        /// </summary>
        private bool isLosted;

        /// <summary>
        /// 设备丢失时间
        /// </summary>
        private DateTime lostTime;

        /// <summary>
        /// 任务步骤改变事件的处理程序
        /// </summary>
        private ConnectionStepChangedEventHandler connectStepChanged;

        /// <summary>
        /// 当前阻止的事件
        /// </summary>
        private PreventingEvents preventingEvents;

        /// <summary>
        /// 开始阻止事件前的设备状态
        /// </summary>
        private DeviceConnectionStatus beforeChangeStatus;

        /// <summary>
        /// 阻止期间保存的断开事件参数
        /// </summary>
        private EventArgs eventDisConnectedArgs;

        /// <summary>
        /// 阻止期间保存的连接事件参数
        /// </summary>
        private EventArgs eventConnectedArgs;

        /// <summary>
        /// 连接任务调度器
        /// </summary>
        protected readonly IAsyncTaskScheduler ConnectionScheduler = new SingleAsyncTaskScheduler();

        /// <summary>
        /// 设备状态
        /// </summary>
        private DeviceConnectionStatus status = DeviceConnectionStatus.Offline;

        /// <summary>
        /// 初始化设备连接对象
        /// </summary>
        /// <param name="baseInfo">
        /// 设备除连接外的基本信息
        /// </param>
        /// <param name="connectionMode">
        /// 连接方式
        /// </param>
        public DeviceConnection(DeviceBaseInfo baseInfo, DeviceConnectionMode connectionMode)
        {
            // Stored as given, with no null check; Dispose checks for null before disposing it,
            // and both DeviceInfo properties return this same reference.
            this.baseInfo = baseInfo;
            // The mode is fixed at construction, and the Mode property is its only reader.
            mode = connectionMode;
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~DeviceConnection()
        {
            // On the finalizer path disposing is false, so pending tasks are still cancelled, but
            // baseInfo is not disposed and Disposed is not raised.
            Dispose(false);
        }

        /// <summary>
        /// 获取开始连接设备的异步任务
        /// </summary>
        /// <param name="toStatus">连接目标状态</param>
        /// <param name="wndOwner">等待异步任务时需要允许消息处理的窗口句柄</param>
        /// <param name="options">连接选项</param>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public abstract AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, IntPtr wndOwner,
            ConnectionOptions options, SyncCompletedHandler completed, Object userState);

        /// <summary>
        /// 连接前的准备检查
        /// </summary>
        /// <returns>准备状态</returns>
        public abstract DeviceConnectPrepareStatus ConnectPrepareCheck();

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing">
        /// 是否需要手动释放托管资源，false表示只在执行析构函数中调用。
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // This sits outside the disposed check, so it runs on every Dispose call, including
            // repeat calls and the finalizer path. It cancels whichever wait-ready and connect
            // tasks are recorded at that moment.
            CancelConnect();  // 取消连接任务
            base.Dispose(disposing);
            // The flag makes repeated Dispose calls dispose baseInfo and raise Disposed only once;
            // the finalizer does neither.
            if (disposing && !disposed)
            {
                disposed = true;
                // DeviceBaseInfo converts implicitly to IDisposable here, so the null test below
                // only matters when the constructor was given null.
                IDisposable disposable = baseInfo;
                if (disposable != null)
                {
                    disposable.Dispose();  // 释放资源
                }
                // Raised after baseInfo has been disposed, so Disposed handlers see DeviceInfo in
                // its disposed state.
                OnDisposed(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 添加服务
        /// </summary>
        /// <typeparam name="T">服务类型</typeparam>
        /// <param name="service">服务</param>
        public void AddService<T>(T service)
        {
            // Registers under the compile-time type T, not the runtime type of service. For
            // example, AddService<IFoo>(impl) can only be found again through GetService<IFoo>().
            // ServiceContainer rejects a second registration of the same type.
            AddService(typeof(T), service);
        }

        /// <summary>
        /// 获取服务
        /// </summary>
        /// <typeparam name="T">服务类型</typeparam>
        /// <returns>指定类型服务</returns>
        public T GetService<T>()
        {
            // When no service is registered, the base returns null. The cast then gives null for a
            // reference type T but throws for a value type T.
            return (T)GetService(typeof(T));
        }

        /// <summary>
        /// 获取设备等待的异步任务
        /// </summary>
        /// <param name="expectState">期望状态</param>
        /// <param name="options">
        /// 连接选项
        /// </param>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public virtual AsyncTask GetWaitReadyTask(WaitReadyState expectState, ConnectionOptions options,
            SyncCompletedHandler completed, Object userState)
        {
            // Wraps ExecuteWaitReady rather than DoWaitReady, so the step notice and the clearing
            // of waitReadyTask happen around every override.
            AsyncTask task = AsyncTask.NewTask<WaitReadyState, ConnectionOptions>(String.Empty,
                new AsyncTaskFunc<WaitReadyState, ConnectionOptions>(ExecuteWaitReady), expectState, options, completed,
                userState);
            // Recorded as soon as the task is built, even when it will run as a subtask, so
            // CancelConnect can reach it. Building a newer wait task replaces the reference, so
            // only the latest one can be cancelled this way.
            waitReadyTask = task;
            return task;
        }

        /// <summary>
        /// 获取重试验证的异步任务，比如设备进行密码验证时，密码错误等会引起验证错误的操作。
        /// </summary>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public virtual AsyncTask GetRetryAuthTask(SyncCompletedHandler completed, Object userState)
        {
            // The task state is null, and the base DoRetryAuth returns false, so without an
            // override this task reports that it should not continue.
            return new AsyncTask(DoRetryAuth, null, completed, userState);
        }

        /// <summary>
        /// 获取设备连接的异步任务
        /// </summary>
        /// <param name="toStatus">
        /// 连接目标状态
        /// </param>
        /// <param name="wndOwner">等待异步任务时需要允许消息处理的窗口句柄</param>
        /// <param name="options">
        /// 连接选项
        /// </param>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public virtual AsyncTask GetConnectTask(DeviceConnectionToStatus toStatus, IntPtr wndOwner,
            ConnectionOptions options, SyncCompletedHandler completed, Object userState)
        {
            // Subclasses choose in GetBeginConnectTask whether BeginConnect uses this task, since
            // that method is abstract and does not route through here on its own.
            return AsyncTask.NewTask<DeviceConnectionToStatus, IntPtr, ConnectionOptions>(String.Empty,
                new AsyncTaskFunc<DeviceConnectionToStatus, IntPtr, ConnectionOptions>(DoConnection), toStatus,
                wndOwner, options, completed, userState);
        }

        /// <summary>
        /// 获取断开设备连接的异步任务
        /// </summary>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public virtual AsyncTask GetDisConnectTask(SyncCompletedHandler completed, Object userState)
        {
            // Runs DoDisConnect, which in the base class always succeeds and sets Status to
            // Offline.
            return new AsyncTask(DoDisConnect, null, completed, userState);
        }

        /// <summary>
        /// 获取设备的推出异步任务，应保证推出后使驱动程序能够识别。
        /// </summary>
        /// <param name="options">推出选项</param>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public virtual AsyncTask GetEjectTask(EjectDeviceOptions options, SyncCompletedHandler completed,
            Object userState)
        {
            // Runs DoEject, which in the base class marks the device as lost.
            return AsyncTask.NewTask<EjectDeviceOptions>(String.Empty, new AsyncTaskFunc<EjectDeviceOptions>(DoEject),
                options, completed, userState);
        }

        /// <summary>
        /// 获取设备的关机或重启的异步任务
        /// </summary>
        /// <param name="kind">关机或重启选项</param>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public virtual AsyncTask GetShutdownTask(DeviceShutdownKind kind, SyncCompletedHandler completed,
            Object userState)
        {
            // kind is boxed as the task state and unboxed again in the lambda. The base DoShutdown
            // only records the request when prevented, and returns false.
            return new AsyncTask((task, state) => DoShutdown(task, (DeviceShutdownKind)state), kind, completed,
                userState);
        }

        /// <summary>
        /// 等待设备准备好
        /// </summary>
        /// <param name="task">异步工作任务</param>
        /// <param name="expectState">期望状态</param>
        /// <param name="options">
        /// 连接选项
        /// </param>
        /// <returns>任务是否继续</returns>
        protected virtual bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState,
            ConnectionOptions options)
        {
            // Returning false means the wait is treated as failed, so the base DoConnection
            // returns false for every target unless this is overridden.
            return false;
        }

        /// <summary>
        /// 重新验证并设置进入高权限模式
        /// </summary>
        /// <param name="task">异步工作任务</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>任务是否继续</returns>
        protected virtual bool DoRetryAuth(IAsyncTaskExecution task, Object userState)
        {
            return false;
        }

        /// <summary>
        /// 设备连接操作
        /// </summary>
        /// <param name="task">异步工作任务</param>
        /// <param name="toStatus">
        /// 连接目标状态
        /// </param>
        /// <param name="wndOwner">等待异步任务时需要允许消息处理的窗口句柄</param>
        /// <param name="options">
        /// 连接选项
        /// </param>
        /// <returns>任务是否继续</returns>
        protected virtual bool DoConnection(IAsyncTaskExecution task, DeviceConnectionToStatus toStatus,
            IntPtr wndOwner, ConnectionOptions options)
        {
            // Ready is the fallback for any toStatus not listed below. The mapping is Exists to
            // Exists, Ready to Ready, and Online to AllReady.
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
            // Passes no callback or state because it runs as a subtask. This call also records
            // waitReadyTask, so CancelConnect can stop the wait in the middle of a connect.
            AsyncTask waitTask = GetWaitReadyTask(expectState, options, null, null);
            // The 0.2 passed here and the 0.8 passed with the final-connection subtask below sum
            // to 1. The rest of the method runs only if the wait subtask reports success.
            if (task.ExecuteTask(waitTask, String.Empty, TaskStep.None, 0.2))
            {   // 设备等待准备后
                if (toStatus == DeviceConnectionToStatus.Exists)
                {   // 目标状态为设备存在则不再继续
                    return true;
                }
                // For a Ready target, the result of OnFinalConnection is ignored. Status is then
                // forced to Ready, overwriting whatever FinalConnection handlers set, even Online,
                // and the method reports success.
                if (toStatus == DeviceConnectionToStatus.Ready)
                {
                    AsyncTask connTask = new AsyncTask(OnFinalConnection, toStatus);
                    task.ExecuteTask(connTask, String.Empty, TaskStep.None, 0.8);
                    Status = DeviceConnectionStatus.Ready;  // 设置为已准备状态
                    return true;
                }
                // For an Online target, success requires OnFinalConnection to end with Online.
                // Otherwise the method falls through to false, and Status stays at the value the
                // handlers chose.
                if (toStatus == DeviceConnectionToStatus.Online)
                {
                    AsyncTask connTask = new AsyncTask(OnFinalConnection, toStatus);
                    if (task.ExecuteTask(connTask, String.Empty, TaskStep.None, 0.8))
                    {   // 连接成功
                        Status = DeviceConnectionStatus.Online;
                        return true;
                    }
                }
            }
            // Reached when the wait failed, when the Online final step failed, or when toStatus
            // was not one of the three handled targets.
            return false;
        }

        /// <summary>
        /// 设备断开操作
        /// </summary>
        /// <param name="task">异步工作任务</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>任务是否继续</returns>
        protected virtual bool DoDisConnect(IAsyncTaskExecution task, Object userState)
        {
            // The old value is captured so DisConnected is raised only when leaving Online. For
            // example, going from Ready to Offline changes Status but raises no event.
            DeviceConnectionStatus oldStatus = Status;
            Status = DeviceConnectionStatus.Offline;  // 设置为未连接状态
            if (oldStatus == DeviceConnectionStatus.Online)
            {
                // While a span prevents DisConnected, this only saves the arguments for possible
                // replay in EndPreventEvents.
                OnDisConnected(EventArgs.Empty);
            }
            return true;
        }

        /// <summary>
        /// 设备推出操作
        /// </summary>
        /// <param name="task">异步工作任务</param>
        /// <param name="options">弹出选项</param>
        /// <returns>任务是否继续</returns>
        protected virtual bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            // The base eject does no device work. It marks the device lost, sets Unplug, stamps
            // the lost time and raises Losted.
            OnLosted();
            return true;
        }

        /// <summary>
        /// 检查是否未阻止关机或重启，若已阻止则记录重启请求（便于日后重新连接设备）
        /// </summary>
        /// <param name="kind">关机或重启</param>
        /// <returns>是否未阻止关机或重启</returns>
        protected Boolean CheckAndRecordRebootNotPreventing(DeviceShutdownKind kind)
        {
            // kind is not inspected; the result depends only on whether a reboot-prevention span
            // is open.
            Boolean notPreventing = !IsPreventingReboot;
            if (!notPreventing)
            {
                // The flag stays set until the outermost EndPreventReboot consumes it and reports
                // that a reconnect is needed.
                isRebooting = true;  // 记录重启状态为真
            }
            return notPreventing;
        }

        /// <summary>
        /// 设备关机和重启操作
        /// </summary>
        /// <param name="task">异步工作任务</param>
        /// <param name="kind">关机或重启</param>
        /// <returns>任务是否继续</returns>
        protected virtual bool DoShutdown(IAsyncTaskExecution task, DeviceShutdownKind kind)
        {
            // 检查是否未阻止关机或重启并记录重启请求
            CheckAndRecordRebootNotPreventing(kind);

            // The base class never shuts anything down and returns false whether or not the
            // request was prevented. Shutdowning is not raised on this path.
            return false;
        }

        /// <summary>
        /// 开始异步任务进行设备连接
        /// 保证设备与程序建立正确连接后（如写好了初始配置文件），
        /// 不管设备是需要重启、修复下载模式、还是输入验证码或密码等权限验证，都要让设备
        /// 最终将为目标设备状态。
        /// 注意：该方法可在增加事件之后进行调用，但如果该方法尚未完成，如果需要再次调用该方法，则会
        /// 移除异步任务完成回调方法，将由调用该方法进行设置参数中的回调。
        /// </summary>
        /// <param name="toStatus">连接的目标状态</param>
        /// <param name="wndOwner">等待异步任务时需要允许消息处理的窗口句柄</param>
        /// <param name="options">连接选项</param>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public IAsyncTask BeginConnect(DeviceConnectionToStatus toStatus, IntPtr wndOwner,
            ConnectionOptions options, SyncCompletedHandler completed, Object userState)
        {
            // If a connect task is still recorded, it is reused. The new toStatus, wndOwner and
            // options are ignored, and only the callback is re-attached.
            AsyncTask task = connectingTask as AsyncTask;
            if (task != null)
            {
                // Removing before adding keeps a callback passed to two overlapping calls from
                // firing twice, and attaches it with the latest userState.
                task.RemoveCompleteEvent(completed);  // 为对应该处完成的回调方法添加用户状态参数
                task.AddCompleteEvent(completed, userState);
                return task;
            }
            // 添加内部异步任务完成回调
            completed += OnConnectTaskCompleted;
            // The caller's callback is combined first, so it runs before OnConnectTaskCompleted.
            // When completed is null, only the internal handler is attached.
            task = GetBeginConnectTask(toStatus, wndOwner, options, completed, userState);
            // Forwards task steps to ConnectStepChanged subscribers, who can cancel a step.
            task.StepChanged += OnTaskStepChanged;
            // Stored before the task starts. If the task finishes quickly, the clearing done in
            // OnConnectTaskCompleted is then not undone by a later assignment.
            connectingTask = task;
            // 执行连接任务
            ConnectionScheduler.Add(task);
            task.Start();
            return task;
        }

        /// <summary>
        /// 开始异步任务等待设备准备完成
        /// </summary>
        /// <param name="expectState">期望状态</param>
        /// <param name="options">连接选项</param>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public IAsyncTask WaitReady(WaitReadyState expectState, ConnectionOptions options,
            SyncCompletedHandler completed, Object userState)
        {
            // 组织异步任务
            AsyncTask task = GetWaitReadyTask(expectState, options, completed, userState);
            // Step changes are forwarded as for connect, but the task is not stored in
            // connectingTask. GetWaitReadyTask has already recorded it in waitReadyTask for
            // CancelConnect.
            task.StepChanged += OnTaskStepChanged;
            // 执行等待准备任务
            task.Start();
            return task;
        }

        /// <summary>
        /// 开始重试认证
        /// </summary>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public IAsyncTask RetryAuth(SyncCompletedHandler completed, Object userState)
        {
            // 组织异步任务
            AsyncTask task = GetRetryAuthTask(completed, userState);
            // 执行验证任务
            task.Start();
            // Retry, disconnect, eject and shutdown tasks get no step forwarding and are neither
            // scheduled nor tracked, so CancelConnect cannot stop them.
            return task;
        }

        /// <summary>
        /// 断开设备连接
        /// </summary>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public IAsyncTask DisConnect(SyncCompletedHandler completed, Object userState)
        {
            // 组织异步任务
            AsyncTask task = GetDisConnectTask(completed, userState);
            // 执行设备断开任务
            task.Start();
            return task;
        }

        /// <summary>
        /// 推出设备
        /// </summary>
        /// <param name="options">弹出选项</param>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public IAsyncTask Eject(EjectDeviceOptions options, SyncCompletedHandler completed, Object userState)
        {
            // 组织异步任务
            AsyncTask task = GetEjectTask(options, completed, userState);
            // 执行设备推出任务
            task.Start();
            return task;
        }

        /// <summary>
        /// 关机或重启
        /// </summary>
        /// <param name="kind">关机或重启</param>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public IAsyncTask Shutdown(DeviceShutdownKind kind, SyncCompletedHandler completed, Object userState)
        {
            // 组织异步任务
            AsyncTask task = GetShutdownTask(kind, completed, userState);
            // 执行关机或重启任务
            task.Start();
            return task;
        }

        /// <summary>
        /// 执行等待设备准备好的任务，完成后清除等待任务
        /// </summary>
        /// <param name="task">异步工作任务</param>
        /// <param name="expectState">期望状态</param>
        /// <param name="options">连接选项</param>
        /// <returns>任务是否继续</returns>
        private bool ExecuteWaitReady(IAsyncTaskExecution task, WaitReadyState expectState,
            ConnectionOptions options)
        {
            // The step notice is skipped while the status is NeedDrivers or NeedUpdateDrivers, so
            // the wait runs without announcing a connecting step.
            if (Status != DeviceConnectionStatus.NeedDrivers && Status != DeviceConnectionStatus.NeedUpdateDrivers)
            {
                // The literal "WaitReadyStepName" is passed as the step name, with
                // DeviceConnecting as the step value.
                task.OnStepChanging("WaitReadyStepName", TaskStep.DeviceConnecting);
            }
            bool result = DoWaitReady(task, expectState, options);
            // Cleared once the override returns, so CancelConnect no longer targets a finished
            // wait.
            waitReadyTask = null;
            return result;
        }

        /// <summary>
        /// 检查是否可开启TCP监听
        /// </summary>
        /// <param name="host">监听当前地址和端口</param>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public virtual AsyncTask GetStartTcpListenTask(System.Net.IPEndPoint host, SyncCompletedHandler completed, Object userState)
        {
            // Wraps DoStartTcpListen, whose base version returns false, so an override is needed
            // for a real listen.
            return AsyncTask.NewTask<System.Net.IPEndPoint>(String.Empty, new AsyncTaskFunc<System.Net.IPEndPoint>(DoStartTcpListen)
                , host, completed, userState);
        }

        /// <summary>
        /// 检查是否可关闭TCP监听
        /// </summary>
        /// <param name="completed">完成异步任务回调</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>异步任务</returns>
        public virtual AsyncTask GetStopTcpListenTask(SyncCompletedHandler completed, Object userState)
        {
            // Wraps DoStopTcpListen, which likewise returns false in the base class.
            return AsyncTask.NewTask(String.Empty, new AsyncTaskFunc(DoStopTcpListen)
                , completed, userState);
        }

        /// <summary>
        /// 进行监听
        /// </summary>
        /// <param name="task">异步工作任务</param>
        /// <param name="host">监听当前地址和端口</param>
        /// <returns>任务是否继续</returns>
        protected virtual bool DoStartTcpListen(IAsyncTaskExecution task, System.Net.IPEndPoint host)
        {
            return false;
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        /// <param name="task">异步工作任务</param>
        /// <returns>任务是否继续</returns>
        protected virtual bool DoStopTcpListen(IAsyncTaskExecution task)
        {
            return false;
        }


        /// <summary>
        /// Builds the task through the overridable factory and starts it at once. It is not
        /// scheduled or tracked, and OnTcpListenChanged is not raised here.
        /// </summary>
        public IAsyncTask StartTcpListen(System.Net.IPEndPoint host, SyncCompletedHandler completed, Object userState)
        {
            AsyncTask task = this.GetStartTcpListenTask(host, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Same pattern as StartTcpListen: it builds the task through the factory, starts it, and
        /// returns it without tracking.
        /// </summary>
        public IAsyncTask StopTcpListen(SyncCompletedHandler completed, Object userState)
        {
            AsyncTask task = this.GetStopTcpListenTask(completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// 取消连接设备
        /// </summary>
        public void CancelConnect()
        {
            // Each field is read once into a local, so the null check and the Cancel call act on
            // the same task even if the field is cleared in between.
            IAsyncTask waitTask = waitReadyTask;
            if (waitTask != null)
            {
                waitTask.Cancel();  // 取消等待
            }
            IAsyncTask connTask = connectingTask;
            if (connTask != null)
            {
                connTask.Cancel();  // 取消连接任务
            }
        }

        /// <summary>
        /// 开始预防发生事件
        /// </summary>
        /// <param name="preventingEvents">指定预防事件</param>
        public void BeginPreventEvents(PreventingEvents preventingEvents = PreventingEvents.AllConnect)
        {
            // Only the outermost Begin takes the snapshot and raises PreventingEventsChanged;
            // nested calls just raise the counter and add bits.
            preventEventsLevel++;
            if (preventEventsLevel == 1)
            {
                // At the start of a new outermost span, the mask is reset and the current status
                // is snapshotted. EndPreventEvents compares against this snapshot.
                this.preventingEvents = PreventingEvents.None;
                beforeChangeStatus = Status;
                OnPreventingEventsChanged(EventArgs.Empty);
            }
            // Nested calls OR in more kinds, and the mask never shrinks inside a span. For
            // example, Begin(Connected) then Begin(DisConnected) prevents both until the outermost
            // End.
            this.preventingEvents |= preventingEvents;

        }

        /// <summary>
        /// 结束预防发生事件
        /// </summary>
        /// <param name="reRaiseEvents">是否重新抛出事件</param>
        /// <returns>是否已重新抛出事件</returns>
        public Boolean EndPreventEvents(Boolean reRaiseEvents = true)
        {
            Boolean isRaise = false;
            // Only the call that brings the counter back to zero does anything beyond decrementing
            // it.
            preventEventsLevel--;
            if (preventEventsLevel == 0)
            {
                OnPreventingEventsChanged(EventArgs.Empty);
                if (reRaiseEvents)
                {
                    // Replay compares the current status with the snapshot. Connected is replayed
                    // only if the device is Online now and was not at Begin, and DisConnected only
                    // in the reverse case. For example, Online at Begin, a disconnect and then a
                    // reconnect inside the span replays nothing, and the saved arguments are
                    // dropped below.
                    if (IsOnline)
                    {
                        if (beforeChangeStatus != DeviceConnectionStatus.Online && (preventingEvents & PreventingEvents.Connected) == PreventingEvents.Connected)
                        {
                            EventArgs eventArgs = eventConnectedArgs;
                            if (eventArgs != null)
                            {
                                isRaise = true;
                                eventConnectedArgs = null;
                                OnConnected(eventArgs);  // 触发连接事件
                            }
                        }
                    }
                    else 
                    {
                        if (beforeChangeStatus == DeviceConnectionStatus.Online && (preventingEvents & PreventingEvents.DisConnected) == PreventingEvents.DisConnected)
                        {
                            EventArgs eventArgs = eventDisConnectedArgs;
                            if (eventArgs != null)
                            {
                                isRaise = true;
                                eventDisConnectedArgs = null;
                                OnDisConnected(eventArgs);  // 触发断开事件
                            }
                        }
                    }
                    // Losted is raised again whenever the device is still lost at the end of the
                    // span, whether or not it was ever suppressed, and this does not affect the
                    // return value.
                    if (isLosted)
                    {
                        OnLosted(EventArgs.Empty);  // 触发丢失事件
                    }
                }
                // Saved Connected and Disconnected arguments and the accumulated event kinds are
                // cleared only once the outermost level closes. This happens even when replay is
                // skipped, so stale arguments never leak into the next prevention span.
                eventConnectedArgs = null;
                eventDisConnectedArgs = null;
                preventingEvents = PreventingEvents.None;                
            }

            return isRaise;

        }

        /// <summary>
        /// 检查设备是否防止某种事件发生
        /// </summary>
        /// <param name="preventingEvents">检查是否防止某种事件</param>
        /// <returns>是否已防止发生某种事件</returns>
        public Boolean CheckIsPreventingEvents(PreventingEvents preventingEvents)
        {
            // All requested bits must be set. Passing PreventingEvents.None therefore returns true
            // whenever any span is open.
            return IsPreventingEvents && (this.preventingEvents & preventingEvents) == preventingEvents;
        }

        /// <summary>
        /// 开始预防关机或重启的发生
        /// </summary>
        public void BeginPreventReboot()
        {
            // Nested like the event counter; PreventingRebootChanged fires only when the first
            // level opens.
            preventRebootLevel++;
            if (preventRebootLevel == 1)
            {
                OnPreventingRebootChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 结束预防关机或重启的发生
        /// </summary>
        /// <returns>是否设备需要重新连接。如果阻止期间有关机或重启请求则为真。</returns>
        public Boolean EndPreventReboot()
        {
            Boolean result = false;
            // Only the outermost End reports a recorded shutdown request, and it resets the flag
            // so the request is reported once.
            preventRebootLevel--;
            if (preventRebootLevel == 0)
            {
                OnPreventingRebootChanged(EventArgs.Empty);
                if (isRebooting)
                {
                    result = true;
                    isRebooting = false;
                }
            }
            return result;

        }

        /// <summary>
        /// 响应任务步骤改变，转为触发连接步骤改变事件
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void OnTaskStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            // Steps with value None, and step events that carry a completion status, are not
            // forwarded.
            if (e.Value != TaskStep.None)
            {
                if (e.Status == TaskCompletedStatus.None)
                {
                    // The TaskStep value is cast directly to ConnectionStep, so both enums must
                    // share the same numeric values.
                    ConnectionStep step = (ConnectionStep)e.Value;
                    // The handlers' Cancel is written back into the task's event arguments, which
                    // lets connect-step subscribers cancel the task step.
                    e.Cancel = DoConnectStepChanged(e.Task, e.Name, step, e.ValueName);
                }
            }
        }

        /// <summary>
        /// 连接任务完成时清除连接任务
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void OnConnectTaskCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Clearing the field lets the next BeginConnect build a fresh task. A status still
            // left at Connecting falls back to Offline, and then ConnectCompleted is raised.
            connectingTask = null;
            if (Status == DeviceConnectionStatus.Connecting)
            {
                Status = DeviceConnectionStatus.Offline;
            }
            SyncCompletedHandler handler = ConnectCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 开始连接设备的事件
        /// </summary>
        public event DeviceConnectingEventHandler BeginConnected;

        /// <summary>
        /// 结束设备连接的事件
        /// </summary>
        public event DeviceConnectingEventHandler EndConnected;

        /// <summary>
        /// 任务步骤改变事件
        /// </summary>
        public event ConnectionStepChangedEventHandler ConnectStepChanged
        {
            add
            {
                // The new handler is added to the field first. If a connect task is running, the
                // remove-then-add re-attaches OnTaskStepChanged exactly once, so an existing
                // subscription is not doubled.
                connectStepChanged += value;
                IAsyncTask task = connectingTask;
                if (value != null && task != null && task.State == AsyncTaskState.Running)
                {
                    ((IAsyncTaskEvents)task).StepChanged -= OnTaskStepChanged;
                    ((IAsyncTaskEvents)task).StepChanged += OnTaskStepChanged;
                }
            }
            remove
            {
                // Removal only touches the handler field; the task keeps its subscription to
                // OnTaskStepChanged.
                connectStepChanged -= value;
            }
        }

        /// <summary>
        /// 设备已连接事件
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// 设备断开事件
        /// </summary>
        public event EventHandler DisConnected;

        /// <summary>
        /// 关机或重启前发生的事件
        /// </summary>
        public event DeviceShutdowningEventHandler Shutdowning;

        /// <summary>
        /// 设置设备连接最终状态时的事件
        /// </summary>
        public event DeviceConnectionEventHandler FinalConnection;

        /// <summary>
        /// 预防事件发生有改变的事件
        /// </summary>
        public event EventHandler PreventingEventsChanged;

        /// <summary>
        /// 阻止关机或重启有改变的事件
        /// </summary>
        public event EventHandler PreventingRebootChanged;

        /// <summary>
        /// 设备已插入事件（在UI描述中，如果设备从未连接会被描述为已插入）
        /// </summary>
        public event EventHandler Plugged;

        /// <summary>
        /// 设备丢失事件
        /// </summary>
        public event EventHandler Losted;

        /// <summary>
        /// 对象销毁时的处理事件
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// TCP监听状态时发生变化的事件
        /// </summary>
        public event EventHandler TcpListenChanged;

        /// <summary>
        /// 连接任务完成的事件
        /// </summary>
        public event SyncCompletedHandler ConnectCompleted;

        /// <summary>
        /// 触发监听更改TCP事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnTcpListenChanged(EventArgs e)
        {
            // Each raiser copies the delegate to a local before the null check, so a handler
            // removed in between cannot cause a null call.
            EventHandler handler = TcpListenChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        /// <summary>
        /// 触发开始连接设备的事件
        /// </summary>
        /// <param name="task">异步工作任务</param>
        protected void OnBeginConnected(IAsyncTaskExecution task)
        {
            // The arguments carry the status and the task's cancelled flag as they are at the
            // moment of raising.
            OnBeginConnected(new DeviceConnectingEventArgs(task, Status, task.IsCancelled));
        }

        /// <summary>
        /// 触发结束设备连接的事件
        /// </summary>
        /// <param name="task">异步工作任务</param>
        protected void OnEndConnected(IAsyncTaskExecution task)
        {
            OnEndConnected(new DeviceConnectingEventArgs(task, Status, task.IsCancelled));
        }
        
        /// <summary>
        /// 触发已连接事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnConnected(EventArgs e)
        {
            // While suppressed, only the latest arguments are kept, so several Connected events in
            // one span collapse into at most one replay.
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
                eventConnectedArgs = e;
            }
            
        }

        /// <summary>
        /// 触发断开事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnDisConnected(EventArgs e)
        {
            if (!CheckIsPreventingEvents(PreventingEvents.DisConnected))
            {
                // A DisConnected raised from inside a DisConnected handler is dropped, not queued;
                // the finally block restores the guard even if a handler throws.
                if (!inOnDisConnected)
                {
                    inOnDisConnected = true;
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
                        inOnDisConnected = false;
                    }
                }                
            }
            else
            {
                // Saved for EndPreventEvents, replacing any arguments saved earlier in the span.
                eventDisConnectedArgs = e;
            }

        }

        /// <summary>
        /// 触发开始连接设备的事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnBeginConnected(DeviceConnectingEventArgs e)
        {
            // When suppressed, BeginConnected is dropped outright; unlike Connected, it is never
            // saved or replayed.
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
        /// 触发结束设备连接的事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnEndConnected(DeviceConnectingEventArgs e)
        {
            // EndConnected is dropped the same way while a span prevents it.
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
        /// 触发任务步骤改变事件
        /// </summary>
        /// <param name="task">任务</param>
        /// <param name="stepName">步骤名称</param>
        /// <param name="step">连接步骤</param>
        /// <param name="msg">步骤消息</param>
        /// <returns>是否取消</returns>
        private Boolean DoConnectStepChanged(IAsyncTask task, string stepName, ConnectionStep step, string msg)
        {
            ConnectionStepChangedEventArgs eArgs = new ConnectionStepChangedEventArgs(task, stepName, step, msg);
            DoConnectStepChanged(eArgs);
            // Cancel is read after the handlers have run. It stays false when the step is
            // suppressed or has no subscribers.
            return eArgs.Cancel;
        }

        /// <summary>
        /// 触发任务步骤改变事件
        /// </summary>
        /// <param name="e">任务步骤改变事件参数</param>
        private void DoConnectStepChanged(ConnectionStepChangedEventArgs e)
        {
            // Suppressed steps never reach subscribers, so they cannot cancel the task during that
            // span.
            if (!CheckIsPreventingEvents(PreventingEvents.ConnectStepChanged))
            {
                ConnectionStepChangedEventHandler handler = connectStepChanged;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// 关机或重启前触发的事件
        /// </summary>
        /// <param name="kind">关机或重启</param>
        /// <returns>是否未取消关机</returns>
        protected virtual Boolean OnShutdowning(DeviceShutdownKind kind)
        {
            DeviceShutdowningEventArgs e = new DeviceShutdowningEventArgs(kind);
            OnShutdowning(e);
            // Returns true unless a Shutdowning handler set Cancel.
            return !e.Cancel;
        }

        /// <summary>
        /// 关机或重启前触发的事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnShutdowning(DeviceShutdowningEventArgs e)
        {
            DeviceShutdowningEventHandler handler = Shutdowning;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 触发设置设备连接最终状态时的事件
        /// </summary>
        /// <param name="task">异步工作任务</param>
        /// <param name="userState">用户自定义状态</param>
        /// <returns>任务是否正确完成</returns>
        protected Boolean OnFinalConnection(IAsyncTaskExecution task, Object userState)
        {
            // userState must be a boxed DeviceConnectionToStatus, as DoConnection supplies; any
            // other state type makes this cast throw.
            DeviceConnectionEventArgs e = new DeviceConnectionEventArgs(task, Status, (DeviceConnectionToStatus)userState);
            OnFinalConnection(e);
            // FinalConnection handlers decide the final status by changing e.Status, and that
            // value becomes Status.
            Status = e.Status;  // 保存设备连接最终状态值
            // True only for Online. With a Ready target the result is false, but DoConnection
            // ignores it in that case.
            return e.Status == DeviceConnectionStatus.Online;
        }

        /// <summary>
        /// 触发设置设备连接最终状态时的事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnFinalConnection(DeviceConnectionEventArgs e)
        {
            DeviceConnectionEventHandler handler = FinalConnection;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 响应设置或阻止设备事件有改变时的事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnPreventingEventsChanged(EventArgs e)
        {
            EventHandler handler = PreventingEventsChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 触发阻止关机或重启的改变时的事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnPreventingRebootChanged(EventArgs e)
        {
            EventHandler handler = PreventingRebootChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 设备接上
        /// </summary>
        public void OnPlugged()
        {
            // Plugging in clears the lost flag and forces Offline even from Online, without
            // raising DisConnected.
            isLosted = false;
            Status = DeviceConnectionStatus.Offline;
            OnPlugged(EventArgs.Empty);
        }

        /// <summary>
        /// 设备丢失
        /// </summary>
        public void OnLosted()
        {
            // The lost flag stays set until OnPlugged. EndPreventEvents reads it to re-raise
            // Losted.
            isLosted = true;
            Status = DeviceConnectionStatus.Unplug;
            // Local time is recorded and exposed unchanged through LostTime.
            lostTime = DateTime.Now;
            OnLosted(EventArgs.Empty);
        }
        
        /// <summary>
        /// 设备接上时触发的事件
        /// </summary>
        /// <param name="e">事件参数</param>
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
        /// 设备丢失时触发的事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnLosted(EventArgs e)
        {
            // A suppressed Losted is not saved. EndPreventEvents raises it again from the isLosted
            // flag instead.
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
        /// 触发对象销毁前的事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnDisposed(EventArgs e)
        {
            EventHandler handler = Disposed;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        #region IDeviceConnection 成员

        /// <summary>
        /// 设备的基本信息
        /// </summary>
        IDeviceBaseInfo IDeviceConnection.DeviceInfo
        {
            // Returns the same object as the public DeviceInfo property.
            get { return baseInfo; }
        }
        /// <summary>
        /// 设备的基本信息
        /// </summary>
        public DeviceBaseInfo DeviceInfo
        {
            get
            {
                return baseInfo;
            }
        }

        /// <summary>
        /// 设备是否已准备好
        /// </summary>
        public Boolean IsReady
        {
            // Online counts as ready, so IsReady is true whenever IsOnline is.
            get { return Status == DeviceConnectionStatus.Ready || Status == DeviceConnectionStatus.Online; }
        }

        /// <summary>
        /// 设备是否为联机状态，联机状态时指设备已连接并且需要密码验证的账户已通过。
        /// </summary>
        public Boolean IsOnline
        {
            get { return Status == DeviceConnectionStatus.Online; }
        }

        /// <summary>
        /// 设备是否阻止事件发生，true表示阻止发生
        /// </summary>
        public Boolean IsPreventingEvents
        {
            // A span is open while the counter is positive.
            get { return preventEventsLevel > 0; }
        }

        /// <summary>
        /// 设备是否阻止发生关机或重启，true表示阻止发生
        /// </summary>
        public Boolean IsPreventingReboot
        {
            get { return preventRebootLevel > 0; }
        }

        /// <summary>
        /// 设备状态
        /// </summary>
        public DeviceConnectionStatus Status
        {
            get { return status; }
            // A plain assignment that raises no event; every event tied to a status change is
            // raised by the caller that sets it.
            set { status = value; }
        }

        /// <summary>
        /// 设备状态提示类型
        /// </summary>
        public DeviceConnectionTipStatus TipStatus
        {
            get { return tipStatus; }
            // Stored and returned unchanged; nothing else in this class reads it.
            set { tipStatus = value; }
        }

        /// <summary>
        /// 连接方式
        /// </summary>
        public DeviceConnectionMode Mode
        {
            get { return mode; }
        }

        /// <summary>
        /// 设备丢失时间
        /// </summary>
        public DateTime LostTime
        {
            get { return lostTime; }
        }

        /// <summary>
        /// 设备是否已丢失
        /// </summary>
        public Boolean IsLosted
        {
            get { return isLosted; }
        }

        /// <summary>
        /// 是否正在执行连接任务
        /// </summary>
        public Boolean IsConnecting
        {
            // True from BeginConnect until OnConnectTaskCompleted runs. WaitReady called on its
            // own does not set it.
            get { return connectingTask != null; }
        }

        /// <summary>
        /// 读取传输速率，基类不测量传输
        /// </summary>
        double IDeviceConnection.ReadTransferRate
        {
            // The base class reports a fixed rate of 0 for both reading and writing.
            get { return 0; }
        }

        /// <summary>
        /// 写入传输速率，基类不测量传输
        /// </summary>
        double IDeviceConnection.WriteTransferRate
        {
            get { return 0; }
        }

        /// <summary>
        /// 等待设备准备好，等待时不处理窗口消息
        /// </summary>
        IAsyncTask IDeviceConnection.WaitReady(WaitReadyState expectStatus, IntPtr wndOwner, ConnectionOptions options,
            SyncCompletedHandler completed, Object userState)
        {
            // wndOwner is dropped, so waits through this interface do not pump messages for any
            // window.
            return WaitReady(expectStatus, options, completed, userState);
        }

        /// <summary>
        /// 等待设备重新到达，即等待设备存在
        /// </summary>
        IAsyncTask IDeviceConnection.WaitReArrival(ExpectTaskState expectState, Predicate<IDeviceNodeInfo> matchProc,
            SyncCompletedHandler completed, Object userState)
        {
            // expectState and matchProc are ignored; the call always waits for Exists with
            // ConnectionOptions.None.
            return WaitReady(WaitReadyState.Exists, ConnectionOptions.None, completed, userState);
        }

        #endregion
    }
}

/*
 * Connects USB devices through a nested task that retries, waits for Windows driver installation
 * events, asks for debugging mode and may start a background driver update; the class also
 * restarts a node stopped with error code 43 and ejects the device. USBConnectTask.OnWork runs
 * each connect attempt and leaves the final step to the task from GetConnectTask, folding driver
 * update progress into its own. The connection records one running install task in
 * m_installDriverTask: DriverInstallStart sets it before the update starts, DriverInstallFinish
 * clears it, and WaitDriverInstallDone blocks on it. Step changes during a connect are forwarded
 * to ConnectionDataCollector.
 */
using System;

using ZALRELIN.Common;
using ZALRELIN.Device.Info;


namespace ZALRELIN.Device.Connection
{
	/// <summary>
	/// 表示使用USB接口(包括USB.Debug、USB.MTP)的设备连接，用于管理使用USB接口安装驱动程序和自动升级驱动程序。
	/// </summary>
	public abstract class USBDeviceConnection : DeviceConnection, IUSBDeviceConnection
	{
		/// <summary>
		/// The driver install or update task now running for this device, or null;
		/// WaitDriverInstallDone waits on whatever is stored here when it is called.
		/// </summary>
		private IAsyncTask m_installDriverTask;

		/// <summary>
		/// 表示指定 USB Brand 和 Model 的设备连接对象。
		/// </summary>
		/// <param name="usbBaseInfo">指定 USBDeviceBaseInfo 类的实例</param>
		public USBDeviceConnection(USBDeviceBaseInfo usbBaseInfo)
			: base(usbBaseInfo, DeviceConnectionMode.USB) { }
		
		/// <summary>
		/// 修复[Windows Device Manager]驱动程序为错误代码43[Windows 已经停止此设备，因为它已经报告问题]
		/// </summary>
		/// <param name="blockEvents"></param>
		/// <returns></returns>
		public IAsyncTask FixOffline(bool blockEvents)
		{
			// GetFixOfflineTask only builds the task, so it is started here and returned for the
			// caller to wait on or cancel.
			AsyncTask task = GetFixOfflineTask(blockEvents);
			task.Start();
			return task;
		}
		
		/// <summary>
		/// 获取[修复Offline]的任务。
		/// </summary>
		/// <param name="blockEvents">异步执行修复Offline操作时是否阻止相应的USB连接和驱动程序升级完成后的事件回调。</param>
		/// <returns></returns>
		public AsyncTask GetFixOfflineTask(bool blockEvents)
		{
			// DoFixOffline runs with blockEvents as its argument; no completion handler or user
			// state is attached.
			return AsyncTask.NewTask<bool>(
				string.Empty,
				DoFixOffline,
				blockEvents,
				null,
				null);
		}
		
		/// <summary>
		/// Recovery works by restarting the device node and then refreshing it. Returns false when
		/// the state change does not finish within 30 seconds.
		/// </summary>
		protected virtual bool DoFixOffline(IAsyncTaskExecution task, bool blockEvents)
		{
			Loger.WriteLine(string.Format(
				"尝试修复 {0} Offline 状态（Driver Error Code 43）",
				DeviceInfo.Id), LogLevel.Info);
			// While events are blocked, connect callbacks raised by the restart are held back; the
			// finally block ends this even when ChangeState or the wait throws.
			if (blockEvents) {
				BeginPreventEvents(PreventingEvents.AllConnect);
			}
			try {
				// Waits up to 30000 ms for the restart to finish; a timeout returns false and
				// skips both the pause and the refresh.
				bool result = task.WaitTaskDone(DeviceInfo.DeviceNode.ChangeState(
					DeviceNodeStateChange.Restart), 30000);
				if (result) {
					// Gives the restarted node one second before the node and the device info are
					// read again.
					task.Sleep(1000);
				}
				if (result) {
					DeviceInfo.DeviceNode.Refresh(true);
					DeviceInfo.Refresh();
				}
				return result;
			}
			finally {
				if (blockEvents) {
					EndPreventEvents(true);
				}
			}
		}
		
		/// <summary>
		/// 等待有关该设备所有的安装或升级驱动程序的任务执行完成或者超时。
		/// </summary>
		/// <param name="task"></param>
		/// <param name="msec"></param>
		/// <returns></returns>
		public bool WaitForPendingInstallEvents(IAsyncTaskExecution task, int msec)
		{
			bool okay = false;
			int tick = Environment.TickCount;
			// Elapsed time is checked only between queries, each given 20 seconds, so the wait
			// ends at the first check after msec has passed; msec of zero or less skips the loop
			// and returns false. The int subtraction stays correct when TickCount wraps around.
			while ((Environment.TickCount - tick) < msec) {
				if (task != null && task.IsCancelled) {
					break;
				}
				DeviceHelper.DriverInstallErrorCode result =
					DeviceHelper.GetDriverInstallEventError(DeviceInfo.Id, 20/*sec*/);
				// Only the last result counts: NoError gives true, any other error stops the loop
				// with false, and TimeOuts until msec runs out also give false.
				okay = result == DeviceHelper.DriverInstallErrorCode.NoError;
				if (result != DeviceHelper.DriverInstallErrorCode.TimeOut) {
					break;
				}
			}
			return okay;
		}
		
		#region DoConnect 相关的方法
		/// <summary>
		/// 连接，根据 toStatus 确定操作是否阻塞。
		/// </summary>
		/// <param name="toStatus">
		/// 指定连接的目标状态。枚举 DeviceConnectionToStatus 值之一。
		/// <para>
		/// Ready, 阻塞操作。连接该设备并且该设备状态为 Ready。
		/// </para>
		/// <para>
		/// Online, 阻塞操作。连接该设备并且该设备状态为 Online。
		/// </para>
		/// <para>
		/// Exists, 异步操作。连接该设备，驱动程序升级连接驱动程序可能为后台操作。
		/// </para>
		/// </param>
		/// <param name="wndOwner">
		/// 指定进行驱动或工作模式操作时是否要采用对话框提示用户，若为 IntPtr.Zero 则不使用对话框，直接操作：
		/// <para>
		/// 例如，安装或升级驱动前，驱动升级策略下载新驱动程序前需要对话框提示用户，以便用户作出最后选择（例如取消）。
		/// </para>
		/// <para>
		/// 如果在没有界面的程序(如Service)中执行连接操作、或者执行后台连接操作时，参数 wndOwner 应该为 IntPtr.Zero。
		/// </para>
		/// <para>
		/// 如果在界面程序中执行阻塞操作、或者连接不能意外断开时，应该提供一个正在使用窗口的句柄，
		/// 这样可以提前提醒用户正在进行有关连接或者驱动的操作，不要意外断开连接，即使连接目标状态为Online
		/// 的阻塞操作，驱动处于未连接(后台执行)状态。
		/// </para>
		/// 当 toStatus 为 Exists 时，参数 wndOwner 被忽略。
		/// </param>
		/// <param name="options">指定连接操作的选项，枚举 ConnectionOptions 不同值的组合。</param>
		/// <param name="completed">指定连接完成时的回调。</param>
		/// <param name="userState">指定连接时关联的用户状态。</param>
		/// <returns>返回连接任务对象 IAsyncTask。</returns>
		
		public override AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, IntPtr wndOwner,
		                                              ConnectionOptions options, SyncCompletedHandler completed, object userState)
		{
			// The task is returned unstarted; it subscribes to ConnectStepChanged in its
			// constructor and unsubscribes in OnCompleted.
			return new USBConnectTask(this, toStatus, wndOwner, options, completed, userState);
		}

		
		#region USBConnectTask
		/// <summary>
		/// Moves one USB connection toward m_toStatus in a retry loop and may start a
		/// DriverUpdateTask whose progress is scaled into this task's own.
		/// </summary>
		public class USBConnectTask : AsyncTask
		{
			private USBDeviceConnection m_connection;
			private DeviceConnectionToStatus m_toStatus;
			private IntPtr m_wndOwner;
			private ConnectionOptions m_options;
			/// <summary>
			/// This task's progress at the moment the driver update began, used as the base for the
			/// scaled update progress.
			/// </summary>
			private int m_percent;
			/// <summary>
			/// Factor applied to the update's 0–100 progress before it is added to m_percent.
			/// </summary>
			private double m_prepareTotalWeight;
			private AsyncTask m_driverUpdateTask;

			public USBConnectTask(USBDeviceConnection connection, DeviceConnectionToStatus toStatus, IntPtr wndOwner,
			                      ConnectionOptions options, SyncCompletedHandler completed, object userState)
				: base(completed, userState)
			{
				m_connection = connection;
				m_toStatus = toStatus;
				m_wndOwner = wndOwner;
				m_options = options;
				connection.ConnectStepChanged += new ConnectionStepChangedEventHandler(connection_ConnectStepChanged);
			}
			public override void Cancel()
			{
				base.Cancel();
				// The driver update is a separate task, so cancelling the connect has to cancel it
				// explicitly.
				CancelDriverUpdateTask();
			}
			private void CancelDriverUpdateTask()
			{
				// Copied to a local because updateTask_Completed can set the field to null between
				// the check and the call.
				var task = m_driverUpdateTask;
				if (task != null) {
					task.Cancel();
				}
			}
			protected override void OnCompleted(SyncCompletedEventArgs e)
			{
				base.OnCompleted(e);
				// A driver update still running when the connect ends is cancelled rather than
				// left to run on.
				CancelDriverUpdateTask();
				// Removing a newly created delegate works because delegates with the same target
				// and method compare equal.
				m_connection.ConnectStepChanged -= new ConnectionStepChangedEventHandler(connection_ConnectStepChanged);
			}

			void connection_ConnectStepChanged(object sender, ConnectionStepChangedEventArgs e)
			{
				ConnectionDataCollector.OnStepChanged(m_connection, e.Name);
			}

			#region Update driver task
			private void PrepareDriversDone(DeviceConnectPrepareStatus prepStatus, double weight)
			{
				m_percent = LastPercent;
				m_prepareTotalWeight = weight;
				// Progress is snapshotted before the update is built, so every update report is
				// added to this base.
				m_driverUpdateTask = new DriverUpdateTask(this, m_connection, prepStatus, m_wndOwner,
				                                          new SyncCompletedHandler(updateTask_Completed), null);
				m_driverUpdateTask.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(updateTask_ProgressChanged);
				m_driverUpdateTask.StepChanged += new IAsyncTaskStepEventHandler(updateTask_StepChanged);
				// The update task is registered on the connection before it starts, so
				// WaitDriverInstallDone can wait for it until updateTask_Completed clears it, even
				// when it ends at once.
				m_connection.DriverInstallStart(m_driverUpdateTask);
				m_driverUpdateTask.Start();
			}
			void updateTask_Completed(object sender, SyncCompletedEventArgs e)
			{
				// Clears both the connection's registered install task and this task's reference,
				// so WaitUpdateTaskDoneIfExists returns false afterwards.
				CancelChildrenTasks();
				m_connection.DriverInstallFinish(m_driverUpdateTask);
				m_driverUpdateTask = null;
			}
			void updateTask_StepChanged(object sender, IAsyncTaskStepEventArgs e)
			{
				OnStepChanged(e);
			}
			void updateTask_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
			{
				// Example: base 10, weight 0.5 and an update at 60% give 10 + 30 = 40. Values not
				// above LastPercent are dropped, so reported progress never goes backwards.
				int percent = m_percent + (int)Math.Round(m_prepareTotalWeight * e.ProgressPercentage);
				if (percent > this.LastPercent) {
					OnProgress(percent);
				}
			}
			private bool WaitUpdateTaskDoneIfExists()
			{
				var task = m_driverUpdateTask;
				if (task != null) {
					// Returns the update's own WaitDone result; false when no update is pending
					// tells the caller not to retry.
					return task.WaitDone();
				}
				return false;
			}
			#endregion

			protected override bool OnWork(object workUserState)
			{
				// Returns at once, without raising the begin or end connect events, when the
				// target is already met: Exists and Ready accept Ready or Online, and Online needs
				// Online.
				switch (m_toStatus) {
					case DeviceConnectionToStatus.Exists:
					case DeviceConnectionToStatus.Ready:
						if (m_connection.Status == DeviceConnectionStatus.Ready
						    || m_connection.Status == DeviceConnectionStatus.Online) {
							return true;
						}
						break;
						
					case DeviceConnectionToStatus.Online:
						if (m_connection.Status == DeviceConnectionStatus.Online) {
							return true;
						}
						break;
				}
				
				// Everything from here on is paired with the finally block, which raises
				// OnEndConnected and records the end of the connect.
				m_connection.OnBeginConnected(this);
				ConnectionDataCollector.BeginConnect(m_connection);
				IUSBDeviceBaseInfo usbInfo;
				try {
					usbInfo = m_connection.DeviceInfo;
					DeviceWorkingMode workingMode = usbInfo.WorkingMode;
					// A device in Recovery, Download or Bootloader mode is marked Recovery before
					// the loop, and each pass then resets the status to Connecting.
					if (workingMode == DeviceWorkingMode.Recovery
					    || workingMode == DeviceWorkingMode.Download
					    || workingMode == DeviceWorkingMode.Bootloader) {
						m_connection.Status = DeviceConnectionStatus.Recovery;
					}
					int tryTimes = 0;
					bool okay = false;
					// The first pass always runs. Later passes continue only while the status is
					// not Unplug, a state from which retrying is pointless.
					while (CanContinue && !okay && (tryTimes == 0 || m_connection.Status != DeviceConnectionStatus.Unplug)) {
						tryTimes++;
						OnProgress(5);
						double driversPercent = 1.0; // Drivers task 占总体的百分比
						m_connection.Status = DeviceConnectionStatus.Connecting;
						LogHardwareInfo(usbInfo);
						OnStepChanging(R.ConnStepDetectingWorkingMode, TaskStep.DetectingWorkingMode);
						Log("OnStepChanging(R.ConnStepDetectingWorkingMode, 1)");
						// Waits up to 20 s for pending Windows driver installation events before
						// the device state is read.
						WaitForInstallationEvent(20000);
						this.OnStepChanged(0.05);
						if (this.IsCancelled) {
							return false;
						}

						// 快速连接判断驱动程序
						IDeviceNodeInfo devNode = m_connection.DeviceInfo.DeviceNode;
						IDeviceNodeInfo expectInterface = m_connection.DeviceInfo.FindExpectInterface();
						// Only on retries: if the node failed to start or needs a restart, or the
						// expected interface failed, an OfflineFixTask runs; success starts
						// another pass and failure ends the connect with false.
						if (devNode != null && tryTimes > 1) {
							if (devNode.Status == DeviceNodeStatus.FailedStart
							    || devNode.Status == DeviceNodeStatus.NeedRestart
							    || expectInterface != null && expectInterface.Status == DeviceNodeStatus.FailedStart) {
								Log("快速驱动程序修复False");
								m_connection.Status = DeviceConnectionStatus.NeedReplug;
								this.OnStepChanging(R.ConnStepRemoveAndPlugInDevice, TaskStep.ReplugDevice);
								var fixTask = new OfflineFixTask(m_connection);
								if (ExecuteTask(fixTask)) {
									continue;
								}
								else {
									Log("快速驱动程序修复True");
									return false;
								}
							}
						}
						
						// A node that still needs a restart here ends the connect with NeedReplug
						// status.
						if (usbInfo.DeviceNode.Status == DeviceNodeStatus.NeedRestart) {
							// USB 未插好
							m_connection.Status = DeviceConnectionStatus.NeedReplug;
							Log("DeviceNodeStatus.NeedRestart - Port is not plugged in firmly.");
							return false; // 不可能成功
						}
						
						// 检查驱动程序
						DeviceConnectPrepareStatus prepStatus = m_connection.ConnectPrepareCheck();
						this.OnStepChanged(0.1);
						
						driversPercent -= 0.2;
						// SkipDrivers is tested as one flag within the combined options.
						bool skipDrivers = ((m_options & ConnectionOptions.SkipDrivers) == ConnectionOptions.SkipDrivers);
						Log("skipDrivers=" + skipDrivers);

						#region Install Driver
						// When the debugging interface is missing, the task waits for it. A
						// cancelled wait ends the loop; a timed-out wait pauses 3 s, then gives up
						// only if drivers are skipped and otherwise goes on to the driver update.
						if (!IsCancelled
						    && (prepStatus & DeviceConnectPrepareStatus.DeviceInterfaceOk)
						    != DeviceConnectPrepareStatus.DeviceInterfaceOk) {
							ConnectionDataCollector.SetStepInfo(m_connection, ConnectionDataCollectorKeys.Step_USBDebug, 0, "start");
							m_connection.Status = DeviceConnectionStatus.NeedDebuggingMode;
							bool ok = ExecuteTask(m_connection.GetWaitReadyTask(
								WaitReadyState.Interface, m_options, null, null));
							if (!ok) {
								if (IsCancelled) {
									ConnectionDataCollector.SetStepInfo(m_connection, ConnectionDataCollectorKeys.Step_USBDebug, 1, "cancel");
									break;
								}
								else {
									ConnectionDataCollector.SetStepInfo(m_connection, ConnectionDataCollectorKeys.Step_USBDebug, 1, "timeout");
									Sleep(3000);
									if (skipDrivers) {
										return false;
									}
								}
							}
							else {
								ConnectionDataCollector.SetStepInfo(m_connection, ConnectionDataCollectorKeys.Step_USBDebug, 0, "ok");
							}
							if (IsCancelled) {
								break;
							}
							// Connecting is restored only if the wait has not set Unplug, which
							// would end the loop.
							if (m_connection.Status != DeviceConnectionStatus.Unplug) {
								m_connection.Status = DeviceConnectionStatus.Connecting;
							}
							OnStepChanging(R.ConnStepDetectingWorkingMode, TaskStep.DetectingWorkingMode);
							// Once the interface is present, Windows gets up to 120 s to install
							// its drivers before prepStatus is read again.
							WaitForInstallationEvent(120000);
							if (IsCancelled) {
								break;
							}
							prepStatus = m_connection.ConnectPrepareCheck();
						}
						#endregion

						#region OS Driver Update
						if (!IsCancelled && !skipDrivers) {
							if (m_connection.Status != DeviceConnectionStatus.Unplug) {
								// A driver update starts only when a flag of AllWareOk is missing
								// and the device node exists and is available. It runs in the
								// background while the connect goes on, and its full progress adds
								// 50 points to this task.
								if ((prepStatus & DeviceConnectPrepareStatus.AllWareOk)
								    != DeviceConnectPrepareStatus.AllWareOk) {
									if (devNode != null) {
										if (devNode.IsAvailable) {
											m_connection.Status = DeviceConnectionStatus.NeedDrivers;
											driversPercent -= 0.5;
											PrepareDriversDone(prepStatus, 0.5);
										}
									}
								}
							}
						}
						#endregion
						
						if (IsCancelled) {
							break;
						}
						AsyncTask task =
							m_connection.GetConnectTask(m_toStatus, m_wndOwner, m_options, null, null);
						
						// The final connect step gets all the remaining progress weight; if it
						// fails while an update is pending, the loop waits for the update and
						// retries when it succeeded.
						okay = ExecuteTask(task, string.Empty, TaskStep.None, RemainWeight);
						if (!okay) {
							if (WaitUpdateTaskDoneIfExists()) {
								continue;
							}
						}
						// Unless drivers still need updating, the loop stops when a fresh check
						// equals prepStatus and the interface is present.
						if (m_connection.Status != DeviceConnectionStatus.NeedUpdateDrivers) {
							if (m_connection.ConnectPrepareCheck() == prepStatus
							    && (prepStatus & DeviceConnectPrepareStatus.DeviceInterfaceOk) == DeviceConnectPrepareStatus.DeviceInterfaceOk) {
								break;
							}
						}
					}
					Log("DeviceInfo.WorkingMode=" + usbInfo.WorkingMode.ToString());
					Log("connection.Status=" + m_connection.Status);
					return okay;
				}
				finally {
					// A status still at Connecting means no step decided the outcome, so it is
					// reported as Offline to listeners and to the data collector.
					if (m_connection.Status == DeviceConnectionStatus.Connecting) {
						m_connection.Status = DeviceConnectionStatus.Offline;
					}
					var earg = new DeviceConnectingEventArgs(this, m_connection.Status, IsCancelled);
					// OnConnected fires only for online outcomes, while OnEndConnected fires on
					// every path that entered the try block, including cancellation and
					// exceptions.
					if (m_connection.IsOnline) {
						m_connection.OnConnected(earg);
					}
					m_connection.OnEndConnected(earg);
					ConnectionDataCollector.GetInstance(m_connection).SetDeviceInfo(m_connection.DeviceInfo);
					ConnectionDataCollector.EndConnect(m_connection, m_connection.Status, IsCancelled);
					// An Online device with a known platform other than iPod starts a background
					// GetBlackWhiteListTask; an Offline result starts a log file upload instead.
					if (m_connection.Status == DeviceConnectionStatus.Online) {
						if (m_connection.DeviceInfo.OSPlatform != MobilePlatformID.Unknown
						    && m_connection.DeviceInfo.OSPlatform != MobilePlatformID.iPod) {
							new GetBlackWhiteListTask(m_connection.DeviceInfo.Id, m_connection.DeviceInfo.Brand, m_connection.DeviceInfo.Model).Start();
						}
					}
					if (m_connection.Status == DeviceConnectionStatus.Offline) {
						new DataCollector.UploadLogFileTask().Start();
					}
				}
			}
			private void WaitForInstallationEvent(int msec)
			{
				m_connection.WaitForPendingInstallEvents(this, msec);
			}


			protected void Log(string line)
			{
				ConnectionDataCollector.LogInfo(m_connection, line);
			}
			protected void LogHardwareInfo(IUSBDeviceBaseInfo usbInfo)
			{
				Log(string.Format("硬件ID={0}", usbInfo.DeviceNode.HardwareId));
				Log(string.Format("实例ID={0}", usbInfo.DeviceNode.Id));
				Log(string.Format("设备等级={0}-{1}-{2}",
				                  usbInfo.DeviceNode.ClassId,
				                  usbInfo.DeviceNode.SubClassId,
				                  usbInfo.DeviceNode.ProtocolId));
			}
		}
		#endregion
		#endregion

		#region
		protected virtual void DriverInstallStart(IAsyncTask task)
		{
			m_installDriverTask = task;
		}
		protected virtual void DriverInstallFinish(IAsyncTask task)
		{
			m_installDriverTask = null;
		}
		/// <summary>
		/// Returns true when no install task is registered; otherwise it waits up to milliseconds,
		/// through the parent task when one is given and directly otherwise.
		/// </summary>
		public bool WaitDriverInstallDone(IAsyncTaskExecution parentTask, int milliseconds)
		{
			bool result = true;
			IAsyncTask task = this.m_installDriverTask;
			if (task != null) {
				if (parentTask != null) {
					result = parentTask.WaitTaskDone(task, milliseconds);
				}
				else {
					result = task.WaitDone(milliseconds);
				}
			}
			return result;
		}
		/// <summary>
		/// Reports the initializing step only when there is a parent task, the connection is not
		/// ready and it is not waiting for drivers; this base version always returns true.
		/// </summary>
		public virtual bool DriverInitialize(IAsyncTaskExecution parentTask, bool installSuccess)
		{
			if (parentTask != null) {
				if (!this.IsReady) {
					if (this.Status != DeviceConnectionStatus.NeedDrivers
					    && this.Status != DeviceConnectionStatus.NeedUpdateDrivers) {
						parentTask.OnStepChanging(R.ConnStepInitializingDevice, TaskStep.DeviceConnectionExec);
					}
				}
			}
			return true;
		}
		#endregion

		protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
		{
			// Ejecting runs in order: disconnect, eject the device node, then the base eject, and
			// each step runs only if the one before it succeeded.
			bool result = DoDisConnect(task, null);
			if (result) {
				IUSBDeviceBaseInfo usbInfo = DeviceInfo;
				result = usbInfo.DeviceNode.Eject(options);
			}
			if (result) {
				result = base.DoEject(task, options);
			}
			return result;
		}

		/// <summary>
		/// Hides the base property behind the USB interface; the cast throws InvalidCastException
		/// if the stored info does not implement IUSBDeviceBaseInfo.
		/// </summary>
		public new IUSBDeviceBaseInfo DeviceInfo
		{
			get { return (IUSBDeviceBaseInfo)base.DeviceInfo; }
		}

		/// <summary>
		/// 若子类实现了 IMTPConnection，则该连接本身就是其 MTP 连接。
		/// </summary>
		IMTPConnection IUSBDeviceConnection.MtpConnection
		{
			// Reachable only through IUSBDeviceConnection; subclasses that do not implement
			// IMTPConnection get null.
			get { return this as IMTPConnection; }
		}
	}
}

/*
 * Drives a USB device from whatever state it is in toward a requested connection status.
 * GetBeginConnectTask returns a USBConnectTask, and its OnWork loop does the work. It waits for
 * pending driver-install events, restarts a stuck device node or asks for a replug, and waits for
 * debugging mode. It then starts a driver update in parallel and runs the device's own connect
 * task, retrying while the device is not Offline. The connection records the running driver task
 * through DriverInstallStart and DriverInstallFinish, so WaitDriverInstallDone can block on it.
 * Steps, status and results are reported to ConnectionDataCollector throughout.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Info;

namespace DeviceConnection
{
	public abstract class USBDeviceConnection : A.DeviceConnection, A.IUSBDeviceConnection, A.IDeviceConnection, IDisposable,
		IServiceProvider, IServiceContainer, A.IDeviceConnectionEvents, A.IDeviceConnectionEventsPreventing,
		A.IDeviceConnectionRebootPreventing
	{
		/// <summary>
		/// Driver update task now running for this device, or null. USBConnectTask sets it through
		/// DriverInstallStart and clears it through DriverInstallFinish.
		/// </summary>
		private IAsyncTask activeDriverTask;

		public USBDeviceConnection(USBDeviceBaseInfo usbBaseInfo)
			: base(usbBaseInfo, A.DeviceConnectionMode.USB)
		{
		}

		/// <summary>
		/// Starts the node-restart task at once and returns it; callers that need the result wait
		/// on the returned task.
		/// </summary>
		public IAsyncTask FixOffline(bool blockEvents)
		{
			AsyncTask task = GetFixOfflineTask(blockEvents);
			task.Start();
			return task;
		}

		/// <summary>
		/// Builds the restart task without starting it, so USBConnectTask can run it as a child
		/// through ExecuteTask; blockEvents is handed to DoFixOffline as its argument.
		/// </summary>
		public AsyncTask GetFixOfflineTask(bool blockEvents)
		{
			return AsyncTask.NewTask<bool>(string.Empty, new AsyncTaskFunc<bool>(DoFixOffline), blockEvents, null, null);
		}

		/// <summary>
		/// Restarts the device node, waiting up to 30 s. On success it pauses 1 s and waits up to 3
		/// s for the device. When blockEvents is set, connect events are held back and always
		/// resumed in the finally block.
		/// </summary>
		protected virtual bool DoFixOffline(IAsyncTaskExecution task, bool blockEvents)
		{
			Loger.WriteLine(string.Format(StringTable.Get(9175), DeviceInfo.Id), LogLevel.Info);
			if (blockEvents)
			{
				BeginPreventEvents(A.PreventingEvents.AllConnect);
			}
			try
			{
				// ChangeState gives a task that is waited on for up to 30000 ms; when the wait
				// reports false, no pause, install wait or refresh happens.
				bool restarted = task.WaitTaskDone(DeviceInfo.DeviceNode.ChangeState(EOB.LL), 30000);
				if (restarted)
				{
					task.Sleep(1000);
					WaitForPendingInstallEvents(task, 3000);
				}
				if (restarted)
				{
					// Refreshing only after the install-event wait lets DeviceInfo reflect the
					// restarted node before callers read its status.
					DeviceInfo.DeviceNode.Refresh(true);
					DeviceInfo.Refresh();
				}
				return restarted;
			}
			finally
			{
				if (blockEvents)
				{
					EndPreventEvents(true);
				}
			}
		}

		/// <summary>
		/// Polls in 20 s waits until msec runs out or the task is cancelled; any result other than a
		/// timeout ends the loop.
		/// </summary>
		public bool WaitForPendingInstallEvents(IAsyncTaskExecution task, int msec)
		{
			bool ready = false;
			int start = Environment.TickCount;
			// TickCount subtraction stays correct across the counter's wraparound. A null task
			// means no cancellation check. With msec of 0 the loop never runs and false is
			// returned.
			while (Environment.TickCount - start < msec && (task == null || !task.IsCancelled))
			{
				// Only a TimeOut result keeps polling; any other result ends the loop, and ready
				// is true only for NoError.
				DeviceHelper.DriverInstallErrorCode waitResult = DeviceHelper.GetDriverInstallEventError(DeviceInfo.Id, 20);
				ready = waitResult == DeviceHelper.DriverInstallErrorCode.NoError;
				if (waitResult != DeviceHelper.DriverInstallErrorCode.TimeOut)
				{
					break;
				}
			}
			return ready;
		}

		protected virtual void DriverInstallStart(IAsyncTask task)
		{
			activeDriverTask = task;
		}

		protected virtual void DriverInstallFinish(IAsyncTask task)
		{
			activeDriverTask = null;
		}

		public bool WaitDriverInstallDone(IAsyncTaskExecution parentTask, int milliseconds)
		{
			bool finished = true;
			// Reads the field once, so a DriverInstallFinish that clears it between the check and
			// the wait cannot cause a null dereference. With no driver task the result is true at
			// once.
			IAsyncTask task = activeDriverTask;
			if (task != null)
			{
				// With a parent task the wait goes through parentTask.WaitTaskDone; otherwise it
				// waits on the driver task directly.
				finished = ((parentTask == null) ? task.WaitDone(milliseconds) : parentTask.WaitTaskDone(task, milliseconds));
			}
			return finished;
		}

		public virtual bool DriverInitialize(IAsyncTaskExecution parentTask, bool installSuccess)
		{
			// Always returns true. It only reports a step to the parent when the device is not
			// ready and is not waiting for drivers or a driver update.
			if (parentTask != null && !IsReady && Status != A.DeviceConnectionStatus.NeedDrivers
				&& Status != A.DeviceConnectionStatus.NeedUpdateDrivers)
			{
				parentTask.OnStepChanging(StringTable.Get(2181), TaskStep.DeviceConnectionExec);
			}
			return true;
		}

		public override AsyncTask GetBeginConnectTask(A.DeviceConnectionToStatus toStatus, IntPtr wndOwner,
			A.ConnectionOptions options, SyncCompletedHandler completed, object userState)
		{
			// Every USB connect request goes through USBConnectTask. The constructor does not
			// start it, so the caller must.
			return new USBConnectTask(this, toStatus, wndOwner, options, completed, userState);
		}

		protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
		{
			// Each stage runs only if the previous one succeeded: disconnect, eject the device
			// node, then the base eject. The first failure is returned.
			bool ok = DoDisConnect(task, null);
			if (ok)
			{
				IUSBDeviceBaseInfo info = DeviceInfo;
				ok = info.DeviceNode.Eject(options);
			}
			if (ok)
			{
				ok = base.DoEject(task, options);
			}
			return ok;
		}

		public IUSBDeviceBaseInfo DeviceInfo
		{
			get
			{
				// The cast throws InvalidCastException if the base info does not implement
				// IUSBDeviceBaseInfo.
				return (IUSBDeviceBaseInfo)base.DeviceInfo;
			}
		}

		/// <summary>
		/// One connect run as an AsyncTask. It may start a DriverUpdateTask beside itself and
		/// forwards that task's progress and steps as its own.
		/// </summary>
		public class USBConnectTask : AsyncTask
		{
			private USBDeviceConnection device;

			private A.DeviceConnectionToStatus toStatus;

			private IntPtr windowHandle;

			private A.ConnectionOptions options;

			/// <summary>
			/// Percent this task had reached when the driver update began; driver progress is added
			/// on top of it.
			/// </summary>
			private int driverProgressStart;

			/// <summary>
			/// Share of the driver task's 0 to 100 progress that maps onto this task's progress.
			/// </summary>
			private double driverProgressWeight;

			private AsyncTask driverTask;

			public USBConnectTask(USBDeviceConnection connection, A.DeviceConnectionToStatus toStatus, IntPtr wndOwner,
				A.ConnectionOptions options, SyncCompletedHandler completed, object userState)
				: base(completed, userState)
			{
				device = connection;
				this.toStatus = toStatus;
				windowHandle = wndOwner;
				this.options = options;
				// The handler is removed when the task completes, so the device keeps no reference to it.
				connection.ConnectStepChanged += new A.ConnectionStepChangedEventHandler(OnStepTrace);
			}

			public override void Cancel()
			{
				// Cancelling the connect task also cancels a running driver update.
				base.Cancel();
				CancelDriverTask();
			}

			private void CancelDriverTask()
			{
				// Local copy guards against OnDriverTaskCompleted clearing driverTask between the
				// null check and Cancel.
				AsyncTask task = driverTask;
				if (task != null)
				{
					task.Cancel();
				}
			}

			protected override void OnCompleted(SyncCompletedEventArgs e)
			{
				base.OnCompleted(e);
				CancelDriverTask();
				// A new delegate over the same method and target removes the one added in the
				// constructor, because delegates compare by target and method.
				device.ConnectStepChanged -= new A.ConnectionStepChangedEventHandler(OnStepTrace);
			}

			private void OnStepTrace(object sender, ConnectionStepChangedEventArgs e)
			{
				ConnectionDataCollector.OnStepChanged(device, e.Step);
			}

			private void StartDriverInstall(A.DeviceConnectPrepareStatus capabilities, double weight)
			{
				driverProgressStart = base.LastPercent;
				driverProgressWeight = weight;
				// The driver update is started rather than executed, so OnWork goes on to the
				// connect step while drivers install.
				driverTask = new DriverUpdateTask(this, device, capabilities, windowHandle, new SyncCompletedHandler(OnDriverTaskCompleted),
					null);
				driverTask.ProgressChanged += new ProgressChangedEventHandler(OnDriverTaskProgress);
				driverTask.StepChanged += new IAsyncTaskStepEventHandler(OnDriverTaskStepChanged);
				driverTask.Start();
				// Lets WaitDriverInstallDone on the device wait for this same task.
				device.DriverInstallStart(driverTask);
			}

			private void OnDriverTaskCompleted(object sender, SyncCompletedEventArgs e)
			{
				base.CancelChildrenTasks();
				device.DriverInstallFinish(driverTask);
				driverTask = null;
			}

			private void OnDriverTaskStepChanged(object sender, IAsyncTaskStepEventArgs e)
			{
				OnStepChanged(e);
			}

			private void OnDriverTaskProgress(object sender, ProgressChangedEventArgs e)
			{
				// Example: started at 30 percent with weight 0.5, a driver progress of 40 gives 30
				// + round(0.5 × 40) = 50. Values not above LastPercent are dropped, so progress
				// never moves backward.
				int progress = driverProgressStart + (int)Math.Round(driverProgressWeight * e.ProgressPercentage);
				if (progress > base.LastPercent)
				{
					base.OnProgress(progress);
				}
			}

			private bool WaitDriverTask()
			{
				AsyncTask task = driverTask;
				if (task != null)
				{
					// Blocks until the driver update ends; OnWork treats true after a failed
					// connect as a reason to run the loop again.
					return task.WaitDone();
				}
				return false;
			}

			protected override bool OnWork(object state)
			{
				// Returns at once when the device is already in the state the target needs.
				switch (toStatus)
				{
					case A.DeviceConnectionToStatus.Exists:
					case A.DeviceConnectionToStatus.Ready:
						if (device.Status == A.DeviceConnectionStatus.Ready || device.Status == A.DeviceConnectionStatus.Online)
						{
							return true;
						}
						break;
					case A.DeviceConnectionToStatus.Online:
						if (device.Status == A.DeviceConnectionStatus.Online)
						{
							return true;
						}
						break;
				}
				// OnBeginConnected is paired with OnEndConnected in the finally block below; the
				// early returns above skip both.
				device.OnBeginConnected(this);
				ConnectionDataCollector.BeginConnect(device);
				try
				{
					IUSBDeviceBaseInfo info = device.DeviceInfo;
					ZOB mode = info.WorkingMode;
					if (mode == ZOB.DL || mode == ZOB.LL || mode == ZOB.Z)
					{
						device.Status = A.DeviceConnectionStatus.Recovery;
					}
					int attempt = 0;
					bool connected = false;
					// The first pass always runs. Later passes need the task able to continue, no
					// connection yet and a device that is not Offline. A continue re-checks this
					// condition.
					while (base.CanContinue && !connected && (attempt == 0 || device.Status != A.DeviceConnectionStatus.Offline))
					{
						attempt++;
						base.OnProgress(5);
						device.Status = A.DeviceConnectionStatus.Connecting;
						LogDeviceInfo(info);
						base.OnStepChanging(StringTable.Get(9210), TaskStep.DetectingWorkingMode);
						Log(StringTable.Get(9227));
						WaitForDevice(20000);
						base.OnStepChanged(0.05);
						if (base.IsCancelled)
						{
							return false;
						}
						IDeviceNodeInfo node = device.DeviceInfo.DeviceNode;
						IDeviceNodeInfo expectInterface = device.DeviceInfo.FindExpectInterface();
						// Restart or replug is tried only from the second attempt, after an
						// earlier pass failed to connect.
						if (node != null && attempt > 1)
						{
							if (node.Status == DeviceNodeStatus.NeedRestart || node.Status == DeviceNodeStatus.FailedStart
								|| (expectInterface != null && expectInterface.Status == DeviceNodeStatus.NeedRestart))
							{
								// A successful restart sets connected to true, so the continue
								// leaves the loop and true is returned.
								connected = base.ExecuteTask(device.GetFixOfflineTask(true), 0d);
								if (!connected)
								{
									Log(StringTable.Get(9300));
									device.Status = A.DeviceConnectionStatus.NeedReplug;
									base.OnStepChanging(StringTable.Get(9331), TaskStep.ReplugDevice);
									// After a failed restart, the user is asked to replug and
									// OfflineFixTask waits; if it succeeds, another pass runs with
									// connected still false.
									OfflineFixTask replugWait = new OfflineFixTask(device);
									if (!base.ExecuteTask(replugWait, 0d))
									{
										Log(StringTable.Get(9352));
										return false;
									}
								}
								continue;
							}
						}
						// Unless the restart branch above took it, a node that failed to start
						// ends the task with NeedReplug.
						if (info.DeviceNode.Status == DeviceNodeStatus.FailedStart)
						{
							device.Status = A.DeviceConnectionStatus.NeedReplug;
							base.OnStepChanging(StringTable.Get(9387), TaskStep.ReplugDevice);
							Log(StringTable.Get(9436));
							return false;
						}
						A.DeviceConnectPrepareStatus capabilities = device.ConnectPrepareCheck();
						base.OnStepChanged(0.1);
						bool skipDrivers = (options & A.ConnectionOptions.SkipDrivers) == A.ConnectionOptions.SkipDrivers;
						Log(StringTable.Get(9499) + skipDrivers.ToString());
						// Without a working device interface, the task waits for debugging mode,
						// then waits up to 120000 ms for install events and checks capabilities
						// again.
						if (!base.IsCancelled
							&& (capabilities & A.DeviceConnectPrepareStatus.DeviceInterfaceOk) != A.DeviceConnectPrepareStatus.DeviceInterfaceOk)
						{
							ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_USBDebug, 0, StringTable.Get(9528));
							device.Status = A.DeviceConnectionStatus.NeedDebuggingMode;
							bool debugEnabled = base.ExecuteTask(device.GetWaitReadyTask(A.WaitReadyState.Interface, options, null, null), 0d);
							if (!debugEnabled)
							{
								if (base.IsCancelled)
								{
									ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_USBDebug, 1, StringTable.Get(1475));
									// Cancelled: break leaves the loop, and connected, still false
									// here, is returned.
									break;
								}
								ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_USBDebug, 1, StringTable.Get(1466));
								base.Sleep(3000);
								// With SkipDrivers a failed enable ends the task, after a 3 s
								// pause.
								if (skipDrivers)
								{
									return false;
								}
							}
							else
							{
								ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_USBDebug, 0, StringTable.Get(1115));
							}
							if (base.IsCancelled)
							{
								break;
							}
							// An Offline status set during the wait is kept, so the loop condition
							// stops further passes.
							if (device.Status != A.DeviceConnectionStatus.Offline)
							{
								device.Status = A.DeviceConnectionStatus.Connecting;
							}
							base.OnStepChanging(StringTable.Get(9210), TaskStep.DetectingWorkingMode);
							WaitForDevice(120000);
							if (base.IsCancelled)
							{
								break;
							}
							capabilities = device.ConnectPrepareCheck();
						}
						if (!base.IsCancelled && !skipDrivers)
						{
							// Drivers install only for a present, available node missing some part
							// of AllWareOk. The update takes half of the progress range from its
							// start.
							if (device.Status != A.DeviceConnectionStatus.Offline
								&& (capabilities & A.DeviceConnectPrepareStatus.AllWareOk) != A.DeviceConnectPrepareStatus.AllWareOk
								&& node != null && node.IsAvailable)
							{
								device.Status = A.DeviceConnectionStatus.NeedDrivers;
								StartDriverInstall(capabilities, 0.5);
							}
						}
						if (base.IsCancelled)
						{
							break;
						}
						AsyncTask connectTask = device.GetConnectTask(toStatus, windowHandle, options, null, null);
						// The device's own connect task gets whatever progress weight remains.
						connected = base.ExecuteTask(connectTask, string.Empty, TaskStep.None, base.RemainWeight);
						// A failed connect after a finished driver update retries the whole pass;
						// with no driver task WaitDriverTask is false.
						if (!connected && WaitDriverTask())
						{
							continue;
						}
						// Stops retrying when capabilities did not change and the interface is OK,
						// unless drivers need an update; otherwise the loop condition decides.
						if (device.Status != A.DeviceConnectionStatus.NeedUpdateDrivers && device.ConnectPrepareCheck() == capabilities
							&& (capabilities & A.DeviceConnectPrepareStatus.DeviceInterfaceOk) == A.DeviceConnectPrepareStatus.DeviceInterfaceOk)
						{
							break;
						}
					}
					Log(StringTable.Get(9543) + info.WorkingMode.ToString());
					Log(StringTable.Get(9588) + device.Status);
					return connected;
				}
				finally
				{
					// A task that ends still Connecting is recorded as Offline, so callers never
					// see that status after the task.
					if (device.Status == A.DeviceConnectionStatus.Connecting)
					{
						device.Status = A.DeviceConnectionStatus.Offline;
					}
					DeviceConnectingEventArgs stateArgs = new DeviceConnectingEventArgs(this, device.Status, base.IsCancelled);
					// OnConnected fires only when online, while OnEndConnected fires on every exit
					// through the try, including cancel and exceptions.
					if (device.IsOnline)
					{
						device.OnConnected(stateArgs);
					}
					device.OnEndConnected(stateArgs);
					ConnectionDataCollector.GetInstance(device).SetDeviceInfo(device.DeviceInfo);
					ConnectionDataCollector.EndConnect(device, device.Status, base.IsCancelled);
					// An Online end on a known platform starts GetBlackWhiteListTask with id,
					// brand and model; an Offline end starts a log upload. Neither is waited on.
					if (device.Status == A.DeviceConnectionStatus.Online && device.DeviceInfo.OSPlatform != MobilePlatformID.DL
						&& device.DeviceInfo.OSPlatform != MobilePlatformID.Unknown)
					{
						GetBlackWhiteListTask report = new GetBlackWhiteListTask(device.DeviceInfo.Id, device.DeviceInfo.Brand,
							device.DeviceInfo.Model);
						report.Start();
					}
					if (device.Status == A.DeviceConnectionStatus.Offline)
					{
						DataCollector.UploadLogFileTask offlineTask = new DataCollector.UploadLogFileTask();
						offlineTask.Start();
					}
				}
			}

			private void WaitForDevice(int timeout)
			{
				// Passing this task means cancelling the connect task also ends the wait.
				device.WaitForPendingInstallEvents(this, timeout);
			}

			protected void Log(string message)
			{
				ConnectionDataCollector.LogInfo(device, message);
			}

			protected void LogDeviceInfo(IUSBDeviceBaseInfo info)
			{
				Log(string.Format(StringTable.Get(9629), info.DeviceNode.HardwareId));
				Log(string.Format(StringTable.Get(9650), info.DeviceNode.Id));
				Log(string.Format(StringTable.Get(9679), info.DeviceNode.ClassId, info.DeviceNode.SubClassId,
					info.DeviceNode.ProtocolId));
			}
		}
	}
}

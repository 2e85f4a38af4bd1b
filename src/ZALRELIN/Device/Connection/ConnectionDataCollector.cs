/*
 * Keeps one connection log collector per USB device key in a static, lock-guarded dictionary, and
 * records each connection attempt into it. Static entry points turn a session or USB interface
 * into a key, fetch or create that key's collector, and forward steps, values and log lines to the
 * base collector. A connection attempt runs between StartConnect and FinishConnect: the first logs
 * the counters and reports a start event; the second records the elapsed time, sorts out the
 * outcome, updates the success and fail counters and may send period statistics. Constructing a
 * collector also starts, once, a background task that deletes log files older than seven days, and
 * ReleaseAll closes out and drops every collector.
 */
namespace ZALRELIN.Device.Connection
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	using ZALRELIN.Device;
	using ZALRELIN.UI.DataCollectUtil;

	public class ConnectionDataCollector : DataCollectorBase
	{
		/// <summary>
		/// Maps a device key to its collector; every read or write of it takes _lock.
		/// </summary>
		private static readonly IDictionary<string, ConnectionDataCollector> _collectors = new Dictionary<string, ConnectionDataCollector>();
		private static readonly object _lock = new object();
		/// <summary>
		/// Set before the cleanup task starts, so later calls to StartLogCleanup do nothing.
		/// </summary>
		private static bool _cleanupStarted = false;
		/// <summary>
		/// One log path shared by all collectors; it is passed to the base class and also names the
		/// directory that cleanup scans.
		/// </summary>
		private static readonly string _logPath = LogFileHelper.GetLogPath(GlobalConfigInfo.Current, "Logs", "connection", ".log");
		private static Device.SyncCompletedHandler _cleanupCallback;

		private int _connectCount;
		private int _successCount;
		private int _failCount;
		/// <summary>
		/// Outcome of the latest finished attempt; it reads as success (enum value 0) until
		/// OnSuccess, OnFail or OnCancel sets it.
		/// </summary>
		private ConnectResult _lastResult;
		private int _connectStartTick;
		private string _deviceKey;
		private bool _connecting;
		/// <summary>
		/// Counts for the current statistics period; ReportStatistics zeroes them once it reports
		/// them.
		/// </summary>
		private int _periodSuccessCount;
		private int _periodFailCount;
		private string _connectionVersion = "1.0";
		private string _failReason = string.Empty;
		/// <summary>
		/// Start of the statistics period, in Environment.TickCount milliseconds; it is reset
		/// whenever a period report is sent.
		/// </summary>
		private int _periodStartTick = Environment.TickCount;

		/// <summary>
		/// Collectors are normally created through GetCollector, which registers them in the
		/// dictionary; a collector built directly is not registered.
		/// </summary>
		public ConnectionDataCollector(string deviceKey)
		: base(_logPath)
		{
			this._deviceKey = deviceKey;
			StartLogCleanup();
		}

		public static void StartLogCleanup()
		{
			// The cleanup task gets OnCleanupCompleted as its callback, and that handler calls
			// CleanupOldLogs on the shared log path.
			if (!_cleanupStarted)
			{
				_cleanupStarted = true;
				if (_cleanupCallback == null)
				{
					_cleanupCallback = new Device.SyncCompletedHandler(OnCleanupCompleted);
				}
				OperateTask task = new OperateTask(_cleanupCallback, null);
				task.Start();
			}
		}

		public static void Prepare()
		{
		}

		/// <summary>
		/// A null session yields the empty key, so all such calls share the collector stored under
		/// that key.
		/// </summary>
		protected static string GetDeviceKey(ConnectionSession session)
		{
			if (session != null)
			{
				return GetDeviceKey(session.Device.MainInterface);
			}
			return string.Empty;
		}

		/// <summary>
		/// Joins port, hub, VID and serial number, formatting VID in decimal: port 3, hub 1, VID
		/// 4660 and serial ABC give "3_1_4660_ABC".
		/// </summary>
		protected static string GetDeviceKey(UsbInterface usbInterface)
		{
			return string.Format("{0}_{1}_{2}_{3}", usbInterface.PortNumber, usbInterface.HubNumber, usbInterface.VID, usbInterface.SerialNumber);
		}

		public static ConnectionDataCollector GetCollector(string deviceKey)
		{
			lock (_lock)
			{
				// Creates and registers the collector on first use, so the same key always returns
				// the same instance until it is removed or ReleaseAll runs.
				if (_collectors.ContainsKey(deviceKey))
				{
					return _collectors[deviceKey];
				}
				ConnectionDataCollector collector = new ConnectionDataCollector(deviceKey);
				_collectors.Add(deviceKey, collector);
				return collector;
			}
		}

		/// <summary>
		/// Returns the first key that contains the fragment, as a plain substring match; when
		/// several keys match, which one is returned follows dictionary enumeration order.
		/// </summary>
		public static ConnectionDataCollector FindCollector(string partialKey)
		{
			if (string.IsNullOrEmpty(partialKey))
			{
				return null;
			}

			lock (_lock)
			{
				foreach (string key in _collectors.Keys)
				{
					if (key.Contains(partialKey))
					{
						return _collectors[key];
					}
				}
				return null;
			}
		}

		public static ConnectionDataCollector GetCollector(ConnectionSession session)
		{
			return GetCollector(GetDeviceKey(session));
		}

		public static ConnectionDataCollector GetCollector(UsbInterface usbInterface)
		{
			return GetCollector(GetDeviceKey(usbInterface));
		}

		/// <summary>
		/// Removing a key that is not present does nothing.
		/// </summary>
		public static void RemoveCollector(string deviceKey)
		{
			lock (_lock)
			{
				if (_collectors.ContainsKey(deviceKey))
				{
					_collectors.Remove(deviceKey);
				}
			}
		}

		/// <summary>
		/// Each collector closes any attempt in progress and forces out its period statistics
		/// before the dictionary is emptied.
		/// </summary>
		public static void ReleaseAll()
		{
			lock (_lock)
			{
				foreach (KeyValuePair<string, ConnectionDataCollector> pair in _collectors)
				{
					pair.Value.CancelConnect();
					pair.Value.ReportStatistics(true);
				}
				_collectors.Clear();
			}
		}

		/// <summary>
		/// Deletes every file in the log file's directory, not only connection logs, whose last
		/// write time is more than seven days before now. A file written eight days ago is deleted
		/// and one written six days ago is kept. Any exception ends the loop silently, and the
		/// method returns true in every case.
		/// </summary>
		public static bool CleanupOldLogs(string logPath)
		{
			try
			{
				DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(logPath));
				if (dir != null)
				{
					FileInfo[] files = dir.GetFiles();
					DateTime limit;
					DateTime now = DateTime.Now;
					limit = now.AddDays(-7d);
					foreach (FileInfo file in files)
					{
						if (file.LastWriteTime < limit)
						{
							File.Delete(file.FullName);
						}
					}
				}
			}
			catch
			{
			}
			return true;
		}

		public static void RecordStep(ConnectionSession session, ConnectionDataCollectorKeys key, int code, string message)
		{
			GetCollector(GetDeviceKey(session)).SetItem(key.ToString(), code, message);
		}

		public static void RecordStep(ConnectionRequest request, ConnectionDataCollectorKeys key, int code, string message)
		{
			// Only a request that is actually a ConnectionSession is recorded; any other request
			// type is ignored.
			ConnectionSession session = request as ConnectionSession;
			if (session != null)
			{
				GetCollector(GetDeviceKey(session)).SetItem(key.ToString(), code, message);
			}
		}

		public static void RecordDaemonConnect(ConnectionSession session, int code, string message)
		{
			RecordStep(session, ConnectionDataCollectorKeys.Step_DaemonConnect, code, message);
		}

		/// <summary>
		/// OnConnectStart and OnConnectEnd bracket one attempt on the collector for the session's
		/// device key.
		/// </summary>
		public static void OnConnectStart(ConnectionSession session)
		{
			GetCollector(GetDeviceKey(session)).StartConnect(session.Device);
		}

		public static void OnConnectEnd(ConnectionSession session, DeviceConnectStatus status, bool cancelled)
		{
			GetCollector(GetDeviceKey(session)).FinishConnect(session.Device, status, cancelled);
		}

		public static void RecordStep(ConnectionSession session, string key, int code, string message)
		{
			GetCollector(GetDeviceKey(session)).SetItem(key, code, message);
		}

		public static void UpdateConnectStep(ConnectionSession session, string step)
		{
			GetCollector(GetDeviceKey(session)).UpdateStep(step);
		}

		public static void RecordStep(UsbInterface usbInterface, string key, int code, string message)
		{
			GetCollector(GetDeviceKey(usbInterface)).SetItem(key, code, message);
		}

		public static void RecordValue(ConnectionSession session, ConnectionDataCollectorKeys key, string value)
		{
			RecordValue(session, key.ToString(), value);
		}

		public static void RecordValue(ConnectionRequest request, ConnectionDataCollectorKeys key, string value)
		{
			ConnectionSession session = request as ConnectionSession;
			if (session != null)
			{
				RecordValue(session, key.ToString(), value);
			}
		}

		public static void RecordValue(ConnectionSession session, string key, string value)
		{
			GetCollector(GetDeviceKey(session)).SetValue(key, value);
		}

		public static void LogInfo(ConnectionSession session, string message)
		{
			GetCollector(GetDeviceKey(session)).Log(LogLevel.Info, message);
		}

		public static void LogError(ConnectionSession session, string message)
		{
			GetCollector(GetDeviceKey(session)).Log(LogLevel.Error, message);
		}

		public static void WriteLog(ConnectionSession session, LogLevel level, string message)
		{
			GetCollector(GetDeviceKey(session)).Log(level, message);
		}

		public static void WriteLog(string partialKey, LogLevel level, string message)
		{
			ConnectionDataCollector collector = FindCollector(partialKey);
			if (collector != null)
			{
				collector.Log(level, message);
			}
		}

		public static void WriteLog(UsbInterface usbInterface, LogLevel level, string message)
		{
			ConnectionDataCollector collector = GetCollector(usbInterface);
			if (collector != null)
			{
				collector.Log(level, message);
			}
		}

		public static void WriteLog(ConnectionSession session, LogLevel level, string[] messages)
		{
			GetCollector(GetDeviceKey(session)).Log(level, messages);
		}

		/// <summary>
		/// Legacy and Remote devices use their own Udid; any other platform gets
		/// VID_serial_machineId, built from the main interface and MachineInfo.GetMachineId.
		/// </summary>
		protected static string GetUdid(DeviceItem device)
		{
			UsbInterface mainInterface = device.MainInterface;
			string udid;
			if (device.Platform == DevicePlatform.Legacy || device.Platform == DevicePlatform.Remote)
			{
				udid = device.Udid;
			}
			else
			{
				udid = string.Format("{0}_{1}_{2}", mainInterface.VID, mainInterface.SerialNumber, MachineInfo.GetMachineId());
			}
			return udid;
		}

		/// <summary>
		/// On NeedAuth the auth step is marked "wait". A later Ready turns a pending "wait" into
		/// "success", so auth counts as passed only if NeedAuth was seen first.
		/// </summary>
		public void UpdateStep(string step)
		{
			base.SetItem(ConnectionDataCollectorKeys.Connect_Step, step);
			if (step.Equals(ConnectionStep.NeedAuth.ToString()))
			{
				base.SetItem(ConnectionDataCollectorKeys.Step_Auth, 0, "wait");
			}
			if (step.Equals(ConnectionStep.Ready.ToString()))
			{
				DataItem item = base.GetItem(ConnectionDataCollectorKeys.Step_Auth.ToString());
				if (item != null)
				{
					if (item.Value.Equals("wait"))
					{
						base.SetItem(ConnectionDataCollectorKeys.Step_Auth, 0, "success");
					}
				}
			}
		}

		/// <summary>
		/// Marks the attempt as in progress so CancelConnect can close it if the program exits
		/// first.
		/// </summary>
		public void StartConnect(DeviceItem device)
		{
			_connecting = true;
			base.Begin();
			// Adds a separator before every attempt after the first, keeping attempts apart in one
			// log.
			if (_connectCount > 0)
			{
				base.AppendSeparator();
			}
			_connectCount++;
			base.Log(LogLevel.Info, "Device: " + _deviceKey);
			// These counts come before this attempt's outcome is known.
			base.Log(LogLevel.Info, string.Format("Connect count: {0}, success: {1}, fail: {2}", _connectCount, _successCount, _failCount));
			_connectStartTick = Environment.TickCount;
			base.SetValue(ConnectionDataCollectorKeys.ConnectionVersion.ToString(), _connectionVersion);
			base.SetValue(ConnectionDataCollectorKeys.Connect_Type.ToString(), "usb");
			// Tags the attempt with the machine id and local start time as yyyyMMddHHmmss.
			base.SetItem(ConnectionDataCollectorKeys.Connect_Sign, string.Format("{0}_{1}", MachineInfo.GetMachineId(), DateTime.Now.ToString("yyyyMMddHHmmss")));
			ReportConnectEvent(true, false, device);
		}

		/// <summary>
		/// The status is recorded and the attempt is classified, then a three-line summary is
		/// logged, period statistics are checked and the log is reported without the exiting flag.
		/// </summary>
		public void FinishConnect(DeviceItem device, DeviceConnectStatus status, bool cancelled)
		{
			_connecting = false;
			// Whole seconds since StartConnect, by integer division: 4500 ms is recorded as 4.
			base.SetValue(ConnectionDataCollectorKeys.Connect_Time.ToString(), string.Format("{0}", (Environment.TickCount - _connectStartTick) / 1000));
			base.Save();
			base.SetValue(ConnectionDataCollectorKeys.Connect_Status.ToString(), status.ToString());
			// Online counts as success, and a cancel or the None status counts as cancel. Recovery
			// and NeedAuth call no handler, so the counters stay unchanged and _lastResult keeps
			// its earlier value. Every other status counts as fail.
			if (status == DeviceConnectStatus.Online)
			{
				OnSuccess(device);
			}
			else if (cancelled || status == DeviceConnectStatus.None)
			{
				OnCancel(device);
			}
			else if (status != DeviceConnectStatus.Recovery && status != DeviceConnectStatus.NeedAuth)
			{
				OnFail(device);
			}

			string[] lines = new string[3];
			lines[0] = string.Format("Connect count: {0}, success: {1}, fail: {2}, result: {3}", _connectCount, _successCount, _failCount, _lastResult);
			lines[1] = string.Format("Status: {0}, reason: {1}, cancelled: {2}, result: {3}", status, _failReason, cancelled, _lastResult.ToString());
			lines[2] = "Device: " + _deviceKey;
			base.Log(LogLevel.Info, lines);
			ReportStatistics(false);
			SaveLog(false);
			// A failed attempt is saved once more after the summary and report.
			if (_lastResult == ConnectResult.fail)
			{
				base.Save();
			}
		}

		/// <summary>
		/// Only an attempt still in progress is marked "exit" and reported with the exiting flag;
		/// the flag is cleared either way.
		/// </summary>
		protected void CancelConnect()
		{
			if (_connecting)
			{
				base.SetItem(ConnectionDataCollectorKeys.Connect_Cancel, "exit");
				base.SetItem(ConnectionDataCollectorKeys.Connect_Result, "exit");
				base.Save();
				SaveLog(true);
			}
			_connecting = false;
		}

		protected void OnSuccess(DeviceItem device)
		{
			_lastResult = ConnectResult.success;
			_successCount++;
			_periodSuccessCount++;
			base.SetItem(ConnectionDataCollectorKeys.Connect_Cancel, "success");
			base.SetItem(ConnectionDataCollectorKeys.Connect_Result, "success");
			ReportConnectEvent(false, true, device);
		}

		protected void OnFail(DeviceItem device)
		{
			_lastResult = ConnectResult.fail;
			_failCount++;
			_periodFailCount++;
			base.SetItem(ConnectionDataCollectorKeys.Connect_Cancel, "fail");
			base.SetItem(ConnectionDataCollectorKeys.Connect_Result, "fail");
			ReportConnectEvent(false, false, device);
		}

		/// <summary>
		/// A cancel changes no counter and reports no event.
		/// </summary>
		protected void OnCancel(DeviceItem device)
		{
			base.SetValue(ConnectionDataCollectorKeys.Connect_Cancel.ToString(), "cancel");
			base.SetItem(ConnectionDataCollectorKeys.Connect_Result, "cancel");
			_lastResult = ConnectResult.cancel;
		}

		/// <summary>
		/// The event name depends on the flags: isStart gives connect_start, otherwise isSuccess
		/// chooses between connect_success and connect_fail.
		/// </summary>
		protected void ReportConnectEvent(bool isStart, bool isSuccess, DeviceItem device)
		{
			CollectDataBase data = new CollectDataBase();
			data.Append(ConnectionDataCollectorKeys.Device_UDID.ToString(), GetUdid(device));
			data.Append(ConnectionDataCollectorKeys.Device_Platform.ToString(), device.Platform.ToString());
			if (isStart)
			{
				DataReporter.Report("connect_start", data);
			}
			else if (isSuccess)
			{
				DataReporter.Report("connect_success", data);
			}
			else
			{
				DataReporter.Report("connect_fail", data);
			}
		}

		/// <summary>
		/// Platform, UDID, type and connect time are read back from the collector's stored values,
		/// not from a device, so they reflect what was last recorded.
		/// </summary>
		protected CollectDataBase BuildStatistics(int seconds)
		{
			CollectDataBase data = new CollectDataBase();
			data.Append(ConnectionDataCollectorKeys.Device_Platform.ToString(), base.GetValue(ConnectionDataCollectorKeys.Device_Platform.ToString()));
			data.Append(ConnectionDataCollectorKeys.Device_UDID.ToString(), base.GetValue(ConnectionDataCollectorKeys.Device_UDID.ToString()));
			data.Append(ConnectionDataCollectorKeys.Connect_Type.ToString(), base.GetValue(ConnectionDataCollectorKeys.Connect_Type.ToString()));
			data.Append("duration", seconds.ToString());
			data.Append("connect_time", base.GetValue(ConnectionDataCollectorKeys.Connect_Time.ToString()));
			data.Append("connect_count", _connectCount.ToString());
			data.Append("success_count", _successCount.ToString());
			data.Append("fail_count", _failCount.ToString());
			data.Append("period_success", _periodSuccessCount.ToString());
			data.Append("period_fail", _periodFailCount.ToString());
			return data;
		}

		/// <summary>
		/// Reports only when a period count is above zero and more than 3600 seconds have passed,
		/// or when force is set. Both checks use the same elapsed seconds, so one call can send
		/// both reports. With 2 successes, 1 fail and 4000 s elapsed, the success report carries
		/// period_success 2 and period_fail 1. The fail report is built after the success count has
		/// been zeroed, so it carries period_success 0 and period_fail 1.
		/// </summary>
		protected void ReportStatistics(bool force)
		{
			int seconds = (Environment.TickCount - _periodStartTick) / 1000;
			if (_periodSuccessCount > 0)
			{
				if (seconds > 3600 || force)
				{
					CollectDataBase data = BuildStatistics(seconds);
					DataReporter.Report("connect_success_statistics", data);
					_periodSuccessCount = 0;
					_periodStartTick = Environment.TickCount;
				}
			}

			if (_periodFailCount > 0)
			{
				if (seconds > 3600 || force)
				{
					CollectDataBase data = BuildStatistics(seconds);
					DataReporter.Report("connect_fail_statistics", data);
					_periodFailCount = 0;
					_periodStartTick = Environment.TickCount;
				}
			}
		}

		protected void SaveLog(bool exiting = false)
		{
			// Passes the fixed name "connection" and the exiting flag to the base Report.
			base.Report("connection", exiting);
		}

		public void SetDeviceInfo(DeviceItem device)
		{
			UsbInterface mainInterface = device.MainInterface;
			base.SetTitle("Device info");
			base.SetItem(ConnectionDataCollectorKeys.Device_Platform, device.Platform.ToString());
			base.SetItem(ConnectionDataCollectorKeys.Device_UDID, GetUdid(device));
			base.SetItem(ConnectionDataCollectorKeys.Device_HardID, mainInterface.HardwareId);
			// VID and PID are stored as four-digit uppercase hex: 4660 becomes "1234".
			base.SetItem(ConnectionDataCollectorKeys.Device_VID, string.Format("{0:X4}", mainInterface.VID));
			base.SetItem(ConnectionDataCollectorKeys.Device_PID, string.Format("{0:X4}", mainInterface.PID));
			// An empty Brand falls back to Manufacturer.
			if (device.Brand.Length == 0)
			{
				base.SetItem(ConnectionDataCollectorKeys.Device_Brand, device.Manufacturer);
			}
			else
			{
				base.SetItem(ConnectionDataCollectorKeys.Device_Brand, device.Brand);
			}
			base.SetItem(ConnectionDataCollectorKeys.Device_Model, device.Model);
			base.SetItem(ConnectionDataCollectorKeys.Device_Version, device.Version.ToString());
		}

		private static void OnCleanupCompleted(object sender, Device.SyncCompletedEventArgs e)
		{
			CleanupOldLogs(_logPath);
		}

		private enum ConnectResult
		{
			success = 0,
			fail = 1,
			cancel = 2,
			programexit = 3,
		}
	}
}

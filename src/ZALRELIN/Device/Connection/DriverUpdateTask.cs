/*
 * Installs drivers for a device by trying each driver source in turn until its interfaces report
 * ready. For General and Vendor, when downloads are enabled, a DriverDownloader fetches and
 * extracts a package and a DeviceSoftwareLoader installs it. For Cloud, an Android device that is
 * not Ready or Online but has DeviceInterfaceOk set gets a CloudDriverInstallTask. After the loop
 * the task waits for a pending install, lets the device initialize its drivers, and marks the
 * parent task not done when the interface is still missing. Every step is recorded through
 * ConnectionDataCollector.
 */
using DeviceConnection;
using System;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Connection
{
	internal class DriverUpdateTask : AsyncTask
	{
		/// <summary>
		/// Latest result of device.ConnectPrepareCheck(). It starts as the caller's value and is
		/// refreshed after each source, so the checks after the loop see the final state.
		/// </summary>
		private DeviceConnectPrepareStatus capabilities;

		private USBDeviceConnection device;

		private IntPtr windowHandle;

		/// <summary>
		/// The task this one runs under. It gets SetDone(false) when the device is left without a
		/// working interface.
		/// </summary>
		private AsyncTask parentTask;

		public DriverUpdateTask(AsyncTask parent, USBDeviceConnection device, DeviceConnectPrepareStatus capabilities, IntPtr windowHandle, SyncCompletedHandler completed, object state)
			: base(completed, state)
		{
			parentTask = parent;
			this.device = device;
			this.capabilities = capabilities;
			this.windowHandle = windowHandle;
		}

		/// <summary>
		/// Static, so every instance adds its DeviceSoftwareLoader tasks to this same scheduler.
		/// </summary>
		private static readonly IAsyncTaskScheduler installQueue = new SingleAsyncTaskScheduler();

		protected override bool OnWork(object state)
		{
			if (base.IsCancelled)
			{
				return false;
			}
			bool driversReady = false;
			bool installed = false;
			Log(string.Format(StringTable.Get(8728), BaseConfig.Instance.Drivers.DriversPath));
			DriverSource source = DriverSource.General;
			// Walks the driver sources in enum order up to DriverSource.Cloud, stopping early once
			// an install succeeds or the task stops running.
			for (; source <= DriverSource.Cloud && !installed && base.CanContinue; source++)
			{
				if (source < DriverSource.Cloud)
				{
					// With downloads disabled, General and Vendor only run the readiness check at
					// the end of the loop body.
					bool downloadEnabled = BaseConfig.Instance.Drivers.DriverDownloadEnabled;
					if (downloadEnabled)
					{
						ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_General_DownDriver, 0, StringTable.Get(8777));
						DriverDownloader download = new DriverDownloader(device, capabilities, source, null, null);
						// Download and extraction take 0.4 of this task's progress.
						bool downloaded = ExecuteTask(download, string.Empty, TaskStep.None, 0.4);
						// When the first source yields a remote driver, the loop jumps ahead so the
						// increment continues past DriverSource.Vendor.
						if (source == DriverSource.General && download.PackageInfo != null && download.PackageInfo.Location == DriverLocation.Remote)
						{
							// Example: General finds a remote package, so source becomes Vendor
							// here, the increment makes it Cloud, and Vendor is never tried.
							source = DriverSource.Vendor;
						}
						if (!downloaded)
						{
							download.CancelTask(this);
							// Logs status 1 with this task's ErrorMessage.
							ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_General_DownDriver, 1, ErrorMessage);
						}
						else
						{
							if (base.IsCancelled)
							{
								return false;
							}
							ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_General_DownDriver, 0, StringTable.Get(1115));
							ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_General_InstallDriver, 0, StringTable.Get(8777));
							DeviceSoftwareLoader install = new DeviceSoftwareLoader(device, download.PackageInfo, windowHandle, null, null);
							installQueue.Add(install);
							// A true result stops the loop before the next source.
							installed = ExecuteTask(install, StringTable.Get(693), TaskStep.InstallDriver, download.PackageInfo.Name, 0.4);
							if (!installed)
							{
								// The loader's ErrorCode is appended to the logged failure text.
								int errorCode = install.WaitResult(0).ErrorCode;
								ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_General_InstallDriver, 1, StringTable.Get(8788) + errorCode);
							}
							else
							{
								ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_General_InstallDriver, 0, StringTable.Get(1115));
							}
							// The extracted files are cleaned up whether or not the install
							// succeeded.
							download.CancelTask(this);
						}
					}
				}
				else
				{
					// Cloud install is considered only for Android devices and only when it is
					// enabled in the configuration.
					bool isSupportedKind = device.DeviceInfo.OSPlatform == MobilePlatformID.Android;
					bool cloudEnabled = BaseConfig.Instance.Drivers.CloudInstallEnabled && isSupportedKind;
					capabilities = device.ConnectPrepareCheck();
					driversReady = ((capabilities & DeviceConnectPrepareStatus.AllWareOk) == DeviceConnectPrepareStatus.AllWareOk);
					// Cloud install runs only when not all drivers are ready, the device is
					// neither Ready nor Online, and a second fresh check still shows
					// DeviceInterfaceOk.
					if (!driversReady && cloudEnabled && device.Status != DeviceConnectionStatus.Ready && device.Status != DeviceConnectionStatus.Online && (device.ConnectPrepareCheck() & DeviceConnectPrepareStatus.DeviceInterfaceOk) == DeviceConnectPrepareStatus.DeviceInterfaceOk)
					{
						ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_Cloud_InstallDriver, 1, StringTable.Get(8837));
						CloudDriverInstallTask cloudInstall = new CloudDriverInstallTask(device, capabilities, windowHandle, null, null);
						installed = ExecuteTask(cloudInstall, string.Empty, TaskStep.SearchDriver, 0.4);
						ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_Cloud_InstallDriver, (!installed) ? 0 : 1, ErrorMessage);
					}
				}
				// Re-checking after each source ends the loop as soon as every AllWareOk bit is
				// set, even if no install reported success.
				capabilities = device.ConnectPrepareCheck();
				if ((capabilities & DeviceConnectPrepareStatus.AllWareOk) == DeviceConnectPrepareStatus.AllWareOk)
				{
					break;
				}
			}
			if (base.CanContinue)
			{
				if ((capabilities & DeviceConnectPrepareStatus.AllWareOk) != DeviceConnectPrepareStatus.AllWareOk)
				{
					// Waits up to 60 seconds for a pending install, then checks again.
					WaitForDevice(60000);
					capabilities = device.ConnectPrepareCheck();
				}
				if (base.CanContinue)
				{
					// Runs whenever the task may continue, and is told whether any install
					// reported success.
					device.DriverInitialize(this, installed);
				}
			}
			// A full AllWareOk counts as installed. If DeviceInterfaceOk is still missing, the
			// parent is marked not done, yet this task returns true.
			if ((capabilities & DeviceConnectPrepareStatus.AllWareOk) == DeviceConnectPrepareStatus.AllWareOk)
			{
				installed = true;
				if ((capabilities & DeviceConnectPrepareStatus.DeviceInterfaceOk) != DeviceConnectPrepareStatus.DeviceInterfaceOk)
				{
					ConnectionDataCollector.SetStepInfo(device, ConnectionDataCollectorKeys.Step_General_InstallDriver, 2, StringTable.Get(8858));
					parentTask.SetDone(false);
					Loger.WriteLine(StringTable.Get(8879), LogLevel.Info);
				}
			}
			else if ((capabilities & DeviceConnectPrepareStatus.DeviceInterfaceOk) == DeviceConnectPrepareStatus.DeviceInterfaceOk && device.Status != DeviceConnectionStatus.Ready && device.Status != DeviceConnectionStatus.Online)
			{
				// Incomplete drivers with the interface present on a device that is neither Ready
				// nor Online: the error is logged, the parent is marked not done, and the task
				// fails.
				ConnectionDataCollector.LogError(device, string.Format(StringTable.Get(8974), base.ErrorCode, ErrorMessage));
				parentTask.SetDone(false);
				Loger.WriteLine(StringTable.Get(9035), LogLevel.Info);
				return false;
			}
			Loger.WriteLine(StringTable.Get(9124), LogLevel.Info);
			// In any other case the result is whether an install reported success.
			return installed;
		}

		/// <summary>
		/// Polls in one-second waits (the wait helper takes seconds) until the timeout,
		/// cancellation, or the pending driver install ending.
		/// </summary>
		private void WaitForDevice(int timeout)
		{
			int start = Environment.TickCount;
			// The loop ends as soon as the install event check returns anything but TimeOut.
			while (Environment.TickCount - start < timeout && !base.IsCancelled && DeviceHelper.GetDriverInstallEventError(device.DeviceInfo.Id, 1) == DeviceHelper.DriverInstallErrorCode.TimeOut)
			{
			}
		}

		/// <summary>
		/// Writes the message to this device's connection data log.
		/// </summary>
		protected void Log(string message)
		{
			ConnectionDataCollector.LogInfo(device, message);
		}
	}
}

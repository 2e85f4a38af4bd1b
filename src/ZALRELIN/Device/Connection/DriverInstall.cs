/*
 * Downloads, installs and checks USB drivers for a device as a chain of OperateTask steps that
 * wait on one another through QBusyWait. DeviceDriverInstaller decides whether the device itself
 * or one of its interfaces lacks a driver, asks a query task for candidate drivers and tries up to
 * four of them. For each candidate, DriverInstall fetches a zip from the driver service, extracts
 * it and finds an INF file; UploadDriverInstallResult then installs that INF and waits for the
 * device's driver status to change. Each download and each install result is sent to a service
 * URL, and the loop stops at the first candidate that leaves the device no longer needing that
 * driver.
 */
namespace ZALRELIN.Device.Connection
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Diagnostics;

	using ZALRELIN.Device;
	using WUL.Zip;

	/// <summary>
	/// Returns true only when the download and extraction succeed and an INF file is found; InfPath
	/// holds that file afterwards.
	/// </summary>
	internal class DriverInstall : OperateTask
	{
		private static readonly string _driverDir = "Driver";
		private static readonly string _driverService = "DriverService";

		public DriverInstall(string hardwareId,
							 string driverPath,
							 Device.SyncCompletedHandler callback,
							 object sender)
		: base(callback, sender)
		{
			// _VID holds the hardwareId argument and is sent as the service's VID parameter.
			this._VID = hardwareId;
			this._driverPath = driverPath;
		}

		/// <summary>
		/// 过程是否成功（下载、解压成功并找到INF文件）
		/// </summary>
		protected override bool Process(object progress)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("VID", this._VID);
			parameters.Add("data_driver", this._driverPath);

			string url = ServiceAPI.getURL(_driverService, parameters);
			bool bRet = false;
			string configDir = Path.Combine(GlobalConfigInfo.Current.Paths.ConfigDir, _driverDir);

			// 下载、解压
			base.DelayCallback(0.1);

			// The zip is downloaded into the Driver folder under the config directory.
			UpdateZipFileTask task = new UpdateZipFileTask(configDir, string.Empty, url, string.Empty, UpdateFileMode.Download, null);
			bRet = base.QBusyWait(task, "DriverInstall_DownloadProgressTitle", TaskPriority.Priority_3, 0.8);
			if (this.IsCancel)
			{
				return false;
			}

			if (!bRet)
			{
				// 下载失败
				return false;
			}

			// The extract folder is the zip path without its extension: Driver/abc.zip extracts to
			// Driver/abc.
			string zipFile = Path.Combine(configDir, task.DownLoadFilePath);

			string directory = Path.GetFileNameWithoutExtension(zipFile);
			directory = Path.Combine(Path.GetDirectoryName(zipFile), directory);

			bool bInstallSuccess = false;

			// The old folder is removed first, so the INF search sees only files from this
			// extraction.
			if (Directory.Exists(directory))
			{
				Directory.Delete(directory, true);
			}

			OperateTask action = UnZipFileTask.BuildUnZipFileTaskAction(zipFile, directory, string.Empty);
			bInstallSuccess = base.QBusyWait(action, "DriverInstall_InstallDesign", TaskPriority.Priority_4, 1);
			if (bInstallSuccess)
			{
				if (IsCancel)
				{
					return false;
				}

				// 寻找INF文件
				string tempINFpath = string.Empty;
				// Reset so the result reflects only whether an INF was found.
				bInstallSuccess = false;
				var fileArray = Directory.GetFiles(directory, "*.inf", SearchOption.AllDirectories);
				for (int i = 0; i < fileArray.Length; i++)
				{
					var file = fileArray[i];
					string ext = Path.GetExtension(file);
					// Takes the first match, comparing the extension case-insensitively; if none
					// matches, InfPath stays empty and the method returns false.
					if (string.Compare(ext, ".inf", true) == 0)
					{
						tempINFpath = file;
						bInstallSuccess = true;
						break;
					}
					else
					{
						bInstallSuccess = false;
					}
				}
				this._infPath = tempINFpath;
			}

			return bInstallSuccess;
		}

		public string InfPath
		{
			get { return _infPath; }
		}

		private string _infPath = string.Empty;
		private string _VID;
		private string _driverPath;
	}

	/// <summary>
	/// Installs a downloaded INF either for the whole device or for its driverless interface, and
	/// tracks progress in the device's DriverInstallState.
	/// </summary>
	internal class UploadDriverInstallResult : OperateTask
	{
		private readonly DeviceItem _device;
		private readonly nint _windowHanlde;
		private readonly string _driverPath;
		private readonly bool _installForDevice;

		public UploadDriverInstallResult(DeviceItem deviceInfo, string driverPath, nint windowHanlde, bool installForDevice, Device.SyncCompletedHandler callback, object sender)
		: base(callback, sender)
		{
			this._device = deviceInfo;
			this._windowHanlde = windowHanlde;
			this._driverPath = driverPath;
			this._installForDevice = installForDevice;
		}

		/// <summary>
		/// The finally block sets Succeeded or Failed even when an install step throws, so the
		/// state never stays at Uploading.
		/// </summary>
		protected override bool Process(object progress)
		{
			this._device.DriverInstallState = DeviceDriverInstallState.Uploading;
			bool bSuccess = false;
			try
			{
				bool bPrepare = base.QBusyWait(DriverTaskFactory.BuildPrepareAction(this._device.DeviceId), string.Empty, TaskPriority.Priority_0, 0.1);

				if (this._installForDevice)
				{
					bSuccess = InstallForDevice();
				}
				else
				{
					bSuccess = Install();
				}
			}
			finally
			{
				DeviceDriverInstallState state;
				if (bSuccess)
				{
					state = DeviceDriverInstallState.Succeeded;
				}
				else
				{
					state = DeviceDriverInstallState.Failed;
				}

				this._device.DriverInstallState = state;
			}

			return bSuccess;
		}

		/// <summary>
		/// Installs for the interface that lacks a driver and succeeds only if the device's
		/// DriverStatus ends up OK.
		/// </summary>
		private bool Install()
		{
			DeviceNodeStatus status = this._device.DriverStatus;
			UsbInterface driverless = this._device.GetDriverlessInterface();

			bool bNeedUpload = false;
			bool bLegacy = false;
			// A Legacy device with no driverless interface falls back to its main interface.
			if (driverless == null)
			{
				if (this._device.Platform == DevicePlatform.Legacy)
				{
					driverless = this._device.MainInterface;
				}
			}

			if (driverless != null)
			{
				// An upload is needed only when a target interface exists and the device's driver
				// status is not OK; otherwise the method returns true at once.
				bNeedUpload = status != DeviceNodeStatus.OK;
				// The legacy flag passed to ApkInfo is set when the target is the main interface
				// and that interface already reports OK.
				if (this._device.MainInterface == driverless)
				{
					if (driverless.Status == DeviceNodeStatus.OK)
					{
						bLegacy = true;
					}
				}
			}

			if (!bNeedUpload)
			{
				return true;
			}

			if (driverless == null)
			{
				return false;
			}

			string DriverPath = Path.GetFileName(_driverPath);
			ApkInfo apkInfo = new ApkInfo(0, 0, DriverPath, string.Empty, false, false, bLegacy, false);

			int nOption = 0;
			int VID = this._device.MainInterface.VID;
			int PID = this._device.MainInterface.PID;
			string DriverKeyName = DriverPath;
			string NewDriverAppPath = _driverPath;
			InstallMode bInstall = InstallMode.None;
			int bReinstall = 0;
			int bForceUpload = 0;
			ApkInfo[] apkInfos = new ApkInfo[1];
			apkInfos[0] = apkInfo;

			UploadInfo info = new UploadInfo(nOption, VID, PID, DriverKeyName, NewDriverAppPath, bInstall, bReinstall, bForceUpload, apkInfos);

			// Installs against the interface's InstanceId rather than the device id.
			bool bUpload = base.QBusyWait(new INSTALL_DRIVER_FOR_DEVICETASK_ACTION(info,
				apkInfo,
				this._windowHanlde,
				driverless.InstanceId,
				this._device.Platform),
				string.Empty, TaskPriority.Priority_0, 0.1);

			if (this.IsCancel)
			{
				return false;
			}

			if (bUpload)
			{
				int nStartTick = Environment.TickCount;
				// Waits up to 20000 ms of Environment.TickCount while the driver status is still
				// NONE, calling DelayCallback(500) between checks and stopping early on cancel.
				while (((Environment.TickCount - nStartTick) < 20000) && (_device.DriverStatus == DeviceNodeStatus.NONE))
				{
					if (this.IsCancel)
					{
						return false;
					}
					base.DelayCallback(500);
				}
			}

			status = this._device.DriverStatus;
			return status == DeviceNodeStatus.OK;
		}

		/// <summary>
		/// Targets the device id, and returns whether the install task itself succeeded rather than
		/// the final driver status.
		/// </summary>
		private bool InstallForDevice()
		{
			string DriverPath = Path.GetFileName(_driverPath);
			ApkInfo apkInfo = new ApkInfo(0, 0, DriverPath, string.Empty, false);

			int nOption = 0;
			int VID = this._device.MainInterface.VID;
			int PID = this._device.MainInterface.PID;
			string DriverKeyName = DriverPath;
			string NewDriverAppPath = _driverPath;
			InstallMode bInstall = InstallMode.None;
			int bReinstall = 0;
			int bForceUpload = 0;
			ApkInfo[] apkInfos = new ApkInfo[1];
			apkInfos[0] = apkInfo;

			UploadInfo info = new UploadInfo(nOption, VID, PID, DriverKeyName, NewDriverAppPath, bInstall, bReinstall, bForceUpload, apkInfos);

			bool bUpload = base.QBusyWait(new INSTALL_DRIVER_FOR_DEVICETASK_ACTION(info,
				apkInfo,
				this._windowHanlde,
				this._device.DeviceId,
				this._device.Platform),
				string.Empty, TaskPriority.Priority_0, 0.1);

			if (this.IsCancel)
			{
				return false;
			}

			if (bUpload)
			{
				int nStartTick = Environment.TickCount;
				while (((Environment.TickCount - nStartTick) < 20000) && (_device.DriverStatus == DeviceNodeStatus.NONE))
				{
					if (this.IsCancel)
					{
						return false;
					}
					base.DelayCallback(500);
				}
			}

			return bUpload;
		}
	}

	/// <summary>
	/// Runs the whole driver search, download and install for one request's device.
	/// </summary>
	internal class DeviceDriverInstaller : OperateTask
	{
		private static readonly string _driverService = "DriverService";
		private static readonly string _installResultService = "DriverInstallResult";

		private DriverInstallRequest _request;
		private nint _windowHandle;

		public DeviceDriverInstaller(DriverInstallRequest request, DriverInstallOptions options, nint windowHandle, Device.SyncCompletedHandler callback, object sender)
		: base(callback, sender)
		{
			this._request = request;
			this._windowHandle = windowHandle;
		}

		/// <summary>
		/// 设备的某个接口是否缺少驱动
		/// </summary>
		public static bool NeedInterfaceDriver(DeviceItem device)
		{
			// True when a driverless interface exists, or a Legacy device falls back to its main
			// interface, and the device's DriverStatus is not OK.
			bool bNeed = false;
			DeviceNodeStatus status = device.DriverStatus;
			UsbInterface driverless = device.GetDriverlessInterface();
			if (driverless == null)
			{
				if (device.Platform == DevicePlatform.Legacy)
				{
					driverless = device.MainInterface;
				}
			}

			if (driverless != null)
			{
				bNeed = status != DeviceNodeStatus.OK;
			}

			return bNeed;
		}

		/// <summary>
		/// 设备本身是否缺少驱动
		/// </summary>
		public static bool NeedDeviceDriver(DeviceItem device)
		{
			// A main interface that is not OK always needs a driver. When it is OK, a composite
			// device needs one only if DriverStatus is NONE, and a non-composite device needs
			// none.
			bool bMainReady = false;
			DeviceNodeStatus status = device.MainInterface.Status;
			bMainReady = status == DeviceNodeStatus.OK;
			if (bMainReady)
			{
				if (device.IsComposite())
				{
					return device.DriverStatus == DeviceNodeStatus.NONE;
				}
			}

			return !bMainReady;
		}

		/// <summary>
		/// A second pass runs after a successful device-driver install, so that an interface still
		/// lacking a driver is handled next.
		/// </summary>
		protected override bool Process(object progress)
		{
			DeviceItem device = this._request.Device as DeviceItem;
			if (device == null)
			{
				return false;
			}

			if (device.MainInterface == null)
			{
				return false;
			}

			base.ShowProgress("DriverInstall_Searching", TaskPriority.Priority_2);
			bool bSuccess = false;
			Trace.WriteLine("DeviceDriverInstaller: start");
			bool bForDevice = true;
			bSuccess = this.InstallDriver(device, out bForDevice);
			if (bSuccess)
			{
				if (bForDevice)
				{
					bSuccess = this.InstallDriver(device, out bForDevice);
				}
			}

			return bSuccess;
		}

		/// <summary>
		/// forDevice tells the caller which target was chosen. The device driver is checked before
		/// the interface driver, and true is returned at once when neither is needed.
		/// </summary>
		private bool InstallDriver(DeviceItem device, out bool forDevice)
		{
			string hardwareId, vid, pid;
			string compatibleId = string.Empty;
			string osVersion = SystemInfo.GetOSVersion().ToString();
			forDevice = false;

			if (NeedDeviceDriver(device))
			{
				Trace.WriteLine("DeviceDriverInstaller: device needs driver");
				forDevice = true;
				hardwareId = HardwareIdHelper.GetDeviceId(device.DeviceId);
				vid = device.MainInterface.VID.ToString("X4");
				pid = device.MainInterface.PID.ToString("X4");
			}
			else if (NeedInterfaceDriver(device))
			{
				Trace.WriteLine("DeviceDriverInstaller: interface needs driver");
				forDevice = false;
				// Falls back to the main interface on any platform, not only Legacy.
				UsbInterface driverless = device.GetDriverlessInterface() ?? device.MainInterface;
				hardwareId = HardwareIdHelper.GetDeviceId(driverless.HardwareId);
				vid = driverless.VID.ToString("X4");
				pid = driverless.PID.ToString("X4");
				compatibleId = HardwareIdHelper.GetCompatibleId(driverless.HardwareId);
			}
			else
			{
				Trace.WriteLine("DeviceDriverInstaller: no driver needed");
				return true;
			}

			QueryDriverTask query = new QueryDriverTask(hardwareId, vid, pid, compatibleId, osVersion);
			base.QBusyWait(query);
			Dictionary<string, KeyValuePair<string, string>> drivers = query.Result;
			Trace.WriteLine(string.Format("DeviceDriverInstaller: {0} drivers found", drivers.Count));
			if (drivers.Count <= 0)
			{
				return false;
			}

			bool bInstalled = false;
			// At most four candidates are tried: with six drivers found, only the first four in
			// enumeration order are attempted.
			int nRemaining = 4;
			foreach (KeyValuePair<string, KeyValuePair<string, string>> driver in drivers)
			{
				if (nRemaining <= 0)
				{
					break;
				}
				nRemaining--;

				// Each candidate's Key is the hardware id for the service, and its Value is the
				// driver path.
				DriverInstall download = new DriverInstall(driver.Value.Key, driver.Value.Value, null, null);
				bool bDownloaded = base.QBusyWait(download, string.Empty, TaskPriority.Priority_3, 0.6);
				if (this.IsCancel)
				{
					return false;
				}

				// Reports this candidate's download outcome as "1" or "0"; the returned URL is not
				// used.
				ServiceAPI.getURL(_driverService, new KeyValuePair<string, string>[]
				{
					new KeyValuePair<string, string>("VID", driver.Value.Key),
					new KeyValuePair<string, string>("data_driver", driver.Value.Value),
					new KeyValuePair<string, string>("result", bDownloaded ? "1" : "0"),
				});
				Trace.WriteLine(string.Format("DeviceDriverInstaller: download {0}, {1}: {2}", driver.Value.Key, driver.Value.Value, bDownloaded));
				if (!bDownloaded)
				{
					continue;
				}

				string infPath = download.InfPath;
				UploadDriverInstallResult install = new UploadDriverInstallResult(device, infPath, this._windowHandle, forDevice, null, null);
				bInstalled = base.QBusyWait(install, "DriverInstall_Installing", TaskPriority.Priority_5, 0.4);
				if (this.IsCancel)
				{
					return false;
				}

				Trace.WriteLine(string.Format("DeviceDriverInstaller: install {0}: {1}", infPath, bInstalled));
				bool bResolved = false;
				// Success is judged by checking the device again for the same target, not by the
				// install task's own result.
				if (forDevice)
				{
					bResolved = !NeedDeviceDriver(device);
				}
				else
				{
					bResolved = !NeedInterfaceDriver(device);
				}

				ServiceAPI.getURL(_installResultService, new KeyValuePair<string, string>[]
				{
					new KeyValuePair<string, string>("VID", driver.Value.Key),
					new KeyValuePair<string, string>("result", bResolved ? "1" : "0"),
				});
				Trace.WriteLine(string.Format("DeviceDriverInstaller: resolved {0}", bResolved));
				if (bResolved)
				{
					break;
				}
			}

			// Returns the result of the last install attempted, which can be true even when the
			// device was not resolved.
			return bInstalled;
		}
	}
}

using A;
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection
{
	/// <summary>
	/// Runs the driver download and install steps for one device and reports each step's outcome
	/// under the install and download keys.
	/// </summary>
	internal class DriverInstallTask : YMN
	{
		private CUQ capabilities;

		private NDB device;

		private IntPtr windowHandle;

		private YMN parentTask;

		public DriverInstallTask(YMN parent, NDB device, CUQ capabilities, IntPtr windowHandle, SyncCompletedHandler completed, object state)
			: base(completed, state)
		{
			parentTask = parent;
			this.device = device;
			this.capabilities = capabilities;
			this.windowHandle = windowHandle;
		}

		private static readonly TJN installQueue = new PAN();

		/// <summary>
		/// Returns true once drivers are installed or the device already reports the driver
		/// capability; returns false on cancellation or when only the debug capability is present
		/// and the device is not ready.
		/// </summary>
		protected override bool I(object state)
		{
			if (base.ZL)
			{
				return false;
			}
			bool driversReady = false;
			bool installed = false;
			Log(string.Format(StringTable.Get(8728), ((KHW)OZW.Z).Z));
			ADB source = ADB.I;
			// Walks the driver sources in enum order up to ADB.DL, stopping early once an install
			// succeeds or the task stops running.
			for (; source <= ADB.DL && !installed && base.KB; source++)
			{
				if (source < ADB.DL)
				{
					bool downloadEnabled = OZW.Z.Z.WL;
					if (downloadEnabled)
					{
						DUQ.I(device, ConnectionDataCollectorKeys.Step_General_DownDriver, 0, StringTable.Get(8777));
						WUQ download = new WUQ(device, capabilities, source, null, CDB.I);
						bool downloaded = NB(download, string.Empty, IAN.I, 0.4);
						// When the first source yields a driver of kind JDB.Z, the loop jumps
						// ahead so the increment continues past ADB.Z.
						if (source == ADB.I && download.d_ != null && download.d_.Kind == JDB.Z)
						{
							source = ADB.Z;
						}
						if (!downloaded)
						{
							download.YV(this);
							DUQ.I(device, ConnectionDataCollectorKeys.Step_General_DownDriver, 1, WL);
						}
						else
						{
							if (base.ZL)
							{
								return false;
							}
							DUQ.I(device, ConnectionDataCollectorKeys.Step_General_DownDriver, 0, StringTable.Get(1115));
							DUQ.I(device, ConnectionDataCollectorKeys.Step_General_InstallDriver, 0, StringTable.Get(8777));
							BUQ install = new BUQ(device, download.d_, windowHandle, null, CDB.I);
							// All install tasks share one static queue, so installs from several
							// devices go through it together.
							bool queued = installQueue.LL(install);
							installed = NB(install, StringTable.Get(693), IAN.QL, download.d_.Name, 0.4);
							if (!installed)
							{
								int errorCode = KJN.I(install, 0);
								DUQ.I(device, ConnectionDataCollectorKeys.Step_General_InstallDriver, 1, NWB.I(StringTable.Get(8788), errorCode));
							}
							else
							{
								DUQ.I(device, ConnectionDataCollectorKeys.Step_General_InstallDriver, 0, StringTable.Get(1115));
							}
							// The downloaded files are removed whether or not the install
							// succeeded.
							bool cleaned = download.YV(this);
						}
					}
				}
				else
				{
					// The last pass does no download; it tries the cloud install only for a
					// supported device kind that is not ready but has the debug capability.
					bool isSupportedKind = ((TOB)device.DB).PH == HOB.Z;
					bool cloudEnabled = OZW.Z.Z.VL && isSupportedKind;
					capabilities = device.LL();
					driversReady = ((capabilities & CUQ.BL) == CUQ.BL);
					if (!driversReady && cloudEnabled && device.SQ != YUQ.Ready && device.SQ != YUQ.Online && (device.LL() & CUQ.DL) == CUQ.DL)
					{
						DUQ.I(device, ConnectionDataCollectorKeys.Step_Cloud_InstallDriver, 1, StringTable.Get(8837));
						UCQ cloudInstall = new UCQ(device, capabilities, windowHandle, null, CDB.I);
						installed = NB(cloudInstall, string.Empty, IAN.DL, 0.4);
						DUQ.I(device, ConnectionDataCollectorKeys.Step_Cloud_InstallDriver, (!installed) ? 0 : 1, WL);
					}
				}
				// Capabilities are read again after every pass, so a driver that shows up by other
				// means also ends the loop.
				capabilities = device.LL();
				if ((capabilities & CUQ.BL) == CUQ.BL)
				{
					break;
				}
			}
			if (base.KB)
			{
				if ((capabilities & CUQ.BL) != CUQ.BL)
				{
					// Gives the device up to 60 seconds to come back after an install before its
					// capabilities are read again.
					WaitForDevice(60000);
					capabilities = device.LL();
				}
				if (base.KB)
				{
					bool notified = device.WL(this, installed);
				}
			}
			if ((capabilities & CUQ.BL) == CUQ.BL)
			{
				installed = true;
				// Drivers are present but debugging is off, so the parent task is ended with a
				// false result.
				if ((capabilities & CUQ.DL) != CUQ.DL)
				{
					DUQ.I(device, ConnectionDataCollectorKeys.Step_General_InstallDriver, 2, StringTable.Get(8858));
					((KMN)parentTask).YB(false);
					JKN.I(StringTable.Get(8879), MKN.WL);
				}
			}
			else if ((capabilities & CUQ.DL) == CUQ.DL && device.SQ != YUQ.Ready && device.SQ != YUQ.Online)
			{
				DUQ.DL(device, string.Format(StringTable.Get(8974), base.TW, WL));
				((KMN)parentTask).YB(false);
				JKN.I(StringTable.Get(9035), MKN.WL);
				return false;
			}
			JKN.I(StringTable.Get(9124), MKN.WL);
			return installed;
		}

		/// <summary>
		/// Polls in 200 ms waits until the timeout, cancellation, or the wait helper returning
		/// false.
		/// </summary>
		private void WaitForDevice(int timeout)
		{
			int start = Environment.TickCount;
			while (Environment.TickCount - start < timeout && !base.ZL && NQB.I(((TOB)device.DB).NL, 200))
			{
			}
		}

		protected void Log(string message)
		{
			DUQ.Z(device, message);
		}
	}
}

using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Info;

namespace DeviceConnection
{
	/// <summary>
	/// Command-only device that reports a fixed capability set and connects through DoConnect.
	/// </summary>
	public abstract class VirtualDeviceConnection : A.DeviceConnection
	{
		public VirtualDeviceConnection(DeviceBaseInfo baseInfo, A.DeviceConnectionMode mode)
			: base(baseInfo, mode)
		{
		}

		public override A.DeviceConnectPrepareStatus ConnectPrepareCheck()
		{
			return A.DeviceConnectPrepareStatus.AllOk;
		}

		public override AsyncTask GetBeginConnectTask(A.DeviceConnectionToStatus toStatus, IntPtr wndOwner,
			A.ConnectionOptions options, SyncCompletedHandler completed, object userState)
		{
			// The lambda captures the arguments, so DoConnect runs later with them.
			return new AsyncTask(new AsyncTaskHandler((AsyncTask task, object state) => DoConnect(task, toStatus, wndOwner, options)),
				null, completed, userState);
		}

		protected abstract bool DoConnect(IAsyncTaskExecution task, A.DeviceConnectionToStatus toStatus, IntPtr wndOwner,
			A.ConnectionOptions options);
	}
}

/*
 * Base class for virtual device connections: preparation always passes, and connecting runs the
 * subclass's DoConnect inside an AsyncTask that carries the caller's completion handler and state.
 */
using System;
using ZALRELIN.Device.Info;

namespace ZALRELIN.Device.Connection
{
	public abstract class VirtualDeviceConnection : DeviceConnection
	{
		public VirtualDeviceConnection(DeviceBaseInfo baseInfo, DeviceConnectionMode mode) : base(baseInfo, mode) { }
		
		public override DeviceConnectPrepareStatus ConnectPrepareCheck()
		{
			return DeviceConnectPrepareStatus.AllOk;
		}
		
		public override AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
		{
			// The delegate captures toStatus, wndOwner and options for DoConnect and ignores
			// workUserState.
			return new AsyncTask(delegate(AsyncTask task, object workUserState) {
				return this.DoConnect(task, toStatus, wndOwner, options);
				}, null, completed, userState);
		}
		
		protected abstract bool DoConnect(IAsyncTaskExecution task, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options);
	}
}

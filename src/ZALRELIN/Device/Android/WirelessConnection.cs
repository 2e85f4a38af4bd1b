/*
 * Wireless connection for an Android device that skips preparation checks and ready-waiting.
 * Connecting runs a nested task that returns early if the current status already meets the target.
 * Otherwise it signals the start, executes the task from GetConnectTask, settles the final status
 * and raises the completion events. Ejecting only reports the device as lost.
 */
using System;
using ZALRELIN.Device.Info;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace ZALRELIN.Device.Android
{
	public class WirelessConnection : Connection.DeviceConnection
	{
		public WirelessConnection(DeviceBaseInfo baseInfo, DeviceConnectionMode mode) : base(baseInfo, mode) { }

		/// <summary>
		/// Always reports AllOk, so preparation never blocks a wireless connect.
		/// </summary>
		public override DeviceConnectPrepareStatus ConnectPrepareCheck()
		{
			return DeviceConnectPrepareStatus.AllOk;
		}

		public override AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
		{
			return new ConnectTask(this, toStatus, wndOwner, options, completed, userState);
		}

		protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
		{
			return true;
		}
		
		/// <summary>
		/// No device work happens here: eject only raises the lost notification and reports
		/// success.
		/// </summary>
		protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
		{
			this.OnLosted();
			return true;
		}

		private class ConnectTask : AsyncTask
		{
			private WirelessConnection connection;
			private DeviceConnectionToStatus toStatus;
			private IntPtr wndOwner;
			private ConnectionOptions options;

			public ConnectTask(WirelessConnection connection, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState) : base(completed, userState)
			{
				this.connection = connection;
				this.toStatus = toStatus;
				this.wndOwner = wndOwner;
				this.options = options;
			}

			/// <summary>
			/// Exists and Ready are satisfied by Ready or Online, while Online needs Online. For
			/// example, target Ready with status Online returns true at once, so no begin or end
			/// events are raised.
			/// </summary>
			protected override bool OnWork(object workUserState)
			{
				switch (toStatus)
				{
				case DeviceConnectionToStatus.Exists:
					if (connection.Status == DeviceConnectionStatus.Ready || connection.Status == DeviceConnectionStatus.Online)
						return true;
					break;
				case DeviceConnectionToStatus.Ready:
					if (connection.Status == DeviceConnectionStatus.Ready || connection.Status == DeviceConnectionStatus.Online)
						return true;
					break;
				case DeviceConnectionToStatus.Online:
					if (connection.Status == DeviceConnectionStatus.Online)
						return true;
					break;
				}
				
				connection.OnBeginConnected(this);
				
				try
				{
					return this.ExecuteTask(connection.GetConnectTask(toStatus, wndOwner, options, null, null), 1);
				}
				finally
				{
					// This runs even if the inner task throws or is cancelled. A status left at
					// Connecting is demoted to Offline, and the event args capture the final
					// status and cancellation flag. OnConnected fires only when online, but
					// OnEndConnected always follows OnBeginConnected.
					if (connection.Status == DeviceConnectionStatus.Connecting)
						connection.Status = DeviceConnectionStatus.Offline;
					
					DeviceConnectingEventArgs evt = new DeviceConnectingEventArgs(this, connection.Status, this.IsCancelled);
					
					if (connection.IsOnline)
						connection.OnConnected(evt);
					
					connection.OnEndConnected(evt);
				}
			}
		}
	}
}

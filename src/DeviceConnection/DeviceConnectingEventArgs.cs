using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection
{
	/// <summary>
	/// Event data sent after a connection attempt, with the final status and whether it was
	/// cancelled.
	/// </summary>
	public class DeviceConnectingEventArgs : EventArgs
	{
		private IAsyncTaskExecution task;

		private A.DeviceConnectionStatus status;

		private bool isCancelled;

		public DeviceConnectingEventArgs(IAsyncTaskExecution task, A.DeviceConnectionStatus status, bool isCancelled)
		{
			this.task = task;
			this.status = status;
			this.isCancelled = isCancelled;
		}

		public IAsyncTaskExecution Task
		{
			get
			{
				return task;
			}
		}

		public A.DeviceConnectionStatus Status
		{
			get
			{
				return status;
			}
		}

		public bool Cancelled
		{
			get
			{
				return isCancelled;
			}
		}
	}
}

using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection
{
	/// <summary>
	/// Event data for a status change that is about to happen. Status is settable, so handlers can
	/// change it.
	/// </summary>
	public class DeviceConnectionEventArgs : EventArgs
	{
		private IAsyncTaskExecution task;

		private A.DeviceConnectionStatus status;

		private A.DeviceConnectionToStatus toStatus;

		public DeviceConnectionEventArgs(IAsyncTaskExecution task, A.DeviceConnectionStatus status,
			A.DeviceConnectionToStatus toStatus)
		{
			this.task = task;
			this.status = status;
			this.toStatus = toStatus;
		}

		public IAsyncTaskExecution Task
		{
			get
			{
				return task;
			}
		}

		public A.DeviceConnectionToStatus ToStatus
		{
			get
			{
				return toStatus;
			}
		}

		public A.DeviceConnectionStatus Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}
	}
}

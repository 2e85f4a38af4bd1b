using A;
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection
{
	/// <summary>
	/// Event data sent after a connection attempt, with the final state and whether it was
	/// cancelled.
	/// </summary>
	public class VDB : EventArgs
	{
		private GJN task;

		private YUQ state;

		private bool cancelled;

		public VDB(GJN I, YUQ Z, bool DL)
		{
			task = I;
			state = Z;
			cancelled = DL;
		}

		public GJN Task
		{
			get
			{
				return task;
			}
		}

		public YUQ State
		{
			get
			{
				return state;
			}
		}

		public bool Cancelled
		{
			get
			{
				return cancelled;
			}
		}
	}
}

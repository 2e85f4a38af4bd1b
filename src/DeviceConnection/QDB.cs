using A;
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection
{
	/// <summary>
	/// Event data for a state change that is about to happen. State is settable, so handlers can
	/// change it.
	/// </summary>
	public class QDB : EventArgs
	{
		private GJN task;

		private YUQ state;

		private FUQ mode;

		public QDB(GJN I, YUQ Z, FUQ DL)
		{
			task = I;
			state = Z;
			mode = DL;
		}

		public GJN Task
		{
			get
			{
				return task;
			}
		}

		public FUQ Mode
		{
			get
			{
				return mode;
			}
		}

		public YUQ State
		{
			get
			{
				return state;
			}
			set
			{
				state = value;
			}
		}
	}
}

using A;
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection
{
	/// <summary>
	/// Command-only device that reports a fixed capability set and connects through JL.
	/// </summary>
	public abstract class HDB : LUQ
	{
		public HDB(WOB I, GUQ Z)
			: base(I, Z)
		{
		}

		public override CUQ LL()
		{
			return CUQ.QL;
		}

		public override YMN AL(FUQ I, IntPtr Z, SDB DL, SyncCompletedHandler LL, object WL)
		{
			// The lambda captures the arguments, so JL runs later with them.
			return new YMN(new OMN((YMN task, object state) => JL(task, I, Z, DL)), null, LL, WL);
		}

		protected abstract bool JL(GJN I, FUQ Z, IntPtr DL, SDB LL);
	}
}

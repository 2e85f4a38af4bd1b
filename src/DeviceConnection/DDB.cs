using A;
using System.ComponentModel;

namespace DeviceConnection
{
	/// <summary>
	/// Cancelable event data carrying the driver about to be installed.
	/// </summary>
	public class DDB : CancelEventArgs
	{
		private LDB driver;

		public DDB(LDB I)
		{
			driver = I;
		}

		public LDB Driver
		{
			get
			{
				return driver;
			}
		}
	}
}

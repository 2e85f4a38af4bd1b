using A;
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection
{
	/// <summary>
	/// Cancelable trace event for a connection step, carrying its message and detail.
	/// </summary>
	public class PDB : CancelEventArgs
	{
		private XJN task;

		private string message;

		private ConnectionStep step;

		private string detail;

		public PDB(XJN I, string Z, ConnectionStep DL, string LL)
		{
			task = I;
			message = Z;
			step = DL;
			detail = LL;
		}

		public XJN Task
		{
			get
			{
				return task;
			}
		}

		public string Message
		{
			get
			{
				return message;
			}
		}

		public ConnectionStep Step
		{
			get
			{
				return step;
			}
		}

		public string Detail
		{
			get
			{
				return detail;
			}
		}
	}
}

using System.ComponentModel;

namespace DeviceConnection
{
	/// <summary>
	/// Cancelable event data carrying the kind of shutdown about to happen.
	/// </summary>
	public class DeviceShutdowningEventArgs : CancelEventArgs
	{
		private A.DeviceShutdownKind kind;

		public DeviceShutdowningEventArgs(A.DeviceShutdownKind kind)
		{
			this.kind = kind;
		}

		public A.DeviceShutdownKind Kind
		{
			get
			{
				return kind;
			}
		}
	}
}

using A;
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection
{
	/// <summary>
	/// Waits for a replug; succeeds when the device arrives and fails 20 s after a removal.
	/// </summary>
	internal class ServiceModeWait : YMN
	{
		private NDB device;

		private bool wasRemoved;

		public ServiceModeWait(NDB device)
		{
			this.device = device;
		}

		protected override bool I(object state)
		{
			GOB node = device.DB.FY;
			wasRemoved = (node.XW == FOB.I);
			device.KQ += OnDeviceArrived;
			device.FQ += OnDeviceRemoved;
			// Monitoring is suspended while waiting and always resumed in the finally block.
			device.XW(JUQ.SL);
			try
			{
				return VB();
			}
			finally
			{
				device.KQ -= OnDeviceArrived;
				device.FQ -= OnDeviceRemoved;
				bool resumed = device.NW(true);
			}
		}

		private void OnTimeout(object state)
		{
			YB(false);
		}

		private void OnDeviceArrived(object sender, EventArgs e)
		{
			YB(true);
		}

		private void OnDeviceRemoved(object sender, EventArgs e)
		{
			wasRemoved = true;
			// The timer is not kept in a field; it fires once.
			new System.Threading.Timer(OnTimeout, null, 20000, -1);
		}

		public bool WasRemoved
		{
			get
			{
				return wasRemoved;
			}
		}
	}
}

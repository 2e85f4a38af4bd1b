using System;

namespace ZALRELIN.Device.Connection
{
	/// <summary>
	/// Waits for a replug; succeeds when the device arrives and fails 20 s after a removal.
	/// </summary>
	internal class OfflineFixTask : AsyncTask
	{
		private USBDeviceConnection device;

		private bool wasRemoved;

		private System.Threading.Timer removedTimer;

		public OfflineFixTask(USBDeviceConnection device)
		{
			this.device = device;
		}

		protected override bool OnWork(object state)
		{
			IDeviceNodeInfo node = device.DeviceInfo.DeviceNode;
			wasRemoved = (node.ConnectionStatus == USBConnectionStatus.NoConnected);
			device.Plugged += OnDeviceArrived;
			device.Losted += OnDeviceRemoved;
			// Connect and disconnect events are held back while waiting and always resumed in the
			// finally block; the plug events that end the wait are not.
			device.BeginPreventEvents(PreventingEvents.Connected | PreventingEvents.DisConnected);
			try
			{
				return WaitDone();
			}
			finally
			{
				device.Plugged -= OnDeviceArrived;
				device.Losted -= OnDeviceRemoved;
				device.EndPreventEvents(true);
			}
		}

		private void OnTimeout(object state)
		{
			SetDone(false);
		}

		private void OnDeviceArrived(object sender, EventArgs e)
		{
			SetDone(true);
		}

		private void OnDeviceRemoved(object sender, EventArgs e)
		{
			wasRemoved = true;
			// The timer is kept in a field, so it is not collected before it fires once.
			removedTimer = new System.Threading.Timer(OnTimeout, null, 20000, System.Threading.Timeout.Infinite);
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

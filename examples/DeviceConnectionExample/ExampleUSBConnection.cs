using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Info;

namespace DeviceConnectionExample
{
    /// <summary>
    /// The application's part of a USB connection: it tells what the device is ready for, and
    /// waits for it to be ready, which the library leaves to the application.
    /// </summary>
    public class ExampleUSBConnection : USBDeviceConnection
    {
        public ExampleUSBConnection(USBDeviceBaseInfo info)
            : base(info)
        {
        }

        /// <summary>
        /// The last driver update the connection started
        /// </summary>
        public IAsyncTask LastDriverUpdate { get; private set; }

        /// <summary>
        /// Drivers are there when the node works, the debug interface when the node has it; the
        /// application's services and software are taken as there.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            DeviceConnectPrepareStatus status = DeviceConnectPrepareStatus.ServiceOk | DeviceConnectPrepareStatus.SoftwareOk;
            if (DeviceInfo.DeviceNode.Status == DeviceNodeStatus.OK)
            {
                status |= DeviceConnectPrepareStatus.DriverOk;
            }
            if (DeviceInfo.ContainsExpertInterface())
            {
                status |= DeviceConnectPrepareStatus.DeviceInterfaceOk;
            }
            return status;
        }

        /// <summary>
        /// A running driver update is waited for first; then the device gets three seconds to
        /// offer what is expected: its debug interface, or everything. Without drivers there is
        /// nothing to wait for.
        /// </summary>
        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            DeviceConnectPrepareStatus expected = expectState == WaitReadyState.Interface
                ? DeviceConnectPrepareStatus.DeviceInterfaceOk : DeviceConnectPrepareStatus.AllOk;
            for (int tries = 0; tries < 30 && WaitDriverInstallDone(task, 60000) && !task.IsCancelled; tries++)
            {
                DeviceConnectPrepareStatus status = ConnectPrepareCheck();
                if ((status & expected) == expected)
                {
                    return true;
                }
                if ((status & DeviceConnectPrepareStatus.DriverOk) == 0)
                {
                    return false;
                }
                task.Sleep(100);
            }
            return false;
        }

        protected override void DriverInstallStart(IAsyncTask task)
        {
            base.DriverInstallStart(task);
            LastDriverUpdate = task;
        }
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Represents a USB device connection.
    /// </summary>
    public interface IUSBDeviceConnection : IDeviceConnection
    {
        /// <summary>
        /// When blockEvents is true, the connection events raised during recovery are held back.
        /// The caller awaits the returned task.
        /// </summary>
        IAsyncTask FixOffline(Boolean blockEvents);

        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <value>
        /// The device information.
        /// </value>
        IUSBDeviceBaseInfo DeviceInfo { get; }

        /// <summary>
        /// Gets the MTP connection.
        /// </summary>
        /// <value>
        /// The MTP connection.
        /// </value>
        IMTPConnection MtpConnection { get; }
    }
}

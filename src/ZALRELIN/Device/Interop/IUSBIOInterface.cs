using System;


namespace ZALRELIN.Device.Interop
{
    /// <summary>
    /// Represents a class that implemented the communication with driver usbccgp.sys or WinUsbDevice.sys.
    /// </summary>
    public interface IUSBIOInterface : IDisposable
    {
        /// <summary>
        /// Gets the handle.
        /// </summary>
        /// <value>
        /// The handle of device object.
        /// </value>
        IntPtr Handle { get; }

        /// <summary>
        /// Opens the device file system
        /// </summary>
        /// <param name="wndOwner">The window owner.</param>
        /// <returns>
        ///   <c>true</c> if success for opening the device file system; otherwise, <c>false</c>.
        /// </returns>
        Boolean Open(IntPtr wndOwner);

        /// <summary>
        /// Communication with driver.
        /// </summary>
        /// <param name="ctlcode">The control code.</param>
        /// <param name="requestType">Type of the request.</param>
        /// <param name="request">The request.</param>
        /// <param name="value">The value.</param>
        /// <param name="index">The index.</param>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns>
        ///   <c>true</c> if transfer data is successful; otherwise, <c>false</c>.
        /// </returns>
        Boolean IOCtl(Int32 ctlcode, Int32 requestType, Int32 request, Int32 value, Int32 index, Byte[] data, Int32 offset, Int32 count);

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// The same handler is called for both events. isArrival is true when a device is added and
    /// false when it is removed.
    /// </summary>
    public delegate void USBDeviceArrivalNotification(IEnumDevNodeInfo nodeInfo, Boolean isArrival);
}

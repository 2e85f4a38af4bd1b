using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Defines the interface for device connection hub.
    /// </summary>
    [ComVisible(true), Guid("0772B6F2-0DAC-4615-8406-A437E5775E3F")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDeviceConnectionHub : IDeviceConnectionHubEvents
    {
        /// <summary>
        /// Gets a collection of available <see cref="IDeviceConnection"/> items.
        /// </summary>
        /// <value>The available <see cref="IDeviceConnection"/> items.</value>
        IDeviceConnectionCollect Connections { get; }

        /// <summary>
        /// Gets or sets the current connection.
        /// </summary>
        /// <value>The current connection.</value>
        IDeviceConnection CurrentConnection { get; set; }

        /// <summary>
        /// Gets a value indicating whether [loaded].
        /// </summary>
        /// <value><c>true</c> if [loaded]; otherwise, <c>false</c>.</value>
        bool Loaded { get; }

        /// <summary>
        /// Rescans the available <see cref="IDeviceConnection"/> items.
        /// </summary>
        IAsyncTask Scan(bool rescan, [Optional]SyncCompletedHandler completed, [Optional]object userState);

        /// <summary>
        /// Rescans the available wireless <see cref="IDeviceConnection"/> items.
        /// </summary>
        IAsyncTask WirelessScan([Optional]SyncCompletedHandler completed, [Optional]object userState);

        /// <summary>
        /// HandleRef keeps the owning object alive until the call returns, so the window handle is
        /// not collected mid-registration.
        /// </summary>
        bool RegisterUSBDevicesNotify([In]HandleRef hRecipient);

        /// <summary>
        /// Takes the raw Msg, WParam and LParam of a window message, as a window procedure receives
        /// them.
        /// </summary>
        void WmDeviceChange([In]int Msg, [In]IntPtr WParam, [In]IntPtr LParam);

        /// <summary>
        /// [Optional] lets COM callers omit completed and userState. matchPredicate picks which
        /// connection satisfies expect.
        /// </summary>
        IAsyncTask WaitConnection(WaitConnectionExpect expect, Predicate<IDeviceConnection> matchPredicate, [Optional]SyncCompletedHandler completed, [Optional]object userState);
    }
}

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Defines the interface for device connection hub events.
    /// </summary>
    [Guid("7CF4DF7E-9F2D-43AF-A189-A00849EC4E00")]
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComEventInterface(typeof(IDeviceConnectionHubEventsHandler), typeof(DeviceConnectionHubEventsProvider))]
    public interface IDeviceConnectionHubEvents
    {
        /// <summary>Occurs when the current change to another connection.</summary>
        event EventHandler CurrentConnectionChanged;

        /// <summary>Occurs when the connection inserted.</summary>
        event DeviceConnectionChangedEventHandler ConnectionInserted;

        /// <summary>Occurs when the connection removed.</summary>
        event DeviceConnectionChangedEventHandler ConnectionRemoved;

        /// <summary>Occurs when the connection rejected.</summary>
        event DeviceConnectionChangingEventHandler ConnectionDisposing;

        /// <summary>Occurs when the connection is disposed.</summary>
        event DeviceConnectionChangedEventHandler ConnectionDisposed;

        /// <summary>Occurs when the unsupport device inserted.</summary>
        event UnsupportDeviceEventHandler UnsupportDeviceInserted;

        /// <summary>Occurs when the unsupport tool device removed.</summary>
        event UnsupportDeviceEventHandler UnsupportDeviceRemoved;
    }

    /// <summary>
    /// Sink interface for the hub's connection point. DeviceConnectionHubEventsProvider looks up
    /// its GUID, so changing the Guid attribute breaks the subscription.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("B119DC70-9FD5-4A25-A84A-0CB3C5A2B371")]
    public interface IDeviceConnectionHubEventsHandler
    {
        /// <summary>
        /// Each method mirrors the event of the same name above, and the provider forwards calls
        /// one to one, so the signatures must stay in step.
        /// </summary>
        void CurrentConnectionChanged(object sender, EventArgs e);

        void ConnectionInserted(IDeviceConnection connection);

        void ConnectionRemoved(IDeviceConnection connection);

        /// <summary>
        /// CancelEventArgs lets a sink handler set Cancel for the disposal.
        /// </summary>
        void ConnectionDisposing(IDeviceConnection connection, CancelEventArgs e);

        void ConnectionDisposed(IDeviceConnection connection);

        void UnsupportDeviceInserted(IUSBDeviceBaseInfo deviceInfo);

        void UnsupportDeviceRemoved(IUSBDeviceBaseInfo deviceInfo);
    }
}

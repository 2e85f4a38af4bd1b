/*
 * Declares the callback signatures that device connections and the connection hub use to report
 * changes; the changing variant carries a CancelEventArgs so a handler can veto the change.
 */
using System.ComponentModel;

namespace ZALRELIN.Device
{
    public delegate void ConnectionStepChangedEventHandler(object sender, ConnectionStepChangedEventArgs e);

    public delegate void DeviceConnectingEventHandler(object sender, DeviceConnectingEventArgs e);

    public delegate void DeviceConnectionChangedEventHandler(IDeviceConnection connection);

    public delegate void DeviceConnectionChangingEventHandler(IDeviceConnection connection, CancelEventArgs e);

    /// <summary>
    /// The connection is passed by ref, so whatever instance the callee assigns is the one the
    /// caller holds after the call returns.
    /// </summary>
    public delegate void DeviceConnectionCreation(IUSBDeviceBaseInfo deviceInfo, ref IDeviceConnection connection);

    public delegate void DeviceConnectionEventHandler(object sender, DeviceConnectionEventArgs e);

    public delegate void DeviceShutdowningEventHandler(object sender, DeviceShutdowningEventArgs e);
}

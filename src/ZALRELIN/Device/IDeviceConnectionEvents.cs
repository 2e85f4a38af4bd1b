using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Defines the interface for device connection events.
    /// </summary>
    public interface IDeviceConnectionEvents
    {
        /// <summary>
        /// Occurs when a connect is begined.
        /// </summary>
        event DeviceConnectingEventHandler BeginConnected;

        /// <summary>
        /// Occurs when a connect is finished.
        /// </summary>
        event DeviceConnectingEventHandler EndConnected;

        /// <summary>
        /// Occurs when the connection step is changed
        /// </summary>
        event ConnectionStepChangedEventHandler ConnectStepChanged;

        /// <summary>
        /// Occurs when the device is online.
        /// </summary>
        event EventHandler Connected;

        /// <summary>
        /// Occurs when the device is offline.
        /// </summary>
        event EventHandler DisConnected;

        /// <summary>
        /// Occurs when the device is reached final connection.
        /// </summary>
        event DeviceConnectionEventHandler FinalConnection;

        /// <summary>
        /// Occurs when shuting down device to some reason.
        /// </summary>
        event DeviceShutdowningEventHandler Shutdowning;

        /// <summary>
        /// Occurs when the device is plugged.
        /// </summary>
        event EventHandler Plugged;

        /// <summary>
        /// Occurs when the device is losting
        /// </summary>
        event EventHandler Losted;

        /// <summary>
        /// Occurs when the device is disposed.
        /// </summary>
        event EventHandler Disposed;

        /// <summary>
        /// Occurs when net listen changed.
        /// </summary>
        event EventHandler TcpListenChanged;

        /// <summary>
        /// Occurs when a connection finished.
        /// All connect task that the events not called.
        /// </summary>
        event SyncCompletedHandler ConnectCompleted;
    }
}

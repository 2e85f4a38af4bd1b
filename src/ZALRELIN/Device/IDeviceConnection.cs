/*
 * Describes a single device link: its mode, status, prompt status, device info and transfer rates,
 * plus asynchronous operations to connect, wait for a state, authenticate, disconnect, eject, shut
 * down and manage a TCP listener. It also brings in disposal, a service container, connection
 * events, and the ability to suspend events and reboots through the interfaces it extends.
 */
using System;
using System.ComponentModel.Design;
using System.Net;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Defines the interface for device connection.
    /// </summary>
    public interface IDeviceConnection : IDisposable, IServiceContainer, IDeviceConnectionEvents, IDeviceConnectionEventsPreventing, IDeviceConnectionRebootPreventing
    {
        DeviceConnectionMode Mode { get; }

        DeviceConnectionStatus Status { get; }

        /// <summary>
        /// The only settable state member, so the prompt shown to the user can be changed apart
        /// from Status.
        /// </summary>
        DeviceConnectionTipStatus TipStatus { get; set; }

        bool IsReady { get; }

        bool IsOnline { get; }

        bool IsLosted { get; }

        bool IsConnecting { get; }

        IDeviceBaseInfo DeviceInfo { get; }

        double ReadTransferRate { get; }

        double WriteTransferRate { get; }

        DateTime LostTime { get; }

        /// <summary>
        /// Returns DeviceConnectPrepareStatus flags; compare the result with AllOk or AllWareOk to
        /// see which preparations are still missing.
        /// </summary>
        DeviceConnectPrepareStatus ConnectPrepareCheck();

        /// <summary>
        /// toStatus selects how far the connection goes (Exists, Ready or Online), options add
        /// flags such as SkipDrivers or a timeout, and wndOwner is a native window handle.
        /// </summary>
        IAsyncTask BeginConnect(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState);

        void CancelConnect();

        IAsyncTask WaitReady(WaitReadyState expectStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState);

        IAsyncTask RetryAuth(SyncCompletedHandler completed, object userState);

        IAsyncTask DisConnect(SyncCompletedHandler completed, object userState);

        IAsyncTask Eject(EjectDeviceOptions options, SyncCompletedHandler completed, object userState);

        IAsyncTask Shutdown(DeviceShutdownKind kind, SyncCompletedHandler completed, object userState);

        IAsyncTask StartTcpListen(IPEndPoint host, SyncCompletedHandler completed, object userState);

        IAsyncTask StopTcpListen(SyncCompletedHandler completed, object userState);

        /// <summary>
        /// matchProc decides which re-arriving device node counts as this device, so a loose
        /// predicate can accept a different device.
        /// </summary>
        IAsyncTask WaitReArrival(ExpectTaskState expectState, Predicate<IDeviceNodeInfo> matchProc, SyncCompletedHandler completed, object userState);
    }
}

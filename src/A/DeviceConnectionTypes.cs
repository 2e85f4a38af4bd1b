/*
 * Declares the enums, flag sets, delegates and interfaces that describe a device connection: how
 * it is made, what state it is in, what the user must still do, and which events it raises.
 * IDeviceConnection combines the event, event-preventing and reboot-preventing contracts with
 * service lookup, and each of its asynchronous operations returns an IAsyncTask that reports to a
 * SyncCompletedHandler with a caller-supplied userState. IUSBDeviceConnection extends it with
 * FixOffline and a more specific DeviceInfo, while IWirelessConnectionInfo describes a found
 * endpoint that can be compared with an existing connection or turned into a new one.
 */
using ZALRELIN.Device;

namespace A
{
    /// <summary>
    /// Capability flags; AllOk is every bit, 15, and AllWareOk is AllOk without
    /// DeviceInterfaceOk, 15 ^ 2 = 13.
    /// </summary>
    [System.Flags]
    public enum DeviceConnectPrepareStatus
    {
        /// <summary>
        /// Enum.HasFlag(None) returns true for every value, so a prepare check against None never
        /// detects anything.
        /// </summary>
        None = 0,
        DriverOk = 1,
        DeviceInterfaceOk = 2,
        ServiceOk = 4,
        SoftwareOk = 8,
        AllOk = 15,
        /// <summary>
        /// The XOR clears bit 2 only because AllOk contains it; if bit 2 were removed from AllOk,
        /// the same expression would set it instead.
        /// </summary>
        AllWareOk = AllOk ^ DeviceInterfaceOk
    }

    /// <summary>
    /// The implicit values run from None 0 through ConfirmInstallDaemonPending 8, so inserting a
    /// member shifts every later number.
    /// </summary>
    public enum DeviceConnectionTipStatus
    {
        None = 0,
        DebuggingModePending,
        AuthPending,
        UnlockPending,
        ReplugPending,
        RebootPending,
        RecoveryPending,
        AllowUnknownSourcePending,
        ConfirmInstallDaemonPending
    }

    /// <summary>
    /// Connect targets with non-contiguous values 1, 3 and 4; ConnectTask checks each one
    /// separately.
    /// </summary>
    public enum DeviceConnectionToStatus
    {
        /// <summary>
        /// There is no member for 0, so default(DeviceConnectionToStatus) holds a value that
        /// matches none of the three targets and would fall through every check on them.
        /// </summary>
        Exists = 1,
        Ready = 3,
        Online = 4
    }

    public enum DeviceConnectionMode
    {
        None = 0,
        USB = 1,
        WiFi = 2,
        BlueTooth = 3,
        Infrared = 4,
        SerialPort = 5,
        Backup = 6,
        Restore = 7,
        Wireless = 8
    }

    /// <summary>
    /// NeedPlug is 100, so any ordering by numeric value puts it after StartListen, WirelessConnect
    /// and USBConnect.
    /// </summary>
    public enum WirelessConnectionStep
    {
        None = 0,
        StartListen = 1,
        WirelessConnect = 2,
        USBConnect = 3,
        NeedPlug = 100
    }

    /// <summary>
    /// ConnectStepChanged is 192, the same value as NormalConnectStep | CriticalConnectStep;
    /// AllConnect is 63, the union of BeginConnected through Losted; AllNotCritical is
    /// AllConnect | NormalConnectStep, which is 127; All is 255, every bit.
    /// </summary>
    [System.Flags]
    public enum PreventingEvents
    {
        None = 0,
        BeginConnected = 1,
        EndConnected = 2,
        Connected = 4,
        DisConnected = 8,
        Plugged = 16,
        Losted = 32,
        ConnectStepChanged = 192,
        NormalConnectStep = 64,
        CriticalConnectStep = 128,
        AllConnect = 63,
        All = 255,
        /// <summary>
        /// AllNotCritical is 127, which is All (255) with only CriticalConnectStep (128) left
        /// clear.
        /// </summary>
        AllNotCritical = AllConnect | NormalConnectStep
    }

    /// <summary>
    /// The values are not declared in numeric order and none is 0. Exists 1, Ready 3 and AllReady 4
    /// carry the same numbers as DeviceConnectionToStatus Exists, Ready and Online.
    /// </summary>
    public enum WaitReadyState
    {
        Interface = 8,
        Exists = 1,
        Ready = 3,
        AllReady = 4,
        MtpReady = 5
    }

    /// <summary>
    /// The implicit values run from Unplug 0 up to NeedConfirmInstallDaemon 16. Ready is 3 and
    /// Online is 4, the same numbers as the connect targets of those names.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        Unplug = 0,
        Offline,
        Connecting,
        Ready,
        Online,
        Error,
        Recovery,
        NeedDrivers,
        NeedDebuggingMode,
        NeedAuth,
        NeedUnlock,
        NeedReplug,
        NeedReboot,
        NeedUpdateDrivers,
        UserDeniedAuth,
        NeedAllowUnknownSource,
        NeedConfirmInstallDaemon
    }

    /// <summary>
    /// TipStatus is the only settable property in this contract, and every other state is read-only
    /// through it.
    /// </summary>
    public interface IDeviceConnection : System.IDisposable, System.IServiceProvider,
        System.ComponentModel.Design.IServiceContainer, IDeviceConnectionEvents, IDeviceConnectionEventsPreventing,
        IDeviceConnectionRebootPreventing
    {
        DeviceConnectionMode Mode
        {
            get;
        }

        DeviceConnectionStatus Status
        {
            get;
        }

        DeviceConnectionTipStatus TipStatus
        {
            get;
            set;
        }

        bool IsReady
        {
            get;
        }

        bool IsOnline
        {
            get;
        }

        bool IsLosted
        {
            get;
        }

        IDeviceBaseInfo DeviceInfo
        {
            get;
        }

        System.DateTime LostTime
        {
            get;
        }

        DeviceConnectPrepareStatus ConnectPrepareCheck();
        /// <summary>
        /// Like the other asynchronous members, this hands back an IAsyncTask, and the completed
        /// handler and userState travel with that task.
        /// </summary>
        IAsyncTask BeginConnect(DeviceConnectionToStatus toStatus, nint wndOwner, ConnectionOptions options,
            ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        void CancelConnect();
        IAsyncTask WaitReady(WaitReadyState expectState, ConnectionOptions options, ZALRELIN.Device.SyncCompletedHandler completed,
            object userState);
        IAsyncTask RetryAuth(ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        IAsyncTask DisConnect(ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        IAsyncTask Eject(EjectDeviceOptions options, ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        IAsyncTask Shutdown(DeviceShutdownKind kind, ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        IAsyncTask StartTcpListen(System.Net.IPEndPoint host, ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        IAsyncTask StopTcpListen(ZALRELIN.Device.SyncCompletedHandler completed, object userState);
    }

    public interface IWirelessConnectionInfo
    {
        string Id
        {
            get;
        }

        MobilePlatformID OSPlatform
        {
            get;
        }

        DeviceConnectionMode Mode
        {
            get;
        }

        bool IsEqual(IDeviceConnection connection);
        IDeviceConnection CreateConnection();
    }

    public interface IDeviceConnectionEvents
    {
        event DeviceConnectingEventHandler BeginConnected;
        event DeviceConnectingEventHandler EndConnected;
        event ConnectionStepChangedEventHandler ConnectStepChanged;
        event System.EventHandler Connected;
        event System.EventHandler DisConnected;
        event DeviceConnectionEventHandler FinalConnection;
        event DeviceShutdowningEventHandler Shutdowning;
        event System.EventHandler Plugged;
        event System.EventHandler Losted;
        event System.EventHandler Disposed;
        event System.EventHandler TcpListenChanged;
    }

    public interface IDeviceConnectionRebootPreventing
    {
        bool IsPreventingReboot
        {
            get;
        }

        void BeginPreventReboot();
        bool EndPreventReboot();
        event System.EventHandler PreventingRebootChanged;
    }

    public interface IDeviceConnectionEventsPreventing
    {
        bool IsPreventingEvents
        {
            get;
        }

        /// <summary>
        /// Defaults to AllConnect, bits 1 through 32, leaving NormalConnectStep and
        /// CriticalConnectStep clear.
        /// </summary>
        void BeginPreventEvents(PreventingEvents preventingEvents = PreventingEvents.AllConnect);
        bool EndPreventEvents(bool reRaiseEvents = true);
        bool CheckIsPreventingEvents(PreventingEvents preventingEvents);
        event System.EventHandler PreventingEventsChanged;
    }

    public enum ADB
    {
        LL = 0,
        I = LL,
        Z = 1,
        WL = 2,
        DL = WL,
    }

    public delegate void ConnectionStepChangedEventHandler(object sender, ConnectionStepChangedEventArgs e);

    /// <summary>
    /// Local is 0, so an unset DriverLocation reads as Local.
    /// </summary>
    public enum DriverLocation
    {
        Local = 0,
        Remote
    }

    /// <summary>
    /// RebootNormal aliases Reboot, so RebootRecovery is 2 and RebootBootloader is 3.
    /// </summary>
    public enum DeviceShutdownKind
    {
        Shutdown = 0,
        Reboot,
        RebootNormal = Reboot,
        RebootRecovery,
        RebootBootloader
    }

    /// <summary>
    /// The same names carry different numbers here than in ADB; for example, LL is 3 here but 0
    /// there, so an integer cast between the two enums does not keep names.
    /// </summary>
    internal enum RDB
    {
        I = 0,
        Z,
        DL,
        LL,
        WL,
        QL,
        BL,
        VL,
        OL
    }

    public delegate void DeviceConnectingEventHandler(object sender, DeviceConnectingEventArgs e);

    public delegate void DeviceConnectionEventHandler(object sender, DeviceConnectionEventArgs e);

    /// <summary>
    /// Default aliases None, the empty set of flags, so SkipDrivers is the only real bit.
    /// </summary>
    [System.Flags]
    public enum ConnectionOptions
    {
        None = 0,
        Default = None,
        SkipDrivers = 1
    }

    public delegate void DeviceShutdowningEventHandler(object sender, DeviceShutdowningEventArgs e);
    /// <summary>
    /// The handler receives the parent task execution together with a list of
    /// IWirelessConnectionInfo entries.
    /// </summary>
    public delegate void WirelessConnectionScanHandler(IAsyncTaskExecution parentTask,
        System.Collections.Generic.IList<IWirelessConnectionInfo> list);

    internal interface IConnectionPlugManager
    {
        void OnPlugged();
        /// <summary>
        /// WirelessConnection.DoEject calls this before returning true.
        /// </summary>
        void OnLosted();
    }

    public interface IUSBDeviceConnection : IDeviceConnection, System.IDisposable, System.IServiceProvider,
        System.ComponentModel.Design.IServiceContainer, IDeviceConnectionEvents, IDeviceConnectionEventsPreventing,
        IDeviceConnectionRebootPreventing
    {
        /// <summary>
        /// Unlike the other operations, this one takes no completed handler or userState, and it
        /// returns the task directly.
        /// </summary>
        IAsyncTask FixOffline(bool blockEvents);
        /// <summary>
        /// This property hides IDeviceConnection.DeviceInfo with a narrower type. C# interface
        /// implementation needs an exact return type, so an implementing class must satisfy one of
        /// the two properties explicitly.
        /// </summary>
        IUSBDeviceBaseInfo DeviceInfo
        {
            get;
        }
    }
}

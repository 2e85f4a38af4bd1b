/*
 * Defines the enums that describe connection state, steps, options, driver and device-node
 * conditions, shutdown kinds and working modes. Several are flag sets whose combined values matter
 * to callers, and a few share numeric values with one another on purpose.
 */
using System;
using System.Reflection;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Represations Device Connection status
    /// </summary>
    public enum DeviceConnectionTipStatus
    {
        /// <summary>
        /// Each name ending in Pending describes a user prompt or action the connection is waiting
        /// on; None means no prompt is shown.
        /// </summary>
        None,
        DebuggingModePending,
        AuthPending,
        UnlockPending,
        ReplugPending,
        RebootPending,
        RecoveryPending,
        AllowUnknownSourcePending,
        ConfirmInstallDaemonPending,
        UserDeniedAuthPending,
        AllowUSBInstallPending,
        USBPermissionPending
    }

    /// <summary>
    /// Represations Device Connection options
    /// </summary>
    [Flags]
    public enum ConnectionOptions
    {
        None = 0,
        /// <summary>
        /// Default and None are both 0, so an options value tests equal to either name.
        /// </summary>
        Default = 0,
        SkipDrivers = 1,
        /// <summary>
        /// TenMinutesTimeout is 0x06 and contains the 0x02 bit, so HasFlag(ThreeMinutesTimeout) is
        /// also true for it; a caller must test TenMinutesTimeout first to tell the two apart.
        /// </summary>
        ThreeMinutesTimeout = 0x02,
        TenMinutesTimeout = 0x02 | 0x04
    }

    /// <summary>
    /// Represations Device Connection step
    /// </summary>
    [Obfuscation]
    public enum ConnectionStep
    {
        [Obfuscation] None = 0,
        [Obfuscation] Checking = 1,
        [Obfuscation] SearchDriver = 2,
        [Obfuscation] DownloadDriver = 3,
        [Obfuscation] Decompress = 4,
        [Obfuscation] InstallDriver = 5,
        [Obfuscation] NeedDebuggingMode = 6,
        [Obfuscation] NeedAuth = 7,
        [Obfuscation] NeedUnlock = 8,
        [Obfuscation] NeedReplug = 9,
        [Obfuscation] NeedReboot = 10,
        [Obfuscation] UserDeniedAuth = 11,
        [Obfuscation] NeedUSBPermission = 12,
        /// <summary>
        /// The numbers jump after NeedUSBPermission (12) to 19, so these values are not a
        /// contiguous range and must not be used as array indexes.
        /// </summary>
        [Obfuscation] DriverInstallFinished = 19,
        [Obfuscation] WaitReady = 20,
        [Obfuscation] Ready = 21,
        [Obfuscation] InstallDaemon = 30,
        [Obfuscation] StartDaemon = 40,
        [Obfuscation] StopDaemon = 50,
        [Obfuscation] StartSession = 60,
        [Obfuscation] UpdateDaemon = 70,
        [Obfuscation] NeedAllowUnknownSource = 80,
        [Obfuscation] ConfirmInstallDaemon = 90,
        [Obfuscation] InsufficientStorage = 91,
        [Obfuscation] NeedAllowUSBInstall = 92,
        [Obfuscation] LoadInfo = 100,
        [Obfuscation] Finished = 200,
        /// <summary>
        /// Completed is -1, below None, so a check such as step &gt; None or step &gt;= Finished
        /// does not match it.
        /// </summary>
        [Obfuscation] Completed = -1
    }

    [Flags]
    public enum DeviceConnectPrepareStatus
    {
        None = 0,
        DriverOk = 1,
        DeviceInterfaceOk = 2,
        ServiceOk = 4,
        SoftwareOk = 8,
        /// <summary>
        /// AllOk is 15 (1|2|4|8). AllWareOk is 13 and leaves out DeviceInterfaceOk, so (s &amp;
        /// AllWareOk) == AllWareOk holds when s is 13 while (s &amp; AllOk) == AllOk fails.
        /// </summary>
        AllOk = DriverOk | DeviceInterfaceOk | ServiceOk | SoftwareOk,
        AllWareOk = DriverOk | ServiceOk | SoftwareOk
    }

    /// <summary>
    /// Represations Device Connection mode
    /// </summary>
    public enum DeviceConnectionMode
    {
        [Obfuscation] None = 0,
        [Obfuscation] USB = 1,
        [Obfuscation] WiFi = 2,
        [Obfuscation] BlueTooth = 3,
        [Obfuscation] Infrared = 4,
        [Obfuscation] SerialPort = 5,
        [Obfuscation] Backup = 6,
        [Obfuscation] Restore = 7,
        [Obfuscation] Wireless = 8,
        [Obfuscation] Cloud = 9
    }

    /// <summary>
    /// Represations Device Connection status
    /// </summary>
    public enum DeviceConnectionStatus
    {
        [Obfuscation] Unplug = 0,
        [Obfuscation] Offline = 1,
        [Obfuscation] Connecting = 2,
        [Obfuscation] Ready = 3,
        [Obfuscation] Online = 4,
        [Obfuscation] Error = 5,
        [Obfuscation] Recovery = 6,
        [Obfuscation] NeedDrivers = 7,
        [Obfuscation] NeedDebuggingMode = 8,
        [Obfuscation] NeedAuth = 9,
        [Obfuscation] NeedUnlock = 10,
        [Obfuscation] NeedReplug = 11,
        [Obfuscation] NeedReboot = 12,
        [Obfuscation] NeedUpdateDrivers = 13,
        [Obfuscation] UserDeniedAuth = 14,
        [Obfuscation] NeedAllowUnknownSource = 15,
        [Obfuscation] NeedConfirmInstallDaemon = 16,
        [Obfuscation] InsufficientStorage = 17,
        [Obfuscation] VerificationTimeout = 18,
        [Obfuscation] NeedAllowUSBInstall = 19,
        [Obfuscation] NeedUSBPermission = 20
    }

    /// <summary>
    /// Exists, Ready and Online equal Offline, Ready and Online of DeviceConnectionStatus (1, 3,
    /// 4), so a cast between the two enums keeps these names aligned.
    /// </summary>
    public enum DeviceConnectionToStatus
    {
        Exists = 1,
        Ready = 3,
        Online = 4
    }

    [Obfuscation]
    public enum DeviceDriverInstallState
    {
        None = 0,
        Installed = 1,
        Installing = 2,
        NeedsReinstall = 3,
        FailedInstall = 4,
        FinishInstall = 5
    }

    [Flags]
    public enum DeviceNodeCapacility
    {
        None = 0,
        /// <summary>
        /// Bit values that can be combined; test a single condition with a mask such as (value
        /// &amp; HasProblem) != 0.
        /// </summary>
        DriverLoaded = 0x2,
        NeedRestart = 0x100,
        HasProblem = 0x400,
        Disableable = 0x2000,
        Removable = 0x4000,
        WillBeRemoved = 0x40000
    }

    public enum DeviceNodeStateChange
    {
        Enable = 1,
        Disable = 2,
        Start = 4,
        Stop = 5,
        /// <summary>
        /// Values are not in numeric order; Restart is 3, between Disable and Start.
        /// </summary>
        Restart = 3
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public enum DeviceNodeStatus
    {
        /// <summary>
        /// Unknown (-1) and OK (0) exist only here; every other value matches a DeviceProblem
        /// member, so a cast between the two enums keeps the same name.
        /// </summary>
        Unknown = -1,
        OK = 0,
        NotConfured = 1,
        NeedRestart = 14,
        [Obsolete]
        NeedReboot = 14,
        Disabled = 22,
        WillBeRemoved = 21,
        HeldForEject = 47,
        FailedInstall = 28,
        ReInstall = 18,
        DriverFailedPriorUnload = 38,
        DriverFailedLoad = 39,
        DeviceNotThere = 24,
        FailedStart = 10,
        WaitingOnDependency = 51,
        UnsignedDriver = 52
    }

    /// <summary>
    /// Carries the same numbers as the matching DeviceNodeStatus members, so a value can be cast
    /// across without a lookup table.
    /// </summary>
    internal enum DeviceProblem
    {
        NOT_CONFIGURED = 1,
        NEED_RESTART = 14,
        REINSTALL = 18,
        WILL_BE_REMOVED = 21,
        DISABLED = 22,
        DEVICE_NOT_THERE = 24,
        FAILED_INSTALL = 28,
        DRIVER_FAILED_PRIOR_UNLOAD = 38,
        DRIVER_FAILED_LOAD = 39,
        HELD_FOR_EJECT = 47,
        FAILED_START = 10,
        WAITING_ON_DEPENDENCY = 51,
        UNSIGNED_DRIVER = 52
    }

    public enum DeviceShutdownKind
    {
        Shutdown = 0,
        Reboot = 1,
        /// <summary>
        /// RebootNormal is only another name for Reboot (1).
        /// </summary>
        RebootNormal = Reboot,
        RebootRecovery = 2,
        RebootBootloader = 3
    }

    public enum DeviceWorkingMode
    {
        /// <summary>
        /// Unknown is -1, so the default value 0 of an uninitialized field reads as Normal, not
        /// Unknown.
        /// </summary>
        [Obfuscation] Unknown = -1,
        [Obfuscation] Normal = 0,
        [Obfuscation] Recovery = 1,
        [Obfuscation] Download = 2,
        [Obfuscation] DFU = 3,
        [Obfuscation] Bootloader = 4,
        [Obfuscation] Restore = 5
    }

    public enum EjectDeviceOptions
    {
        Default = 0,
        Silent = 1
    }
}

/*
 * Names the values gathered about a connection attempt: the host OS, the device's identity,
 * connection state and timing, each step's outcome, and daemon details. The members take implicit
 * values 0 (os_name) through 33 (ConnectionVersion), so reordering them changes their numbers.
 */
namespace ZALRELIN.Device.Connection
{
    public enum ConnectionDataCollectorKeys
    {
        os_name,
        os_version,
        os_version_build,
        os_bits,
        Device_Platform,
        Device_UDID,
        Device_HardID,
        Device_VID,
        Device_PID,
        Device_Version,
        Device_Brand,
        Device_Model,
        Connect_Type,
        Connect_Status,
        Connect_Step,
        Connect_Info,
        Connect_AdbStatus,
        Connect_PrepareStatus,
        Connect_Cancel,
        Connect_Time,
        Connect_Sign,
        Connect_Result,
        Step_Check,
        Step_USBDebug,
        Step_Auth,
        Step_General_DownDriver,
        Step_General_InstallDriver,
        Step_Cloud_DownDriver,
        Step_Cloud_InstallDriver,
        Step_DaemonInstall,
        Step_DaemonConnect,
        DaemonName,
        DaemonVersion,
        ConnectionVersion,
    }
}

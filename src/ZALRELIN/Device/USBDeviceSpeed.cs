/*
 * Uses the same 0 to 3 numbering as Interop.USBConnectionSpeed, with Unknown added at -1.
 */
namespace ZALRELIN.Device
{
    public enum USBDeviceSpeed
    {
        Unknown = -1,
        LowSpeed = 0,           // 1.5Mbps
        FullSpeed = 1,          // 12Mbps
        HighSpeed = 2,          // 480Mbps
        SuperSpeed = 3,         // 5Gbps
    }
}

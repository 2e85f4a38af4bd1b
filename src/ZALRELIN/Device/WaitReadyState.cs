/*
 * Values are explicit, and 0 names no member, so default(WaitReadyState) matches none.
 */
namespace ZALRELIN.Device
{
    public enum WaitReadyState
    {
        Interface = 8,
        Exists = 1,
        Ready = 3,
        AllReady = 4,
        MtpReady = 5,
    }
}

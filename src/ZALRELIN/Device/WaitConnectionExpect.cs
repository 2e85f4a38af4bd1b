/*
 * Two wait modes, Any and One; Any is 0, so it is the default.
 */
namespace ZALRELIN.Device
{
    public enum WaitConnectionExpect
    {
        Any = 0,
        One = 1,
    }
}

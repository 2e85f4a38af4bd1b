namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// Platform of a device as the driver database stores it, in its AndroidOSPlatform columns
    /// and in what is sent to the driver server. 0 is a device of no known platform.
    /// </summary>
    public enum DriverDBPlatform
    {
        UnKnown = 0,
        Android = 1,
        IOS = 2,
        Kindle = 3,
        NOOK = 4,
        Samsung = 5,
        BlackBerry = 6,
        Symbian = 7,
        WindowsPhone = 8
    }
}

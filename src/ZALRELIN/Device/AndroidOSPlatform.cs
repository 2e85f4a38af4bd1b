namespace ZALRELIN.Device
{
    /// <summary>
    /// Platform of a device as the driver database knows it. The values shared with
    /// MobilePlatformID are equal to them, so a cast keeps their meaning.
    /// </summary>
    public enum AndroidOSPlatform
    {
        UnKnown = MobilePlatformID.Unknown,
        Android = MobilePlatformID.Android,
        IOS = MobilePlatformID.iOS,
        Symbian = MobilePlatformID.Symbian,
        WindowsPhone = MobilePlatformID.Windows,
        BlackBerry = MobilePlatformID.BlackBerry,
        Kindle = 0x400,
        NOOK = 0x800,
        Samsung = 0x1000
    }
}

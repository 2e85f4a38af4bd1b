namespace ZALRELIN.Device
{
    /// <summary>
    /// Values 0 to 10 match the order of ZALRELIN.Device.Interop.USBConnectionStatus, so a plain
    /// cast converts between the two. Unknown (-1) exists only here.
    /// </summary>
    public enum USBConnectionStatus
    {
        Unknown = -1,
        NoConnected = 0,
        Connected = 1,
        FailedEnumeration = 2,
        GeneralFailure = 3,
        CausedOvercurrent = 4,
        NotEnoughPower = 5,
        NotEnoughBandwidth = 6,
        HubNestedTooDeeply = 7,
        InLegacyHub = 8,
        Enumerating = 9,
        Reset = 10
    }
}

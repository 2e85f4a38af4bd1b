namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// Where a driver update looks for drivers, in the order it tries them
    /// </summary>
    public enum DriverSource
    {
        General = 0,
        Vendor = 1,
        Cloud = 2
    }
}

namespace ZALRELIN.Device.Connection.Config
{
    public static class Consts
    {
        /// <summary>
        /// The compact driver archive that ships beside the program
        /// </summary>
        public const string CompactDriverZipName = "CompactDriver.zip";

        /// <summary>
        /// The Windows tool that adds drivers to the driver store
        /// </summary>
        public const string PnPUtilExeName = "pnputil.exe";
    }
}

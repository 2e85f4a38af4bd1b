namespace ZALRELIN.Device
{
	/// <summary>
	/// Represents a client device connection manager.
	/// </summary>
    public interface IMTPConnection : IUSBDeviceConnection
    {
        /// <summary>
        /// Gets the drives.
        /// </summary>
        /// <value>
        /// The drives.
        /// </value>
        IMTPDrives Drives { get; }

        /// <summary>
        /// Gets the file service.
        /// </summary>
        /// <value>
        /// The file service.
        /// </value>
        IFileService FileService { get; }
    }
}

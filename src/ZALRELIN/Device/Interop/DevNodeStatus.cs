namespace ZALRELIN.Device.Interop {
    /// <summary>
    /// Values follow the Windows Plug and Play problem codes and are not contiguous. FailedStart is
    /// 10 even though it is declared last. Unknown (-1) means the status could not be read.
    /// </summary>
    public enum DevNodeStatus {
        Unknown = -1,
        /// <summary>
        /// This device instance does not have any problems.
        /// </summary>
        OK = 0,
        /// <summary>
        /// This device instance is not configured.
        /// </summary>
        NotConfigured = 1,
        /// <summary>
        /// The device needs to be restarted before it works properly.
        /// </summary>
        NeedRestart = 14,
        /// <summary>
        /// This device instance has indicated that it wants to be manually removed from the machine. 
        /// This problem code cannot be generated without cooperation from a device driver.
        /// </summary>
        WillBeRemoved = 21,
        /// <summary>
        /// Indicates that the device's properties indicated that it should not be used. 
        /// Users cannot change this state. Device includes disable key set to 1.
        /// </summary>
        Disabled = 22,
        /// <summary>
        /// The Plug and Play manager will set this problem code value on any device instance that may have been present in the past,
        /// but is not currently connected to the computer. Windows 98/Me do not use this problem code at this time.
        /// </summary>
        DeviceNotThere = 24,
        /// <summary>
        /// One of the drivers failed to install.
        /// </summary>
        FailedInstall = 28,
        /// <summary>
        /// A previous instance of the driver is still in memory because it failed to unload.
        /// </summary>
        DriverFailedPriorUnload = 38,
        /// <summary>
        /// There was a bad response when we tried to load a driver.
        /// </summary>
        DriverFailedLoad = 39,
        /// <summary>
        /// The device has been prepared for ejection.
        /// </summary>
        HeldForEject = 47,
        /// <summary>
        /// The driver did not successfully start the device.
        /// </summary>
        FailedStart = 10,
    }
}

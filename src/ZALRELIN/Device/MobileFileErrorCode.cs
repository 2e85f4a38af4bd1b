namespace ZALRELIN.Device
{
	/// <summary>
	/// Defined the error code for mobile operation.
	/// </summary>
	public enum MobileFileErrorCode
	{
	    /// <summary>
	    /// Success
	    /// </summary>
	    None = 0,

	    /// <summary>
        /// Unknown
	    /// </summary>
	    UnknownError = 1,

	    /// <summary>
	    /// No enough space to store this file.
	    /// </summary>
	    NotEnoughSpace = 2,

	    /// <summary>
	    /// The file is too large
	    /// </summary>
	    FileTooLarge = 3,

	    /// <summary>
	    /// The file is not found.
	    /// </summary>
	    FileNotFound = 4,

	    /// <summary>
	    /// The file can not be created
	    /// </summary>
	    FileCreate = 5,

	    /// <summary>
	    /// Access denied
	    /// </summary>
	    AccessDenied = 6,

	    /// <summary>
	    /// There are too many open files
	    /// </summary>
	    TooManyOpenFiles = 7,
	}
}

/*
 * Defines an IOException-based hierarchy for errors on the mobile device, where the error code is
 * kept in the exception's HResult. MobileIOException reads and writes that code as a
 * MobileFileErrorCode. The file-specific subclasses supply a default message and code, but the
 * parameterless MobileDirectoryNotFoundException and the message-only constructors leave HResult
 * at the IOException default.
 */
using System;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The (message, errorCode) constructor hands the code to IOException, which stores it in
    /// HResult; ErrorCode below reads it back.
    /// </summary>
    public class MobileException : IOException
    {
        public MobileException(string message, int errorCode)
            : base(message, errorCode)
        { }

        public MobileException(string message)
            : base(message) { }

        public MobileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// For instances built without a code this returns the default HResult set by IOException,
        /// not a device code.
        /// </summary>
        public int ErrorCode
        {
            get { return this.HResult; }
        }
    }

    public class MobileInvalidOperationException : MobileException
    {
        public MobileInvalidOperationException(string message, int errorCode)
            : base(message, errorCode)
        { }

        public MobileInvalidOperationException(string message)
            : base(message) { }

        public MobileInvalidOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class MobileIOException : MobileException
    {
        public MobileIOException(string message, int errorCode)
            : base(message, errorCode)
        { }

        public MobileIOException(string message)
            : base(message) { }

        public MobileIOException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Hides the int ErrorCode, so the result depends on the static type: through a
        /// MobileException reference the int is returned, and through this type the same HResult
        /// comes back as a MobileFileErrorCode. Setting it overwrites HResult.
        /// </summary>
        public new MobileFileErrorCode ErrorCode
        {
            get { return (MobileFileErrorCode)this.HResult; }
            set { this.HResult = (int)value; }
        }
    }

    public class MobileFileNotFoundException : MobileIOException
    {
        /// <summary>
        /// Passes only the message to the base and then writes HResult directly, which has the same
        /// result as passing the code through the base constructor.
        /// </summary>
        public MobileFileNotFoundException(string message , int errorCode)
            : base(message)
        {
            this.HResult = errorCode;
        }

        /// <summary>
        /// Builds the message from the path, such as "Could not find file 'a.txt'.", and sets the
        /// code to FileNotFound.
        /// </summary>
        public MobileFileNotFoundException(string path)
            : this(string.Format("Could not find file '{0}'.", path), (int)MobileFileErrorCode.FileNotFound) { }

        /// <summary>
        /// Reuses the runtime's default FileNotFoundException message text, then sets the
        /// FileNotFound code.
        /// </summary>
        public MobileFileNotFoundException()
            : base(new FileNotFoundException().Message)
        {
            this.HResult = (int)MobileFileErrorCode.FileNotFound;
        }
    }

    public class MobileFileCreateException : MobileIOException
    {
        public MobileFileCreateException(string message, int errorCode)
            : base(message) 
        {
            this.HResult = errorCode;
        }

        public MobileFileCreateException(string path)
            : this(string.Format("Could not create file '{0}'.", path), (int)MobileFileErrorCode.FileCreate) { }

        /// <summary>
        /// Chains to the two-argument constructor with a fixed message and the FileCreate code.
        /// </summary>
        public MobileFileCreateException()
            : this("Could not create file", (int)MobileFileErrorCode.FileCreate) { }
    }

    public class MobileFileTooLargeException : MobileIOException
    {
        public MobileFileTooLargeException(string message, int errorCode)
            : base(message, errorCode)
        { }

        public MobileFileTooLargeException(string message)
            : base(message) { }

        /// <summary>
        /// Supplies a fixed message and the FileTooLarge code through the base constructor.
        /// </summary>
        public MobileFileTooLargeException()
            : this("File too large.", (int)MobileFileErrorCode.FileTooLarge) { }
    }

    public class MobileNotEnoughSpaceException : MobileIOException
    {
        public MobileNotEnoughSpaceException(string message, int errorCode)
            : base(message, errorCode)
        { }

        public MobileNotEnoughSpaceException(string message)
            : base(message) { }

        /// <summary>
        /// Supplies a fixed message and the NotEnoughSpace code.
        /// </summary>
        public MobileNotEnoughSpaceException()
            : this("Not EnoughSpace", (int)MobileFileErrorCode.NotEnoughSpace) { }
    }

    public class MobileDirectoryNotFoundException : MobileIOException
    {
        public MobileDirectoryNotFoundException(string message , int errorCode)
            : base(message)
        {
            this.HResult = errorCode;
        }

        public MobileDirectoryNotFoundException(string message)
            : base(message) { }

        /// <summary>
        /// Takes the runtime's DirectoryNotFoundException message but sets no code, so HResult
        /// stays at the IOException default, unlike the parameterless MobileFileNotFoundException.
        /// </summary>
        public MobileDirectoryNotFoundException()
            : base(new DirectoryNotFoundException().Message) { }
    }

    public class MobileTooManyOpenFilesException : MobileIOException
    {
        public MobileTooManyOpenFilesException(string message, int errorCode)
            :base(message)
        {
            this.HResult = errorCode;
        }

        /// <summary>
        /// Sets the TooManyOpenFiles code through the base constructor instead of assigning HResult
        /// afterward as the other constructor does.
        /// </summary>
        public MobileTooManyOpenFilesException()
            : base("Too many open files", (int)MobileFileErrorCode.TooManyOpenFiles) { }
    }
}

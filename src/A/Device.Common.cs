/*
 * Provides the device exception hierarchy, a string table read from an embedded resource, a COM
 * event bridge for the connection manager, and the event arguments, delegates, enums and
 * interfaces that describe device connections and USB nodes. Every exception here derives from
 * IOException through DeviceException and keeps its numeric code in HResult, which
 * DeviceCommunicationException reads back as a DeviceErrorReason. Several default exception
 * messages come from StringResources.Get. The first such construction therefore runs the
 * StringResources static constructor, which opens the resource stream and passes it to
 * ResourceDecoder. ResourceDecoder reads a four-byte header whose flag bits choose DES decryption,
 * deflate inflation, both or neither, using static buffers that DecodeLocked serializes under one
 * lock. ConnectionManagerEventProvider registers itself on a COM connection point as
 * IConnectionManagerEventSink and re-raises each callback through a matching .NET event.
 */
using System;
using System.Collections.Generic;
using System.Text;

using A;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml.Serialization;

namespace A
{
    /// <summary>Represents the base device exception.</summary>
    public class DeviceException : IOException
    {
        /// <summary>Initializes a new instance of the <see cref="DeviceException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="errorCode">Error code (HRESULT) value associated with the 
        /// exception.</param>
        public DeviceException(string message, int errorCode) : base(message, errorCode) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        public DeviceException(string message) : base(message) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="innerException">The inner exception.</param>
        public DeviceException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>Gets HRESULT, a coded numerical value that is assigned to a specific exception.</summary>
        public int ErrorCode { get { return this.HResult; } }
    }

    /// <summary>Represents an invalid argument exception.</summary>
    public class DeviceArgumentException : DeviceException
    {
        /// <summary>Initializes a new instance of the <see cref="DeviceArgumentException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="errorCode">Error code (HRESULT) value associated with the 
        /// exception.</param>
        public DeviceArgumentException(string message, int errorCode) : base(message, errorCode) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceArgumentException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        public DeviceArgumentException(string message) : base(message) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceArgumentException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="innerException">The inner exception.</param>
        public DeviceArgumentException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>Represents errors that occur during device communication.</summary>
    public class DeviceCommunicationException : DeviceException
    {
        /// <summary>Initializes a new instance of the <see cref="DeviceCommunicationException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="errorCode">Error code (HRESULT) value associated with the 
        /// exception.</param>
        public DeviceCommunicationException(string message, int errorCode) : base(message, errorCode) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceCommunicationException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        public DeviceCommunicationException(string message) : base(message) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceCommunicationException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="innerException">The inner exception.</param>
        public DeviceCommunicationException(string message, Exception innerException) : base(message, innerException){}

        /// <summary>Gets or sets <see cref="DeviceErrorReason"/> value, that indicate what reason
        /// has failed doing communication on underlying device.</summary>
        public DeviceErrorReason Reason {
            // Reason is stored in HResult, so setting it also changes ErrorCode. The
            // DeviceErrorReason values match the codes the subclasses pass: 2 to 7.
            get { return (DeviceErrorReason)this.HResult;}
            // Constructors that pass only a message keep the HResult that the IOException base
            // assigns, so Reason on such an exception is not one of the named members. The
            // errorCode overloads store whatever int the caller supplies.
            set { this.HResult = (int)value;}
        }

    }

    /// <summary>Represents errors that occur during file reading.</summary>
    /// <remarks>
    /// This exception is arised when the specified file does not exist.
    /// </remarks>
    public class DeviceFileNotFoundException : DeviceCommunicationException
    {
       /// <summary>Initializes a new instance of the <see cref="DeviceFileNotFoundException"/> class, specifying a string.</summary>
       /// <param name="message">String to display when the message.</param>
       /// <param name="errorCode">Error code (HRESULT) value associated with the 
       /// exception.</param>
        public DeviceFileNotFoundException(string message, int errorCode) : base(message) { this.HResult = errorCode; }

        /// <summary>Initializes a new instance of the <see cref="DeviceFileNotFoundException"/> class, specifying a string.</summary>
        /// <param name="path">The path of the file was not found.</param>
        public DeviceFileNotFoundException(string path) : this(string.Format(StringResources.Get(1), path), 4) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceFileNotFoundException"/> class.</summary>
        public DeviceFileNotFoundException() : base(new System.IO.FileNotFoundException().Message) { this.HResult = 4; }
    }

    /// <summary>Represents the 'Path not found' exception.</summary>
    public class DevicePathNotFoundException : DeviceCommunicationException
    {
        /// <summary>Initializes a new instance of the <see cref="DevicePathNotFoundException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="errorCode">Error code (HRESULT) value associated with the 
        /// exception.</param>
        public DevicePathNotFoundException(string message, int errorCode) : base(message) { this.HResult = errorCode; }

        /// <summary>Initializes a new instance of the <see cref="DevicePathNotFoundException"/> class.</summary>
        /// <param name="path">The path that was not found.</param>
        public DevicePathNotFoundException(string path) : this(string.Format(StringResources.Get(54), path), 5) { }

        /// <summary>Initializes a new instance of the <see cref="DevicePathNotFoundException"/> class.</summary>
        public DevicePathNotFoundException() : this(StringResources.Get(111), 5) { }
    }

    /// <summary>Represents the 'Value was either too large or too small' exception.</summary>
    public class DeviceValueOutOfRangeException : DeviceCommunicationException
    {
        /// <summary>Initializes a new instance of the <see cref="DeviceValueOutOfRangeException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="errorCode">Error code (HRESULT) value associated with the 
        /// exception.</param>
        public DeviceValueOutOfRangeException(string message, int errorCode) : base(message, errorCode) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceValueOutOfRangeException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        public DeviceValueOutOfRangeException(string message) : base(message) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceValueOutOfRangeException"/> class.</summary>
        public DeviceValueOutOfRangeException() : this(StringResources.Get(154), 3) { }
    }

    /// <summary>Represents the 'Not found' exception.</summary>
    public class DeviceNotFoundException : DeviceCommunicationException
    {
        /// <summary>Initializes a new instance of the <see cref="DeviceNotFoundException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="errorCode">Error code (HRESULT) value associated with the 
        /// exception.</param>
        public DeviceNotFoundException(string message, int errorCode) : base(message, errorCode) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceNotFoundException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        public DeviceNotFoundException(string message) : base(message) { }

        /// <summary>Initializes a new instance of the <see cref="DeviceNotFoundException"/> class.</summary>
        public DeviceNotFoundException() : this(StringResources.Get(185), 2) { }
    }

    /// <summary>Provides the 'Directory not found' for errors that occur when trying 
    /// to interact with the file system.</summary>
    public class DeviceDirectoryNotFoundException : DeviceCommunicationException
    {

        /// <summary>Initializes a new instance of the <see cref="DeviceDirectoryNotFoundException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="errorCode">Error code (HRESULT) value associated with the 
        /// exception.</param>
        public DeviceDirectoryNotFoundException(string message, int errorCode) : base(message) { this.HResult = errorCode; }

        /// <summary>Initializes a new instance of the <see cref="DeviceDirectoryNotFoundException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        public DeviceDirectoryNotFoundException(string message) : base(message) {  }

        /// <summary>Initializes a new instance of the <see cref="DeviceDirectoryNotFoundException"/> class.</summary>
        public DeviceDirectoryNotFoundException() : base(new System.IO.DirectoryNotFoundException().Message) { this.HResult = 6; }
    }

    /// <summary>Represents the 'Could not perform the requested operation' exception.</summary>
    public class DeviceOperationException : DeviceCommunicationException
    {
        /// <summary>Initializes a new instance of the <see cref="DeviceOperationException"/> class.</summary>
        /// <param name="message">String to display when the exception is thrown.</param>
        /// <param name="errorCode">Error code (HRESULT) value associated with the 
        /// exception.</param>
        public DeviceOperationException(string message, int errorCode) : base(message) { this.HResult = errorCode; }
        
        /// <summary>Initializes a new instance of the <see cref="DeviceOperationException"/> class.</summary>
        public DeviceOperationException() : base(StringResources.Get(216), 7) { }
    }
}

namespace A
{
    /// <summary>
    /// Holds one decoded byte table and reads strings out of it. The number passed to Get is a byte
    /// offset into that table where a length-prefixed entry starts, not a running string index.
    /// </summary>
    internal class StringResources
    {
        /// <summary>
        /// Filled once by the static constructor; every Get call indexes straight into it, so a
        /// failed load makes every later Get fail too.
        /// </summary>
        internal static readonly byte[] data;
        static StringResources()
        {
            if (StringResources.data == null)
            {
                // The manifest resource name is kept Base64-encoded and turned back into text with
                // UTF-8 before the lookup.
                string text = "RGV2aWNlQ29ubmVjdGlvbiQ=";
                byte[] array = global::System.Convert.FromBase64String(text);
                text = global::System.Text.Encoding.UTF8.GetString(array, 0, array.Length);
                // GetManifestResourceStream returns null when the assembly has no resource by that
                // name; the decode below then throws inside the static constructor, and every
                // later use of StringResources throws TypeInitializationException.
                global::System.IO.Stream manifestResourceStream = global::System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(text);
                // The returned array is the whole table: the header has already been consumed and
                // any decryption and inflation applied.
                StringResources.data = ResourceDecoder.Decode(97L, manifestResourceStream);
            }
        }
        /// <summary>
        /// Reads a big-endian length prefix of 1, 2 or 4 bytes at offset i, then that many bytes of
        /// UTF-16 text. For example, bytes 0x81 0x04 at i give length (0x01 &lt;&lt; 8) | 0x04 =
        /// 260 bytes, which is 130 characters starting at i + 2.
        /// </summary>
        internal static string Get(int i)
        {
            int num = 0;
            // High bit clear: the single byte is the length, 0 to 127.
            if ((StringResources.data[i] & 128) == 0)
            {
                num = (int)StringResources.data[i];
                // Advances i past the prefix so it points at the first text byte.
                i++;
            }
            else
            {
                // Prefix 10xxxxxx: a two-byte length whose top two bits are dropped, giving at
                // most 16383 bytes.
                if ((StringResources.data[i] & 64) == 0)
                {
                    num = ((int)(StringResources.data[i] & 127) << 8);
                    num |= (int)StringResources.data[i + 1];
                    i += 2;
                }
                else
                {
                    // Prefix 11xxxxxx: a four-byte length; masking with 63 removes the two marker
                    // bits, leaving a 30-bit value.
                    num = (((int)StringResources.data[i] & 63) << 24);
                    num |= ((int)StringResources.data[i + 1] << 16);
                    num |= ((int)StringResources.data[i + 2] << 8);
                    num |= (int)StringResources.data[i + 3];
                    i += 4;
                }
            }
            // A zero length returns an empty string without touching any text bytes.
            if (num < 1)
            {
                return string.Empty;
            }
            // num counts bytes, not characters, because Encoding.Unicode is UTF-16 with two bytes
            // per character; an odd num leaves the last byte as an incomplete character.
            string @string = global::System.Text.Encoding.Unicode.GetString(StringResources.data, i, num);
            // Interning makes repeated calls for the same entry return one shared string instance
            // instead of a new allocation each time.
            return string.Intern(@string);
        }
    }
}

namespace A
{
    /// <summary>
    /// Turns a resource stream into plain bytes according to a flag header. Its two static
    /// MemoryStreams are reused by every call, which is why DecodeLocked takes syncRoot around
    /// DecodeCore.
    /// </summary>
    internal class ResourceDecoder
    {
        /// <summary>
        /// Lock object shared by every DecodeLocked call; it guards decryptBuffer and
        /// inflateBuffer.
        /// </summary>
        private static readonly object syncRoot;
        private static readonly int decryptCapacity;
        private static readonly int inflateCapacity;
        /// <summary>
        /// Receives the DES output; DecodeCore rewinds it to position 0 before each use.
        /// </summary>
        private static readonly MemoryStream decryptBuffer;
        /// <summary>
        /// Receives the inflated output; also rewound to position 0 before each use.
        /// </summary>
        private static readonly MemoryStream inflateBuffer;
        static ResourceDecoder()
        {
            ResourceDecoder.decryptCapacity = int.MaxValue;
            ResourceDecoder.inflateCapacity = int.MinValue;
            // Both buffers start with zero capacity and grow as Write appends to them.
            ResourceDecoder.decryptBuffer = new MemoryStream(0);
            ResourceDecoder.inflateBuffer = new MemoryStream(0);
            ResourceDecoder.syncRoot = new object();
        }

        /// <summary>
        /// Reads the public key token out of the assembly's full display name and returns its eight
        /// bytes in the order they are written there. For example, a name ending in
        /// PublicKeyToken=0123456789abcdef yields 01 23 45 67 89 AB CD EF.
        /// </summary>
        private static byte[] GetPublicKeyToken(global::System.Reflection.Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                // The token is searched for in the usual casing first, then in all-lowercase.
                int num = fullName.IndexOf("PublicKeyToken=");
                if (num < 0)
                {
                    num = fullName.IndexOf("publickeytoken=");
                }
                if (num < 0)
                {
                    return NullByteArray.Value;
                }
                // 15 is the length of the text PublicKeyToken=, so num now points at the first
                // character of the value.
                num += 15;
                // An unsigned assembly's name shows PublicKeyToken=null, so a leading n or N means
                // there is no token.
                if (fullName[num] == 'n' || fullName[num] == 'N')
                {
                    return NullByteArray.Value;
                }
                // Sixteen hex digits encode the eight token bytes.
                string s = fullName.Substring(num, 16);
                long num2 = long.Parse(s, global::System.Globalization.NumberStyles.HexNumber);
                // BitConverter lays out the long in machine byte order; on a little-endian machine
                // the reverse below restores the order written in the name.
                byte[] bytes = BitConverter.GetBytes(num2);
                Array.Reverse(bytes);
                return bytes;
            }
            catch
            {
            }
            // Reached only when something above threw, such as a name too short for the
            // 16-character Substring or digits that are not hex.
            return null;
        }
        /// <summary>
        /// Decodes the resource stream while holding the shared lock.
        /// </summary>
        internal static byte[] DecodeLocked(Stream input)
        {
            byte[] result;
            object lockObject; 
            System.Threading.Monitor.Enter(lockObject = syncRoot);
            try
            {
                result = DecodeCore(97L, input);
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObject);
            }
            return result;
        }
        /// <summary>
        /// Decodes the resource stream, falling back to an unlocked decode when locking is not permitted.
        /// </summary>
        internal static byte[] Decode(long resourceId, Stream input)
        {
            // Prefers the locked path; a host that forbids synchronization raises
            // HostProtectionException, and the stream is then decoded without the lock.
            try
            {
                return ResourceDecoder.DecodeLocked(input);
            }
            catch (global::System.Security.HostProtectionException)
            {
                return ResourceDecoder.DecodeCore(97L, input);
            }
        }

        /// <summary> Decrypts and inflates a resource stream according to its header flags. </summary>
        /// <returns>The decoded bytes.</returns> 
        internal static byte[] DecodeCore(long resourceId, Stream input)
        {
            // stream is the source for the inflate step; after decryption it is switched to the
            // decrypted buffer so inflation works on plaintext.
            Stream stream = input;
            // memoryStream marks which buffer holds the result; it stays at this initial value
            // when neither transform runs.
            MemoryStream memoryStream = NullMemoryStream.Value;
            // The first header byte is stored complemented; ~ undoes that. For example, a stored
            // 0xF5 becomes 0x0A, which sets bits 2 and 8, so the data is decrypted and then
            // inflated.
            ushort num = (ushort)input.ReadByte();
            num = (ushort)~num;
            // Skips header bytes two to four; the header is always four bytes long, whatever the
            // flags say.
            for (int i = 1; i < 4; i++)
            {
                int num2 = input.ReadByte();
            }
            // Bit 2 selects DES: the next 8 bytes are the IV, the next 8 the key, and everything
            // after them is ciphertext.
            if ((num & 2) != 0)
            {
                System.Security.Cryptography.DESCryptoServiceProvider dESCryptoServiceProvider = new System.Security.Cryptography.DESCryptoServiceProvider();
                byte[] key = new byte[8];
                int num3 = input.Read(key, 0, 8);
                dESCryptoServiceProvider.IV = key;
                byte[] key2 = new byte[8];
                int num4 = input.Read(key2, 0, 8);
                // Scans the stored key; when all eight bytes are zero the key is taken from the
                // executing assembly's public key token instead.
                bool flag = true;
                byte[] array = key2;
                int index = 0;
                while (index < array.Length) 
                {
                    byte b = array[index];
                    if (b != 0)
                    {
                        flag = false;
                        break;
                    }
                    index++;
                }
                if (flag)
                {
                    key2 = GetPublicKeyToken(global::System.Reflection.Assembly.GetExecutingAssembly());
                }
                // Assigning the key here comes after the IV is read, because both must be set
                // before CreateDecryptor captures them.
                dESCryptoServiceProvider.Key = key2;
                if (ResourceDecoder.decryptBuffer == null)
                {
                    if (ResourceDecoder.decryptCapacity == 2147483647)
                    {
                        ResourceDecoder.decryptBuffer.Capacity = (int)input.Length;
                    }
                    else
                    {
                        ResourceDecoder.decryptBuffer.Capacity = ResourceDecoder.decryptCapacity;
                    }
                }
                // Rewinding makes this call's output overwrite the buffer from its start.
                ResourceDecoder.decryptBuffer.Position = 0L;
                System.Security.Cryptography.ICryptoTransform cryptoTransform = dESCryptoServiceProvider.CreateDecryptor();
                int inputBlockSize = cryptoTransform.InputBlockSize;
                int outputBlockSize = cryptoTransform.OutputBlockSize;
                byte[] array2 = new byte[cryptoTransform.OutputBlockSize];
                byte[] array3 = new byte[cryptoTransform.InputBlockSize];
                // Normally 20 at this point: the 4-byte header plus the 8-byte IV and the 8-byte
                // key.
                int num5 = (int)input.Position;
                // The strict comparison always leaves the last chunk for TransformFinalBlock. For
                // example, with Length 44 and start 20, the loop decrypts bytes 20 to 27 and 28 to
                // 35, stops at 36 because 44 is not less than 44, and the final call handles bytes
                // 36 to 43.
                while (num5 + inputBlockSize < input.Length)
                {
                    int num6 = input.Read(array3, 0, inputBlockSize);
                    // The decryptor may hold back a block until it sees the next one, so only
                    // count bytes are written rather than a full block.
                    int count = cryptoTransform.TransformBlock(array3, 0, inputBlockSize, array2, 0);
                    ResourceDecoder.decryptBuffer.Write(array2, 0, count);
                    num5 += inputBlockSize;
                }
                // The remaining length is at most one block, because the loop stopped exactly when
                // fewer than a full block plus one byte remained, so it fits in array3.
                int num7 = input.Read(array3, 0, (int)(input.Length - (long)num5));
                // TransformFinalBlock releases any held-back block and removes the cipher padding.
                byte[] array4 = cryptoTransform.TransformFinalBlock(array3, 0, (int)(input.Length - (long)num5));
                ResourceDecoder.decryptBuffer.Write(array4, 0, array4.Length);
                // Rewinding the decrypted buffer lets the inflate step read it from the beginning.
                stream = ResourceDecoder.decryptBuffer;
                stream.Position = 0L;
                memoryStream = ResourceDecoder.decryptBuffer;
            }
            // Bit 8 selects raw deflate inflation of stream, which is either the input after the
            // header or the decrypted buffer.
            if ((num & 8) != 0)
            {
                try
                {
                    if (ResourceDecoder.inflateBuffer == null)
                    {
                        if (ResourceDecoder.inflateCapacity == -2147483648)
                        {
                            ResourceDecoder.inflateBuffer.Capacity = 2 * (int)stream.Length;
                        }
                        else
                        {
                            ResourceDecoder.inflateBuffer.Capacity = ResourceDecoder.inflateCapacity;
                        }
                    }
                    ResourceDecoder.inflateBuffer.Position = 0L;
                    System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream(stream, global::System.IO.Compression.CompressionMode.Decompress);
                    // Reads in 1000-byte chunks and stops at the first read that returns fewer.
                    // For example, 2500 inflated bytes arrive as reads of 1000, 1000 and 500, and
                    // the 500 ends the loop.
                    int num8 = 1000;
                    byte[] buffer = new byte[num8];
                    int num9;
                    do
                    {
                        num9 = deflateStream.Read(buffer, 0, num8);
                        if (num9 > 0)
                        {
                            ResourceDecoder.inflateBuffer.Write(buffer, 0, num9);
                        }
                    }
                    while (num9 >= num8);
                    // Set only after inflation finishes, so a failure leaves memoryStream pointing
                    // at the decrypted buffer or at its initial value.
                    memoryStream = ResourceDecoder.inflateBuffer;
                }
                catch (Exception)
                {
                }
            }
            // ToArray copies the buffer's contents, so the returned array is not affected when a
            // later call reuses the shared buffer.
            if (memoryStream != null)
            {
                return memoryStream.ToArray();
            }
            // With no usable buffer, the rest of the input after the header is returned as it is.
            // The checked cast throws OverflowException if that remainder exceeds int.MaxValue.
            byte[] array5 = new byte[checked((int)(input.Length - input.Position))];
            int num10 = input.Read(array5, 0, (int)array5.Length);
            return array5;
        }
    }
}
namespace A
{
    /// <summary>
    /// Connects to a COM connection point and turns each IConnectionManagerEventSink callback into
    /// a .NET event. The constructor subscribes, Dispose unsubscribes, and the event accessors
    /// update handler lists without locks.
    /// </summary>
    internal class ConnectionManagerEventProvider : IConnectionManagerEventSink, IConnectionManagerEvents, global::System.IDisposable
    {
        /// <summary>
        /// Token from Advise; Unadvise needs exactly this value to remove the subscription.
        /// </summary>
        private int cookie;
        private global::System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint;
        private global::System.Runtime.InteropServices.ComTypes.IConnectionPointContainer container;
        /// <summary>
        /// One delegate field per event; the On methods read them and the event accessors replace
        /// them atomically.
        /// </summary>
        private global::System.EventHandler currentConnectionChanged;
        private ConnectionEventHandler connectionInserted;
        private ConnectionEventHandler connectionRemoved;
        private ConnectionEventHandler connectionDisposed;
        private DeviceEventHandler unsupportDeviceInserted;
        private DeviceEventHandler unsupportDeviceRemoved;
        /// <summary>
        /// The container must offer a connection point for the sink interface; FindConnectionPoint
        /// reports failure through COM as an exception, and Advise then registers this object as
        /// the receiver.
        /// </summary>
        public ConnectionManagerEventProvider(global::System.Runtime.InteropServices.ComTypes.IConnectionPointContainer container)
        {
            this.container = container;
            // Type.GUID returns the Guid attribute of IConnectionManagerEventSink, which is the
            // interface ID the connection point is looked up by.
            global::System.Guid iid = global::System.Type.GetTypeFromHandle(EventSinkType.GetHandle()).GUID;
            this.container.FindConnectionPoint(ref iid, out this.connectionPoint);
            this.connectionPoint.Advise(this, out this.cookie);
        }
        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~ConnectionManagerEventProvider()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Both the Dispose and the finalizer paths take the same steps; locking on this stops two
        /// concurrent disposals from calling Unadvise on the same cookie together.
        /// </summary>
        private void Dispose(bool disposing)
        {
            global::System.Threading.Monitor.Enter(this);
            try
            {
                // When connectionPoint is null there is nothing to unadvise or release.
                if (this.connectionPoint != null)
                {
                    this.connectionPoint.Unadvise(this.cookie);
                    // Drops this runtime callable wrapper's reference to the COM connection point.
                    int num = global::System.Runtime.InteropServices.Marshal.ReleaseComObject(this.connectionPoint);
                    // Replaced after release so later code does not use the released wrapper.
                    this.connectionPoint = NullConnectionPoint.Value;
                }
            }
            catch (global::System.Exception)
            {
            }
            finally
            {
                // Releasing in finally keeps the lock from being held when Unadvise or
                // ReleaseComObject throws, because the catch above swallows any exception.
                global::System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Each sink method only forwards to its On method, so the COM callback and a call from
        /// managed code raise the event the same way.
        /// </summary>
        void IConnectionManagerEventSink.CurrentConnectionChanged(object sender, global::System.EventArgs e)
        {
            this.OnCurrentConnectionChanged(sender, e);
        }
        void IConnectionManagerEventSink.ConnectionInserted(IDeviceConnection connection)
        {
            this.OnConnectionInserted(connection);
        }
        void IConnectionManagerEventSink.ConnectionRemoved(IDeviceConnection connection)
        {
            this.OnConnectionRemoved(connection);
        }
        void IConnectionManagerEventSink.ConnectionDisposed(IDeviceConnection connection)
        {
            this.OnConnectionDisposed(connection);
        }
        void IConnectionManagerEventSink.UnsupportDeviceInserted(IDeviceInfo deviceInfo)
        {
            this.OnUnsupportDeviceInserted(deviceInfo);
        }
        void IConnectionManagerEventSink.UnsupportDeviceRemoved(IDeviceInfo deviceInfo)
        {
            this.OnUnsupportDeviceRemoved(deviceInfo);
        }
        protected void OnCurrentConnectionChanged(object sender, global::System.EventArgs e)
        {
            // Copying the field to a local first means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            global::System.EventHandler eventHandler = this.currentConnectionChanged;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }
        protected void OnConnectionInserted(IDeviceConnection connection)
        {
            // Same snapshot pattern as OnCurrentConnectionChanged; the handler runs on whatever
            // thread the sink callback arrived on.
            ConnectionEventHandler handler = this.connectionInserted;
            if (handler != null)
            {
                handler(connection);
            }
        }
        protected void OnConnectionRemoved(IDeviceConnection connection)
        {
            ConnectionEventHandler handler = this.connectionRemoved;
            if (handler != null)
            {
                handler(connection);
            }
        }
        protected void OnConnectionDisposed(IDeviceConnection connection)
        {
            ConnectionEventHandler handler = this.connectionDisposed;
            if (handler != null)
            {
                handler(connection);
            }
        }
        protected void OnUnsupportDeviceInserted(IDeviceInfo deviceInfo)
        {
            DeviceEventHandler handler = this.unsupportDeviceInserted;
            if (handler != null)
            {
                handler(deviceInfo);
            }
        }
        protected void OnUnsupportDeviceRemoved(IDeviceInfo deviceInfo)
        {
            DeviceEventHandler handler = this.unsupportDeviceRemoved;
            if (handler != null)
            {
                handler(deviceInfo);
            }
        }
        /// <summary>
        /// Adds and removes handlers without a lock: the new delegate is written only if the field
        /// still equals the snapshot, and otherwise the loop retries with the value CompareExchange
        /// returned. For example, when two threads add at once, one succeeds and the other sees a
        /// changed field and combines again onto it.
        /// </summary>
        public event global::System.EventHandler CurrentConnectionChanged
        {
            add
            {
                global::System.EventHandler eventHandler = this.currentConnectionChanged;
                global::System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    // Delegate.Combine returns its other argument when one side is null, so the
                    // first subscriber becomes the whole list.
                    eventHandler = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler>(ref this.currentConnectionChanged, EventHandlerConverter.Convert(global::System.Delegate.Combine(eventHandler2, value)), eventHandler);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                global::System.EventHandler eventHandler = this.currentConnectionChanged;
                global::System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    // Delegate.Remove returns null once the last handler is removed, which the On
                    // method then treats as having no subscribers.
                    eventHandler = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler>(ref this.currentConnectionChanged, EventHandlerConverter.Convert(global::System.Delegate.Remove(eventHandler2, value)), eventHandler);
                }
                while (eventHandler != eventHandler2);
            }
        }
        /// <summary>
        /// Same compare-and-swap loop as CurrentConnectionChanged, but for the connectionInserted
        /// field.
        /// </summary>
        public event ConnectionEventHandler ConnectionInserted
        {
            add
            {
                ConnectionEventHandler handler = this.connectionInserted;
                ConnectionEventHandler handler2;
                do
                {
                    handler2 = handler;
                    handler = global::System.Threading.Interlocked.CompareExchange<ConnectionEventHandler>(ref this.connectionInserted, ConnectionEventHandlerConverter.Convert(global::System.Delegate.Combine(handler2, value)), handler);
                }
                while (handler != handler2);
            }
            remove
            {
                ConnectionEventHandler handler = this.connectionInserted;
                ConnectionEventHandler handler2;
                do
                {
                    handler2 = handler;
                    handler = global::System.Threading.Interlocked.CompareExchange<ConnectionEventHandler>(ref this.connectionInserted, ConnectionEventHandlerConverter.Convert(global::System.Delegate.Remove(handler2, value)), handler);
                }
                while (handler != handler2);
            }
        }
        /// <summary>
        /// Same compare-and-swap loop, for connectionRemoved.
        /// </summary>
        public event ConnectionEventHandler ConnectionRemoved
        {
            add
            {
                ConnectionEventHandler handler = this.connectionRemoved;
                ConnectionEventHandler handler2;
                do
                {
                    handler2 = handler;
                    handler = global::System.Threading.Interlocked.CompareExchange<ConnectionEventHandler>(ref this.connectionRemoved, ConnectionEventHandlerConverter.Convert(global::System.Delegate.Combine(handler2, value)), handler);
                }
                while (handler != handler2);
            }
            remove
            {
                ConnectionEventHandler handler = this.connectionRemoved;
                ConnectionEventHandler handler2;
                do
                {
                    handler2 = handler;
                    handler = global::System.Threading.Interlocked.CompareExchange<ConnectionEventHandler>(ref this.connectionRemoved, ConnectionEventHandlerConverter.Convert(global::System.Delegate.Remove(handler2, value)), handler);
                }
                while (handler != handler2);
            }
        }
        /// <summary>
        /// Same compare-and-swap loop, for connectionDisposed.
        /// </summary>
        public event ConnectionEventHandler ConnectionDisposed
        {
            add
            {
                ConnectionEventHandler handler = this.connectionDisposed;
                ConnectionEventHandler handler2;
                do
                {
                    handler2 = handler;
                    handler = global::System.Threading.Interlocked.CompareExchange<ConnectionEventHandler>(ref this.connectionDisposed, ConnectionEventHandlerConverter.Convert(global::System.Delegate.Combine(handler2, value)), handler);
                }
                while (handler != handler2);
            }
            remove
            {
                ConnectionEventHandler handler = this.connectionDisposed;
                ConnectionEventHandler handler2;
                do
                {
                    handler2 = handler;
                    handler = global::System.Threading.Interlocked.CompareExchange<ConnectionEventHandler>(ref this.connectionDisposed, ConnectionEventHandlerConverter.Convert(global::System.Delegate.Remove(handler2, value)), handler);
                }
                while (handler != handler2);
            }
        }
        /// <summary>
        /// Same compare-and-swap loop, for unsupportDeviceInserted, using
        /// DeviceEventHandlerConverter for the cast.
        /// </summary>
        public event DeviceEventHandler UnsupportDeviceInserted
        {
            add
            {
                DeviceEventHandler handler = this.unsupportDeviceInserted;
                DeviceEventHandler handler2;
                do
                {
                    handler2 = handler;
                    handler = global::System.Threading.Interlocked.CompareExchange<DeviceEventHandler>(ref this.unsupportDeviceInserted, DeviceEventHandlerConverter.Convert(global::System.Delegate.Combine(handler2, value)), handler);
                }
                while (handler != handler2);
            }
            remove
            {
                DeviceEventHandler handler = this.unsupportDeviceInserted;
                DeviceEventHandler handler2;
                do
                {
                    handler2 = handler;
                    handler = global::System.Threading.Interlocked.CompareExchange<DeviceEventHandler>(ref this.unsupportDeviceInserted, DeviceEventHandlerConverter.Convert(global::System.Delegate.Remove(handler2, value)), handler);
                }
                while (handler != handler2);
            }
        }
        /// <summary>
        /// Same compare-and-swap loop, for unsupportDeviceRemoved.
        /// </summary>
        public event DeviceEventHandler UnsupportDeviceRemoved
        {
            add
            {
                DeviceEventHandler handler = this.unsupportDeviceRemoved;
                DeviceEventHandler handler2;
                do
                {
                    handler2 = handler;
                    handler = global::System.Threading.Interlocked.CompareExchange<DeviceEventHandler>(ref this.unsupportDeviceRemoved, DeviceEventHandlerConverter.Convert(global::System.Delegate.Combine(handler2, value)), handler);
                }
                while (handler != handler2);
            }
            remove
            {
                DeviceEventHandler handler = this.unsupportDeviceRemoved;
                DeviceEventHandler handler2;
                do
                {
                    handler2 = handler;
                    handler = global::System.Threading.Interlocked.CompareExchange<DeviceEventHandler>(ref this.unsupportDeviceRemoved, DeviceEventHandlerConverter.Convert(global::System.Delegate.Remove(handler2, value)), handler);
                }
                while (handler != handler2);
            }
        }
    }
}

namespace A
{
    /// <summary>
    /// Derives from CancelEventArgs, so a ModeChanging handler can set Cancel; the requested mode
    /// is fixed at construction.
    /// </summary>
    public class ConnectionModeChangingEventArgs : global::System.ComponentModel.CancelEventArgs
    {
        private ConnectionMode mode;
        public ConnectionModeChangingEventArgs(ConnectionMode mode)
        {
            this.mode = mode;
        }
        public ConnectionMode Mode
        {
            get
            {
                return this.mode;
            }
        }
    }
    /// <summary>
    /// Unlike Task and Reason, State has a setter, so a handler can overwrite the state carried by
    /// this instance.
    /// </summary>
    public class ConnectionStateChangedEventArgs : global::System.EventArgs
    {
        private global::ZALRELIN.Device.IAsyncTaskExecution task;
        private ConnectionState state;
        private ConnectReason reason;
        public ConnectionStateChangedEventArgs(global::ZALRELIN.Device.IAsyncTaskExecution task, ConnectionState state, ConnectReason reason)
        {
            this.task = task;
            this.state = state;
            this.reason = reason;
        }
        public global::ZALRELIN.Device.IAsyncTaskExecution Task
        {
            get
            {
                return this.task;
            }
        }
        public ConnectReason Reason
        {
            get
            {
                return this.reason;
            }
        }
        public ConnectionState State
        {
            get
            {
                return this.state;
            }
            set
            {
                this.state = value;
            }
        }
    }
    /// <summary>
    /// All three values are fixed at construction; Succeeded tells the outcome apart from the State
    /// value.
    /// </summary>
    public class ConnectionStatusEventArgs : global::System.EventArgs
    {
        private global::ZALRELIN.Device.IAsyncTaskExecution task;
        private ConnectionState state;
        private bool succeeded;
        public ConnectionStatusEventArgs(global::ZALRELIN.Device.IAsyncTaskExecution task, ConnectionState state, bool succeeded)
        {
            this.task = task;
            this.state = state;
            this.succeeded = succeeded;
        }
        public global::ZALRELIN.Device.IAsyncTaskExecution Task
        {
            get
            {
                return this.task;
            }
        }
        public ConnectionState State
        {
            get
            {
                return this.state;
            }
        }
        public bool Succeeded
        {
            get
            {
                return this.succeeded;
            }
        }
    }
    /// <summary>
    /// A cancelable step notice; a StepStarting handler can set Cancel, and the title, step and
    /// description are read-only.
    /// </summary>
    public class ConnectionStepEventArgs : global::System.ComponentModel.CancelEventArgs
    {
        private global::ZALRELIN.Device.IAsyncTask task;
        private string title;
        private global::ZALRELIN.Device.ConnectionStep step;
        private string description;
        public ConnectionStepEventArgs(global::ZALRELIN.Device.IAsyncTask task, string title, global::ZALRELIN.Device.ConnectionStep step, string description)
        {
            this.task = task;
            this.title = title;
            this.step = step;
            this.description = description;
        }
        public global::ZALRELIN.Device.IAsyncTask Task
        {
            get
            {
                return this.task;
            }
        }
        public string Title
        {
            get
            {
                return this.title;
            }
        }
        public global::ZALRELIN.Device.ConnectionStep Step
        {
            get
            {
                return this.step;
            }
        }
        public string Description
        {
            get
            {
                return this.description;
            }
        }
    }
    /// <summary>
    /// Casts the object that Delegate.Combine and Delegate.Remove return back to the event's
    /// delegate type; null passes through, and any other type throws InvalidCastException.
    /// </summary>
    internal sealed class DeviceEventHandlerConverter
    {
        internal static DeviceEventHandler Convert(object value)
        {
            return (DeviceEventHandler)value;
        }
    }
    /// <summary>
    /// Same cast for ConnectionEventHandler, used by the three connection event accessors.
    /// </summary>
    internal sealed class ConnectionEventHandlerConverter
    {
        internal static ConnectionEventHandler Convert(object value)
        {
            return (ConnectionEventHandler)value;
        }
    }
    /// <summary>
    /// Same cast for System.EventHandler, used by the CurrentConnectionChanged accessors.
    /// </summary>
    internal sealed class EventHandlerConverter
    {
        internal static global::System.EventHandler Convert(object value)
        {
            return (global::System.EventHandler)value;
        }
    }
    /// <summary>
    /// Supplies the type handle whose GUID the event provider's constructor looks up on the
    /// connection point container.
    /// </summary>
    internal sealed class EventSinkType
    {
        internal static global::System.RuntimeTypeHandle GetHandle()
        {
            return typeof(IConnectionManagerEventSink).TypeHandle;
        }
    }
    /// <summary>
    /// Allocates a zeroed array of count bytes; a negative count throws OverflowException.
    /// </summary>
    internal sealed class ByteArrayFactory
    {
        internal static byte[] Create(int count)
        {
            return new byte[count];
        }
    }
    /// <summary>
    /// Returns the array length as a native-sized unsigned integer; a null buffer throws
    /// NullReferenceException.
    /// </summary>
    internal sealed class ByteArrayLength
    {
        internal static nuint Get(byte[] buffer)
        {
            return (nuint)buffer.Length;
        }
    }


    /// <summary> Delegate for triggering events on connection change. </summary>
    public delegate void ConnectionEventHandler(IDeviceConnection connection);
    /// <summary>
    /// Values are not sequential and Normal is not zero, so a default(RebootTarget) is 0 and is
    /// none of these members.
    /// </summary>
    public enum RebootTarget
    {
        Normal = 8,
        Recovery = 1,
        Download = 3,
        Bootloader = 4,
        PowerOff = 5,
    }
}
namespace A
{
    /// <summary> Delegates for triggering events related to device. </summary>
    public delegate void DeviceEventHandler(IDeviceInfo deviceInfo);
    /// <summary>
    /// There is no member for 0 or 2, so a default ConnectReason is undefined.
    /// </summary>
    public enum ConnectReason
    {
        Plugged = 1,
        Retry = 3,
        Manual = 4,
    }

    /// <summary> Delegate that resolves the connection for a device. </summary>
    public delegate void DeviceConnectionResolver(IDeviceInfo deviceInfo, ref IDeviceConnection connection);
}
namespace A
{
    /// <summary>
    /// Bit flags: All is 15, every bit, while Default is 13, which is Read, Install and Backup
    /// without Write.
    /// </summary>
    [global::System.Flags]
    public enum ConnectionCapabilities
    {
        None = 0,
        Read = 1,
        Write = 2,
        Install = 4,
        Backup = 8,
        All = 15,
        Default = 13,
    }
    /// <summary> Delegates for connection mode change event handler. </summary>
    public delegate void ConnectionModeChangingEventHandler(object sender, ConnectionModeChangingEventArgs e);

    /// <summary> USB device node information. </summary>
    public interface IUsbDeviceNode
    {
        string InstanceId
        {
            get;
        }
        string Description
        {
            get;
        }
        string FriendlyName
        {
            get;
        }
        string Manufacturer
        {
            get;
        }
        string ClassName
        {
            get;
        }
        string Service
        {
            get;
        }
        string DriverKey
        {
            get;
        }
        string LocationInformation
        {
            get;
        }
        string LocationPath
        {
            get;
        }
        string SerialNumber
        {
            get;
        }
        string Enumerator
        {
            get;
        }
        global::System.Guid ClassGuid
        {
            get;
        }
        int VendorId
        {
            get;
        }
        int ProductId
        {
            get;
        }
        string DevicePath
        {
            get;
        }
        int Revision
        {
            get;
        }
        int InterfaceNumber
        {
            get;
        }
        string[] HardwareIds
        {
            get;
        }
        int Address
        {
            get;
        }
        int PortNumber
        {
            get;
        }
        IUsbDeviceNode Parent
        {
            get;
        }
        string HubPath
        {
            get;
        }
        string DriverVersion
        {
            get;
        }
        int ProblemCode
        {
            get;
        }
        global::System.IO.DriveInfo[] Drives
        {
            get;
        }
        global::System.IO.DriveInfo[] RemovableDrives
        {
            get;
        }
        global::ZALRELIN.Device.DeviceNodeStatus Status
        {
            get;
        }
        bool IsPresent
        {
            get;
        }
        UsbDeviceNodeFlags Flags
        {
            get;
        }
        IUsbDeviceNodeCollection Children
        {
            get;
        }
        /// <summary>
        /// The flag says whether a refresh also reaches the Children nodes.
        /// </summary>
        void Refresh(bool recursive);
        global::ZALRELIN.Device.IAsyncTask Execute(DeviceNodeAction action);
        bool Reset(PortResetKind kind);
        /// <summary>
        /// The Matches overloads take progressively fewer hardware identifiers; TryGetHardwareInfo
        /// on IDeviceInfo returns the same four values in the same order.
        /// </summary>
        bool Matches(global::System.Guid classGuid, int vendorId, int productId, int revision);
        bool Matches(int vendorId, int productId, int revision);
        bool Matches(int vendorId, int productId);
        bool Matches(int vendorId);
        bool Matches(string instanceId);
        bool Matches(global::System.Guid classGuid);
        bool Eject();
        bool HasHardwareId(string hardwareId);
        UsbConnectionStatus ConnectionStatus
        {
            get;
        }
        UsbDeviceSpeed Speed
        {
            get;
        }
    }

    /// <summary> Collection of USB device nodes. </summary>
    public interface IUsbDeviceNodeCollection : global::System.Collections.ICollection, global::System.Collections.IEnumerable
    {
        /// <summary>
        /// Each Find overload takes a recursive flag that says whether the search goes below the
        /// direct entries.
        /// </summary>
        IUsbDeviceNode Find(string instanceId, bool recursive);
        IUsbDeviceNode Find(int vendorId, int productId, int revision, bool recursive);
        IUsbDeviceNode Find(global::System.Guid classGuid, bool recursive);
        IUsbDeviceNode Find(global::System.Guid classGuid, int vendorId, int productId, int revision, bool recursive);
        IUsbDeviceNode this[int index]
        {
            get;
        }
    }
    /// <summary>
    /// Normal and Default share the value 1, so converting 1 to text yields either name; Full is 3,
    /// the sum of Normal and Debug, though the enum is not marked Flags.
    /// </summary>
    public enum ConnectionMode
    {
        None = 0,
        Normal = 1,
        Default = 1,
        Debug = 2,
        Full = 3,
    }
    /// <summary>
    /// Rescan is 3, which sits between Disable and Restart numerically even though it is declared
    /// last.
    /// </summary>
    public enum DeviceNodeAction
    {
        Enable = 1,
        Disable = 2,
        Restart = 4,
        Remove = 5,
        Rescan = 3,
    }
    /// <summary> Delegates for connection state change event handler. </summary>
    public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionStateChangedEventArgs e);
    /// <summary>
    /// The codes are sparse and not in declaration order, so they must be matched by value rather
    /// than by position.
    /// </summary>
    internal enum DeviceProblem
    {
        NotConfigured = 1,
        NeedRestart = 14,
        Reinstall = 18,
        WillBeRemoved = 21,
        Disabled = 22,
        DeviceNotThere = 24,
        FailedInstall = 28,
        DriverFailedPriorUnload = 38,
        DriverFailedLoad = 39,
        HeldForEject = 47,
        FailedStart = 10,
        WaitingOnDependency = 51,
        UnsignedDriver = 52,
    }
    /// <summary>
    /// Flag values are single bits spread over a wide range, so any combination is stored as one
    /// int and tested with bitwise AND.
    /// </summary>
    [global::System.Flags]
    public enum UsbDeviceNodeFlags
    {
        None = 0,
        DriverLoaded = 2,
        Liar = 256,
        HasProblem = 1024,
        Disableable = 8192,
        Removable = 16384,
        WillBeRemoved = 262144,
    }
}
namespace A
{
    /// <summary>
    /// Unknown is -1, outside the range that starts at 0 for NoDeviceConnected.
    /// </summary>
    public enum UsbConnectionStatus
    {
        Unknown = -1,
        NoDeviceConnected = 0,
        DeviceConnected = 1,
        DeviceFailedEnumeration = 2,
        DeviceGeneralFailure = 3,
        DeviceCausedOvercurrent = 4,
        DeviceNotEnoughPower = 5,
        DeviceNotEnoughBandwidth = 6,
        DeviceHubNestedTooDeeply = 7,
        DeviceInLegacyHub = 8,
        DeviceEnumerating = 9,
        DeviceReset = 10,
    }
    /// <summary> Delegates for connection status event handler. </summary>
    public delegate void ConnectionStatusEventHandler(object sender, ConnectionStatusEventArgs e);
    /// <summary>
    /// Unknown is -1 so that Low can be 0.
    /// </summary>
    public enum UsbDeviceSpeed
    {
        Unknown = -1,
        Low = 0,
        Full = 1,
        High = 2,
        Super = 3,
    }
    /// <summary>
    /// Soft is 0, so a default PortResetKind requests a soft reset.
    /// </summary>
    public enum PortResetKind
    {
        Soft = 0,
        Hard = 1,
    }
    /// <summary> Delegates for connection step event handler. </summary>
    public delegate void ConnectionStepEventHandler(object sender, ConnectionStepEventArgs e);

    /// <summary> Interface to control device. </summary>
    public interface IDeviceInfo : IDeviceIdentity
    {
        bool IsSupported
        {
            get;
        }
        /// <summary>
        /// XmlIgnore keeps XmlSerializer from writing or reading this property; the same applies to
        /// DriverInstallState and NodeStatus below.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        IUsbDeviceNode DeviceNode
        {
            get;
        }
        [global::System.Xml.Serialization.XmlIgnore]
        global::ZALRELIN.Device.DeviceDriverInstallState DriverInstallState
        {
            get;
            set;
        }
        IUsbDeviceNode FindDeviceNode();
        [global::System.Xml.Serialization.XmlIgnore]
        global::ZALRELIN.Device.DeviceNodeStatus NodeStatus
        {
            get;
        }
        bool IsDriverInstalled();
        /// <summary>
        /// Returns false when the values are not available; the out parameters are in the order
        /// that Matches(Guid, int, int, int) expects.
        /// </summary>
        bool TryGetHardwareInfo(out global::System.Guid classGuid, out int vendorId, out int productId, out int revision);
        void SetInstanceId(string instanceId);
        void Release();
        ulong Handle
        {
            get;
            set;
        }
    }

    /// <summary> Interface for a device found during a search. </summary>
    public interface IDeviceCandidate
    {
        string Address
        {
            get;
        }
        DevicePlatform Platform
        {
            get;
        }
        ConnectionType ConnectionType
        {
            get;
        }
        bool Matches(IDeviceConnection connection);
        IDeviceConnection CreateConnection();
    }
    /// <summary>
    /// None and Default are both 0, so either name means no options; Force is the only bit.
    /// </summary>
    [global::System.Flags]
    public enum ConnectOptions
    {
        None = 0,
        Default = 0,
        Force = 1,
    }
    /// <summary> Delegates for asynchronous device search event handler. </summary>
    public delegate void DeviceSearchCompletedHandler(global::ZALRELIN.Device.IAsyncTaskExecution parentTask, global::System.Collections.Generic.IList<IDeviceCandidate> list);
    /// <summary> Delegate for probing a device at an address. </summary>
    public delegate global::ZALRELIN.Device.IAsyncTaskControl ConnectionProbeHandler(DevicePlatform osplatform, string address, string argument2, global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
    /// <summary>
    /// Other is 100, which leaves room between Player and Other.
    /// </summary>
    public enum DeviceCategory
    {
        Unknown = 0,
        Phone = 1,
        Tablet = 2,
        Player = 3,
        Other = 100,
    }

    /// <summary> Target device management interface. </summary>
    public interface IDeviceConnection : global::System.IDisposable, global::System.IServiceProvider, global::System.ComponentModel.Design.IServiceContainer, IDeviceConnectionEvents, IRefreshable, IServiceState
    {
        ConnectionType ConnectionType
        {
            get;
        }
        ConnectionState State
        {
            get;
        }
        ConnectionPhase Phase
        {
            get;
            set;
        }
        bool IsConnected
        {
            get;
        }
        bool IsBusy
        {
            get;
        }
        bool IsWireless
        {
            get;
        }
        IDeviceIdentity Device
        {
            get;
        }
        global::System.DateTime ConnectedTime
        {
            get;
        }
        /// <summary>
        /// Returns ConnectionCapabilities bits; callers test single bits rather than comparing with
        /// All.
        /// </summary>
        ConnectionCapabilities GetCapabilities();
        global::ZALRELIN.Device.IAsyncTask Connect(ConnectReason reason, nint owner, ConnectOptions options, global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        void Disconnect();
        global::ZALRELIN.Device.IAsyncTask Reboot(RebootTarget target, ConnectOptions options, global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        global::ZALRELIN.Device.IAsyncTask Authorize(global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        global::ZALRELIN.Device.IAsyncTask Unlock(global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        global::ZALRELIN.Device.IAsyncTask Reset(PortResetKind kind, global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        global::ZALRELIN.Device.IAsyncTask SwitchMode(ConnectionMode mode, global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        global::ZALRELIN.Device.IAsyncTask ConnectWireless(global::System.Net.IPEndPoint endPoint, global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        global::ZALRELIN.Device.IAsyncTask InstallDaemon(global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
    }
    /// <summary>
    /// The exception constructors store these codes: NotFound 2 for DeviceNotFoundException,
    /// OutOfRange 3, FileNotFound 4, PathNotFound 5, DirectoryNotFound 6 and OperationFailed 7.
    /// </summary>
    public enum DeviceErrorReason
    {
        None = 0,
        Unknown = 1,
        NotFound = 2,
        OutOfRange = 3,
        FileNotFound = 4,
        PathNotFound = 5,
        DirectoryNotFound = 6,
        OperationFailed = 7,
    }

    /// <summary> Interface for refreshing connection information. </summary>
    public interface IRefreshable
    {
        bool IsRefreshing
        {
            get;
        }
        /// <summary>
        /// Optional values are taken from the declaration the caller compiles against, so calls
        /// through IRefreshable use AllExceptNested, 63, which excludes Session and Connection.
        /// </summary>
        void Refresh(InfoFields fields = InfoFields.AllExceptNested);
        /// <summary>
        /// Also an optional parameter; callers through this interface get force true unless they
        /// pass false.
        /// </summary>
        bool RefreshState(bool force = true);
        bool HasInfo(InfoFields fields);
        event global::System.EventHandler Refreshed;
    }

    /// <summary> Device identity information. </summary>
    public interface IDeviceIdentity
    {
        string Id
        {
            get;
        }
        string Manufacturer
        {
            get;
        }
        string Model
        {
            get;
        }
        string Name
        {
            get;
            set;
        }
        string ProductType
        {
            get;
        }
        string OSVersionText
        {
            get;
        }
        string DisplayName
        {
            get;
            set;
        }
        string Alias
        {
            get;
            set;
        }
        string Brand
        {
            get;
            set;
        }
        string Description
        {
            get;
            set;
        }
        DevicePlatform Platform
        {
            get;
        }
        global::System.Version OSVersion
        {
            get;
        }
        string Imei
        {
            get;
            set;
        }
        string PhoneNumber
        {
            get;
            set;
        }
        string BuildNumber
        {
            get;
        }
        string[] Addresses
        {
            get;
        }
        bool IsUnknown
        {
            get;
        }
        bool IsRooted
        {
            get;
        }
        bool IsLocked
        {
            get;
        }
        DeviceMode Mode
        {
            get;
            set;
        }
        event global::System.EventHandler Changed;
        global::ZALRELIN.Device.IAsyncTask LoadDetails(global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
    }
    /// <summary>
    /// Bit flags: AllExceptNested is 63, the six bits up to Power; Common adds Session for 127;
    /// ConnectionAndSession is 64 + 128 = 192; All is 255.
    /// </summary>
    [global::System.Flags]
    public enum InfoFields
    {
        None = 0,
        DeviceManager = 1,
        Checksum = 2,
        Ext1 = 4,
        Ext2 = 8,
        Cid = 16,
        Power = 32,
        ConnectionAndSession = 192,
        Session = 64,
        Connection = 128,
        AllExceptNested = 63,
        All = 255,
        Common = 127,
    }
    /// <summary>
    /// Provides the value the event provider assigns to connectionPoint after releasing it.
    /// </summary>
    internal sealed class NullConnectionPoint
    {
        internal static global::System.Runtime.InteropServices.ComTypes.IConnectionPoint Value;
    }
    /// <summary>
    /// AllPhones is 63, Android through MTK, and leaves out Backup 64 and iPod 128.
    /// </summary>
    [global::System.Flags]
    public enum DevicePlatform
    {
        /// <summary> All phone platforms. </summary>
        AllPhones = 63,
        /// <summary> Unknown platform. </summary>
        Unknown = 0,
        /// <summary> Specifies the OS system name <b>Android</b>. </summary>
        Android = 1,
        /// <summary> Specifies the OS system name <b>iOS</b>. </summary>
        iOS = 2,
        /// <summary> Specifies the OS system name <b>Symbian</b>. </summary>
        Symbian = 4,
        /// <summary> Specifies the OS system name <b>Windows</b>. </summary>
        Windows = 8,
        /// <summary> Specifies the OS system name <b>BlackBerry</b>. </summary>
        BlackBerry = 16,
        /// <summary> Specifies the OS system name <b>MTK</b>. </summary>
        MTK = 32,
        /// <summary> Specifies the data form name <b>backup</b>. </summary>
        Backup = 64,
        /// <summary> Specifies the OS system name <b>iPod</b>. </summary>
        iPod = 128,
        /// <summary> Android, iOS, Symbian, Windows and iPod. </summary>
        Supported = 143,
    }

    /// <summary> Interface for getting service status. </summary>
    public interface IServiceState
    {
        bool IsServiceRunning
        {
            get;
        }
        void StopService();
        bool StartService();
        event global::System.EventHandler ServiceStateChanged;
    }
    /// <summary>
    /// Unknown is -1, so Normal is the default value 0.
    /// </summary>
    public enum DeviceMode
    {
        Unknown = -1,
        Normal = 0,
        Recovery = 1,
        Download = 2,
        DFU = 3,
        Bootloader = 4,
    }

    /// <summary> Events raised by a device connection. </summary>
    public interface IDeviceConnectionEvents
    {
        event ConnectionStatusEventHandler StatusChanging;
        event ConnectionStatusEventHandler StatusChanged;
        event ConnectionStepEventHandler StepStarting;
        event global::System.EventHandler Connected;
        event global::System.EventHandler Disconnected;
        event ConnectionStateChangedEventHandler StateChanged;
        event ConnectionModeChangingEventHandler ModeChanging;
        event global::System.EventHandler Authorized;
        event global::System.EventHandler Unlocked;
        event global::System.EventHandler DriverInstalled;
        event global::System.EventHandler Released;
    }
    /// <summary>
    /// Provides the initial value of DecodeCore's result buffer when neither transform runs.
    /// </summary>
    internal sealed class NullMemoryStream
    {
        internal static global::System.IO.MemoryStream Value;
    }
    /// <summary> Manages the device connections. </summary>
    [global::System.Runtime.InteropServices.ComVisible(true)]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [global::System.Runtime.InteropServices.Guid("0772B6F2-0DAC-4615-8406-A437E5775E3F")]
    public interface IConnectionManager : IConnectionManagerEvents
    {
        /// <summary>
        /// Connections are exposed through IConnectionCollection, which adds an index to
        /// ICollection of IDeviceConnection.
        /// </summary>
        IConnectionCollection Connections
        {
            get;
        }
        IDeviceConnection CurrentConnection
        {
            get;
            set;
        }
        bool IsMonitoring
        {
            get;
        }
        global::ZALRELIN.Device.IAsyncTask StartMonitoring(bool includeWireless, global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        global::ZALRELIN.Device.IAsyncTask StopMonitoring(global::ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        /// <summary>
        /// Takes the window as a HandleRef, which keeps the owning object alive for the length of
        /// the call.
        /// </summary>
        bool RegisterWindow(global::System.Runtime.InteropServices.HandleRef window);
        /// <summary>
        /// Takes a raw message id and its two pointer-sized parameters, in the shape of a window
        /// procedure's arguments.
        /// </summary>
        void ProcessMessage(int message, nint wParam, nint lParam);
    }
    /// <summary> Interface for device connections. </summary>
    public interface IDeviceInfoConnection : IDeviceConnection, global::System.IDisposable, global::System.IServiceProvider, global::System.ComponentModel.Design.IServiceContainer, IDeviceConnectionEvents, IRefreshable, IServiceState
    {
        global::ZALRELIN.Device.IAsyncTask InstallDriver(bool force);
        /// <summary>
        /// The new modifier hides IDeviceConnection.Device and narrows its type to IDeviceInfo for
        /// this interface.
        /// </summary>
        new IDeviceInfo Device
        {
            get;
        }
    }

    /// <summary> Interface for device connection events. </summary>
    [global::System.Runtime.InteropServices.ComEventInterface(typeof(IConnectionManagerEventSink), typeof(ConnectionManagerEventProvider))]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [global::System.Runtime.InteropServices.Guid("7CF4DF7E-9F2D-43AF-A189-A00849EC4E00")]
    [global::System.Runtime.InteropServices.ComVisible(true)]
    public interface IConnectionManagerEvents
    {
        /// <summary>
        /// The ComEventInterface attribute above pairs this interface with
        /// IConnectionManagerEventSink and ConnectionManagerEventProvider, so COM interop routes
        /// subscriptions to these events through that provider.
        /// </summary>
        event global::System.EventHandler CurrentConnectionChanged;
        event ConnectionEventHandler ConnectionInserted;
        event ConnectionEventHandler ConnectionRemoved;
        event ConnectionEventHandler ConnectionDisposed;
        event DeviceEventHandler UnsupportDeviceInserted;
        event DeviceEventHandler UnsupportDeviceRemoved;
    }
    /// <summary>
    /// Has only Start and Stop, with no query for whether it is running.
    /// </summary>
    internal interface IDeviceWatcher
    {
        void Start();
        void Stop();
    }

    /// <summary> Interface for receiving connection manager events. </summary>
    [global::System.Runtime.InteropServices.ComVisible(true)]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [global::System.Runtime.InteropServices.Guid("B119DC70-9FD5-4A25-A84A-0CB3C5A2B371")]
    public interface IConnectionManagerEventSink
    {
        /// <summary>
        /// Each method has the same parameters as the delegate of the matching event on
        /// IConnectionManagerEvents, so the provider can forward arguments unchanged.
        /// </summary>
        void CurrentConnectionChanged(object sender, global::System.EventArgs e);
        void ConnectionInserted(IDeviceConnection connection);
        void ConnectionRemoved(IDeviceConnection connection);
        void ConnectionDisposed(IDeviceConnection connection);
        void UnsupportDeviceInserted(IDeviceInfo deviceInfo);
        void UnsupportDeviceRemoved(IDeviceInfo deviceInfo);
    }
    /// <summary>
    /// Backup and Restore appear as connection types beside the physical links; None is 0.
    /// </summary>
    public enum ConnectionType
    {
        None = 0,
        USB = 1,
        WiFi = 2,
        BlueTooth = 3,
        Infrared = 4,
        SerialPort = 5,
        Backup = 6,
        Restore = 7,
        Wireless = 8,
    }
    /// <summary>
    /// Provides the value GetPublicKeyToken returns when the assembly name has no token or its
    /// token is null.
    /// </summary>
    internal sealed class NullByteArray
    {
        internal static byte[] Value;
    }

    /// <summary>States of device can be present.</summary>
    public enum ConnectionState
    {
        /// <summary>The device has been unplugged.</summary>
        Unplug = 0,
        /// <summary>The connection could not be established.</summary>
        Offline = 1,
        /// <summary>The connection is being established.</summary>
        Connecting = 2,
        /// <summary>The connection has been established.</summary>
        Ready = 3,
        /// <summary>The device is online.</summary>
        Online = 4,
        /// <summary>The connection failed.</summary>
        Error = 5,
        /// <summary>Set when the device is in recovery mode.</summary>
        Recovery = 6,
        /// <summary>Set when the USB driver has not been installed.</summary>
        NeedDrivers = 7,
        /// <summary>Set when the debug mode is unset.</summary>
        NeedDebuggingMode = 8,
        /// <summary>Set when not paired.</summary>
        NeedAuth = 9,
        /// <summary>Set when device is in lock and asks the user to unlock.</summary>
        NeedUnlock = 10,
        /// <summary>The device must be plugged in again.</summary>
        NeedReplug = 11,
        /// <summary>The device must be restarted.</summary>
        NeedReboot = 12,
        /// <summary>When update connection driver is required.</summary>
        NeedUpdateDrivers = 13,
        /// <summary>Set when the user has denied.</summary>
        UserDeniedAuth = 14,
        /// <summary>Set when the device does not allow applications from unknown sources.</summary>
        NeedAllowUnknownSource = 15,
        NeedConfirmInstallDaemon = 16,
    }

    /// <summary>Interface for collecting connections.</summary>
    [global::System.Runtime.InteropServices.ComVisible(true)]
    [global::System.Runtime.InteropServices.Guid("820D2779-A8D1-4A2F-903A-2D578D6AAA14")]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IConnectionCollection : global::System.Collections.Generic.ICollection<IDeviceConnection>, global::System.Collections.ICollection, global::System.Collections.Generic.IEnumerable<IDeviceConnection>, global::System.Collections.IEnumerable
    {
        /// <summary>
        /// Indexed access on top of the collection interfaces listed above.
        /// </summary>
        IDeviceConnection this[int index]
        {
            get;
        }
    }
    /// <summary>
    /// Values run from 0 to 9 in declaration order, with Idle as the default.
    /// </summary>
    public enum ConnectionPhase
    {
        Idle = 0,
        Detecting = 1,
        InstallingDriver = 2,
        Authorizing = 3,
        InstallingDaemon = 4,
        Starting = 5,
        Connecting = 6,
        Connected = 7,
        Disconnecting = 8,
        Failed = 9,
    }
}

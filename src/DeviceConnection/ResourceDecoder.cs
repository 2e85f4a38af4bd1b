/*
 * Turns an embedded resource stream into a byte array. After a four-byte header whose last byte,
 * inverted, holds flags, the payload may be DES-decrypted and then deflate-decompressed. Decode
 * goes through DecodeLocked, which serializes calls on syncRoot because DecodeCore writes into two
 * shared static buffers. If that raises HostProtectionException, DecodeCore runs without the lock.
 * GetPublicKeyToken supplies the DES key when the stream's own key is all zeros.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;

namespace DeviceConnection
{
	internal class ResourceDecoder
	{
		private static readonly object syncRoot;

		/// <summary>
		/// Shared output of the DES step; it is written and read while syncRoot is held.
		/// </summary>
		private static readonly MemoryStream decryptBuffer;

		/// <summary>
		/// Shared output of the inflate step, guarded the same way as decryptBuffer.
		/// </summary>
		private static readonly MemoryStream inflateBuffer;

		static ResourceDecoder()
		{
			decryptBuffer = new MemoryStream(0);
			inflateBuffer = new MemoryStream(0);
			syncRoot = new object();
		}

		/// <summary>
		/// Reads the 16 hex digits after "PublicKeyToken=" in the assembly's full name and returns
		/// them as 8 bytes. Returns null when the token is absent, is "null", or fails to parse.
		/// </summary>
		private static byte[] GetPublicKeyToken(Assembly assembly)
		{
			try
			{
				string text = assembly.FullName;
				int index = text.IndexOf("PublicKeyToken=");
				if (index < 0)
				{
					index = text.IndexOf("publickeytoken=");
				}
				if (index < 0)
				{
					return null;
				}
				// 15 is the length of the "PublicKeyToken=" prefix.
				index += 15;
				if (text[index] == 'n' || text[index] == 'N')
				{
					return null;
				}
				string s = text.Substring(index, 16);
				long value = long.Parse(s, NumberStyles.HexNumber);
				byte[] bytes = BitConverter.GetBytes(value);
				// On a little-endian machine BitConverter gives the low byte first, so reversing
				// restores the hex text's order: "0123456789abcdef" gives 01 23 … ef.
				Array.Reverse(bytes);
				return bytes;
			}
			catch
			{
			}
			return null;
		}

		internal static byte[] DecodeLocked(Stream stream)
		{
			lock (syncRoot)
			{
				return DecodeCore(97L, stream);
			}
		}

		internal static byte[] Decode(long seed, Stream stream)
		{
			try
			{
				return DecodeLocked(stream);
			}
			catch (HostProtectionException)
			{
				return DecodeCore(97L, stream);
			}
		}

		internal static byte[] DecodeCore(long seed, Stream input)
		{
			Stream stream = input;
			MemoryStream result = null;
			// Skips the first three header bytes; the fourth is the flag byte.
			for (int i = 1; i < 4; i++)
			{
				input.ReadByte();
			}
			ushort flags = (ushort)input.ReadByte();
			// Flags are stored inverted, so a stored 0xF5 becomes 0x0A and sets both bit 2
			// (decrypt) and bit 8 (inflate). At end of stream ReadByte gives -1, which inverts to
			// 0, so the raw path is taken.
			flags = (ushort)(~flags);
			if ((flags & 2) != 0)
			{
				DESCryptoServiceProvider des = new DESCryptoServiceProvider();
				byte[] iv = new byte[8];
				input.Read(iv, 0, 8);
				des.IV = iv;
				byte[] key = new byte[8];
				input.Read(key, 0, 8);
				bool keyEmpty = true;
				byte[] keyBytes = key;
				foreach (byte b in keyBytes)
				{
					if (b != 0)
					{
						keyEmpty = false;
						break;
					}
				}
				// An all-zero key in the stream means the key is taken from the executing
				// assembly's public key token.
				if (keyEmpty)
				{
					key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
				}
				des.Key = key;
				decryptBuffer.Position = 0L;
				ICryptoTransform transform = des.CreateDecryptor();
				int blockSize = transform.InputBlockSize;
				byte[] output = new byte[transform.OutputBlockSize];
				byte[] block = new byte[transform.InputBlockSize];
				int position = (int)input.Position;
				// Stops when at most one block is left, so the padded tail always goes through
				// TransformFinalBlock. For example, 40 payload bytes with 8-byte blocks give four
				// TransformBlock calls and one final 8-byte call.
				while (position + blockSize < input.Length)
				{
					input.Read(block, 0, blockSize);
					int count = transform.TransformBlock(block, 0, blockSize, output, 0);
					decryptBuffer.Write(output, 0, count);
					position += blockSize;
				}
				input.Read(block, 0, (int)(input.Length - position));
				byte[] lastBlock = transform.TransformFinalBlock(block, 0, (int)(input.Length - position));
				decryptBuffer.Write(lastBlock, 0, lastBlock.Length);
				// Later steps read the decrypted bytes instead of the raw input.
				stream = decryptBuffer;
				stream.Position = 0L;
				result = decryptBuffer;
			}
			if ((flags & 8) != 0)
			{
				inflateBuffer.Position = 0L;
				// Inflates from the decrypted buffer if decryption ran, otherwise straight from
				// the input.
				DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress);
				int bufferSize = 1000;
				byte[] buffer = new byte[bufferSize];
				int read;
				// Reads in 1000-byte chunks and stops at the first short read.
				do
				{
					read = deflateStream.Read(buffer, 0, bufferSize);
					if (read > 0)
					{
						inflateBuffer.Write(buffer, 0, read);
					}
				}
				while (read >= bufferSize);
				result = inflateBuffer;
			}
			// With neither flag set, the input remaining after the header is returned unchanged.
			if (result != null)
			{
				return result.ToArray();
			}
			byte[] plain = new byte[(int)checked(input.Length - input.Position)];
			input.Read(plain, 0, plain.Length);
			return plain;
		}
	}
}

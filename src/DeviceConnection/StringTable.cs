/*
 * Loads a decoded byte table once from an embedded manifest resource and serves strings from it by
 * byte offset. Each entry is a big-endian length prefix of one, two or four bytes, followed by
 * that many bytes of UTF-16LE text.
 */
using System;
using System.IO;
using System.Reflection;

namespace DeviceConnection
{
	internal class StringTable
	{
		internal static readonly byte[] data;

		static StringTable()
		{
			if (data == null)
			{
				// The resource name is stored Base64-encoded and is decoded to UTF-8 text before
				// the lookup.
				string name = "RGV2aWNlQ29ubmVjdGlvbiQ=";
				byte[] array = Convert.FromBase64String(name);
				name = System.Text.Encoding.UTF8.GetString(array, 0, array.Length);
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
				data = ResourceDecoder.Decode(97L, manifestResourceStream);
			}
		}

		internal static string Get(int offset)
		{
			int length;
			// Top bit clear means a one-byte length from 0 to 127.
			if ((data[offset] & 0x80) == 0)
			{
				length = data[offset];
				offset++;
			}
			else if ((data[offset] & 0x40) == 0)
			{
				// Prefix bits 10 mean a 14-bit length over two bytes, so 0x81 0x02 gives 258.
				length = (data[offset] & -129) << 8;
				length |= data[offset + 1];
				offset += 2;
			}
			else
			{
				// Prefix bits 11 mean a 30-bit length over four bytes.
				length = (data[offset] & -193) << 24;
				length |= data[offset + 1] << 16;
				length |= data[offset + 2] << 8;
				length |= data[offset + 3];
				offset += 4;
			}
			if (length < 1)
			{
				return string.Empty;
			}
			// The length counts bytes, so 258 bytes decode to 129 characters. Interning lets
			// repeated lookups share one instance.
			string text = System.Text.Encoding.Unicode.GetString(data, offset, length);
			return string.Intern(text);
		}
	}
}

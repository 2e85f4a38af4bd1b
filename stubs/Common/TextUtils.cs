// Stand-ins for small helpers of the maker's common library, which can't be had here.
using System;
using System.Text.RegularExpressions;

namespace ZALRELIN.Common
{
    public static class StringUtils
    {
        public static string SafeToLower(string value)
        {
            return value == null ? null : value.ToLowerInvariant();
        }
    }

    /// <summary>
    /// Reads the vendor and product ids out of a USB device id such as USB\VID_18D1&amp;PID_4EE7\serial.
    /// </summary>
    public static class USBIdUtils
    {
        public static string GetVId(string deviceId)
        {
            return GetPart(deviceId, "VID");
        }

        public static string GetPId(string deviceId)
        {
            return GetPart(deviceId, "PID");
        }

        private static string GetPart(string deviceId, string name)
        {
            Match match = Regex.Match(deviceId ?? String.Empty, name + "_([0-9A-Fa-f]{4})", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : String.Empty;
        }
    }

    public static class BitUtils
    {
        /// <summary>
        /// The number of bits set.
        /// </summary>
        public static int BitCount3(int value)
        {
            return System.Numerics.BitOperations.PopCount((uint)value);
        }
    }
}

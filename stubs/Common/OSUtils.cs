// Stand-in for OSUtils of the maker's common library, which can't be had here: the running
// system's version and bitness, as the driver database numbers them.
using System;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Bitness of the system; the driver database stores 1, 2, and 3 for both.
    /// </summary>
    public enum OSBits
    {
        x86 = 1,
        x64 = 2,
        Bits64 = x64,
        ia64 = 4
    }

    /// <summary>
    /// Windows versions as major * 10 + minor, so that later versions compare greater.
    /// </summary>
    public enum OSVersion
    {
        Unknown = 0,
        WindowsXP = 51,
        WindowsVista = 60,
        Windows7 = 61,
        Windows8 = 62,
        Windows81 = 63,
        Windows10 = 100
    }

    public static class OSUtils
    {
        public static bool IsWindows
        {
            get { return OperatingSystem.IsWindows(); }
        }

        /// <summary>
        /// The running Windows version; Unknown on other systems.
        /// </summary>
        public static OSVersion OSVersion
        {
            get
            {
                if (!IsWindows)
                {
                    return OSVersion.Unknown;
                }
                Version version = Environment.OSVersion.Version;
                return (OSVersion)Math.Min(version.Major * 10 + version.Minor, (int)OSVersion.Windows10);
            }
        }

        public static OSBits OSBits
        {
            get { return Environment.Is64BitOperatingSystem ? OSBits.x64 : OSBits.x86; }
        }

        public static bool IsVistaOrUp
        {
            get { return OSVersion >= OSVersion.WindowsVista; }
        }

        public static bool IsWindowsXPOrUp
        {
            get { return OSVersion >= OSVersion.WindowsXP; }
        }
    }
}

// Stand-ins for small helpers of the maker's common library, which can't be had here.
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace ZALRELIN.Common
{
    public static class PathUtils
    {
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }
    }

    public static class IPHelper
    {
        /// <summary>
        /// The address of the first working network adapter other than loopback, as hex digits;
        /// empty when there is none.
        /// </summary>
        public static string GetMACAddress()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus == OperationalStatus.Up
                    && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    string address = adapter.GetPhysicalAddress().ToString();
                    if (address.Length > 0)
                    {
                        return address;
                    }
                }
            }
            return String.Empty;
        }
    }
}

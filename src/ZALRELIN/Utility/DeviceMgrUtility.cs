using System;

namespace ZALRELIN.Utility
{
    public static class DeviceMgrUtility
    {
        /// <summary>
        /// The hardware id that a driver is installed for: the device instance id without its
        /// instance part, so USB\VID_18D1&amp;PID_4EE7\SERIAL gives USB\VID_18D1&amp;PID_4EE7.
        /// </summary>
        public static string GetInstallDriverName(string deviceId)
        {
            int last = deviceId.LastIndexOf('\\');
            return last > 0 ? deviceId.Substring(0, last) : deviceId;
        }
    }
}

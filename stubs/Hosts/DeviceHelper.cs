// Stand-in for the Windows PnP driver-install events, which this machine does not have: a
// device node stand-in announces an install with BeginDriverInstall and its end with
// EndDriverInstall, and GetDriverInstallEventError waits for that end. The library compiles this
// file itself, beside DeviceNodeInfo.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZALRELIN.Common
{
    public static class DeviceHelper
    {
        public enum DriverInstallErrorCode
        {
            NoError = 0,
            TimeOut,
            Failed
        }

        private class PendingInstall
        {
            public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();
            public DriverInstallErrorCode Result;
        }

        private static readonly Dictionary<string, PendingInstall> pending =
            new Dictionary<string, PendingInstall>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Waits up to the seconds given for the driver install of the device to end and returns
        /// its outcome; NoError when no install is going on.
        /// </summary>
        public static DriverInstallErrorCode GetDriverInstallEventError(string deviceId, int seconds)
        {
            PendingInstall install;
            lock (pending)
            {
                if (!pending.TryGetValue(deviceId, out install))
                {
                    return DriverInstallErrorCode.NoError;
                }
            }
            return install.Ended.Wait(TimeSpan.FromSeconds(seconds)) ? install.Result : DriverInstallErrorCode.TimeOut;
        }

        internal static void BeginInstall(string deviceId)
        {
            lock (pending)
            {
                pending[deviceId] = new PendingInstall();
            }
        }

        internal static void EndInstall(string deviceId, DriverInstallErrorCode result)
        {
            PendingInstall install;
            lock (pending)
            {
                if (!pending.TryGetValue(deviceId, out install))
                {
                    return;
                }
                pending.Remove(deviceId);
            }
            install.Result = result;
            install.Ended.Set();
        }
    }
}

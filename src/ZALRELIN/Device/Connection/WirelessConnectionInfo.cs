/*
 * Declares callbacks for starting a wireless connection and for receiving scan results, and the
 * steps of a connection.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace ZALRELIN.Device.Connection
{
    public delegate IAsyncTaskControl AddWirelessConnectionHandler(MobilePlatformID osplatform, String address, String argument2, SyncCompletedHandler completed, Object userState);
    public delegate void WirelessConnectionScanHandler(IAsyncTaskExecution parentTask, IList<IWirelessConnectionInfo> list);


    public enum WirelessConnectionStep {
        None,
        StartListen,
        WirelessConnect,
        USBConnect,
        /// <summary>
        /// The explicit 100 keeps this value clear of the implicitly numbered steps 0 to 3.
        /// </summary>
        NeedPlug = 100
    }
}

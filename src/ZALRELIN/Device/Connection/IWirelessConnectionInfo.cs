/*
 * Describes a wireless device entry that can match an existing connection or create a new one.
 */
using System;

namespace ZALRELIN.Device.Connection {
    public interface IWirelessConnectionInfo {
        String Id { get; }
        MobilePlatformID OSPlatform { get; }
        DeviceConnectionMode Mode { get; }
        Boolean IsEqual(IDeviceConnection connection);
        IDeviceConnection CreateConnection();
    }
    
}

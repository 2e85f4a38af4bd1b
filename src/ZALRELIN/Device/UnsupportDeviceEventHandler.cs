using System;
namespace ZALRELIN.Device
{
    /// <summary>
    /// Delegate for the event of <see cref="IDeviceDiagnosis.OnUnsupportDeviceArrived" />.
    /// </summary>
    /// <param name="deviceInfo">The device information.</param>
    public delegate void UnsupportDeviceEventHandler(IUSBDeviceBaseInfo deviceInfo);
}

using System;
using System.Reflection;
using ZALRELIN.Device;

namespace DeviceConnectionExample
{
    /// <summary>
    /// A made-up USB connection that only knows its device: enough for the data collector, which
    /// reads nothing else of a connection.
    /// </summary>
    public class MadeUpConnection : DispatchProxy
    {
        private IUSBDeviceBaseInfo deviceInfo;

        public static IUSBDeviceConnection Create(IUSBDeviceBaseInfo deviceInfo)
        {
            IUSBDeviceConnection connection = Create<IUSBDeviceConnection, MadeUpConnection>();
            ((MadeUpConnection)(object)connection).deviceInfo = deviceInfo;
            return connection;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.Name == "get_DeviceInfo")
            {
                return deviceInfo;
            }
            throw new NotSupportedException(targetMethod.Name);
        }
    }
}

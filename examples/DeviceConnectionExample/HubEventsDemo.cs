/*
 * Subscribes to a DeviceConnectionHub the way a COM client would, through the event provider type
 * named on IDeviceConnectionHubEvents. Each of the seven hub events is raised once, with a
 * wireless connection or an unsupported USB device, and the handlers print what arrives. The
 * provider is then disposed and ConnectionInserted is raised again, so the output shows whether a
 * handler still fires after disposal.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Info;

namespace DeviceConnectionExample
{
    /// <summary>
    /// Subscribes to a hub's events through the provider that IDeviceConnectionHubEvents names.
    /// </summary>
    public static class HubEventsDemo
    {
        /// <summary>
        /// Makes the event provider for the hub, as the COM runtime does for a subscriber: the
        /// provider type named by the events interface, constructed with the hub.
        /// </summary>
        public static IDeviceConnectionHubEvents CreateProvider(DeviceConnectionHub hub)
        {
            // ComEventInterfaceAttribute.EventProvider names the provider type. It is constructed
            // with the hub as its single argument, and non-public constructors are searched too.
            ComEventInterfaceAttribute attribute = typeof(IDeviceConnectionHubEvents).GetCustomAttribute<ComEventInterfaceAttribute>();
            return (IDeviceConnectionHubEvents)Activator.CreateInstance(attribute.EventProvider,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { hub }, null);
        }

        public static void Run()
        {
            DeviceConnectionHub hub = new DeviceConnectionHub();
            IDeviceConnectionHubEvents events = CreateProvider(hub);
            events.CurrentConnectionChanged += (sender, e) => Console.WriteLine("  CurrentConnectionChanged from {0}", sender);
            events.ConnectionInserted += connection => Console.WriteLine("  ConnectionInserted {0}", connection.DeviceInfo.Id);
            events.ConnectionRemoved += connection => Console.WriteLine("  ConnectionRemoved {0}", connection.DeviceInfo.Id);
            events.ConnectionDisposing += (connection, e) => Console.WriteLine("  ConnectionDisposing {0}", connection.DeviceInfo.Id);
            events.ConnectionDisposed += connection => Console.WriteLine("  ConnectionDisposed {0}", connection.DeviceInfo.Id);
            events.UnsupportDeviceInserted += info => Console.WriteLine("  UnsupportDeviceInserted {0}", info.Id);
            events.UnsupportDeviceRemoved += info => Console.WriteLine("  UnsupportDeviceRemoved {0}", info.Id);

            // A wireless connection and a USB device marked unknown-platform: the handlers need
            // only their Id.
            WirelessConnection connection = new WirelessConnection(new DeviceBaseInfo("wifi-1", "", "", "", "", "",
                AndroidOSPlatform.Android, "", "", false), DeviceConnectionMode.Wireless);
            USBDeviceBaseInfo unsupported = new USBDeviceBaseInfo(new DeviceNodeInfo(@"USB\VID_1234&PID_0001\X1"), "", "", "", "",
                AndroidOSPlatform.UnKnown, "", "", true);
            // Each Raise call fires its event once; the first passes "hub" as sender, which the
            // handler prints.
            hub.RaiseCurrentConnectionChanged("hub", EventArgs.Empty);
            hub.RaiseConnectionInserted(connection);
            hub.RaiseConnectionRemoved(connection);
            hub.RaiseConnectionDisposing(connection, new CancelEventArgs());
            hub.RaiseConnectionDisposed(connection);
            hub.RaiseUnsupportDeviceInserted(unsupported);
            hub.RaiseUnsupportDeviceRemoved(unsupported);

            ((IDisposable)events).Dispose();
            Console.WriteLine("  provider disposed; raising ConnectionInserted again");
            // If the provider detached its handlers on Dispose, no ConnectionInserted line follows
            // this one.
            hub.RaiseConnectionInserted(connection);
        }
    }
}

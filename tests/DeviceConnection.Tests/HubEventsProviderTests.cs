/*
 * Checks that the events object made by HubEventsDemo.CreateProvider passes each hub event on to
 * its subscriber, in order and with the same arguments, and that it stops once disposed. Subscribe
 * attaches one handler per event, and each handler adds a tag and its arguments to the shared
 * received list. The tests raise hub events directly and then compare that list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DeviceConnectionExample;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Info;

namespace DeviceConnection.Tests
{
    public class HubEventsProviderTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own hub and an empty
        /// list.
        /// </summary>
        private readonly DeviceConnectionHub hub = new DeviceConnectionHub();
        private readonly List<object[]> received = new List<object[]>();

        /// <summary>
        /// Each handler puts a tag first, so one comparison checks which event arrived, its
        /// arguments and its place in the order.
        /// </summary>
        private IDeviceConnectionHubEvents Subscribe()
        {
            IDeviceConnectionHubEvents events = HubEventsDemo.CreateProvider(hub);
            events.CurrentConnectionChanged += (sender, e) => received.Add(new object[] { "Current", sender, e });
            events.ConnectionInserted += c => received.Add(new object[] { "Inserted", c });
            events.ConnectionRemoved += c => received.Add(new object[] { "Removed", c });
            events.ConnectionDisposing += (c, e) => received.Add(new object[] { "Disposing", c, e });
            events.ConnectionDisposed += c => received.Add(new object[] { "Disposed", c });
            events.UnsupportDeviceInserted += i => received.Add(new object[] { "UnsupportInserted", i });
            events.UnsupportDeviceRemoved += i => received.Add(new object[] { "UnsupportRemoved", i });
            return events;
        }

        [Fact]
        public void HubEvents_ReachTheSubscriberWithTheirArguments()
        {
            Subscribe();
            // A null device info is enough here, because the connection is only passed through and
            // compared.
            WirelessConnection connection = new WirelessConnection(null, DeviceConnectionMode.Wireless);
            USBDeviceBaseInfo info = new USBDeviceBaseInfo(new DeviceNodeInfo(@"USB\VID_1234&PID_0001\X1"), "", "", "", "",
                AndroidOSPlatform.UnKnown, "", "", true);
            CancelEventArgs cancel = new CancelEventArgs();

            hub.RaiseCurrentConnectionChanged("sender", EventArgs.Empty);
            hub.RaiseConnectionInserted(connection);
            hub.RaiseConnectionRemoved(connection);
            hub.RaiseConnectionDisposing(connection, cancel);
            hub.RaiseConnectionDisposed(connection);
            hub.RaiseUnsupportDeviceInserted(info);
            hub.RaiseUnsupportDeviceRemoved(info);

            // The arrays are compared element by element, so a missing, extra or reordered event,
            // or a changed argument, fails the test.
            Assert.Equal(new[]
            {
                new object[] { "Current", "sender", EventArgs.Empty },
                new object[] { "Inserted", connection },
                new object[] { "Removed", connection },
                new object[] { "Disposing", connection, cancel },
                new object[] { "Disposed", connection },
                new object[] { "UnsupportInserted", info },
                new object[] { "UnsupportRemoved", info },
            }, received);
        }

        [Fact]
        public void DisposedProvider_GetsNoEvents()
        {
            IDeviceConnectionHubEvents events = Subscribe();

            ((IDisposable)events).Dispose();
            // Null is acceptable here: after Dispose no handler is expected to run, whatever the
            // argument.
            hub.RaiseConnectionInserted(null);
            hub.RaiseCurrentConnectionChanged(this, EventArgs.Empty);

            Assert.Empty(received);
        }
    }
}

// Stand-in for the device connection hub, a COM host that this machine does not have: its
// connection point for IDeviceConnectionHubEventsHandler keeps the advised sinks by cookie and
// calls them for each hub event raised here. The library compiles this file itself, since it
// calls the library's handler interface.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ZALRELIN.Device
{
    public class DeviceConnectionHub : IConnectionPointContainer, IConnectionPoint
    {
        /// <summary>
        /// What COM answers when a container has no connection point for the interface
        /// </summary>
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly Dictionary<int, IDeviceConnectionHubEventsHandler> sinks = new Dictionary<int, IDeviceConnectionHubEventsHandler>();
        private int lastCookie;

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(IDeviceConnectionHubEventsHandler).GUID)
            {
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
            }
            ppCP = this;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            // Throws NotSupportedException here, whereas a COM connection point container's
            // EnumConnectionPoints hands back an enumerator of its connection points.
            throw new NotSupportedException();
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = typeof(IDeviceConnectionHubEventsHandler).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            lock (sinks)
            {
                pdwCookie = ++lastCookie;
                // A sink that does not implement IDeviceConnectionHubEventsHandler makes this cast
                // throw InvalidCastException, whereas COM's Advise answers CONNECT_E_CANNOTCONNECT
                // for such a sink.
                sinks.Add(pdwCookie, (IDeviceConnectionHubEventsHandler)pUnkSink);
            }
        }

        public void Unadvise(int dwCookie)
        {
            lock (sinks)
            {
                if (!sinks.Remove(dwCookie))
                {
                    throw new COMException("No sink for cookie " + dwCookie, CONNECT_E_NOCONNECTION);
                }
            }
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            // Throws NotSupportedException here, whereas a COM connection point's EnumConnections
            // enumerates the sinks it holds.
            throw new NotSupportedException();
        }

        public void RaiseCurrentConnectionChanged(object sender, EventArgs e)
        {
            Raise(sink => sink.CurrentConnectionChanged(sender, e));
        }

        public void RaiseConnectionInserted(IDeviceConnection connection)
        {
            Raise(sink => sink.ConnectionInserted(connection));
        }

        public void RaiseConnectionRemoved(IDeviceConnection connection)
        {
            Raise(sink => sink.ConnectionRemoved(connection));
        }

        public void RaiseConnectionDisposing(IDeviceConnection connection, CancelEventArgs e)
        {
            Raise(sink => sink.ConnectionDisposing(connection, e));
        }

        public void RaiseConnectionDisposed(IDeviceConnection connection)
        {
            Raise(sink => sink.ConnectionDisposed(connection));
        }

        public void RaiseUnsupportDeviceInserted(IUSBDeviceBaseInfo deviceInfo)
        {
            Raise(sink => sink.UnsupportDeviceInserted(deviceInfo));
        }

        public void RaiseUnsupportDeviceRemoved(IUSBDeviceBaseInfo deviceInfo)
        {
            Raise(sink => sink.UnsupportDeviceRemoved(deviceInfo));
        }

        private void Raise(Action<IDeviceConnectionHubEventsHandler> call)
        {
            IDeviceConnectionHubEventsHandler[] advised;
            lock (sinks)
            {
                advised = new IDeviceConnectionHubEventsHandler[sinks.Count];
                sinks.Values.CopyTo(advised, 0);
            }
            foreach (IDeviceConnectionHubEventsHandler sink in advised)
            {
                call(sink);
            }
        }
    }
}

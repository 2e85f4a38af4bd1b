/*
 * Bridges a COM connection point to ordinary .NET events. The constructor looks up the connection
 * point for the IDeviceConnectionHubEventsHandler interface GUID on the given container and
 * advises this object as the sink. Calls from the COM source arrive through the explicit interface
 * methods, which forward them to protected On* methods that raise the matching public events.
 * Dispose or the finalizer unadvises the sink and releases the connection point once, under a lock
 * on the instance.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ZALRELIN.Device
{
    internal class DeviceConnectionHubEventsProvider : IDeviceConnectionHubEventsHandler, IDeviceConnectionHubEvents, IDisposable
    {
        /// <summary>
        /// Token returned by Advise, and the only value Unadvise accepts to remove this sink.
        /// </summary>
        int cookie;
        IConnectionPoint connectionPoint;
        System.Runtime.InteropServices.ComTypes.IConnectionPointContainer connectionPointContainer;

        public DeviceConnectionHubEventsProvider(System.Runtime.InteropServices.ComTypes.IConnectionPointContainer container)
        {
            this.connectionPointContainer = container;
            Guid riid = typeof(IDeviceConnectionHubEventsHandler).GUID;
            // The interop call throws if the container fails the lookup, so construction stops
            // before any subscription is made.
            this.connectionPointContainer.FindConnectionPoint(ref riid, out connectionPoint);
            // From here on the source can call this object's handler methods until Unadvise runs
            // in Dispose.
            connectionPoint.Advise(this, out cookie);
        }

        #region IDisposable
        /// <summary>
        /// The finalizer runs the same unadvise and release steps as Dispose, because Dispose(bool)
        /// does not branch on its flag.
        /// </summary>
        ~DeviceConnectionHubEventsProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting connectionPoint to null after release makes later calls no-ops, so Dispose can
        /// run more than once and also race the finalizer. Any exception from Unadvise or
        /// ReleaseComObject is swallowed, so Dispose itself does not throw.
        /// </summary>
        void Dispose(bool disposing)
        {
            // Locking the instance keeps two threads from both passing the null check and calling
            // Unadvise twice with the same cookie.
            System.Threading.Monitor.Enter(this);
            try
            {
                if (connectionPoint != null)
                {
                    connectionPoint.Unadvise(cookie);
                    Marshal.ReleaseComObject(connectionPoint);
                    connectionPoint = null;
                }
            }
            catch (Exception)
            {
                // silently drop errors
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        #endregion

        #region IDeviceConnectionHubEventsHandler Members

        /// <summary>
        /// These explicit members are what the COM source invokes; each one just hands its
        /// arguments to the matching On* method unchanged.
        /// </summary>
        void IDeviceConnectionHubEventsHandler.CurrentConnectionChanged(object sender, EventArgs e)
        {
            this.OnCurrentConnectionChanged(sender, e);
        }

        void IDeviceConnectionHubEventsHandler.ConnectionInserted(IDeviceConnection connection)
        {
            this.OnConnectionInserted(connection);
        }

        void IDeviceConnectionHubEventsHandler.ConnectionRemoved(IDeviceConnection connection)
        {
            this.OnConnectionRemoved(connection);
        }

        void IDeviceConnectionHubEventsHandler.ConnectionDisposing(IDeviceConnection connection, CancelEventArgs e)
        {
            this.OnConnectionDisposing(connection, e);
        }

        void IDeviceConnectionHubEventsHandler.ConnectionDisposed(IDeviceConnection connection)
        {
            this.OnConnectionDisposed(connection);
        }

        void IDeviceConnectionHubEventsHandler.UnsupportDeviceInserted(IUSBDeviceBaseInfo deviceInfo)
        {
            this.OnUnsupportDeviceInserted(deviceInfo);
        }

        void IDeviceConnectionHubEventsHandler.UnsupportDeviceRemoved(IUSBDeviceBaseInfo deviceInfo)
        {
            this.OnUnsupportDeviceRemoved(deviceInfo);
        }

        #endregion

        #region Events
        /// <summary>
        /// The public events that .NET subscribers attach to; each one fires from the handler call
        /// of the same name.
        /// </summary>
        public event EventHandler CurrentConnectionChanged;

        public event DeviceConnectionChangedEventHandler ConnectionInserted;

        public event DeviceConnectionChangedEventHandler ConnectionRemoved;

        public event DeviceConnectionChangingEventHandler ConnectionDisposing;

        public event DeviceConnectionChangedEventHandler ConnectionDisposed;

        public event UnsupportDeviceEventHandler UnsupportDeviceInserted;

        public event UnsupportDeviceEventHandler UnsupportDeviceRemoved;

        /// <summary>
        /// Copying the delegate into a local before the null check keeps a handler that
        /// unsubscribes on another thread from leaving a null to invoke.
        /// </summary>
        protected void OnCurrentConnectionChanged(object sender, EventArgs e)
        {
            var h = CurrentConnectionChanged;
            if (h != null)
                h(sender, e);
        }

        protected void OnConnectionInserted(IDeviceConnection connection)
        {
            var h = ConnectionInserted;
            if (h != null)
                h(connection);
        }

        protected void OnConnectionRemoved(IDeviceConnection connection)
        {
            var h = ConnectionRemoved;
            if (h != null)
                h(connection);
        }

        /// <summary>
        /// Every handler receives the same CancelEventArgs instance, so if any handler sets Cancel,
        /// the COM caller sees it after this returns.
        /// </summary>
        protected void OnConnectionDisposing(IDeviceConnection connection, CancelEventArgs e)
        {
            var h = ConnectionDisposing;
            if (h != null)
                h(connection, e);
        }

        protected void OnConnectionDisposed(IDeviceConnection connection)
        {
            var h = ConnectionDisposed;
            if (h != null)
                h(connection);
        }

        protected void OnUnsupportDeviceInserted(IUSBDeviceBaseInfo deviceInfo)
        {
            var h = UnsupportDeviceInserted;
            if (h != null)
                h(deviceInfo);
        }

        protected void OnUnsupportDeviceRemoved(IUSBDeviceBaseInfo deviceInfo)
        {
            var h = UnsupportDeviceRemoved;
            if (h != null)
                h(deviceInfo);
        }
        #endregion
    }
}

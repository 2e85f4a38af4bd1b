/*
 * Tests WirelessConnection directly, with no device behind it, covering connect targets, joined
 * and cancelled connects, disconnect and eject, reboot prevention, held-back events and dispose.
 * CreateConnection builds a connection whose FinalConnection answers with the requested status.
 * Its other events are logged as strings in events, under a lock. Connect starts a connect and
 * waits up to ten seconds for its result. Several tests block the connect inside a
 * ConnectStepChanged handler with two ManualResetEventSlim objects, so that a second call or a
 * cancel lands while the connect is known to be running.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Info;

namespace DeviceConnection.Tests
{
    public class WirelessConnectionTests
    {
        private const int Timeout = 10000;

        private readonly List<string> events = new List<string>();

        /// <summary>
        /// A wireless connection whose FinalConnection is answered as the application does: with
        /// the status the target asks for.
        /// </summary>
        private WirelessConnection CreateConnection()
        {
            DeviceBaseInfo info = new DeviceBaseInfo("dev1", "psn1", "Phone", "Maker", "", "M1",
                AndroidOSPlatform.Android, "", "", false);
            WirelessConnection connection = new WirelessConnection(info, DeviceConnectionMode.Wireless);
            // Casting ToStatus to DeviceConnectionStatus makes the final step succeed by default.
            // A test that needs a failure adds a later handler that overwrites e.Status, since
            // multicast handlers run in the order they were added.
            connection.FinalConnection += (s, e) => e.Status = (DeviceConnectionStatus)e.ToStatus;
            connection.Connected += (s, e) => Record("Connected");
            connection.DisConnected += (s, e) => Record("DisConnected");
            connection.Losted += (s, e) => Record("Losted");
            connection.Plugged += (s, e) => Record("Plugged");
            // The cancelled suffix lets a test tell a cancelled end apart from one that failed.
            connection.EndConnected += (s, e) => Record("EndConnected " + e.Status + (e.Cancelled ? " cancelled" : ""));
            return connection;
        }

        private void Record(string name)
        {
            lock (events)
            {
                events.Add(name);
            }
        }

        private static bool Connect(WirelessConnection connection, DeviceConnectionToStatus toStatus)
        {
            // WaitDone gives the task's success within Timeout, so a connect that fails or is
            // cancelled returns false.
            return connection.BeginConnect(toStatus, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone(Timeout);
        }

        [Fact]
        public void ConnectOnline_RaisesStepProgressAndConnected()
        {
            WirelessConnection connection = CreateConnection();
            List<ConnectionStep> steps = new List<ConnectionStep>();
            List<int> progress = new List<int>();
            connection.ConnectStepChanged += (s, e) => steps.Add(e.Step);
            connection.BeginConnected += (s, e) => ((AsyncTask)e.Task).ProgressChanged += (o, p) => progress.Add(p.ProgressPercentage);

            Assert.True(Connect(connection, DeviceConnectionToStatus.Online));

            Assert.Equal(DeviceConnectionStatus.Online, connection.Status);
            // A wireless connect has only the wait step, and its progress is reported twice: at 20
            // and at 100.
            Assert.Equal(new[] { ConnectionStep.WaitReady }, steps);
            Assert.Equal(new[] { 20, 100 }, progress);
            Assert.Equal(new[] { "Connected", "EndConnected Online" }, events);
            // IsConnecting is clear again once the task has ended.
            Assert.False(connection.IsConnecting);
        }

        [Fact]
        public void ConnectTargets_MapToWaitAndFinalConnection()
        {
            WirelessConnection connection = CreateConnection();
            int finalConnections = 0;
            connection.FinalConnection += (s, e) => finalConnections++;

            // Exists stops after the wait: no final connection, the status is left as it was.
            Assert.True(Connect(connection, DeviceConnectionToStatus.Exists));
            Assert.Equal(0, finalConnections);
            Assert.Equal(DeviceConnectionStatus.Offline, connection.Status);

            // Ready is set whatever the final connection answers.
            connection.FinalConnection += (s, e) => e.Status = DeviceConnectionStatus.Error;
            // The second FinalConnection handler answers Error, and Ready is still reached.
            Assert.True(Connect(connection, DeviceConnectionToStatus.Ready));
            Assert.Equal(DeviceConnectionStatus.Ready, connection.Status);

            // Online needs the final connection to answer Online; here it does not.
            Assert.False(Connect(connection, DeviceConnectionToStatus.Online));
            // The failed Online connect keeps the status that the handler set, and no Connected is
            // raised.
            Assert.Equal(DeviceConnectionStatus.Error, connection.Status);
            Assert.DoesNotContain("Connected", events);

            // A device already ready meets Exists and Ready without connecting again.
            connection.Status = DeviceConnectionStatus.Ready;
            int begins = 0;
            connection.BeginConnected += (s, e) => begins++;
            Assert.True(Connect(connection, DeviceConnectionToStatus.Exists));
            Assert.Equal(0, begins);
        }

        [Fact]
        public void SecondBeginConnect_JoinsRunningConnect()
        {
            WirelessConnection connection = CreateConnection();
            ManualResetEventSlim stepSeen = new ManualResetEventSlim();
            ManualResetEventSlim release = new ManualResetEventSlim();
            // The handler signals the test and then holds the connect inside the step until
            // release is set.
            connection.ConnectStepChanged += (s, e) => { stepSeen.Set(); release.Wait(Timeout); };
            List<object> states = new List<object>();
            SyncCompletedHandler completed = (s, e) => states.Add(e.UserState);
            int completedEvents = 0;
            connection.ConnectCompleted += (s, e) => completedEvents++;

            IAsyncTask first = connection.BeginConnect(DeviceConnectionToStatus.Online, IntPtr.Zero,
                ConnectionOptions.None, completed, "first");
            // Only once the step has been seen is the connect surely running, so the second
            // BeginConnect has to join it.
            Assert.True(stepSeen.Wait(Timeout));
            Assert.True(connection.IsConnecting);
            IAsyncTask second = connection.BeginConnect(DeviceConnectionToStatus.Ready, IntPtr.Zero,
                ConnectionOptions.None, completed, "second");
            release.Set();

            // The second call returns the same task. Only the second callback's state is reported,
            // ConnectCompleted fires once, and the first call's Online target is kept.
            Assert.Same(first, second);
            Assert.True(first.WaitDone(Timeout));
            Assert.Equal(new object[] { "second" }, states);
            Assert.Equal(1, completedEvents);
            Assert.Equal(DeviceConnectionStatus.Online, connection.Status);
        }

        [Fact]
        public void BeginConnectFromCompletedCallback_CallsItsCallback()
        {
            WirelessConnection connection = CreateConnection();
            ManualResetEventSlim secondCalled = new ManualResetEventSlim();
            object secondState = null;
            SyncCompletedHandler second = (s, e) => { secondState = e.UserState; secondCalled.Set(); };
            // The first callback starts a new connect from inside its own completion. That
            // connect's callback must still run, instead of being merged into the connect that is
            // ending.
            SyncCompletedHandler first = (s, e) => connection.BeginConnect(DeviceConnectionToStatus.Online,
                IntPtr.Zero, ConnectionOptions.None, second, "second");

            connection.BeginConnect(DeviceConnectionToStatus.Online, IntPtr.Zero, ConnectionOptions.None, first, "first");

            Assert.True(secondCalled.Wait(Timeout));
            Assert.Equal("second", secondState);
        }

        [Fact]
        public void CancelConnect_StopsRunningConnect()
        {
            WirelessConnection connection = CreateConnection();
            ManualResetEventSlim stepSeen = new ManualResetEventSlim();
            ManualResetEventSlim release = new ManualResetEventSlim();
            connection.ConnectStepChanged += (s, e) => { stepSeen.Set(); release.Wait(Timeout); };

            IAsyncTask task = connection.BeginConnect(DeviceConnectionToStatus.Online, IntPtr.Zero,
                ConnectionOptions.None, null, null);
            Assert.True(stepSeen.Wait(Timeout));
            // The cancel arrives while the step handler is blocked; release lets the connect go on
            // and meet the cancel.
            connection.CancelConnect();
            release.Set();

            Assert.False(task.WaitDone(Timeout));
            // The cancelled task is marked IsCancelled, the status stays Offline, and EndConnected
            // reports the cancel.
            Assert.True(task.IsCancelled);
            Assert.Equal(DeviceConnectionStatus.Offline, connection.Status);
            Assert.Equal(new[] { "EndConnected Offline cancelled" }, events);
        }

        [Fact]
        public void StepSubscriberCancel_StopsConnect()
        {
            WirelessConnection connection = CreateConnection();
            // Setting Cancel from the step event also ends the connect unsuccessfully and leaves
            // it Offline.
            connection.ConnectStepChanged += (s, e) => e.Cancel = true;

            Assert.False(Connect(connection, DeviceConnectionToStatus.Online));
            Assert.Equal(DeviceConnectionStatus.Offline, connection.Status);
        }

        [Fact]
        public void DisConnectEjectAndPlug_RaiseTheirEvents()
        {
            WirelessConnection connection = CreateConnection();
            Assert.True(Connect(connection, DeviceConnectionToStatus.Online));
            events.Clear();

            Assert.True(connection.DisConnect(null, null).WaitDone(Timeout));
            Assert.Equal(DeviceConnectionStatus.Offline, connection.Status);
            // Only an online device reports a disconnect.
            Assert.True(connection.DisConnect(null, null).WaitDone(Timeout));
            // Eject marks the device lost with status Unplug; OnPlugged then clears IsLosted and
            // moves the status back to Offline.
            Assert.True(connection.Eject(EjectDeviceOptions.Default, null, null).WaitDone(Timeout));
            Assert.True(connection.IsLosted);
            Assert.Equal(DeviceConnectionStatus.Unplug, connection.Status);
            connection.OnPlugged();

            Assert.False(connection.IsLosted);
            Assert.Equal(DeviceConnectionStatus.Offline, connection.Status);
            // The second DisConnect adds no event, so DisConnected appears only once.
            Assert.Equal(new[] { "DisConnected", "Losted", "Plugged" }, events);
        }

        [Fact]
        public void Shutdown_WhilePreventingReboot_IsRefusedAndReportedAtEnd()
        {
            WirelessConnection connection = CreateConnection();
            int changes = 0;
            connection.PreventingRebootChanged += (s, e) => changes++;

            // The prevention nests: two begins need two ends, and Shutdown is refused while any
            // prevention is active.
            connection.BeginPreventReboot();
            connection.BeginPreventReboot();
            Assert.False(connection.Shutdown(DeviceShutdownKind.Reboot, null, null).WaitDone(Timeout));

            // The first end returns false and leaves prevention on. The last end returns true
            // because a reboot was asked for meanwhile. PreventingRebootChanged fires twice in all
            // for the two begins and two ends.
            Assert.False(connection.EndPreventReboot());
            Assert.True(connection.IsPreventingReboot);
            Assert.True(connection.EndPreventReboot());
            Assert.Equal(2, changes);
            // The request is reported once.
            connection.BeginPreventReboot();
            // The refused request was already reported by the last end, so a new begin and end
            // return false.
            Assert.False(connection.EndPreventReboot());
        }

        [Fact]
        public void PreventedEvents_AreHeldBackAndReplayed()
        {
            WirelessConnection connection = CreateConnection();

            // With AllConnect held back, the connect raises nothing until the end, and
            // EndPreventEvents returns true when it replays the Connected event.
            connection.BeginPreventEvents(PreventingEvents.AllConnect);
            Assert.True(Connect(connection, DeviceConnectionToStatus.Online));
            Assert.Empty(events);
            Assert.True(connection.EndPreventEvents());
            Assert.Equal(new[] { "Connected" }, events);

            events.Clear();
            connection.BeginPreventEvents(PreventingEvents.AllConnect);
            // Two begins need two ends: the first end returns false and replays nothing, and the
            // last end replays DisConnected.
            connection.BeginPreventEvents(PreventingEvents.DisConnected);
            Assert.True(connection.DisConnect(null, null).WaitDone(Timeout));
            Assert.False(connection.EndPreventEvents());
            Assert.Empty(events);
            Assert.True(connection.EndPreventEvents());
            Assert.Equal(new[] { "DisConnected" }, events);
        }

        [Fact]
        public void PreventedEvents_AreNotReplayedWithoutChangeOrWhenAskedNot()
        {
            WirelessConnection connection = CreateConnection();
            Assert.True(Connect(connection, DeviceConnectionToStatus.Online));
            events.Clear();

            // Online at both ends: nothing to replay.
            connection.BeginPreventEvents(PreventingEvents.Connected);
            Assert.False(connection.EndPreventEvents());

            connection.BeginPreventEvents(PreventingEvents.DisConnected);
            Assert.True(connection.DisConnect(null, null).WaitDone(Timeout));
            // Passing false drops the held DisConnected, so nothing is replayed and the call
            // returns false.
            Assert.False(connection.EndPreventEvents(false));
            Assert.Empty(events);

            // A lost device is reported again at every end.
            connection.OnLosted();
            connection.BeginPreventEvents(PreventingEvents.Losted);
            Assert.False(connection.EndPreventEvents());
            // One Losted comes from OnLosted itself and the other from the end of the prevention.
            Assert.Equal(new[] { "Losted", "Losted" }, events);
        }

        [Fact]
        public void Dispose_RaisesDisposedOnceAndTheFinalizerNever()
        {
            int disposed = 0;
            WirelessConnection connection = CreateConnection();
            connection.Disposed += (s, e) => disposed++;
            connection.Dispose();
            // A second Dispose raises nothing more.
            connection.Dispose();
            Assert.Equal(1, disposed);

            disposed = 0;
            // The connection is made inside Abandon, so no local in this method keeps it reachable
            // when the collection runs.
            WeakReference abandoned = Abandon(() => disposed++);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(abandoned.IsAlive);
            // Collecting the abandoned connection runs no Disposed handler, so the count stays 0.
            Assert.Equal(0, disposed);
        }

        /// <summary>
        /// NoInlining keeps the connection's local in its own frame, so the connection is
        /// unreachable once Abandon returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private WeakReference Abandon(Action onDisposed)
        {
            WirelessConnection connection = CreateConnection();
            connection.Disposed += (s, e) => onDisposed();
            return new WeakReference(connection);
        }

        [Fact]
        public void WaitReadyAndBaseHooks_RunAsTasks()
        {
            WirelessConnection connection = CreateConnection();
            IDeviceConnection asInterface = connection;

            // WaitReady, called through IDeviceConnection, succeeds; RetryAuth and StartTcpListen
            // end unsuccessfully.
            Assert.True(asInterface.WaitReady(WaitReadyState.Ready, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone(Timeout));
            Assert.False(connection.RetryAuth(null, null).WaitDone(Timeout));
            Assert.False(connection.StartTcpListen(new IPEndPoint(IPAddress.Loopback, 0), null, null).WaitDone(Timeout));
            ManualResetEventSlim completed = new ManualResetEventSlim();
            IAsyncTask stop = connection.StopTcpListen((s, e) => completed.Set(), null);
            Assert.False(stop.WaitDone(Timeout));
            // StopTcpListen ends unsuccessfully but still calls its completion callback before
            // WaitDone returns.
            Assert.True(completed.IsSet);
        }
    }
}

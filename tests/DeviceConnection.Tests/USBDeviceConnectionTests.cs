/*
 * Drives ExampleUSBConnection, built by USBConnectionDemo over a fake device node, through its
 * connect, repair, driver, install-wait and eject paths. Create attaches handlers that put each
 * connect step into steps and each connection event, as a string, into events. Both lists are
 * locked because the connect may report from another thread. A test usually sets the node's status
 * before or during a connect and starts the connect with Begin. It then waits on the returned task
 * and checks the final status, the recorded steps and events, and the values that
 * ConnectionDataCollector holds for the connection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DeviceConnectionExample;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection.Tests
{
    public class USBDeviceConnectionTests
    {
        /// <summary>
        /// Thirty seconds leaves room for the slow paths, such as the quick repair test that
        /// expects its connect to fail about twenty seconds in.
        /// </summary>
        private const int Timeout = 30000;

        private readonly List<ConnectionStep> steps = new List<ConnectionStep>();
        private readonly List<string> events = new List<string>();

        private ExampleUSBConnection Create(DeviceNodeInfo node)
        {
            ExampleUSBConnection connection = USBConnectionDemo.CreateConnection(node);
            connection.ConnectStepChanged += (s, e) => { lock (steps) steps.Add(e.Step); };
            connection.EndConnected += (s, e) => Record("EndConnected " + e.Status + (e.Cancelled ? " cancelled" : ""));
            connection.Connected += (s, e) => Record("Connected");
            connection.DisConnected += (s, e) => Record("DisConnected");
            connection.Losted += (s, e) => Record("Losted");
            return connection;
        }

        private void Record(string name)
        {
            lock (events)
            {
                events.Add(name);
            }
        }

        /// <summary>
        /// Every test asks for Online with no window handle and no callback; options lets a test
        /// pass flags such as SkipDrivers.
        /// </summary>
        private static IAsyncTask Begin(ExampleUSBConnection connection, ConnectionOptions options = ConnectionOptions.None)
        {
            return connection.BeginConnect(DeviceConnectionToStatus.Online, IntPtr.Zero, options, null, null);
        }

        /// <summary>
        /// Polls every 20 ms for at most 300 rounds, so about six seconds, then asserts. A status
        /// that never comes fails here instead of hanging the test.
        /// </summary>
        private static void WaitForStatus(ExampleUSBConnection connection, DeviceConnectionStatus status)
        {
            for (int i = 0; i < 300 && connection.Status != status; i++)
            {
                Thread.Sleep(20);
            }
            Assert.Equal(status, connection.Status);
        }

        [Fact]
        public void ReadyDevice_ConnectsOnline()
        {
            ExampleUSBConnection connection = Create(USBConnectionDemo.CreateNode("T1", true));
            List<int> progress = new List<int>();
            // Progress is read from the task handed out by BeginConnected, because the handler has
            // to attach before the task reports. The cast expects that task to be an AsyncTask.
            connection.BeginConnected += (s, e) => ((AsyncTask)e.Task).ProgressChanged += (o, p) => progress.Add(p.ProgressPercentage);

            Assert.True(Begin(connection).WaitDone(Timeout));

            Assert.Equal(DeviceConnectionStatus.Online, connection.Status);
            // A ready node passes only through checking and waiting, with no replug or driver
            // step.
            Assert.Equal(new[] { ConnectionStep.Checking, ConnectionStep.WaitReady }, steps);
            Assert.Equal(100, progress[progress.Count - 1]);
            Assert.Equal(new[] { "Connected", "EndConnected Online" }, events);
            ConnectionDataCollector collector = ConnectionDataCollector.GetInstance(connection);
            // GetInstance gives the collector tied to this connection, which holds the result and
            // the name of the last step.
            Assert.Equal("success", collector.GetDataValue("Connect_Result"));
            Assert.Equal("WaitReadyStepName", collector.GetDataValue("Connect_Step"));
        }

        [Fact]
        public void DeviceWithoutDebugInterface_WaitsForIt()
        {
            DeviceNodeInfo node = USBConnectionDemo.CreateNode("T2", false);
            ExampleUSBConnection connection = Create(node);

            IAsyncTask task = Begin(connection);
            // The connect is expected to stay in NeedDebuggingMode until the node gains its debug
            // interface. Adding the interface only after that status is seen shows that the wait
            // ends the connect, not the first check.
            WaitForStatus(connection, DeviceConnectionStatus.NeedDebuggingMode);
            USBConnectionDemo.AddDebugInterface(node);

            Assert.True(task.WaitDone(Timeout));
            Assert.Equal(DeviceConnectionStatus.Online, connection.Status);
            Assert.Equal("ok", ConnectionDataCollector.GetInstance(connection).FindStepInfo("Step_USBDebug").info);
        }

        [Fact]
        public void NodeNeedingRestart_AsksForReplug()
        {
            DeviceNodeInfo node = USBConnectionDemo.CreateNode("T3", true);
            // A node in NeedRestart ends the connect with NeedReplug. WaitDone returns false for
            // that failed end, and no Connected event is raised.
            node.Status = DeviceNodeStatus.NeedRestart;
            ExampleUSBConnection connection = Create(node);

            Assert.False(Begin(connection).WaitDone(Timeout));
            Assert.Equal(DeviceConnectionStatus.NeedReplug, connection.Status);
            Assert.Equal(new[] { "EndConnected NeedReplug" }, events);
        }

        [Fact]
        public void DeviceWithoutDrivers_StartsTheDriverUpdate()
        {
            DeviceNodeInfo node = USBConnectionDemo.CreateNode("T4", true);
            node.Status = DeviceNodeStatus.FailedInstall;
            ExampleUSBConnection connection = Create(node);

            Assert.False(Begin(connection).WaitDone(Timeout));

            Assert.Equal(DeviceConnectionStatus.NeedDrivers, connection.Status);
            // LastDriverUpdate holds the driver update that the failed connect started, so it can
            // be awaited on its own.
            Assert.NotNull(connection.LastDriverUpdate);
            // The update stops where it first reads a hidden string.
            Assert.False(connection.LastDriverUpdate.WaitDone(Timeout));
            // Once that update has ended, the install wait returns true even with a zero timeout.
            Assert.True(connection.WaitDriverInstallDone(null, 0));
            Assert.Equal(new[] { "EndConnected NeedDrivers" }, events);
        }

        [Fact]
        public void SkipDrivers_StartsNoDriverUpdate()
        {
            DeviceNodeInfo node = USBConnectionDemo.CreateNode("T5", true);
            node.Status = DeviceNodeStatus.FailedInstall;
            ExampleUSBConnection connection = Create(node);

            // With SkipDrivers the same failed install leaves the connection Offline instead of
            // NeedDrivers, and no update is started.
            Assert.False(Begin(connection, ConnectionOptions.SkipDrivers).WaitDone(Timeout));

            Assert.Null(connection.LastDriverUpdate);
            Assert.Equal(DeviceConnectionStatus.Offline, connection.Status);
            Assert.Equal(new[] { "EndConnected Offline" }, events);
            Assert.Equal("fail", ConnectionDataCollector.GetInstance(connection).GetDataValue("Connect_Result"));
        }

        [Fact]
        public void CancelWhileWaitingForDebugging_EndsTheConnect()
        {
            ExampleUSBConnection connection = Create(USBConnectionDemo.CreateNode("T7", false));

            IAsyncTask task = Begin(connection);
            WaitForStatus(connection, DeviceConnectionStatus.NeedDebuggingMode);
            // The connect task itself is cancelled: CancelConnect cancels the running wait first,
            // so the connect may see the wait end before it sees its own cancel.
            task.Cancel();

            // The end event still reports the status it stopped in, NeedDebuggingMode, with
            // Cancelled set, and the debug step is logged as cancel.
            Assert.False(task.WaitDone(Timeout));
            Assert.Equal(new[] { "EndConnected NeedDebuggingMode cancelled" }, events);
            Assert.Equal("cancel", ConnectionDataCollector.GetInstance(connection).FindStepInfo("Step_USBDebug").info);
        }

        [Fact]
        public void FailedAttempt_IsRetriedThroughTheQuickRepair()
        {
            DeviceNodeInfo node = USBConnectionDemo.CreateNode("T8", true);
            ExampleUSBConnection connection = Create(node);
            int finalConnections = 0;
            // Counting FinalConnection calls shows the number of attempts. The expected two means
            // one forced failure followed by one successful retry.
            connection.FinalConnection += (s, e) =>
            {
                // The first attempt fails and leaves the node unable to start.
                if (++finalConnections == 1)
                {
                    e.Status = DeviceConnectionStatus.Offline;
                    node.Status = DeviceNodeStatus.FailedStart;
                }
            };
            connection.ConnectStepChanged += (s, e) =>
            {
                // The user replugs the device: it comes back working.
                if (e.Step == ConnectionStep.NeedReplug)
                {
                    // The replug is run on a background task after 300 ms, so the connect is
                    // already waiting when OnPlugged tells it the device is back with a working
                    // node.
                    Task.Delay(300).ContinueWith(t => { node.Status = DeviceNodeStatus.OK; connection.OnPlugged(); });
                }
            };

            Assert.True(Begin(connection).WaitDone(Timeout));

            Assert.Equal(2, finalConnections);
            Assert.Contains(ConnectionStep.NeedReplug, steps);
            Assert.Equal(DeviceConnectionStatus.Online, connection.Status);
        }

        [Fact]
        public void DeviceRemovedDuringTheQuickRepair_FailsTwentySecondsLater()
        {
            DeviceNodeInfo node = USBConnectionDemo.CreateNode("T11", true);
            ExampleUSBConnection connection = Create(node);
            // Every attempt fails here, so the connect always reaches the replug step and never
            // gets a working node back.
            connection.FinalConnection += (s, e) =>
            {
                e.Status = DeviceConnectionStatus.Offline;
                node.Status = DeviceNodeStatus.FailedStart;
            };
            connection.ConnectStepChanged += (s, e) =>
            {
                // The user unplugs the device and does not plug it in again; a collection runs.
                if (e.Step == ConnectionStep.NeedReplug)
                {
                    // OnLosted reports the unplug, and the forced collection runs while the repair
                    // is still waiting.
                    Task.Delay(300).ContinueWith(t => { connection.OnLosted(); GC.Collect(); GC.WaitForPendingFinalizers(); });
                }
            };

            IAsyncTask task = Begin(connection);

            // False with state Completed means the task ended without success, and it ended inside
            // the 30 second Timeout instead of timing out.
            Assert.False(task.WaitDone(Timeout));
            Assert.Equal(AsyncTaskState.Completed, task.State);
        }

        [Fact]
        public void FixOffline_RestartsAndRefreshesTheNode()
        {
            DeviceNodeInfo node = USBConnectionDemo.CreateNode("T9", true);
            node.Status = DeviceNodeStatus.FailedStart;
            ExampleUSBConnection connection = Create(node);
            int preventingChanges = 0;
            // The offline repair is expected to change the prevented events exactly twice.
            connection.PreventingEventsChanged += (s, e) => preventingChanges++;

            // The repair of a FailedStart node is expected to leave the node OK and available
            // again.
            Assert.True(connection.FixOffline(true).WaitDone(Timeout));

            Assert.Equal(DeviceNodeStatus.OK, node.Status);
            Assert.True(node.IsAvailable);
            Assert.Equal(2, preventingChanges);
        }

        [Fact]
        public void WaitForPendingInstallEvents_FollowsTheInstall()
        {
            DeviceNodeInfo node = USBConnectionDemo.CreateNode("T10", true);
            ExampleUSBConnection connection = Create(node);

            // With no install in progress the wait returns true at once.
            Assert.True(connection.WaitForPendingInstallEvents(null, 5000));
            node.BeginDriverInstall();
            // The install is ended as failed 200 ms later, well inside the 5 second limit, and the
            // wait is expected to follow it and return false.
            Task.Delay(200).ContinueWith(t => node.EndDriverInstall(false));
            Assert.False(connection.WaitForPendingInstallEvents(null, 5000));
        }

        [Fact]
        public void Eject_DisconnectsAndEjectsTheNode()
        {
            DeviceNodeInfo node = USBConnectionDemo.CreateNode("T11", true);
            ExampleUSBConnection connection = Create(node);
            Assert.True(Begin(connection).WaitDone(Timeout));
            // The connect's own events are cleared, so only the eject's events are compared.
            events.Clear();

            Assert.True(connection.Eject(EjectDeviceOptions.Default, null, null).WaitDone(Timeout));

            // Eject is expected to raise DisConnected and then Losted, leave the node unavailable
            // and set the status to Unplug.
            Assert.False(node.IsAvailable);
            Assert.Equal(DeviceConnectionStatus.Unplug, connection.Status);
            Assert.Equal(new[] { "DisConnected", "Losted" }, events);
        }
    }
}

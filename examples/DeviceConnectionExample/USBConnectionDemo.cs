/*
 * Connects ExampleUSBConnection instances to made-up device nodes in several cases: a ready phone,
 * one whose debug interface appears only during the connect, one whose node needs a restart, and
 * one without drivers. A final part covers FixOffline, a pending driver install and eject. The
 * nodes are shared mutable objects: the demo moves a device along by changing a node's status or
 * children while its connection runs. Data collection reports go to a local server, and its
 * received requests are listed at the end.
 */
using System;
using System.Threading;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Info;
using ZALRELIN.Stubs;

namespace DeviceConnectionExample
{
    /// <summary>
    /// USB connections through the application's subclass, to devices of the device-node stand-in.
    /// </summary>
    public static class USBConnectionDemo
    {
        /// <summary>
        /// A phone's node as the device tree shows it, with its debug (ADB) interface unless told
        /// otherwise.
        /// </summary>
        public static DeviceNodeInfo CreateNode(string serial, bool withDebugInterface)
        {
            DeviceNodeInfo node = new DeviceNodeInfo(@"USB\VID_18D1&PID_4EE7\" + serial);
            node.Manufacturer = "Google";
            node.Product = "Pixel 7";
            if (withDebugInterface)
            {
                AddDebugInterface(node);
            }
            return node;
        }

        public static void AddDebugInterface(DeviceNodeInfo node)
        {
            // The child's id is the parent's id with "&MI_01" appended. Adding this child after a
            // connect has started is how the second case turns debugging on.
            DeviceNodeInfo adb = new DeviceNodeInfo(node.Id + "&MI_01");
            adb.ClassId = 0xFF;
            adb.SubClassId = 0x42;
            adb.ProtocolId = 0x01;
            node.AddChild(adb);
        }

        /// <summary>
        /// The application's connection to the node, answering FinalConnection with the target.
        /// </summary>
        public static ExampleUSBConnection CreateConnection(DeviceNodeInfo node)
        {
            ExampleUSBConnection connection = new ExampleUSBConnection(new USBDeviceBaseInfo(node, "Pixel 7", "Google", "",
                "Pixel 7", AndroidOSPlatform.Android, "", "", false));
            // The target is cast straight to the status enum, so the answered status has the
            // target's underlying value.
            connection.FinalConnection += (sender, e) => e.Status = (DeviceConnectionStatus)e.ToStatus;
            return connection;
        }

        public static bool Connect(ExampleUSBConnection connection)
        {
            // Blocks without a timeout until the connect task ends, and returns its result.
            return connection.BeginConnect(DeviceConnectionToStatus.Online, IntPtr.Zero, ConnectionOptions.None, null, null)
                .WaitDone(Timeout.Infinite);
        }

        public static void Run()
        {
            using (LocalServer server = new LocalServer())
            {
                // Set before any connection exists, so that collector reports from these connects
                // go to the local server.
                BaseConfig.Instance.DataCollectUrl = server.Url("collect/");

                Console.WriteLine("A device with drivers and debug interface");
                DeviceNodeInfo node = CreateNode("USB0001", true);
                ExampleUSBConnection connection = CreateConnection(node);
                connection.ConnectStepChanged += (sender, e) => Console.WriteLine("  step {0} ({1})", e.Step, e.Name);
                connection.Connected += (sender, e) => Console.WriteLine("  event Connected");
                connection.EndConnected += (sender, e) => Console.WriteLine("  event EndConnected, status {0}", e.Status);
                connection.BeginConnected += (sender, e) =>
                    ((AsyncTask)e.Task).ProgressChanged += (o, p) => Console.WriteLine("  progress {0}%", p.ProgressPercentage);
                Console.WriteLine("  connect: {0}, status {1}, collected result {2}", Connect(connection), connection.Status,
                    ConnectionDataCollector.GetInstance(connection).GetDataValue("Connect_Result"));

                Console.WriteLine("A device without its debug interface");
                DeviceNodeInfo noDebug = CreateNode("USB0002", false);
                ExampleUSBConnection debugging = CreateConnection(noDebug);
                IAsyncTask task = debugging.BeginConnect(DeviceConnectionToStatus.Online, IntPtr.Zero, ConnectionOptions.None, null, null);
                // The body is empty: the condition polls every 50 ms until the status reaches
                // NeedDebuggingMode or the task ends.
                while (debugging.Status != DeviceConnectionStatus.NeedDebuggingMode && !task.WaitDone(50))
                {
                }
                Console.WriteLine("  status {0}; the user turns debugging on", debugging.Status);
                // The interface is added while the connect task is still running, and the next
                // line waits for that task to finish.
                AddDebugInterface(noDebug);
                Console.WriteLine("  connect: {0}, status {1}", task.WaitDone(Timeout.Infinite), debugging.Status);

                Console.WriteLine("A device whose node needs a restart");
                DeviceNodeInfo restart = CreateNode("USB0003", true);
                // The node status is set before the connection is created, so the connect starts
                // on a node that needs a restart.
                restart.Status = DeviceNodeStatus.NeedRestart;
                ExampleUSBConnection replug = CreateConnection(restart);
                Console.WriteLine("  connect: {0}, status {1}", Connect(replug), replug.Status);

                Console.WriteLine("A device without drivers");
                DeviceNodeInfo noDrivers = CreateNode("USB0004", true);
                // A failed install makes ConnectPrepareCheck leave out DriverOk, the case in which
                // the connection starts a driver update.
                noDrivers.Status = DeviceNodeStatus.FailedInstall;
                ExampleUSBConnection drivers = CreateConnection(noDrivers);
                Console.WriteLine("  connect: {0}, status {1}", Connect(drivers), drivers.Status);
                // LastDriverUpdate is set by the DriverInstallStart override; the printout shows
                // whether it was set, then waits for that update's result.
                Console.WriteLine("  the driver update started: {0}, its result {1} (it stops at the first hidden string it reads)", drivers.LastDriverUpdate != null,
                    drivers.LastDriverUpdate.WaitDone(Timeout.Infinite));

                Console.WriteLine("Fix offline, pending installs, eject");
                // The restart node is moved to FailedStart before FixOffline, and its status is
                // printed again after FixOffline ends.
                restart.Status = DeviceNodeStatus.FailedStart;
                Console.WriteLine("  FixOffline: {0}, node {1}", replug.FixOffline(false).WaitDone(Timeout.Infinite), restart.Status);
                node.BeginDriverInstall();
                // The install ends on the thread pool after 200 ms, while
                // WaitForPendingInstallEvents waits for up to 5000 ms.
                System.Threading.Tasks.Task.Delay(200).ContinueWith(t => node.EndDriverInstall(true));
                Console.WriteLine("  WaitForPendingInstallEvents: {0}", connection.WaitForPendingInstallEvents(null, 5000));
                // These handlers go on before Eject, so its disconnect and loss events are
                // printed.
                connection.DisConnected += (sender, e) => Console.WriteLine("  event DisConnected");
                connection.Losted += (sender, e) => Console.WriteLine("  event Losted");
                Console.WriteLine("  Eject: {0}, node available {1}, status {2}",
                    connection.Eject(EjectDeviceOptions.Default, null, null).WaitDone(Timeout.Infinite), node.IsAvailable, connection.Status);

                // A fixed half-second pause lets background uploads arrive before the server's
                // requests are listed.
                Thread.Sleep(500);
                foreach (ReceivedRequest request in server.Received)
                {
                    Console.WriteLine("  data-collection server got {0} {1}", request.Method, request.Path);
                }
            }
        }
    }
}

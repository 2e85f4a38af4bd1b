/*
 * Entry point: drives a WirelessConnection for the address given as the only argument. It runs the
 * connect lifecycle: connects to each target status, then disconnect, eject and plug, a joined
 * connect and a cancelled one, prevented reboot and held-back events, wait-ready, auth retry and
 * TCP listen. It then disposes the connection and runs the other demos in turn. Subscribe hooks
 * every event first, so each phase's events are printed, and Wait blocks on each task with no
 * timeout, so the phases run strictly one after another. The static cancelOnStep flag is how the
 * main flow tells the step handler to cancel.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Info;

namespace DeviceConnectionExample
{
    /// <summary>
    /// Drives the library as a phone manager would: one wireless device, given on the command line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// How long the application takes to confirm a device in FinalConnection
        /// </summary>
        private const int ConfirmMilliseconds = 200;

        /// <summary>
        /// Read by the ConnectStepChanged handler; true only around the cancelled connect.
        /// </summary>
        private static bool cancelOnStep;

        public static int Main(string[] args)
        {
            // With no address the usage text is printed and the exit code is 2; otherwise Main
            // returns 0 at the end.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: DeviceConnectionExample <device address>");
                return 2;
            }
            string address = args[0];
            // The address serves as the id and inside the display name, and it is set again on
            // Address for the wireless connection.
            DeviceBaseInfo info = new DeviceBaseInfo(address, address, "Wireless device " + address, "", "", "",
                AndroidOSPlatform.Android, "", "", false);
            info.Address = address;
            WirelessConnection connection = new WirelessConnection(info, DeviceConnectionMode.Wireless);
            // Handlers go on before the first connect, so that its BeginConnected already attaches
            // the progress printer.
            Subscribe(connection);

            Section("Connect to Exists, Ready and Online");
            // Three connects in rising order of target; the status is printed after each one ends.
            Connect(connection, DeviceConnectionToStatus.Exists);
            Connect(connection, DeviceConnectionToStatus.Ready);
            Connect(connection, DeviceConnectionToStatus.Online);

            Section("Disconnect, eject, plug");
            Wait("DisConnect", connection.DisConnect(null, null));
            Wait("Eject", connection.Eject(EjectDeviceOptions.Default, null, null));
            connection.OnPlugged();
            Console.WriteLine("  status {0}", connection.Status);

            Section("A second connect joins the running one");
            // The second call comes while the first connect is still running. The printout shows
            // whether both got the same task, and Completed shows which user states are reported.
            IAsyncTask first = connection.BeginConnect(DeviceConnectionToStatus.Online, IntPtr.Zero,
                ConnectionOptions.None, Completed, "first caller");
            IAsyncTask second = connection.BeginConnect(DeviceConnectionToStatus.Online, IntPtr.Zero,
                ConnectionOptions.None, Completed, "second caller");
            Console.WriteLine("  same task: {0}", ReferenceEquals(first, second));
            Wait("joined connect", first);

            Section("Cancel a connect");
            Wait("DisConnect", connection.DisConnect(null, null));
            // While set, every step change cancels the connect. It is cleared afterwards so that
            // later connects run to their end.
            cancelOnStep = true;
            Wait("cancelled connect", connection.BeginConnect(DeviceConnectionToStatus.Online, IntPtr.Zero,
                ConnectionOptions.None, null, null));
            cancelOnStep = false;

            Section("Shutdown and reboot while reboot is prevented");
            connection.BeginPreventReboot();
            Wait("Shutdown(Reboot)", connection.Shutdown(DeviceShutdownKind.Reboot, null, null));
            // EndPreventReboot's bool is printed as whether a reconnect is needed after the reboot
            // that came while reboots were prevented.
            Console.WriteLine("  EndPreventReboot: reconnect needed = {0}", connection.EndPreventReboot());

            Section("Events held back while connecting, then replayed");
            // AllConnect events are held back during this connect; EndPreventEvents(true) then
            // returns the bool printed as replayed.
            connection.BeginPreventEvents(PreventingEvents.AllConnect);
            Connect(connection, DeviceConnectionToStatus.Online);
            Console.WriteLine("  EndPreventEvents: replayed = {0}", connection.EndPreventEvents(true));

            Section("Wait ready, retry auth, TCP listen");
            Wait("WaitReady", connection.WaitReady(WaitReadyState.Ready, ConnectionOptions.None, null, null));
            Wait("RetryAuth", connection.RetryAuth(null, null));
            // Port 0 on loopback lets the operating system choose a free port.
            Wait("StartTcpListen", connection.StartTcpListen(new IPEndPoint(IPAddress.Loopback, 0), null, null));
            Wait("StopTcpListen", connection.StopTcpListen(null, null));

            // Disposed before the other demos, which build their own connections and hubs.
            connection.Dispose();

            Section("Driver database");
            DriverDatabaseDemo.Run();

            Section("Connection data collection");
            DataCollectionDemo.Run();

            Section("Driver installs");
            DriverInstallDemo.Run();

            Section("Hub events");
            HubEventsDemo.Run();

            Section("USB connections");
            USBConnectionDemo.Run();
            return 0;
        }

        private static void Subscribe(WirelessConnection connection)
        {
            connection.BeginConnected += (sender, e) =>
            {
                Console.WriteLine("  event BeginConnected, status {0}", e.Status);
                ((AsyncTask)e.Task).ProgressChanged += Progress;
            };
            connection.EndConnected += (sender, e) =>
                Console.WriteLine("  event EndConnected, status {0}, cancelled {1}", e.Status, e.Cancelled);
            connection.ConnectStepChanged += (sender, e) =>
            {
                Console.WriteLine("  step {0} ({1})", e.Step, e.Name);
                if (cancelOnStep)
                {
                    Console.WriteLine("  CancelConnect");
                    // Called from inside the step handler itself, on each step change while
                    // cancelOnStep is true.
                    connection.CancelConnect();
                }
            };
            connection.FinalConnection += (sender, e) =>
            {
                // The application confirms the device, then settles the status the target asks for.
                Thread.Sleep(ConfirmMilliseconds);
                // An Online target is answered with Online, every other target with Ready; for
                // example, an Exists target gets Ready.
                e.Status = e.ToStatus == DeviceConnectionToStatus.Online
                    ? DeviceConnectionStatus.Online : DeviceConnectionStatus.Ready;
                Console.WriteLine("  event FinalConnection: answered {0}", e.Status);
            };
            connection.Connected += (sender, e) => Console.WriteLine("  event Connected");
            connection.DisConnected += (sender, e) => Console.WriteLine("  event DisConnected");
            connection.Plugged += (sender, e) => Console.WriteLine("  event Plugged");
            connection.Losted += (sender, e) => Console.WriteLine("  event Losted");
            connection.ConnectCompleted += (sender, e) => Console.WriteLine("  event ConnectCompleted");
            connection.PreventingEventsChanged += (sender, e) =>
                Console.WriteLine("  event PreventingEventsChanged, preventing {0}", connection.IsPreventingEvents);
            connection.PreventingRebootChanged += (sender, e) =>
                Console.WriteLine("  event PreventingRebootChanged, preventing {0}", connection.IsPreventingReboot);
            connection.Disposed += (sender, e) => Console.WriteLine("  event Disposed");
        }

        private static void Connect(WirelessConnection connection, DeviceConnectionToStatus toStatus)
        {
            Console.WriteLine("BeginConnect {0}", toStatus);
            Wait("connect", connection.BeginConnect(toStatus, IntPtr.Zero, ConnectionOptions.None, null, null));
            Console.WriteLine("  status {0}", connection.Status);
        }

        private static void Wait(string name, IAsyncTask task)
        {
            // Timeout.Infinite blocks until the task ends; the bool it returns is printed as the
            // result.
            Console.WriteLine("  {0}: result {1}", name, task.WaitDone(Timeout.Infinite));
        }

        private static void Completed(object sender, SyncCompletedEventArgs e)
        {
            // UserState is the last argument given to BeginConnect, here "first caller" or "second
            // caller".
            Console.WriteLine("  completed for {0}", e.UserState);
        }

        private static void Progress(object sender, ProgressChangedEventArgs e)
        {
            // Attached per connect by the BeginConnected handler, so percentages from each connect
            // are printed.
            Console.WriteLine("  progress {0}%", e.ProgressPercentage);
        }

        private static void Section(string title)
        {
            Console.WriteLine();
            Console.WriteLine("== " + title);
        }
    }
}

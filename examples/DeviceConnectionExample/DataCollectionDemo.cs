/*
 * Walks the connection data collector through one connect on a connection that only answers its
 * device info. It points the collect URL at a local HTTP server, gets the collector for the
 * connection, and reports steps, a daemon result, step changes, a log line and the end of the
 * connect. It then reads back what was recorded, prints the requests the server received, and
 * prunes old log files. The per-connection calls all take the same connection object the collector
 * was made for, and ReleaseAll runs before the server is disposed.
 */
using System;
using System.IO;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Info;
using ZALRELIN.Stubs;

namespace DeviceConnectionExample
{
    /// <summary>
    /// The connection data collector, for a made-up connection, against the data-collection server
    /// stand-in.
    /// </summary>
    public static class DataCollectionDemo
    {
        public static IUSBDeviceConnection CreateConnection(string serial)
        {
            // The serial ends the instance id; the check below prints whether looking up a
            // collector by that serial returns the very object GetInstance gave.
            DeviceNodeInfo node = new DeviceNodeInfo(@"USB\VID_18D1&PID_4EE7\" + serial);
            node.Manufacturer = "Google";
            node.Product = "Pixel 7";
            return MadeUpConnection.Create(new USBDeviceBaseInfo(node, "Pixel 7", "Google", "", "Pixel 7",
                AndroidOSPlatform.Android, "", "", false));
        }

        public static void Run()
        {
            using (LocalServer server = new LocalServer())
            {
                // Set before any collector exists, so that reports go to the collect/ path of the
                // local server.
                BaseConfig.Instance.DataCollectUrl = server.Url("collect/");
                IUSBDeviceConnection connection = CreateConnection("DEMO0001");
                ConnectionDataCollector collector = ConnectionDataCollector.GetInstance(connection);
                Console.WriteLine("  collector of the connection found by 'DEMO0001': {0}",
                    ReferenceEquals(collector, ConnectionDataCollector.FindInstance("DEMO0001")));

                ConnectionDataCollector.BeginConnect(connection);
                ConnectionDataCollector.SetStepInfo(connection, ConnectionDataCollectorKeys.Step_USBDebug, 0, "ok");
                ConnectionDataCollector.SetDaemonConnect(connection, 0, "daemon started");
                ConnectionDataCollector.OnStepChanged(connection, ConnectionStep.NeedAuth.ToString());
                ConnectionDataCollector.OnStepChanged(connection, ConnectionStep.Ready.ToString());
                ConnectionDataCollector.LogInfo(connection, "made-up connection is online");
                ConnectionDataCollector.EndConnect(connection, DeviceConnectionStatus.Online, false);
                // The printout reads back what the calls between BeginConnect and EndConnect left:
                // the connect result, and the info text of the auth and daemon steps.
                Console.WriteLine("  result {0}, auth step {1}, daemon step {2}",
                    collector.GetDataValue(ConnectionDataCollectorKeys.Connect_Result.ToString()),
                    collector.FindStepInfo(ConnectionDataCollectorKeys.Step_Auth.ToString()).info,
                    collector.FindStepInfo(ConnectionDataCollectorKeys.Step_DaemonConnect.ToString()).info);

                // Uploads arrive in the background, so this polls for up to ten seconds until
                // three requests are in; the loop prints whatever has arrived by then, even if
                // fewer.
                DriverDatabaseDemo.WaitFor(() => server.Received.Length >= 3);
                foreach (ReceivedRequest request in server.Received)
                {
                    Console.WriteLine("  server got {0} {1}", request.Path, request.Body);
                }

                string logFolder = Path.Combine(BaseConfig.MyAppDataPath, "log", "device");
                string oldLog = Path.Combine(logFolder, "old.log");
                // An empty file dated eight days back gives ClearLogFiles an old log to act on;
                // the printout shows whether it is gone and which files remain.
                File.WriteAllText(oldLog, "");
                File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-8));
                ConnectionDataCollector.ClearLogFiles(Path.Combine(logFolder, "dataCollector.json"));
                Console.WriteLine("  ClearLogFiles: old log removed {0}, files left {1}", !File.Exists(oldLog),
                    String.Join(", ", Array.ConvertAll(Directory.GetFiles(logFolder), Path.GetFileName)));
                ConnectionDataCollector.ReleaseAll();
            }
        }
    }
}

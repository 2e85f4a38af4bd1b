/*
 * Drives ConnectionDataCollector against a LocalServer that the data-collection address points to.
 * It checks that records, steps and log lines land on the collector of the right connection. It
 * also checks that ending a connect posts the start, the result, the device data and, on failure,
 * the log to paths under /collect/. Collectors live in static state, so Dispose releases them all
 * before stopping the server. Received paths are compared sorted, because posts may arrive in any
 * order.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceConnectionExample;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Stubs;

namespace DeviceConnection.Tests
{
    public class ConnectionDataCollectorTests : IDisposable
    {
        private readonly LocalServer server = new LocalServer();

        public ConnectionDataCollectorTests()
        {
            // Set in each test, since each test gets a new server on a new port.
            BaseConfig.Instance.DataCollectUrl = server.Url("collect/");
        }

        public void Dispose()
        {
            // Called while the server still listens, since ReleaseAll can post a connect left
            // running, as ReleaseAll_SubmitsAConnectLeftRunning shows.
            ConnectionDataCollector.ReleaseAll();
            server.Dispose();
        }

        /// <summary>
        /// The paths the collectors posted to, sorted.
        /// </summary>
        private string[] WaitForPaths(int count)
        {
            Func<string[]> paths = () => server.Received.Select(r => r.Path).OrderBy(p => p).ToArray();
            DriverDatabaseDemo.WaitFor(() => paths().Length >= count);
            // The wait ends once count requests have arrived; the pause lets any extra post arrive
            // too, so an unexpected request shows up in the result.
            Thread.Sleep(200);
            return paths();
        }

        [Fact]
        public void Records_GoToTheConnectionsCollector()
        {
            IUSBDeviceConnection first = DataCollectionDemo.CreateConnection("REC1");
            IUSBDeviceConnection second = DataCollectionDemo.CreateConnection("REC2");

            ConnectionDataCollector.SetStepInfo(first, ConnectionDataCollectorKeys.Step_USBDebug, 1, "timeout");
            ConnectionDataCollector.SetDataValue(first, ConnectionDataCollectorKeys.Connect_Info, "first");
            ConnectionDataCollector.SetDaemonConnect(second, 0, "daemon");
            ConnectionDataCollector.OnStepChanged(second, "NeedAuth");
            ConnectionDataCollector.LogInfo(second, "second line");
            // Logging by device node and by the id REC1 both reach first's collector, which is why
            // it is expected to hold two lines; the NOBODY line matches no connection and is
            // dropped.
            ConnectionDataCollector.Log(first.DeviceInfo.DeviceNode, ZALRELIN.Common.LogLevel.ERROR_, "first line");
            ConnectionDataCollector.Log("REC1", ZALRELIN.Common.LogLevel.INFO, "by id");
            ConnectionDataCollector.Log("NOBODY", ZALRELIN.Common.LogLevel.INFO, "dropped");

            ConnectionDataCollector one = ConnectionDataCollector.GetInstance(first);
            ConnectionDataCollector two = ConnectionDataCollector.GetInstance(second);
            Assert.Equal("timeout", one.FindStepInfo("Step_USBDebug").info);
            Assert.Equal("first", one.GetDataValue("Connect_Info"));
            Assert.Null(two.GetDataValue("Connect_Info"));
            Assert.Equal("daemon", two.FindStepInfo("Step_DaemonConnect").info);
            // OnStepChanged with NeedAuth fills both the Step_Auth step and the Connect_Step
            // value.
            Assert.Equal("NeedAuth", two.FindStepInfo("Step_Auth").info);
            Assert.Equal("NeedAuth", two.GetDataValue("Connect_Step"));
            Assert.Equal(2, one.LogLines.Length);
            Assert.Single(two.LogLines);
        }

        [Fact]
        public void EndConnect_SubmitsSuccess()
        {
            IUSBDeviceConnection connection = DataCollectionDemo.CreateConnection("OK1");
            ConnectionDataCollector.BeginConnect(connection);
            ConnectionDataCollector.OnStepChanged(connection, "NeedAuth");
            ConnectionDataCollector.OnStepChanged(connection, "Ready");
            ConnectionDataCollector.EndConnect(connection, DeviceConnectionStatus.Online, true);

            Assert.Equal(new[] { "/collect/connect_start", "/collect/connect_success", "/collect/data/device" }, WaitForPaths(3));
            string data = server.Received.Single(r => r.Path == "/collect/data/device").Body;
            Assert.Contains("\"Connect_Result\":\"success\"", data);
            // Ready following NeedAuth is expected to turn the auth step's status to 0 with info
            // success.
            Assert.Contains("\"Step_Auth\":{\"status\":0,\"info\":\"success\"}", data);
        }

        [Fact]
        public void EndConnect_SubmitsFailureWithLogAndCancelWithout()
        {
            IUSBDeviceConnection failing = DataCollectionDemo.CreateConnection("FAIL1");
            ConnectionDataCollector.BeginConnect(failing);
            ConnectionDataCollector.EndConnect(failing, DeviceConnectionStatus.Offline, false);
            // Offline with false counts as a failure: besides start, result and device data, the
            // log is posted, and it holds the connect-end line.
            Assert.Equal(new[] { "/collect/connect_fail", "/collect/connect_start", "/collect/data/device", "/collect/log" }, WaitForPaths(4));
            Assert.Contains("\"Connect_Result\":\"fail\"", server.Received.Single(r => r.Path == "/collect/data/device").Body);
            Assert.Contains("Device connect end, status...Offline", server.Received.Single(r => r.Path == "/collect/log").Body);

            IUSBDeviceConnection cancelled = DataCollectionDemo.CreateConnection("CANCEL1");
            ConnectionDataCollector.BeginConnect(cancelled);
            ConnectionDataCollector.EndConnect(cancelled, DeviceConnectionStatus.Unplug, false);
            // Six in all: the cancelled connect adds two posts, one to data/device and none to
            // log, so Unplug is reported as cancel without sending the log.
            string[] paths = WaitForPaths(6);
            Assert.Equal(2, paths.Count(p => p == "/collect/data/device"));
            Assert.Single(paths, p => p == "/collect/log");
            Assert.Contains("\"Connect_Result\":\"cancel\"", server.Received.Last(r => r.Path == "/collect/data/device").Body);
        }

        [Fact]
        public void ReleaseAll_SubmitsAConnectLeftRunning()
        {
            IUSBDeviceConnection connection = DataCollectionDemo.CreateConnection("EXIT1");
            ConnectionDataCollector.BeginConnect(connection);
            ConnectionDataCollector.GetInstance(DataCollectionDemo.CreateConnection("REL1"));
            // Released by the collector's key, not by its id; FindInstance by id then finds
            // nothing.
            ConnectionDataCollector.ReleaseInstance("Google_Pixel 7_6353_REL1");
            Assert.Null(ConnectionDataCollector.FindInstance("REL1"));

            ConnectionDataCollector.ReleaseAll();

            // Asserted right after ReleaseAll with no wait, so the test expects the exit result to
            // be posted before ReleaseAll returns.
            Assert.Contains("\"Connect_Result\":\"exit\"", server.Received.Single(r => r.Path == "/collect/data/device").Body);
            Assert.Null(ConnectionDataCollector.FindInstance("EXIT1"));
        }

        [Fact]
        public void ClearLogFiles_RemovesOnlyOldFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DeviceConnection.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string oldFile = Path.Combine(folder, "old.log");
            string newFile = Path.Combine(folder, "new.log");
            File.WriteAllText(oldFile, "");
            File.WriteAllText(newFile, "");
            File.SetLastWriteTime(oldFile, DateTime.Now.AddDays(-8));

            // The json path is never created; the folder it names is the one cleared, and only the
            // file dated eight days back is expected to go.
            Assert.True(ConnectionDataCollector.ClearLogFiles(Path.Combine(folder, "dataCollector.json")));

            Assert.False(File.Exists(oldFile));
            Assert.True(File.Exists(newFile));
            Directory.Delete(folder, true);
        }
    }
}

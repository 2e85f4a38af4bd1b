/*
 * Collects connection diagnostics and usage statistics for USB-attached devices, with one
 * collector instance per device ID. The ID is built from the device node, and static wrappers turn
 * a connection or node into that ID and forward each call to the matching instance in a locked
 * registry. An attempt runs from BeginConnect to EndConnect. EndConnect records the elapsed time
 * and PC details, classifies the outcome, updates counters, submits the gathered data, and also
 * submits the log file when the attempt failed. Success and failure counts are also aggregated and
 * flushed hourly or at program exit through ReleaseAll. The first collector created starts a
 * background cleanup of old files in the log directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALRELIN.Common;
using ZALRELIN.UI.DataCollectUtil;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// GetInstance keeps one collector per data ID in the static registry. The lifetime counters on
    /// an instance last until it is removed from the registry.
    /// </summary>
    public class ConnectionDataCollector : LogCollector
    {
        /// <summary>
        /// Maps a data ID to its collector. Every read and write of it in this class happens inside
        /// lock (m_Lock).
        /// </summary>
        private static IDictionary<string, ConnectionDataCollector> m_DataCollectors = new Dictionary<string, ConnectionDataCollector>();
        private static object m_Lock = new object();
        /// <summary>
        /// Set by the first InitConnectionDataCollector call, so later calls skip starting the
        /// cleanup task.
        /// </summary>
        private static bool m_bInited = false;
        /// <summary>
        /// The log file path handed to the base constructor. ClearLogFiles scans the directory of
        /// this same path.
        /// </summary>
        private static string m_LogFileName = PathUtils.Combine(ZALRELIN.Configuration.BaseConfig.MyAppDataPath, "log", "device", "dataCollector.json");

        /// <summary>
        /// Outcome of the latest classified attempt, set by OnSuccess, OnFail or OnCancel.
        /// EndConnect submits the log file only when it is fail.
        /// </summary>
        private enum ConnectResult
        {
            success = 0,
            fail = 1,
            cancel = 2,
            programexit = 3,
        };

        /// <summary>
        /// Each construction calls InitConnectionDataCollector, but only the first call does any
        /// work.
        /// </summary>
        public ConnectionDataCollector(string dataID)
            : base(m_LogFileName)
        {
            m_strDataID = dataID;
            InitConnectionDataCollector();
        }

        static SyncCompletedHandler m_handlerClearLogFiles;

        /// <summary>
        /// Written as ConnectionVersion at the start of every attempt.
        /// </summary>
        string m_strVersion = "3.0.12310.1001";
        string m_strStepName = string.Empty;

        /// <summary>
        /// Lifetime counters for this instance. Unlike the m_iDup counters, they are never reset
        /// here.
        /// </summary>
        int m_iTotalConnect = 0;
        int m_iSuccessConnect = 0;
        int m_iFailConnect = 0;

        /// <summary>
        /// Starts as cancel, so an attempt ending in Recovery or NeedAuth before any success or
        /// failure still reports cancel.
        /// </summary>
        ConnectResult m_connectResult = ConnectResult.cancel;

        /// <summary>
        /// Counts BeginConnect calls. It doubles as the "total" in log lines and as the "connect"
        /// field of aggregate records.
        /// </summary>
        int m_iConnectIndex = 0;
        /// <summary>
        /// Tick taken at BeginConnect. EndConnect turns the difference into whole seconds for
        /// Connect_Time.
        /// </summary>
        int m_iStartTick = 0;
        string m_strDataID;
        /// <summary>
        /// True between BeginConnect and EndConnect. ReleaseAll relies on it to report an attempt
        /// that was still open at exit.
        /// </summary>
        bool m_bMaybeInConnecting = false;

        /// <summary>
        /// Window counters: attempts since the last aggregate flush. They are zeroed when their
        /// record is sent.
        /// </summary>
        int m_iDupConnectTotal = 0;
        int m_iDupSuccessTotal = 0;
        int m_iDupFailTotal = 0;
        /// <summary>
        /// Start of the current aggregation window. It is set at construction and reset on each
        /// flush.
        /// </summary>
        int m_iDupStartTick = Environment.TickCount;

        private int TotalConnect
        {
            get { return m_iTotalConnect; }
            set { m_iTotalConnect = value; }
        }

        private int SuccessConnect
        {
            get { return m_iSuccessConnect; }
            set { m_iSuccessConnect = value; }
        }

        private int FailConnect
        {
            get { return m_iFailConnect; }
            set { m_iFailConnect = value; }
        }

        ~ConnectionDataCollector()
        {

        }

        /// <summary>
        /// Builds the cleanup delegate once and runs it on an AsyncTask, so deleting old log files
        /// does not block the caller that created the first collector.
        /// </summary>
        public static void InitConnectionDataCollector()
        {
            if (!m_bInited)
            {
                m_bInited = true;

                if (null == m_handlerClearLogFiles)
                {
                    m_handlerClearLogFiles = new SyncCompletedHandler(OnClearLogFiles);
                }

                AsyncTask task = new AsyncTask(m_handlerClearLogFiles, null);
                task.Start();
            }
        }

        public static void UnInitConnectionDataCollector()
        {

        }

        /// <summary>
        /// A null connection yields an empty ID, which GetInstance then uses like any other key.
        /// </summary>
        protected static string FormatID(IUSBDeviceConnection connection)
        {
            if (null != connection)
            {
                return FormatID(connection.DeviceInfo.DeviceNode);
            }

            return string.Empty;
        }

        /// <summary>
        /// Example: manufacturer "maker", product "phone", VID "18D1" and serial "X1" give
        /// "maker_phone_18D1_X1". PID is not part of the ID, so devices that differ only in PID
        /// share a collector.
        /// </summary>
        protected static string FormatID(IDeviceNodeInfo nodeInfo)
        {
            return string.Format("{0}_{1}_{2}_{3}", nodeInfo.Manufacturer, nodeInfo.Product, nodeInfo.VID, nodeInfo.SerialNumber);
        }

        /// <summary>
        /// Lookup and creation both happen inside the lock, so concurrent callers with the same ID
        /// receive the same instance. A null ID makes the dictionary throw.
        /// </summary>
        public static ConnectionDataCollector GetInstance(string dataID)
        {
            lock (m_Lock)
            {
                if (m_DataCollectors.ContainsKey(dataID))
                {
                    return m_DataCollectors[dataID];
                }

                ConnectionDataCollector dataCollector = new ConnectionDataCollector(dataID);
                m_DataCollectors.Add(dataID, dataCollector);
                return dataCollector;
            }
        }

        /// <summary>
        /// Matches by substring, not by equality, and returns the first matching key in dictionary
        /// enumeration order. For example, "X1" finds "maker_phone_18D1_X1". Unlike GetInstance, it
        /// never creates an instance. It returns null for a null or empty id, or when no key
        /// matches.
        /// </summary>
        public static ConnectionDataCollector FindInstance(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            lock (m_Lock)
            {
                foreach (string key in m_DataCollectors.Keys)
                {
                    if (key.Contains(id))
                    {
                        return m_DataCollectors[key];
                    }
                }

                return null;
            }
        }

        public static ConnectionDataCollector GetInstance(IUSBDeviceConnection connection)
        {
            return ConnectionDataCollector.GetInstance(ConnectionDataCollector.FormatID(connection));
        }

        public static ConnectionDataCollector GetInstance(IDeviceNodeInfo nodeInfo)
        {
            return ConnectionDataCollector.GetInstance(ConnectionDataCollector.FormatID(nodeInfo));
        }

        /// <summary>
        /// Removes the instance without flushing its aggregates or reporting an open attempt, which
        /// ReleaseAll does.
        /// </summary>
        public static void ReleaseInstance(string dataID)
        {
            lock (m_Lock)
            {
                if (m_DataCollectors.ContainsKey(dataID))
                {
                    m_DataCollectors.Remove(dataID);
                }
            }
        }

        /// <summary>
        /// Intended for program exit. For each collector it first reports any attempt still in
        /// progress, then submits its aggregates immediately, and only then empties the registry.
        /// Any later GetInstance call starts fresh with zeroed counters.
        /// </summary>
        public static void ReleaseAll()
        {
            lock (m_Lock)
            {
                foreach (var data in m_DataCollectors)
                {
                    data.Value.CheckConnectingOnProgramExit();
                    data.Value.CollectDuplicateConnectData(true);

                }

                m_DataCollectors.Clear();
            }
        }

        /// <summary>
        /// This takes a file path, not a folder, and scans that file's directory. It deletes files
        /// whose last write is more than seven days before now; one that cannot be deleted is skipped.
        /// Errors are swallowed and the result is always true, so callers cannot tell whether
        /// anything was deleted.
        /// </summary>
        public static bool ClearLogFiles(string dir)
        {
            try
            {
                // Path.GetDirectoryName returns null for a root or null path. DirectoryInfo then
                // throws, and the outer catch swallows the exception.
                DirectoryInfo folder = new DirectoryInfo(Path.GetDirectoryName(dir));

                if (null != folder)
                {
                    //遍历文件夹
                    FileInfo[] fileList = folder.GetFiles();
                    var deletedDate = DateTime.Now.AddDays(-7);

                    foreach (FileInfo file in fileList)
                    {
                        if (file.LastWriteTime < deletedDate)
                        {
                            try
                            {
                                File.Delete(file.FullName);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Callback for the AsyncTask started in InitConnectionDataCollector. It ignores its
        /// arguments and always cleans the directory of m_LogFileName.
        /// </summary>
        private static void OnClearLogFiles(object sender, SyncCompletedEventArgs e)
        {
            ClearLogFiles(m_LogFileName);
        }

        // Public

        public static void SetStepInfo(IUSBDeviceConnection connection, ConnectionDataCollectorKeys step, int status, string value)
        {
            // The enum key's name is used as the step string.
            GetInstance(FormatID(connection)).SetStepInfo(step.ToString(), status, value);
        }


        public static void SetStepInfo(IDeviceConnection connection, ConnectionDataCollectorKeys step, int status, string value)
        {
            // Connections that are not USB connections are ignored without error.
            var device = connection as IUSBDeviceConnection;
            if (device != null)
            {
                GetInstance(FormatID(device)).SetStepInfo(step.ToString(), status, value);
            }
        }

        public static void SetDaemonConnect(IUSBDeviceConnection connection, int status, string value)
        {
            SetStepInfo(connection, ConnectionDataCollectorKeys.Step_DaemonConnect, status, value);
        }

        public static void BeginConnect(IUSBDeviceConnection connection)
        {
            // FormatID tolerates a null connection, but connection.DeviceInfo here does not, so
            // the connection must be non-null.
            GetInstance(FormatID(connection)).BeginConnect(connection.DeviceInfo);
        }

        public static void EndConnect(IUSBDeviceConnection connection, DeviceConnectionStatus status, bool isCancel)
        {
            GetInstance(FormatID(connection)).EndConnect(connection.DeviceInfo, status, isCancel);
        }

        public static void SetStepInfo(IUSBDeviceConnection connection, string step, int status, string info)
        {
            GetInstance(FormatID(connection)).SetStepInfo(step, status, info);
        }

        public static void OnStepChanged(IUSBDeviceConnection connection, string step)
        {
            GetInstance(FormatID(connection)).OnStepChanged(step);
        }
        
        public static void SetStepInfo(IDeviceNodeInfo nodeInfo, string step, int status, string info)
        {
            GetInstance(FormatID(nodeInfo)).SetStepInfo(step, status, info);
        }

       
        public static void SetDataValue(IUSBDeviceConnection connection, ConnectionDataCollectorKeys key, string value)
        {
            ConnectionDataCollector.SetDataValue(connection, key.ToString(), value);
        }
        
        public static void SetDataValue(IDeviceConnection connection, ConnectionDataCollectorKeys key, string value)
        {
            // As with SetStepInfo, non-USB connections are silently dropped.
            var device = connection as IUSBDeviceConnection;
            if (device != null)
            {
                ConnectionDataCollector.SetDataValue(device, key.ToString(), value);
            }
        }

        public static void SetDataValue(IUSBDeviceConnection connection, string key, string value)
        {
            GetInstance(FormatID(connection)).SetDataValue(key, value);
        }
        
        public static void LogInfo(IUSBDeviceConnection connection, string line)
        {
            GetInstance(FormatID(connection)).Log(LogLevel.INFO, line);
        }

        public static void LogError(IUSBDeviceConnection connection, string line)
        {
            GetInstance(FormatID(connection)).Log(LogLevel.ERROR_, line);
        }
        
        public static void Log(IUSBDeviceConnection connection, LogLevel logLevel, string line)
        {
            GetInstance(FormatID(connection)).Log(logLevel, line);
        }

        /// <summary>
        /// Logs only to an existing collector found by substring match. If nothing matches, the
        /// line is discarded.
        /// </summary>
        public static void Log(string id, LogLevel logLevel, string line)
        {
            ConnectionDataCollector dataCollector = ConnectionDataCollector.FindInstance(id);

            if (null != dataCollector)
            {
                dataCollector.Log(logLevel, line);
            }
        }

        public static void Log(IDeviceNodeInfo nodeInfo, LogLevel logLevel, string line)
        {
            // Unlike Log(string, ...), this creates the collector if none exists yet.
            ConnectionDataCollector dataCollector = ConnectionDataCollector.GetInstance(nodeInfo);

            if (null != dataCollector)
            {
                dataCollector.Log(logLevel, line);
            }
        }

        public static void Log(IUSBDeviceConnection connection, LogLevel logLevel, string[] lines)
        {
            GetInstance(FormatID(connection)).Log(logLevel, lines);
        }

        protected static string GetUDID(IUSBDeviceBaseInfo deviceInfo)
        {
            IDeviceNodeInfo nodeInfo = deviceInfo.DeviceNode;
            // iOS devices use their PSN. Other devices use VID, serial and this PC's MAC address,
            // so for example "18D1", "X1" and MAC "M" give "18D1_X1_M".
            return deviceInfo.OSPlatform == MobilePlatformID.iOS ? deviceInfo.PSN : string.Format("{0}_{1}_{2}", nodeInfo.VID, nodeInfo.SerialNumber, IPHelper.GetMACAddress());
            
        }

        /// <summary>
        /// Records the current step in Connect_Step and tracks authorization. NeedAuth stores
        /// Step_Auth as "NeedAuth". A later Ready upgrades it to success only if the stored info is
        /// still "NeedAuth". A device that never needed auth gets no Step_Auth entry from here.
        /// </summary>
        public void OnStepChanged(string step)
        {
            SetDataValue(ConnectionDataCollectorKeys.Connect_Step, step);

            if (step.Equals(ConnectionStep.NeedAuth.ToString()))
            {
                SetStepInfo(ConnectionDataCollectorKeys.Step_Auth, 0, "NeedAuth");
            }

            if (step.Equals(ConnectionStep.Ready.ToString()))
            {
                var info = FindStepInfo(ConnectionDataCollectorKeys.Step_Auth.ToString());

                if (null != info)
                {
                    if (info.info.Equals("NeedAuth"))
                        SetStepInfo(ConnectionDataCollectorKeys.Step_Auth, 0, SETTING_CONNECT_SUCCESS);
                }
            }
        }

        /// <summary>
        /// Starts an attempt. Data is reset before anything new is recorded, and the log is reset
        /// only when a previous attempt exists (m_iConnectIndex above 0).
        /// </summary>
        public void BeginConnect(IUSBDeviceBaseInfo deviceInfo)
        {
            m_bMaybeInConnecting = true;

            ResetData();

            if (m_iConnectIndex > 0)
            {
                ResetLog();
            }

            m_iConnectIndex++;
            Log(LogLevel.INFO, "Device connect begin, DataID:" + m_strDataID);

            if (m_iConnectIndex > 0)
            {
                // The total already includes this attempt, which has no result yet. For example, a
                // third attempt after one success and one failure logs
                // total...3#success...1#fail...1.
                Log(LogLevel.INFO, string.Format("Device connect total...{0}#success...{1}#fail...{2}# ", m_iConnectIndex, m_iSuccessConnect, m_iFailConnect));
            }

            m_iStartTick = Environment.TickCount;

            SetDataValue(ConnectionDataCollectorKeys.ConnectionVersion.ToString(), m_strVersion);
            SetDataValue(ConnectionDataCollectorKeys.Connect_Type.ToString(), "StartConnect");

            // Combines the MAC address with the local time formatted as yyyyMMddHHmmssfff,
            // separated by "#".
            SetDataValue(ConnectionDataCollectorKeys.Connect_Sign,
                 string.Format("{0}#{1}", ZALRELIN.Common.IPHelper.GetMACAddress(), DateTime.Now.ToString("yyyyMMddHHmmssfff")));

            // Sends a start record with UDID and platform to SETTING_CONNECT_TABLEID.
            CollectSingleConnectData(true, false, deviceInfo);
        }

        /// <summary>
        /// The order of the branches matters. Online counts as a success, even if isCancel is set.
        /// Cancel or Unplug (the default status) counts as a cancellation. Recovery and NeedAuth
        /// count as neither, and m_connectResult keeps the value from the previous attempt.
        /// </summary>
        public void EndConnect(IUSBDeviceBaseInfo deviceInfo, DeviceConnectionStatus status, bool isCancel)
        {
            // Cleared first so that a later ReleaseAll does not report this finished attempt as
            // interrupted by exit.
            m_bMaybeInConnecting = false;

            // Integer division truncates, so 2,999 ms is stored as "0" and 2,000 to 2,999 ms as
            // "2".
            SetDataValue(ConnectionDataCollectorKeys.Connect_Time.ToString(), string.Format("{0}", (Environment.TickCount - m_iStartTick) / 1000));

            SetPCInfo();

            SetDataValue(ConnectionDataCollectorKeys.Connect_Status.ToString(), status.ToString());

            if (status == DeviceConnectionStatus.Online)
            {
                OnSuccess(deviceInfo);                
            }
            else if (isCancel || status == DeviceConnectionStatus.Unplug)
            {
                OnCancel(deviceInfo);
            }
            else if (status != DeviceConnectionStatus.Recovery
                && status != DeviceConnectionStatus.NeedAuth)
            {
                if (!isCancel)
                    OnFail(deviceInfo);
            }

            Log(LogLevel.INFO, new string[] {
              string.Format("Device connect total...{0}#success...{1}#fail...{2}#{3} ", m_iConnectIndex, m_iSuccessConnect, m_iFailConnect,m_connectResult),
              string.Format("Device connect end, status...{0}, lastStep..{1}, IsCancel...{2}, Cancel...{3}", status,m_strStepName,isCancel,m_connectResult.ToString()),
              "Device connect end, DataID:" + m_strDataID
            });

            // Not an exit, so aggregates are flushed only when the current window is older than an
            // hour.
            CollectDuplicateConnectData(false);
            SubmitDeviceConnection();

            // m_connectResult survives from earlier attempts. An end with Recovery or NeedAuth
            // after a failed attempt therefore also submits the log file.
            if (m_connectResult == ConnectResult.fail)
            {
                SubmitLogFile();
            }
        }

        /// <summary>
        /// Marks an open attempt as ended by program exit and submits it immediately.
        /// m_connectResult and the counters are left unchanged. The flag is cleared whether or not
        /// an attempt was open.
        /// </summary>
        protected void CheckConnectingOnProgramExit()
        {
            if (m_bMaybeInConnecting)
            {
                SetDataValue(ConnectionDataCollectorKeys.Connect_Cancel, SETTING_CONNECT_IN_EXIT);
                SetDataValue(ConnectionDataCollectorKeys.Connect_Result, SETTING_CONNECT_IN_EXIT);

                SetPCInfo();

                SubmitDeviceConnection(true);
            }

            m_bMaybeInConnecting = false;
        }

        /// <summary>
        /// Increments both the lifetime and the window success counters, then sends a success
        /// record.
        /// </summary>
        protected void OnSuccess(IUSBDeviceBaseInfo deviceInfo)
        {
            m_connectResult = ConnectResult.success;

            ++m_iSuccessConnect;
            ++m_iDupSuccessTotal;

            SetDataValue(ConnectionDataCollectorKeys.Connect_Cancel, SETTING_CONNECT_SUCCESS);
            SetDataValue(ConnectionDataCollectorKeys.Connect_Result, SETTING_CONNECT_SUCCESS);

            CollectSingleConnectData(false, true, deviceInfo);
        }

        /// <summary>
        /// Increments both failure counters, then sends a failure record.
        /// </summary>
        protected void OnFail(IUSBDeviceBaseInfo deviceInfo)
        {
            m_connectResult = ConnectResult.fail;

            ++m_iFailConnect;
            ++m_iDupFailTotal;

            SetDataValue(ConnectionDataCollectorKeys.Connect_Cancel, SETTING_CONNECT_FAIL);
            SetDataValue(ConnectionDataCollectorKeys.Connect_Result, SETTING_CONNECT_FAIL);

            CollectSingleConnectData(false, false, deviceInfo);
        }

        /// <summary>
        /// A cancellation changes no counter and sends no single-connect record.
        /// </summary>
        protected void OnCancel(IUSBDeviceBaseInfo deviceInfo)
        {
            SetDataValue(ConnectionDataCollectorKeys.Connect_Cancel.ToString(), SETTING_CONNECT_CANCEL);
            SetDataValue(ConnectionDataCollectorKeys.Connect_Result, SETTING_CONNECT_CANCEL);

            m_connectResult = ConnectResult.cancel;
        }

        /// <summary>
        /// isStart selects the start table regardless of isSuccess. Otherwise isSuccess picks the
        /// success or fail table. UDID and platform are read fresh from deviceInfo, not from stored
        /// values.
        /// </summary>
        protected void CollectSingleConnectData(bool isStart, bool isSuccess, IUSBDeviceBaseInfo deviceInfo)
        {
            CollectDataBase dataBase = new CollectDataBase();

            dataBase.Append(
               ConnectionDataCollectorKeys.Device_UDID.ToString(),
               GetUDID(deviceInfo));
            
            dataBase.Append(
                ConnectionDataCollectorKeys.Device_Platform.ToString(),
                 deviceInfo.OSPlatform.ToString());

            if (isStart)
            {
                DataCollectorHelper.WAFCollectData(SETTING_CONNECT_TABLEID, dataBase);
            }
            else
            {
                if (isSuccess)
                {
                    DataCollectorHelper.WAFCollectData(SETTING_CONNECT_TABLEID_SUCCESS, dataBase);
                }
                else
                {
                    DataCollectorHelper.WAFCollectData(SETTING_CONNECT_TABLEID_FAIL, dataBase);
                }
            }
        }

        /// <summary>
        /// Platform and UDID come from stored values, which SetDeviceInfo sets. "totalCount" holds
        /// the last attempt's Connect_Time in seconds, and "estimate" holds the window age in
        /// seconds. connect, success and fail are lifetime counts, while protalSuccess and
        /// protalFail are window counts.
        /// </summary>
        protected CollectDataBase GetDuplicateConnectDataBase(int estimate)
        {
            CollectDataBase dataBase = new CollectDataBase();

            dataBase.Append(
                ConnectionDataCollectorKeys.Device_Platform.ToString(),
                GetDataValue(ConnectionDataCollectorKeys.Device_Platform.ToString()));

            dataBase.Append(
               ConnectionDataCollectorKeys.Device_UDID.ToString(),
               GetDataValue(ConnectionDataCollectorKeys.Device_UDID.ToString()));

            dataBase.Append(ConnectionDataCollectorKeys.Connect_Type.ToString(),
                 GetDataValue(ConnectionDataCollectorKeys.Connect_Type.ToString()));


            dataBase.Append(
                "estimate",
                estimate.ToString());

            dataBase.Append(
                "totalCount",
                 GetDataValue(ConnectionDataCollectorKeys.Connect_Time.ToString()));

            dataBase.Append(
                "connect",
                 m_iConnectIndex.ToString());

            dataBase.Append(
                "success",
                 m_iSuccessConnect.ToString());

            dataBase.Append(
                "fail",
                 m_iFailConnect.ToString());


            dataBase.Append(
                "protalSuccess",
                m_iDupSuccessTotal.ToString());


            dataBase.Append(
                "protalFail",
                m_iDupFailTotal.ToString());

            return dataBase;
        }

       /// <summary>
       /// Success and failure are flushed separately, but both reset the shared window tick.
       /// Example: the window started 3,700 s ago with 2 successes and 1 failure. The success
       /// record is sent with estimate 3700 and the success count is zeroed. The failure record is
       /// then built with protalSuccess 0 and the same estimate. When both window counts are 0, the
       /// window is not reset and keeps aging.
       /// </summary>
       protected void CollectDuplicateConnectData( bool isProcessExit)
       {
            var estimate = (Environment.TickCount - m_iDupStartTick)/1000;

            if (m_iDupSuccessTotal > 0)
            {
                if (estimate > 3600 || isProcessExit)
                {
                    var dataBase = GetDuplicateConnectDataBase(estimate);

                    if (isProcessExit)
                    {
                        // At exit the record is submitted directly instead of going through
                        // WAFCollectData.
                        DataCollectorHelper.SubmitDataCollector(SETTING_CONNECT_TABLEID_AGGREGATION_SUCCESS, dataBase);
                    }
                    else
                    {
                        DataCollectorHelper.WAFCollectData(SETTING_CONNECT_TABLEID_AGGREGATION_SUCCESS, dataBase);
                    }
                    
                    m_iDupSuccessTotal = 0;
                    m_iDupStartTick = Environment.TickCount;
                }
            }

            if (m_iDupFailTotal > 0)
            {
                if (estimate > 3600 || isProcessExit)
                {
                    var dataBase = GetDuplicateConnectDataBase(estimate);

                    if (isProcessExit)
                    {
                        DataCollectorHelper.SubmitDataCollector(SETTING_CONNECT_TABLEID_AGGREGATION_FAIL, dataBase);
                    }
                    else
                    {
                        DataCollectorHelper.WAFCollectData(SETTING_CONNECT_TABLEID_AGGREGATION_FAIL, dataBase);
                    }
                    
                    m_iDupFailTotal = 0;
                    m_iDupStartTick = Environment.TickCount;
                }
            }
       }

        /// <summary>
        /// Submits under the "device" category. Only the exit path passes true.
        /// </summary>
        protected void SubmitDeviceConnection(bool submitRightNow = false)
        {
            SubmitCollectData("device", submitRightNow);
        }

        /// <summary>
        /// os_version is Major.Minor.Revision, with Build stored separately. For example,
        /// 10.0.19045.0 gives "10.0.0" and build "19045".
        /// </summary>
        public void SetPCInfo()
        {
            LogInfo("GetWindowsVersion...");

            SetDataValue(ConnectionDataCollectorKeys.os_name.ToString(), OSUtils.OSVersion.ToString());

            var version = Environment.OSVersion.Version;

            SetDataValue(ConnectionDataCollectorKeys.os_version.ToString(),
                string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Revision));

            SetDataValue(ConnectionDataCollectorKeys.os_version_build.ToString(), version.Build.ToString());

            // x86 maps to 32, x64 and ia64 to 64. Any other value gives 0.
            var bitNum = OSUtils.OSBits == OSBits.x86 ? 32 :
                                        (OSUtils.OSBits == OSBits.x64 ? 64 :
                                        (OSUtils.OSBits == OSBits.ia64 ? 64 : 0));

            SetDataValue(ConnectionDataCollectorKeys.os_bits.ToString(), bitNum.ToString());
        }

        /// <summary>
        /// Fills the device fields that GetDuplicateConnectDataBase later reads back.
        /// </summary>
        public void SetDeviceInfo(IUSBDeviceBaseInfo deviceInfo)
        {
            IDeviceNodeInfo nodeInfo = deviceInfo.DeviceNode;

            LogInfo("GetDeviceInformation...");

            SetDataValue(ConnectionDataCollectorKeys.Device_Platform, deviceInfo.OSPlatform.ToString());

            SetDataValue(ConnectionDataCollectorKeys.Device_UDID, GetUDID(deviceInfo));
            SetDataValue(ConnectionDataCollectorKeys.Device_HardID, nodeInfo.HardwareId);
            // VID and PID are stored with a "0x" prefix, so "18D1" becomes "0x18D1".
            SetDataValue(ConnectionDataCollectorKeys.Device_VID, string.Format("0x{0}", nodeInfo.VID));
            SetDataValue(ConnectionDataCollectorKeys.Device_PID, string.Format("0x{0}", nodeInfo.PID));

            // An empty Brand falls back to Manufacturer.
            if (deviceInfo.Brand.Length == 0)
            {
                SetDataValue(ConnectionDataCollectorKeys.Device_Brand, deviceInfo.Manufacturer);
            }
            else
            {
                SetDataValue(ConnectionDataCollectorKeys.Device_Brand, deviceInfo.Brand);
            }

            SetDataValue(ConnectionDataCollectorKeys.Device_Model, deviceInfo.Model);
            SetDataValue(ConnectionDataCollectorKeys.Device_Version, deviceInfo.OSVersion.ToString());
        }
    }
}

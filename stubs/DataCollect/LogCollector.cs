// Stand-in for LogCollector of the maker's data-collection library, which can't be had here. A
// collector keeps named values and step results, and the lines of its log: these are written to
// a log file beside the file it is given, and kept until ResetLog. Submitting sends values,
// steps or log to the data-collection server through DataCollectorHelper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using ZALRELIN.Common;

namespace ZALRELIN.UI.DataCollectUtil
{
    public class LogCollector
    {
        public const string SETTING_CONNECT_SUCCESS = "success";
        public const string SETTING_CONNECT_FAIL = "fail";
        public const string SETTING_CONNECT_CANCEL = "cancel";
        public const string SETTING_CONNECT_IN_EXIT = "exit";
        public const string SETTING_CONNECT_TABLEID = "connect_start";
        public const string SETTING_CONNECT_TABLEID_SUCCESS = "connect_success";
        public const string SETTING_CONNECT_TABLEID_FAIL = "connect_fail";
        public const string SETTING_CONNECT_TABLEID_AGGREGATION_SUCCESS = "connect_aggregation_success";
        public const string SETTING_CONNECT_TABLEID_AGGREGATION_FAIL = "connect_aggregation_fail";

        private static readonly object fileLock = new object();

        private readonly string logFile;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly Dictionary<string, StepInfo> steps = new Dictionary<string, StepInfo>();
        private readonly List<string> logLines = new List<string>();

        /// <summary>
        /// The log goes to the file of that name with the extension .log.
        /// </summary>
        public LogCollector(string file)
        {
            logFile = Path.ChangeExtension(file, ".log");
        }

        /// <summary>
        /// The outcome of a step: a status (0 for success) and a text.
        /// </summary>
        public class StepInfo
        {
            public int status;
            public string info;
        }

        public void SetDataValue(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }

        public void SetDataValue(Enum key, string value)
        {
            SetDataValue(key.ToString(), value);
        }

        /// <summary>
        /// The value kept for the key; null when there is none.
        /// </summary>
        public string GetDataValue(string key)
        {
            lock (values)
            {
                string value;
                return values.TryGetValue(key, out value) ? value : null;
            }
        }

        public void SetStepInfo(string step, int status, string info)
        {
            lock (values)
            {
                steps[step] = new StepInfo { status = status, info = info };
            }
        }

        public void SetStepInfo(Enum step, int status, string info)
        {
            SetStepInfo(step.ToString(), status, info);
        }

        /// <summary>
        /// The latest outcome of the step; null when there is none.
        /// </summary>
        public StepInfo FindStepInfo(string step)
        {
            lock (values)
            {
                StepInfo info;
                return steps.TryGetValue(step, out info) ? info : null;
            }
        }

        /// <summary>
        /// Forgets the values and steps.
        /// </summary>
        public void ResetData()
        {
            lock (values)
            {
                values.Clear();
                steps.Clear();
            }
        }

        /// <summary>
        /// Forgets the log lines kept; the log file keeps them.
        /// </summary>
        public void ResetLog()
        {
            lock (logLines)
            {
                logLines.Clear();
            }
        }

        public void Log(LogLevel level, string line)
        {
            Log(level, new string[] { line });
        }

        public void Log(LogLevel level, string[] lines)
        {
            lock (logLines)
            {
                List<string> stamped = new List<string>();
                foreach (string line in lines)
                {
                    stamped.Add(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, line));
                }
                logLines.AddRange(stamped);
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                    File.AppendAllLines(logFile, stamped);
                }
            }
        }

        public void LogInfo(string line)
        {
            Log(LogLevel.Info, line);
        }

        /// <summary>
        /// The log lines kept since the last ResetLog
        /// </summary>
        public string[] LogLines
        {
            get
            {
                lock (logLines)
                {
                    return logLines.ToArray();
                }
            }
        }

        /// <summary>
        /// Sends the values and steps as one record of the kind, now or in the background.
        /// </summary>
        public void SubmitCollectData(string kind, bool submitRightNow)
        {
            string json;
            lock (values)
            {
                json = JsonSerializer.Serialize(new { values = values, steps = steps },
                    new JsonSerializerOptions { IncludeFields = true });
            }
            Submit("data/" + kind, json, submitRightNow);
        }

        /// <summary>
        /// Sends the log lines kept, in the background.
        /// </summary>
        public void SubmitLogFile()
        {
            Submit("log", String.Join(Environment.NewLine, LogLines), false);
        }

        private static void Submit(string path, string body, bool now)
        {
            if (now)
            {
                DataCollectorHelper.Post(path, body);
            }
            else
            {
                DataCollectorHelper.PostLater(path, body);
            }
        }
    }
}

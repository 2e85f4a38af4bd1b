// Stand-in for the logger of the maker's common library, which can't be had here: lines go to
// the trace listeners and to log/ZALRELIN.log under the application's data folder.
using System;
using System.Diagnostics;
using System.IO;

namespace ZALRELIN.Common
{
    public enum LogLevel
    {
        Debug,
        Info,
        Error,
        INFO = Info,
        ERROR_ = Error
    }

    public static class Loger
    {
        private static readonly object fileLock = new object();

        public static string LogFilePath
        {
            get { return Path.Combine(Configuration.BaseConfig.MyAppDataPath, "log", "ZALRELIN.log"); }
        }

        public static void WriteLine(string message, LogLevel level)
        {
            string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            Trace.WriteLine(line);
            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
        }

        public static void WriteLine(string message, Exception ex)
        {
            WriteLine(message + ": " + ex, LogLevel.Error);
        }
    }
}

// Stand-in for the maker's driver tool helper and for the Windows driver tools and driver store
// behind it, which this machine does not have. A tool task starts the named program with its
// arguments and reports its exit code as its result and error code; what only Windows does (the
// driver store's PnPUtil, installing an INF to a device, staging one) is recorded by DriverStore.
// The library compiles this file itself, since its tasks are the library's AsyncTask.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using ZALRELIN.Device.Connection.Config;
using ZALRELIN.Device.Connection.ToolTask;

namespace ZALRELIN.Device.Driver
{
    public static class OtherHelper
    {
        /// <summary>
        /// Runs the program with the arguments; PnPUtil is answered by the driver store stand-in.
        /// </summary>
        public static IAsyncTask CreateToolTaskDonothing(IntPtr wndOwner, string exeName, string arguments)
        {
            if (String.Equals(Path.GetFileName(exeName), Consts.PnPUtilExeName, StringComparison.OrdinalIgnoreCase))
            {
                return new ToolProcessTask(() => DriverStore.RunPnPUtil(arguments));
            }
            return new ToolProcessTask(() => ToolProcessTask.RunProgram(exeName, arguments));
        }

        /// <summary>
        /// Stages the INF in the driver store.
        /// </summary>
        public static IAsyncTask CreateToolTaskPreinstallInfDRiver(IntPtr wndOwner, string infFile)
        {
            return new ToolProcessTask(() => DriverStore.Record(infFile, "preinstall " + infFile));
        }

        /// <summary>
        /// Installs the INF to the devices of the hardware ids; error code 1 when that needs a reboot.
        /// </summary>
        public static IAsyncTask CreateToolTaskInstallInfDirect(IntPtr wndOwner, string infFile, string[] hardwareIds,
            bool force)
        {
            return new ToolProcessTask(() => DriverStore.InstallDirect(infFile, hardwareIds, force));
        }

        /// <summary>
        /// Extracts the compact driver archive into a folder of the same name beside it.
        /// </summary>
        public static IAsyncTask CreateToolTaskExtractCompactDriver(string zipFile)
        {
            return new ToolProcessTask(() =>
            {
                string target = Path.Combine(Path.GetDirectoryName(zipFile), Path.GetFileNameWithoutExtension(zipFile));
                new FastZip().ExtractZip(zipFile, target, null);
                return 0;
            });
        }
    }
}

namespace ZALRELIN.Device.Connection.ToolTask
{
    /// <summary>
    /// A task whose work gives an exit code: 0 is success, and the code is the task's error code.
    /// </summary>
    public class ToolProcessTask : AsyncTask
    {
        private readonly Func<int> run;

        public ToolProcessTask(Func<int> run)
        {
            this.run = run;
        }

        protected override bool OnWork(object workUserState)
        {
            ErrorCode = run();
            return ErrorCode == 0;
        }

        public static int RunProgram(string fileName, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }

    /// <summary>
    /// The Windows driver store, as far as the driver tools change it: it records each driver
    /// added, staged or installed.
    /// </summary>
    public static class DriverStore
    {
        private static readonly List<string> records = new List<string>();

        /// <summary>
        /// Whether the next direct install reports that the system must restart
        /// </summary>
        public static bool NextInstallNeedsReboot { get; set; }

        public static string[] Records
        {
            get
            {
                lock (records)
                {
                    return records.ToArray();
                }
            }
        }

        /// <summary>
        /// Answers "pnputil /add-driver file flags": the driver is added when its file exists.
        /// </summary>
        public static int RunPnPUtil(string arguments)
        {
            Match match = Regex.Match(arguments, "^/add-driver \"([^\"]+)\"(.*)$");
            if (!match.Success)
            {
                return 1;
            }
            return Record(match.Groups[1].Value, "add-driver " + match.Groups[1].Value + match.Groups[2].Value);
        }

        public static int InstallDirect(string infFile, string[] hardwareIds, bool force)
        {
            int code = Record(infFile, "install " + infFile + " for " + String.Join(",", hardwareIds) + (force ? " force" : ""));
            if (code == 0 && NextInstallNeedsReboot)
            {
                NextInstallNeedsReboot = false;
                return 1;
            }
            return code;
        }

        /// <summary>
        /// Records the change when the file exists: 0, else 2 (file not found).
        /// </summary>
        public static int Record(string file, string change)
        {
            if (!File.Exists(file))
            {
                return 2;
            }
            lock (records)
            {
                records.Add(change);
            }
            return 0;
        }
    }
}

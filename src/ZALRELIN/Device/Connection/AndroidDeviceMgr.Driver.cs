/*
 * DriverInstallerTask runs one driver setup step on a worker: OnWork picks an install path from
 * the extension of the step's driver file, and each path builds a tool task through OtherHelper,
 * runs it with ExecuteTask and returns whether it succeeded. The .msi path first unpacks a compact
 * driver archive beside the executable, then either preinstalls the file or installs it directly
 * for the device's driver name. A direct install that fails with error code 1 sets NeedReboot. The
 * .inf path runs the PnPUtil tool, and every other extension runs the driver file itself with the
 * step's arguments.
 */
using System;
using ZALRELIN.Device.Driver;
using ZALRELIN.Device.Connection.Config;
using System.IO;
using ZALRELIN.Utility;

namespace ZALRELIN.Device.Connection
{
    public class DriverInstallerTask : AsyncTask
    {
        USBDriverInfo m_info;
        DriverSetupStep m_step;
        bool m_bNeedReboot;
        IntPtr _wndOwner;
        DriverDBPlatform platform;
        string m_DeviceId;

        public DriverInstallerTask(USBDriverInfo info, DriverSetupStep step,
            IntPtr wndOwner, string deviceid, DriverDBPlatform devicePlatform)
        {
            m_step = step;
            m_info = info;
            _wndOwner = wndOwner;
            platform = devicePlatform;
            m_DeviceId = deviceid;
        }

        protected override bool OnWork(object workUserState)
        {
            bool installed;
            System.IO.FileInfo fi = new System.IO.FileInfo(m_step.DriverFileName);
            // Lower-casing lets ".MSI" match too; an empty or unknown extension falls to the
            // executable branch.
            switch (fi.Extension.ToLower())
            {
                case ".msi":
                    installed = ProcessExeDriverInstaller(m_DeviceId);
                    break;

                case ".inf":
                    installed = ProcessInfDriverInstaller(m_DeviceId);
                    break;

                case ".exe":
                default:
                    installed = ProcessCommonExeInstaller(m_DeviceId);
                    break;
            }

            return installed;
        }

        /// <summary>
        /// Static, so it is shared by every instance; it turns true only when extraction succeeds,
        /// so a missing archive or a failed extraction is tried again on the next call.
        /// </summary>
        static bool _bInitExtractDriver = false;
        void ExtractCompactDriver()
        {
            if (!_bInitExtractDriver)
            {
                string driverZip = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(
                    Syromex.Forms.SimpleApplication.ExecutablePath), Consts.CompactDriverZipName);
                if (System.IO.File.Exists(driverZip))
                {
                    _bInitExtractDriver = ExecuteTask(OtherHelper.CreateToolTaskExtractCompactDriver(driverZip));
                }
            }
        }

        bool ProcessCommonExeInstaller(string deviceId)
        {
            // The executable is taken from the driver folder of m_info and gets
            // StepInfo.DriverArgs unchanged.
            return ExecuteTask(OtherHelper.CreateToolTaskDonothing(_wndOwner,
                Path.Combine(m_info.DriverPath, StepInfo.DriverFileName),
                StepInfo.DriverArgs));
        }

        bool ProcessExeDriverInstaller(string deviceId)
        {
            ExtractCompactDriver();
            // Holds one name, which GetInstallDriverName derives from the device id.
            var drivers = new string[] { DeviceMgrUtility.GetInstallDriverName(deviceId) };
            if (drivers.Length > 0)
            {
                var fileName = Path.Combine(m_info.DriverPath, StepInfo.DriverFileName);
                if (StepInfo.Preinstall)
                {
                    return ExecuteTask(OtherHelper.CreateToolTaskPreinstallInfDRiver(_wndOwner, fileName));
                }
                else
                {
                    IAsyncTask task = OtherHelper.CreateToolTaskInstallInfDirect(
                        _wndOwner, fileName, drivers, StepInfo.ForceInstall);
                    var bRet = ExecuteTask(task);
                    // Waiting on the task only serves to read its result; error code 1 marks a
                    // reboot as needed, yet the method still returns false.
                    if (!bRet && task.WaitResult(System.Threading.Timeout.Infinite).ErrorCode == 1)
                    {
                        m_bNeedReboot = true;
                    }
                    return bRet;
                }
            }
            return true;
        }

        bool ProcessInfDriverInstaller(string deviceId)
        {
            string driverArgs = StepInfo.DriverArgs;
            // Each flag is appended only if " flag" is not already there, compared
            // case-insensitively; empty args become " -n -v -l", while "-n" with no leading space
            // is not found and turns into "-n -n -v -l".
            if (driverArgs.IndexOf(" -n", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                driverArgs += " -n";
            }
            if (driverArgs.IndexOf(" -v", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                driverArgs += " -v";
            }
            if (driverArgs.IndexOf(" -l", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                driverArgs += " -l";
            }

            string driverFileName = Path.Combine(DriverPath, StepInfo.DriverFileName);
            // The driver path is quoted so a folder with spaces stays one argument after
            // /add-driver.
            IAsyncTask task = OtherHelper.CreateToolTaskDonothing(_wndOwner,
              Consts.PnPUtilExeName, string.Format("/add-driver \"{0}\" {1}", driverFileName, driverArgs));

            return ExecuteTask(task);

        }

        public USBDriverInfo DriverInfo
        {
            get { return m_info; }
        }

        public DriverSetupStep StepInfo
        {
            get { return m_step; }
        }

        public string DriverPath
        {
            get { return m_info.DriverPath; }
        }

        public DriverDBPlatform DriverPlatform
        {
            get { return platform; }
        }

        /// <summary>
        /// 获取或设置driver需要重启系统
        /// </summary>
        public bool NeedReboot
        {
            get { return m_bNeedReboot; }
            // The setter is protected, so only this class or a subclass can change the flag.
            protected set { this.m_bNeedReboot = value; }
        }
    }
}

/*
 * Resolves USB device nodes into driver install plans and display records, using a SQLite driver
 * database and a SQLite device history database, and posts device reports to configured web
 * endpoints. GetGeneralDriverInfo chooses by platform between two paths: a hand-built step list
 * when a bundled driver file can be staged, or database rows found by GetDriverInfo. GetDeviceInfo
 * tries the history database, then the driver_device table, then a fallback record. Apart from the
 * empty constructor every member is static, and blockerObj serializes database use and file swaps.
 * Every driver-database connection comes from DriverDBSqliteHelper, which first runs
 * UpdateDatabase to copy in any database downloaded by the background check that
 * CheckUpdateDriverDB starts.
 */
namespace ZALRELIN.Device.Connection {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Globalization;
    using ZALRELIN.Common;
    using ZALRELIN.Device.Info;
    using ZALRELIN.Device.Interop;
    using System.Net;

    /// <summary>
    /// Holds no instance state: the constructor is empty and callers use the static members
    /// directly.
    /// </summary>
    public class USBDriverManager {
        
        /// <summary>
        /// Set to true once a version check concludes, either with no newer database or after a
        /// successful download. While it stays false, each CheckUpdateDriverDB call may queue
        /// another check.
        /// </summary>
        static bool needCheckUpdateDriverDB;
        /// <summary>
        /// True while a queued UpdateDriverDBCallBack is running. CheckUpdateDriverDB tests and
        /// sets it under blockerObj, so at most one check is queued at a time, and the callback
        /// clears it as its last step.
        /// </summary>
        static bool isUpdatingDriverDB;
        /// <summary>
        /// Marks that a downloaded database is waiting at TempDriverDbPath to be copied over
        /// DriverDbPath by UpdateDatabase. It is cleared only after both the copy and the delete
        /// succeed.
        /// </summary>
        static bool hasNewDriverDbData;
        /// <summary>
        /// File name that GenProcessIOSDriver stages from the bundled Drivers folder into
        /// DriversPath.
        /// </summary>
        private const string driverArchiveFileName = @"driver_androidusb.zip";
        /// <summary>
        /// Id of the device most recently queued by UploadNewDeviceInfo. Only one id is remembered,
        /// so devices A, B, A in turn queue three uploads.
        /// </summary>
        static string lastSendInfoId;
        /// <summary>
        /// These delegates are created on first use and reused for every later
        /// ThreadPool.QueueUserWorkItem call.
        /// </summary>
        static WaitCallback sendNewDeviceInfoCallBack;
        static WaitCallback sendUnknownDeviceInfoCallBack;
        static WaitCallback updateDriverDBCallBack;

        public USBDriverManager() {
        }

        /// <summary>
        /// Lock shared by every driver-database query, history write and database file swap.
        /// Monitor locks are reentrant, so a member that holds it and then reads
        /// DriverDBSqliteHelper does not block itself on the same thread, even though
        /// UpdateDatabase takes the lock again.
        /// </summary>
        static object blockerObj = new object();

        /// <summary>
        /// Chooses a driver plan from the device's OSPlatform. Android and UnKnown go to
        /// GenProcessAndroidDriver, IOS and WindowsPhone go to GenProcessIOSDriver, and every other
        /// platform value goes straight to the database lookup in GetDriverInfo. The vid and pid
        /// read here are used only for that last case.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Int32.TryParse(System.String,System.Int32@)", Justification = "not null")]
        public static USBDriverInfo GetGeneralDriverInfo(IUSBDeviceBaseInfo deviceInfo, DeviceConnectPrepareStatus prepareStatus) {
            int vid = deviceInfo.DeviceNode.VID;
            int pid = deviceInfo.DeviceNode.PID;

            switch ((AndroidOSPlatform)deviceInfo.OSPlatform) {
                case AndroidOSPlatform.Android:
                case AndroidOSPlatform.UnKnown:
                    return GenProcessAndroidDriver(deviceInfo, prepareStatus);
                case AndroidOSPlatform.IOS:
                case AndroidOSPlatform.WindowsPhone:
                    return GenProcessIOSDriver(deviceInfo, prepareStatus);
            }
            // Reached for platforms the switch does not list, such as Kindle or NOOK.
            return GetDriverInfo(vid, pid, prepareStatus);
        }

        /// <summary>
        /// Handles IOS and WindowsPhone devices. It stages the file named by driverArchiveFileName
        /// from the Drivers folder beside the executable into DriversPath. If a copy exists there,
        /// it returns a one-step plan with driver id 0 and DriverLocation.Local; if not, it falls
        /// back to GetDriverInfo.
        /// </summary>
        static USBDriverInfo GenProcessIOSDriver(IUSBDeviceBaseInfo deviceInfo, DeviceConnectPrepareStatus prepareStatus) {
            int vid = deviceInfo.DeviceNode.VID;
            int pid = deviceInfo.DeviceNode.PID;

            string archiveFileName = driverArchiveFileName;
            string promotedDriverPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Syromex.Forms.SimpleApplication.ExecutablePath),
                "Drivers/" + archiveFileName);

            string driverPath = System.IO.Path.Combine(
                Configuration.BaseConfig.Instance.Drivers.DriversPath, archiveFileName);

            // The copy runs only when the target is absent, so an existing file in DriversPath is
            // never replaced, despite the overwrite flag. File.Copy throws if DriversPath does not
            // exist, and nothing here catches that. Resetting attributes to Normal clears a
            // read-only flag carried over from the bundled file.
            if (File.Exists(promotedDriverPath)) {
                if (!File.Exists(driverPath)) {
                    File.Copy(promotedDriverPath, driverPath, true);
                    File.SetAttributes(driverPath, FileAttributes.Normal);
                }
            }

            if (File.Exists(driverPath)) {
                string parameters;
                // The /m64 or /m32 prefix follows OSUtils.OSBits: Bits64 gets /m64 and any other
                // value gets /m32.
                if (Common.OSUtils.OSBits == Common.OSBits.Bits64) {
                    parameters = "/m64 .\\\\InstDrv.inf \"Android Composite ADB Interface\"";
                } else {
                    parameters = "/m32 .\\\\InstDrv.inf \"Android Composite ADB Interface\"";
                }

                List<DriverSetupStep> steps = new List<DriverSetupStep>();
                DriverSetupStep step = new DriverSetupStep(0, 0, parameters, String.Empty, false, false, false, false);
                steps.Add(step);

                // Uses driver id 0 instead of a database ID, and the current machine's OS version
                // and bitness.
                return new USBDriverInfo(0, vid, pid, String.Empty, driverPath, DriverLocation.Local,
                    (int)Common.OSUtils.OSVersion, (int)Common.OSUtils.OSBits, steps.ToArray());
            }

            return GetDriverInfo(vid, pid, prepareStatus);
        }

        /// <summary>
        /// Handles Android and UnKnown platform devices. It stages the bundled driver_ios.inf into
        /// an ios_usb subfolder of DriversPath, the same way GenProcessIOSDriver stages its file.
        /// It then builds an ordered step list from the node state, the OS and a per-vendor switch.
        /// Without a staged file it falls back to GetDriverInfo.
        /// </summary>
        static USBDriverInfo GenProcessAndroidDriver(IUSBDeviceBaseInfo deviceInfo, DeviceConnectPrepareStatus prepareStatus) {
            int vid = deviceInfo.DeviceNode.VID;
            int pid = deviceInfo.DeviceNode.PID;

            string promotedDriverPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Syromex.Forms.SimpleApplication.ExecutablePath),
                @"Drivers\driver_ios.inf");

            string driverPath = System.IO.Path.Combine(
                Configuration.BaseConfig.Instance.Drivers.DriversPath, @"ios_usb\driver_ios.inf");

            // File.Copy does not create the ios_usb subfolder, so if that folder is missing the
            // copy throws to the caller.
            if (File.Exists(promotedDriverPath)) {
                if (!File.Exists(driverPath)) {
                    File.Copy(promotedDriverPath, driverPath, true);
                    File.SetAttributes(driverPath, FileAttributes.Normal);
                }
            }

            if (File.Exists(driverPath)) {
                List<DriverSetupStep> steps = new List<DriverSetupStep>();

                // Stays false for every step built in this method.
                bool forceInstallDriver = false;
                // The result of IsCompatible(0, 0, 0) is used three times. With the checks on the
                // next line it decides the leading pre-step, it picks the Samsung step, and it
                // skips the Moto step.
                bool needModifyDeviceNode = deviceInfo.DeviceNode.IsCompatible(0, 0, 0);
                string parameters;

                // The pre-step is added first, and only before Vista when the node status is not
                // OK. Its inf name and /m64 or /m32 prefix follow the OS bitness.
                if (needModifyDeviceNode && !Common.OSUtils.IsVistaOrUp && deviceInfo.DeviceNode.Status != DeviceNodeStatus.OK) {
                    if (Common.OSUtils.OSBits == Common.OSBits.Bits64) {
                        parameters = "/m64 usbaapl64.inf \"Apple Mobile Device USB driver\" \"Apple Mobile Device USB Composite Device\"";
                    } else {
                        parameters = "/m32 usbaapl.inf \"Apple Mobile Device USB driver\" \"Apple Mobile Device USB Composite Device\"";
                    }

                    DriverSetupStep preStep = new DriverSetupStep(0, 0, parameters, String.Empty, false, true, forceInstallDriver, true);
                    steps.Add(preStep);
                }

                // needComSteps controls the trailing InstallUsbDriver.exe step added after the
                // common step. Google and Samsung clear it; every other vendor path that reaches
                // the end keeps it.
                bool needComSteps = true;
                // Vendor ids not listed add no vendor step. Most vendor steps pass 0 as the second
                // argument, the same as any pre-step. The two-step LGE and Asus cases pass 1 for
                // their second step.
                switch (vid) {
                    case (int)AndroidVenderIds.Google:
                        needComSteps = false;
                        break;
                    // Samsung always gets exactly one step, chosen in this order: the node check
                    // first, then PID 0x6850, then the default rename.
                    case (int)AndroidVenderIds.Samsung:
                        if (needModifyDeviceNode) {
                            DriverSetupStep preStep = new DriverSetupStep(0, 0, "/m32 HTCMdmSer2K.inf \"HTC USB MDM Companion Device\"", String.Empty, false, true, forceInstallDriver, true);
                            steps.Add(preStep);
                        } else if (pid == 0x6850) {
                            DriverSetupStep preStep = new DriverSetupStep(0, 0, "\"Rename usbser.sys to mdmcpq.sys\"", String.Empty, false, true, forceInstallDriver, true);
                            steps.Add(preStep);
                        } else {
                            DriverSetupStep preStep = new DriverSetupStep(0, 0, "\"Rename usbser.sys to serial.sys\"", String.Empty, false, true, forceInstallDriver, true);
                            steps.Add(preStep);
                        }
                        needComSteps = false;
                        break;
                    // LGE adds steps only for the listed PIDs. 0x633E and 0x633F get two steps,
                    // 0x6000 and 0x618E get one each, and other PIDs get none.
                    case (int)AndroidVenderIds.LGE:
                        if (pid == 0x633E || pid == 0x633F) {
                            DriverSetupStep preStep = new DriverSetupStep(0, 0, "Stop/remove device", String.Empty, false, true, forceInstallDriver, true);
                            steps.Add(preStep);
                            DriverSetupStep preStep2 = new DriverSetupStep(0, 1, "InstallUsbDriver.exe", String.Empty, false, true, forceInstallDriver, false);
                            steps.Add(preStep2);
                        } else if (pid == 0x6000) {
                            DriverSetupStep preStep = new DriverSetupStep(0, 0, "\"Rename usbser.sys to lvmdmser2k.sys\"", String.Empty, false, true, forceInstallDriver, true);
                            steps.Add(preStep);
                        } else if (pid == 0x618E) {
                            DriverSetupStep preStep = new DriverSetupStep(0, 0, "Stop/remove device", String.Empty, false, true, forceInstallDriver, true);
                            steps.Add(preStep);
                        }
                        break;
                    case (int)AndroidVenderIds.NEC:
                        DriverSetupStep preStep3 = new DriverSetupStep(0, 0, "\"Rename usbser.sys to yldmser2k.sys\"", String.Empty, false, true, forceInstallDriver, true);
                        steps.Add(preStep3);
                        break;
                    // Moto adds its step only when the node check is false.
                    case (int)AndroidVenderIds.Moto:
                        if (!needModifyDeviceNode) {
                            DriverSetupStep preStep4 = new DriverSetupStep(0, 0, "\"Rename usbser.sys to yldmser2k.sys\"", String.Empty, false, false, forceInstallDriver, true);
                            steps.Add(preStep4);
                        }
                        break;
                    case (int)AndroidVenderIds.Sharp:
                        DriverSetupStep preStep5 = new DriverSetupStep(0, 0, "\"Rename usbser.sys to usbser.sys.val\"", String.Empty, false, true, forceInstallDriver, true);
                        steps.Add(preStep5);
                        break;
                    case (int)AndroidVenderIds.ZTE:
                        DriverSetupStep preStep8 = new DriverSetupStep(0, 0, "PreInstall64-vista.exe", String.Empty, false, false, forceInstallDriver, true);
                        steps.Add(preStep8);
                        break;
                    // For PID 0x4D0F the plan returns here with its two steps plus any pre-step,
                    // so the common and trailing steps below are never added. Other Asus PIDs fall
                    // through with no vendor step.
                    case (int)AndroidVenderIds.Asus:
                        if (pid == 0x4D0F) {
                            DriverSetupStep preStep9 = new DriverSetupStep(0, 0, "InstallUsbDriver.exe", String.Empty, false, false, forceInstallDriver, true);
                            steps.Add(preStep9);
                            DriverSetupStep preStep11 = new DriverSetupStep(0, 1, "InstallUsbDriver.exe", String.Empty, false, true, forceInstallDriver, false);
                            steps.Add(preStep11);
                            return new USBDriverInfo(0, vid, pid, String.Empty, driverPath, DriverLocation.Local,
                                 (int)Common.OSUtils.OSVersion, (int)Common.OSUtils.OSBits, steps.ToArray());
                        }
                        break;
                    case (int)AndroidVenderIds.Pantech:
                        DriverSetupStep preStep10 = new DriverSetupStep(0, 0, "PreInstall32-xp.exe", String.Empty, false, true, forceInstallDriver, true);
                        steps.Add(preStep10);
                        break;
                }

                // The common step is always added: InfDefaultInstall.exe from Windows XP up, and
                // InstallUsbDriver.exe below it. Passing steps.Count numbers it after the steps
                // already listed. ForceInstall is then set true only when the device expects its
                // interface status to be OK.
                if (Common.OSUtils.IsWindowsXPOrUp) {
                    DriverSetupStep comStep = new DriverSetupStep(0, steps.Count, "InfDefaultInstall.exe", String.Empty, false, false, forceInstallDriver, false);
                    comStep.ForceInstall = deviceInfo.ExpectInterfaceStatus == DeviceNodeStatus.OK;
                    steps.Add(comStep);
                } else {
                    DriverSetupStep comStep = new DriverSetupStep(0, steps.Count, "InstallUsbDriver.exe", String.Empty, false, false, forceInstallDriver, false);
                    comStep.ForceInstall = deviceInfo.ExpectInterfaceStatus == DeviceNodeStatus.OK;
                    steps.Add(comStep);
                }

                // Example: an LGE device with PID 0x633E on XP or later, without the pre-step,
                // ends with four steps. They are stop/remove numbered 0, InstallUsbDriver.exe
                // numbered 1, InfDefaultInstall.exe numbered 2, and this InstallUsbDriver.exe
                // numbered 3.
                if (needComSteps) {
                    DriverSetupStep comStep = new DriverSetupStep(0, steps.Count, "InstallUsbDriver.exe", String.Empty, false, true, forceInstallDriver, false);
                    steps.Add(comStep);
                }

                return new USBDriverInfo(0, vid, pid, String.Empty, driverPath, DriverLocation.Local,
                     (int)Common.OSUtils.OSVersion, (int)Common.OSUtils.OSBits, steps.ToArray());
            }

            return GetDriverInfo(vid, pid, prepareStatus);
        }

        /// <summary>
        /// Looks up a driver for the current OS in the driver database. It first tries
        /// GetBestProcedureUSBDriverInfo. If that yields nothing, it takes the first row in
        /// Priority order whose PID matches or is blank. It returns null when the query gives no
        /// usable row.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Int32.TryParse(System.String,System.Int32@)", Justification = "not null")]
        public static USBDriverInfo GetDriverInfo(int vid, int pid, DeviceConnectPrepareStatus prepareStatus) {
            // Adding DeviceInterfaceOk here means that flag always counts as met.
            // GetBestProcedureUSBDriverInfo complements prepareStatus, so this bit never appears
            // in the requirement set it builds.
            prepareStatus |= DeviceConnectPrepareStatus.DeviceInterfaceOk;
            int osversion = (int)Common.OSUtils.OSVersion;
            int osbits = (int)Common.OSUtils.OSBits;

            // May queue a background database check. The query below still runs against whatever
            // database file is present now.
            CheckUpdateDriverDB();

            lock (blockerObj) {
                // The lock and the open helper also cover GetUSBDriverInfo's step query, which
                // reuses this helper.
                using (Common.Data.SqliteHelper helper = DriverDBSqliteHelper) {
                    // Four filters apply. device_pid must equal the VID as at least four uppercase
                    // hex digits (0x12AB gives 12AB, 0xAB gives 00AB). use_os_version_flag must
                    // not be 2, use_os_version must not exceed the current OS version, and
                    // use_os_bits must be 3 or the current bitness value.
                    string sql = string.Format("select * from driver where device_pid='{0}' and use_os_version_flag<>2 " +
                         " and use_os_version<={1} and use_os_bits in (3,{2})", vid.ToString("X4"), osversion, osbits);
                    using (DataTable driverTable = helper.ExecuteDataTable(sql)) {
                        if (driverTable != null) {
                            if (driverTable.Rows.Count > 0) {
                                // Both GetBestProcedureUSBDriverInfo and the fallback loop read
                                // rows through DefaultView, so this sort makes the earliest row by
                                // ascending Priority win.
                                driverTable.DefaultView.Sort = "Priority";
                                int rc = driverTable.Rows.Count;
                                USBDriverInfo info = GetBestProcedureUSBDriverInfo(driverTable, helper, vid, pid, prepareStatus);
                                if (info != null) {
                                    return info;
                                }

                                for (int i = 0; i < rc; i++) {
                                    DataRowView row = driverTable.DefaultView[i];
                                    string orgPid = row["PID"].ToString().Trim();
                                    int pidValue = 0;
                                    // A PID that is not valid hex leaves pidValue at 0.
                                    Int32.TryParse(orgPid, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out pidValue);

                                    // && binds tighter than ||, so a row matches when it has a
                                    // non-empty PID equal to pid, or when its PID is empty. For an
                                    // empty PID, pidValue stays 0, and GetUSBDriverInfo receives 0
                                    // as the driver PID.
                                    if (orgPid.Length > 0 && pid == pidValue || String.IsNullOrEmpty(orgPid)) {
                                        return GetUSBDriverInfo(row, helper, vid, pidValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Picks a driver row by its DeviceResolveProcedure bit mask when the table has that
        /// column. It returns null when the column is missing or no row qualifies. Candidate rows
        /// have PID 0xFFFF, 0 (which includes blank or non-hex PIDs), or driverPid. The chosen row
        /// becomes a plan with driver PID 0.
        /// </summary>
        static USBDriverInfo GetBestProcedureUSBDriverInfo(DataTable driverTable, Common.Data.SqliteHelper helper, int vid, int driverPid, DeviceConnectPrepareStatus prepareStatus) {
            if (driverTable.Columns.Contains("DeviceResolveProcedure")) {
                int currentStatus = Int32.MaxValue;
                DataRowView currentView = null;
                int rc = driverTable.Rows.Count;
                for (int i = 0; i < rc; i++) {
                    DataRowView row = driverTable.DefaultView[i];
                    string orgPid = row["PID"].ToString().Trim();
                    int pidValue = 0;
                    Int32.TryParse(orgPid, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out pidValue);
                    if (pidValue == 0xFFFF || pidValue == 0 || pidValue == driverPid) {
                        int procedureValue = (int)row["DeviceResolveProcedure"];

                        // A mask of 0 is read as all four low bits set, so such a row accepts any
                        // prepare status.
                        if (procedureValue == 0)
                            procedureValue = 0xF;

                        // status holds the low four bits not set in prepareStatus. Example:
                        // prepareStatus low bits 0101 give status 1010.
                        int status = ~(int)prepareStatus & 0xF;

                        // A row qualifies only when its mask covers every bit of status. With
                        // status 1010, mask 1110 gives 1010 and passes, while mask 0110 gives 0010
                        // and fails.
                        if ((status & procedureValue) == status) {
                            // For every qualifying row, status & procedureValue equals status, so
                            // each one passes the same value to BitCount3. With the strict
                            // less-than, a later qualifying row cannot replace an earlier one in
                            // Priority order.
                            int count = Common.BitUtils.BitCount3(status & procedureValue);
                            if (count < currentStatus) {
                                currentStatus = count;
                                currentView = row;
                            }
                        }
                    }
                }

                if (currentView != null) {
                    return GetUSBDriverInfo(currentView, helper, vid, 0);
                }
            }

            return null;
        }

        /// <summary>
        /// Turns one driver row into a USBDriverInfo. It reads ID, LocalPath and DriverSign, loads
        /// that driver's steps from driver_setup_step in Priority order, and uses the optional
        /// CommonName as the product name. driverPid is passed through unchanged, so each caller
        /// decides which PID the plan reports.
        /// </summary>
        static USBDriverInfo GetUSBDriverInfo(DataRowView row, Common.Data.SqliteHelper helper, int vid, int driverPid) {

            int driverId = (int)row["ID"];
            string driverPath = row["LocalPath"].ToString();
            // DriverSign must hold an integer string; otherwise int.Parse throws, and nothing in
            // this class catches it.
            DriverLocation driverLocation = (DriverLocation)int.Parse(row["DriverSign"].ToString(), CultureInfo.InvariantCulture);

            List<DriverSetupStep> steps = new List<DriverSetupStep>();
            string stepsql = string.Format(CultureInfo.InvariantCulture,
                "select * from driver_setup_step where driver_id = {0} order by Priority", driverId);

            using (DataTable stepTable = helper.ExecuteDataTable(stepsql)) {
                int rc = stepTable.Rows.Count;
                for (int i = 0; i < stepTable.Rows.Count; i++) {

                    DataRowView stepRow = stepTable.DefaultView[i];
                    // A step counts as forced when its ForceInstall text parses to any non-zero
                    // integer.
                    DriverSetupStep step = new DriverSetupStep(driverId, (int)stepRow["Priority"], stepRow["CmdOrFileName"].ToString(),
                        stepRow["CmdArguments"].ToString(), int.Parse(stepRow["ForceInstall"].ToString(), CultureInfo.InvariantCulture) != 0);
                    // Only the final step in Priority order is flagged as last. A driver with no
                    // step rows gives an empty step array.
                    step.IsLastStep = i == rc - 1;
                    steps.Add(step);
                }
            }

            int osVersion = (int)row["OSVersion"];
            int osBits = (int)row["OSBits"];
            string productName = String.Empty;
            // CommonName is optional: a missing column or a null value leaves the product name
            // empty.
            if (row.DataView.Table.Columns.Contains("CommonName")) {
                object productNameObj = row["CommonName"];
                if (!(productNameObj is DBNull)) {
                    productName = Convert.ToString(productNameObj);
                }
            }

            USBDriverInfo info = new USBDriverInfo(driverId, vid, driverPid, productName, driverPath,
                driverLocation, osVersion, osBits, steps.ToArray());

            return info;
        }

        /// <summary>
        /// Returns the LocalPath of the first driver_download_url row whose VID equals the
        /// four-digit uppercase hex VID, or an empty string when no row is found. The query has no
        /// ORDER BY, so when several rows match, the first is whichever SQLite returns first.
        /// </summary>
        public static string GetVenderDriverUrl(int vid) {
            lock (blockerObj) {
                using (Common.Data.SqliteHelper helper = DriverDBSqliteHelper) {
                    string sql = string.Format(CultureInfo.InvariantCulture, "select * from driver_download_url where VID='{0}'", vid.ToString("X4"));
                    using (DataTable driverTable = helper.ExecuteDataTable(sql)) {
                        if (driverTable != null) {
                            if (driverTable.Rows.Count > 0) {
                                return driverTable.Rows[0]["LocalPath"].ToString();
                            }
                        }
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Convenience overload that builds the node from its device id.
        /// </summary>
        public static USBDeviceBaseInfo GetDeviceInfo(String deviceId) {
            DeviceNodeInfo devinfo = new DeviceNodeInfo(deviceId);
            return GetDeviceInfo(devinfo);
        }

        /// <summary>
        /// Resolves display data for a node in three stages, all under blockerObj: the history
        /// database, then the driver_device table, then a fallback record built from
        /// vid_icon_mapping. It returns null only for an empty device id. Any exception is traced
        /// and yields a fallback record with no names or icons read from a database.
        /// </summary>
        public static USBDeviceBaseInfo GetDeviceInfo(DeviceNodeInfo devinfo) {
            // Runs before the lookup so a background update can start; it does not wait for that
            // update.
            CheckUpdateDriverDB();

            string deviceId = devinfo.Id;
            if (String.IsNullOrEmpty(deviceId)) {
                return null;
            }

            try {
                lock (blockerObj) {
                    // search in history db
                    if (File.Exists(Configuration.BaseConfig.Instance.Drivers.DeviceHistoryPath)) {
                        using (Common.Data.SqliteHelper helper = new Common.Data.SqliteHelper(Configuration.BaseConfig.Instance.Drivers.DeviceHistoryPath,
                            Configuration.BaseConfig.Instance.Drivers.PassWord, false)) {
                            // The history key is the device id, with the serial number appended on
                            // non-Windows systems. ToLower uses the current culture, and
                            // SaveDeviceHistory lowers its key the same way.
                            String sqlId = deviceId;
                            if (!Common.OSUtils.IsWindows) {
                                sqlId += @"\serial_" + devinfo.SerialNumber;
                            }

                            String sql = "select * from device_history where device_iid = @dev_id";
                            using (DataTable historyTable = helper.ExecuteDataTable(sql, new SQLiteParameter("@dev_id", sqlId.ToLower()))) {
                                if (historyTable != null) {
                                    if (historyTable.Rows.Count > 0) {
                                        DataRow row = historyTable.Rows[0];
                                        String largeicon = String.Empty;
                                        if (historyTable.Columns.Contains("large_icon")) {
                                            largeicon = row["large_icon"].ToString();
                                        }
                                        String smallicon = String.Empty;
                                        if (historyTable.Columns.Contains("small_icon")) {
                                            smallicon = row["small_icon"].ToString();
                                        }
                                        String displayName = String.Empty;
                                        if (historyTable.Columns.Contains("device_display_name")) {
                                            displayName = row["device_display_name"].ToString();
                                        }
                                        DriverDBPlatform aos = (DriverDBPlatform)row["AndroidOSPlatform"];
                                        // A history row whose platform is UnKnown is ignored, and
                                        // the search continues in the driver database.
                                        if (aos != DriverDBPlatform.UnKnown) {
                                            USBDeviceBaseInfo info = new USBDeviceBaseInfo(devinfo, displayName, row["Manufacturer"].ToString(),
                                                smallicon, row["ModelId"].ToString(), ConvertFromDriverDBPlatform(aos), largeicon, row["OtherInfo"].ToString(), false);
                                            // When the built record has no FriendlyName,
                                            // CommonName from history fills it, if that column
                                            // exists.
                                            if (String.IsNullOrEmpty(info.FriendlyName)) {
                                                if (historyTable.Columns.Contains("CommonName")) {
                                                    info.FriendlyName = row["CommonName"].ToString();
                                                }
                                            }
                                            return info;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // search in driverdb
                    using (Common.Data.SqliteHelper helper = DriverDBSqliteHelper) {
                        string deviceName = String.Empty;

                        // VID and PID are formatted as at least four uppercase hex digits to match
                        // the stored text.
                        String sql = String.Format("select * from driver_device where VID='{0}' and PID='{1}'",
                            devinfo.VID.ToString("X4"), devinfo.PID.ToString("X4"));

                        using (DataTable dt = helper.ExecuteDataTable(sql)) {
                            if (dt != null) {
                                if (dt.Rows.Count > 0) {
                                    dt.DefaultView.Sort = "Priority";
                                    int rc = dt.Rows.Count;

                                    string serialnumber = devinfo.SerialNumber;

                                    // First pass: count the rows whose Model equals the node's
                                    // Description, Product or WpdName, ignoring case, and remember
                                    // the index of the last such row.
                                    int matchCount = 0;
                                    int defaultRowIndex = -1;
                                    for (int i = 0; i < rc; i++) {
                                        DataRowView row = dt.DefaultView[i];
                                        String build = row["Model"].ToString();
                                        if (!String.Equals(build, devinfo.Description, StringComparison.InvariantCultureIgnoreCase)
                                            && !String.Equals(build, devinfo.Product, StringComparison.InvariantCultureIgnoreCase)
                                            && !String.Equals(build, devinfo.WpdName, StringComparison.InvariantCultureIgnoreCase)) {
                                            continue;
                                        }
                                        ++matchCount;
                                        defaultRowIndex = i;
                                    }

                                    // Second pass: take the first row in Priority order whose
                                    // GenericSN is blank, or whose GenericSN, used as a
                                    // case-insensitive regex, matches the serial number. A null
                                    // serial number makes Regex.IsMatch throw when GenericSN is
                                    // not blank, and that ends in the catch below.
                                    for (int i = 0; i < rc; i++) {
                                        DataRowView row = dt.DefaultView[i];
                                        deviceName = row["GenericSN"].ToString();
                                        if ((deviceName.Trim().Length > 0) && Regex.IsMatch(serialnumber, deviceName, RegexOptions.IgnoreCase) ||
                                            deviceName.Trim().Length == 0) {
                                            string displayName = row["Model"].ToString();
                                            // If exactly one row matched the model names, that row
                                            // supplies the record instead. Example: in rows A, B,
                                            // C, only C's Model equals Product and A's GenericSN
                                            // is blank. A wins the second pass, but C's row is
                                            // used.
                                            if (matchCount == 1 && defaultRowIndex >= 0) {
                                                row = dt.DefaultView[defaultRowIndex];
                                                displayName = row["Model"].ToString();
                                            }

                                            USBDeviceBaseInfo info = new USBDeviceBaseInfo(devinfo, row["device_display_name"].ToString(),
                                                row["Manufacturer"].ToString(), string.Empty, displayName,
                                                ConvertFromDriverDBPlatform((DriverDBPlatform)row["AndroidOSPlatform"]),
                                                row["large_icon"].ToString(), row["OtherInfo"].ToString(), false);
                                            return info;
                                        }
                                    }
                                }
                            }
                        }

                        // No row matched. This overload only reads vid_icon_mapping through the
                        // open helper and builds a fallback record; it sends nothing over the
                        // network.
                        return SendUnknownDeviceInfo(devinfo, helper);
                    }
                }
            }
            catch (Exception ex) {
                Trace.WriteLine("GetDeviceInfo: " + ex.ToString());
            }

            return CreateUnknownDeviceInfo(devinfo, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Builds the fallback record, passing true as the last constructor argument where the
        /// lookups pass false. An empty deviceName is replaced by the AndroidVenderIds member name
        /// for the VID; Enum.GetName returns null when the VID is not a defined member. The
        /// platform is IOS only for IOSVenderIds.Apple.
        /// </summary>
        private static USBDeviceBaseInfo CreateUnknownDeviceInfo(DeviceNodeInfo devinfo, string deviceName, string smallIcon, string largeIcon) {
            if (string.IsNullOrEmpty(deviceName)) {
                deviceName = Enum.GetName(typeof(AndroidVenderIds), devinfo.VID);
            }

            string displayName = string.Empty;
            if (!string.IsNullOrEmpty(devinfo.Product)) {
                displayName = devinfo.Product;
            }

            AndroidOSPlatform os = AndroidOSPlatform.UnKnown;
            if (devinfo.VID == (int)IOSVenderIds.Apple) {
                os = AndroidOSPlatform.IOS;
            }

            USBDeviceBaseInfo info = new USBDeviceBaseInfo(devinfo, string.Empty, deviceName, string.Empty, displayName,
                    os, smallIcon, largeIcon, true);

            return info;
        }

        /// <summary>
        /// Reads the first vid_icon_mapping row for the VID and passes its Manufacturer, large_icon
        /// and OtherInfo columns to CreateUnknownDeviceInfo as vendor name, small icon and large
        /// icon. With no row all three stay empty, so the vendor name falls back to the enum name.
        /// </summary>
        static USBDeviceBaseInfo SendUnknownDeviceInfo(DeviceNodeInfo devinfo, Common.Data.SqliteHelper helper ) {
            string deviceName = string.Empty;
            string smallIcon = string.Empty;
            string largeIcon = string.Empty;
            string getPhoneModelSql = "SELECT * FROM vid_icon_mapping WHERE VID='{0}'";

            String vid = devinfo.VID.ToString("X4");

            String vidModelSql = String.Format(getPhoneModelSql, vid);
            using (DataTable modeltable = helper.ExecuteDataTable(vidModelSql)) {
                if (modeltable != null) {
                    if (modeltable.Rows.Count > 0) {
                        DataRow modelrow = modeltable.Rows[0];
                        deviceName = modelrow["Manufacturer"].ToString();
                        smallIcon = modelrow["large_icon"].ToString();
                        largeIcon = modelrow["OtherInfo"].ToString();
                    }
                }
            }

            return CreateUnknownDeviceInfo(devinfo, deviceName, smallIcon, largeIcon);
        }

        /// <summary>
        /// Maps each of the eight named platforms to the DriverDBPlatform member of the same name.
        /// Any other value, UnKnown included, maps to DriverDBPlatform.UnKnown.
        /// </summary>
        internal static DriverDBPlatform ConvertToDriverDBPlatform(AndroidOSPlatform platform) {
            switch (platform) {
                case AndroidOSPlatform.Android:
                    return DriverDBPlatform.Android;
                case AndroidOSPlatform.IOS:
                    return DriverDBPlatform.IOS;
                case AndroidOSPlatform.Kindle:
                    return DriverDBPlatform.Kindle;
                case AndroidOSPlatform.NOOK:
                    return DriverDBPlatform.NOOK;
                case AndroidOSPlatform.Samsung:
                    return DriverDBPlatform.Samsung;
                case AndroidOSPlatform.BlackBerry:
                    return DriverDBPlatform.BlackBerry;
                case AndroidOSPlatform.Symbian:
                    return DriverDBPlatform.Symbian;
                case AndroidOSPlatform.WindowsPhone:
                    return DriverDBPlatform.WindowsPhone;
                default:
                    return DriverDBPlatform.UnKnown;
            }
        }

        /// <summary>
        /// Reverses ConvertToDriverDBPlatform for the same eight members. A round trip through both
        /// methods keeps those eight and turns every other platform value into UnKnown.
        /// </summary>
        internal static AndroidOSPlatform ConvertFromDriverDBPlatform(DriverDBPlatform platform) {
            switch (platform) {
                case DriverDBPlatform.Android:
                    return AndroidOSPlatform.Android;
                case DriverDBPlatform.IOS:
                    return AndroidOSPlatform.IOS;
                case DriverDBPlatform.Kindle:
                    return AndroidOSPlatform.Kindle;
                case DriverDBPlatform.NOOK:
                    return AndroidOSPlatform.NOOK;
                case DriverDBPlatform.Samsung:
                    return AndroidOSPlatform.Samsung;
                case DriverDBPlatform.BlackBerry:
                    return AndroidOSPlatform.BlackBerry;
                case DriverDBPlatform.Symbian:
                    return AndroidOSPlatform.Symbian;
                case DriverDBPlatform.WindowsPhone:
                    return AndroidOSPlatform.WindowsPhone;
                default:
                    return AndroidOSPlatform.UnKnown;
            }
        }

        /// <summary>
        /// Creates the device_history table when helper.Exists reports false, then sets
        /// HistoryTableAltered in the configuration. Errors are traced, not thrown. Device_IID is
        /// the primary key, and its ON CONFLICT ROLLBACK clause makes a second row with the same
        /// key fail.
        /// </summary>
        public static void CreateDeviceHistoryDataBase() {
            using (Common.Data.SqliteHelper helper = new Common.Data.SqliteHelper(Configuration.BaseConfig.Instance.Drivers.DeviceHistoryPath,
                Configuration.BaseConfig.Instance.Drivers.PassWord, false)) {
                try {
                    if (!helper.Exists) {
                        String sql = "create table device_history (Device_IID ntext PRIMARY KEY NOT NULL ON CONFLICT ROLLBACK, Manufacturer ntext, CommonName ntext,"
                        + "ModelId ntext, AndroidOSPlatform int default 0, large_icon ntext, small_icon ntext, OtherInfo ntext, device_display_name ntext, last_update_time datetime default CURRENT_TIMESTAMP)";
                        helper.ExecuteNonQuery(sql);

                        Configuration.BaseConfig.Instance.Drivers.HistoryTableAltered = true;
                    }
                }
                catch (Exception ex) {
                    Trace.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// The SQL of a schema that ships with the library (Schema/*.sql).
        /// </summary>
        public static string ReadSchema(string name) {
            // name must be the full manifest resource name. When no resource has that name,
            // GetManifestResourceStream returns null and the StreamReader constructor throws
            // ArgumentNullException.
            using (StreamReader reader = new StreamReader(typeof(USBDriverManager).Assembly.GetManifestResourceStream(name))) {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Adds each of large_icon, small_icon, device_display_name and CommonName for which
        /// historyTable has no column. The test uses the columns of the DataTable passed in, and
        /// errors from each ALTER are handled in providerAddNewColumn.
        /// </summary>
        static void AlterDeviceHistoryDatabase(Common.Data.SqliteHelper helper, DataTable historyTable, String tableName) {
            if (!historyTable.Columns.Contains("large_icon")) {
                providerAddNewColumn(helper, tableName, "large_icon");
            }

            if (!historyTable.Columns.Contains("small_icon")) {
                providerAddNewColumn(helper, tableName, "small_icon");
            }

            if (!historyTable.Columns.Contains("device_display_name")) {
                providerAddNewColumn(helper, tableName, "device_display_name");
            }

            if (!historyTable.Columns.Contains("CommonName")) {
                providerAddNewColumn(helper, tableName, "CommonName");
            }
        }

        /// <summary>
        /// Runs an ALTER TABLE that adds an ntext column. It returns true only when ExecuteNonQuery
        /// reports more than zero, and false after tracing any exception.
        /// </summary>
        static bool providerAddNewColumn(Common.Data.SqliteHelper helper, String tableName, String columnName) {
            try {
                String sql = String.Format("alter table {0} add column {1} ntext", tableName, columnName);
                int rs = helper.ExecuteNonQuery(sql);
                return rs > 0;
            }
            catch(Exception ex) {
                Trace.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Deletes the history database file through FileUtils. It returns false only when an
        /// exception is caught.
        /// </summary>
        static bool DeleteDeviceHistoryDatabase() {
            bool success = false;
            try {
                string dbPath = Configuration.BaseConfig.Instance.Drivers.DeviceHistoryPath;
                success = Common.FileUtils.SafeDeleteFile(dbPath, 2);
                success = true;
            }
            catch (Exception ex) {
                Trace.WriteLine("DeleteDeviceHistoryDatabase" + ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Returns true only when the history database file exists and holds a row for this
        /// device's key whose AndroidOSPlatform is 0. Single quotes are doubled because
        /// DataTable.Select takes a filter expression in which quotes delimit strings. This method
        /// does not take blockerObj, and any query error gives false.
        /// </summary>
        public static bool IsDeviceExistsInHistory(IDeviceBaseInfo deviceInfo) {
            if (File.Exists(Configuration.BaseConfig.Instance.Drivers.DeviceHistoryPath)) {
                using (Common.Data.SqliteHelper helper = new Common.Data.SqliteHelper(Configuration.BaseConfig.Instance.Drivers.DeviceHistoryPath,
                    Configuration.BaseConfig.Instance.Drivers.PassWord, false)) {

                    string id = deviceInfo.Id;
                    if (!Common.OSUtils.IsWindows) {
                        id += @"\serial_" + deviceInfo.PSN;
                    }

                    string sql = "select * from device_history where device_iid = @dev_id";
                    try {
                        DataTable table = helper.ExecuteDataTable(sql, new SQLiteParameter("@dev_id", id.ToLower()));
                        if (table != null) {
                            DataRow[] rows = table.Select(String.Format(CultureInfo.InvariantCulture, "AndroidOSPlatform = 0 AND device_iid ='{0}'", id.ToLower().Replace("'", "''")));
                            return rows.Length > 0;
                        }
                    }
                    catch (Exception ex) {
                        Trace.WriteLine("IsDeviceExistsInHistory" + ex.Message);
                    }
                }
            }
            return false;
        }

		/// <summary>
		/// Inserts or updates one device_history row under blockerObj. Nothing is written when the
		/// device id, manufacturer or model is empty. The table is created first if needed. Any
		/// exception during the write is traced, and then the whole history database file is
		/// deleted.
		/// </summary>
		public static void SaveDeviceHistory(IDeviceBaseInfo deviceInfo)
        {
           
			string deviceIID=deviceInfo.Id;
			
			string manufacturer=deviceInfo.Manufacturer;
			string commonName=deviceInfo.Brand;
			string modelid=deviceInfo.Model;
			string displayName=deviceInfo.Alias;
			AndroidOSPlatform platform=(AndroidOSPlatform)deviceInfo.OSPlatform;
			string largeoicon=deviceInfo.LargeIcon;
			string smallicon=deviceInfo.SmallIcon;
			string devicedisplayname=deviceInfo.DisplayName;

			if (String.IsNullOrEmpty(deviceIID)) {
                return;
            }

            if (String.IsNullOrEmpty(manufacturer) || string.IsNullOrEmpty(modelid))
                return;

            lock (blockerObj) {
                DriverDBPlatform dbPlatform = ConvertToDriverDBPlatform(platform);

                CreateDeviceHistoryDataBase();

                try {
                    using (Common.Data.SqliteHelper helper = new Common.Data.SqliteHelper(Configuration.BaseConfig.Instance.Drivers.DeviceHistoryPath,
                        Configuration.BaseConfig.Instance.Drivers.PassWord, false)) {
                        String id = deviceIID;
                        if (!Common.OSUtils.IsWindows) {
                            id += @"\serial_" + deviceInfo.PSN;
                        }

                        // The same parameter object serves the existence query and then the insert
                        // or update.
                        SQLiteParameter dev_id = new SQLiteParameter("@dev_id", id.ToLower());
                        String isExistsSql = @"select Device_IID from device_history where Device_IID=@dev_id";

                        DataTable existsmodeltable = helper.ExecuteDataTable(isExistsSql, dev_id);

                        // Optional columns are added before writing, because both the insert and
                        // the update name all of them.
                        if (existsmodeltable != null) {
                            AlterDeviceHistoryDatabase(helper, existsmodeltable, "device_history");
                        }

                        // A null result or no rows means insert; otherwise the row is updated.
                        // Brand is stored in CommonName, Alias in OtherInfo, and DisplayName in
                        // device_display_name.
                        if (existsmodeltable == null || existsmodeltable.Rows.Count == 0) {
                            String insertsql = "insert into device_history (Device_IID, Manufacturer, CommonName, modelid, AndroidOSPlatform, large_icon, small_icon,OtherInfo,device_display_name) values (@dev_id, @VenderName, @DeviceName, @Model, @AndroidOSPlatform, @Large_icon, @Small_icon, @OtherInfo, @device_display_name)";
                            SQLiteParameter vendername = new SQLiteParameter("@VenderName", manufacturer);
                            SQLiteParameter devicename = new SQLiteParameter("@DeviceName", commonName);
                            SQLiteParameter model = new SQLiteParameter("@Model", modelid);
                            SQLiteParameter androidplatform = new SQLiteParameter("@AndroidOSPlatform", (int)dbPlatform);
                            SQLiteParameter largeicon = new SQLiteParameter("@Large_icon", largeoicon);
                            SQLiteParameter smallicon1 = new SQLiteParameter("@Small_icon", smallicon);
                            SQLiteParameter otherinfo = new SQLiteParameter("@OtherInfo", displayName);
                            SQLiteParameter devicedisplayname1 = new SQLiteParameter("@device_display_name", devicedisplayname);
                            helper.ExecuteNonQuery(insertsql, dev_id, vendername, devicename, model, androidplatform, largeicon, smallicon1, otherinfo, devicedisplayname1);
                        }
                        else {
                            String updatesql = "update device_history set Manufacturer=@VenderName, CommonName=@DeviceName, modelid=@Model, AndroidOSPlatform=@AndroidOSPlatform, large_icon=@Large_icon, small_icon=@Small_icon,OtherInfo=@OtherInfo, device_display_name=@device_display_name where Device_IID=@dev_id";
                            SQLiteParameter vendername1 = new SQLiteParameter("@VenderName", manufacturer);
                            SQLiteParameter devicename2 = new SQLiteParameter("@DeviceName", commonName);
                            SQLiteParameter model2 = new SQLiteParameter("@Model", modelid);
                            SQLiteParameter androidplatform2 = new SQLiteParameter("@AndroidOSPlatform", (int)dbPlatform);
                            SQLiteParameter largeicon2 = new SQLiteParameter("@Large_icon", largeoicon);
                            SQLiteParameter smallicon2 = new SQLiteParameter("@Small_icon", smallicon);
                            SQLiteParameter otherinfo2 = new SQLiteParameter("@OtherInfo", displayName);
                            SQLiteParameter devicedisplayname2 = new SQLiteParameter("@device_display_name", devicedisplayname);
                            helper.ExecuteNonQuery(updatesql, vendername1, devicename2, model2, androidplatform2, largeicon2, smallicon2, otherinfo2, devicedisplayname2, dev_id);
                        }
                    }
                }
                catch (Exception ex) {
                    Trace.WriteLine("SaveDeviceHistory: " + ex.Message);
                    // Deleting the file discards all stored history, not just this device's row.
                    DeleteDeviceHistoryDatabase();
                }
            }
        }

        /// <summary>
        /// Queues a background upload of a device's old ids. This happens only when the device is
        /// flagged IsUnknown and both its VID and PID are positive. It returns at once when there
        /// is no node or the id equals the last one queued. The id is recorded before queuing, so a
        /// failed upload is not retried for the same id until another device is queued in between.
        /// </summary>
        public static void UploadNewDeviceInfo(IUSBDeviceBaseInfo deviceInfo ) {
            IDeviceNodeInfo devinfo = deviceInfo.DeviceNode;
            if (devinfo == null) {
                return;
            }

            if (string.Equals(deviceInfo.Id, lastSendInfoId)) {
                return;
            }

            //only one time
            if (deviceInfo.IsUnknown) {
                if (devinfo.VID > 0 && devinfo.PID > 0) {
                    lastSendInfoId = deviceInfo.Id;

                    //upload new device info for each old id
                    if (sendNewDeviceInfoCallBack == null) {
                        sendNewDeviceInfoCallBack = SendNewDeviceInfoCallBack;
                    }
                    ThreadPool.QueueUserWorkItem(sendNewDeviceInfoCallBack, deviceInfo);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. For each old id it extracts the VID and PID in lower case
        /// and posts them with the device's manufacturer, model and platform; ids missing either
        /// part are skipped.
        /// </summary>
        static void SendNewDeviceInfoCallBack(object state) {
            IUSBDeviceBaseInfo deviceInfo = (IUSBDeviceBaseInfo)state;
            IDeviceNodeInfo devinfo = deviceInfo.DeviceNode;
            foreach (String oldId in devinfo.OldIds) {
                string sVid = StringUtils.SafeToLower(USBIdUtils.GetVId(oldId));
                string sPid = StringUtils.SafeToLower(USBIdUtils.GetPId(oldId));

                if (!String.IsNullOrEmpty(sVid)) {
                    if (!String.IsNullOrEmpty(sPid)) {
                        UploadNewDeviceInfo(oldId, sVid, sPid, deviceInfo.Manufacturer, deviceInfo.Model, (AndroidOSPlatform)deviceInfo.OSPlatform);
                    }
                }
            }
        }

        /// <summary>
        /// Posts a form-encoded report to UploadNewDeviceInfoUrl. Manufacturer and model go through
        /// Uri.EscapeDataString, which throws on null; VID and PID are written as given. A 200
        /// reply body is logged at debug level. HttpWebRequest throws WebException for error
        /// statuses, and every exception is logged and swallowed.
        /// </summary>
        static void UploadNewDeviceInfo(String id, String vid, String pid, String manufacturer, String model, AndroidOSPlatform platform) {
            try {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Configuration.BaseConfig.Instance.Drivers.UploadNewDeviceInfoUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (StreamWriter requestWriter = new StreamWriter(request.GetRequestStream(), Encoding.UTF8)) {
                    requestWriter.Write(@"VID={0}&PID={1}&Manufacturer={2}&Model={3}&OSPlatform={4}",
                        vid, pid, Uri.EscapeDataString(manufacturer), Uri.EscapeDataString(model), (int)ConvertToDriverDBPlatform(platform));
                    requestWriter.Flush();
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                    HttpStatusCode statusCode = response.StatusCode;
                    if (statusCode == HttpStatusCode.OK) {
                        using (StreamReader responseReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                            String returnMsg = responseReader.ReadToEnd();
                            Common.Loger.WriteLine(string.Format("Send Id{0} Response {1}", id, returnMsg), Common.LogLevel.Debug);
                        }
                    }
                }
            }
            catch (Exception ex) {
                Common.Loger.WriteLine("UploadNewDeviceInfo", ex);
            }
 
        }
      
        /// <summary>
        /// With sync true, the report is posted on the calling thread and its result is returned.
        /// Otherwise the post is queued and false is returned at once, and the later result is
        /// discarded.
        /// </summary>
        public static bool SendUnknownDeviceInfo(IDeviceBaseInfo deviceInfo, string email, string comment, bool sync) {
            if (sync) {
                return SendUnknownDeviceInfoCallBack(deviceInfo, email, comment);
            }
            else {
                if (sendUnknownDeviceInfoCallBack == null) {
                    sendUnknownDeviceInfoCallBack = SendUnknownDeviceInfoCallBack;
                }
                // The tuple carries the device, email and comment to the thread-pool callback.
                ThreadPool.QueueUserWorkItem(sendUnknownDeviceInfoCallBack, Tuple.Create(deviceInfo, email, comment));
                return false;
            }
        }

        /// <summary>
        /// Thread-pool entry point that unpacks the tuple built by SendUnknownDeviceInfo.
        /// </summary>
        static void SendUnknownDeviceInfoCallBack(object state) {
            Tuple<IDeviceBaseInfo, string, string> report = (Tuple<IDeviceBaseInfo, string, string>)state;
            SendUnknownDeviceInfoCallBack(report.Item1, report.Item2, report.Item3);
        }

        /// <summary>
        /// Posts the report to SendUnknownDeviceUrl and returns true only when the server answers
        /// 200 with a body containing the case-sensitive text Ok. If deviceInfo is not an
        /// IUSBDeviceBaseInfo, reading its node throws. That, a null email or comment given to
        /// Uri.EscapeDataString, and network errors are all traced and give false.
        /// </summary>
        static bool SendUnknownDeviceInfoCallBack(IDeviceBaseInfo deviceInfo, string email, string comment) {
            try {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Configuration.BaseConfig.Instance.Drivers.SendUnknownDeviceUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (StreamWriter requestWriter = new StreamWriter(request.GetRequestStream(), Encoding.UTF8)) {
                    IUSBDeviceBaseInfo devinfo = deviceInfo as IUSBDeviceBaseInfo;
                    IDeviceNodeInfo node = devinfo.DeviceNode;
                    // The displayname field is always sent empty, and expectstatus carries the
                    // enum name of ExpectInterfaceStatus.
                    requestWriter.Write(@"vid={0}&pid={1}&iid={2}&classid={3}&subclassid={4}&protocolid={5}&manu={6}&model={7}&email={8}&remark={9}&platform={10}&displayname={11}&expectstatus={12}",
                        node.VID, node.PID, Uri.EscapeDataString(deviceInfo.PSN), devinfo.DeviceNode.ClassId, node.SubClassId, node.ProtocolId,
                        Uri.EscapeDataString(deviceInfo.Manufacturer), Uri.EscapeDataString(deviceInfo.Model), Uri.EscapeDataString(email), Uri.EscapeDataString(comment),
                        (int)ConvertToDriverDBPlatform((AndroidOSPlatform)deviceInfo.OSPlatform), Uri.EscapeDataString(String.Empty), Uri.EscapeDataString(devinfo.ExpectInterfaceStatus.ToString()));
                    requestWriter.Flush();
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                    HttpStatusCode statusCode = response.StatusCode;
                    if (statusCode == HttpStatusCode.OK) {
                        using (StreamReader responseReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                            String returnMsg = responseReader.ReadToEnd();
                            return returnMsg.Contains("Ok");
                        }
                    }
                }
            }
            catch (Exception ex) {
                Trace.WriteLine("SendUnknownDeviceInfo:" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Finds display data for a model name in up to three stages. First an exact Model match;
        /// then a LIKE match on driver_device.Model or the joined ProductName; then a scan of the
        /// manufacturer's rows, whose matched row's OtherInfo is looked up as a Model. The first
        /// resulting row in Priority order becomes the returned DeviceBaseInfo.
        /// </summary>
        public static DeviceBaseInfo FindDeviceInfoByModel(string manufacturer, string model) {
            lock (blockerObj) {
                using (Common.Data.SqliteHelper helper = DriverDBSqliteHelper) {
                    DataTable modeltable;
                    string sql = "SELECT * from driver_device WHERE model =@Model";
                    modeltable = helper.ExecuteDataTable(sql, new SQLiteParameter("@Model", model));
                    if (modeltable == null || modeltable.Rows.Count == 0) {
                        // When model has no % or _, SQLite's LIKE acts as an equality test that
                        // ignores ASCII case. Any % or _ in model acts as a wildcard.
                        sql = "SELECT * FROM driver_device a LEFT JOIN driver_product_data b ON a.IDDriverDeviceList = b.FK_DevideID WHERE a.Model LIKE @Model OR b.ProductName LIKE @Model";
                        modeltable = helper.ExecuteDataTable(sql, new SQLiteParameter("@Model", model));
                        if (modeltable == null || modeltable.Rows.Count == 0) {
                            sql = "SELECT * from driver_device WHERE Manufacturer = @VenderName";
                            DataTable modeltable1 = helper.ExecuteDataTable(sql, new SQLiteParameter("@VenderName", manufacturer));
                            if (modeltable == null || modeltable.Rows.Count == 0)
                            {
                                foreach (DataRow dr in modeltable1.Rows)
                                {
                                    if (model != null)
                                    {
                                        // The row's Model text is used as a regex pattern wrapped
                                        // in .*, so characters such as . or + in it carry regex
                                        // meaning. Example: Model X1 matches the name My X1 Pro,
                                        // and that row's OtherInfo is queried next; the scan stops
                                        // at the first match.
                                        if (Regex.IsMatch(model, ".*" + dr["Model"].ToString() + ".*", RegexOptions.IgnoreCase))
                                        {
                                            String tempModel = dr["OtherInfo"].ToString();
                                            sql = "SELECT * from driver_device WHERE model = @Large_icon";
                                            modeltable = helper.ExecuteDataTable(sql, new SQLiteParameter("@Large_icon", tempModel));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Only the first row in Priority order is used, because the loop returns on
                    // its first pass.
                    if (modeltable != null && modeltable.Rows.Count > 0) {
                        modeltable.DefaultView.Sort = "Priority";
                        int rc = modeltable.Rows.Count;
                        for (int i = 0; i < rc; i++) {
                            DataRowView row = modeltable.DefaultView[i];
                            int pidValue = 0;
                            Int32.TryParse(row["PID"].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out pidValue);
                            int vidValue = 0;
                            Int32.TryParse(row["VID"].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vidValue);
                            DeviceBaseInfo info = new DeviceBaseInfo(String.Empty, String.Empty, row["device_display_name"].ToString(), row["Manufacturer"].ToString(),
                                String.Empty, row["Model"].ToString(), ConvertFromDriverDBPlatform((DriverDBPlatform)row["AndroidOSPlatform"]), row["large_icon"].ToString(), row["OtherInfo"].ToString(), false);
                            return info;
                        }
                    }
                    modeltable.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns distinct manufacturer names in ascending order. The caller owns the returned
        /// table and disposes it.
        /// </summary>
        public static DataTable GetManufacturers() {
            lock (blockerObj) {
                using (Common.Data.SqliteHelper helper = DriverDBSqliteHelper) {
                    string sql = "SELECT DISTINCT Manufacturer FROM driver_device ORDER BY Manufacturer";
                    return helper.ExecuteDataTable(sql);
                }
            }
        }

        /// <summary>
        /// Combines phone models from driver_device with mobile-phone product names from
        /// driver_product_data in one Model column. UNION drops duplicates, and the ORDER BY sorts
        /// the combined list. The caller owns the table.
        /// </summary>
        public static DataTable GetPhoneModels() {
            lock (blockerObj) {
                using (Common.Data.SqliteHelper helper = DriverDBSqliteHelper) {
                    string sql = "SELECT Model FROM driver_device WHERE Catetory = 'Phone' union SELECT ProductName FROM driver_product_data WHERE Category = 'Mobile Phone' ORDER BY Model";
                    return helper.ExecuteDataTable(sql);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by CheckUpdateDriverDB. It compares the local
        /// database version with the one served at DriverVersionURL. When the remote version is
        /// newer, it downloads the database to TempDriverDbPath and calls UpdateDatabase to copy it
        /// into place. needCheckUpdateDriverDB is set on every path except a failed download, so a
        /// later CheckUpdateDriverDB call retries.
        /// </summary>
        static void UpdateDriverDBCallBack(object state) {
            string localVersion = DriverDBVersion;
            string newVersion = Common.HttpHelper.Instance.Get(Configuration.BaseConfig.Instance.Drivers.DriverVersionURL, 10000);
            if (!String.IsNullOrEmpty(newVersion)) {               
                                                
                int comparer = 0;
                try {
                    // System.Version comparison is tried first. An empty local version becomes
                    // 0.0, so any parsable remote version counts as newer. If either string fails
                    // to parse, a culture-sensitive string comparison is used instead, and it
                    // orders differently: 1.2.10 against 1.2.9 is newer as a Version but earlier
                    // as a string.
                    Version localVer;
                    if (!string.IsNullOrEmpty(localVersion)) {
                        localVer = new Version(localVersion);
                    } else {
                        localVer = new Version();
                    }
                    Version newVer = new Version(newVersion);
                    comparer = localVer.CompareTo(newVer);
                }
                catch (Exception) {
                    comparer = string.Compare(localVersion, newVersion);
                }

                // When the local version is equal or newer, nothing is downloaded and no further
                // checks are queued.
                if (comparer >= 0) {                    
                    needCheckUpdateDriverDB = true;
                }
                else {
                    using (WebClient client = new WebClient()) {
                        try {
                            string newDriverDBPath = Configuration.BaseConfig.Instance.Drivers.TempDriverDbPath;
                            DirectoryInfo newDriverDBDir = new DirectoryInfo(Path.GetDirectoryName(newDriverDBPath));
                            if (!newDriverDBDir.Exists) newDriverDBDir.Create();
                            // The download overwrites any earlier temporary file. The flags are
                            // set only after it succeeds, and the swap follows at once.
                            client.DownloadFile(Configuration.BaseConfig.Instance.Drivers.DriversDBUrl, newDriverDBPath);
                            Trace.WriteLine(string.Format("Download DriverDB version {0}", newVersion));
                            
                            hasNewDriverDbData = true;
                            needCheckUpdateDriverDB = true;
                            UpdateDatabase();
                        }
                        catch( Exception ex) {
                            Trace.WriteLine("Failed to download driver database.");
                            Trace.WriteLine(ex.Message);
                        }
                    }
                }
            }
            else {
                // An empty or null version reply also stops further checks.
                needCheckUpdateDriverDB = true;
            }
            // Cleared whenever the callback returns normally, which lets a later
            // CheckUpdateDriverDB queue again if needCheckUpdateDriverDB is still false.
            isUpdatingDriverDB = false;
        }

        /// <summary>
        /// Queues UpdateDriverDBCallBack only when no check has concluded, none is running, and
        /// AutoUpdateDriverDB is on. The unlocked first test lets calls return quickly once a check
        /// has concluded. The test-and-set under blockerObj stops two threads from both queuing a
        /// check. The method returns without waiting for the callback.
        /// </summary>
        public static void CheckUpdateDriverDB() {
            if (!needCheckUpdateDriverDB) {
                lock (blockerObj) {
                    if (!isUpdatingDriverDB) {
                        if (Configuration.BaseConfig.Instance.Drivers.AutoUpdateDriverDB) {
                            isUpdatingDriverDB = true;
                            if (updateDriverDBCallBack == null) {
                                updateDriverDBCallBack = UpdateDriverDBCallBack;
                            }
                            ThreadPool.QueueUserWorkItem(updateDriverDBCallBack);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// These three methods pass straight through to the configuration's per-driver start-step
        /// settings, keyed by driver id.
        /// </summary>
        public static int GetDriverStartStep(string driverId) {
            return Configuration.BaseConfig.Instance.Drivers.GetDriverStartStep(driverId);
        }

        public static void SetDriverStartStep(String driverId, int stepId) {
            Configuration.BaseConfig.Instance.Drivers.SetDriverStartStep(driverId, stepId);
        }

        public static void DeleteDriverStartStep(string driverId) {
            Configuration.BaseConfig.Instance.Drivers.DeleteDriverStartStep(driverId);
        }

        /// <summary>
        /// Runs every time DriverDBSqliteHelper is read. It makes sure the database folder exists
        /// and moves any pending download from TempDriverDbPath over DriverDbPath. Then, when
        /// OldDriverDbPath differs and no database exists at the new path yet, it copies the old
        /// file there.
        /// </summary>
        static void UpdateDatabase() {
            string dataPath = Configuration.BaseConfig.Instance.Drivers.DriverDbPath;
            DirectoryInfo driverDbDir = new DirectoryInfo(Path.GetDirectoryName(dataPath));
            if (!driverDbDir.Exists) driverDbDir.Create();

            if (hasNewDriverDbData) {
                string tempDBFile = Configuration.BaseConfig.Instance.Drivers.TempDriverDbPath;
                FileInfo tempFile = new FileInfo(tempDBFile);
                if (tempFile.Exists) {
                    try {
                        // The copy and delete run under blockerObj, so members that hold the lock
                        // while using a connection never open a half-copied file. If either step
                        // fails, hasNewDriverDbData stays true and the move is tried again on the
                        // next call.
                        lock(blockerObj) {
                            tempFile.CopyTo(dataPath, true);
                            tempFile.Delete();
                            hasNewDriverDbData = false;
                        }
                        Trace.WriteLine("UpdateDb");
                    }
                    catch (Exception ex) {
                        Trace.WriteLine("UpdateDb Error" + ex.Message);
                    }
                }
            }

            String oldPath = Configuration.BaseConfig.Instance.Drivers.OldDriverDbPath;
            // The paths are compared ordinally and case-sensitively, so paths that differ only in
            // case are treated as different.
            if (string.Equals(oldPath, dataPath)) return;

            // Copies only when no database exists at the new path, so an existing database is
            // never replaced by the old file.
            if (!File.Exists(dataPath)) {
                if (File.Exists(oldPath)) {
                    lock (blockerObj) {
                        File.Copy(oldPath, dataPath, true);
                        File.SetAttributes(dataPath, FileAttributes.Normal);
                    }
                }
            }
        }

        /// <summary>
        /// Each read runs UpdateDatabase and returns a new helper for DriverDbPath. The caller owns
        /// the helper and must dispose it; every use in this class does so with using.
        /// </summary>
        public static Common.Data.SqliteHelper DriverDBSqliteHelper {
            get {
                UpdateDatabase();
                return new Common.Data.SqliteHelper(Configuration.BaseConfig.Instance.Drivers.DriverDbPath, Configuration.BaseConfig.Instance.Drivers.PassWord, false);
            }
        }

        

        /// <summary>
        /// Reads the version text from driver_version under blockerObj. Any exception gives an
        /// empty string, which UpdateDriverDBCallBack treats as version 0.0.
        /// </summary>
        public static string DriverDBVersion {
            get {
                lock (blockerObj) {
                    using (Common.Data.SqliteHelper driverHelper = DriverDBSqliteHelper) {
                        try {
                            String versionSql = @"select version from driver_version";
                            return driverHelper.ExecuteStringScalar(versionSql);
                        }
                        catch {
                        }
                        return String.Empty;
                    }
                }
            }
        }
    }
}

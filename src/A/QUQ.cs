using System;
using System.IO;

namespace A
{
    public class QUQ : YMN
	{
        private IDB _PackageInfo;
        private MDB _UpdaterContext;
        private bool _Recover;
        private nint _WindowHandle;
        private HOB _UpdaterMonitor;
        private string _DirectPath;
        /// <summary>
        /// Static, so once a payload push succeeds it is skipped for every later instance in this
        /// process.
        /// </summary>
        private static bool _Sign;

        public QUQ(IDB packageInfo, 
            MDB context, 
            nint windowHandle, 
            string directPath, 
            HOB updaterMonitor) {

            this._UpdaterContext = context;

			this._PackageInfo = packageInfo;
			this._WindowHandle =windowHandle ;
			this._UpdaterMonitor = updaterMonitor;
            this._DirectPath = directPath;
        }

        protected override bool I(object state)
        {
            bool success = true;
            FileInfo fileInfo = new FileInfo(this._UpdaterContext.I);
            string extension = fileInfo.Extension.ToLower();
            // The updater file's extension, compared in lower case, picks the install method;
            // anything unmatched is run as a plain file.
            if (extension == FDB.I(68))
            {
                success = UpdateApp(this._DirectPath);
            }
            else if (extension == FDB.I(2302))
            {
                success = UpdatePkg(this._DirectPath);
            }
            else
            {
                success = UpdateFile(this._DirectPath);
            }
            
            return success;
        }

        /// <summary>
        /// 升级设置, 一次连接后只需要推送一次
        /// </summary>
        void SetPayload() {
            if (!_Sign) {
                string payloadPath = Path.Combine(Path.GetDirectoryName(OYN.I),
                    FDB.I(2320));
                // When there is no payload beside the executable, the data folder is tried. When
                // neither exists, nothing is pushed and _Sign stays false, so the next update
                // tries again.
                if (!File.Exists(payloadPath)) {
                    payloadPath = Path.Combine(OZW.Z.Z.Z,
                        FDB.I(2320));
                }
                if (File.Exists(payloadPath)) {
                    _Sign = NB(YBB.I(payloadPath));
                }
            }
        }

        private bool UpdateFile(string value) {
            bool success = NB(YBB.Z(_WindowHandle, Path.Combine(_PackageInfo.Path,
                _UpdaterContext.I), _UpdaterContext.Z));
            return success;
        }

        private bool UpdateApp(string value) {
            bool step = WB(FDB.I(2349), (IAN)5);
            SetPayload();
            string[] args = new string[1];
            args[0] = NQB.BL(value);
            // When this check does not return a positive value the update is skipped and the task
            // reports success.
            if (UDB.I(args) > 0) {
                string targetUpdaterPath = Path.Combine(_PackageInfo.Path, 
                    _UpdaterContext.I);
                bool success;
                if (this._UpdaterContext.LL) {
                    success = NB(YBB.I(_WindowHandle, targetUpdaterPath));
                }
                else {
                    XJN task = YBB.I(_WindowHandle, targetUpdaterPath, args, this._UpdaterContext.WL);
                    success = NB(task);
                    if (!success) {
                        XAN status = task.HB(-1);
                        // Error code 1 is kept in Recover for the caller; the task still reports
                        // failure.
                        if (status.ErrorCode == 1) {
                            _Recover = true;
                        }
                    }
                }
                return success;
            }
            return true;
        }

        private bool UpdatePkg(string value) {
            string targetUpdaterPath = _UpdaterContext.Z;
            // Each required part is appended only if it is missing; the match ignores case, so
            // parts already present are never doubled.
            if (targetUpdaterPath.IndexOf(FDB.I(2382), 
                StringComparison.InvariantCultureIgnoreCase) < 0) {
                targetUpdaterPath = targetUpdaterPath + FDB.I(2399);
            }
            if (targetUpdaterPath.IndexOf(FDB.I(2418), 
                StringComparison.InvariantCultureIgnoreCase) < 0) {
                targetUpdaterPath = targetUpdaterPath + FDB.I(2425);
            }
            if (targetUpdaterPath.IndexOf(FDB.I(2434), 
                StringComparison.InvariantCultureIgnoreCase) < 0) {
                targetUpdaterPath = targetUpdaterPath + FDB.I(2449);
            }
            // DirectPath returns the package path, not the directPath passed to the constructor.
            string notifyPath = Path.Combine(DirectPath, _UpdaterContext.I);
            XJN updateTask = YBB.Z(_WindowHandle, FDB.I(2472), 
                string.Format(FDB.I(2495),notifyPath,targetUpdaterPath));
            bool success = NB(updateTask);
            return success;
        }


        public IDB PackageInfo
        {
            get { return this._PackageInfo; }
        }
        public MDB UpdaterContext
        {
            get { return this._UpdaterContext; }
        }
        public string DirectPath {
            get { return this._PackageInfo.Path; }
        }
        public HOB UpdaterMonitor {
            get { return this._UpdaterMonitor; }
        }

        public bool Recover
        {
            get { return this._Recover; }
            protected set { this._Recover = value; }
        }
	}
}

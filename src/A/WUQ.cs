using System;
using System.IO;

namespace A
{
    internal class WUQ : YMN
    {
        #region 成员
        private LUQ _Connection;
        private CUQ _DeviceDriverType;
        private ADB _Target;
        private IDB _PackageInfo;
        private string _FileName;
        private bool _DeleteDirectory;
        private PUQ _UpdateSource;
        #endregion

        #region 构造函数
        public WUQ(LUQ connection, CUQ driverType, ADB target, 
            ZALRELIN.Device.SyncCompletedHandler callback, object userState)
            : base(callback, userState)
        {
            this._Connection = connection;
            this._DeviceDriverType = driverType;
            this._Target = target;
        }
        #endregion

        protected override bool I(object state)
        {
            DPB keyBytePair = BLB.I(_Connection.Device);
            // The package lookup runs after this step is reported; a null result ends the task
            // with an error message and false.
            WB(FDB.I(2200), (IAN)2);
            _PackageInfo = VUQ.I(keyBytePair, _DeviceDriverType, _Target);

            if (_PackageInfo == null)
            {
                this.WL = FDB.I(2225); 

                return false;
            }

            // A cancel seen here stops the task before anything is downloaded.
            if (ZL)
                return false;

            double minValue;
            bool success = false;

            // 下载驱动包，并保存到本地
            if (_PackageInfo.PackageType == JDB.Z)
            {
                QB(0.1);

                string driverDir = Path.Combine(OZW.Z.Z.I, _PackageInfo.PackageName);
                // Version 0 means no version subfolder: root\PackageName\Name. Version 3 gives
                // root\PackageName\3\Name.
                if (_PackageInfo.Version != 0)
                {
                    driverDir = Path.Combine(driverDir, _PackageInfo.Version.ToString());
                }

                _FileName = Path.Combine(driverDir, _PackageInfo.Name);

                FJN getPackageTask = LJN.I.WL.DL(driverDir, _PackageInfo.Name,
                    _PackageInfo.Version, string.Empty, BJN.FirstCache, CDB.I);
                // The download takes progress from 0.1 up to 0.8, weighted by the package file
                // size.
                success = NB(getPackageTask, FDB.I(15), (IAN)3, 
                    _PackageInfo.FileSize, 0.8);

                minValue = 0.1;
            }
            else
            {
                // This package type is not downloaded: Remark is used as the file path, progress
                // jumps to 0.5, and the package folder is marked for deletion on cancel.
                _DeleteDirectory = true;
                _FileName = _PackageInfo.Remark;

                QB(0.5);
                minValue = 0.5;
                success = true;
            }

            if (ZL)
                return false;

            if (success)
            {
                _UpdateSource = new PUQ(_PackageInfo, _FileName, null, CDB.I);
                bool success1 = NB(_UpdateSource, string.Empty, (IAN)4,
                    _PackageInfo.FileSize, minValue);

                if (!success1)
                {
                    // A failed install removes what was prepared before the error message is set.
                    CancelTask(this);
                    this.WL = FDB.I(2258); 
                }

                return success1;
            }

            // A failed download marks the folder for deletion when CancelTask runs.
            _DeleteDirectory = true;
            this.WL = FDB.I(2277);
            return false;
        }

        public bool CancelTask(GJN task) {
            bool success1 = true;
            if (_UpdateSource != null)
                success1 = _UpdateSource.YV(task);

            if (_DeleteDirectory)
            {
                // Removes the whole PackageName folder, including every version subfolder, not
                // only the one used here.
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(OZW.Z.Z.I,
                    _PackageInfo.PackageName));
                if (dir.Exists)
                {
                    bool deleted = FYN.I(dir.FullName, false, 3);
                }
            }
            return success1;
        }

        public IDB PackageInfo
        {
            get { return this._PackageInfo; }
        }
    }
}

/*
 * Installs one driver category from a package by running its file as a child step, and the step's
 * result becomes the task's result. The file extension picks the method. A `.zip` file applies a
 * script, or a file account for device categories. A `.gz` file runs a setup program after
 * arguments are added to the category's own. Any other file is run directly. A mapping file next
 * to the executable is applied at most once per process, after it first succeeds. A failed script
 * whose step info has code 1 sets `NeedsService`.
 */
using System;
using System.IO;

namespace DeviceConnection {

    public class DriverInstaller : AsyncTask {
        private DriverPackage _package;
        private DriverCategory _category;
        private bool _needsService;
        private IntPtr _handle;
        private DeviceSoftwareVisableType _visableType;
        private string _relativeRootUri;
        private static bool _mappingApplied;

        public DriverInstaller(DriverPackage package, DriverCategory category, IntPtr handle, string relativeRootUri,
                               DeviceSoftwareVisableType visableType) {
            _category = category;
            _package = package;
            _handle = handle;
            _visableType = visableType;
            _relativeRootUri = relativeRootUri;
        }

        protected override bool OnExecute(object state) {
            bool installed = true;
            FileInfo fileInfo = new FileInfo(_category.File);
            // Lower-casing lets the switch match ".ZIP" or ".Gz" as well.
            String ext = fileInfo.Extension.ToLower();

            switch (ext) {
                case ".zip": installed = InstallPackage(_relativeRootUri); break;
                case ".gz": installed = RunSetup(_relativeRootUri); break;
                default: installed = RunFile(_relativeRootUri); break;
            }

            return installed;
        }

        private void ApplyMappingFile() {
            // `_mappingApplied` is static and shared by every instance. It turns true only when
            // the step succeeds, so a failed or missing file is tried again by the next install.
            if (!_mappingApplied) {
                string idFile = Path.Combine(Path.GetDirectoryName(FileHelper.ExecutiveFile), "ServerIdMaps.xml");
                if (File.Exists(idFile)) {
                    _mappingApplied = CreateStep(ScriptIOHelper.ApplyMappingFile(idFile));
                }
            }
        }

        private bool RunFile(String id) {
            // Runs the category file from the package root, passing the category's arguments.
            return CreateStep(ScriptIOHelper.RunProgram(_handle, Path.Combine(_package.RootPath, _category.File), _category.Arguments));
        }

        private bool InstallPackage(String id) {
            SetDescription("Applying driver script.", StepId.ApplyingScript);
            ApplyMappingFile();
            string[] argv = new string[1];
            // The script gets one argument: the escaped relative root URI given to the
            // constructor.
            argv[0] = PathHelper.EscapePathString(id);
            string[] strArray = argv;
            if (strArray.Length > 0) {
                string driverRoot = Path.Combine(_package.RootPath, _category.File);
                bool result;
                // Device categories use `ApplyFileAcount` with only the path. Other categories
                // apply the script with the argument and the category's `IsPresent` flag.
                if (_category.IsDevice) {
                    result = CreateStep(ScriptIOHelper.ApplyFileAcount(_handle, driverRoot));
                }
                else {
                    IAsyncTask script = ScriptIOHelper.ApplyScript(_handle, driverRoot, strArray, _category.IsPresent);
                    result = CreateStep(script);
                    if (!result) {
                        // After a failure, the step info at -1 from the script is read, and a
                        // `Code` of 1 marks that a service is needed.
                        AsyncStepInfo fail = script.At(-1);
                        if (fail.Code == 1) {
                            _needsService = true;
                        }
                    }
                }

                return result;
            }

            return true;
        }

        private bool RunSetup(String location) {
            string arguments = _category.Arguments;
            // Each of the three checks appends a value only when its text is missing, ignoring
            // case. Arguments that are already present are therefore not added twice.
            if (arguments.IndexOf(StringTable.Get(2382), StringComparison.InvariantCultureIgnoreCase) < 0) {
                arguments = arguments + StringTable.Get(2399);
            }

            if (arguments.IndexOf(StringTable.Get(2418), StringComparison.InvariantCultureIgnoreCase) < 0) {
                arguments = arguments + StringTable.Get(2425);
            }

            if (arguments.IndexOf(StringTable.Get(2434), StringComparison.InvariantCultureIgnoreCase) < 0) {
                arguments = arguments + StringTable.Get(2449);
            }

            string file = Path.Combine(RootPath, _category.File);
            // The program and a formatted command line are built from the string table. The
            // package file path and the final arguments go into that command line.
            IAsyncTask task = ScriptIOHelper.RunProgram(_handle, StringTable.Get(2472), string.Format(StringTable.Get(2495), file, arguments));
            return CreateStep(task);
        }

        public DriverPackage Package {
            get { return _package; }
        }

        public DriverCategory Category {
            get { return _category; }
        }

        public string RootPath {
            get { return _package.RootPath; }
        }

        public DeviceSoftwareVisableType VisableType {
            get { return _visableType; }
        }

        public bool NeedsService {
            get { return _needsService; }
            // The setter is protected, so only this class and subclasses can change the flag.
            protected set { _needsService = value; }
        }
    }
}

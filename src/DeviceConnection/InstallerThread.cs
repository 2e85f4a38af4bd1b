/*
 * Installs a device's driver packages on a background task and reports progress and status as it
 * goes. TaskProc does nothing when the owner's result code already carries RebootRequired.
 * Otherwise it spends 10% of the progress on setup and splits the remaining 90% evenly across the
 * resource locator's driver packages. For each package, InstallDriverPackage picks a target path
 * and decides whether to act, and RunOperation then either runs a DriverInstallTask for that share
 * or skips the share. After the loop the device may be reinitialized, and the finally block sets
 * the final install state, re-enables devices and posts completion.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace DeviceConnection
{
    internal class InstallerThread : AsyncThread
    {
        private IResourceLocator m_resourceLocator;
        private DeviceManager m_owner;
        /// <summary>
        /// Event handle handed unchanged to every DriverInstallTask this thread creates.
        /// </summary>
        private IntPtr m_RebootDetection;

        public InstallerThread(DeviceManager owner, IResourceLocator resourceLocator, IntPtr rebootDetectionEvent,
                               ZALRELIN.Device.SyncCompletedHandler syncCompleted, object syncData)
            : base(syncCompleted, syncData)
        {
            this.m_RebootDetection = rebootDetectionEvent;
            this.m_owner = owner;
            this.m_resourceLocator = resourceLocator;
        }

        /// <summary>
        /// Returns true at once when a reboot is pending, true when any package succeeded, or the
        /// reinitialize result when reinitialization runs, since that result overwrites ret.
        /// </summary>
        protected override bool TaskProc(object taskData)
        {
            BasicDeviceInfo devInfo = this.m_owner.DeviceInfo;

            // ret starts true when the RebootRequired flag is set, so the whole install block is
            // skipped and true is returned.
            bool ret = ((this.m_owner.GetResultCode() & ResourceResultCode.RebootRequired) ==
                        ResourceResultCode.RebootRequired);
            if (!ret)
            {
                bool success = false;
                // Deferred lasts only until the finally block replaces it with Installed or
                // Errored.
                devInfo.InstallState = ZALRELIN.Device.DeviceDriverInstallState.Deferred;
                this.m_owner.SetActionState(DeviceActionState.DriverActionStarted);
                try
                {
                    string driversLocation = devInfo.DeviceNode.DriverFolder;

                    double initialControl = 1.0;

                    // a 10% of work for the initialization
                    this.SendProgressAndCheckCancel(Path.GetFullPath(driversLocation),
                                                    String.Empty, PostMessageParam.Start, 0.1);
                    initialControl = initialControl - 0.1;
                    // Each package gets an equal share; with 3 packages that is 0.9 / 3 = 0.3 of
                    // the progress.
                    double workControl = initialControl / this.m_resourceLocator.DriverPackages.Count;

                    // Driver actions per package
                    int i = 0;
                    // A pending cancel ends the loop early, and the remaining packages report no
                    // progress.
                    while (i < this.m_resourceLocator.DriverPackages.Count && !this.IsCancelPending)
                    {
                        IDriverPackage packageInfo = this.m_resourceLocator.DriverPackages[i];

                        // success keeps only the last package's result, and the finally block
                        // reads it. An earlier success followed by a failure therefore ends
                        // Errored while ret stays true.
                        success = this.InstallDriverPackage(devInfo, packageInfo, workControl);
                        if (success)
                        {
                            ret = true;
                        }
                        else
                        {
                            // ignore non fatal error on driver install, but log it.
                            ((DriverLogger)DriverLogging.GetLogger(devInfo.DeviceNode)).WriteLine(
                                String.Format(StringResources.LogResourceCollectionResultFatalDriverInstall,
                                              packageInfo.DriverInfFile));
                        }

                        i++;
                    }

                    DeviceNode deviceNode = this.m_owner.DeviceInfo.DeviceNode;
                    DeviceNode parentNode = this.m_owner.DeviceInfo.GetParentNode();
                    // Reinitialization also happens when only the parent is RestartRequired or
                    // StartFailed, and its result replaces ret.
                    if ((deviceNode.Status == ZALRELIN.Device.DeviceNodeStatus.RestartRequired ||
                        deviceNode.Status == ZALRELIN.Device.DeviceNodeStatus.StartFailed) ||
                        // Test if the node initially failed
                        (parentNode != null &&
                         (parentNode.Status == ZALRELIN.Device.DeviceNodeStatus.RestartRequired ||
                          parentNode.Status == ZALRELIN.Device.DeviceNodeStatus.StartFailed)))
                    {
                        ret = this.SendProgressAndCheckCancel(this.m_owner.ReinitializeDevice(false));
                    }
                    
                }
                finally
                {
                    // Once we get here all driver actions are done
                    if (success)
                        devInfo.InstallState = ZALRELIN.Device.DeviceDriverInstallState.Installed;
                    else
                        devInfo.InstallState = ZALRELIN.Device.DeviceDriverInstallState.Errored;

                    // Runs even when an exception left the try block, so devices are re-enabled on
                    // every exit from the install path.
                    this.m_owner.EnableDevices(true);
                    this.SendStatusAndCheckCancel(StringResources.LogResourceCollectionResolved,
                                                  PostMessageParam.ResourceActionCompleted);
                }
            }
            return ret;
        }

        /// <summary>
        /// Handles three cases: a package that is not present, an install, and an update aimed at
        /// the parent node. Each case ends in RunOperation, whose result is returned.
        /// </summary>
        private bool InstallDriverPackage(BasicDeviceInfo devInfo, IDriverPackage packageInfo, double workControl)
        {
            bool ret = false;
            bool executeOperation = false;
            ZALRELIN.Device.DeviceNodeStatus nodeStatus = devInfo.DeviceNode.Status;
            ZALRELIN.Device.DeviceNodeStatus deviceStatus = devInfo.Status;
            string driverPath = String.Empty;
            

            // A missing package is always processed, with an empty path.
            if (!packageInfo.IsPresent)
            {
                executeOperation = true;
                ret = this.RunOperation(devInfo, packageInfo, workControl, driverPath, executeOperation);
            }
            else if (packageInfo.IsInstall)
            {
                // A critical install is skipped when the node is Ok and its parent is not
                // EmptyDeviceNode.Instance. Otherwise it runs against the device's INF file path.
                executeOperation = !(packageInfo.IsCritical && nodeStatus == ZALRELIN.Device.DeviceNodeStatus.Ok &&
                                     !ReferenceEquals(devInfo.GetParentNode(), EmptyDeviceNode.Instance));
                driverPath = ((IDeviceNodeInfo)devInfo).InfFilePath;
                ret = this.RunOperation(devInfo, packageInfo, workControl, driverPath, executeOperation);
            }
            else
            {
                // Updates target the parent node. A root-kind device with no parent targets its
                // own node instead.
                DeviceNode targetNode = devInfo.GetParentNode();
                if (targetNode == null)
                {
                    if (((IDeviceNodeInfo)devInfo).NodeKind == DeviceNodeKind.Root)
                    {
                        targetNode = devInfo.DeviceNode;
                    }
                }

                if (targetNode != null)
                {
                    // A critical update is skipped when the device itself reports Ok.
                    executeOperation = !(packageInfo.IsCritical && deviceStatus == ZALRELIN.Device.DeviceNodeStatus.Ok);
                    driverPath = targetNode.DriverFolder;
                    // IsDeviceWorking is set only when the target is the device's own node and
                    // that node is Ok.
                    if (ReferenceEquals(devInfo.DeviceNode, targetNode))
                    {
                        if (targetNode.Status == ZALRELIN.Device.DeviceNodeStatus.Ok)
                        {
                            packageInfo.IsDeviceWorking = true;
                        }
                    }
                    ret = this.RunOperation(devInfo, packageInfo, workControl, targetNode.DriverFolder, executeOperation);
                }
                else
                {
                    // With no target node, the operation runs unconditionally with an empty path.
                    ret = this.RunOperation(devInfo, packageInfo, workControl, String.Empty, true);
                }
            }

            return ret;
        }

       /// <summary>
       /// Returns the install task's result, or true when the operation is skipped.
       /// </summary>
       private bool RunOperation(BasicDeviceInfo devInfo, IDriverPackage packageInfo, double workLoad, string path, bool executeOperation)
        {
            bool ret;

            if (executeOperation == true)
            {
                // Install or update the driver
                ret = this.SendProgressAndCheckCancel(new DriverInstallTask(this.m_resourceLocator, packageInfo, this.m_RebootDetection,
                                                                            path, ((IDeviceNodeInfo)devInfo).NodeKind),
                                                      String.Empty, PostMessageParam.Start, workLoad);
                if (ret)
                {
                    if (packageInfo.IsInstall)
                    {
                        // give the freshly installed device some time to report its status
                        int startTime = Environment.TickCount;
                        // Polls every 500 ms for at most 20000 ms while the status stays Unknown.
                        // The tick subtraction is unchecked int arithmetic, so the elapsed time
                        // stays correct across a TickCount wrap.
                        while (Environment.TickCount - startTime < 20000 && devInfo.Status == ZALRELIN.Device.DeviceNodeStatus.Unknown)
                        {
                            this.Sleep(500);
                        }
                    }
                }
            }
            else
            {
                // A skipped package still consumes its progress share, so the overall progress
                // still adds up.
                this.SkipProgress(workLoad);
                ret = true;
            }
            return ret;
        }

    }
}

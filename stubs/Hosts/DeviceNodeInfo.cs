// Stand-in for a node of the Windows device tree, which this machine does not have: an in-memory
// node holding the values it is made with. ChangeState, Refresh and Eject change its state as the
// device manager would. The library compiles this file itself, since it implements the library's
// IDeviceNodeInfo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace ZALRELIN.Device
{
    public class DeviceNodeInfo : IDeviceNodeInfo
    {
        private readonly DeviceNodeInfoList children = new DeviceNodeInfoList();
        private bool ejected;

        /// <summary>
        /// A node for a device instance id such as USB\VID_18D1&amp;PID_4EE7\SERIAL: the VID, the PID
        /// and the serial number are read from the id.
        /// </summary>
        public DeviceNodeInfo(string deviceInstanceId)
        {
            Id = deviceInstanceId ?? String.Empty;
            Match match = Regex.Match(Id, @"VID_([0-9A-Fa-f]{4})&PID_([0-9A-Fa-f]{4})(?:[^\\]*)\\?(.*)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                VID = Convert.ToInt32(match.Groups[1].Value, 16);
                PID = Convert.ToInt32(match.Groups[2].Value, 16);
                SerialNumber = match.Groups[3].Value;
                HardwareId = String.Format("USB\\VID_{0:X4}&PID_{1:X4}", VID, PID);
            }
            Status = DeviceNodeStatus.OK;
            IsAvailable = true;
            ConnectionStatus = USBConnectionStatus.Connected;
            OldIds = new string[0];
        }

        public string Id { get; private set; }
        public string Manufacturer { get; set; }
        public string Product { get; set; }
        public string SerialNumber { get; set; }
        public string HardwareId { get; set; }
        public string FriendlyName { get; set; }
        public string Description { get; set; }
        public string DevicePath { get; set; }
        public string DriverKey { get; set; }
        public string PhysicalDeviceObjectName { get; set; }
        public string Class { get; set; }
        public Guid ClassGuid { get; set; }
        public int VID { get; set; }
        public int PID { get; set; }
        public string ParentId { get; set; }
        public int Address { get; set; }
        public int PortNum { get; set; }
        public int LocationId { get; set; }
        public string[] OldIds { get; set; }
        public int ClassId { get; set; }
        public int SubClassId { get; set; }
        public int ProtocolId { get; set; }
        public IDeviceNodeInfo WpdNode { get; set; }
        public string WpdName { get; set; }
        public string WpdId { get; set; }
        public DeviceNodeStatus Status { get; set; }
        public bool IsAvailable { get; set; }
        public DeviceNodeCapacility Capacility { get; set; }
        public USBConnectionStatus ConnectionStatus { get; set; }
        public USBDeviceSpeed DeviceSpeed { get; set; }

        public DriveInfo[] MountDrives
        {
            // Always an empty array in this stub, for every node, whereas on Windows the node of a
            // storage device leads to the volumes mounted from it.
            get { return new DriveInfo[0]; }
        }

        public DriveInfo[] CDROMDrives
        {
            get { return new DriveInfo[0]; }
        }

        /// <summary>
        /// The interfaces of the device; AddChild adds one.
        /// </summary>
        public IDeviceNodeInfoList Children
        {
            get { return children; }
        }

        public void AddChild(DeviceNodeInfo child)
        {
            child.ParentId = Id;
            children.Add(child);
        }

        /// <summary>
        /// A rescan enumerates the device again: a node that is still plugged in and not disabled
        /// starts anew, with no problem.
        /// </summary>
        public void Refresh(bool rescan)
        {
            if (rescan && !ejected && Status != DeviceNodeStatus.Disabled)
            {
                Status = DeviceNodeStatus.OK;
                IsAvailable = true;
            }
        }

        /// <summary>
        /// Windows starts installing a driver for the device.
        /// </summary>
        public void BeginDriverInstall()
        {
            ZALRELIN.Common.DeviceHelper.BeginInstall(Id);
        }

        /// <summary>
        /// The driver install ends: a good one leaves the node working, a failed one with a problem.
        /// </summary>
        public void EndDriverInstall(bool succeeded)
        {
            Status = succeeded ? DeviceNodeStatus.OK : DeviceNodeStatus.FailedInstall;
            ZALRELIN.Common.DeviceHelper.EndInstall(Id, succeeded
                ? ZALRELIN.Common.DeviceHelper.DriverInstallErrorCode.NoError
                : ZALRELIN.Common.DeviceHelper.DriverInstallErrorCode.Failed);
        }

        public string ReloadSN()
        {
            return SerialNumber;
        }

        /// <summary>
        /// Applies the change on a task of its own, already started.
        /// </summary>
        public IAsyncTask ChangeState(DeviceNodeStateChange stateChange)
        {
            AsyncTask task = new AsyncTask((t, state) =>
            {
                bool disabled = stateChange == DeviceNodeStateChange.Disable || stateChange == DeviceNodeStateChange.Stop;
                Status = disabled ? DeviceNodeStatus.Disabled : DeviceNodeStatus.OK;
                IsAvailable = !disabled;
                return true;
            }, null);
            task.Start();
            return task;
        }

        public bool Eject(EjectDeviceOptions options)
        {
            ejected = true;
            IsAvailable = false;
            Status = DeviceNodeStatus.DeviceNotThere;
            ConnectionStatus = USBConnectionStatus.NoConnected;
            return true;
        }

        public bool IsCompatible(Guid classGuid, int classId, int subClassId, int protId)
        {
            return IsCompatible(classGuid) && IsCompatible(classId, subClassId, protId);
        }

        public bool IsCompatible(int classId, int subClassId, int protId)
        {
            return IsCompatible(classId, subClassId) && ProtocolId == protId;
        }

        public bool IsCompatible(int classId, int subClassId)
        {
            return IsCompatible(classId) && SubClassId == subClassId;
        }

        public bool IsCompatible(int classId)
        {
            return ClassId == classId;
        }

        /// <summary>
        /// Compares with the node's compatible id, USB\Class_xx&amp;SubClass_yy&amp;Prot_zz, or a
        /// shorter form of it.
        /// </summary>
        public bool IsCompatible(string compatibleId)
        {
            string own = String.Format("USB\\Class_{0:X2}&SubClass_{1:X2}&Prot_{2:X2}", ClassId, SubClassId, ProtocolId);
            return !String.IsNullOrEmpty(compatibleId) && own.StartsWith(compatibleId, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsCompatible(Guid classGuid)
        {
            return ClassGuid == classGuid;
        }

        public bool Relocate()
        {
            return !ejected;
        }

        public bool IsSame(string instanceId)
        {
            return String.Equals(Id, instanceId, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The child nodes of a DeviceNodeInfo.
    /// </summary>
    public class DeviceNodeInfoList : IDeviceNodeInfoList
    {
        private readonly List<IDeviceNodeInfo> nodes = new List<IDeviceNodeInfo>();

        public int Count
        {
            get { return nodes.Count; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return nodes; }
        }

        public IDeviceNodeInfo this[int index]
        {
            get { return nodes[index]; }
        }

        internal void Add(IDeviceNodeInfo node)
        {
            nodes.Add(node);
        }

        public IDeviceNodeInfo Find(string id, bool recursion)
        {
            return Find(node => node.IsSame(id), recursion);
        }

        public IDeviceNodeInfo Find(int classId, int subClassId, int protId, bool recursion)
        {
            return Find(node => node.IsCompatible(classId, subClassId, protId), recursion);
        }

        public IDeviceNodeInfo Find(Guid classGuid, bool recursion)
        {
            return Find(node => node.IsCompatible(classGuid), recursion);
        }

        public IDeviceNodeInfo Find(Guid classGuid, int classId, int subClassId, int protId, bool recursion)
        {
            return Find(node => node.IsCompatible(classGuid, classId, subClassId, protId), recursion);
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)nodes).CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        private IDeviceNodeInfo Find(Predicate<IDeviceNodeInfo> match, bool recursion)
        {
            foreach (IDeviceNodeInfo node in nodes)
            {
                if (match(node))
                {
                    return node;
                }
            }
            if (recursion)
            {
                foreach (IDeviceNodeInfo node in nodes)
                {
                    DeviceNodeInfoList list = node.Children as DeviceNodeInfoList;
                    IDeviceNodeInfo found = list == null ? null : list.Find(match, true);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }
}

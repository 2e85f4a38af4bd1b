using System;
using System.IO;


namespace ZALRELIN.Device
{
    /// <summary>
    /// Interface for the node of device info.
    /// </summary>
    public interface IDeviceNodeInfo
    {
        /// <summary>
        /// Gets the identifier of the node.
        /// </summary>
        /// <value>
        /// The identifier of the node.
        /// </value>
        String Id { get; }

        /// <summary>
        /// Gets the manufacturer of the node.
        /// </summary>
        /// <value>
        /// The string of the manufacturer
        /// </value>
        String Manufacturer { get; }

        /// <summary>
        /// Gets the product of the node.
        /// </summary>
        /// <value>
        /// The name of the product.
        /// </value>
        String Product { get; }

        /// <summary>
        /// Gets the serial number of the node.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        String SerialNumber { get; }

        /// <summary>
        /// Gets the hardware ID of the node.
        /// </summary>
        /// <value>
        /// The hardware ID string.
        /// </value>
        String HardwareId { get; }

        /// <summary>
        /// Gets the friendly name of the node.
        /// </summary>
        /// <value>
        /// Name of the friendly.
        /// </value>
        String FriendlyName { get; }

        /// <summary>
        /// Gets the description of the node.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        String Description { get; }

        /// <summary>
        /// Gets the device path of the node.
        /// </summary>
        /// <value>
        /// The path of the device.
        /// </value>
        String DevicePath { get; }

        /// <summary>
        /// Gets the driver key of the node.
        /// </summary>
        /// <value>
        /// The driver key.
        /// </value>
        String DriverKey { get; }

        /// <summary>
        /// Gets the name of the physical device object.
        /// </summary>
        /// <value>
        /// The name of the physical device object.
        /// </value>
        String PhysicalDeviceObjectName { get; }

        /// <summary>
        /// Gets the class of the node.
        /// </summary>
        /// <value>
        /// The class.
        /// </value>
        String Class { get; }

        /// <summary>
        /// Gets the class unique identifier of the node.
        /// </summary>
        /// <value>
        /// The unique identifier of the node.
        /// </value>
        Guid ClassGuid { get; }
        
        /// <summary>
        /// Gets the VID of the node.
        /// </summary>
        /// <value>
        /// VID of node.
        /// </value>
        int VID { get; }
        
        /// <summary>
        /// Gets the PID of the node.
        /// </summary>
        /// <value>
        /// PID of node.
        /// </value>
        int PID { get; }

        /// <summary>
        /// Gets the parent identifier of the node.
        /// </summary>
        /// <value>
        /// The identifier of the parent.
        /// </value>
        String ParentId { get; }

        /// <summary>
        /// Gets the address of the node in the parent tree.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        int Address { get; }

        /// <summary>
        /// Gets the port number of the node.
        /// </summary>
        /// <value>
        /// The port number.
        /// </value>
        int PortNum { get; }

        /// <summary>
        /// Gets the location identifier of the node.
        /// </summary>
        /// <value>
        /// The location identifier.
        /// </value>
        int LocationId { get; }

        /// <summary>
        /// Gets the old identifiers of the node.
        /// </summary>
        /// <value>
        /// The old identifiers.
        /// </value>
        String[] OldIds { get; }

        /// <summary>
        /// Gets the class identifier of the node.
        /// </summary>
        /// <value>
        /// The class identifier.
        /// </value>
        int ClassId { get; }
        
        /// <summary>
        /// Together with ClassId and ProtocolId, this forms the class, subclass and protocol triple
        /// that the IsCompatible and IDeviceNodeInfoList.Find overloads match against.
        /// </summary>
        int SubClassId { get; }

        /// <summary>
        /// Gets the WPD node.
        /// </summary>
        /// <value>
        /// The WPD node.
        /// </value>
        IDeviceNodeInfo WpdNode { get; }

        /// <summary>
        /// These describe the portable-device (WPD) side of the node, alongside WpdNode.
        /// </summary>
        String WpdName { get; }
        String WpdId { get; }
        int ProtocolId { get; }
       
        /// <summary>
        /// Drive letters mounted from this node. MountDrives holds ordinary volumes and CDROMDrives
        /// holds the CD-ROM volumes some phones expose.
        /// </summary>
        DriveInfo[] MountDrives { get; }
        DriveInfo[] CDROMDrives { get; }

        /// <summary>
        /// Gets the status of the node.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        DeviceNodeStatus Status { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is available; otherwise, <c>false</c>.
        /// </value>
        bool IsAvailable { get; }

        /// <summary>
        /// Gets the capacility of the node.
        /// </summary>
        /// <value>
        /// The capacility.
        /// </value>
        DeviceNodeCapacility Capacility { get; }
        
        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <value>
        /// The children.
        /// </value>
        IDeviceNodeInfoList Children { get; }

        /// <summary>
        /// Refreshes the specified rescan.
        /// </summary>
        /// <param name="rescan">if set to <c>true</c> [rescan].</param>
        void Refresh(Boolean rescan);

        /// <summary>
        /// Reloads the sn.
        /// </summary>
        /// <returns></returns>
        String ReloadSN();

        /// <summary>
        /// Returns a task instead of blocking, because a device state change finishes
        /// asynchronously.
        /// </summary>
        IAsyncTask ChangeState(DeviceNodeStateChange stateChange);
        Boolean Eject(EjectDeviceOptions options);
        /// <summary>
        /// Each overload checks fewer fields than the one above it, from the full class GUID plus
        /// class, subclass and protocol down to the class ID alone. Use the narrowest one that
        /// still identifies the interface.
        /// </summary>
        Boolean IsCompatible(Guid classGuid, int classId, int subClassId, int protId);
        Boolean IsCompatible(int classId, int subClassId, int protId);
        Boolean IsCompatible(int classId, int subClassId);
        Boolean IsCompatible(int classId);
        /// <summary>
        /// Matches against a compatible-ID string instead of numeric codes.
        /// </summary>
        Boolean IsCompatible(String compatibleId);
        Boolean IsCompatible(Guid classGuid);
        /// <summary>
        /// Returns whether the node could be found again, since its instance may change after a
        /// re-enumeration.
        /// </summary>
        Boolean Relocate();
        /// <summary>
        /// Compares this node with a device instance ID.
        /// </summary>
        Boolean IsSame(string instanceId);
        
        /// <summary>
        /// These report the live port state and negotiated speed. Unknown (-1) means the value
        /// could not be read.
        /// </summary>
        USBConnectionStatus ConnectionStatus { get; }
        USBDeviceSpeed DeviceSpeed { get; }
    }
}

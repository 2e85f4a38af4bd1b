using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Represents a USB device connection object.
	/// </summary>
    public interface IUSBDeviceBaseInfo : IDeviceBaseInfo
    {
        /// <summary>
        /// Reports whether a WPD name was found for this device.
        /// </summary>
        Boolean HasWpdName { get; }

        /// <summary>
        /// Gets the device node.
        /// </summary>
        /// <value>
        /// The device node.
        /// </value>
        [XmlIgnore]
        IDeviceNodeInfo DeviceNode { get; }

        /// <summary>
        /// Gets or sets the state of the driver install.
        /// </summary>
        /// <value>
        /// The state of the driver install.
        /// </value>
        [XmlIgnore]
        DeviceDriverInstallState DriverInstallState { get; set; }

        /// <summary>
        /// Returns the interface node that GetExpectInterfaceCompat describes.
        /// </summary>
        IDeviceNodeInfo FindExpectInterface();
        
        /// <summary>
        /// Gets the status of the expert interface.
        /// </summary>
        /// <value>
        /// The status of the expect interface.
        /// </value>
        [XmlIgnore]
        DeviceNodeStatus ExpectInterfaceStatus { get; }
        /// <summary>
        /// This is a presence check only. ExpectInterfaceStatus gives that interface's state.
        /// </summary>
        Boolean ContainsExpertInterface();
        /// <summary>
        /// Returns false when no expected interface is defined. In that case the out values cannot
        /// be used.
        /// </summary>
        Boolean GetExpectInterfaceCompat(out Guid classGuid, out int classId, out int subClassId, out int protId);

        /// <summary>
        /// Replaces the ID this object is tracked by. Anything holding the old ID will no longer
        /// match it.
        /// </summary>
        void ChangeId(String newId);
        void Refresh();
    }
}

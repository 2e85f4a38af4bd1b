using System;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.Info
{
    /// <summary>
    /// What is known of a USB device: the base information over its node of the device tree. The
    /// expected interface is the one the connection talks through: usbmux for iOS devices, the
    /// debug (ADB) interface for the others.
    /// </summary>
    public class USBDeviceBaseInfo : DeviceBaseInfo, IUSBDeviceBaseInfo
    {
        private const int VendorSpecificClass = 0xFF;
        private const int AdbSubClass = 0x42;
        private const int AdbProtocol = 0x01;
        private const int UsbmuxSubClass = 0xFE;
        private const int UsbmuxProtocol = 0x02;

        private readonly IDeviceNodeInfo deviceNode;
        private DeviceDriverInstallState driverInstallState;

        public USBDeviceBaseInfo(IDeviceNodeInfo deviceNode, string displayName, string manufacturer, string smallIcon,
            string model, AndroidOSPlatform osPlatform, string largeIcon, string otherInfo, bool isUnknown)
            : base(deviceNode.Id, deviceNode.SerialNumber, displayName, manufacturer, smallIcon, model, osPlatform,
                largeIcon, otherInfo, isUnknown)
        {
            this.deviceNode = deviceNode;
        }

        public bool HasWpdName
        {
            get { return !String.IsNullOrEmpty(deviceNode.WpdName); }
        }

        public IDeviceNodeInfo DeviceNode
        {
            get { return deviceNode; }
        }

        public DeviceDriverInstallState DriverInstallState
        {
            get { return driverInstallState; }
            set
            {
                driverInstallState = value;
                OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The status of the expected interface; Unknown while the device has none.
        /// </summary>
        public DeviceNodeStatus ExpectInterfaceStatus
        {
            get
            {
                IDeviceNodeInfo node = FindExpectInterface();
                return node == null ? DeviceNodeStatus.Unknown : node.Status;
            }
        }

        /// <summary>
        /// The node of the expected interface: the device's own node or one of its children.
        /// </summary>
        public IDeviceNodeInfo FindExpectInterface()
        {
            Guid classGuid;
            int classId, subClassId, protId;
            GetExpectInterfaceCompat(out classGuid, out classId, out subClassId, out protId);
            if (deviceNode.IsCompatible(classId, subClassId, protId))
            {
                return deviceNode;
            }
            return deviceNode.Children.Find(classId, subClassId, protId, true);
        }

        public bool ContainsExpertInterface()
        {
            return FindExpectInterface() != null;
        }

        public bool GetExpectInterfaceCompat(out Guid classGuid, out int classId, out int subClassId, out int protId)
        {
            bool iOS = OSPlatform == MobilePlatformID.iOS;
            classGuid = iOS ? DeviceClassGuids.GUID_DEVINTERFACE_USB_DEVICE : DeviceClassGuids.AndroidUSBClassId;
            classId = VendorSpecificClass;
            subClassId = iOS ? UsbmuxSubClass : AdbSubClass;
            protId = iOS ? UsbmuxProtocol : AdbProtocol;
            return true;
        }

        public void ChangeId(string newId)
        {
            Id = newId;
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Reads the id and the serial number from the node again.
        /// </summary>
        public void Refresh()
        {
            Id = deviceNode.Id;
            PSN = deviceNode.SerialNumber;
            OnChanged(EventArgs.Empty);
        }
    }
}

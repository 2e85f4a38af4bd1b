using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;



namespace ZALRELIN.Device.Interop
{
    /// <summary>
    /// USB Connect Speed.
    /// </summary>
    public enum USBConnectionSpeed
    {
        /// <summary>
        /// LowSpeed 1.0 1.5M bps
        /// </summary>
        LowSpeed,
        /// <summary>
        /// FullSpeed 1.1 12M
        /// </summary>
        FullSpeed,
        /// <summary>
        /// High Speed 2.0 480M
        /// </summary>
        HighSpeed,
        /// <summary>
        /// SuperSpeed 3.0 5G
        /// </summary>
        SuperSpeed,
    }

    /// <summary>
    /// Implicitly numbered 0 to 10. The order must match ZALRELIN.Device.USBConnectionStatus,
    /// because values are cast between the two.
    /// </summary>
    public enum USBConnectionStatus
    {
        NoConnected,
        Connected,
        FailedEnumeration,
        GeneralFailure,
        CausedOvercurrent,
        NotEnoughPower,
        NotEnoughBandwidth,
        HubNestedTooDeeply,
        InLegacyHub,
        Enumerating,
        Reset,
    }

    /// <summary>
    /// Information about the USB device.
    /// </summary>
    public interface IUSBDeviceDescInfo : IDisposable
    {
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        String Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        String Name { get; }

        /// <summary>
        /// Gets the handle.
        /// </summary>
        /// <value>
        /// The handle.
        /// </value>
        SafeHandle Handle { get; }

        /// <summary>
        /// Gets the manufacturer.
        /// </summary>
        /// <value>
        /// The manufacturer.
        /// </value>
        String Manufacturer { get; }

        /// <summary>
        /// Gets the product.
        /// </summary>
        /// <value>
        /// The product.
        /// </value>
        String Product { get; }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        String SerialNumber { get; }
        
        /// <summary>
        /// Gets the BCDUSB.
        /// </summary>
        /// <value>
        /// The BCDUSB.
        /// </value>
        int BCDUSB { get; }

        /// <summary>
        /// Gets the class of the device.
        /// </summary>
        /// <value>
        /// The class of the device.
        /// </value>
        int DeviceClass { get; }

        int DeviceSubClass { get; }

        int DeviceProtocol { get; }

        /// <summary>
        /// Maximum packet size for endpoint 0, taken from the device descriptor.
        /// </summary>
        int MaxPacketSize0 { get; }

        int IdVendor { get; }

        int IdProduct { get; }

        /// <summary>
        /// BCD-encoded values. For example, a BCDUSB of 0x0200 means USB 2.0.
        /// </summary>
        int BCDDevice { get; }

        /// <summary>
        /// These are string descriptor indexes, not text. A value of 0 means the device has no such
        /// string.
        /// </summary>
        int IManufacturer { get; }

        int IProduct { get; }

        int ISerialNumber { get; }

        int NumConfigurations { get; }


        int LocationID { get; }

        int Address { get; }

        int PortNum { get; }


        /// <summary>
        /// A hub reports its own ports instead of device interfaces.
        /// </summary>
        bool DeviceIsHub { get; }

        int NumberOfOpenPipes { get; }

        string ClientClass { get; }

        Guid ClassGuid { get; }

        USBConnectionStatus ConnectionStatus { get; }

        USBConnectionSpeed Speed { get; }

        bool SupportsIPhoneOS { get; }

        bool BuiltIn { get; }

        bool NonRemovable { get; }

        /// <summary>
        /// The interfaces of the device, each with its own class triple and endpoints.
        /// </summary>
        ICollection<IUSBInterfaceDescInfo> Interfaces { get; }
    }

    /// <summary>
    /// One interface descriptor. An interface number can appear once per alternate setting.
    /// </summary>
    public interface IUSBInterfaceDescInfo
    {
        int Number { get; }

        int AlternateSetting { get; }

        int NumEndpoints { get; }

        int InterfaceClass { get; }

        int InterfaceSubClass { get; }

        int InterfaceProtocol { get; }

        /// <summary>
        /// This is a string descriptor index. A value of 0 means no name.
        /// </summary>
        int iInterface { get; }

        string InterfaceName { get; }

        int LocationID { get; }

        string ClientClass { get; }

        Guid ClassGuid { get; }

        ICollection<IUSBEndpointDescInfo> Endpoints { get; }
    }

    public enum USBEndpointDirection
    {
        /// <summary>
        /// Bit 7 of an endpoint address gives the direction. For example, 0x81 is IN endpoint 1,
        /// and 0x01 is OUT endpoint 1.
        /// </summary>
        In = 0x80,
        Out = 0x00
    }

    public enum USBEndpointType
    {
        XferControl = 0,
        XferIsochronous = 1,
        XferBulk = 2,
        XferInterrupt = 3,
        /// <summary>
        /// A mask, not a type. Attributes &amp; 0x03 gives the transfer type; for example, 0x02
        /// means bulk.
        /// </summary>
        XferTypeMask = 0x03
    }

    public interface IUSBEndpointDescInfo
    {
        /// <summary>
        /// Includes the direction bit (0x80). Mask with 0x0F to get the endpoint number.
        /// </summary>
        int Address { get; }

        USBEndpointDirection Direction { get; }

        USBEndpointType Type { get; }

        int DescriptorType { get; }

        int Attributes { get; }

        int MaxPacketSize { get; }

        /// <summary>
        /// The polling interval from the descriptor. It is only used for interrupt and isochronous
        /// endpoints.
        /// </summary>
        int Interval { get; }
    }
}

/*
 * Holds the Windows device interface and setup class GUIDs the device code matches against, as
 * static read-only fields. Because they are readonly rather than const, they are built once when
 * the type is first used and cannot appear in attribute arguments or switch case labels.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Interop
{
    // androidusb08 {3F966BD9-FA04-4EC5-991C-D326973B5128} WinUsb

    // androidusb02 {F72FE0D4-CBCB-407D-8814-9ED673D0DD6B}
    public static class DeviceClassGuids
    {
        /// <summary>
        /// Built from its numeric parts (one 32-bit value, two 16-bit values, then eight bytes),
        /// which yields the same Guid as the equivalent string form.
        /// </summary>
        public static readonly Guid GUID_DEVINTERFACE_USB_DEVICE =
          new Guid(0xA5DCBF10, 0x6530, 0x11D2, 0x90, 0x1F, 0x00, 0xC0, 0x4F, 0xB9, 0x51, 0xED);

        public static readonly Guid GUID_DEVINTERFACE_DISK =
            new Guid(0x53f56307, 0xb6bf, 0x11d0, 0x94, 0xf2, 0x00, 0xa0, 0xc9, 0x1e, 0xfb, 0x8b);

        /// <summary>
        /// Kept under the DEVINTERFACE naming like its neighbours, though the value is used as
        /// given; compare it only against values of the same kind.
        /// </summary>
        public static readonly Guid GUID_DEVINTERFACE_USBDISK =
            new Guid("4d36e967-e325-11ce-bfc1-08002be10318");

        public static readonly Guid GUID_DEVINTERFACE_VOLUME =
            new Guid("53f5630d-b6bf-11d0-94f2-00a0c91efb8b");

        public static readonly Guid GUID_DEVINTERFACE_CDROM =
                    new Guid("53F56308-B6BF-11D0-94F2-00A0C91EFB8B");

        // Not Support Windows XP    To support in earlier Windows versions, see "Using Setupapi.dll to Detect Device Interfaces" in the DDK documentation.
        public static readonly Guid GUID_DEVINTERCLASS_WPD =
            new Guid("eec5ad98-8080-425f-922a-dabf3de3f69a");

        /// <summary>
        /// Kept separate from GUID_DEVINTERCLASS_WPD above, which holds a different value; pick the
        /// one that matches the enumeration being done.
        /// </summary>
        public static readonly Guid GUID_DEVINTERFACE_WPD =
                    new Guid("6AC27878-A6FA-4155-BA85-F98F491D4F33");

        public static readonly Guid GUID_DEVINTERFACE_WPD_PRIVATE =
                    new Guid("BA0C718F-4DED-49B7-BDD3-FABE28661211");

        public static readonly Guid GUID_DEVINTERFACE_USBCDROM =
                    new Guid("4d36e965-e325-11ce-bfc1-08002be10318");

        //Android
        public static readonly Guid AndroidUSBClassId =
            new Guid("{F72FE0D4-CBCB-407d-8814-9ED673D0DD6B}");
        /// <summary>
        /// Matches the androidusb08 GUID noted in the comment above the class; AndroidUSBClassId
        /// matches androidusb02.
        /// </summary>
        public static readonly Guid AndroidWinUSBClassId =
            new Guid("3f966bd9-fa04-4ec5-991c-d326973b5128");
        /// <summary>
        /// Guid parsing ignores braces and letter case, so this braced form compares equal to the
        /// same digits written without braces.
        /// </summary>
        public static readonly Guid LibUSBClassId =
            new Guid("{1456202e-f1ca-4ee9-a170-c4e20810808d}");

        // Moto Android USB device
        public static readonly Guid MotoAndroidUsbDeviceClassId =
           new Guid("{146BF252-9F25-4209-A6DD-C45A1180ABC4}");

        // Sony Android USB device
        public static readonly Guid SonyAndroidUsbDeviceClassId =
            new Guid("{306B8322-B4EE-46E1-AE8D-523E1BA76A84}");

        /// <summary>
        /// Match a device against the field that fits the enumeration, since these class GUIDs are
        /// not interchangeable.
        /// </summary>
        public static readonly Guid UsbHubClassId =
                    new Guid("{f18a0e88-c30c-11d0-8815-00a0c906bed8}");

        // Symbian
        public static readonly Guid GUID_DEVINTERFACE_SYMBIAN =
                    new Guid("4f919108-4adf-11d5-882d-00b0d02fe381");

        // iOS
        public static readonly Guid IOSUSBClassId =
           new Guid(0x36fc9e60, 0xc465, 0x11cf, 0x80, 0x56, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00);

        /// <summary>
        /// Kept beside the older IOSUSBClassId so both values can be matched; neither replaces the
        /// other.
        /// </summary>
        public static readonly Guid NewiTunesClassGUID =
            new Guid("88BAE032-5A81-49f0-BC3D-A4FF138216D6");

        public static readonly Guid NewIOSUSBClassId =
            new Guid("664be590-54bd-4964-8a8c-6cd1314f6dc2");

        /// <summary>
        /// Built from numeric parts like IOSUSBClassId; compare with Guid equality rather than by
        /// formatting to strings.
        /// </summary>
        public static readonly Guid IOSUSBInterfaceId =
            new Guid(0xF0B32BE3, 0x6678, 0x4879, 0x92, 0x30, 0xE4, 0x38, 0x45, 0xD8, 0x05, 0xEE);
    }
}

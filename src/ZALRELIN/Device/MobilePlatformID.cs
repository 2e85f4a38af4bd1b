using System;
using System.Reflection;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Platform for mobile device.
	/// </summary>
    [Flags]
    [Obfuscation(Exclude = false)]
    public enum MobilePlatformID
    {
        /// <summary>
        /// 0x3F covers Android through MTK (bits 0 to 5) only. Backup, iPod, MTP and PortableDisk
        /// fall outside it.
        /// </summary>
        All = 0x3F,
        /// <summary>
        /// Unknown
        /// </summary>
        [Obfuscation]
        Unknown = 0x00,
        /// <summary>
        /// For Google Android OS
        /// </summary>
        [Obfuscation]
        Android = 0x01,
        /// <summary>
        /// For Apple OS
        /// </summary>
        [Obfuscation]
        iOS = 0x02,
        /// <summary>
        /// For Nokia Symbian system
        /// </summary>
        [Obfuscation]
        Symbian = 0x04,
        /// <summary>
        /// For Microsoft Windows system
        /// </summary>
        [Obfuscation]
        Windows = 0x08,
        /// <summary>
        /// For RIM BlackBerry system
        /// </summary>
        [Obfuscation]
        BlackBerry = 0x10,
        /// <summary>
        /// For MediaTek device
        /// </summary>
        [Obfuscation]
        MTK = 0x20,
        /// <summary>
        /// For Backup Device, Brower of File System 
        /// </summary>
        [Obfuscation]
        Backup = 0x40,
        /// <summary>
        /// For Apple's iPod device
        /// </summary>
        [Obfuscation]
        iPod = 0x80,
        /// <summary>
        /// For MTP define
        /// </summary>
        [Obfuscation]
        MTP = 0x100,
        /// <summary>
        /// For Portable Disk
        /// </summary>
        [Obfuscation]
        PortableDisk = 0x200,
        /// <summary>
        /// This is 0x100|0x80|0x02|0x01|0x04|0x08 = 0x18F. It leaves out BlackBerry, MTK, Backup
        /// and PortableDisk, but includes MTP and iPod, which All does not.
        /// </summary>
        AllSupported = MTP|iPod|iOS|Android|Symbian|Windows,
    }
}

/*
 * Extends device node enumeration data with an interface name and flags.
 */
using System;

namespace ZALRELIN.Device.Interop
{
    public interface IEnumDevInterfaceInfo : IEnumDevNodeInfo{
        String DeviceName {
            get;
        }

        Int32 Flags {
            get;
        }
    }
}

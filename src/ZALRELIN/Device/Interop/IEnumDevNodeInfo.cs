using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Interop
{
    /// <summary>
    /// Describes one device instance found while enumerating devices.
    /// </summary>
    public interface IEnumDevNodeInfo
    {
        /// <summary>
        /// Gets the instance id.
        /// </summary>
        /// <value>
        /// The instance id.
        /// </value>
        String InstanceId {
            get;
        }

        /// <summary>
        /// Gets the handle.
        /// </summary>
        /// <value>
        /// The handle.
        /// </value>
        SafeHandle Handle {
            // A SafeHandle releases itself when disposed or finalized. Do not close it separately
            // while this object is in use.
            get;
        }

        
        /// <summary>
        /// Gets the class unique identifier.
        /// </summary>
        /// <value>
        /// The class unique identifier.
        /// </value>
        Guid ClassGuid {
            get;
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        DevNodeStatus Status {
            get;
        }

        /// <summary>
        /// A raw pointer with no ownership shown here. It is not released by this interface.
        /// </summary>
        IntPtr Reserved{
            get;
        }
    }
}

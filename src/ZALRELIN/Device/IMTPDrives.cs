using System;
using System.Collections.Generic;

namespace ZALRELIN.Device {

	/// <summary>
	/// Represents a set of drivers.
	/// </summary>
    public interface IMTPDrives : IEnumerable<IMutableDriveInfo>
    {
        /// <summary>
        /// Gets the count of driver in this object.
        /// </summary>
        /// <value>
        /// The count of object.
        /// </value>
        Int32 Count { get; }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if success for refreshing this instance; otherwise, <c>false</c>.
        /// </returns>
        Boolean Refresh();
    }
}

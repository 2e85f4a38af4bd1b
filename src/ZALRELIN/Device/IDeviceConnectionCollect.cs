/*
 * A COM-visible collection of connections that adds positional lookup to the generic and
 * non-generic collection contracts.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Defines the interface for device connection collect.
    /// </summary>
    [ComVisible(true), Guid("820D2779-A8D1-4A2F-903A-2D578D6AAA14")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDeviceConnectionCollect : ICollection<IDeviceConnection>, ICollection
    {
        /// <summary>
        /// Read-only positional access; items are added and removed through the ICollection
        /// members, not through the indexer.
        /// </summary>
        IDeviceConnection this[int index] { get; }
    }
}

using System;

namespace ZALRELIN.Device
{

    /// <summary>
    /// Events of a device connection that can be prevented.
    /// </summary>
    [Flags]
    public enum PreventingEvents
    {
        /// <summary>
        /// A zero mask, so no events are blocked. Test for a bit with (mask &amp; flag) != 0,
        /// because HasFlag(None) is always true.
        /// </summary>
        None = 0,
        /// <summary>
        /// On begin connecting.
        /// </summary>
        BeginConnected = (1 << 0),
        /// <summary>
        /// On connected.
        /// </summary>
        EndConnected = (1 << 1),

        Connected = (1 << 2),

        DisConnected = (1 << 3),
        Plugged = (1 << 4),
        Losted = (1 << 5),
        /// <summary>
        /// Two bits, 0x40 and 0xC0 together. A step change is either normal (0x40) or critical
        /// (0x80).
        /// </summary>
        ConnectStepChanged = ((1 << 6) | (1 << 7)),
        /// <summary>
        /// Works out to 0xC0 &amp; ~0x80 = 0x40.
        /// </summary>
        NormalConnectStep = ConnectStepChanged & ~(1 << 7),
        /// <summary>
        /// Works out to 0xC0 &amp; ~0x40 = 0x80.
        /// </summary>
        CriticalConnectStep = ConnectStepChanged & ~NormalConnectStep,
        /// <summary>
        /// Bits 0 to 5 give 0x3F. A new connect event needs its bit added here so that All covers
        /// it.
        /// </summary>
        AllConnect = (BeginConnected | EndConnected | Connected | DisConnected | Plugged | Losted),
        /// <summary>
        /// 0x3F | 0xC0 = 0xFF.
        /// </summary>
        All = (AllConnect | ConnectStepChanged),
        /// <summary>
        /// 0xFF &amp; ~0x80 = 0x7F, which blocks everything except critical step changes.
        /// </summary>
        AllNotCritical = (All & ~CriticalConnectStep),
    }
}

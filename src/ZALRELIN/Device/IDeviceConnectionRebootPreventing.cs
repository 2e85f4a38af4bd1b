using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Defines the interface for device connection reboot preventing.
    /// </summary>
    public interface IDeviceConnectionRebootPreventing
    {
        bool IsPreventingReboot { get; }

        /// <summary>
        /// Mirrors BeginPreventEvents and EndPreventEvents, but without an event mask.
        /// </summary>
        void BeginPreventReboot();

        bool EndPreventReboot();

        event EventHandler PreventingRebootChanged;
    }
}

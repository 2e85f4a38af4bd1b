using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Defines the interface for device connection events preventing.
    /// </summary>
    public interface IDeviceConnectionEventsPreventing
    {
        /// <summary>
        /// Gets a value indicating whether this instance is preventing events.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is preventing events; otherwise, <c>false</c>.
        /// </value>
        bool IsPreventingEvents { get; }

        /// <summary>
        /// Begins the connect events preventing.
        /// </summary>
        /// <param name="preventingEvents">The preventing events.</param>
        void BeginPreventEvents(PreventingEvents preventingEvents = PreventingEvents.AllConnect);

        /// <summary>
        /// Ends the connect events preventing.
        /// </summary>
        /// <param name="reRaiseEvents">if set to <c>true</c> [re raise events].</param>
        bool EndPreventEvents(bool reRaiseEvents = true);

        /// <summary>
        /// Checks the preventing events.
        /// </summary>
        /// <param name="preventingEvents">The preventing events.</param>
        /// <returns></returns>
        bool CheckIsPreventingEvents(PreventingEvents preventingEvents);

        /// <summary>
        /// Occurs when the preventing events is changed.
        /// </summary>
        event EventHandler PreventingEventsChanged;
    }

    /// <summary>
    /// Flag values. Combine them with | and pass the result to BeginPreventEvents or
    /// CheckIsPreventingEvents.
    /// </summary>
    [Flags]
    public enum PreventingEvents
    {
        None                   = 0,
        Shutdowning            = 1,
        Connecting             = 2,
        FinalConnection        = 4,
        UsbPlugging            = 8,
        UsbLosted              = 0x10,
        /// <summary>
        /// 0x20 has no name, so a raw value with that bit set prints as a number.
        /// </summary>
        Disposing              = 0x40,
        WiFiPlugged            = 0x80,
        WiFiLosting            = 0x100,
        WiFiLosted             = 0x200,
        MobileSwitchMode       = 0x400,
        MobileDeviceConnecting = 0x800,
        MobileDeviceConnected  = 0x1000,

        /// <summary>
        /// All is 0x2DF. It omits WiFiLosting and the three mobile flags.
        /// </summary>
        All                    = Shutdowning | UsbPlugging | UsbLosted | Connecting | FinalConnection | WiFiPlugged | WiFiLosted | Disposing,
        /// <summary>
        /// AllConnect is 0x1EDF: All plus MobileSwitchMode, MobileDeviceConnecting and
        /// MobileDeviceConnected, still without WiFiLosting. It is the default for
        /// BeginPreventEvents.
        /// </summary>
        AllConnect             = Shutdowning | UsbPlugging | UsbLosted | Connecting | FinalConnection | WiFiLosted | WiFiPlugged | Disposing | MobileSwitchMode | MobileDeviceConnecting | MobileDeviceConnected,
    }
}

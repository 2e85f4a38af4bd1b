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
}

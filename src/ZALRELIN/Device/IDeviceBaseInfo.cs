/*
 * Describes the identity and descriptive data of a device: ids, names, maker and model, OS
 * platform and version, icons and working mode. Several fields can be set, and the Changed event
 * is available for reporting updates.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ZALRELIN.Device
{
    /// <summary>Represations Device Base Info</summary>
    public interface IDeviceBaseInfo
    {
        string Id { get; }

        string PSN { get; }

        /// <summary>
        /// A second PSN kept beside PSN, so code can read both values.
        /// </summary>
        string OriginalPSN { get; }  // for mtp assignment PSN

        string FriendlyName { get; set; }

        string DisplayName { get; }

        string Alias { get; }

        string Brand { get; set; }

        string Manufacturer { get; set; }

        string Model { get; set; }

        string Address { get; set; }

        MobilePlatformID OSPlatform { get; }

        Version OSVersion { get; }

        string SmallIcon { get; set; }

        string LargeIcon { get; set; }

        string CachedLargeIcon { get; }

        string[] AlternateImages { get; }

        /// <summary>
        /// Together with ManufacturerDetected and ModelDetected, lets callers tell whether the
        /// brand and model fields came from the device or are only placeholders.
        /// </summary>
        bool IsUnknown { get; }

        bool ManufacturerDetected { get; }

        bool ModelDetected { get; }

        DeviceWorkingMode WorkingMode { get; set; }

        string OriginalManufacturer { get; }

        string OriginalProduct { get; }

        event EventHandler Changed;

        /// <summary>
        /// Starts loading the large image asynchronously and returns the task; the completion
        /// handler and userState follow the same pattern as the connection methods.
        /// </summary>
        IAsyncTask LoadLargeImage(SyncCompletedHandler completed, object userState);
    }
}

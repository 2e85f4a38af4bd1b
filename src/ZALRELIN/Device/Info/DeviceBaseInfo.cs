/*
 * Holds the descriptive data of a device and raises Changed when its settable values, working mode
 * or cached icon change. The constructor stores the first PSN, manufacturer and model as read-only
 * originals beside their editable copies, and starts Brand equal to the manufacturer. Public
 * setters go through SetValue, and the Id and PSN setters are left to derived classes.
 * LoadLargeImage runs in an AsyncTask and records a local path for LargeIcon in CachedLargeIcon.
 * Dispose detaches all Changed handlers.
 */
using System;
using System.IO;
using System.Net.Http;

namespace ZALRELIN.Device.Info
{
    /// <summary>
    /// What is known of a device besides its connection: names, platform and icons.
    /// </summary>
    public class DeviceBaseInfo : IDeviceBaseInfo, IDisposable
    {
        private string id;
        private string psn;
        private string displayName;
        private string friendlyName;
        private string brand;
        private string manufacturer;
        private string model;
        private string address;
        private string smallIcon;
        private string largeIcon;
        private string cachedLargeIcon;
        private DeviceWorkingMode workingMode;
        /// <summary>
        /// Fixed at construction.
        /// </summary>
        private readonly MobilePlatformID osPlatform;
        /// <summary>
        /// Still the first PSN after a derived class changes PSN.
        /// </summary>
        private readonly string originalPSN;
        private readonly string originalManufacturer;
        private readonly string originalProduct;
        private readonly string otherInfo;
        private readonly bool isUnknown;

        public DeviceBaseInfo(string id, string psn, string displayName, string manufacturer, string smallIcon,
            string model, AndroidOSPlatform osPlatform, string largeIcon, string otherInfo, bool isUnknown)
        {
            this.id = id;
            this.psn = psn;
            this.displayName = displayName;
            this.manufacturer = manufacturer;
            // Brand starts equal to the manufacturer and can be set apart from it afterwards.
            this.brand = manufacturer;
            this.smallIcon = smallIcon;
            this.model = model;
            // The cast keeps the number: an AndroidOSPlatform of 2 becomes the MobilePlatformID
            // with value 2.
            this.osPlatform = (MobilePlatformID)osPlatform;
            this.largeIcon = largeIcon;
            this.otherInfo = otherInfo;
            this.isUnknown = isUnknown;
            originalPSN = psn;
            originalManufacturer = manufacturer;
            originalProduct = model;
        }

        /// <summary>
        /// Raised after any public setter, a working mode change or a new cached icon. Dispose
        /// removes its handlers.
        /// </summary>
        public event EventHandler Changed;

        public string Id
        {
            get { return id; }
            // Unlike the public setters, this raises no Changed, so a derived caller has to raise
            // it itself.
            protected set { id = value; }
        }

        public string PSN
        {
            get { return psn; }
            protected set { psn = value; }
        }

        public string OriginalPSN
        {
            get { return originalPSN; }
        }

        public string FriendlyName
        {
            get { return friendlyName; }
            // Also returned by Alias, and used by DisplayName when no display name was given.
            set { SetValue(ref friendlyName, value); }
        }

        /// <summary>
        /// The display name given, else the friendly name, else manufacturer and model.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!String.IsNullOrEmpty(displayName))
                {
                    return displayName;
                }
                if (!String.IsNullOrEmpty(friendlyName))
                {
                    return friendlyName;
                }
                // Example: manufacturer "Maker" with a null model gives "Maker" after Trim. Both
                // null gives " ", which trims to an empty string.
                return (manufacturer + " " + model).Trim();
            }
        }

        /// <summary>
        /// The friendly name itself, without DisplayName's fallbacks.
        /// </summary>
        public string Alias
        {
            get { return friendlyName; }
        }

        public string Brand
        {
            get { return brand; }
            set { SetValue(ref brand, value); }
        }

        public string Manufacturer
        {
            get { return manufacturer; }
            set { SetValue(ref manufacturer, value); }
        }

        public string Model
        {
            get { return model; }
            set { SetValue(ref model, value); }
        }

        public string Address
        {
            get { return address; }
            set { SetValue(ref address, value); }
        }

        public MobilePlatformID OSPlatform
        {
            get { return osPlatform; }
        }

        /// <summary>
        /// 0.0 while the version is not known
        /// </summary>
        public Version OSVersion
        {
            get { return new Version(); }
        }

        public string SmallIcon
        {
            get { return smallIcon; }
            set { SetValue(ref smallIcon, value); }
        }

        public string LargeIcon
        {
            get { return largeIcon; }
            set { SetValue(ref largeIcon, value); }
        }

        /// <summary>
        /// The local copy of the large icon, once LoadLargeImage has made it
        /// </summary>
        public string CachedLargeIcon
        {
            get { return cachedLargeIcon; }
        }

        public string[] AlternateImages
        {
            // A new empty array on every read.
            get { return new string[0]; }
        }

        /// <summary>
        /// Other data the driver database holds for the device
        /// </summary>
        public string OtherInfo
        {
            get { return otherInfo; }
        }

        public bool IsUnknown
        {
            get { return isUnknown; }
        }

        public bool ManufacturerDetected
        {
            // An empty manufacturer counts as not detected, the same as null.
            get { return !String.IsNullOrEmpty(manufacturer); }
        }

        public bool ModelDetected
        {
            get { return !String.IsNullOrEmpty(model); }
        }

        public DeviceWorkingMode WorkingMode
        {
            get { return workingMode; }
            set
            {
                // Raises Changed on every set, even when the mode is the same.
                workingMode = value;
                OnChanged(EventArgs.Empty);
            }
        }

        public string OriginalManufacturer
        {
            get { return originalManufacturer; }
        }

        public string OriginalProduct
        {
            get { return originalProduct; }
        }

        /// <summary>
        /// Makes a local copy of the large icon: a local file is used as it is, a web address is
        /// downloaded into the temporary folder. The task's result tells whether a copy is there.
        /// </summary>
        public IAsyncTask LoadLargeImage(SyncCompletedHandler completed, object userState)
        {
            // The body runs inside the task. A false result means no local copy exists, and
            // CachedLargeIcon keeps its previous value.
            AsyncTask task = new AsyncTask((t, state) =>
            {
                string source = largeIcon;
                if (String.IsNullOrEmpty(source))
                {
                    return false;
                }
                Uri uri;
                // Only absolute non-file URIs are downloaded. A file URI or a relative path goes
                // straight to the File.Exists check.
                if (Uri.TryCreate(source, UriKind.Absolute, out uri) && !uri.IsFile)
                {
                    // Example: an address whose path ends in phone.png is saved as
                    // DeviceIcons\phone.png under the temp folder. Icons with the same file name
                    // overwrite each other.
                    string target = Path.Combine(Path.GetTempPath(), "DeviceIcons", Path.GetFileName(uri.LocalPath));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (HttpClient client = new HttpClient())
                    {
                        // Waits on the task's thread until all bytes have arrived, then writes
                        // them in one call.
                        File.WriteAllBytes(target, client.GetByteArrayAsync(uri).Result);
                    }
                    source = target;
                }
                if (!File.Exists(source))
                {
                    return false;
                }
                // Set only once the file is known to exist, then announced through Changed.
                cachedLargeIcon = source;
                OnChanged(EventArgs.Empty);
                return true;
            }, null, completed, userState);
            task.Start();
            return task;
        }

        public void Dispose()
        {
            // Only detaches the handlers; the instance stays usable.
            Changed = null;
        }

        protected virtual void OnChanged(EventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot make the call go to null.
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void SetValue(ref string field, string value)
        {
            // There is no equality check, so assigning the same value still raises Changed.
            field = value;
            OnChanged(EventArgs.Empty);
        }
    }
}

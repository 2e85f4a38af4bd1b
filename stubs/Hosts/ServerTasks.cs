// Stand-ins for tasks of the maker's libraries that talk to its servers, which can't be had
// here: they talk to the data-collection server that BaseConfig.DataCollectUrl names, and to the
// driver server. The library compiles this file itself, since its tasks are the library's
// AsyncTask.
using System;
using System.IO;
using System.Net.Http;
using ICSharpCode.SharpZipLib.Zip;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.UI.DataCollectUtil;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Asks the server for the black and white list entry of a device.
    /// </summary>
    public class GetBlackWhiteListTask : AsyncTask
    {
        private readonly string url;

        public GetBlackWhiteListTask(string id, string brand, string model)
        {
            url = BaseConfig.Instance.DataCollectUrl + String.Format("blackwhitelist?id={0}&brand={1}&model={2}",
                Uri.EscapeDataString(id ?? ""), Uri.EscapeDataString(brand ?? ""), Uri.EscapeDataString(model ?? ""));
        }

        protected override bool OnWork(object workUserState)
        {
            return HttpHelper.Instance.Get(url, 10000) != null;
        }
    }

    public static class DataCollector
    {
        /// <summary>
        /// Uploads the log files of the log folder.
        /// </summary>
        public class UploadLogFileTask : AsyncTask
        {
            private readonly string url = BaseConfig.Instance.DataCollectUrl + "logfile/";

            protected override bool OnWork(object workUserState)
            {
                string folder = Path.Combine(BaseConfig.MyAppDataPath, "log");
                bool uploaded = true;
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories))
                    {
                        uploaded &= DataCollectorHelper.PostTo(url + Path.GetFileName(file), File.ReadAllText(file));
                    }
                }
                return uploaded;
            }
        }
    }

    public enum DownloadOptions
    {
        /// <summary>
        /// A file already downloaded is used as it is
        /// </summary>
        FirstCache
    }

    /// <summary>
    /// Downloads files from the driver server into local folders.
    /// </summary>
    public class DownloadService
    {
        private static readonly DownloadService instance = new DownloadService();

        public static DownloadService Instance
        {
            get { return instance; }
        }

        public DownloadService Downloads
        {
            get { return this; }
        }

        /// <summary>
        /// A task that downloads the file into the folder from the driver download address. The
        /// revision, address and state are not used by this stand-in.
        /// </summary>
        public IAsyncTask Create(string folder, string fileName, int revision, string url, DownloadOptions options,
            object state)
        {
            string source = BaseConfig.Instance.Drivers.DriverDownloadUrl + fileName;
            string target = Path.Combine(folder, fileName);
            return new AsyncTask((task, s) =>
            {
                if (options == DownloadOptions.FirstCache && File.Exists(target))
                {
                    return true;
                }
                Directory.CreateDirectory(folder);
                using (HttpClient client = new HttpClient())
                {
                    File.WriteAllBytes(target, client.GetByteArrayAsync(source).GetAwaiter().GetResult());
                }
                return true;
            }, null);
        }
    }

    public static class UnZipFileTask
    {
        /// <summary>
        /// A task that extracts the archive into the folder, with the password if one is given.
        /// </summary>
        public static AsyncTask BuildUnZipFileTaskAction(string zipFile, string folder, string password)
        {
            return new AsyncTask((task, s) =>
            {
                FastZip zip = new FastZip();
                zip.Password = String.IsNullOrEmpty(password) ? null : password;
                zip.ExtractZip(zipFile, folder, null);
                return true;
            }, null);
        }
    }
}

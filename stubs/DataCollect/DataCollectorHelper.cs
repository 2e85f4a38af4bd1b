// Stand-in for DataCollectorHelper of the maker's data-collection library, which can't be had
// here: it sends records to the data-collection server that BaseConfig.DataCollectUrl names.
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading;
using ZALRELIN.Configuration;

namespace ZALRELIN.UI.DataCollectUtil
{
    public static class DataCollectorHelper
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Sends the record to the table in the background.
        /// </summary>
        public static void WAFCollectData(string tableId, CollectDataBase data)
        {
            PostLater(tableId, data.ToJson());
        }

        /// <summary>
        /// Sends the record to the table now, as when the program exits.
        /// </summary>
        public static bool SubmitDataCollector(string tableId, CollectDataBase data)
        {
            return Post(tableId, data.ToJson());
        }

        /// <summary>
        /// Posts the body to the path under the data-collection address; false when it fails.
        /// </summary>
        public static bool Post(string path, string body)
        {
            return PostTo(BaseConfig.Instance.DataCollectUrl + path, body);
        }

        /// <summary>
        /// Posts the body in the background, to the path under the data-collection address that
        /// is set now, when the record is made.
        /// </summary>
        public static void PostLater(string path, string body)
        {
            string url = BaseConfig.Instance.DataCollectUrl + path;
            ThreadPool.QueueUserWorkItem(state => PostTo(url, body));
        }

        /// <summary>
        /// Posts the body to the address; false when it fails.
        /// </summary>
        public static bool PostTo(string url, string body)
        {
            try
            {
                using (StringContent content = new StringContent(body, Encoding.UTF8, "application/json"))
                {
                    return client.PostAsync(url, content)
                        .GetAwaiter().GetResult().IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DataCollectorHelper " + url + ": " + ex.Message);
                return false;
            }
        }
    }
}

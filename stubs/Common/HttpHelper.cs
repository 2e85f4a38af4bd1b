// Stand-in for HttpHelper of the maker's common library, which can't be had here: a plain HTTP GET.
using System;
using System.Diagnostics;
using System.Net.Http;

namespace ZALRELIN.Common
{
    public class HttpHelper
    {
        private static readonly HttpHelper instance = new HttpHelper();

        public static HttpHelper Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The body of the answer, or null when the request fails or times out.
        /// </summary>
        public string Get(string url, int timeoutMilliseconds)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                    return client.GetStringAsync(url).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("HttpHelper.Get " + url + ": " + ex.Message);
                return null;
            }
        }
    }
}

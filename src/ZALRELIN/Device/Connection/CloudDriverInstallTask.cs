using System;
using System.Net.Http;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// Asks the driver server to install the device's drivers from the cloud: it posts the
    /// device's id and what it lacks, and succeeds when the server answers Ok.
    /// </summary>
    internal class CloudDriverInstallTask : AsyncTask
    {
        private USBDeviceConnection device;

        private DeviceConnectPrepareStatus capabilities;

        public CloudDriverInstallTask(USBDeviceConnection device, DeviceConnectPrepareStatus capabilities,
            IntPtr windowHandle, SyncCompletedHandler completed, object state)
            : base(completed, state)
        {
            this.device = device;
            this.capabilities = capabilities;
        }

        protected override bool OnWork(object state)
        {
            string body = String.Format("iid={0}&status={1}", Uri.EscapeDataString(device.DeviceInfo.Id), (int)capabilities);
            try
            {
                using (HttpClient client = new HttpClient())
                using (StringContent content = new StringContent(body))
                {
                    string answer = client.PostAsync(BaseConfig.Instance.Drivers.CloudInstallUrl, content).GetAwaiter()
                        .GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    ErrorMessage = answer;
                    return answer.Contains("Ok");
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
        }
    }
}

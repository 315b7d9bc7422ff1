using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Umbrella.BackgroundService
{
    internal static class DeviceUtil
    {
        /// <summary>
        /// Waits until the device at ipAddress answers a ping, trying once a second for at most
        /// timeoutSeconds; false when it never answers in that time.
        /// </summary>
        public static async Task<bool> IsDeviceWakeUp(string ipAddress, int timeoutSeconds)
        {
            var end = DateTime.Now.AddSeconds(timeoutSeconds);
            using (var ping = new Ping())
            {
                do
                {
                    try
                    {
                        if ((await ping.SendPingAsync(ipAddress, 1000).ConfigureAwait(false)).Status == IPStatus.Success)
                        {
                            return true;
                        }
                    }
                    catch (PingException)
                    {
                    }
                    await Task.Delay(1000).ConfigureAwait(false);
                }
                while (DateTime.Now < end);
            }
            return false;
        }
    }
}

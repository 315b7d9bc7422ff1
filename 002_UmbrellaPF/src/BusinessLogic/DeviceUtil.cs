using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.BusinessLogic
{
    public static class DeviceUtil
    {
        /// <summary>
        /// Waits until the device stops answering (a network device no longer answers a ping, a
        /// USB device no longer answers PJL), asking once a second for at most timeoutSeconds;
        /// false when it still answers at the end.
        /// </summary>
        public static async Task<bool> IsDeviceShutdown(DeviceData deviceData, int timeoutSeconds, bool bUseNodeName)
        {
            var address = bUseNodeName ? IpUtil.GetHostIpv4Address(deviceData) : deviceData.Ip;
            var end = DateTime.Now.AddSeconds(timeoutSeconds);
            do
            {
                if (!await Answers(deviceData, address).ConfigureAwait(false))
                {
                    return true;
                }
                await Task.Delay(1000).ConfigureAwait(false);
            }
            while (DateTime.Now < end);
            return false;
        }

        private static async Task<bool> Answers(DeviceData deviceData, string address)
        {
            if (deviceData.CommunicationType == CommunicationType.Usb)
            {
                var pjlUsb = new PjlUsbWrapper(deviceData.ModelName, deviceData.Serial);
                return PjlUtil.GetWithOrWithoutDriver(new List<PjlIdContents.PjlId> { PjlIdContents.PjlId.SerialNumber }, deviceData, pjlUsb).Item1 == Brlm03aCaller.Success;
            }
            try
            {
                using (var ping = new Ping())
                {
                    return (await ping.SendPingAsync(address, 1000).ConfigureAwait(false)).Status == IPStatus.Success;
                }
            }
            catch (Exception ex) when (ex is PingException || ex is InvalidOperationException)
            {
                return false;
            }
        }
    }
}

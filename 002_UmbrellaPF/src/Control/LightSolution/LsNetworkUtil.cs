/*
 * Polls devices on the network over SNMP. One routine waits for a device's solution switch status
 * to change after a PJL send, and another waits for rebooted devices to answer again. Both pause
 * between attempts with a blocking Thread.Sleep, and IsConnectionError classifies SNMP result
 * codes for the boot wait.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Snmp;

namespace Umbrella.PF.Control.LightSolution
{
    public static class LsNetworkUtil
    {
        public static async Task<string> GetSolutionSwitchAllStatusForNet(string address, string oldStatus, SnmpConfig snmpCfg, int retry = 10, int waitTime = 1000)
        {
            var snmp = new SnmpManagerWrapper(snmpCfg);
            int count = 0;
            // With the defaults the value is read up to 10 times, 1 s apart; failed or empty reads
            // and unchanged values each use up an attempt, and oldStatus is returned if no change
            // is seen.
            while (count < retry)
            {
                var result = await snmp.Get(address, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.82.4.0", 0).ConfigureAwait(false);
                if (result.Item2?.OstringByte != null)
                {
                    // The bytes become an uppercase hex string without dashes, e.g. 0x0A,0xFF
                    // becomes "0AFF", so they can be compared with oldStatus and stored back by
                    // the caller.
                    var str = System.BitConverter.ToString(result.Item2.OstringByte).Replace("-", string.Empty);
                    if (str != oldStatus)
                    {
                        return str;
                    }
                }
                System.Threading.Thread.Sleep(waitTime);
                count++;
            }
            return oldStatus;
        }

        public static async Task<List<DeviceData>> WaitBootDeviceForNet(List<DeviceData> deviceList, SnmpConfig snmpCfg, bool useNodeName, int retry = 17, int firstWait = 10000, int waitTime = 3000)
        {
            // An empty input returns null, the same value as when every device has come back, so
            // null means no device is left unanswered.
            if (!deviceList.Any())
            {
                return null;
            }
        
            // firstWait milliseconds (10 s by default) pass before the first poll; with the
            // defaults polling then runs up to 17 rounds, 3 s apart, plus the time of each SNMP
            // read.
            Thread.Sleep(firstWait);

            var snmp = new SnmpManagerWrapper(snmpCfg);
            int count = 0;
            while (count < retry)
            {
                var datas = new List<DeviceData>();
                foreach (var d in deviceList)
                {
                    DeviceData data = new DeviceData()
                    {
                        Ip = d.Ip,
                        NodeName = d.NodeName,
                        Serial = d.Serial
                    };
                    datas.Add(data);
                }
                var delList = new List<DeviceData>();
                foreach (var dev in deviceList)
                {
                    string address = dev.Ip;
                    if (useNodeName)
                    {
                        address = IpUtil.GetHostIpv4Address(dev);
                    }
                    var ret = await snmp.Get(address, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.1.0", 0).ConfigureAwait(false);

                    // A device counts as back when the read is not a connection error and the
                    // returned string equals its serial; it is then removed from the caller's own
                    // list, which this method modifies.
                    if (!IsConnectionError(ret.Item1) && datas.FirstOrDefault(x => dev.Serial == ret.Item2.Ostring) != null)
                    {
                        delList.Add(dev);
                    }
                }
                if (delList.Any()) 
                {
                    delList.ForEach(x =>
                    {
                        deviceList.Remove(x);
                    });
                }
                
                if (!deviceList.Any()) 
                {
                    return null;
                }
                
                Thread.Sleep(waitTime);
                count++;
            }
            // Devices still in the list after all rounds never answered with their serial and are
            // returned to the caller.
            return deviceList;
        }
        
        public static bool IsConnectionError(int result)
        {
            // Result codes -101 through -106 and -1 count as connection errors; any other code,
            // including other negative values, is not treated as one here.
            return (result >= -106 && result <= -101) || result == -1;
        }
    }
}

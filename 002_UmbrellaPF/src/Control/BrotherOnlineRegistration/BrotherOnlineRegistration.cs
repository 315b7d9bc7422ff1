/*
 * Wraps the SNMP calls for device online registration: one call sends the address, PIN and
 * charset, and another polls the status until it settles or a minute has passed. CheckPinCode
 * validates a PIN locally, and the split helper sorts devices by their reported support.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using Umbrella.Common.Data.BrotherOnlineRegistration;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Data.Log;
using Umbrella.PF.Protocol.Snmp;
using Umbrella.PF.Control.Snmp;
using static Umbrella.PF.Protocol.Smtp.SmtpWrapper;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace Umbrella.PF.Control.BrotherOnlineRegistration
{
    public class BrotherOnlineRegistration
    {
        public static async Task<int> SetBrotherOnlineRegistrationSettings(String address, String pinCode, CharsetRfc3808 charset, SnmpConfig config, ProxySettings proxy=null)
        {
            return await SnmpApplication.SetBrotherOnlineRegistrationSettings(address, pinCode, charset, config, proxy).ConfigureAwait(false);
        }

        public static async Task<(int ,OidData)> CheckBrotherOnlineRegistrationStatus(String address, SnmpConfig config, BrotherOnlineRegistrationStatus preStatus)
        {
            Stopwatch sw = new Stopwatch();
            (int, OidData) tempOidData;

            do
            {
                // The stopwatch runs only from this Start to the Stop after the delay, so its
                // total counts request time plus each 5 s pause. With near-instant requests the
                // loop makes about 12 polls before 60 s have accumulated.
                sw.Start();
                var ret = await SnmpApplication.GetBrotherOnlineRegistrationStatus(address, config).ConfigureAwait(false);

                // A nonzero first item from SnmpApplication ends polling at once, and that result
                // is returned unchanged.
                if(ret.Item1 != 0)
                {
                    return ret;
                }

                BrotherOnlineRegistrationStatus status = (BrotherOnlineRegistrationStatus)(Convert.ToInt32(ret.Item2.IntValue));

                // Polling ends only when the status differs from the last one seen and is neither
                // InProgress nor Reserved. A status that stays equal to preStatus keeps polling
                // until the time runs out.
                if(preStatus != status && status != BrotherOnlineRegistrationStatus.InProgress && status != BrotherOnlineRegistrationStatus.Reserved)
                {
                    return ret;
                }

                tempOidData = ret;
                preStatus = status;
                await Task.Delay(5000).ConfigureAwait(false);  // 5s
                sw.Stop();

            } while (sw.ElapsedMilliseconds < 60000);  // 60s

            // On timeout the last polled result is returned with its zero code, so callers must
            // read the status inside it.
            Logger.Error(LogCategory.BrotherOnline, $"Registration timeout. (Address = {address})");
            return tempOidData;
        }

        public static bool CheckPinCode(string pinCode)
        {
            // Length is checked first, so a null pinCode throws. For example, "1234" fails on
            // length, "12a45" fails the digits-only rule, and "12345" passes.
            if(pinCode.Length < 5 || pinCode.Length > 30)
            {
                Logger.Error(LogCategory.BrotherOnline, "Pin code must be between 5 and 30 characters.");
                return false;
            }

            if (!String.IsNullOrEmpty(pinCode) && !Regex.IsMatch(pinCode, @"^[0-9]+$"))
            {
                Logger.Error(LogCategory.BrotherOnline, "Pin code must be Number.");
                return false;
            }

            return true;
        }

        public static (List<DeviceData>, List<DeviceData>) SplitDevListIntoSupportedDevAndNotSupportedDev(List<DeviceData> devList)
        {
            List<DeviceData> supportedDevList = new List<DeviceData>();
            List<DeviceData> notSupportedDevList = new List<DeviceData>();

            devList.ForEach(x => {
                // Only Brother network devices whose BrotherOnlineSupport is true count as
                // supported. A null flag is treated like false, and input order is kept in both
                // lists.
                if(x.DeviceMaker == DeviceMaker.Brother && x.CommunicationType == CommunicationType.NET)
                {
                    if(x.BrotherOnlineSupport != null)
                    {
                        if(x.BrotherOnlineSupport == true)
                        {
                            supportedDevList.Add(x);
                            return;
                        }
                    }
                }
                notSupportedDevList.Add(x);
            });

            return (supportedDevList,notSupportedDevList);
        }
    }
}

/*
 * Queries a fixed set of SNMP objects from one device and turns the replies into a flat map of
 * status names to string values. ScenarioNetBroGeneral converts each id from MibIds to an OID,
 * requests them one at a time, keeps the successful replies, and stops with a Timeout result at
 * the first timeout. It then seeds the map with null for every known consumable and status key and
 * fills it from each reply, chosen by MIB id, using MaintenanceInfoParser, LogMibParser and the
 * notification-group lookup. Group-derived status comes from the group id object when it was read,
 * otherwise from NtfCode's mapping of the printer status code. A parse failure, or a model name or
 * serial that differs from the registered one, ends the scenario with InternalErrorUnknown.
 */
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Snmp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MibId = Umbrella.Common.Util.MibUtil.MibId;

namespace Umbrella.PF.Control.Notification
{
    /// <summary>
    /// Notification network scenario.
    /// </summary>
    public static class NotificationNetwork
    {
        #region Method

        /// <summary>
        /// Notification network generic scenario.
        /// </summary>
        /// <param name="address">address</param>
        /// <param name="modelName">model name</param>
        /// <param name="serial">serial number</param>
        /// <param name="rfc">rfc</param>
        /// <param name="cfg">SNMP config</param>
        /// <returns>Network scenario result object or Null</returns>
        public static async Task<DeviceStatusScenarioResult> ScenarioNetBroGeneral(
            string address,
            string modelName,
            string serial,
            CharsetRfc3808 rfc,
            SnmpConfig cfg)
        {
            // One wrapper, built from the caller's SNMP settings, serves every request in the loop
            // below.
            SnmpManagerWrapper snmpWrapper = new SnmpManagerWrapper(cfg);

            // Replies are appended in the same order as MibIds, so the processing loop sees them
            // in that order too.
            List<OidData> mibvals = new List<OidData>();

            // 機器から配列に値を設定する
            foreach (string oid in NotificationNetwork.MibIds().Select(MibUtil.ConvertMibId2Oid))
            {
                // SMNPエラーチェック
                (int snmpErrorStatus, OidData oidData) = await snmpWrapper.Get(address, oid);
                // Status 0 keeps the reply and -1 aborts. Any other status falls to the default
                // case, which drops that OID and moves on, so a missing object never fails the
                // scenario by itself.
                switch (snmpErrorStatus)
                {
                    // No error
                    case 0:
                        mibvals.Add(oidData);
                        break;

                    // Timeout
                    case -1:
                        // The timeout aborts the whole scenario, and values already read are
                        // discarded rather than returned as a partial status.
                        Logger.Error(LogCategory.FILE, $@"Timeout error with address:{address }, oid{oid}.");
                        return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.Timeout);

                    default:
                        break;
                }
            }

            // Becomes true only once the group id object has been read. The status code case uses
            // it to decide whether its fallback mapping is still needed.
            bool needStatusProc = false;
            // Values are strings or null. Keys written below that are not in the two seeded key
            // lists are simply added.
            Dictionary<string, string> deviceStatus = new Dictionary<string, string>();

            // Set keys.
            DeviceNotificationScenario.ConsumablePartsKeys.ForEach(k => deviceStatus[k] = null);
            // Every consumable and status key starts out null, so the result carries each of them
            // even when its object was not read or its parser set nothing.
            DeviceNotificationScenario.OtherStatusKeys.ForEach(k => deviceStatus[k] = null);

            foreach (OidData oidData in mibvals)
            {
                // An id with no matching case falls out of the switch and its value is ignored.
                switch (MibUtil.Oid2Id(oidData.Oid))
                {
                    case MibId.NTFGROUPID:
                        // The group id is requested before the status code, so when it was read
                        // this flag is already set by the time the status code reply is handled.
                        needStatusProc = true;
                        deviceStatus["ntf_groupid"] = oidData.StringValue;

                        // Get std status.
                        foreach (KeyValuePair<string, string> map in DeviceNotificationScenario.NotificationGroupId2StatusDictionary(oidData.StringValue))
                        {
                            // Entries from the group mapping overwrite any earlier value under the
                            // same key, including the seeded nulls.
                            deviceStatus[map.Key] = map.Value;
                        }

                        break;
                    case MibId.MaintenanceInfo1:
                        // The raw hex is stored before parsing, so the map keeps it even if later
                        // steps fail. On a parse failure, however, the whole map is abandoned.
                        deviceStatus["brInfoMaintenance1"] = oidData.HexValue;

                        (bool result, InkTonerStatus resultStatus, InkTonerRemainCount resultRemainCount) = MaintenanceInfoParser.Parse(oidData.HexValue);
                        // The status and remaining-count objects are copied field by field into
                        // fixed key names. A key added to the parser result needs its own line
                        // here to appear in the output.
                        if (result)
                        {
                            // Status
                            deviceStatus["inktoner_bk_devicestatus"] = resultStatus.InkTonerBkDeviceStatus;
                            deviceStatus["inktoner_c_devicestatus"] = resultStatus.InkTonerCDeviceStatus;
                            deviceStatus["inktoner_m_devicestatus"] = resultStatus.InkTonerMDeviceStatus;
                            deviceStatus["inktoner_y_devicestatus"] = resultStatus.InkTonerYDeviceStatus;
                            deviceStatus["drum_devicestatus"] = resultStatus.DrumDeviceStatus;
                            deviceStatus["drum_bk_devicestatus"] = resultStatus.DrumBkDeviceStatus;
                            deviceStatus["drum_c_devicestatus"] = resultStatus.DrumCDeviceStatus;
                            deviceStatus["drum_m_devicestatus"] = resultStatus.DrumMDeviceStatus;
                            deviceStatus["drum_y_devicestatus"] = resultStatus.DrumYDeviceStatus;
                            deviceStatus["belt_devicestatus"] = resultStatus.BeltDeviceStatus;
                            deviceStatus["wastebox_devicestatus"] = resultStatus.WasteBoxDeviceStatus;
                            deviceStatus["fuser_devicestatus"] = resultStatus.FuserDeviceStatus;
                            deviceStatus["laser_devicestatus"] = resultStatus.LaserDeviceStatus;
                            deviceStatus["pfkit1_devicestatus"] = resultStatus.Pfkit1DeviceStatus;
                            deviceStatus["pfkit2_devicestatus"] = resultStatus.Pfkit2DeviceStatus;
                            deviceStatus["pfkit3_devicestatus"] = resultStatus.Pfkit3DeviceStatus;
                            deviceStatus["pfkit4_devicestatus"] = resultStatus.Pfkit4DeviceStatus;
                            deviceStatus["pfkit5_devicestatus"] = resultStatus.Pfkit5DeviceStatus;
                            deviceStatus["pfkitmp_devicestatus"] = resultStatus.PfkitmpDeviceStatus;

                            // Remain
                            deviceStatus["inktoner_bk_remain"] = resultRemainCount.InkTonerBkRemain;
                            deviceStatus["inktoner_c_remain"] = resultRemainCount.InkTonerCRemain;
                            deviceStatus["inktoner_m_remain"] = resultRemainCount.InkTonerMRemain;
                            deviceStatus["inktoner_y_remain"] = resultRemainCount.InkTonerYRemain;
                            deviceStatus["drum_remain"] = resultRemainCount.DrumRemain;
                            deviceStatus["drum_bk_remain"] = resultRemainCount.DrumBkRemain;
                            deviceStatus["drum_c_remain"] = resultRemainCount.DrumCRemain;
                            deviceStatus["drum_m_remain"] = resultRemainCount.DrumMRemain;
                            deviceStatus["drum_y_remain"] = resultRemainCount.DrumYRemain;
                            deviceStatus["belt_remain"] = resultRemainCount.BeltRemain;
                            deviceStatus["wastebox_remain"] = resultRemainCount.WasteBoxRemain;
                            deviceStatus["fuser_remain"] = resultRemainCount.FuserRemain;
                            deviceStatus["laser_remain"] = resultRemainCount.LaserRemain;
                            deviceStatus["pfkit1_remain"] = resultRemainCount.Pfkit1Remain;
                            deviceStatus["pfkit2_remain"] = resultRemainCount.Pfkit2Remain;
                            deviceStatus["pfkit3_remain"] = resultRemainCount.Pfkit3Remain;
                            deviceStatus["pfkit4_remain"] = resultRemainCount.Pfkit4Remain;
                            deviceStatus["pfkit5_remain"] = resultRemainCount.Pfkit5Remain;
                            deviceStatus["pfkitmp_remain"] = resultRemainCount.PfkitmpRemain;
                        }
                        else
                        {
                            // One unparsable maintenance block fails the entire scenario rather
                            // than leaving only these keys null.
                            Logger.Error(LogCategory.FILE, $@"MIB Parse Error with address:{address}, oid:{oidData.Oid}, hexval:{oidData.HexValue}.");

                            return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.InternalErrorUnknown);
                        }

                        break;
                    case MibId.LikeReplaceCount:
                        // The converter returns null on failure. Otherwise it returns a dictionary
                        // keyed by number, which is read below only for keys 160–163 and 135.
                        deviceStatus["replaceCount"] = oidData.HexValue;

                        Dictionary<int, string> countDict = LogMibParser.ConvLikeReplaceCount(oidData.HexValue);
                        if (countDict != null)
                        {
                            // BK
                            deviceStatus["inktoner_bk_replacecount"] = countDict.ContainsKey(160) ? countDict[160] : null;

                            // C
                            deviceStatus["inktoner_c_replacecount"] = countDict.ContainsKey(161) ? countDict[161] : null;

                            // M
                            deviceStatus["inktoner_m_replacecount"] = countDict.ContainsKey(162) ? countDict[162] : null;

                            // Y
                            deviceStatus["inktoner_y_replacecount"] = countDict.ContainsKey(163) ? countDict[163] : null;

                            // Waste
                            deviceStatus["wastebox_replacecount"] = countDict.ContainsKey(135) ? countDict[135] : null;
                        }
                        else
                        {
                            // A null conversion result is treated like a failed maintenance parse:
                            // the result is logged and the scenario fails.
                            Logger.Error(LogCategory.FILE, $@"MIB Parse Error with address:{address}, oid:{oidData.Oid}, hexval:{oidData.HexValue}.");

                            return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.InternalErrorUnknown);
                        }

                        break;
                    case MibId.PrtUstatusCode:
                        // The raw status code is always stored, whether or not it is also used for
                        // the group lookup.
                        deviceStatus["status_code"] = oidData.StringValue;

                        // This path runs only when the group id object was not read, for instance
                        // when its request returned a non-zero status.
                        if (!needStatusProc)
                        {
                            // Get std statuc (Fallback)
                            int groupId = NtfCode.GetNtfGroupId(oidData.StringValue);

                            // The group number is formatted with the invariant culture so the
                            // string key does not vary with the machine's locale.
                            foreach (KeyValuePair<string, string> map in DeviceNotificationScenario.NotificationGroupId2StatusDictionary(groupId.ToString(CultureInfo.InvariantCulture)))
                            {
                                deviceStatus[map.Key] = map.Value;
                            }
                        }

                        break;
                    case MibId.PanelStringCode:
                        // The panel text is first decoded using the device's charset setting. The
                        // panel pattern is then removed from the decoded text.
                        deviceStatus["status_string"] = MibUtil.PanelStringRegex.Replace(MibUtil.ConvLocalizationCharsetString(oidData.StringValue, oidData.HexValue, rfc), string.Empty);

                        break;
                    case MibId.SysName:
                        deviceStatus["sys_name"] = oidData.StringValue;

                        break;
                    case MibId.SysModelName:
                        // Identity check against the registered model name: an ordinal string
                        // mismatch, including a case difference, is treated as talking to the
                        // wrong device.
                        if (oidData.StringValue != modelName)
                        {
                            Logger.Error(LogCategory.FILE, $@"Internal error. Model name {oidData.StringValue} didn't match.(Address: {address}, Registered info: {modelName}, hexval:{oidData.HexValue})");

                            return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.InternalErrorUnknown);
                        }
                        else
                        {
                            deviceStatus["sys_modelname"] = oidData.StringValue;
                        }

                        break;
                    case MibId.SysLocation:
                        // Location and contact are decoded with the device's charset setting in
                        // the same way, from both the string and hex forms of the reply.
                        deviceStatus["sys_location"] = MibUtil.ConvHexToUtfOrOsDefaultEncodeString(oidData.StringValue, oidData.HexValue, rfc);

                        break;
                    case MibId.SysContact:
                        deviceStatus["sys_contact"] = MibUtil.ConvHexToUtfOrOsDefaultEncodeString(oidData.StringValue, oidData.HexValue, rfc);

                        break;
                    case MibId.SysSerialNumber:
                        // The same identity check as for the model name, applied to the registered
                        // serial number.
                        if (oidData.StringValue != serial)
                        {
                            Logger.Error(LogCategory.FILE, $@"Internal error (Serial number {oidData.StringValue} didn't match.(Address: {address}, Registered info: {serial}, hexval:{oidData.HexValue})");

                            return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.InternalErrorUnknown);
                        }
                        else
                        {
                            deviceStatus["serial_number"] = oidData.StringValue;
                        }

                        break;
                    case MibId.PageCountTotal:
                        deviceStatus["page_count"] = oidData.StringValue;

                        break;
                    case MibId.ModelIpAddress:
                        deviceStatus["ipaddress"] = oidData.StringValue;

                        break;
                    // These ids are accepted and deliberately produce no map entry.
                    case MibId.SysToner:
                        // No behavior.
                        break;
                    case MibId.SysFuser:
                        // No behavior.
                        break;
                }
            }

            // Reaching here means no step aborted. The map holds every seeded key plus whatever
            // the replies supplied.
            return new DeviceStatusScenarioResult(deviceStatus);
        }
        #endregion

        /// <summary>
        /// Gets mib id list.
        /// </summary>
        /// <returns>Mib id list.</returns>
        internal static List<MibId> MibIds()
        {
            // Order matters: the group id comes before the status code so that the flag
            // controlling the fallback is set before the status code reply is handled.
            return new List<MibId>
                   {
                       MibId.NTFGROUPID,
                       MibId.MaintenanceInfo1,
                       MibId.LikeReplaceCount,
                       MibId.PrtUstatusCode,
                       MibId.PanelStringCode,
                       MibId.SysName,
                       MibId.SysModelName,
                       MibId.SysLocation,
                       MibId.SysContact,
                       MibId.SysSerialNumber,
                       MibId.PageCountTotal,
                       MibId.SysTonerLevel,
                       MibId.ModelIpAddress,
                   };
        }
    }
}

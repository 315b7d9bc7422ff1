/*
 * Fetches device notification rows stored in an Azure table for one profile and matches each row
 * to a known device by its row key. Each row's payload becomes a DeviceStatusScenarioResult:
 * device-sourced rows are a JSON map of OID values decoded by ParseNotificationData, while
 * client-sourced rows are already a serialized result. GetNotificationFromTable records an outcome
 * per device in the main result's CollectionResult. Only connected devices' results are returned
 * in the list. ParseNotificationData walks the known MIB ids, decoding maintenance hex blobs into
 * consumable status, remaining-life and replacement-count keys. ToHex turns raw values into a byte
 * dump for its error logs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.PF.BusinessLogic.Notification;

namespace Umbrella.PF.Control.Notification
{
    /// <summary>
    /// Azure用の受信
    /// </summary>
    public class NotificationAzure
    {
        /**
         * DeviceStatusMainResult は受信処理のResult 結果は通知プロパティに格納する。
         */
        public static async Task<(DeviceStatusMainResult result, List<DeviceStatusScenarioResult> devList)> GetNotificationFromTable(ConfigurationSectionAzureProfile profile, List<DeviceData> list, IWebProxy proxy, CancellationToken token = default)
        {

            // 通知結果を作成する
            List<DeviceStatusScenarioResult> devList = new List<DeviceStatusScenarioResult>();
            // CollectionResult collects one status per DeviceId, while OtherResult marks a failure
            // that is not tied to a single device.
            DeviceStatusMainResult result = new DeviceStatusMainResult();
            // Debug log of the Azure profile whose table is about to be read.
            Logger.Debug(LogCategory.Netwrok, "GetNotificationFromTable:" + profile.ProfileName);

            // 通知受信テーブルから通知情報テーブルを取得する
            var (tableResult, tableList) = await AzureCommon.GetTableDeviceNotificationAsync(profile, proxy, devList).ConfigureAwait(false);

            // If the table read fails, no rows are examined; the caller gets InternalError and the
            // list that was passed to the fetch.
            if (!tableResult)
            {
                result.OtherResult = DeviceStatusOtherResult.InternalError;
                // Early return with no entries in CollectionResult, so callers must look at
                // OtherResult to see the failure.
                return (result, devList);
            }

            // 機器一覧から機器の辞書を作る（1対１の対応しかないため、Linqで実施）
            Dictionary<string, DeviceData> dict = list.ToDictionary(x => x.MachineId, x => x);

            // 通知情報テーブルの全件データをループさせる
            foreach (var (status, val) in tableList)
            {
                // テンプレートのデバイスIDだった場合は次へ
                if (val.RowKey == AzureUtil.DeviceIdTemplate)
                {
                    // The template row shares the table with real devices but describes no
                    // machine, so it is skipped.
                    continue;
                }

                // Rows flagged as failed by the fetch, and rows whose key matches no machine id in
                // the supplied list, are skipped without any entry in the result. The lookup
                // dictionary is built outside any try, so a duplicate machine id in the list
                // throws out of the whole method.
                if (!status || !dict.TryGetValue(val.RowKey, out DeviceData? device))
                {
                    // Skipping here leaves that row's device out of both CollectionResult and the
                    // returned list.
                    continue;
                }

                // The try is per row, so one bad payload marks InternalError and logs the row key
                // while the loop moves on. A DeviceId that was already added to CollectionResult
                // also throws and lands in this catch.
                try
                {
                    //デバイスステータスに変換
                    DeviceStatusScenarioResult resXGood = new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.ClientEncrypted);

                    //ソース別にJson→DeviceStatusScenarioResult変換
                    switch (val.Source)
                    {
                        // Device rows carry a JSON object of OID strings to values, which is
                        // decoded into status keys.
                        case "device":   //printer
                            var aDic = JsonUtil.Deserialize<Dictionary<string, string>>(val.NotifyParameter);
                                // This returns a HexParseError result instead of a status
                                // dictionary when a maintenance blob cannot be decoded.
                                resXGood = ParseNotificationData(aDic, val.RowKey, CharsetRfc3808.Utf8);
                            break;

                        // Client rows already hold a complete serialized result and are used
                        // as-is.
                        case "client":
                            resXGood = JsonUtil.Deserialize<DeviceStatusScenarioResult>(val.NotifyParameter);
                            break;
                    }

                    // A Source other than the two handled cases keeps the placeholder
                    // ClientEncrypted result. A JSON payload of null deserializes to null and
                    // skips the row with nothing recorded.
                    if (resXGood == null)
                    {
                        continue;
                    }

                    // A device that is known but not connected is listed with
                    // NoComponentsOrReadOnly whatever its payload said, and its result is not
                    // returned.
                    if (device == null || !device.Connected) // ※ 未接続の機器は異常機器扱い
                    {
                        // 通知データを辞書に格納する。
                        // 異常機器の場合は 全部エラーコードなのでそのまま追加する
                        result.CollectionResult.Add(resXGood.DeviceId, DeviceStatusScenarioStatus.NoComponentsOrReadOnly);
                    }
                    else
                    {
                        // Only connected devices reach the returned list, and each one is marked
                        // Success even if its parse produced a HexParseError result.
                        devList.Add(resXGood);
                        result.CollectionResult.Add(resXGood.DeviceId, DeviceStatusScenarioStatus.Success);
                    }
                }
                catch (Exception ex)
                {
                    // OtherResult stays InternalError for the rest of the call, even if later rows
                    // succeed.
                    result.OtherResult = DeviceStatusOtherResult.InternalError;
                    Logger.Error(LogCategory.Netwrok, $"{val.RowKey}: {ex.Message}");
                }
            }

            // キャンセル時
            token.ThrowIfCancellationRequested();

            // 受信したIPアドレス・モデル名・ドラムの状態をログ出力する
            try
            {
                // This runs only if cancellation was not requested. The token is checked once,
                // after every row has been processed, so it never cuts the row loop short.
                foreach (var item in devList)
                {
                     // Response can be null, for example for results not built from a status
                     // dictionary, so it is checked before lookup.
                     Dictionary<string, string> deviceStatus = item.Response;
                    if (deviceStatus != null)
                    {
                        // A missing key leaves the out value null. The log line below is written
                        // only when the IP address, model name and drum status are all non-empty.
                        deviceStatus.TryGetValue("ipaddress", out string ip_status);
                        deviceStatus.TryGetValue("sys_modelname", out string department_status);
                        deviceStatus.TryGetValue("drum_devicestatus", out string imaging_unit_status);

                        if ((!string.IsNullOrEmpty(ip_status)) && (!string.IsNullOrEmpty(department_status)) && (!string.IsNullOrEmpty(imaging_unit_status)))
                        {
                            Logger.Inform(LogCategory.Netwrok, "send before");
                            Logger.Inform(LogCategory.Netwrok, "ipaddress:" + ip_status + "," + "model name:" + department_status+ "," + "status:" + imaging_unit_status);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A logging failure is reported but does not discard the collected result.
                Logger.Error(LogCategory.Syslog, ex.Message);
            }

            // The list returned here is the same list given to the table fetch, with connected
            // devices' results added to it.
            return (result, devList);
        }

        /// <summary>
        /// Builds one device's status dictionary from its OID-to-value map. Every consumable and
        /// other-status key is seeded with null, so each key exists even when its OID is absent.
        /// Known MIB ids are visited in the order NotificationNetwork.MibIds gives them. The first
        /// undecodable maintenance blob discards all partial work and returns a HexParseError
        /// result.
        /// </summary>
        public static DeviceStatusScenarioResult ParseNotificationData(Dictionary<string, string> oids, string deviceId, CharsetRfc3808 rfc)
        {
            // デバイスステータスの初報かどうか
            Boolean firstContact = false;

            // プロパティ作成
            Dictionary<string, string> deviceStatus = new Dictionary<string, string>();
            // Pre-seeding both key lists means consumers can index the dictionary without checking
            // whether a key exists.
            DeviceNotificationScenario.ConsumablePartsKeys.ForEach(k => deviceStatus[k] = null);
            DeviceNotificationScenario.OtherStatusKeys.ForEach(k => deviceStatus[k] = null);

            //デバイスステータスのOIDをループ
            foreach (string oid in NotificationNetwork.MibIds().Select(MibUtil.ConvertMibId2Oid))
            {
                // データ取得
                oids.TryGetValue(oid, out string oidVal);
                // An absent OID is treated as an empty string, so every case below still runs and
                // writes its key, for example status_string becomes "".
                oidVal = oidVal ?? string.Empty;

                // The OID is mapped back to its MIB id. Ids without a case fall through to default
                // and add nothing.
                MibUtil.MibId id = MibUtil.Oid2Id(oid);
                switch (id)
                {
                    case MibUtil.MibId.ntf_groupid:
                        // The flag is true only when the group id OID is actually present in the
                        // payload. The status_code case reads it, so it reflects the group id only
                        // if that case has already run in this loop.
                        firstContact = oids.ContainsKey(oid);
                        deviceStatus["ntf_groupid"] = oidVal;

                        //主にエラー・警告状態に関するステータスの初期化
                        //(２回目以降はエラーコードが取れてくるので、問題ない)
                        foreach (var item in DeviceNotificationScenario.NotificationGroupId2StatusDictionary(oidVal))
                        {
                            // The group id mapping overwrites the seeded null defaults for the
                            // error and warning keys.
                            deviceStatus[item.Key] = item.Value;
                        }
                        break;
                    case MibUtil.MibId.brInfoMaintenance1:
                        deviceStatus["brInfoMaintenance1"] = oidVal;
                        // The blob is decoded into a map keyed by numeric item code, and each
                        // status key below reads one code. A code missing from the blob sets its
                        // key to null.
                        Dictionary<int, string> converter = LogMibParser.ConvLikeMaintenanceInfo(oidVal);
                        if (converter != null)
                        {
                            deviceStatus["inktoner_bk_devicestatus"] = converter.ContainsKey(0x31) ? converter[0x31] : null;
                            deviceStatus["inktoner_c_devicestatus"] = converter.ContainsKey(0x32) ? converter[0x32] : null;
                            deviceStatus["inktoner_m_devicestatus"] = converter.ContainsKey(0x33) ? converter[0x33] : null;
                            deviceStatus["inktoner_y_devicestatus"] = converter.ContainsKey(0x34) ? converter[0x34] : null;
                            deviceStatus["drum_devicestatus"] = converter.ContainsKey(0x63) ? converter[0x63] : null;
                            deviceStatus["drum_bk_devicestatus"] = converter.ContainsKey(0x7F) ? converter[0x7F] : null;
                            deviceStatus["drum_c_devicestatus"] = converter.ContainsKey(0x76) ? converter[0x76] : null;
                            deviceStatus["drum_m_devicestatus"] = converter.ContainsKey(0x77) ? converter[0x77] : null;
                            deviceStatus["drum_y_devicestatus"] = converter.ContainsKey(0x78) ? converter[0x78] : null;
                            deviceStatus["belt_devicestatus"] = converter.ContainsKey(0x68) ? converter[0x68] : null;
                            deviceStatus["wastebox_devicestatus"] = converter.ContainsKey(0x55) ? converter[0x55] : null;
                            deviceStatus["fuser_devicestatus"] = converter.ContainsKey(0x54) ? converter[0x54] : null;
                            deviceStatus["laser_devicestatus"] = converter.ContainsKey(0x67) ? converter[0x67] : null;
                            deviceStatus["pfkit1_devicestatus"] = converter.ContainsKey(0x35) ? converter[0x35] : null;
                            deviceStatus["pfkit2_devicestatus"] = converter.ContainsKey(0x36) ? converter[0x36] : null;
                            deviceStatus["pfkit3_devicestatus"] = converter.ContainsKey(0x37) ? converter[0x37] : null;
                            deviceStatus["pfkit4_devicestatus"] = converter.ContainsKey(0x64) ? converter[0x64] : null;
                            deviceStatus["pfkit5_devicestatus"] = converter.ContainsKey(0x91) ? converter[0x91] : null;
                            deviceStatus["pfkitmp_devicestatus"] = converter.ContainsKey(0x66) ? converter[0x66] : null;
                        }
                        else
                        {
                            // The error log includes the device id, the OID and the raw value as a
                            // hex dump, because the undecodable text may not print cleanly.
                            Logger.Error(LogCategory.Netwrok, "MIB Parse Error with Device Id: " + deviceId + ", oid:" + oid + ", hexval:" + ToHex(oidVal) + ".");
                            return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.HexParseError);
                        }
                        // The same raw blob is parsed a second time as counters to get the
                        // remaining-life values.
                        converter = LogMibParser.ConvLikeInfoCounter(oidVal);
                        if (converter != null)
                        {
                            decimal val;

                            // Each counter is parsed as a decimal, scaled by 0.01 and written with
                            // invariant formatting, so "4550" becomes "45.50" and "7" becomes
                            // "0.07". A missing or unparsable counter becomes an empty string, not
                            // null.
                            deviceStatus["inktoner_bk_remain"] = converter.ContainsKey(0x6F) ? decimal.TryParse(converter[0x6F], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["inktoner_c_remain"] = converter.ContainsKey(0x70) ? decimal.TryParse(converter[0x70], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["inktoner_m_remain"] = converter.ContainsKey(0x71) ? decimal.TryParse(converter[0x71], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["inktoner_y_remain"] = converter.ContainsKey(0x72) ? decimal.TryParse(converter[0x72], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["drum_remain"] = converter.ContainsKey(0x41) ? decimal.TryParse(converter[0x41], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["drum_bk_remain"] = converter.ContainsKey(0x80) ? decimal.TryParse(converter[0x80], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["drum_c_remain"] = converter.ContainsKey(0x79) ? decimal.TryParse(converter[0x79], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["drum_m_remain"] = converter.ContainsKey(0x7a) ? decimal.TryParse(converter[0x7a], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["drum_y_remain"] = converter.ContainsKey(0x7b) ? decimal.TryParse(converter[0x7b], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["belt_remain"] = converter.ContainsKey(0x69) ? decimal.TryParse(converter[0x69], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["wastebox_remain"] = converter.ContainsKey(0x85) ? decimal.TryParse(converter[0x85], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["fuser_remain"] = converter.ContainsKey(0x6A) ? decimal.TryParse(converter[0x6A], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["laser_remain"] = converter.ContainsKey(0x6B) ? decimal.TryParse(converter[0x6B], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["pfkit1_remain"] = converter.ContainsKey(0x6D) ? decimal.TryParse(converter[0x6D], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["pfkit2_remain"] = converter.ContainsKey(0x6E) ? decimal.TryParse(converter[0x6E], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["pfkit3_remain"] = converter.ContainsKey(0x7C) ? decimal.TryParse(converter[0x7C], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["pfkit4_remain"] = converter.ContainsKey(0x7D) ? decimal.TryParse(converter[0x7D], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["pfkit5_remain"] = converter.ContainsKey(0x90) ? decimal.TryParse(converter[0x90], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                            deviceStatus["pfkitmp_remain"] = converter.ContainsKey(0x6C) ? decimal.TryParse(converter[0x6C], out val) ? (val * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty : string.Empty;
                        }
                        else
                        {
                            Logger.Error(LogCategory.Netwrok, "MIB Parse Error with Device Id: " + deviceId + ", oid:" + oid + ", hexval:" + ToHex(oidVal) + ".");
                            return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.HexParseError);
                        }
                        break;
                    case MibUtil.MibId.brInfoMaintenance2:
                        // The raw blob is kept under replaceCount before decoding.
                        deviceStatus["replaceCount"] = oidVal;
                        // Replacement counts use their own parser. As with the status keys, a
                        // missing code leaves its key null.
                        converter = LogMibParser.ConvLikeReplaceCount(oidVal);
                        if (converter != null)
                        {
                            deviceStatus["inktoner_bk_replacecount"] = converter.ContainsKey(0xA0) ? converter[0xA0] : null;
                            deviceStatus["inktoner_c_replacecount"] = converter.ContainsKey(0xA1) ? converter[0xA1] : null;
                            deviceStatus["inktoner_m_replacecount"] = converter.ContainsKey(0xA2) ? converter[0xA2] : null;
                            deviceStatus["inktoner_y_replacecount"] = converter.ContainsKey(0xA3) ? converter[0xA3] : null;
                            deviceStatus["wastebox_replacecount"] = converter.ContainsKey(0x87) ? converter[0x87] : null;
                        }
                        else
                        {
                            Logger.Error(LogCategory.Netwrok, "MIB Parse Error with Device Id: " + deviceId + ", oid:" + oid + ", hexval:" + ToHex(oidVal) + ".");
                            return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.HexParseError);
                        }
                        break;
                    // The status code is always stored; the group id fallback below runs only when
                    // needed.
                    case MibUtil.MibId.status_code:
                        deviceStatus["status_code"] = oidVal;
                        //主にエラー・警告状態に関するステータスの初期化
                        //(１回目の場合はgroup_idに記載があるので、処理不要。２回目以降はエラーコードが取れてくるので、問題ない)
                        if (!firstContact)
                        {
                            // When the payload had no group id, one is derived from the status
                            // code and applied through the same mapping as the ntf_groupid case.
                            int ntf = NtfCode.GetNtfGroupId(oidVal);
                            foreach (var item in DeviceNotificationScenario.NotificationGroupId2StatusDictionary(ntf.ToString(CultureInfo.InvariantCulture)))
                            {
                                deviceStatus[item.Key] = item.Value;
                            }
                        }
                        break;
                    case MibUtil.MibId.status_string:
                        // The hex value is converted to UTF-8 text, and every match of
                        // PanelStringRegex is then removed.
                        deviceStatus["status_string"] = MibUtil.PanelStringRegex.Replace(StringUtil.TryConvHexString2Utf8String(oidVal), string.Empty);
                        break;
                    case MibUtil.MibId.sys_name:
                        deviceStatus["sys_name"] = oidVal;
                        break;
                    case MibUtil.MibId.sys_modelname:
                        deviceStatus["sys_modelname"] = oidVal;
                        break;
                    case MibUtil.MibId.sys_location:
                        // Location and contact are hex-encoded text and go through the same UTF-8
                        // conversion as the status string.
                        deviceStatus["sys_location"] = StringUtil.TryConvHexString2Utf8String(oidVal);
                        break;
                    case MibUtil.MibId.sys_contact:
                        deviceStatus["sys_contact"] = StringUtil.TryConvHexString2Utf8String(oidVal);
                        break;
                    case MibUtil.MibId.serial_number:
                        deviceStatus["serial_number"] = oidVal;
                        break;
                    case MibUtil.MibId.page_count:
                        deviceStatus["page_count"] = oidVal;
                        break;
                    case MibUtil.MibId.ipaddress:
                        deviceStatus["ipaddress"] = oidVal;
                        break;

                    default:
                        break;
                }
            }

            //通知結果を作成する
            DeviceStatusScenarioResult result = new DeviceStatusScenarioResult(deviceStatus);

            // The wrapped dictionary contains every seeded key plus each key the cases above
            // wrote.
            return result;
        }

        /// <summary>
        /// 16進数ダンプ用の文字列変換
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private static string ToHex(string? val)
        {
            // Null gives an empty dump rather than an exception.
            if (val == null)
            {
                return string.Empty;
            }
            try
            {
                // Each character is encoded as ASCII, and non-ASCII characters become the byte
                // 0x3F. The bytes are printed as hex with no separators, so "AB" becomes "4142".
                return BitConverter.ToString(Encoding.ASCII.GetBytes(val)).Replace("-", string.Empty);
            }
            catch (Exception ex)
            {
                // A failed dump is logged and leaves the hex part of the caller's message empty.
                Logger.Error(LogCategory.System, "Azure: " + ex.Message);
                return string.Empty;
            }
        }
    }
}

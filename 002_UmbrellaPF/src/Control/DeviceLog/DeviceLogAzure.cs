/*
 * Reads device-log rows from an Azure table and turns them into DeviceLogData records. A row is
 * kept only when it matches a device in the supplied list and that device is connected. Rows whose
 * Source is "device" carry a JSON map of OID to value. ParseLogData flattens that map into a
 * key/value log dictionary, which DeviceLogMain.ConvertDeviceLogDic2DeviceLogData then turns into
 * a record; rows whose Source is "client" already hold a serialized DeviceLogData. Every record
 * added is also marked as a success in the DeviceLogMainResult, and both are returned together as
 * one tuple.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Data.Tables;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceLog;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.PF.BusinessLogic.DeviceLog;

namespace Umbrella.PF.Control.DeviceLog
{
    /// <summary>
    /// Has only static members, so the only state a call touches is its own locals plus what it
    /// passes to the helper classes.
    /// </summary>
    public class DeviceLogAzure
    {
        /// <summary>
        /// 機器ログ情報をAzureのテーブルから取得
        /// </summary>
        public static async Task<(DeviceLogMainResult, List<DeviceLogData>)> GetDeviceLogFromTable(
            ConfigurationSectionAzureProfile azureProfile, List<DeviceData> azureDeviceList,
            string logProfileId, IWebProxy proxy, CancellationToken token = default)
        {
            // Starts empty; when the table read fails it is returned unchanged, so the caller gets
            // an empty CollectionResult and an empty list rather than an exception.
            var mainResult = new DeviceLogMainResult();

            // Azureから機器情報取得
            var logDataResult = new List<DeviceLogData>();
            // Logs only the profile name; the device list and proxy are not written to the log.
            Logger.Debug(LogCategory.Device, "GetDeviceLogFromTable:" + azureProfile.ProfileName);

            // Passes the profile, the proxy and a fixed string to the shared table reader, which
            // returns a success flag and a sequence of tuples whose first item decides below
            // whether each entity is used. ConfigureAwait(false) lets the rest of the method
            // resume without the caller's synchronization context.
            var (success, tableEntity) = await AzureCommon.GetTableDeviceLogAsync(azureProfile, proxy, "BraleNix").ConfigureAwait(false);
            // Nothing is logged here on failure; the empty results are the only sign of it.
            if (!success)
            {
                return (mainResult, logDataResult);
            }

            // Keys the device list by MachineId so each entity's RowKey can be matched in one
            // lookup. ToDictionary throws on a duplicate or null MachineId, and that exception is
            // not caught inside this method.
            var devDic = azureDeviceList.ToDictionary(x => x.MachineId, x => x);

            // Keeps only entities whose tuple flag is true. A return inside this lambda ends
            // handling of the current entity only; the remaining entities are still processed.
            tableEntity.Where(x => x.Item1).Select(x => x.Item2).ForEach(entity =>
            {
                // Entities whose RowKey matches no device in the list are dropped without any log
                // entry.
                if (!devDic.TryGetValue(entity.RowKey, out DeviceData devDat)) return;

                // Skips null list entries, the template row identified by
                // AzureUtil.DeviceIdTemplate, and devices whose Connected is anything other than
                // true, even when a log entity exists for them.
                if (devDat != null &&
                    entity.RowKey != AzureUtil.DeviceIdTemplate && devDat.Connected == true)
                {
                    // The try sits per entity, so one malformed entity is logged and skipped while
                    // the others are still processed.
                    try
                    {
                        // If Source matches neither case below, this fresh instance is the one
                        // that gets the timestamp and is added to the results.
                        var deviceLogData = new DeviceLogData();
                        // Source is compared case-sensitively against "device" and "client".
                        switch (entity.Source)
                        {
                            case "device":
                                // Expects NotifyParameter to be a JSON object of OID strings to
                                // value strings. When deserialization yields null, a warning is
                                // logged and the device gets no CollectionResult entry.
                                var oidValues = JsonUtil.Deserialize<Dictionary<string, string>>(entity.NotifyParameter);
                                if (oidValues == null)
                                {
                                    // Names the table through AzureUtil.GetContainerName so a
                                    // failed row can be traced to its source table and device.
                                    Logger.Warn(LogCategory.AzurePostLog,
                                        $"DeviceLogData(device) : Deserialize Failed. Table名 : {AzureUtil.GetContainerName(azureProfile.TableUri)} , DeviceId : {entity.RowKey}");
                                    return;
                                }
                                // These keys are set after parsing, so the serial number and model
                                // name from the device list replace whatever the SERIAL_NUMBER and
                                // SYS_MODEL OIDs produced. CONNECTION_ERROR is forced to an empty
                                // string.
                                var scenarioResult = ParseLogData(oidValues);
                                scenarioResult.Response["CONNECTION_ERROR"] = string.Empty;
                                scenarioResult.Response["serial_number"] = devDat.Serial;
                                scenarioResult.Response["sys_modelname"] = devDat.ModelName;
                                // The log dictionary becomes a DeviceLogData, tagged with the
                                // list's MachineId, the caller's logProfileId and the device's
                                // ModelType.
                                deviceLogData = DeviceLogMain.ConvertDeviceLogDic2DeviceLogData(scenarioResult.Response,
                                    devDat.MachineId, logProfileId, devDat.ModelType);
                                break;
                            case "client":
                                // Client rows are taken as a complete DeviceLogData; neither the
                                // device list's serial and model nor logProfileId are applied to
                                // them.
                                deviceLogData = JsonUtil.Deserialize<DeviceLogData>(entity.NotifyParameter);
                                if (deviceLogData == null)
                                {
                                    Logger.Warn(LogCategory.AzurePostLog,
                                        $"DeviceLogData(client) : Deserialize Failed. Table名 : {AzureUtil.GetContainerName(azureProfile.TableUri)} , DeviceId : {entity.RowKey}");
                                    return;
                                }
                                break;
                        }

                        // Timestamp is optional on a table entity; when it is absent,
                        // AzureTimeStamp keeps whatever value DeviceLogData gives it by default.
                        if (entity.Timestamp != null)
                        {
                            deviceLogData.AzureTimeStamp = entity.Timestamp.Value;
                        }

                        // Marks the device as collected before the record is added to the list. If
                        // this Add throws, for example on a repeated MachineId, the catch below
                        // runs and the record is left out of the list.
                        mainResult.CollectionResult.Add(
                            devDat.MachineId, DeviceLogScenarioStatus.Success);

                        logDataResult.Add(deviceLogData);
                    }
                    catch (Exception exception)
                    {
                        // Logs only the row key and the exception message; the stack trace is not
                        // recorded.
                        Logger.Error(LogCategory.Device, entity.RowKey + ": " + exception.Message);
                    }
                }
            });

            // The token is checked only here, after the read and all entities have finished. A
            // cancelled call therefore throws OperationCanceledException and discards the results
            // it has built.
            token.ThrowIfCancellationRequested();

            return (mainResult, logDataResult);
        }

        /// <summary>
        /// OIDの値から機器のDeviceLog情報を作成する。
        /// </summary>
        public static DeviceLogScenarioResult ParseLogData(Dictionary<string, string> oids)
        {
            // Converts the master MIB id list to OID strings. Only these OIDs are read from the
            // input, and every one of them is visited even when the input lacks it.
            var oidList = DeviceLogNetwork.MasterMibIds.Select(MibUtil.ConvertMibId2Oid).ToList();

            // The date uses the local current time in en-US format. rom_version and macaddress are
            // seeded as empty strings so the fallback checks below can test for "".
            Dictionary<string, string> logData = new Dictionary<string, string>
            {
                { @"date", DateTimeOffset.Now.ToString(new CultureInfo("en-US")) },
                { @"rom_version", string.Empty },
                { @"macaddress", string.Empty },
            };
            // Collects the scan result OIDs raw, empty values included, so they can be converted
            // as one group after the loop.
            Dictionary<string, string> scanMibValue = new Dictionary<string, string>
            {
            };
            // Collects the consumable, cover, coverage and function-type OIDs raw, so
            // FuncTypeMib2LogValue can convert them together after the loop.
            Dictionary<string, string> functionTypeMibValue = new Dictionary<string, string>
            {
            };
            // Holds only the values that parse as unsigned integers, keyed by OID.
            Dictionary<string, uint> paperSizeMibValue = new Dictionary<string, uint>
            {
            };
            // Holds only non-empty raw values; it is passed along with the parsed numbers to
            // PaperSizeMib2Logvalue.
            Dictionary<string, string> otherMibValue = new Dictionary<string, string>
            {
            };

            foreach (var oid in oidList)
            {
                string val;
                // An OID missing from the input leaves val null, and the next line turns it into
                // an empty string, so every case below works with a non-null value.
                oids.TryGetValue(oid, out val);
                val = val ?? String.Empty;

                // Maps the OID back to its MibId; any id without a case falls through to default
                // and is ignored.
                switch (MibUtil.Oid2Id(oid))
                {
                    // Overwrites macaddress without any check, even with an empty value.
                    case MibUtil.MibId.MAC_ADDRESS:
                        logData["macaddress"] = val;
                        break;
                    // A fallback used only while macaddress is still empty. For example, if
                    // MAC_ADDRESS is visited first with "" and this OID holds "X", macaddress ends
                    // up "X". If this OID is visited first, a later MAC_ADDRESS replaces it. The
                    // result therefore depends on the order of the master list.
                    case MibUtil.MibId.EWS_MAC_ADDRESS_2:
                        if (logData["macaddress"] == @"") logData["macaddress"] = val;
                        break;
                    // Follows the same pattern as the MAC address: SYS4 is written without a
                    // check, and SYSE fills rom_version only while it is still empty.
                    case MibUtil.MibId.INFO_ROMVERSION_SYS4:
                        logData["rom_version"] = val;
                        break;
                    case MibUtil.MibId.INFO_ROMVERSION_SYSE:
                        if (logData["rom_version"] == @"") logData["rom_version"] = val;
                        break;
                    // The ten status strings are stored as received, with no hex conversion.
                    case MibUtil.MibId.STATUS_STR_STR1:
                        logData["status_string1"] = val;
                        break;
                    case MibUtil.MibId.STATUS_STR_STR2:
                        logData["status_string2"] = val;
                        break;
                    case MibUtil.MibId.STATUS_STR_STR3:
                        logData["status_string3"] = val;
                        break;
                    case MibUtil.MibId.STATUS_STR_STR4:
                        logData["status_string4"] = val;
                        break;
                    case MibUtil.MibId.STATUS_STR_STR5:
                        logData["status_string5"] = val;
                        break;
                    case MibUtil.MibId.STATUS_STR_STR6:
                        logData["status_string6"] = val;
                        break;
                    case MibUtil.MibId.STATUS_STR_STR7:
                        logData["status_string7"] = val;
                        break;
                    case MibUtil.MibId.STATUS_STR_STR8:
                        logData["status_string8"] = val;
                        break;
                    case MibUtil.MibId.STATUS_STR_STR9:
                        logData["status_string9"] = val;
                        break;
                    case MibUtil.MibId.STATUS_STR_STR10:
                        logData["status_string10"] = val;
                        break;
                    // Name and model are stored raw. The model may later be replaced by the
                    // device-list value in GetDeviceLogFromTable.
                    case MibUtil.MibId.SYS_NAME:
                        logData["sys_name"] = val;
                        break;
                    case MibUtil.MibId.SYS_MODEL:
                        logData["sys_modelname"] = val;
                        break;
                    case MibUtil.MibId.SYS_LOCATION:
                        // Location and contact go through TryConvHexString2Utf8String, unlike
                        // sys_name, which is stored raw.
                        logData["sys_location"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.SYS_CONTACT:
                        logData["sys_contact"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.SERIAL_NUMBER:
                        logData["serial_number"] = val;
                        break;
                    case MibUtil.MibId.PAGE_COUNT_TOTAL:
                        logData["page_count"] = val;
                        break;
                    // Parses the value into an index-to-string map. When parsing succeeds,
                    // ReplaceCount2Log turns the map into log keys and DicAdd merges them,
                    // returning the dictionary that logData is reassigned to. On a null result, an
                    // error naming the model, serial, OID and raw value is logged and nothing is
                    // added.
                    case MibUtil.MibId.INFORMATION_REPLACE_COUNT:
                        Dictionary<int, string> replaceCount;
                        if ((replaceCount = LogMibParser.ConvLikeReplaceCount(val)) != null)
                        {
                            logData = DeviceLogDictionary.DicAdd(logData, DeviceLogDictionary.ReplaceCount2Log(replaceCount));
                        }
                        else
                        {
                            Logger.Error(LogCategory.Device,
                                "MIB Parse Error with Model name: " + logData["sys_modelname"] +
                                ", Serial number: " + logData["serial_number"] + ", oid:" + oid + ", hexval:" + val + ".");
                        }
                        break;
                    // Remaining uses the same parse, merge and log-on-failure pattern, with the
                    // info-counter parser.
                    case MibUtil.MibId.INFORMATION_REMAINING:
                        Dictionary<int, string> remaining;
                        if ((remaining = LogMibParser.ConvLikeInfoCounter(val)) != null)
                        {
                            logData = DeviceLogDictionary.DicAdd(logData, DeviceLogDictionary.Remaining2Log(remaining));
                        }
                        else
                        {
                            Logger.Error(LogCategory.Device,
                                "MIB Parse Error with Model name: " + logData["sys_modelname"] +
                                ", Serial number: " + logData["serial_number"] + ", oid:" + oid + ", hexval:" + val + ".");
                        }
                        break;
                    // Maintenance uses the info-counter parser, like remaining, but
                    // InfoMaintenance2Log produces its keys.
                    case MibUtil.MibId.INFORMATION_MAINTENANCE:
                        Dictionary<int, string> maintenance;
                        if ((maintenance = LogMibParser.ConvLikeInfoCounter(val)) != null)
                        {
                            logData = DeviceLogDictionary.DicAdd(logData, DeviceLogDictionary.InfoMaintenance2Log(maintenance));
                        }
                        else
                        {
                            Logger.Error(LogCategory.Device,
                                "MIB Parse Error with Model name: " + logData["sys_modelname"] +
                                ", Serial number: " + logData["serial_number"] + ", oid:" + oid + ", hexval:" + val + ".");
                        }
                        break;
                    // Jam counts are parsed with the replace-count parser, not the info-counter
                    // parser.
                    case MibUtil.MibId.INFORMATION_JAM_COUNT:
                        Dictionary<int, string> jamCount;
                        if ((jamCount = LogMibParser.ConvLikeReplaceCount(val)) != null)
                        {
                            logData = DeviceLogDictionary.DicAdd(logData, DeviceLogDictionary.JamCount2Log(jamCount));
                        }
                        else
                        {
                            Logger.Error(LogCategory.Device,
                                "MIB Parse Error with Model name: " + logData["sys_modelname"] +
                                ", Serial number: " + logData["serial_number"] + ", oid:" + oid + ", hexval:" + val + ".");
                        }
                        break;
                    // Unlike the cases above, the parser result is passed on with no null check
                    // and no error log, and the second argument to InfoCounter2Log is false.
                    case MibUtil.MibId.INFORMATION_COUNTER:
                        logData = DeviceLogDictionary.DicAdd(logData,
                            DeviceLogDictionary.InfoCounter2Log(LogMibParser.ConvLikeInfoCounter(val), false));
                        break;

                    // All cases from here down to the Add store the raw value keyed by OID, empty
                    // values included, for FuncTypeMib2LogValue after the loop.
                    case MibUtil.MibId.REPLACE_BLACK_KEY:
                    case MibUtil.MibId.REPLACE_CYAN_KEY:
                    case MibUtil.MibId.REPLACE_MAGENTA_KEY:
                    case MibUtil.MibId.REPLACE_YELLOW_KEY:
                    case MibUtil.MibId.REPLACE_TRANSFER_ROLLER:
                    case MibUtil.MibId.REPLACE_PAPERFEED_KIT_FUSER:
                    case MibUtil.MibId.REPLACE_WASTE_CARTRIDGE:
                    case MibUtil.MibId.REPLACE_FINISHING_TRAY_WASTE:

                    case MibUtil.MibId.REMAIN_BLACK_KEY:
                    case MibUtil.MibId.REMAIN_CYAN_KEY:
                    case MibUtil.MibId.REMAIN_MAGENTA_KEY:
                    case MibUtil.MibId.REMAIN_YELLOW_KEY:
                    case MibUtil.MibId.REMAIN_WASTE_CARTRIDGE:
                    case MibUtil.MibId.REMAIN_TRANSFER_ROLLER:
                    case MibUtil.MibId.REMAIN_FUSER_MAINTENANCE_KIT:
                    case MibUtil.MibId.REMAINING_PERCENT_REMAIN_BLACK_KEY:
                    case MibUtil.MibId.REMAINING_PERCENT_REMAIN_CYAN_KEY:
                    case MibUtil.MibId.REMAINING_PERCENT_REMAIN_MAGENTA_KEY:
                    case MibUtil.MibId.REMAINING_PERCENT_REMAIN_YELLOW_KEY:
                    case MibUtil.MibId.REMAINING_PERCENT_REMAIN_WASTE_CARTRIDGE:
                    case MibUtil.MibId.REMAINING_PERCENT_REMAIN_TRANSFER_ROLLER:
                    case MibUtil.MibId.REMAINING_PERCENT_REMAIN_FUSER_MAINTENANCE_KIT:
                    case MibUtil.MibId.REMAIN_STAPLE_REMAIN4000:
                    case MibUtil.MibId.REMAIN_FINISHING_TRAY_STAPLE:
                    case MibUtil.MibId.REMAIN_PERFECTBINDING_STAPLE:

                    case MibUtil.MibId.COVER_OPEN1:
                    case MibUtil.MibId.COVER_OPEN2:
                    case MibUtil.MibId.COVER_OPEN3:
                    case MibUtil.MibId.COVER_OPEN4:
                    case MibUtil.MibId.COVER_OPEN5:
                    case MibUtil.MibId.COVER_OPEN6:
                    case MibUtil.MibId.COVER_OPEN7:
                    case MibUtil.MibId.COVER_OPEN8:

                    case MibUtil.MibId.INFO_REMAIN_TRANSFERBELT: //転写ベルト（消耗品情報）
                    case MibUtil.MibId.REPLACE_TRANSFER_BELT: //転写ベルト（交換回数）
                    case MibUtil.MibId.REMAINING_PERCENT_REMAIN_TRANSFER_BELT: //転写ベルト（消耗品情報）
                    case MibUtil.MibId.INFO_COVERAGE_BLACK:
                    case MibUtil.MibId.INFO_COVERAGE_CYAN:
                    case MibUtil.MibId.INFO_COVERAGE_MAGENTA:
                    case MibUtil.MibId.INFO_COVERAGE_YELLOW:
                    case MibUtil.MibId.INFO_COVERAGE_ORIGINAL_BLACK:
                    case MibUtil.MibId.INFO_COVERAGE_ORIGINAL_CYAN:
                    case MibUtil.MibId.INFO_COVERAGE_ORIGINAL_MAGENTA:
                    case MibUtil.MibId.INFO_COVERAGE_ORIGINAL_YELLOW:
                    case MibUtil.MibId.INFO_COVERAGE_COUNT:

                    case MibUtil.MibId.MIB_160FUNC_TYPE_CNT_MAIL_FROM_HOST:
                    case MibUtil.MibId.MIB_160FUNC_TYPE_CNT_STBL_LDMODE_COPY_JOBCNT:
                    case MibUtil.MibId.MIB_160FUNC_TYPE_CNT_SCAN_TO_HOST:
                    case MibUtil.MibId.MIB_160FUNC_TYPE_CNT_2IN1:
                    case MibUtil.MibId.MIB_160FUNC_TYPE_CNT_POSTER:

                        functionTypeMibValue.Add(oid, val);
                        break;

                    // The scan success and error totals are stored raw, empty values included, for
                    // ScanMib2LogValue after the loop.
                    case MibUtil.MibId.INFO_SCAN_NET_ERR: //INFO-SCAN-NET-ERR
                    case MibUtil.MibId.INFO_SCAN_OPERATIONERR: //INFO-SCAN-OPERATIONERR
                    case MibUtil.MibId.INFO_SCAN_EMAIL_ERR: //INFO-SCAN-EMAIL-ERR
                    case MibUtil.MibId.INFO_SCAN_READ_ERR: //INFO-SCAN-READ-ERR
                    case MibUtil.MibId.INFO_SCAN_FTP_ERR: //INFO-SCAN-FTP-ERR
                    case MibUtil.MibId.INFO_SCAN_DONE_NET: //INFO-SCAN-DONE-NET
                    case MibUtil.MibId.INFO_SCAN_DONE_EMAIL: //INFO-SCAN-DONE-EMAIL
                    case MibUtil.MibId.INFO_SCAN_DONE_FTP: //INFO-SCAN-DONE-FTP
                        scanMibValue.Add(oid, val);
                        break;

                    // A value is stored only when it parses as a uint: "12" is stored as 12, while
                    // "", "-1" or "abc" are skipped without logging.
                    case MibUtil.MibId.INFO_SCAN_PAPER_A3: //INFO-SCAN-PAPER-A3
                    case MibUtil.MibId.INFO_SCAN_PAPER_B4: //INFO-SCAN-PAPER-B4
                    case MibUtil.MibId.INFO_SCAN_PAPER_A4: //INFO-SCAN-PAPER-A4
                    case MibUtil.MibId.INFO_SCAN_PAPER_B5: //INFO-SCAN-PAPER-B5
                    case MibUtil.MibId.INFO_SCAN_NET_DEVICEERR: //INFO-SCAN-NET-DEVICEERR
                    case MibUtil.MibId.INFO_SCAN_NET_PROTOERR: //INFO-SCAN-NET-PROTOERR
                    case MibUtil.MibId.INFO_SCAN_NET_MODEERR: //INFO-SCAN-NET-MODEERR
                    case MibUtil.MibId.INFO_SCAN_NET_LINEERR: //INFO-SCAN-NET-LINEERR
                    case MibUtil.MibId.INFO_SCAN_NET_AUTHERR: //INFO-SCAN-NET-AUTHERR
                    case MibUtil.MibId.INFO_SCAN_NET_COMMERR: //INFO-SCAN-NET-COMMERR
                    case MibUtil.MibId.INFO_SCAN_EMAIL_SERVERERR: //INFO-SCAN-EMAIL-SERVERERR
                    case MibUtil.MibId.INFO_SCAN_EMAIL_DOMAINERR: //INFO-SCAN-EMAIL-DOMAINERR
                    case MibUtil.MibId.INFO_SCAN_EMAIL_USERERR: //INFO-SCAN-EMAIL-USERERR
                    case MibUtil.MibId.INFO_SCAN_EMAIL_PASSERR: //INFO-SCAN-EMAIL-PASSERR
                        uint intVal;
                        if (UInt32.TryParse(val, out intVal))
                        {
                            paperSizeMibValue.Add(oid, intVal);
                        }

                        break;

                    // These are stored only when non-empty, as raw strings; an OID absent from the
                    // input therefore adds no entry.
                    case MibUtil.MibId.INFO_SCAN_EMAIL_MAXERR: //INFO-SCAN-EMAIL-MAXERR
                    case MibUtil.MibId.INFO_SCAN_EMAIL_MEMERR: //INFO-SCAN-EMAIL-MEMERR
                    case MibUtil.MibId.INFO_SCAN_READ_ORGERR: //INFO-SCAN-READ-ORGERR
                    case MibUtil.MibId.INFO_SCAN_READ_DATAERR: //INFO-SCAN-READ-DATAERR
                    case MibUtil.MibId.INFO_SCAN_READ_CHERR: //INFO-SCAN-READ-CHERR
                    case MibUtil.MibId.INFO_SCAN_READ_MEMERR: //INFO-SCAN-READ-MEMERR
                    case MibUtil.MibId.INFO_SCAN_FTP_SERVERRERR: //INFO-SCAN-FTP-SERVERRERR
                    case MibUtil.MibId.INFO_SCAN_FTP_USERERR: //INFO-SCAN-FTP-USERERR
                    case MibUtil.MibId.INFO_SCAN_FTP_PASSERR: //INFO-SCAN-FTP-PASSERR
                    case MibUtil.MibId.INFO_SCAN_FTP_DIRERR: //INFO-SCAN-FTP-DIRERR
                    case MibUtil.MibId.MIB_494_MON_MAIL_DIDNOT_SEND:
                    case MibUtil.MibId.MIB_160FUNC_TYPE_CNT_4IN1:
                    case MibUtil.MibId.MIB_160FUNC_TYPE_CNT_BOOKLET:
                    case MibUtil.MibId.MIB_160FUNC_TYPE_CNT_WATERMARK:

                        if (!string.IsNullOrEmpty(val))
                        {
                            otherMibValue.Add(oid, val);
                        }
                        //存在しない場合は入れない
                        break;

                    // The ten error history strings are hex-decoded to UTF-8 where possible before
                    // being stored.
                    case MibUtil.MibId.MIB_ERROR_HISTORY_HISTORY1_STR:
                        logData["errorhistory1"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_HISTORY2_STR:
                        logData["errorhistory2"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_HISTORY3_STR:
                        logData["errorhistory3"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_HISTORY4_STR:
                        logData["errorhistory4"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_HISTORY5_STR:
                        logData["errorhistory5"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_HISTORY6_STR:
                        logData["errorhistory6"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_HISTORY7_STR:
                        logData["errorhistory7"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_HISTORY8_STR:
                        logData["errorhistory8"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_HISTORY9_STR:
                        logData["errorhistory9"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_HISTORY10_STR:
                        logData["errorhistory10"] = StringUtil.TryConvHexString2Utf8String(val);
                        break;

                    // A page total of "0" is stored as an empty string, while any other value is
                    // kept as is; for example "1523" stays "1523".
                    case MibUtil.MibId.MIB_ERROR_HISTORY_TOTAL1_INT:
                        logData["errorhistory_page1"] = val == "0" ? @"" : val;
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_TOTAL2_INT:
                        logData["errorhistory_page2"] = val == "0" ? @"" : val;
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_TOTAL3_INT:
                        logData["errorhistory_page3"] = val == "0" ? @"" : val;
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_TOTAL4_INT:
                        logData["errorhistory_page4"] = val == "0" ? @"" : val;
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_TOTAL5_INT:
                        logData["errorhistory_page5"] = val == "0" ? @"" : val;
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_TOTAL6_INT:
                        logData["errorhistory_page6"] = val == "0" ? @"" : val;
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_TOTAL7_INT:
                        logData["errorhistory_page7"] = val == "0" ? @"" : val;
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_TOTAL8_INT:
                        logData["errorhistory_page8"] = val == "0" ? @"" : val;
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_TOTAL9_INT:
                        logData["errorhistory_page9"] = val == "0" ? @"" : val;
                        break;
                    case MibUtil.MibId.MIB_ERROR_HISTORY_TOTAL10_INT:
                        logData["errorhistory_page10"] = val == "0" ? @"" : val;
                        break;
                    // Coverage is parsed by ConvLikeCoverage and merged through Coverage2Log, and
                    // a parse failure is logged without adding anything.
                    case MibUtil.MibId.INFORMATION_COVERAGE:
                        Dictionary<int, string> coverage;
                        if ((coverage = LogMibParser.ConvLikeCoverage(val)) != null)
                        {
                            logData = DeviceLogDictionary.DicAdd(logData, DeviceLogDictionary.Coverage2Log(coverage));
                        }
                        else
                        {
                            Logger.Error(LogCategory.Device,
                                "MIB Parse Error with Model name: " + logData["sys_modelname"] +
                                ", Serial number: " + logData["serial_number"] + ", oid:" + oid + ", hexval:" + val + ".");
                        }
                        break;
                    // The IP address is stored exactly as received.
                    case MibUtil.MibId.IP_ADDRESS:
                        logData["ipaddress"] = val;
                        break;
                    // Reuses the coverage variable declared in the case above, since all cases of
                    // a switch share one scope. Here it holds a replace-count parse that
                    // FinishingCount2Log converts.
                    case MibUtil.MibId.INFORMATION_COUNTER2:
                        if ((coverage = LogMibParser.ConvLikeReplaceCount(val)) != null)
                        {
                            logData = DeviceLogDictionary.DicAdd(logData, DeviceLogDictionary.FinishingCount2Log(coverage));
                        }
                        else
                        {
                            Logger.Error(LogCategory.Device,
                                "MIB Parse Error with Model name: " + logData["sys_modelname"] +
                                ", Serial number: " + logData["serial_number"] + ", oid:" + oid + ", hexval:" + val + ".");
                        }
                        break;
                    // Coverage detail uses the coverage parser, with its own converter,
                    // CoverageDetail2Log.
                    case MibUtil.MibId.INFO_COVERAGE_DETAIL: //INFO-COVERAGE-DETAIL
                        Dictionary<int, string> coverageDetail;
                        if ((coverageDetail = LogMibParser.ConvLikeCoverage(val)) != null)
                        {
                            logData = DeviceLogDictionary.DicAdd(logData, DeviceLogDictionary.CoverageDetail2Log(coverageDetail));
                        }
                        else
                        {
                            Logger.Error(LogCategory.Device,
                                "MIB Parse Error with Model name: " + logData["sys_modelname"] +
                                ", Serial number: " + logData["serial_number"] + ", oid:" + oid + ", hexval:" + val + ".");
                        }
                        break;
                    default:
                        break;
                }
            }
            // The grouped conversions run only after the loop, so each converter sees every
            // collected value of its group at once. Each returned map is merged into logData.
            logData = DeviceLogDictionary.DicAdd(logData, DeviceLogDictionary.ScanMib2LogValue(scanMibValue));
            logData = DeviceLogDictionary.DicAdd(logData, DeviceLogNetwork.FuncTypeMib2LogValue(functionTypeMibValue));
            logData = DeviceLogDictionary.DicAdd(logData, DeviceLogNetwork.PaperSizeMib2Logvalue(paperSizeMibValue, otherMibValue));

            // The finished dictionary is wrapped as the scenario result, and the caller then edits
            // it through Response.
            return new DeviceLogScenarioResult(logData);
        }

        /// <summary>
        /// Returns the ASCII bytes of the string as uppercase hex with no separators. For example,
        /// "AB" gives bytes 41 and 42, BitConverter gives "41-42", and the Replace makes it "4142".
        /// A null input gives an empty string, and an exception is logged with an empty string
        /// returned.
        /// </summary>
        private static string ToHex(string val)
        {
            if (val == null) return String.Empty;
            try
            {
                return BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(val)).Replace("-", "");
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Device, "Azure: " + e.Message);
                return String.Empty;
            }
        }
    }
}

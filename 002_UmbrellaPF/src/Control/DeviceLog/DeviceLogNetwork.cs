using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Snmp;
using MibId = Umbrella.Common.Util.MibUtil.MibId;

namespace Umbrella.PF.Control.DeviceLog
{
    /// <summary>
    /// Device log of a networked printer: the log MIBs read over SNMP and turned into log values.
    /// </summary>
    public static class DeviceLogNetwork
    {
        /// <summary>
        /// The MIBs a device log is made of (read from the device, or from the table a client
        /// filled); DeviceLogAzure.ParseLogData turns their values into log values.
        /// </summary>
        public static readonly List<MibId> MasterMibIds = new List<MibId>
        {
            MibId.MAC_ADDRESS,
            MibId.EWS_MAC_ADDRESS_2,
            MibId.INFO_ROMVERSION_SYS4,
            MibId.INFO_ROMVERSION_SYSE,
            MibId.STATUS_STR_STR1,
            MibId.STATUS_STR_STR2,
            MibId.STATUS_STR_STR3,
            MibId.STATUS_STR_STR4,
            MibId.STATUS_STR_STR5,
            MibId.STATUS_STR_STR6,
            MibId.STATUS_STR_STR7,
            MibId.STATUS_STR_STR8,
            MibId.STATUS_STR_STR9,
            MibId.STATUS_STR_STR10,
            MibId.SYS_NAME,
            MibId.SYS_MODEL,
            MibId.SYS_LOCATION,
            MibId.SYS_CONTACT,
            MibId.SERIAL_NUMBER,
            MibId.PAGE_COUNT_TOTAL,
            MibId.INFORMATION_REPLACE_COUNT,
            MibId.INFORMATION_REMAINING,
            MibId.INFORMATION_MAINTENANCE,
            MibId.INFORMATION_JAM_COUNT,
            MibId.INFORMATION_COUNTER,
            MibId.REPLACE_BLACK_KEY,
            MibId.REPLACE_CYAN_KEY,
            MibId.REPLACE_MAGENTA_KEY,
            MibId.REPLACE_YELLOW_KEY,
            MibId.REPLACE_TRANSFER_ROLLER,
            MibId.REPLACE_PAPERFEED_KIT_FUSER,
            MibId.REPLACE_WASTE_CARTRIDGE,
            MibId.REPLACE_FINISHING_TRAY_WASTE,
            MibId.REMAIN_BLACK_KEY,
            MibId.REMAIN_CYAN_KEY,
            MibId.REMAIN_MAGENTA_KEY,
            MibId.REMAIN_YELLOW_KEY,
            MibId.REMAIN_WASTE_CARTRIDGE,
            MibId.REMAIN_TRANSFER_ROLLER,
            MibId.REMAIN_FUSER_MAINTENANCE_KIT,
            MibId.REMAINING_PERCENT_REMAIN_BLACK_KEY,
            MibId.REMAINING_PERCENT_REMAIN_CYAN_KEY,
            MibId.REMAINING_PERCENT_REMAIN_MAGENTA_KEY,
            MibId.REMAINING_PERCENT_REMAIN_YELLOW_KEY,
            MibId.REMAINING_PERCENT_REMAIN_WASTE_CARTRIDGE,
            MibId.REMAINING_PERCENT_REMAIN_TRANSFER_ROLLER,
            MibId.REMAINING_PERCENT_REMAIN_FUSER_MAINTENANCE_KIT,
            MibId.REMAIN_STAPLE_REMAIN4000,
            MibId.REMAIN_FINISHING_TRAY_STAPLE,
            MibId.REMAIN_PERFECTBINDING_STAPLE,
            MibId.COVER_OPEN1,
            MibId.COVER_OPEN2,
            MibId.COVER_OPEN3,
            MibId.COVER_OPEN4,
            MibId.COVER_OPEN5,
            MibId.COVER_OPEN6,
            MibId.COVER_OPEN7,
            MibId.COVER_OPEN8,
            MibId.INFO_REMAIN_TRANSFERBELT,
            MibId.REPLACE_TRANSFER_BELT,
            MibId.REMAINING_PERCENT_REMAIN_TRANSFER_BELT,
            MibId.INFO_COVERAGE_BLACK,
            MibId.INFO_COVERAGE_CYAN,
            MibId.INFO_COVERAGE_MAGENTA,
            MibId.INFO_COVERAGE_YELLOW,
            MibId.INFO_COVERAGE_ORIGINAL_BLACK,
            MibId.INFO_COVERAGE_ORIGINAL_CYAN,
            MibId.INFO_COVERAGE_ORIGINAL_MAGENTA,
            MibId.INFO_COVERAGE_ORIGINAL_YELLOW,
            MibId.INFO_COVERAGE_COUNT,
            MibId.MIB_160FUNC_TYPE_CNT_MAIL_FROM_HOST,
            MibId.MIB_160FUNC_TYPE_CNT_STBL_LDMODE_COPY_JOBCNT,
            MibId.MIB_160FUNC_TYPE_CNT_SCAN_TO_HOST,
            MibId.MIB_160FUNC_TYPE_CNT_2IN1,
            MibId.MIB_160FUNC_TYPE_CNT_POSTER,
            MibId.INFO_SCAN_NET_ERR,
            MibId.INFO_SCAN_OPERATIONERR,
            MibId.INFO_SCAN_EMAIL_ERR,
            MibId.INFO_SCAN_READ_ERR,
            MibId.INFO_SCAN_FTP_ERR,
            MibId.INFO_SCAN_DONE_NET,
            MibId.INFO_SCAN_DONE_EMAIL,
            MibId.INFO_SCAN_DONE_FTP,
            MibId.INFO_SCAN_PAPER_A3,
            MibId.INFO_SCAN_PAPER_B4,
            MibId.INFO_SCAN_PAPER_A4,
            MibId.INFO_SCAN_PAPER_B5,
            MibId.INFO_SCAN_NET_DEVICEERR,
            MibId.INFO_SCAN_NET_PROTOERR,
            MibId.INFO_SCAN_NET_MODEERR,
            MibId.INFO_SCAN_NET_LINEERR,
            MibId.INFO_SCAN_NET_AUTHERR,
            MibId.INFO_SCAN_NET_COMMERR,
            MibId.INFO_SCAN_EMAIL_SERVERERR,
            MibId.INFO_SCAN_EMAIL_DOMAINERR,
            MibId.INFO_SCAN_EMAIL_USERERR,
            MibId.INFO_SCAN_EMAIL_PASSERR,
            MibId.INFO_SCAN_EMAIL_MAXERR,
            MibId.INFO_SCAN_EMAIL_MEMERR,
            MibId.INFO_SCAN_READ_ORGERR,
            MibId.INFO_SCAN_READ_DATAERR,
            MibId.INFO_SCAN_READ_CHERR,
            MibId.INFO_SCAN_READ_MEMERR,
            MibId.INFO_SCAN_FTP_SERVERRERR,
            MibId.INFO_SCAN_FTP_USERERR,
            MibId.INFO_SCAN_FTP_PASSERR,
            MibId.INFO_SCAN_FTP_DIRERR,
            MibId.MIB_494_MON_MAIL_DIDNOT_SEND,
            MibId.MIB_160FUNC_TYPE_CNT_4IN1,
            MibId.MIB_160FUNC_TYPE_CNT_BOOKLET,
            MibId.MIB_160FUNC_TYPE_CNT_WATERMARK,
            MibId.MIB_ERROR_HISTORY_HISTORY1_STR,
            MibId.MIB_ERROR_HISTORY_HISTORY2_STR,
            MibId.MIB_ERROR_HISTORY_HISTORY3_STR,
            MibId.MIB_ERROR_HISTORY_HISTORY4_STR,
            MibId.MIB_ERROR_HISTORY_HISTORY5_STR,
            MibId.MIB_ERROR_HISTORY_HISTORY6_STR,
            MibId.MIB_ERROR_HISTORY_HISTORY7_STR,
            MibId.MIB_ERROR_HISTORY_HISTORY8_STR,
            MibId.MIB_ERROR_HISTORY_HISTORY9_STR,
            MibId.MIB_ERROR_HISTORY_HISTORY10_STR,
            MibId.MIB_ERROR_HISTORY_TOTAL1_INT,
            MibId.MIB_ERROR_HISTORY_TOTAL2_INT,
            MibId.MIB_ERROR_HISTORY_TOTAL3_INT,
            MibId.MIB_ERROR_HISTORY_TOTAL4_INT,
            MibId.MIB_ERROR_HISTORY_TOTAL5_INT,
            MibId.MIB_ERROR_HISTORY_TOTAL6_INT,
            MibId.MIB_ERROR_HISTORY_TOTAL7_INT,
            MibId.MIB_ERROR_HISTORY_TOTAL8_INT,
            MibId.MIB_ERROR_HISTORY_TOTAL9_INT,
            MibId.MIB_ERROR_HISTORY_TOTAL10_INT,
            MibId.INFORMATION_COVERAGE,
            MibId.IP_ADDRESS,
            MibId.INFORMATION_COUNTER2,
            MibId.INFO_COVERAGE_DETAIL,
        };

        /// <summary>
        /// The MIBs whose value is binary, handed on in hex for LogMibParser.
        /// </summary>
        private static readonly HashSet<MibId> HexMibIds = new HashSet<MibId>
        {
            MibId.MAC_ADDRESS, MibId.INFORMATION_REPLACE_COUNT, MibId.INFORMATION_REMAINING, MibId.INFORMATION_MAINTENANCE,
            MibId.INFORMATION_JAM_COUNT, MibId.INFORMATION_COUNTER, MibId.INFORMATION_COVERAGE, MibId.INFORMATION_COUNTER2,
            MibId.INFO_COVERAGE_DETAIL,
        };

        /// <summary>
        /// Reads the log MIBs of the device at the address, checks that it is the registered model
        /// and serial, and gives its log values.
        /// </summary>
        public static async Task<DeviceLogScenarioResult> ScenarioNetBroGeneral(string address, string modelName, string serial, CharsetRfc3808 rfc, SnmpConfig cfg)
        {
            // Values are keyed by OID string rather than MibId, in the form ParseLogData reads
            // them.
            var values = new Dictionary<string, string>();
            using (var snmp = new SnmpManagerWrapper(cfg))
            {
                // MIBs are read one at a time in MasterMibIds order, so the first timeout stops
                // the read and no later MIB is asked for.
                foreach (var id in MasterMibIds)
                {
                    var oid = MibUtil.ConvertMibId2Oid(id);
                    var (status, data) = await snmp.Get(address, oid).ConfigureAwait(false);
                    // A status of -1 is a timeout, and it gives back only the Timeout status,
                    // never a partial log.
                    if (status == -1)
                    {
                        Logger.Error(LogCategory.DeviceLog, $"Timeout with address:{address}, oid:{oid}.");
                        return new DeviceLogScenarioResult(DeviceLogScenarioStatus.Timeout);
                    }

                    // Any other error leaves the value out.
                    if (status == 0)
                    {
                        // Binary MIBs keep their hex form, location and contact are decoded with
                        // the device charset (rfc), and the rest are taken as plain strings.
                        values[oid] = HexMibIds.Contains(id) ? data.HexValue
                            : id == MibId.SYS_LOCATION || id == MibId.SYS_CONTACT ? MibUtil.ConvHexToUtfOrOsDefaultEncodeString(data.StringValue, data.HexValue, rfc)
                            : data.StringValue;
                    }
                }
            }

            // Model and serial come from the parsed log, so a device that answers without
            // reporting them has null here and fails the check below.
            var result = DeviceLogAzure.ParseLogData(values);
            result.Response.TryGetValue("sys_modelname", out var model);
            result.Response.TryGetValue("serial_number", out var number);
            // This is an exact ordinal comparison, so a difference in case or whitespace also
            // fails the check.
            if (model != modelName || number != serial)
            {
                Logger.Error(LogCategory.DeviceLog, $"Model {model} / serial {number} at {address} is not the registered {modelName} / {serial}.");
                return new DeviceLogScenarioResult(DeviceLogScenarioStatus.InternalErrorUnknown);
            }

            // An empty CONNECTION_ERROR is set only on a read that reached this point.
            result.Response["CONNECTION_ERROR"] = string.Empty;
            return result;
        }

        /// <summary>
        /// The function type counters, each under its MIB's name.
        /// </summary>
        public static Dictionary<string, string> FuncTypeMib2LogValue(Dictionary<string, string> mibValues) =>
            mibValues.ToDictionary(x => MibUtil.Oid2Id(x.Key).ToString().ToLowerInvariant(), x => x.Value);

        /// <summary>
        /// The scan paper size and error counters and the other counters read, each under its
        /// MIB's name.
        /// </summary>
        public static Dictionary<string, string> PaperSizeMib2Logvalue(Dictionary<string, uint> paperSizeMibValues, Dictionary<string, string> otherMibValues) =>
            paperSizeMibValues.ToDictionary(x => x.Key, x => x.Value.ToString(System.Globalization.CultureInfo.InvariantCulture))
                .Concat(otherMibValues.Where(x => !paperSizeMibValues.ContainsKey(x.Key)))
                .ToDictionary(x => MibUtil.Oid2Id(x.Key).ToString().ToLowerInvariant(), x => x.Value);
    }
}

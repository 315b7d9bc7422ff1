/*
 * Reads a networked printer's consumable levels and identity over SNMP and returns them as a
 * string dictionary of device status. ScenarioNetOtherGeneral walks the Printer-MIB supplies and
 * colorant tables. It turns each supported supply row into a type, colour and level, and writes
 * them into a pre-seeded dictionary through SetDeviceStatusToDic. It then passes the same SNMP
 * wrapper to GetDeviceInfo, which issues one get per identity OID and hands each answer to
 * SetDeviceInfoToDic. A rejected model name or serial there replaces the whole result with an
 * error status.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OtherDeviceDefinitionData;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Snmp;

namespace Umbrella.PF.Control.Notification
{
#pragma warning disable SA1649

    public static class DeviceStatusScenarioNetOtherGeneral
    {
        /// <summary>
        /// Lower-case prefixes that SetPrtMarkerColorantValue matches against the lower-cased
        /// colorant name. A name counts only if it starts with one, so "cyan toner" matches Cyan
        /// but "light cyan" does not.
        /// </summary>
        private const string Cyan = "cyan";
        private const string Magenta = "magenta";
        private const string Yellow = "yellow";
        private const string Black = "black";
        /// <summary>
        /// Colour given to a supply row. Only Cyan, Magenta, Yellow and Black lead to dictionary
        /// keys. Other marks a colorant name that matched no prefix, and Unknown marks a missing
        /// colorant entry or a supply that is not toner or ink.
        /// </summary>
        private enum PrtMarkerColorantValue
        {
            Other,
            Unknown,
            White,
            Red,
            Green,
            Blue,
            Cyan,
            Magenta,
            Yellow,
            Black,
        }

        /// <summary>
        /// Supply type codes compared with each row's prtMarkerSuppliesType value.
        /// CheckSupportPrtMarkerSuppliesType accepts exactly these nine. SetDeviceStatusToDic
        /// groups them into waste box, ink/toner, drum (Opc), developer and fuser keys.
        /// </summary>
        private static class PrtMarkerSuppliesTypeTc
        {
            public const int Toner = 3;
            public const int WasteToner = 4;
            public const int Ink = 5;
            public const int InkCartridge = 6;
            public const int WasteInk = 8;
            public const int Opc = 9;
            public const int Developer = 10;
            public const int Fuser = 15;
            public const int TonerCartridge = 21;
        }

        /// <summary>
        /// Supply-unit codes that SetPrtMarkerSuppliesLevelValue can convert. The first three are
        /// scaled against max capacity, Percent is taken as it stands, and any other unit yields -1
        /// so the row is dropped.
        /// </summary>
        private static class PrtMarkerSuppliesSupplyUnitTc
        {
            public const int Micrometers = 4;
            public const int Impressions = 7;
            public const int TenthsOfMilliliters = 15;
            public const int Percent = 19;
        }

        /// <summary>
        /// Special level values. The Percent branch rejects -1, Unknown and Some, while the
        /// capacity branch rejects every level of -1 or below.
        /// </summary>
        private static class PrtMarkerSuppliesSpecificallyValue
        {
            public const int Other = -1;
            public const int Unknown = -2;
            public const int Some = -3;
        }

        /// <summary>
        /// Per-row result gathered before writing to the dictionary. Type is the supply type code,
        /// Color the classified colorant, and Value the level from SetPrtMarkerSuppliesLevelValue,
        /// which is never -1 once the row is kept.
        /// </summary>
        private class DeviceStatusPrinterMibAnalysisData
        {
            public int Type;
            public string Desc;
            public PrtMarkerColorantValue Color;
            public int Value;
        }

        /// <summary>
        /// Builds the full status dictionary, or a result that carries only an error status.
        /// </summary>
        public static async Task<DeviceStatusScenarioResult> ScenarioNetOtherGeneral(string address, string modelName, string serial, CharsetRfc3808 rfc, SnmpConfig cfg, OtherDeviceDefinitionData definitionData)
        {
            // Both table roots are walked because supply rows and their colorant entries are later
            // joined by matching index suffixes across the merged results.
            MibUtil.MibId[] necessaryRequestMibId =
            {
                MibUtil.MibId.PRTMARKERSUPPLIES_ENTRY,
                MibUtil.MibId.PRTMARKERCOLORANT_ENTRY,
            };
            var necessaryOids = necessaryRequestMibId.Select(MibUtil.ConvertMibId2Oid);
            // Every key starts as null, so a consumable the printer does not report, or reports in
            // an unusable form, stays null in the result. Identity keys such as sys_name and
            // page_count are added later by SetDeviceInfoToDic, and only when their get succeeds.
            var deviceStatus = new Dictionary<string, string>
            {
                { "inktoner_bk_remain", null },
                { "inktoner_c_remain", null },
                { "inktoner_m_remain", null },
                { "inktoner_y_remain", null },
                { "drum_remain", null },
                { "wastebox_remain", null },
                { "fuser_remain", null },
                { "developer_remain", null },
                { "inktoner_bk_devicestatus", null },
                { "inktoner_c_devicestatus", null },
                { "inktoner_m_devicestatus", null },
                { "inktoner_y_devicestatus", null },
                { "drum_devicestatus", null },
                { "wastebox_devicestatus", null },
                { "fuser_devicestatus", null },
                { "developer_devicestatus", null },
                { "consumable_warning_user_repairable_appstatus", null },
                { "consumable_error_user_repairable_appstatus", null },
                { "consumable_warning_requires_service_engineer_appstatus", null },
                { "consumable_error_requires_service_engineer_appstatus", null },
                { "cover_open_appstatus", null },
                { "paper_jams_appstatus", null },
                { "memory_errors_appstatus", null },
                { "paper_input_errors_appstatus", null },
                { "paper_output_errors_appstatus", null },
                { "installation_errors_appstatus", null },
                { "hardware_mechanical_errors_appstatus", null },
                { "miscellaneous_errors_appstatus", null },
            };
            // One wrapper serves both the table walks here and the per-OID gets in GetDeviceInfo.
            var snmpWrapper = new SnmpManagerWrapper(cfg);
            var mibvals = new List<OidData>();
            foreach (var topOid in necessaryOids)
            {
                var response = await snmpWrapper.GetTreeData(address, topOid);
                // A walk that reports -1 is skipped, and the remaining results are merged into one
                // flat list that later lookups search by OID prefix and exact OID.
                if (response.Item1 != -1)
                {
                    mibvals.AddRange(response.Item2);
                }
            }

            // ConnectionError is returned only when both walks yield nothing; one failed walk is
            // tolerated if the other returned rows.
            if (mibvals.Count == 0)
            {
                return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.ConnectionError);
            }

            // Printer-MIB 'prtMarkerSuppliesType'
            var l1 = mibvals.Where(x => x.Oid.IndexOf(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_TYPE), StringComparison.Ordinal) == 0);
            var data = new List<DeviceStatusPrinterMibAnalysisData>();
            // Each type row is one supply. Rows whose type does not parse, or is not a supported
            // code, are skipped before any other column is read.
            foreach (var l in l1)
            {
                if (int.TryParse(l.StringValue, out var type) && CheckSupportPrtMarkerSuppliesType(type))
                {
                    var d = new DeviceStatusPrinterMibAnalysisData
                    {
                        Type = type,
                    };

                    // The part of the row OID after the type column's base OID is the row index.
                    // Appending it to another column's base OID addresses the same supply in that
                    // column: type base plus suffix S maps to description base plus S.
                    int index = MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_TYPE).Length;
                    // A type OID no longer than its base has no index suffix and cannot be joined
                    // to the other columns.
                    if (l.Oid.Length <= index)
                    {
                        continue;
                    }

                    string oid = l.Oid.Substring(index, l.Oid.Length - index);
                    OidData prtMarkerSuppliesDescriptionData = mibvals.Where(x => x.Oid.IndexOf(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_DESCRIPTION), StringComparison.Ordinal) == 0).FirstOrDefault(x => x.Oid == MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_DESCRIPTION) + oid);
                    OidData prtMarkerSuppliesSupplyUnitData = mibvals.Where(x => x.Oid.IndexOf(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_SUPPLYUNIT), StringComparison.Ordinal) == 0).FirstOrDefault(x => x.Oid == MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_SUPPLYUNIT) + oid);
                    OidData prtMarkerSuppliesMaxCapacityData = mibvals.Where(x => x.Oid.IndexOf(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_MAXCAPACITY), StringComparison.Ordinal) == 0).FirstOrDefault(x => x.Oid == MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_MAXCAPACITY) + oid);
                    OidData prtMarkerSuppliesLevelData = mibvals.Where(x => x.Oid.IndexOf(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_LEVEL), StringComparison.Ordinal) == 0).FirstOrDefault(x => x.Oid == MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_LEVEL) + oid);
                    // A row is kept only when description, unit, max capacity and level are all
                    // present for the same index.
                    if (prtMarkerSuppliesDescriptionData == null || prtMarkerSuppliesSupplyUnitData == null || prtMarkerSuppliesMaxCapacityData == null || prtMarkerSuppliesLevelData == null)
                    {
                        continue;
                    }

                    d.Desc = prtMarkerSuppliesDescriptionData.StringValue;
                    d.Value = SetPrtMarkerSuppliesLevelValue(prtMarkerSuppliesSupplyUnitData, prtMarkerSuppliesLevelData, prtMarkerSuppliesMaxCapacityData);
                    // -1 is the sentinel for an unparsable, unknown or unsupported level. Such
                    // supplies are left out, so their dictionary keys stay null.
                    if (d.Value == -1)
                    {
                        continue;
                    }

                    // Only toner and ink supplies need a colour, because SetDeviceStatusToDic
                    // chooses their keys by colour; other types are keyed by type alone.
                    if (d.Type == PrtMarkerSuppliesTypeTc.Toner || d.Type == PrtMarkerSuppliesTypeTc.TonerCartridge || d.Type == PrtMarkerSuppliesTypeTc.Ink || d.Type == PrtMarkerSuppliesTypeTc.InkCartridge)
                    {
                        d.Color = SetPrtMarkerColorantValue(mibvals, oid);
                    }
                    else
                    {
                        d.Color = PrtMarkerColorantValue.Unknown;
                    }

                    // Rows are kept in walk order and applied to the dictionary in that order.
                    // When two supplies map to the same key, for example two black toner rows, the
                    // later row's value wins.
                    data.Add(d);
                }
            }

            // Apply to 'deviceStatus'.
            data.ForEach(x => SetDeviceStatusToDic(deviceStatus, x));

            // Identity checks run only after consumables are collected. A rejected model name or
            // serial discards the collected levels and returns only the error status.
            DeviceStatusScenarioStatus deviceErrorStatus = await GetDeviceInfo(deviceStatus, address, modelName, serial, rfc, snmpWrapper, definitionData);
            if (deviceErrorStatus != DeviceStatusScenarioStatus.Success)
            {
                return new DeviceStatusScenarioResult(deviceErrorStatus);
            }

            return new DeviceStatusScenarioResult(deviceStatus);
        }

        /// <summary>
        /// Converts one supply's level into the value stored as *_remain, or -1 when the unit is
        /// unparsable or unsupported or the level cannot be used. For capacity-based units the
        /// result is level*100/max with integer division: level 350 and max 1000 give 35, and level
        /// 1 and max 3 give 33.
        /// </summary>
        private static int SetPrtMarkerSuppliesLevelValue(OidData prtMarkerSuppliesSupplyUnit, OidData prtMarkerSuppliesLevel, OidData prtMarkerSuppliesMaxCapacity)
        {
            int value = -1;
            if (!int.TryParse(prtMarkerSuppliesSupplyUnit.StringValue, out int prtMarkerSuppliesSupplyUnitVal))
            {
                return value;
            }

            switch (prtMarkerSuppliesSupplyUnitVal)
            {
                // TenthsOfMilliliters (WasteInk)
                case PrtMarkerSuppliesSupplyUnitTc.TenthsOfMilliliters:
                        // fall through
                // Impressions (Opc,Developer,Fuser)
                case PrtMarkerSuppliesSupplyUnitTc.Impressions:
                        // fall through
                // Micrometers (Toner,Ink)
                case PrtMarkerSuppliesSupplyUnitTc.Micrometers:
                    // If either max or level fails to parse, value keeps its initial -1.
                    if (int.TryParse(prtMarkerSuppliesMaxCapacity.StringValue, out int max)
                        && int.TryParse(prtMarkerSuppliesLevel.StringValue, out int val))
                    {
                        // A level of -1 or below (including -2 and -3), or a non-positive max,
                        // means no percentage can be computed. The max check also keeps the
                        // division from running with a zero divisor.
                        if (val <= -1 || max <= 0)
                        {
                            value = -1;
                        }
                        else
                        {
                            value = (val * 100) / max;
                        }
                    }

                    break;

                // Percent (Waste Toner)
                case PrtMarkerSuppliesSupplyUnitTc.Percent:
                    // The level is already a percentage here, so max capacity is not read; a level
                    // of 60 is stored as 60.
                    if (!int.TryParse(prtMarkerSuppliesLevel.StringValue, out value))
                    {
                        value = -1;
                    }

                    // -1 covers both a failed parse and a device-reported -1, while -2 and -3 are
                    // the Unknown and Some markers.
                    if (value == -1 || value == PrtMarkerSuppliesSpecificallyValue.Unknown || value == PrtMarkerSuppliesSpecificallyValue.Some)
                    {
                        value = -1; // out of consideration.
                    }

                    break;
            }

            return value;
        }

        /// <summary>
        /// Looks up the colorant entry for the same row index under the PRTMARKERSUPPLIES_COLORANT
        /// base and classifies it by name prefix after lower-casing. Prefixes are tried in cyan,
        /// magenta, yellow, black order. A missing entry gives Unknown, and a present but unmatched
        /// name gives Other.
        /// </summary>
        private static PrtMarkerColorantValue SetPrtMarkerColorantValue(IEnumerable<OidData> mibvals, string index)
        {
            PrtMarkerColorantValue retVal = PrtMarkerColorantValue.Other;

            OidData prtMarkerColorant = mibvals.Where(x => x.Oid.IndexOf(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_COLORANT), StringComparison.Ordinal) == 0).FirstOrDefault(x => x.Oid == MibUtil.ConvertMibId2Oid(MibUtil.MibId.PRTMARKERSUPPLIES_COLORANT) + index);
            if (prtMarkerColorant == null)
            {
                return PrtMarkerColorantValue.Unknown;
            }

            // Only a prefix counts: "Black" and "black toner" match Black, while "photo black"
            // falls through to Other.
            if (prtMarkerColorant.StringValue.ToLower().IndexOf(Cyan, StringComparison.Ordinal) == 0)
            {
                retVal = PrtMarkerColorantValue.Cyan;
            }
            else if (prtMarkerColorant.StringValue.ToLower().IndexOf(Magenta, StringComparison.Ordinal) == 0)
            {
                retVal = PrtMarkerColorantValue.Magenta;
            }
            else if (prtMarkerColorant.StringValue.ToLower().IndexOf(Yellow, StringComparison.Ordinal) == 0)
            {
                retVal = PrtMarkerColorantValue.Yellow;
            }
            else if (prtMarkerColorant.StringValue.ToLower().IndexOf(Black, StringComparison.Ordinal) == 0)
            {
                retVal = PrtMarkerColorantValue.Black;
            }

            return retVal;
        }

        /// <summary>
        /// Writes one supply's value as an invariant-culture string and sets its device status to
        /// "AppStatus.Stable", always as a pair. Toner or ink rows whose colour is Other or Unknown
        /// change nothing.
        /// </summary>
        private static void SetDeviceStatusToDic(IDictionary<string, string> deviceStatus, DeviceStatusPrinterMibAnalysisData data)
        {
            switch (data.Type)
            {
                // Waste toner and waste ink share the single wastebox pair of keys.
                case PrtMarkerSuppliesTypeTc.WasteToner:
                        // fall through
                case PrtMarkerSuppliesTypeTc.WasteInk:
                    deviceStatus["wastebox_remain"] = data.Value.ToString(CultureInfo.InvariantCulture);
                    deviceStatus["wastebox_devicestatus"] = "AppStatus.Stable";
                    break;

                case PrtMarkerSuppliesTypeTc.Ink:
                        // fall through
                case PrtMarkerSuppliesTypeTc.InkCartridge:
                        // fall through
                case PrtMarkerSuppliesTypeTc.Toner:
                        // fall through
                case PrtMarkerSuppliesTypeTc.TonerCartridge:
                    // The colour picks which of the four ink/toner key pairs receives the value.
                    switch (data.Color)
                    {
                        case PrtMarkerColorantValue.Black:
                            deviceStatus["inktoner_bk_remain"] = data.Value.ToString(CultureInfo.InvariantCulture);
                            deviceStatus["inktoner_bk_devicestatus"] = "AppStatus.Stable";
                            break;

                        case PrtMarkerColorantValue.Cyan:
                            deviceStatus["inktoner_c_remain"] = data.Value.ToString(CultureInfo.InvariantCulture);
                            deviceStatus["inktoner_c_devicestatus"] = "AppStatus.Stable";
                            break;

                        case PrtMarkerColorantValue.Magenta:
                            deviceStatus["inktoner_m_remain"] = data.Value.ToString(CultureInfo.InvariantCulture);
                            deviceStatus["inktoner_m_devicestatus"] = "AppStatus.Stable";
                            break;

                        case PrtMarkerColorantValue.Yellow:
                            deviceStatus["inktoner_y_remain"] = data.Value.ToString(CultureInfo.InvariantCulture);
                            deviceStatus["inktoner_y_devicestatus"] = "AppStatus.Stable";
                            break;
                    }

                    break;

                case PrtMarkerSuppliesTypeTc.Opc:
                    deviceStatus["drum_remain"] = data.Value.ToString(CultureInfo.InvariantCulture);
                    deviceStatus["drum_devicestatus"] = "AppStatus.Stable";
                    break;

                case PrtMarkerSuppliesTypeTc.Developer:
                    deviceStatus["developer_remain"] = data.Value.ToString(CultureInfo.InvariantCulture);
                    deviceStatus["developer_devicestatus"] = "AppStatus.Stable";
                    break;

                case PrtMarkerSuppliesTypeTc.Fuser:
                    deviceStatus["fuser_remain"] = data.Value.ToString(CultureInfo.InvariantCulture);
                    deviceStatus["fuser_devicestatus"] = "AppStatus.Stable";
                    break;
            }
        }

        /// <summary>
        /// Issues one SNMP get per identity OID in the listed order and passes each answer whose
        /// status is 0 to SetDeviceInfoToDic. Other gets are skipped without error and leave their
        /// keys absent. The first rejected answer stops the loop with DeviceErrorResponse, so later
        /// OIDs are not queried.
        /// </summary>
        private static async Task<DeviceStatusScenarioStatus> GetDeviceInfo(IDictionary<string, string> deviceStatus, string address, string modelName, string serial, CharsetRfc3808 rfc, SnmpManagerWrapper snmpWrapper, OtherDeviceDefinitionData definitionData)
        {
            foreach (var oid in new List<MibUtil.MibId>
            {
                MibUtil.MibId.PRINTER_CONSOLE_DISPLAY_BUFFER_TEXT1,
                MibUtil.MibId.PRINTER_CONSOLE_LOCATION,
                MibUtil.MibId.PRINTER_NAME,
                MibUtil.MibId.PRODUCT_NAME,
                MibUtil.MibId.PRODUCT_SERIAL_NUMBER,
                MibUtil.MibId.PRINTER_MARKER_LIFE_COUNT,
                MibUtil.MibId.NETWORK_INTERFACE_ADDRESS,
            }.Select(MibUtil.ConvertMibId2Oid))
            {
                var response = await snmpWrapper.Get(address, oid, 0);
                if (response.Item1 == 0)
                {
                    if (!await SetDeviceInfoToDic(deviceStatus, response.Item2, address, modelName, serial, rfc, snmpWrapper, definitionData))
                    {
                        return DeviceStatusScenarioStatus.DeviceErrorResponse;
                    }
                }
            }

            return DeviceStatusScenarioStatus.Success;
        }

        /// <summary>
        /// Stores one identity value under the key chosen by mapping the answer's OID back to a
        /// MibId. Returns false only for a model-name or serial mismatch. Every other case returns
        /// true, including an OID that matches no case.
        /// </summary>
        private static async Task<bool> SetDeviceInfoToDic(IDictionary<string, string> deviceStatus, OidData mibval, string address, string modelName, string serial, CharsetRfc3808 rfc, SnmpManagerWrapper snmpWrapper, OtherDeviceDefinitionData definitionData)
        {
            switch (MibUtil.Oid2Id(mibval.Oid))
            {
                case MibUtil.MibId.PRINTER_CONSOLE_DISPLAY_BUFFER_TEXT1:
                    // Text matched by MibUtil.PanelStringRegex is removed before the console text
                    // is stored.
                    deviceStatus["status_string"] = MibUtil.PanelStringRegex.Replace(mibval.StringValue, string.Empty);

                    break;

                case MibUtil.MibId.PRINTER_NAME:
                    deviceStatus["sys_name"] = mibval.StringValue;
                    break;

                case MibUtil.MibId.PRODUCT_NAME:
                    // The reported model name must equal modelName exactly, including case. A
                    // mismatch is logged and rejects the device.
                    if (mibval.StringValue != modelName)
                    {
                        Logger.Error(LogCategory.Server, $"Internal error with address:{address},  modelName does not match.in:{modelName},get:{mibval.StringValue}");
                        return false;
                    }

                    deviceStatus["sys_modelname"] = mibval.StringValue;
                    break;

                case MibUtil.MibId.PRINTER_CONSOLE_LOCATION:
                    // Both the string and hex forms are passed with rfc so MibUtil can decode the
                    // location text with the right charset.
                    deviceStatus["sys_location"] = MibUtil.ConvHexToUtfOrOsDefaultEncodeString(mibval.StringValue, mibval.HexValue, rfc);
                    break;

                case MibUtil.MibId.PRINTER_CONSOLE_CONTACT:
                    deviceStatus["sys_contact"] = MibUtil.ConvHexToUtfOrOsDefaultEncodeString(mibval.StringValue, mibval.HexValue, rfc);
                    break;

                case MibUtil.MibId.PRODUCT_SERIAL_NUMBER:
                    // When the standard serial differs from the expected one, the definition's
                    // alternate serial OID is queried if it is set. That get must succeed and
                    // return exactly the expected serial. With no alternate OID set, the mismatch
                    // is not checked further.
                    if (mibval.StringValue != serial)
                    {
                        if (!string.IsNullOrEmpty(definitionData.SerialNumberOid))
                        {
                            var snResponse = await snmpWrapper.Get(address, definitionData.SerialNumberOid, 0);
                            if (snResponse.Item1 != 0 || snResponse.Item2.StringValue != serial)
                            {
                                Logger.Error(LogCategory.Server, $"Internal error with address:{address}. SerialNumber does not match,in:{serial},get:{mibval.StringValue}");
                                return false;
                            }
                        }
                    }

                    // The caller's serial is stored, not the value read from the device.
                    deviceStatus["serial_number"] = serial;
                    break;

                case MibUtil.MibId.PRINTER_MARKER_LIFE_COUNT:
                    deviceStatus["page_count"] = mibval.StringValue;
                    break;

                case MibUtil.MibId.NETWORK_INTERFACE_ADDRESS:
                    // An empty interface address falls back to resolving address through DNS and
                    // taking the first IPv4 result. If there is no IPv4 result, or resolution
                    // throws, an empty string is stored and the scenario carries on.
                    if (!string.IsNullOrEmpty(mibval.StringValue))
                    {
                        deviceStatus["ipaddress"] = mibval.StringValue;
                    }
                    else
                    {
                        try
                        {
                            IPAddress[] addresses = Dns.GetHostAddresses(address);
                            deviceStatus["ipaddress"] = addresses.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
                        }
                        catch (Exception)
                        {
                            deviceStatus["ipaddress"] = string.Empty;
                        }
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// Returns true for each of the nine PrtMarkerSuppliesTypeTc codes and false for any other,
        /// such as 7, so those rows are ignored by the supplies scan.
        /// </summary>
        private static bool CheckSupportPrtMarkerSuppliesType(int typeVal)
        {
            switch (typeVal)
            {
                case PrtMarkerSuppliesTypeTc.Toner:
                    return true;

                case PrtMarkerSuppliesTypeTc.WasteToner:
                    return true;

                case PrtMarkerSuppliesTypeTc.Ink:
                    return true;

                case PrtMarkerSuppliesTypeTc.InkCartridge:
                    return true;

                case PrtMarkerSuppliesTypeTc.WasteInk:
                    return true;

                case PrtMarkerSuppliesTypeTc.Opc:
                    return true;

                case PrtMarkerSuppliesTypeTc.Developer:
                    return true;

                case PrtMarkerSuppliesTypeTc.Fuser:
                    return true;

                case PrtMarkerSuppliesTypeTc.TonerCartridge:
                    return true;
            }

            return false;
        }
    }

#pragma warning restore SA1649
}

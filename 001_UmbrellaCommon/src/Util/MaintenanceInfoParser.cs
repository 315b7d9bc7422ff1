/*
 * Turns one maintenance-info hex string into two property bags: raw per-component status strings
 * and scaled remaining counts. Parse runs ParseStatus first and ParseRemainCount second. Each of
 * those hands the same input to a different LogMibParser converter and reads the resulting map by
 * fixed integer keys. A null map from either converter makes that step, and Parse as a whole,
 * report failure with null results. Missing keys never fail a parse; they leave null in a status
 * field and an empty string in a count field.
 */
using System.Globalization;

namespace Umbrella.Common.Util
{
    /// <summary>
    /// MaintenanceInfo用パーサ
    /// </summary>
    public static class MaintenanceInfoParser
    {
        /// <summary>
        /// MaintenanceInfo用パース関数（成功可否・状態情報・カウンター情報返却）
        /// </summary>
        /// <param name="maintenanceInfoHexString">0x付きの16進数文字列</param>
        public static (bool, InkTonerStatus, InkTonerRemainCount) Parse(string maintenanceInfoHexString)
        {
            (var isStatusParseSuccess, var status) = ParseStatus(maintenanceInfoHexString);
            // If status conversion fails, the count conversion is never attempted, and the caller
            // gets false with both objects null.
            if (!isStatusParseSuccess)
            {
                return (false, null, null);
            }

            (var isRemainCountParseSuccess, var count) = ParseRemainCount(maintenanceInfoHexString);
            // A result is returned only when both steps succeed; a status object already parsed is
            // discarded, not returned alone, when the count step fails.
            if (!isRemainCountParseSuccess)
            {
                return (false, null, null);
            }

            // Both objects come from the same input string, so their fields describe one reading
            // of the device.
            return (true, status, count);
        }

        /// <summary>
        /// MaintenanceInfo（InkToner系のみ）用パース関数（成功可否・値）
        /// </summary>
        /// <param name="maintenanceInfoHexString">0x付きの16進数文字列</param>
        public static (bool, InkTonerStatus) ParseStatus(string maintenanceInfoHexString)
        {
            // The converter returns a map keyed by integer position, and a null map is the only
            // failure signal checked here.
            var hexAry = LogMibParser.ConvLikeMaintenanceInfo(maintenanceInfoHexString);

            // An empty but non-null map still counts as success and produces an object whose
            // fields are all null.
            if (hexAry == null)
            {
                return (false, null);
            }

            // Each field copies the raw string at its key without any conversion, and is null when
            // the key is absent. The keys do not follow field order (the per-color drums sit at
            // 127, 118, 119 and 120, and the first three paper-feed kits at 53 to 55), so check
            // each pair by hand when adding or moving one.
            var toner = new InkTonerStatus
            {
                InkTonerBkDeviceStatus = hexAry.ContainsKey(49) ? hexAry[49] : null,
                InkTonerCDeviceStatus = hexAry.ContainsKey(50) ? hexAry[50] : null,
                InkTonerMDeviceStatus = hexAry.ContainsKey(51) ? hexAry[51] : null,
                InkTonerYDeviceStatus = hexAry.ContainsKey(52) ? hexAry[52] : null,
                DrumDeviceStatus = hexAry.ContainsKey(99) ? hexAry[99] : null,
                DrumBkDeviceStatus = hexAry.ContainsKey(127) ? hexAry[127] : null,
                DrumCDeviceStatus = hexAry.ContainsKey(118) ? hexAry[118] : null,
                DrumMDeviceStatus = hexAry.ContainsKey(119) ? hexAry[119] : null,
                DrumYDeviceStatus = hexAry.ContainsKey(120) ? hexAry[120] : null,
                BeltDeviceStatus = hexAry.ContainsKey(104) ? hexAry[104] : null,
                WasteBoxDeviceStatus = hexAry.ContainsKey(85) ? hexAry[85] : null,
                FuserDeviceStatus = hexAry.ContainsKey(84) ? hexAry[84] : null,
                LaserDeviceStatus = hexAry.ContainsKey(103) ? hexAry[103] : null,
                Pfkit1DeviceStatus = hexAry.ContainsKey(53) ? hexAry[53] : null,
                Pfkit2DeviceStatus = hexAry.ContainsKey(54) ? hexAry[54] : null,
                Pfkit3DeviceStatus = hexAry.ContainsKey(55) ? hexAry[55] : null,
                Pfkit4DeviceStatus = hexAry.ContainsKey(100) ? hexAry[100] : null,
                Pfkit5DeviceStatus = hexAry.ContainsKey(145) ? hexAry[145] : null,
                PfkitmpDeviceStatus = hexAry.ContainsKey(102) ? hexAry[102] : null,
            };

            // Success here means only that conversion produced a map; any number of fields may
            // still be null.
            return (true, toner);
        }

        /// <summary>
        /// InkToner系のカウンタのパース関数（成功可否・値）
        /// </summary>
        /// <param name="maintenanceInfoHexString">0x付きの16進数文字列</param>
        public static (bool, InkTonerRemainCount) ParseRemainCount(string maintenanceInfoHexString)
        {
            // This is a different converter from the status path, so the same input string can
            // succeed in one step and fail in the other.
            var hexAry = LogMibParser.ConvLikeInfoCounter(maintenanceInfoHexString);

            if (hexAry == null)
            {
                return (false, null);
            }

            // One scratch variable serves every initializer below; each expression reads it only
            // right after its own TryParse has written it, so the sharing carries no value between
            // fields.
            decimal num;
            // Each count is parsed as a decimal under the current culture's number rules,
            // multiplied by 0.01, and written back with invariant-culture formatting. For example,
            // "8753" becomes 87.53 and is stored as "87.53". A missing key, or text that does not
            // parse as a decimal, gives an empty string rather than null, unlike the status
            // fields. Because input parsing follows the current culture while output is invariant,
            // a separator in the raw text is read according to the machine's settings.
            var converted = new InkTonerRemainCount
            {
                InkTonerBkRemain = hexAry.ContainsKey(111) ? (decimal.TryParse(hexAry[111], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                InkTonerCRemain = hexAry.ContainsKey(112) ? (decimal.TryParse(hexAry[112], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                InkTonerMRemain = hexAry.ContainsKey(113) ? (decimal.TryParse(hexAry[113], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                InkTonerYRemain = hexAry.ContainsKey(114) ? (decimal.TryParse(hexAry[114], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                DrumRemain = hexAry.ContainsKey(65) ? (decimal.TryParse(hexAry[65], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                DrumBkRemain = hexAry.ContainsKey(128) ? (decimal.TryParse(hexAry[128], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                DrumCRemain = hexAry.ContainsKey(121) ? (decimal.TryParse(hexAry[121], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                DrumMRemain = hexAry.ContainsKey(122) ? (decimal.TryParse(hexAry[122], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                DrumYRemain = hexAry.ContainsKey(123) ? (decimal.TryParse(hexAry[123], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                BeltRemain = hexAry.ContainsKey(105) ? (decimal.TryParse(hexAry[105], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                WasteBoxRemain = hexAry.ContainsKey(133) ? (decimal.TryParse(hexAry[133], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                FuserRemain = hexAry.ContainsKey(106) ? (decimal.TryParse(hexAry[106], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                LaserRemain = hexAry.ContainsKey(107) ? (decimal.TryParse(hexAry[107], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                Pfkit1Remain = hexAry.ContainsKey(109) ? (decimal.TryParse(hexAry[109], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                Pfkit2Remain = hexAry.ContainsKey(110) ? (decimal.TryParse(hexAry[110], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                Pfkit3Remain = hexAry.ContainsKey(124) ? (decimal.TryParse(hexAry[124], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                Pfkit4Remain = hexAry.ContainsKey(125) ? (decimal.TryParse(hexAry[125], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                Pfkit5Remain = hexAry.ContainsKey(144) ? (decimal.TryParse(hexAry[144], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
                PfkitmpRemain = hexAry.ContainsKey(108) ? (decimal.TryParse(hexAry[108], out num) ? (num * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty) : string.Empty,
            };

            // This returns true even when every field ended up empty, since only a null map counts
            // as failure.
            return (true, converted);
        }

    }

    /// <summary>
    /// Holds the count results, one string per component, filled only by ParseRemainCount. An empty
    /// string means the key was missing or its text could not be parsed as a decimal.
    /// </summary>
    public class InkTonerRemainCount
    {
        /// <summary>
        /// Set from key 111, holding that key's value scaled by 0.01.
        /// </summary>
        public string InkTonerBkRemain { get; set; }
        public string InkTonerCRemain { get; set; }
        public string InkTonerMRemain { get; set; }
        public string InkTonerYRemain { get; set; }
        public string DrumRemain { get; set; }
        public string DrumBkRemain { get; set; }
        public string DrumCRemain { get; set; }
        public string DrumMRemain { get; set; }
        public string DrumYRemain { get; set; }
        public string BeltRemain { get; set; }
        public string WasteBoxRemain { get; set; }
        public string FuserRemain { get; set; }
        public string LaserRemain { get; set; }
        public string Pfkit1Remain { get; set; }
        public string Pfkit2Remain { get; set; }
        public string Pfkit3Remain { get; set; }
        public string Pfkit4Remain { get; set; }
        public string Pfkit5Remain { get; set; }
        public string PfkitmpRemain { get; set; }
    }

    /// <summary>
    /// Holds the status results, filled only by ParseStatus with the raw value found at each key.
    /// Null means the key was absent from the converted map.
    /// </summary>
    public class InkTonerStatus
    {
        /// <summary>
        /// Set from key 49 and kept exactly as the converter produced it.
        /// </summary>
        public string InkTonerBkDeviceStatus { get; set; }
        public string InkTonerCDeviceStatus { get; set; }
        public string InkTonerMDeviceStatus { get; set; }
        public string InkTonerYDeviceStatus { get; set; }
        public string DrumDeviceStatus { get; set; }
        public string DrumBkDeviceStatus { get; set; }
        public string DrumCDeviceStatus { get; set; }
        public string DrumMDeviceStatus { get; set; }
        public string DrumYDeviceStatus { get; set; }
        public string BeltDeviceStatus { get; set; }
        public string WasteBoxDeviceStatus { get; set; }
        public string FuserDeviceStatus { get; set; }
        public string LaserDeviceStatus { get; set; }
        public string Pfkit1DeviceStatus { get; set; }
        public string Pfkit2DeviceStatus { get; set; }
        public string Pfkit3DeviceStatus { get; set; }
        public string Pfkit4DeviceStatus { get; set; }
        public string Pfkit5DeviceStatus { get; set; }
        public string PfkitmpDeviceStatus { get; set; }
    }
}

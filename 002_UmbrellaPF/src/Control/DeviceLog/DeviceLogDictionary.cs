/*
 * Turns raw device readings into flat log dictionaries keyed by fixed log field names. Three
 * lookup tables map numeric codes for scan type, paper size and print function to field names.
 * Most converters take an index-keyed dictionary of values read from the device and copy selected
 * indices into named fields. ScanMib2LogValue instead walks OID-keyed SNMP results and pairs each
 * selector value with the counters that come after it. DicAdd merges one converter's output into
 * another, so a caller can build one log dictionary from several converters.
 */
using CsvHelper;
using System.Collections.Generic;
using UC = Umbrella.Common;
using System.Net.Sockets;
using System.Management;

namespace Umbrella.PF.Control.DeviceLog
{
    /// <summary>
    /// Callers use the tables and methods directly, with no instance. Each table is filled by
    /// initializer calls to Add, so a repeated code would throw while the type initializes and
    /// would make every member of the class fail. Check that a code is absent before adding it.
    /// InfoMaintenance2Log passes drum counts through unchanged but parses each toner reading as a
    /// decimal and multiplies it by 0.01: "4550" gives 45.50, written with an invariant '.'
    /// separator. A missing index or text that does not parse gives an empty string.
    /// </summary>
    public static class DeviceLogDictionary
    {
        // SCAN mib -> log 値変換用辞書 
        internal static readonly Dictionary<uint, string> ScanInt2String = new Dictionary<uint, string>()
        {
            {1,"total_pages_scanned_adf_1_sided" },
            {2,"total_pages_scanned_flatbed" },
            {3,"total_pages_scanned_adf_2_sided" },
            {4,"total_pages_scanned" }
        };
        // PaperSize -> Log 値変換辞書
        public static readonly Dictionary<uint, string> PaperSizeInt2String = new Dictionary<uint, string>() {
            { 25,"print_page_count_a5_a5l" },
            { 898,"print_page_count_a4_letter" },
            { 899,"print_page_count_b5_exe" },
            { 909,"print_page_count_legal_folio" },
            { 900,"print_page_count_envelopes" },
            { 999,"print_page_count_others" },
            { 700,"print_page_count_a3_ledger_mono" },
            { 701,"print_page_count_a3_ledger_color" },
            { 702,"print_page_count_other_size_mono" },
            { 703,"print_page_count_other_size_color" },
            { 1,"print_page_count_executive" },
            { 2,"print_page_count_letter" },
            { 3,"print_page_count_legal" },
            { 24,"print_page_count_a6" },
            { 26,"print_page_count_a4" },
            { 27,"print_page_count_a3iso" },
            { 45,"print_page_count_b5jis" },
            { 46,"print_page_count_b4jis" },
            { 80,"print_page_count_monarch" },
            { 81,"print_page_count_com10" },
            { 90,"print_page_count_dl" },
            { 91,"print_page_count_c5" },
            { 99,"print_page_count_b6" },
            { 100,"print_page_count_b5" },
            { 704,"print_page_count_a4lettermono" },
            { 705,"print_page_count_a4lettercolor" },
            { 706,"print_page_count_a5b5" },
            { 707,"print_page_count_a5b5mono" },
            { 708,"print_page_count_a5b5color" },
            { 709,"print_page_count_legalb4" },
            { 710,"print_page_count_legalb4mono" },
            { 711,"print_page_count_legalb4color" },
            { 712,"print_page_count_4x6postcardmono" },
            { 713,"print_page_count_4x6postcardcolor" },
            { 890,"print_page_count_ledger" },
            { 891,"print_page_count_a3plus" },
            { 892,"print_page_count_lettershortedge" },
            { 893,"print_page_count_a4shortedge" },
            { 894,"print_page_count_a4long" },
            { 895,"print_page_count_executiveshortedge" },
            { 896,"print_page_count_b5isoshortedge" },
            { 897,"print_page_count_custom" },
            { 901,"print_page_count_dll" },
            { 902,"print_page_count_postcard" },
            { 903,"print_page_count_folio" },
            { 904,"print_page_count_organaizerj" },
            { 905,"print_page_count_organaizerk" },
            { 906,"print_page_count_organaizerl" },
            { 907,"print_page_count_organaizerm" },
            { 908,"print_page_count_userdefined" },
            { 910,"print_page_count_b6a5a6" },
            { 911,"print_page_count_detect_sensor" },
            { 912,"print_page_count_a3ledger" },
            { 913,"print_page_count_4x6postcard" },
            { 920,"print_page_count_3x5inches" },
            { 921,"print_page_count_envelopesy4" },
            { 922,"print_page_count_largestenvelopes" },
            { 923,"print_page_count_a5l" },
            { 924,"print_page_count_b6jis" },
            { 925,"print_page_count_16k195x270" },
            { 926,"print_page_count_16k184x260" },
            { 927,"print_page_count_16k197x273" },
            { 928,"print_page_count_4x6" },
            { 929,"print_page_count_a3" },
            { 930,"print_page_count_photol" },
            { 931,"print_page_count_photo2l" },
            { 932,"print_page_count_a4short" },
            { 933,"print_page_count_a5true" },
            { 934,"print_page_count_oufukuhagaki" },
            { 935,"print_page_count_kakukei_2" },
            { 936,"print_page_count_tyoukei_4" },
            { 937,"print_page_count_youkei_2" },
            { 938,"print_page_count_index" },
            { 939,"print_page_count_jenvchou3" },
            { 940,"print_page_count_jenvchou4" },
            { 941,"print_page_count_mexicanlegal" },
            { 942,"print_page_count_indialegal" },
            { 998,"print_page_count_unsupported" },
            { 1000,"print_page_count_nocasette" },
            { 1001,"print_page_count_auto" },
        };
        // 印刷方式取得用辞書
        internal static readonly Dictionary<uint, string> FuncTypeInt2String = new Dictionary<uint, string>() {
                { 1,"total_pages_printed_pc_print" },
                { 2,"total_pages_printed_fax" },
                { 3,"total_pages_printed_copy" },
                { 4,"total_pages_printed_color_copy" },
                { 5,"total_pages_printed_color_pc_print" },
                { 6,"total_pages_printed_color_fax" },
                { 7,"total_pages_printed_mono_pc_print" },
                { 8,"total_pages_printed_mono_fax" },
                { 9,"total_pages_printed_mono_copy" },
                { 10,"total_pages_printed_media" },
                { 11,"total_pages_printed_2_sided_pc_print" },
                { 12,"total_pages_printed_2_sided_copy" },
                { 13,"total_pages_printed_2_sided_fax" },
                { 14,"total_pages_printed_mono_2_sided_pc_print" },
                { 15,"total_pages_printed_color_2_sided_pc_print" },
                { 16,"total_pages_printed_mono_2_sided_copy" },
                { 17,"total_pages_printed_color_2_sided_copy" },
                { 91,"total_pages_printed_other_print" },
                { 92,"total_pages_printed_mono_other_print" },
                { 93,"total_pages_printed_color_other_print" },
                { 94,"total_pages_printed_2_sided_other_print" },
                { 95,"total_pages_printed_mono_2_sided_other_print" },
                { 96,"total_pages_printed_color_2_sided_other_print" },
            };
        // 辞書の内容を上書き追加
        public static Dictionary<string, string> DicAdd(Dictionary<string, string> src, Dictionary<string, string> add)
        {
            // Copies each entry of add into src. A key present in both ends up with the value from
            // add, and keys found only in src are kept.
            foreach (var elem in add)
            {
                // The indexer overwrites an existing key, where Add would throw on it.
                src[elem.Key] = elem.Value;
            }
            // Returns the same src instance that was changed, not a copy, so the caller's
            // dictionary is modified and the result can be passed straight into another DicAdd
            // call.
            return src;
        }
        // ScanMIBを辞書形式で取得
        public static Dictionary<string, string> ScanMib2LogValue(Dictionary<string, string> mibdata)
        {
            // These selectors are read from the NGTS_ entries. Each stays 0 until its entry is
            // seen, and uint.TryParse also leaves 0 when the text is not a non-negative whole
            // number, so a zero selector means the matching counter is dropped.
            uint size = 0, sr = 0, radf = 0, total = 0;
            // Only counters whose selector was set are added, so an empty mibdata gives an empty
            // dictionary.
            var ret = new Dictionary<string, string>();
            // Each counter is paired with the selector value current when it is reached. The
            // pairing therefore depends on mibdata enumerating every NGTS_ entry before its
            // counter entry. A selector that arrives later, or a second NGTS_ entry of the same
            // kind, only affects counters after it.
            foreach (var log in mibdata)
            {
                // Oid2Id classifies the OID key, and entries that match none of the eight cases
                // are ignored.
                switch (UC.Util.MibUtil.Oid2Id(log.Key))
                {
                    // Example: with NGTS_SIZE "3" read first, a later NGT_PPS value "120" is
                    // stored as total_pages_scanned_adf_2_sided = "120".
                    case UC.Util.MibUtil.MibId.NGTS_SIZE:
                        uint.TryParse(log.Value, out size);
                        break;
                    case UC.Util.MibUtil.MibId.NGTS_SR:
                        uint.TryParse(log.Value, out sr);
                        break;
                    case UC.Util.MibUtil.MibId.NGTS_RADF:
                        uint.TryParse(log.Value, out radf);
                        break;
                    case UC.Util.MibUtil.MibId.NGTS_TOTAL:
                        uint.TryParse(log.Value, out total);
                        break;
                    // The four counter cases differ only in which selector they read. If two
                    // counters' selectors name the same field, the later value replaces the
                    // earlier one.
                    case UC.Util.MibUtil.MibId.NGT_PPS:
                        if (size != 0)
                        {
                            var tmp = ScanInt2String.ContainsKey(size) ? ScanInt2String[size] : string.Empty;
                            ret[tmp] = log.Value;
                        }
                        break;
                    case UC.Util.MibUtil.MibId.NGT_SCAN_SR:
                        if (sr != 0)
                        {
                            var tmp = ScanInt2String.ContainsKey(sr) ? ScanInt2String[sr] : string.Empty;
                            ret[tmp] = log.Value;
                        }
                        break;
                    case UC.Util.MibUtil.MibId.NGT_RADF:
                        if (radf != 0)
                        {
                            var tmp = ScanInt2String.ContainsKey(radf) ? ScanInt2String[radf] : string.Empty;
                            ret[tmp] = log.Value;
                        }
                        break;
                    case UC.Util.MibUtil.MibId.NGT_TOTAL:
                        if (total != 0)
                        {
                            var tmp = ScanInt2String.ContainsKey(total) ? ScanInt2String[total] : string.Empty;
                            ret[tmp] = log.Value;
                        }
                        break;
                }
            }
            // Keys are field names from ScanInt2String, and values are the counter texts exactly
            // as read, not parsed.
            return ret;
        }
        // JamCount -> LogInformation変換
        public static Dictionary<string, string> JamCount2Log(Dictionary<int, string> tmp)
        {
            // Every jam field is always present, and a missing source index gives an empty string
            // instead of leaving the field out. Only the listed indices are read; they jump from 5
            // to 33 and from 53 to 161, and any other entry of tmp is ignored.
            return new Dictionary<string, string>{
                { "jam_mp_tray", tmp.ContainsKey(0) ? tmp[0] : string.Empty },
                { "jam_tray1", tmp.ContainsKey(1) ? tmp[1] : string.Empty },
                { "jam_tray2", tmp.ContainsKey(2) ? tmp[2] : string.Empty },
                { "jam_tray3", tmp.ContainsKey(3) ? tmp[3] : string.Empty },
                { "jam_tray4", tmp.ContainsKey(4) ? tmp[4] : string.Empty },
                { "jam_tray5", tmp.ContainsKey(5) ? tmp[5] : string.Empty },
                { "jam_inside", tmp.ContainsKey(33) ? tmp[33] : string.Empty },
                { "jam_rear", tmp.ContainsKey(34) ? tmp[34] : string.Empty },
                { "jam_duplex", tmp.ContainsKey(35) ? tmp[35] : string.Empty },
                { "jam_mailbox", tmp.ContainsKey(36) ? tmp[36] : string.Empty },
                { "jam_adf", tmp.ContainsKey(37) ? tmp[37] : string.Empty },
                { "jam_adrdx", tmp.ContainsKey(38) ? tmp[38] : string.Empty },
                { "jam_mx_rear_cover", tmp.ContainsKey(48) ? tmp[48] : string.Empty },
                { "jam_mx1", tmp.ContainsKey(49) ? tmp[49] : string.Empty },
                { "jam_mx2", tmp.ContainsKey(50) ? tmp[50] : string.Empty },
                { "jam_mx3", tmp.ContainsKey(51) ? tmp[51] : string.Empty },
                { "jam_mx4", tmp.ContainsKey(52) ? tmp[52] : string.Empty },
                { "jam_sf", tmp.ContainsKey(53) ? tmp[53] : string.Empty },
                { "jam_total", tmp.ContainsKey(161) ? tmp[161] : string.Empty }
            };
        }
        // ReplaceCount -> LogInformation変換
        public static Dictionary<string, string> ReplaceCount2Log(Dictionary<int, string> tmp)
        {
            // Follows the same pattern as JamCount2Log for a separate input dictionary, so index
            // 161 means toner cyan here and jam total there. Index order does not follow field
            // order (65 comes after 160 to 163), so place a new field by its source index, not by
            // position.
            return new Dictionary<string, string>{
                { "replace_toner_black", tmp.ContainsKey(160) ? tmp[160] : string.Empty },
                { "replace_toner_cyan", tmp.ContainsKey(161) ? tmp[161] : string.Empty },
                { "replace_toner_magenta", tmp.ContainsKey(162) ? tmp[162] : string.Empty },
                { "replace_toner_yellow", tmp.ContainsKey(163) ? tmp[163] : string.Empty },
                { "replace_drum", tmp.ContainsKey(65) ? tmp[65] : string.Empty },
                { "replace_drumunit", tmp.ContainsKey(130) ? tmp[130] : string.Empty },
                { "replace_drumunit_cyan", tmp.ContainsKey(164) ? tmp[164] : string.Empty },
                { "replace_drumunit_magenta", tmp.ContainsKey(165) ? tmp[165] : string.Empty },
                { "replace_drumunit_yellow", tmp.ContainsKey(166) ? tmp[166] : string.Empty },
                { "replace_drumunit_black", tmp.ContainsKey(167) ? tmp[167] : string.Empty },
                { "replace_wastetonerbox", tmp.ContainsKey(135) ? tmp[135] : string.Empty },
                { "replace_beltunit", tmp.ContainsKey(136) ? tmp[136] : string.Empty },
                { "replace_laserunit", tmp.ContainsKey(137) ? tmp[137] : string.Empty },
                { "replace_pickup_roller", tmp.ContainsKey(193) ? tmp[193] : string.Empty },
                { "replace_separation_pad", tmp.ContainsKey(194) ? tmp[194] : string.Empty },
                { "replace_reverse_roller", tmp.ContainsKey(195) ? tmp[195] : string.Empty },
                { "replace_fuserunit", tmp.ContainsKey(115) ? tmp[115] : string.Empty },
                { "replace_pfkit1", tmp.ContainsKey(119) ? tmp[119] : string.Empty },
                { "replace_pfkit2", tmp.ContainsKey(120) ? tmp[120] : string.Empty },
                { "replace_pfkit3", tmp.ContainsKey(121) ? tmp[121] : string.Empty },
                { "replace_pfkit4", tmp.ContainsKey(132) ? tmp[132] : string.Empty },
                { "replace_pfkit5", tmp.ContainsKey(144) ? tmp[144] : string.Empty },
                { "replace_pfkitmp", tmp.ContainsKey(134) ? tmp[134] : string.Empty },
                { "replace_staple_cartridge", tmp.ContainsKey(197) ? tmp[197] : string.Empty }
            };
        }
        // Remaining -> LogInformation
        public static Dictionary<string, string> Remaining2Log(Dictionary<int, string> tmp)
        {
            // Uses the same source indices as the matching replace_ fields in ReplaceCount2Log,
            // without the toner and staple indices. Every field is always present and is empty
            // when its index is missing.
            return new Dictionary<string, string>{
                {"remain_drum",     tmp.ContainsKey(65)  ? tmp[65]  : string.Empty },
                { "remain_drumunit", tmp.ContainsKey(130)  ? tmp[130]  : string.Empty },
                { "remain_drumunit_cyan", tmp.ContainsKey(164)  ? tmp[164]  : string.Empty },
                { "remain_drumunit_magenta", tmp.ContainsKey(165)  ? tmp[165]  : string.Empty },
                { "remain_drumunit_yellow", tmp.ContainsKey(166)  ? tmp[166]  : string.Empty },
                { "remain_drumunit_black", tmp.ContainsKey(167)  ? tmp[167]  : string.Empty },
                { "remain_wastetonerbox",       tmp.ContainsKey(135) ? tmp[135] : string.Empty },
                { "remain_beltunit",   tmp.ContainsKey(136) ? tmp[136] : string.Empty },
                { "remain_Laserunit",    tmp.ContainsKey(137) ? tmp[137] : string.Empty },
                { "remain_pickup_roller",      tmp.ContainsKey(193) ? tmp[193] : string.Empty },
                { "remain_separation_pad",      tmp.ContainsKey(194) ? tmp[194] : string.Empty },
                { "remain_reverse_roller",      tmp.ContainsKey(195) ? tmp[195] : string.Empty },
                { "remain_fuserunit",   tmp.ContainsKey(115)  ? tmp[115]  : string.Empty },
                { "remain_pfkit1", tmp.ContainsKey(119)  ? tmp[119]  : string.Empty },
                { "remain_pfkit2", tmp.ContainsKey(120)  ? tmp[120]  : string.Empty },
                { "remain_pfkit3", tmp.ContainsKey(121)  ? tmp[121]  : string.Empty },
                { "remain_pfkit4", tmp.ContainsKey(132)  ? tmp[132]  : string.Empty },
                { "remain_pfkit5", tmp.ContainsKey(144)  ? tmp[144]  : string.Empty },
                { "remain_pfkitmp",   tmp.ContainsKey(134)  ? tmp[134]  : string.Empty }
            };
        }
        // CounterMaintenance -> LogInformation
        public static Dictionary<string, string> InfoMaintenance2Log(Dictionary<int, string> tmp)
        {
            // 分母の１００固定。
            // 小数点以下二桁にセンサーの取得値をセットして使用する。
            return new Dictionary<string, string>{
                {"drum_count",     tmp.ContainsKey(17) ?  tmp[17] : string.Empty },
                { "drum_count_bk", tmp.ContainsKey(126) ?  tmp[126] : string.Empty },
                { "drum_count_c", tmp.ContainsKey(115) ?  tmp[115] : string.Empty },
                { "drum_count_m", tmp.ContainsKey(116) ?  tmp[116] : string.Empty },
                { "drum_count_y", tmp.ContainsKey(117) ?  tmp[117] : string.Empty },
                { "remain_toner_black", tmp.ContainsKey(111) ?decimal.TryParse(tmp[111], out var dec1) ?  (dec1*0.01M).ToString("G0", System.Globalization.CultureInfo.InvariantCulture) : string.Empty : string.Empty },
                { "remain_toner_cyan", tmp.ContainsKey(112) ?decimal.TryParse(tmp[112], out var dec2) ? (dec2*0.01M).ToString("G0", System.Globalization.CultureInfo.InvariantCulture) : string.Empty : string.Empty },
                { "remain_toner_magenta", tmp.ContainsKey(113) ?decimal.TryParse(tmp[113], out var dec3) ? (dec3 * 0.01M).ToString("G0", System.Globalization.CultureInfo.InvariantCulture) : string.Empty : string.Empty },
                { "remain_toner_Yellow", tmp.ContainsKey(114) ?decimal.TryParse(tmp[114], out var dec4) ? (dec4 * 0.01M).ToString("G0", System.Globalization.CultureInfo.InvariantCulture) : string.Empty : string.Empty }
            };
        }
        // counter information -> LogInformation
        public static Dictionary<string, string> InfoCounter2Log(Dictionary<int, string> tmp, bool isUsb)
        {
            // Built with indexer assignments instead of an initializer, so page_count can be left
            // out conditionally.
            var ret = new Dictionary<string, string>();
            // page_count is read from index 0 only when isUsb is true. Otherwise the key is absent
            // altogether, unlike the other fields, which are present with an empty string when
            // their index is missing.
            if (isUsb)
            {
                ret["page_count"] = tmp.ContainsKey(0) ? tmp[0] : string.Empty;
            }
            // Every field from here on is always written, and is empty when tmp lacks its index.
            ret["mono_page_count"] = tmp.ContainsKey(1) ? tmp[1] : string.Empty;
            ret["color_page_count"] = tmp.ContainsKey(2) ? tmp[2] : string.Empty;
            ret["total_duplex_print_count"] = tmp.ContainsKey(6) ? tmp[6] : string.Empty;
            ret["imagecount_black"] = tmp.ContainsKey(18) ? tmp[18] : string.Empty;
            ret["imagecount_cyan"] = tmp.ContainsKey(19) ? tmp[19] : string.Empty;
            ret["imagecount_magenta"] = tmp.ContainsKey(20) ? tmp[20] : string.Empty;
            ret["imagecount_yellow"] = tmp.ContainsKey(21) ? tmp[21] : string.Empty;
            ret["imagecount_total"] = tmp.ContainsKey(22) ? tmp[22] : string.Empty;
            ret["imagecount_ofthisdrum"] = tmp.ContainsKey(33) ? tmp[33] : string.Empty;
            // Mixed-case keys such as PrintLength and Halfcutcount are used as they stand, and
            // dictionary lookups on them are case-sensitive.
            ret["PrintLength"] = tmp.ContainsKey(96) ? tmp[96] : string.Empty;
            ret["cutcount"] = tmp.ContainsKey(208) ? tmp[208] : string.Empty;
            ret["Halfcutcount"] = tmp.ContainsKey(209) ? tmp[209] : string.Empty;
            ret["full_cutcount"] = tmp.ContainsKey(210) ? tmp[210] : string.Empty;
            return ret;
        }
        //CounterCoverage2 -> LogInformation変換
        public static Dictionary<string, string> Coverage2Log(Dictionary<int, string> tmp)
        {
            // Maps indices 0 to 3 to coverage per colour in the order black, cyan, magenta,
            // yellow, and all four fields are always present.
            return new Dictionary<string, string>
            {
                { "coverage_black", tmp.ContainsKey(0) ? tmp[0] : string.Empty },
                { "coverage_cyan", tmp.ContainsKey(1) ? tmp[1] : string.Empty },
                { "coverage_magenta", tmp.ContainsKey(2) ? tmp[2] : string.Empty },
                { "coverage_yellow", tmp.ContainsKey(3) ? tmp[3] : string.Empty }
            };
        }
        //CounterFinishing2 -> LogInformation変換
        public static Dictionary<string, string> FinishingCount2Log(Dictionary<int, string> tmp)
        {
            // Only indices 0 and 1 are read, and both fields are always present, empty when
            // missing.
            return new Dictionary<string, string>
            {
                { "finishing_count_staple", tmp.ContainsKey(0) ? tmp[0] : string.Empty },
                { "finishing_count_offset", tmp.ContainsKey(1) ? tmp[1] : string.Empty }
            };
        }
        
        //CounterCoverage2, CounterCoverage3 -> LogInformation変換
        public static Dictionary<string, string> CoverageDetail2Log(Dictionary<int, string> tmp)
        {
            // Reads indices 0 to 15 as four groups of four, each in black, cyan, magenta, yellow
            // order: current 0–3, total 4–7, latest 8–11, previous 12–15. The index is group × 4 +
            // colour, so magenta total is 1 × 4 + 2 = 6. The first four fields use the same
            // indices as Coverage2Log, under _current names.
            return new Dictionary<string, string>
            {
                { "coverage_black_current"      , tmp.ContainsKey(0) ? tmp[0] : string.Empty },
                { "coverage_cyan_current"       , tmp.ContainsKey(1) ? tmp[1] : string.Empty },
                { "coverage_magenta_current"    , tmp.ContainsKey(2) ? tmp[2] : string.Empty },
                { "coverage_yellow_current"     , tmp.ContainsKey(3) ? tmp[3] : string.Empty },
                { "coverage_black_total"        , tmp.ContainsKey(4) ? tmp[4] : string.Empty },
                { "coverage_cyan_total"         , tmp.ContainsKey(5) ? tmp[5] : string.Empty },
                { "coverage_magenta_total"      , tmp.ContainsKey(6) ? tmp[6] : string.Empty },
                { "coverage_yellow_total"       , tmp.ContainsKey(7) ? tmp[7] : string.Empty },
                { "coverage_black_latest"       , tmp.ContainsKey(8) ? tmp[8] : string.Empty },
                { "coverage_cyan_latest"        , tmp.ContainsKey(9) ? tmp[9] : string.Empty },
                { "coverage_magenta_latest"     , tmp.ContainsKey(10) ? tmp[10] : string.Empty },
                { "coverage_yellow_latest"      , tmp.ContainsKey(11) ? tmp[11] : string.Empty },
                { "coverage_black_previous"     , tmp.ContainsKey(12) ? tmp[12] : string.Empty },
                { "coverage_cyan_previous"      , tmp.ContainsKey(13) ? tmp[13] : string.Empty },
                { "coverage_magenta_previous"   , tmp.ContainsKey(14) ? tmp[14] : string.Empty },
                { "coverage_yellow_previous"    , tmp.ContainsKey(15) ? tmp[15] : string.Empty }
            };
        }

    }
}

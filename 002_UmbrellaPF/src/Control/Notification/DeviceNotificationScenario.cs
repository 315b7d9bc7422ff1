/*
 * Turns raw device readings into string-keyed status dictionaries whose keys follow the two public
 * key lists. The readings arrive either as dictionaries keyed by fixed integer indices or as a
 * single group id string. InfoMaintenanceRemain2Status and InfoMaintenance2Status each read a
 * fixed set of indices from the same kind of input. Each emits one entry per part whether or not
 * its index was present, so callers can rely on every key existing.
 * NotificationGroupId2StatusDictionary produces exactly one entry for each name in OtherStatusKeys
 * from a single group id. Every method is static, builds a fresh dictionary per call and leaves
 * the two list fields untouched.
 */
using System.Collections.Generic;
using System.Globalization;
using Umbrella.Common.Util;


namespace Umbrella.PF.Control.Notification
{
    /// <summary>
    /// MIBシナリオ実行結果変換クラス
    /// </summary>
    public static class DeviceNotificationScenario
    {
        /// <summary>
        /// 消耗品名の定義
        /// </summary>
        public static readonly List<string> ConsumablePartsKeys = new List<string>()
        {
            "inktoner_bk_devicestatus",
            "inktoner_c_devicestatus",
            "inktoner_m_devicestatus",
            "inktoner_y_devicestatus",
            "drum_devicestatus",
            "drum_bk_devicestatus",
            "drum_c_devicestatus",
            "drum_m_devicestatus",
            "drum_y_devicestatus",
            "belt_devicestatus",
            "wastebox_alert_devicestatus",
            "wastebox_devicestatus",
            "fuser_devicestatus",
            "laser_devicestatus",
            "pfkit1_devicestatus",
            "pfkit2_devicestatus",
            "pfkit3_devicestatus",
            "pfkit4_devicestatus",
            "pfkit5_devicestatus",
            "pfkitmp_devicestatus"
        };

        /// <summary>
        /// その他ステータス名の定義
        /// </summary>
        public static readonly List<string> OtherStatusKeys = new List<string>()
        {
            "consumable_warning_user_repairable_appstatus",
            "consumable_error_user_repairable_appstatus",
            "consumable_warning_requires_service_engineer_appstatus",
            "consumable_error_requires_service_engineer_appstatus",
            "cover_open_appstatus",
            "paper_jams_appstatus",
            "memory_errors_appstatus",
            "paper_input_errors_appstatus",
            "paper_output_errors_appstatus",
            "installation_errors_appstatus",
            "hardware_mechanical_errors_appstatus",
            "miscellaneous_errors_appstatus"
        };

        /// <summary>
        /// 消耗品量（％）に変換
        /// </summary>
        /// <param name="temp2"></param>
        /// <returns></returns>
        public static Dictionary<string, string> InfoMaintenanceRemain2Status(Dictionary<int, string> temp2)
        {
            // remain is shared by all the entries below. Within each entry the && skips TryParse
            // when the index is absent, and the ternary reads remain only right after a successful
            // parse in that same entry, so no value carries over from one part to the next.
            decimal remain = 0;
            // All nineteen entries follow one rule. If the index exists and its text parses as a
            // decimal under the current culture, the value is multiplied by 0.01 and formatted
            // invariantly with G0. An absent index or unparsable text gives an empty string, never
            // null. For example, a stored "4500" yields 45, and "abc" yields an empty string.
            // Because parsing uses the current culture and NumberStyles.Number while output is
            // invariant, the same text can parse differently on machines with different regional
            // settings.
            var mValue = new Dictionary<string, string>()
            {
                {
                    "inktoner_bk_remain", 
                    temp2.ContainsKey(111) && decimal.TryParse(temp2[111], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "inktoner_c_remain",
                    temp2.ContainsKey(112) && decimal.TryParse(temp2[112], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "inktoner_m_remain",
                    temp2.ContainsKey(113) && decimal.TryParse(temp2[113], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "inktoner_y_remain",
                    temp2.ContainsKey(114) && decimal.TryParse(temp2[114], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "drum_remain",
                    temp2.ContainsKey(65) && decimal.TryParse(temp2[65], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "drum_bk_remain",
                    temp2.ContainsKey(128) && decimal.TryParse(temp2[128], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "drum_c_remain",
                    temp2.ContainsKey(121) && decimal.TryParse(temp2[121], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "drum_m_remain",
                    temp2.ContainsKey(122) && decimal.TryParse(temp2[122], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "drum_y_remain",
                    temp2.ContainsKey(123) && decimal.TryParse(temp2[123], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "belt_remain",
                    temp2.ContainsKey(105) && decimal.TryParse(temp2[105], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "wastebox_remain",
                    temp2.ContainsKey(133) && decimal.TryParse(temp2[133], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "fuser_remain",
                    temp2.ContainsKey(106) && decimal.TryParse(temp2[106], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "laser_remain",
                    temp2.ContainsKey(107) && decimal.TryParse(temp2[107], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "pfkit1_remain",
                    temp2.ContainsKey(109) && decimal.TryParse(temp2[109], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "pfkit2_remain",
                    temp2.ContainsKey(110) && decimal.TryParse(temp2[110], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "pfkit3_remain",
                    temp2.ContainsKey(124) && decimal.TryParse(temp2[124], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "pfkit4_remain",
                    temp2.ContainsKey(125) && decimal.TryParse(temp2[125], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "pfkit5_remain",
                    temp2.ContainsKey(144) && decimal.TryParse(temp2[144], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                },
                {
                    "pfkitmp_remain",
                    temp2.ContainsKey(108) && decimal.TryParse(temp2[108], out remain) ? (remain * 0.01m).ToString("G0", CultureInfo.InvariantCulture) : string.Empty
                }
            };
            // The result always holds all nineteen _remain keys, so callers tell a missing reading
            // apart only by its empty value.
            return mValue;
        }

        /// <summary>
        /// infoMaintenance2ステータスを変換する
        /// </summary>
        /// <param name="temp2"></param>
        /// <returns></returns>
        public static Dictionary<string, string> InfoMaintenance2Status(Dictionary<int, string> temp2)
        {
            // Values are copied through as raw text without parsing, and an absent index maps to
            // null, unlike the empty string used for remaining amounts. The nineteen keys are the
            // names of ConsumablePartsKeys except wastebox_alert_devicestatus, which this method
            // never produces. Status and remaining amount come from different indices, e.g.
            // inktoner_bk_devicestatus from 49 but inktoner_bk_remain from 111.
            var mValue = new Dictionary<string, string>()
            {
                {
                    "inktoner_bk_devicestatus",
                    temp2.ContainsKey(49) ? temp2[49] : null
                },
                {
                    "inktoner_c_devicestatus",
                    temp2.ContainsKey(50) ? temp2[50] : null
                },
                {
                    "inktoner_m_devicestatus",
                    temp2.ContainsKey(51) ? temp2[51] : null
                },
                {
                    "inktoner_y_devicestatus",
                    temp2.ContainsKey(52) ? temp2[52] : null
                },
                {
                    "drum_devicestatus",
                    temp2.ContainsKey(99) ? temp2[99] : null
                },
                {
                    "drum_bk_devicestatus",
                    temp2.ContainsKey(127) ? temp2[127] : null
                },
                {
                    "drum_c_devicestatus",
                    temp2.ContainsKey(118) ? temp2[118] : null
                },
                {
                    "drum_m_devicestatus",
                    temp2.ContainsKey(119) ? temp2[119] : null
                },
                {
                    "drum_y_devicestatus",
                    temp2.ContainsKey(120) ? temp2[120] : null
                },
                {
                    "belt_devicestatus",
                    temp2.ContainsKey(104) ? temp2[104] : null
                },
                {
                    "wastebox_devicestatus",
                    temp2.ContainsKey(85) ? temp2[85] : null
                },
                {
                    "fuser_devicestatus",
                    temp2.ContainsKey(84) ? temp2[84] : null
                },
                {
                    "laser_devicestatus",
                    temp2.ContainsKey(103) ? temp2[103] : null
                },
                {
                    "pfkit1_devicestatus",
                    temp2.ContainsKey(53) ? temp2[53] : null
                },
                {
                    "pfkit2_devicestatus",
                    temp2.ContainsKey(54) ? temp2[54] : null
                },
                {
                    "pfkit3_devicestatus",
                    temp2.ContainsKey(55) ? temp2[55] : null
                },
                {
                    "pfkit4_devicestatus",
                    temp2.ContainsKey(100) ? temp2[100] : null
                },
                {
                    "pfkit5_devicestatus",
                    temp2.ContainsKey(145) ? temp2[145] : null
                },
                {
                    "pfkitmp_devicestatus",
                    temp2.ContainsKey(102) ? temp2[102] : null
                }
            };
            // Every key is present with either its text or null, so looking up any of these names
            // in the result never throws KeyNotFoundException.
            return mValue;
        }

        /// <summary>
        /// 通知グループIDをステータスに変換する
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static Dictionary<string, string> NotificationGroupId2StatusDictionary(string val)
        {
            // Ends up with exactly one entry per row of the table below, whatever the input.
            var status = new Dictionary<string, string>();

            // Each row ties a name from OtherStatusKeys to one group id. The ids are all distinct,
            // so at most one key can be reported as an error. Ids 3, 4 and 9 and any id above 15
            // match no row.
            var pltKeyGroupList = new[]
            {
                new
                {
                    key = "consumable_warning_user_repairable_appstatus",
                    group = 5,
                },
                new
                {
                    key = "consumable_error_user_repairable_appstatus",
                    group = 6,
                }, 
                new
                {
                    key = "consumable_warning_requires_service_engineer_appstatus",
                    group = 7,
                },
                new
                {
                    key = "consumable_error_requires_service_engineer_appstatus",
                    group = 8,
                },
                new
                {
                    key = "cover_open_appstatus",
                    group = 1,
                }, 
                new
                {
                    key = "paper_jams_appstatus",
                    group = 2,
                }, 
                new
                {
                    key = "memory_errors_appstatus",
                    group = 10,
                }, 
                new
                {
                    key = "paper_input_errors_appstatus",
                    group = 11,
                }, 
                new
                {
                    key = "paper_output_errors_appstatus",
                    group = 12,
                }, 
                new
                {
                    key = "installation_errors_appstatus",
                    group = 13,
                }, 
                new
                {
                    key = "hardware_mechanical_errors_appstatus",
                    group = 14,
                },
                new
                {
                    key = "miscellaneous_errors_appstatus",
                    group = 15,
                }, 
            };

            // An empty string is mapped to -2 before any conversion. Since -2 matches no row and
            // is neither 0 nor -1, empty input leaves every key Unknown. Any other text, null
            // included, is handed to MibUtil.ConvInt.
            var groupInt = val == string.Empty ? 
                -2 : MibUtil.ConvInt(val);

            // Both 0 and -1 mean no group is active, so every key is reported Stable.
            if (groupInt == 0 || groupInt == -1)
            {
                foreach (var value in pltKeyGroupList)
                {
                    // Assigning through the indexer rather than Add would overwrite instead of
                    // throwing if a key ever appeared twice in the table.
                    status[value.key] = "AppStatus.Stable";
                }
            }
            else
            {
                // Any other id marks the matching row Error and all other rows Unknown rather than
                // Stable. For example, "6" gives Error for
                // consumable_error_user_repairable_appstatus and Unknown for the other eleven
                // keys, while "9" gives Unknown for all twelve.
                foreach (var value in pltKeyGroupList)
                {
                    if (value.group == groupInt)
                    {
                        status[value.key] = "AppStatus.Error";
                    }
                    else
                    {
                        status[value.key] = "AppStatus.Unknown";
                    }
                }
            }
            // The result always holds twelve entries, one per name in OtherStatusKeys, each with
            // one of the three literal AppStatus strings.
            return status;
        }

    }
}

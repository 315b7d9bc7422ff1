/*
 * Adjusts a device's consumable status strings using configured remaining-life thresholds.
 * StatusThreshold builds per-serial, per-model and per-node-name lookups from configuration, plus
 * one unfiltered fallback; each entry is a StatusThresholdData. ConvertDeviceStatus picks the most
 * specific entry for a device and applies each of its PartsThreshold properties to a copy of the
 * status dictionary. A PartsThreshold names a status key and a remaining-life key, and rewrites
 * that status to Stable, NearEnded or Ended by comparing the remaining life with its threshold
 * value. Lookup keys are lowercased both when stored and when searched, so matching ignores case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ConfigurationSectionDeviceStatusThreshold = Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionDeviceStatusThreshold;

namespace Umbrella.PF.Control.Notification
{
    /// <summary>
    /// 機器状態閾値クラス
    /// </summary>
    public class StatusThreshold
    {
        /// <summary>
        /// フィルターモデル名
        /// </summary>
        private readonly Dictionary<string, StatusThresholdData> _models = new Dictionary<string, StatusThresholdData>();
        /// <summary>
        /// フィルターシリアル番号
        /// </summary>
        private readonly Dictionary<string, StatusThresholdData> _serial = new Dictionary<string, StatusThresholdData>();
        /// <summary>
        /// フィルターノード名
        /// </summary>
        private readonly Dictionary<string, StatusThresholdData> _nodename = new Dictionary<string, StatusThresholdData>();

        /// <summary>
        /// 機器状態閾値
        /// </summary>
        /// <param name="configStatusThresholds">閾値定義</param>
        public StatusThreshold(List<ConfigurationSectionDeviceStatusThreshold> configStatusThresholds)
        {
            // With an empty list the object stays disabled: Enable is false, no filters are stored
            // and Master is null, so ConvertDeviceStatus returns its input unchanged.
            if (!configStatusThresholds.Any())
            {
                return;
            }

            // Any non-empty list enables the feature, even one with no None entry; in that case a
            // device matching no filter has no threshold and keeps its raw status.
            Enable = true;
            foreach (var configStatusThreshold in configStatusThresholds)
            {
                if (configStatusThreshold.FilterType == ConfigurationSectionDeviceStatusThreshold.ThresholdFilterType.Model)
                {
                    foreach (var modelName in configStatusThreshold.FilterString)
                    {
                        // Names are lowercased before storage. When the same name appears in
                        // several entries, or twice in one, the first entry read keeps it and
                        // later ones are ignored.
                        if (!_models.ContainsKey(modelName.ToLower()))
                        {
                            _models.Add(modelName.ToLower(), new StatusThresholdData(configStatusThreshold));
                        }
                    }
                }
                else if (configStatusThreshold.FilterType == ConfigurationSectionDeviceStatusThreshold.ThresholdFilterType.Serial)
                {
                    // Serial and node-name filters follow the same lowercase, first-wins rule.
                    foreach (var serialNumber in configStatusThreshold.FilterString)
                    {
                        if (!_serial.ContainsKey(serialNumber.ToLower()))
                        {
                            _serial.Add(serialNumber.ToLower(), new StatusThresholdData(configStatusThreshold));
                        }
                    }
                }
                else if (configStatusThreshold.FilterType == ConfigurationSectionDeviceStatusThreshold.ThresholdFilterType.NodeName)
                {
                    foreach (var nodeName in configStatusThreshold.FilterString)
                    {
                        if (!_nodename.ContainsKey(nodeName.ToLower()))
                        {
                            _nodename.Add(nodeName.ToLower(), new StatusThresholdData(configStatusThreshold));
                        }
                    }
                }
                else if (configStatusThreshold.FilterType == ConfigurationSectionDeviceStatusThreshold.ThresholdFilterType.None)
                {
                    // Each None entry replaces Master, so the last one in the list becomes the
                    // fallback threshold.
                    Master = new StatusThresholdData(configStatusThreshold);
                }
            }
        }

        /// <summary>
        /// 機能が活性化されているかどうか
        /// </summary>
        public bool Enable { get; }
        /// <summary>
        /// マスター閾値
        /// </summary>
        private StatusThresholdData Master { get; }

        /// <summary>
        /// 対象機器の閾値取得
        /// </summary>
        /// <param name="serialNumber">シリアルナンバー</param>
        /// <param name="modelName">モデル名</param>
        /// <param name="nodeName">ノード名</param>
        private StatusThresholdData GetThreshold(string serialNumber, string modelName, string nodeName)
        {
            // Precedence is serial number, then model name, then node name, then Master, and all
            // three arguments are lowercased, so each must be non-null. For example, a device
            // whose serial and model both have entries uses the serial entry.
            if (_serial.ContainsKey(serialNumber.ToLower()))
            {
                return _serial[serialNumber.ToLower()];
            }

            if (_models.ContainsKey(modelName.ToLower()))
            {
                return _models[modelName.ToLower()];
            }

            if (_nodename.ContainsKey(nodeName.ToLower()))
            {
                return _nodename[nodeName.ToLower()];
            }

            // Null when no None entry was configured.
            return Master;
        }

        /// <summary>
        /// 機器状態変換処理
        /// </summary>
        /// <param name="serialNumber">シリアルナンバー</param>
        /// <param name="modelName">モデル名</param>
        /// <param name="nodeName">ノード名</param>
        /// <param name="deviceRawStatus">後処理前の機器状態</param>
        /// <returns>変換後デバイスステータス</returns>
        public Dictionary<string, string> ConvertDeviceStatus(string serialNumber, string modelName, string nodeName, Dictionary<string, string> deviceRawStatus)
        {
            // 後処理が有効でない場合は直ちに後処理前デバイスステータス返却
            if (!Enable)
            {
                // Returns the caller's own dictionary, not a copy, whenever nothing is converted;
                // this holds here and when no threshold matches.
                return deviceRawStatus;
            }

            // The threshold comes from the most specific filter match, by GetThreshold's
            // precedence.
            var devThreshold = GetThreshold(serialNumber, modelName, nodeName);
            if (devThreshold == null)
            {
                return deviceRawStatus;
            }

            // Conversions write to this copy, leaving deviceRawStatus unchanged.
            var convertedDeviceStatus = new Dictionary<string, string>(deviceRawStatus);

            //  StatusThresholdData クラスのプロパティのうち PartsThreshold型のプロパティに
            //  LINQ-toObjetsを使用してアクセス
            foreach (var prop in typeof(StatusThresholdData).GetProperties()
                                                            .Where(x => x.PropertyType == typeof(PartsThreshold))
                                                            .Select(x => x.GetValue(devThreshold) as PartsThreshold).ToList())
            {
                // Every public PartsThreshold property of StatusThresholdData is visited, so a new
                // property of that type is picked up without further code. Each threshold writes
                // only its own status key and reads only its own keys, and all status keys differ,
                // so the order reflection returns does not change the result. CheckCondition
                // filters out disabled thresholds, values outside 1 to 100, and missing keys.
                if (prop.CheckCondition(convertedDeviceStatus))
                {
                    // For example, with TonerInkLowC at 20, an inktoner_c_devicestatus of Stable
                    // and an inktoner_c_remain of "15" becomes NearEnded.
                    convertedDeviceStatus[prop.StatusDicKey] = prop.ConvertStatus(
                        convertedDeviceStatus[prop.StatusDicKey],
                        convertedDeviceStatus[prop.StatusRemainDicKey]);
                }
            }

            return convertedDeviceStatus;
        }
    }

    /// <summary>
    /// 機器状態閾値設定
    /// </summary>
    public class StatusThresholdData
    {
        /// <summary>
        /// C色トナーインク
        /// </summary>
        public PartsThreshold TonerInkLowC { get; }
        /// <summary>
        /// Ｍ色トナーインク
        /// </summary>
        public PartsThreshold TonerInkLowM { get; }
        /// <summary>
        /// Ｙ色トナーインク
        /// </summary>
        public PartsThreshold TonerInkLowY { get; }
        /// <summary>
        /// Bk色トナーインク
        /// </summary>
        public PartsThreshold TonerInkLowBk { get; }
        /// <summary>
        /// カラードラム
        /// </summary>
        public PartsThreshold DrumUnitReplace { get; }
        /// <summary>
        /// Ｂｋドラム
        /// </summary>
        public PartsThreshold DrumReplaceBk { get; }
        /// <summary>
        /// Ｙドラム
        /// </summary>
        public PartsThreshold DrumReplaceY { get; }
        /// <summary>
        /// Ｍドラム
        /// </summary>
        public PartsThreshold DrumReplaceM { get; }
        /// <summary>
        /// Ｃドラム
        /// </summary>
        public PartsThreshold DrumReplaceC { get; }
        /// <summary>
        /// 給紙キット１
        /// </summary>
        public PartsThreshold PfKit1Replace { get; }
        /// <summary>
        /// 給紙キット２
        /// </summary>
        public PartsThreshold PfKit2Replace { get; }
        /// <summary>
        /// 給紙キット３
        /// </summary>
        public PartsThreshold PfKit3Replace { get; }
        /// <summary>
        /// 給紙キット４
        /// </summary>
        public PartsThreshold PfKit4Replace { get; }
        /// <summary>
        /// 給紙キット５
        /// </summary>
        public PartsThreshold PfKit5Replace { get; }
        /// <summary>
        /// 給紙キットMP
        /// </summary>
        public PartsThreshold PfKitMpReplace { get; }
        /// <summary>
        /// 定着ユニット
        /// </summary>
        public PartsThreshold FuserReplace { get; }
        /// <summary>
        /// レーザーユニット
        /// </summary>
        public PartsThreshold LaserReplace { get; }
        /// <summary>
        /// 搬送ユニット
        /// </summary>
        public PartsThreshold BeltNearend { get; }
        /// <summary>
        /// 現像剤
        /// </summary>
        public PartsThreshold DeveloperNearend { get; }
        /// <summary>
        /// 廃トナーボックス
        /// </summary>
        public PartsThreshold WasteTonerInktankNearend { get; }

        /// <summary>
        /// StatusThreshold
        /// </summary>
        /// <param name="configStatusThreshold">config Status threshold</param>
        public StatusThresholdData(ConfigurationSectionDeviceStatusThreshold configStatusThreshold)
        {
            // Toner, belt, developer and waste box use NearEnd, while drums, paper feed kits, fuser
            // and laser use Replace.
            TonerInkLowC = new PartsThreshold(configStatusThreshold.ThresholdTonerinkLowCyan, "inktoner_c_devicestatus",
                "inktoner_c_remain", ConvertType.NearEnd);
            // A config value of 0 yields a disabled PartsThreshold, which conversion then skips.
            TonerInkLowM = new PartsThreshold(configStatusThreshold.ThresholdTonerinkLowMagenta, "inktoner_m_devicestatus",
                "inktoner_m_remain", ConvertType.NearEnd);
            TonerInkLowY = new PartsThreshold(configStatusThreshold.ThresholdTonerinkLowYellow, "inktoner_y_devicestatus",
                "inktoner_y_remain", ConvertType.NearEnd);
            // The Bk toner and drum status keys here are the same keys the USB scenario fills from
            // the notification group id when no info counter is parsed.
            TonerInkLowBk = new PartsThreshold(configStatusThreshold.ThresholdTonerinkLowBlack, "inktoner_bk_devicestatus",
                "inktoner_bk_remain", ConvertType.NearEnd);
            DrumUnitReplace = new PartsThreshold(configStatusThreshold.ThresholdDrumunitReplace, "drum_devicestatus", "drum_remain",
                ConvertType.Replace);
            DrumReplaceBk = new PartsThreshold(configStatusThreshold.ThresholdDrumReplaceBlack, "drum_bk_devicestatus", "drum_bk_remain",
                ConvertType.Replace);
            DrumReplaceY = new PartsThreshold(configStatusThreshold.ThresholdDrumReplaceYellow, "drum_y_devicestatus", "drum_y_remain",
                ConvertType.Replace);
            DrumReplaceM = new PartsThreshold(configStatusThreshold.ThresholdDrumReplaceMagenta, "drum_m_devicestatus", "drum_m_remain",
                ConvertType.Replace);
            DrumReplaceC = new PartsThreshold(configStatusThreshold.ThresholdDrumReplaceCyan, "drum_c_devicestatus", "drum_c_remain",
                ConvertType.Replace);
            PfKit1Replace = new PartsThreshold(configStatusThreshold.ThresholdPfKit1Replace, "pfkit1_devicestatus", "pfkit1_remain",
                ConvertType.Replace);
            PfKit2Replace = new PartsThreshold(configStatusThreshold.ThresholdPfKit2Replace, "pfkit2_devicestatus", "pfkit2_remain",
                ConvertType.Replace);
            PfKit3Replace = new PartsThreshold(configStatusThreshold.ThresholdPfKit3Replace, "pfkit3_devicestatus", "pfkit3_remain",
                ConvertType.Replace);
            PfKit4Replace = new PartsThreshold(configStatusThreshold.ThresholdPfKit4Replace, "pfkit4_devicestatus", "pfkit4_remain",
                ConvertType.Replace);
            PfKit5Replace = new PartsThreshold(configStatusThreshold.ThresholdPfKit5Replace, "pfkit5_devicestatus", "pfkit5_remain",
                ConvertType.Replace);
            PfKitMpReplace = new PartsThreshold(configStatusThreshold.ThresholdPfKitMpReplace, "pfkitmp_devicestatus", "pfkitmp_remain",
                ConvertType.Replace);
            FuserReplace = new PartsThreshold(configStatusThreshold.ThresholdFuserReplace, "fuser_devicestatus", "fuser_remain",
                ConvertType.Replace);
            LaserReplace = new PartsThreshold(configStatusThreshold.ThresholdLaserReplace, "laser_devicestatus", "laser_remain",
                ConvertType.Replace);
            BeltNearend = new PartsThreshold(configStatusThreshold.ThresholdBeltNearEnd, "belt_devicestatus", "belt_remain",
                ConvertType.NearEnd);
            DeveloperNearend = new PartsThreshold(configStatusThreshold.ThresholdDeveloperNearEnd, "developer_devicestatus", "developer_remain",
                ConvertType.NearEnd);
            WasteTonerInktankNearend = new PartsThreshold(configStatusThreshold.ThresholdWestTankNearEnd, "wastebox_devicestatus",
                "wastebox_remain", ConvertType.NearEnd);
        }
    }

    /// <summary>
    /// 機器状態閾値設定
    /// </summary>
    public class PartsThreshold
    {
        /// <summary>
        /// 変換タイプ
        /// </summary>
        private readonly ConvertType _convertType;

        /// <summary>
        /// PartsThreshold
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="statusDicKey">Status dictionary key</param>
        /// <param name="statusRemainDicKey">Status remains dictionary key</param>
        /// <param name="convertType">convert type</param>
        public PartsThreshold(int value = 0, string statusDicKey = "", string statusRemainDicKey = "", ConvertType convertType = ConvertType.NearEnd)
        {
            // A threshold is enabled only with a non-zero value and both keys non-empty; otherwise
            // every field is reset to a neutral value. A negative or over-100 value still enables
            // it here, but CheckCondition then never passes.
            if ((value != 0) && !string.IsNullOrEmpty(statusDicKey) && !string.IsNullOrEmpty(statusRemainDicKey))
            {
                Enable = true;
                Value = value;
                StatusDicKey = statusDicKey;
                StatusRemainDicKey = statusRemainDicKey;
                _convertType = convertType;
            }
            else
            {
                Enable = false;
                Value = 0;
                StatusDicKey = string.Empty;
                StatusRemainDicKey = string.Empty;
                _convertType = ConvertType.NearEnd;
            }
        }
        /// <summary>
        /// 機能が有効かどうか
        /// </summary>
        public bool Enable { get; }
        /// <summary>
        /// パックを変換を行う閾値
        /// </summary>
        public int Value { get; }
        /// <summary>
        /// 置き換え対象のStatusDictionaryキー
        /// </summary>
        public string StatusDicKey { get; }
        /// <summary>
        /// 消耗品寿命を取得するStatusDictionaryキー
        /// </summary>
        public string StatusRemainDicKey { get; }

        /// <summary>
        /// 状態変換処理（Converttypeによって分岐）
        /// </summary>
        /// <param name="devStatus">デバイスステータス</param>
        /// <param name="remainingLife">寿命</param>
        /// <returns>変換結果</returns>
        public string ConvertStatus(string devStatus, string remainingLife)
        {
            // Dispatches on the type fixed at construction; any other ConvertType value returns
            // the status unchanged.
            switch (_convertType)
            {
                case ConvertType.NearEnd:
                    return ConvertNearEnd(devStatus, remainingLife);

                case ConvertType.Replace:
                    return ConvertReplace(devStatus, remainingLife);

                default:
                    return devStatus;
            }
        }

        /// <summary>
        /// ディクショナリのキーに対して値が存在するかどうない
        /// </summary>
        /// <param name="deviceRawStatus">機器ステータス状態</param>
        /// <returns>キー存在判定の有無</returns>
        public bool CheckCondition(Dictionary<string, string> deviceRawStatus)
        {
            // 有効かつ、正しい値かつ、キーが存在しているか
            if (Enable && (Value > 0) && (Value <= 100) && deviceRawStatus.ContainsKey(StatusDicKey) && deviceRawStatus.ContainsKey(StatusRemainDicKey))
            {
                // Both keys must be present, but either value may still be null or non-numeric;
                // the converters then return the status unchanged.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 部品交換の状態変換（デバイスステータスを、残寿命が条件を満たしているかどうかで Stable or Ended に読み替える）
        /// </summary>
        /// <param name="devStatus">デバイスステータス</param>
        /// <param name="remainingLife">寿命</param>
        /// <returns>変換値</returns>
        private string ConvertReplace(string devStatus, string remainingLife)
        {
            // Only Stable and Ended are re-judged; any other status, such as Unknown or NearEnded,
            // passes through unchanged, as does a remaining life that is not an integer.
            if (devStatus != "AppStatus.Stable" && devStatus != "AppStatus.Ended")
            {
                return devStatus;
            }

            if (!int.TryParse(remainingLife, out var lifeValue))
            {
                return devStatus;
            }

            // Only a strictly greater value keeps Stable: with Value 10, a remaining life of 11
            // gives Stable and 10 gives Ended, even if the device itself reported Ended.
            if (lifeValue > Value)
            {
                return "AppStatus.Stable";
            }
            return "AppStatus.Ended";
        }

        /// <summary>
        /// 残量系部品（トナー等）のステータス変換（デバイスステータスを、残寿命が条件を満たしているかどうかで Stable or NearEnded に読み替える）
        /// </summary>
        /// <param name="devStatus">デバイスステータス</param>
        /// <param name="remainingLife">寿命</param>
        /// <returns>変換値</returns>
        private string ConvertNearEnd(string devStatus, string remainingLife)
        {
            // Only Stable and NearEnded are re-judged, so Ended and Unknown pass through.
            if (devStatus != "AppStatus.Stable" && devStatus != "AppStatus.NearEnded")
            {
                return devStatus;
            }

            if (!int.TryParse(remainingLife, out var lifeValue))
            {
                return devStatus;
            }

            // インク寿命が 0 かつ、正常稼働中である場合は、そのままStableを返す
            if ((lifeValue == 0) && (devStatus == "AppStatus.Stable"))
            {
                // With Value 20, a Stable part reporting 0 stays Stable, while a NearEnded part
                // reporting 0 stays NearEnded through the comparison below.
                return devStatus;
            }

            // With Value 20, a remaining life of 35 gives Stable even if the device reported
            // NearEnded, and 15 gives NearEnded.
            if (lifeValue > Value)
            {
                return "AppStatus.Stable";
            }
            return "AppStatus.NearEnded";
        }
    }
}

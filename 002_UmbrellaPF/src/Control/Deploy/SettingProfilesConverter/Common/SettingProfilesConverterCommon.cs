/*
 * Shared base for converters whose CSV columns are named and ordered by the CsvLabelType list a
 * subclass returns from GetCSVLabels. That list drives every step: its titles form the header that
 * IsAbleToConvert compares and ConvertToText writes. A label's position is the column index used
 * both when a row is read into SettingProfilesCsvMapData by reflection and when a row is built
 * back from it. Reading then maps that object to a SettingProfile through
 * SettingProfilesCsvMapDataHelper, and writing goes the reverse way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Deploy.SettingProfilesConverter.SettingFileLabelConverter;

namespace Umbrella.PF.Control.Deploy.SettingProfilesConverter.Common
{
    internal abstract class SettingProfilesConverterCommon : ISettingProfilesConverter
    {
        #region classでoverrideする関数

        /// <summary>
        /// CSVファイルから生成するlabelの定義を返す
        /// </summary>
        /// <returns>CSVファイルから生成するlabelの定義</returns>
        protected abstract IEnumerable<CsvLabelType> GetCSVLabels();
        #endregion
        #region ISettingProfilesConverterを継承
        /// <summary>
        /// ファイルの内容がこのconverterの形式と一致するかを判定する
        /// </summary>
        /// <param name="settingFileText">configファイルの文字列</param>
        /// <returns>読み込めるとき<c>true</c>、読み込めないとき<c>false</c></returns>
        public virtual bool IsAbleToConvert(string settingFileText)
        {
            try
            {
                var labelRow = CsvUtil.CsvTextToList(settingFileText,",")?.FirstOrDefault();
                if (labelRow == null)
                    return false;
                // A header whose seventh cell has the "passsword" spelling is accepted as if it
                // read "password"; only this parsed copy is changed, and ConvertToObject skips the
                // header anyway.
                if (labelRow.Count() > 6 && labelRow[6] == "Protected by passsword")
                    labelRow[6] = "Protected by password";

                var labelsFromLabelFile = this.GetCSVLabels()
                    .Select(l => CsvLabelTypeHelper.GetLabelTitle(l)).ToList();
                // Nine-label Ver1 and sixteen-label Ver2 headers already fail against each other
                // here; SequenceEqual then compares titles position by position with ordinal,
                // case-sensitive equality.
                if (labelRow.Length != labelsFromLabelFile.Count())
                    return false;
                return labelRow.SequenceEqual(labelsFromLabelFile);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        ///  設定ファイルのテキストを読み込んでオブジェクトに変換する
        /// </summary>
        /// <param name="settingFileText">設定ファイルのテキスト</param>
        /// <param name="settingFilePath">読み込んでいる設定ファイルのパス</param>
        /// <returns>プロファイルのリスト</returns>
        public virtual IEnumerable<SettingProfile> ConvertToObject(string settingFileText, string settingFilePath)
        {
            if(! this.IsAbleToConvert(settingFileText))
                return null;

            // The text is parsed a second time, so the header corrected above is not reused;
            // Skip(1) drops the header, and each data row becomes one profile, with a fresh
            // interface-name dictionary built for every row.
            return CsvUtil.CsvTextToList(settingFileText, ",")
                .Skip(1)
                .Select(GetSettingProfilesCsvMapData)
                .Select(
                    (mappedData) =>
                        SettingProfilesCsvMapDataHelper.ToSettingProfile(mappedData, settingFilePath, GetInterfaceTypeDictionary()))
                .ToList();
        }
        /// <summary>
        /// SettingProfileのリストからConfig CSVファイルへと書き込むテキストを返す。
        /// </summary>
        /// <param name="settingProfiles">SettingProfileのリスト</param>
        /// <param name="settingFilePath">設定ファイルのパス</param>
        /// <returns>Config CSVファイルに保存するテキスト</returns>
        public string ConvertToText(IEnumerable<SettingProfile> settingProfiles, string settingFilePath)
        {
            // Each profile becomes one row whose cells follow the label order, so the rows line up
            // under the header written first.
            var settingProfilesCsv = settingProfiles?.Select(p => CreateCsvLineFromSettingProfile(p,settingFilePath));
            return CsvUtil.StringsToCsvText(
                new List<string[]>
                {
                    this.GetCSVLabels()
                        .Select(l => CsvLabelTypeHelper.GetLabelTitle(l))
                        .ToArray(),
                }.Concat(settingProfilesCsv), ",");
        }

        
        public IEnumerable<string> GetHeaderNames()
        {
            return this.GetCSVLabels()
                .Select(l => CsvLabelTypeHelper.GetLabelTitle(l));
        }

        #endregion


        private SettingProfilesCsvMapData GetSettingProfilesCsvMapData(string[] lineData)
        {
            var data = new SettingProfilesCsvMapData();
            
            foreach (var label in this.GetCSVLabels())
            {
                var labelValue = this.GetStringValue(lineData, label);
                // The property is looked up by the name GetMapProperty gives for the label; if
                // SettingProfilesCsvMapData has no such property, the ?. skips the value instead
                // of throwing.
                typeof(SettingProfilesCsvMapData).GetProperty(CsvLabelTypeHelper.GetMapProperty(label))?
                    .SetValue(data, labelValue);
            }

            return data;
        }

        /// <summary>
        /// 設定ファイルのマップデータから、対応するCSVファイルのラベルを持つCSVファイルの行を作成する
        /// </summary>
        /// <param name="mapData">CSVファイルに対応した、SettingProfileをマップしたデータ</param>
        /// <returns>CSVファイルに書き込む行</returns>
        private IEnumerable<string> GetCsvLine(SettingProfilesCsvMapData mapData)
        {
            var csvLineData = this.GetCSVLabels()
                .Select(label => typeof(SettingProfilesCsvMapData).GetProperty(CsvLabelTypeHelper.GetMapProperty(label)))
                .Select((property) => property?.GetValue(mapData) as string)
                .ToList();  
            return csvLineData;
        }

        /// <summary>
        /// デバイスのパブリックインターフェイスと、設定ファイル側のインターフェイスの名前の変換ディクショナリを作成する。
        /// </summary>
        /// <returns>ディクショナリ</returns>
        protected virtual Dictionary<DeviceInterface.ConnectionType, string> GetInterfaceTypeDictionary()
        {
            // Maps connection types to the text the CSV uses for them; the same dictionary is
            // passed to SettingProfilesCsvMapDataHelper for reading and for writing.
            return new Dictionary<DeviceInterface.ConnectionType, string>()
            {
                {DeviceInterface.ConnectionType.USB, "USB"},
                {DeviceInterface.ConnectionType.Network_IPv4, "NETWORK_IPV4"},
                {DeviceInterface.ConnectionType.Network_IPv6, "NETWORK_IPV6"},
                {DeviceInterface.ConnectionType.Bluetooth, "BLUETOOTH"},
            };
        }

        /// <summary>
        /// SettingProfileから、設定ファイルへと書き込むCSVの行を作成する。
        /// </summary>
        /// <param name="profile">SettingProfile</param>
        /// <param name="settingFilePath">設定ファイルのパス</param>
        /// <returns></returns>
        protected string[] CreateCsvLineFromSettingProfile(SettingProfile profile, string settingFilePath)
        {
            var mapData = SettingProfilesCsvMapDataHelper.ToSettingProfilesCsvMapData(profile, settingFilePath, this.GetInterfaceTypeDictionary());
            return this.GetCsvLine(mapData).ToArray();
        }

        /// <summary>
        /// 設定ファイルのデータから、引数で指定したラベルに対応する値のStringデータを返す
        /// </summary>
        /// <param name="lineData">設定ファイルの行データ</param>
        /// <param name="type">解析される項目</param>
        /// <returns>解析された文字列、値が空の時null、解析できない時空文字</returns>
        protected string GetStringValue(string[] lineData, CsvLabelType type)
        {
            try
            {
                // The label's position in GetCSVLabels is its column. In Ver1, DevicePassword is
                // at index 6, so a row of only five cells throws and returns string.Empty, while a
                // present but blank cell gives null.
                var index = Array.IndexOf(this.GetCSVLabels().ToArray(), type);
                return !string.IsNullOrEmpty(lineData[index]) ? lineData[index] : null;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}

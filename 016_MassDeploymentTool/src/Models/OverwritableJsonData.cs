/*
 * Holds the wired and wireless node names plus the contact and location values read from a setting
 * JSON document. CreateFromJsonText parses the text, requires top-level attributes and settings
 * entries, then reads four strings from fixed paths. A missing value becomes null in the result,
 * while a parse failure or a missing top-level entry makes the whole result null.
 */
using Newtonsoft.Json.Linq;
using System;
using Umbrella.Common.Util;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// 上書き可能な設定値を保持するデータ
    /// </summary>
    public class OverwritableJsonData
    {
        public OverwritableJsonData(string nodeNameWired, string nodeNameWiress, string contact, string location)
        {
            NodeNameWired = nodeNameWired;
            NodeNameWireless = nodeNameWiress;
            Contact = contact;
            Location = location;
        }

        /// <summary>
        /// 有線LANのノード名
        /// </summary>
        public string NodeNameWired { get; }

        /// <summary>
        /// 無線LANのノード名
        /// </summary>
        public string NodeNameWireless { get; }

        /// <summary>
        /// 連絡先の設定値
        /// </summary>
        public string Contact { get; }

        /// <summary>
        /// 設置場所の設定値
        /// </summary>
        public string Location { get; }
    }

    /// <summary>
    /// OverwritableJsonDataのファクトリクラス
    /// </summary>
    public static class OverwritableJsonDataCreater
    {
        /// <summary>
        /// jsonテキストからOverwriteDataを作成する
        /// </summary>
        /// <param name="jsonText"></param>
        /// <returns>作成に失敗した場合は null を返す</returns>
        public static OverwritableJsonData CreateFromJsonText(string jsonText)
        {
            // Returns null instead of throwing when the path is absent, the key is missing, or the
            // found value cannot convert to a string, so one bad field does not discard the
            // others.
            string GetValueString(JObject obj, string xPath, string key)
            {
                try
                {
                    var tokenGeneral = obj?.SelectToken(xPath);
                    if (tokenGeneral == null) return null;

                    return (string)tokenGeneral[key];
                }
                catch (Exception)
                {
                    return null;
                }
            }

            try
            {
                // JSONから情報を取得する
                var objJsonObj = JsonUtil.ParseToJObjectWoTimeZoneConversion(jsonText);

                var attrObj = objJsonObj?.SelectToken("$.attributes");
                var settingObj = objJsonObj?.SelectToken("$.settings");
                // Only presence is checked here; for example, a document with both entries but no
                // settings.network still succeeds, with both node names null.
                if ((attrObj == null) ||
                    (settingObj == null))
                {
                    return null;
                }

                var contact = GetValueString(objJsonObj, "$.settings.general.contact_and_location", "contact");
                var location = GetValueString(objJsonObj, "$.settings.general.contact_and_location", "location");
                var nodeNameLan = GetValueString(objJsonObj, "$.settings.network.wired_network", "node_name");
                var nodeNameWLan = GetValueString(objJsonObj, "$.settings.network.wlan_network", "node_name");

                // The constructor takes the wired and wireless node names first, then contact and
                // location.
                return new OverwritableJsonData(nodeNameLan, nodeNameWLan, contact, location);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

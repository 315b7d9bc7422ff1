/*
 * Expands a firmware entry into scenarios according to its ActionTypeSubId. Sub ID 1 yields one
 * scenario whose firmware-update settings have AutoCheck turned on. Sub ID 3 yields one file-send
 * scenario per configured file path, each marked as a firmware update. Any other sub ID yields
 * none. Both paths read the FirmwareUpdate settings from the entry's ActionParameter JSON and
 * build their results on deep copies, so the entry is not modified.
 */
using System.Collections.Generic;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;

namespace Umbrella.BackgroundService.AutoConfiguration.ScenarioCreator
{
    /// <summary>
    /// クラス責務：ファームウェア更新シナリオを生成する
    /// </summary>
    public class FirmwareUpdateScenarioCreator
    {
        /// <summary>
        /// ファームウェア更新シナリオを作成する
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>ファームウェア更新シナリオのリスト</returns>
        public static List<DeviceActionScenarioData> ClassifyFirmwareUpdateScenario(
            DeviceActionScenarioData scenario,
            string devicePassword)
        {
            // The returned list is never null; callers get an empty list when nothing applies.
            List<DeviceActionScenarioData> scenarioList = new List<DeviceActionScenarioData>();

            // Sub IDs other than 1 and 3 match no case and return the empty list.
            switch (scenario.ActionTypeSubId)
            {
                // The settings come from a fresh deserialization. The later AutoCheck change
                // therefore touches only this object and not the entry's stored JSON.
                case 1:
                    // ActionParameter生成
                    AutoCheckFirmwareUpdate settings =
                        JsonUtil.Deserialize<ActionParameter>
                            (scenario.ActionParameter)?.AutoConfigurationTask.FirmwareUpdate;

                    scenarioList.Add(
                        ConvertToFirmwareUpdateScenario(scenario, settings, devicePassword));

                    break;
                case 3:
                    // For example, three file paths give three send scenarios, in the same order
                    // as the path list.
                    scenarioList.AddRange(DivideSendSpecificFileScenario(scenario, devicePassword));
                    break;
            }

            return scenarioList;
        }

        /// <summary>
        /// FILEパスの分だけファイル送信シナリオを作る
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>ファイル送信シナリオのリスト</returns>
        private static List<DeviceActionScenarioData> DivideSendSpecificFileScenario(
            DeviceActionScenarioData scenario,
            string devicePassword)
        {
            List<DeviceActionScenarioData> scenarioList = new List<DeviceActionScenarioData>();

            // ActionParameter生成
            AutoCheckFirmwareUpdate settings =
                JsonUtil.Deserialize<ActionParameter>
                    (scenario.ActionParameter)?.AutoConfigurationTask.FirmwareUpdate;
            // An unparsable parameter, or one with no FirmwareUpdate settings, gives no scenarios.
            if (settings is null) { return scenarioList; }

            foreach(string path in settings.FilePathList)
            {
                // Passing true sets IsFirmwareUpdate on the send. Each copy becomes a SendFile
                // scenario whose sub ID is computed from its path.
                scenarioList.Add(SendScenarioCreator.ConvertToSendFileScenario(scenario, path, devicePassword, true));
            }
            return scenarioList;
        }

        /// <summary>
        /// ファームウェア更新シナリオを作成する
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <param name="settings">ファームウェア更新設定情報</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>ファームウェア更新シナリオ</returns>
        private static DeviceActionScenarioData ConvertToFirmwareUpdateScenario(
            DeviceActionScenarioData scenario,
            AutoCheckFirmwareUpdate settings,
            string devicePassword)
        {
            // ディープコピー生成
            DeviceActionScenarioData copiedScenario = (DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario);

            // ActionParameter生成
            copiedScenario.ActionParameter =
                JsonUtil.Serialize(SetFirmwareUpdateSettingsToActionParameter(settings, devicePassword));

            // The copy keeps the source entry's main and sub type IDs; only ActionParameter is
            // rewritten.
            return copiedScenario;
        }

        /// <summary>
        /// InstantTaskを生成しActionParameterに設定する
        /// </summary>
        /// <param name="settings">設定情報</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>FirmwareUpdate ActionParameter</returns>
        private static ActionParameter SetFirmwareUpdateSettingsToActionParameter(
            AutoCheckFirmwareUpdate settings,
            string devicePassword)
        {
            // AutoCheck is forced to true whatever value was stored.
            settings.AutoCheck = true;

            return new ActionParameter
            {
                InstantTask = new InstantTask
                {
                    DevicePassword = devicePassword,
                    DeviceActionCommon = new DeviceActionCommon
                    {
                        AutoCheckFirmwareUpdate = settings
                    }
                }
            };
        }
    }
}

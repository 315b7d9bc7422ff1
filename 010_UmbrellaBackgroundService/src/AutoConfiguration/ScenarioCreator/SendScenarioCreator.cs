/*
 * Builds send-type scenarios. ClassifySendFileScenario re-reads an entry's SendList and picks a
 * converter by each item's own ActionType: plain file send, crypt PJL send, or device-setting file
 * apply. Each converter deep-copies the source entry and overwrites ActionTypeMainId and
 * ActionTypeSubId with the concrete action. It then replaces ActionParameter with an InstantTask
 * that holds the device password and that item's settings. ConvertToSendFileScenario is public,
 * and the firmware creator calls it once per file path.
 */
using System.Collections.Generic;
using Umbrella.Common.Data.DeviceActionScenario;
using static Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;
using Umbrella.Common.Util;

namespace Umbrella.BackgroundService.AutoConfiguration.ScenarioCreator
{
    /// <summary>
    /// クラス責務：送信シナリオを作成する
    /// </summary>
    public class SendScenarioCreator
    {
        /// <summary>
        /// 送信シナリオを作成する
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>送信シナリオのリスト</returns>
        public static List<DeviceActionScenarioData> ClassifySendFileScenario(
            DeviceActionScenarioData scenario,
            string devicePassword)
        {
            // Never null; an empty list means nothing to send.
            List<DeviceActionScenarioData> scenarioList = new List<DeviceActionScenarioData>();

            // ActionParameter生成
            List<Send> settingsList =
                JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter)?.AutoConfigurationTask.SendList;
            // A parameter that fails to parse, or has no SendList, gives an empty result.
            if (settingsList is null) { return scenarioList; }

            foreach (Send settings in settingsList)
            {
                // Each item of a matching type gives one scenario, in list order, and other item
                // types give none. For example, [SendFile, SendCryptPjl, an unlisted type] gives
                // two scenarios.
                switch (settings.ActionType)
                {
                    case ActionType.SendFile:
                        // Only the file path is taken from SendFile; the output's IsFirmwareUpdate
                        // stays false.
                        scenarioList.Add(ConvertToSendFileScenario(scenario, settings.SendFile.File, devicePassword));
                        break;
                    case ActionType.SendCryptPjl:
                        scenarioList.Add(ConvertToCryptPjlScenario(scenario, settings.SendCryptPjl, devicePassword));
                        break;
                    case ActionType.ApplyDeviceSetting:
                        scenarioList.Add(ConvertToDeployScenario(scenario, settings.ApplyDeviceSettingFile, devicePassword));
                        break;
                }
            }
            return scenarioList;
        }

        /// <summary>
        /// ファームウェア更新のために個別指定した場合、１ファイルによるシナリオを作成するものを併用
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <param name="filePath">送信したいファイルのフルパス</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>ファームウェア更新シナリオ</returns>
        public static DeviceActionScenarioData ConvertToSendFileScenario(
            DeviceActionScenarioData scenario,
            string filePath,
            string devicePassword,
            bool isFirmwareUpdate = false)
        {
            // ディープコピー生成
            DeviceActionScenarioData copiedScenario =
                (DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario);

            // The main type is switched from the entry's own type to SendFile, so the copy runs as
            // a file send. The sub ID is then derived from the file path.
            copiedScenario.ActionTypeMainId = ActionType.SendFile;
            copiedScenario.ActionTypeSubId =
                DeviceActionScenarioData.ConvertSendFilePathToActionTypeSubId(filePath);

            // ActionParameter生成
            copiedScenario.ActionParameter =
                JsonUtil.Serialize(SetSendFileSettingsToActionParameter(filePath, devicePassword, isFirmwareUpdate));

            return copiedScenario;
        }

        /// <summary>
        /// Same copy-and-retarget pattern as the file send, with main type SendCryptPjl and sub ID
        /// 0.
        /// </summary>
        private static DeviceActionScenarioData ConvertToCryptPjlScenario(
            DeviceActionScenarioData scenario,
            SendCryptPjl settings,
            string devicePassword)
        {
            // ディープコピー生成
            DeviceActionScenarioData copiedScenario =
                (DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario);

            copiedScenario.ActionTypeMainId = ActionType.SendCryptPjl;
            copiedScenario.ActionTypeSubId = 0;

            // ActionParameter生成
            copiedScenario.ActionParameter =
                JsonUtil.Serialize(SetCryptPjlSettingsToActionParameter(settings, devicePassword));

            return copiedScenario;
        }

        /// <summary>
        /// Same copy-and-retarget pattern, with main type ApplyDeviceSetting and sub ID 1.
        /// </summary>
        private static DeviceActionScenarioData ConvertToDeployScenario(
            DeviceActionScenarioData scenario,
            ApplyDeviceSettingFile settings,
            string devicePassword)
        {
            // ディープコピー生成
            DeviceActionScenarioData copiedScenario =
                (DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario);

            copiedScenario.ActionTypeMainId = ActionType.ApplyDeviceSetting;
            copiedScenario.ActionTypeSubId = 1;

            // ActionParameter生成
            copiedScenario.ActionParameter =
                JsonUtil.Serialize(SetDeploySettingsToActionParameter(settings, devicePassword));

            return copiedScenario;
        }

        /// <summary>
        /// InstantTaskを生成しActionParameterに設定する
        /// </summary>
        /// <param name="filePath">送信したいファイルのフルパス</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>Send ActionParameter</returns>
        private static ActionParameter SetSendFileSettingsToActionParameter(
            string filePath,
            string devicePassword,
            bool isFirmwareUpdate = false)
        {
            // The new Send holds only SendFile, with the path and the firmware flag, so any other
            // fields of the source parameter are dropped.
            return new ActionParameter
            {
                InstantTask = new InstantTask
                {
                    DevicePassword = devicePassword,
                    DeviceActionCommon = new DeviceActionCommon
                    {
                        Send = new Send
                        {
                            SendFile = new SendFile
                            {
                                File = filePath,
                                IsFirmwareUpdate = isFirmwareUpdate
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The Send holds only SendCryptPjl, set to the item's settings object as given.
        /// </summary>
        private static ActionParameter SetCryptPjlSettingsToActionParameter(
            SendCryptPjl settings,
            string devicePassword)
        {
            return new ActionParameter
            {
                InstantTask = new InstantTask
                {
                    DevicePassword = devicePassword,
                    DeviceActionCommon = new DeviceActionCommon
                    {
                        Send = new Send
                        {
                            SendCryptPjl = settings
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Unlike the other two builders, ApplyDeviceSettingFile sits directly on
        /// DeviceActionCommon rather than inside Send.
        /// </summary>
        private static ActionParameter SetDeploySettingsToActionParameter(
            ApplyDeviceSettingFile settings,
            string devicePassword)
        {
            return new ActionParameter
            {
                InstantTask = new InstantTask
                {
                    DevicePassword = devicePassword,
                    DeviceActionCommon = new DeviceActionCommon
                    {
                        ApplyDeviceSettingFile = settings
                    }
                }
            };
        }
    }
}

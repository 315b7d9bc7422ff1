/*
 * Builds a CustomUi deploy scenario. It deep-copies the profile entry and replaces the copy's
 * ActionParameter JSON with an InstantTask that holds the device password and the DeployCustomUi
 * settings, keeping the entry's action type IDs.
 */
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;

namespace Umbrella.BackgroundService.AutoConfiguration.ScenarioCreator
{
    /// <summary>
    /// クラス責務：CustomUiの設定シナリオを生成する
    /// </summary>
    public class CustomUiScenarioCreator
    {
        /// <summary>
        /// CustomUi設定シナリオを作成する
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <param name="settings">CustomUi設定情報</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>CustomUiシナリオ</returns>
        public static DeviceActionScenarioData ConvertToCustomUiScenario(
            DeviceActionScenarioData scenario,
            DeployCustomUi settings,
            string devicePassword)
        {
            // ディープコピー生成
            DeviceActionScenarioData copiedScenario = (DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario);

            // ActionParameter生成
            copiedScenario.ActionParameter =
                JsonUtil.Serialize(SetCustomUiSettingsToActionParameter(settings, devicePassword));

            // The source entry is unchanged; only this copy carries the new ActionParameter.
            return copiedScenario;
        }

        /// <summary>
        /// InstantTaskを生成しActionParameterに設定する
        /// </summary>
        /// <param name="settings">CustomUi設定情報</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>CustomUi ActionParameter</returns>
        private static ActionParameter SetCustomUiSettingsToActionParameter(
            DeployCustomUi settings,
            string devicePassword)
        {
            // Only DeployCustomUi is set inside ManageSolution. The LightSolution creator builds
            // the same shape but sets ActivateLightSolution instead. Any other fields of the
            // source ActionParameter are dropped.
            return new ActionParameter
            {
                InstantTask = new InstantTask
                {
                    DevicePassword = devicePassword,
                    DeviceActionCommon = new DeviceActionCommon
                    {
                        ManageSolution = new ManageSolution
                        {
                            DeployCustomUi = settings,
                        }
                    }
                }
            };
        }
    }
}

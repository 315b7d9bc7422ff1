/*
 * Builds a LightSolution activation scenario. It deep-copies the profile entry and replaces the
 * copy's ActionParameter JSON with an InstantTask that holds the device password and the
 * ActivateLightSolution settings. The entry's action type IDs are kept.
 */
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;

namespace Umbrella.BackgroundService.AutoConfiguration.ScenarioCreator
{
    /// <summary>
    /// クラス責務：LightSolution設定シナリオを生成する
    /// </summary>
    public class LightSolutionScenarioCreator
    {
        /// <summary>
        /// LightSolution設定シナリオを作成する
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <param name="settings">LightSolution設定情報</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>LightSolutionシナリオ</returns>
        public static DeviceActionScenarioData ConvertToLsScenario(
            DeviceActionScenarioData scenario,
            ActivateLightSolution settings,
            string devicePassword)
        {
            // ディープコピー生成
            DeviceActionScenarioData copiedScenario = (DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario);

            // ActionParameter生成
            copiedScenario.ActionParameter =
                JsonUtil.Serialize(SetLsSettingsToActionParameter(settings, devicePassword));

            // The source entry is unchanged; the copy alone carries the rebuilt ActionParameter.
            return copiedScenario;
        }

        /// <summary>
        /// InstantTaskを生成しActionParameterに設定する
        /// </summary>
        /// <param name="settings">LightSolution設定情報</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>LightSolution ActionParameter</returns>
        private static ActionParameter SetLsSettingsToActionParameter(
            ActivateLightSolution settings,
            string devicePassword)
        {
            // Only ActivateLightSolution is set inside ManageSolution, and the settings object is
            // placed as given, null included. Other fields of the source ActionParameter are
            // dropped because a new object is built.
            return new ActionParameter
            {
                InstantTask = new InstantTask
                {
                    DevicePassword = devicePassword,
                    DeviceActionCommon = new DeviceActionCommon
                    {
                        ManageSolution = new ManageSolution
                        {
                            ActivateLightSolution = settings,
                        }
                    }
                }
            };
        }
    }
}

/*
 * Builds a BOR scenario. It deep-copies the profile entry, so the entry itself is left untouched,
 * then replaces the copy's ActionParameter JSON with an InstantTask that holds the device password
 * and the BOR settings.
 */
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;

namespace Umbrella.BackgroundService.AutoConfiguration.ScenarioCreator
{
    /// <summary>
    /// クラス責務：BOR設定シナリオを生成する
    /// </summary>
    public class BorScenarioCreator
    {
        /// <summary>
        /// BOR設定シナリオを作成する
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <param name="settings">BOR設定情報</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>BORシナリオ</returns>
        public static DeviceActionScenarioData ConvertToBorScenario(
            DeviceActionScenarioData scenario,
            BrotherOnlineRegistration settings,
            string devicePassword)
        {
            // ディープコピー生成
            DeviceActionScenarioData copiedScenario = (DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario);

            // ActionParameter生成
            copiedScenario.ActionParameter =
                JsonUtil.Serialize(SetBorSettingsToActionParameter(settings, devicePassword));

            // Only ActionParameter differs from the source entry. ActionTypeMainId and
            // ActionTypeSubId are kept as they were.
            return copiedScenario;
        }

        /// <summary>
        /// InstantTaskを生成しActionParameterに設定する
        /// </summary>
        /// <param name="settings">BOR設定情報</param>
        /// <param name="devicePassword">デバイスパスワード</param>
        /// <returns>BOR ActionParameter</returns>
        private static ActionParameter SetBorSettingsToActionParameter(
            BrotherOnlineRegistration settings,
            string devicePassword)
        {
            // A fresh ActionParameter is built, so the source's other parameter fields, such as
            // AutoConfigurationTask, are not carried over. Settings that were null upstream are
            // placed here as null.
            return new ActionParameter
            {
                InstantTask = new InstantTask
                {
                    DevicePassword = devicePassword,
                    DeviceActionCommon = new DeviceActionCommon
                    {
                        BrotherOnlineRegistration = settings
                    }
                }
            };
        }
    }
}

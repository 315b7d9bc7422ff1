/*
 * Builds a device-password-change scenario. It deep-copies the profile entry and replaces the
 * copy's ActionParameter JSON with an InstantTask that holds both the current and the new
 * password. The entry's action type IDs are kept.
 */
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;

namespace Umbrella.BackgroundService.AutoConfiguration.ScenarioCreator
{
    /// <summary>
    /// クラス責務：デバイスパスワード設定シナリオを生成する
    /// </summary>
    public class SetDevicePasswordScenarioCreator
    {
        /// <summary>
        /// デバイスパスワード設定シナリオを作成する
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <param name="currentPass">変更前デバイスパスワード</param>
        /// <param name="newPass">変更後デバイスパスワード</param>
        /// <returns>デバイスパスワード設定の物</returns>
        public static DeviceActionScenarioData ConvertToSetDevicePasswordScenario(
            DeviceActionScenarioData scenario,
            string currentPass,
            string newPass)
        {
            // ディープコピー生成
            DeviceActionScenarioData copiedScenario = (DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario);

            // ActionParameter生成
            copiedScenario.ActionParameter =
                JsonUtil.Serialize(SetDevicePasswordSettingsToActionParameter(currentPass, newPass));

            // The source entry is unchanged; only this copy carries the passwords.
            return copiedScenario;
        }

        /// <summary>
        /// InstantTaskを生成しActionParameterに設定する
        /// </summary>
        /// <param name="currentPass">変更前デバイスパスワード</param>
        /// <param name="newPass">変更後デバイスパスワード</param>
        /// <returns>SetDevicePassword ActionParameter</returns>
        private static ActionParameter SetDevicePasswordSettingsToActionParameter(
            string currentPass,
            string newPass)
        {
            // The two passwords have distinct roles. InstantTask.DevicePassword gets the current
            // password, whereas the other creators put the new password there; the new one goes
            // only into SetDevicePassword. Swapping them would send the wrong value for each role.
            return new ActionParameter
            {
                InstantTask = new InstantTask
                {
                    DevicePassword = currentPass,
                    DeviceActionNetwork = new DeviceActionNetwork
                    {
                        SetDevicePassword = new SetDevicePassword
                        {
                            DevicePassword = newPass
                        }
                    }
                }
            };
        }
    }
}

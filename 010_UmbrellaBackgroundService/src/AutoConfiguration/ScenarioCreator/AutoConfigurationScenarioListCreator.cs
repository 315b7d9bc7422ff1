/*
 * Turns an auto-configuration profile's stored scenario entries into an ordered list of (action
 * type, scenarios) pairs to run. It also gives a scenario its target device IDs and a cancellation
 * source. CreateScenarioList walks the profile's entries in order and skips inactive ones. It
 * hands each action type to the matching per-type creator, which deep-copies the entry and
 * rewrites its ActionParameter JSON to carry the password to use. Some types are passed through
 * unchanged, and Firmware and Send can expand into several scenarios.
 * SetDeviceIdAndCancelTokenList is a separate step that edits one scenario in place.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Umbrella.Common.Data.AutoProvisioning;
using static Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;
using Umbrella.Common.Data.Device;

namespace Umbrella.BackgroundService.AutoConfiguration.ScenarioCreator
{
    /// <summary>
    /// クラス責務：オートプロビジョニングシナリオを生成する
    /// </summary>
    public class AutoConfigurationScenarioListCreator
    {
        /// <summary>
        /// シナリオリストを作成する
        /// </summary>
        /// <param name="profile">プロファイル</param>
        /// <param name="targetDevices">対象デバイスのリスト</param>
        /// <param name="currentPassword">対象デバイスの現在のパスワード</param>
        /// <param name="newPassword">新しいパスワード</param>
        /// <returns>シナリオリスト</returns>
        public static List<(ActionType, List<DeviceActionScenarioData>)> CreateScenarioList(
            AutoConfigurationProfile profile,
            List<DeviceData> targetDevices,
            string currentPassword,
            string newPassword)
        {
            List<(ActionType, List<DeviceActionScenarioData>)> scenarioList =
                new List<(ActionType, List<DeviceActionScenarioData>)>();
            // The profile's list is read, not copied. Pass-through cases add the profile's own
            // entry objects to the result, so later in-place edits of those scenarios also change
            // the profile's entries.
            List<DeviceActionScenarioData> dataList =
                profile.DeviceActionScenarioDataList;

            // An empty profile list gives an empty result list, not null.
            if (!dataList.Any())
            {
                return scenarioList;
            }

            foreach (DeviceActionScenarioData data in dataList)
            {
                // Inactive entries produce no pair, so the result can be shorter than the
                // profile's list.
                if (data.Active == false) { continue; }

                // The parameter is parsed once per entry, before the switch. Only the
                // LightSolution, DeployCustomUi and BOR cases read it; the Firmware and Send
                // creators parse the JSON again themselves.
                ActionParameter actionParameter =
                    JsonUtil.Deserialize<ActionParameter>(data.ActionParameter);

                // Any ActionTypeMainId value not listed below reaches default and is dropped.
                switch ((ActionType)data.ActionTypeMainId)
                {
                    // These action types never yield a scenario from this method.
                    case ActionType.Unknown:
                    case ActionType.Ots:
                    case ActionType.FleetMgtImport:
                    case ActionType.FleetMgtImportResetSomeDeviceSettings:
                    case ActionType.UpdateDevicePeriodically:
                        break;
                    case ActionType.Snmp:
                        // For sub ID 7, no scenario is queued; the helper records the
                        // device-password result as a success for the target devices. Any other
                        // Snmp sub ID gets a password-change scenario built from both the current
                        // and the new password.
                        if (data.ActionTypeSubId == 7)
                        {
                            AutoConfigurationHelper
                                .SetSuccessToAutoConfigurationDevicePasswordResult(profile, targetDevices);
                        }
                        else
                        {
                            scenarioList.Add((data.ActionTypeMainId, new List<DeviceActionScenarioData> { SetDevicePasswordScenarioCreator
                                .ConvertToSetDevicePasswordScenario(data, currentPassword, newPassword)}));
                        }
                        break;
                    case ActionType.LightSolution:
                        // With `?.`, a parameter that failed to parse gives null settings, which
                        // are passed on as they are.
                        ActivateLightSolution activateLightSolution = actionParameter?.AutoConfigurationTask
                            .ActivateLightSolution;
                        scenarioList.Add((data.ActionTypeMainId, new List<DeviceActionScenarioData> { LightSolutionScenarioCreator
                           .ConvertToLsScenario(data, activateLightSolution, newPassword) }));
                        break;
                    case ActionType.DeployCustomUi:
                        DeployCustomUi deployCustomUi = actionParameter?.AutoConfigurationTask.DeployCustomUi;
                        scenarioList.Add((data.ActionTypeMainId, new List<DeviceActionScenarioData> { CustomUiScenarioCreator
                           .ConvertToCustomUiScenario(data, deployCustomUi, newPassword) }));
                        break;
                    case ActionType.ConfigSupport:
                        // ConfigSupport goes through with its original ActionParameter, so no
                        // password is injected.
                        scenarioList.Add((data.ActionTypeMainId, new List<DeviceActionScenarioData> { data }));
                        break;
                    case ActionType.LivingWithDevice:
                    case ActionType.ApplyProfile:
                    case ActionType.AddToGroup:
                        scenarioList.Add((data.ActionTypeMainId, new List<DeviceActionScenarioData> { data }));
                        break;
                    case ActionType.BrotherOnlineRegistration:
                        BrotherOnlineRegistration brSettings = actionParameter?.AutoConfigurationTask.BrotherOnlineRegistration;
                        scenarioList.Add((data.ActionTypeMainId, new List<DeviceActionScenarioData> { BorScenarioCreator
                           .ConvertToBorScenario(data, brSettings, newPassword) }));
                        break;
                    case ActionType.Firmware:
                        // Firmware and Send can return zero, one or many scenarios. Even an empty
                        // list still adds a pair for this entry.
                        scenarioList.Add((data.ActionTypeMainId,
                            FirmwareUpdateScenarioCreator.ClassifyFirmwareUpdateScenario(data, newPassword)));
                        break;
                    case ActionType.Send:
                        scenarioList.Add((data.ActionTypeMainId,
                            SendScenarioCreator.ClassifySendFileScenario(data, newPassword)));
                        break;
                    default:
                        break;
                }
            }
            // Pairs come out in the same order as the active entries in the profile.
            return scenarioList;
        }

        /// <summary>
        /// DeviceIdとCancelTokenリストを設定する
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <param name="devList">デバイスリスト</param>
        public static void SetDeviceIdAndCancelTokenList(
            DeviceActionScenarioData scenario,
            List<DeviceData> devList)
        {
            // The DeviceId list is replaced, not appended to, with each device's MachineId in
            // devList order. The JSON is then written back, and each call installs a new
            // CancellationTokenSource in place of any earlier one.
            ActionParameter actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            // デバイスIDリストを設定
            actionParameter.DeviceId = devList.Select(x => x.MachineId).ToList();
            // シナリオのActionParameterに設定
            scenario.ActionParameter = JsonUtil.Serialize(actionParameter);

            // CancelTokenを生成
            scenario.CancellationTokenSource = new CancellationTokenSource();
        }
    }
}

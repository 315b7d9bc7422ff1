/*
 * Runs several kinds of device action scenario: certificate management driven by a profile,
 * instant tasks on clients, configuring an unconfigured device and then adding it by scan, and
 * adding devices by USB, Azure or an address list. Each Do…Async method deserializes
 * scenario.ActionParameter, works out its target devices or clients, and hands the work to
 * ScenarioClassifier, SnmpFunctionScenario or AddDevicesScenario. It then finishes through a
 * TaskDeInit overload, a scenario status update or both, and sends refresh or finished
 * notifications through _servers. The private helpers turn callback results into task-log entries
 * and map auto-configuration results to a task status. They share _config, _dataBasePath and
 * _servers, and the certificate path also overwrites _manageCertificateProfileList.
 */
using System;
using ActionType = Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType;
using Umbrella.BackgroundService.DeviceActionScenarioClassifier;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Log;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.TaskLogManager;
using Umbrella.PF.BusinessLogic.CustomUiDeploy;
using Umbrella.BackgroundService.DeviceActionScenario.Discovery;
using Umbrella.BackgroundService.DeviceActionScenario.Snmp;
using Umbrella.Common.Util;
using Umbrella.DataService.AutoProvisioningManager;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.DataService.ClientDataManager;
using Umbrella.Common.Util.AutoConfiguration;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using TaskStatus = Umbrella.Common.Data.TaskLog.TaskStatus;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService
    {
        /// <summary>
        /// Resolves the certificate profile, filters every stored device by the profile's target
        /// filters, runs the scenario, then saves the scenario status, notifies the servers, stamps
        /// the platform data and pushes device refresh notices. After the early checks, each
        /// failure goes through NotifyResult and leaves the scenario in Error. An inactive profile
        /// returns with no status change and no notice.
        /// </summary>
        private async Task DoManageCertificateAsync(DeviceActionScenarioData scenario)
        {
            var actionParameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            // Only the ManageCertificate section is checked. An invalid parameter is logged and
            // the method returns without touching the scenario status or notifying the servers.
            if (actionParameter.InstantTask.DeviceActionCommon.ManageCertificate == null)
            {
                Logger.Error(LogCategory.CertificateAutoProvisioning, "ManageCertificate:invalid actionParameter.");
                return;
            }
            // This is a using declaration, so the manager stays open until the method ends; it is
            // passed to NotifyDeviceDataRefreshAsync after the scenario has run.
            using var devicesService = new DeviceManager(_dataBasePath, null);
            var allDeviceList = devicesService.GetDeviceList();
            using (var manageCertificateManager = new ManageCertificateManager(_dataBasePath, null))
            {
                // The shared field is replaced with the stored profiles on every run, and the
                // local branch looks the profile up in this fresh list.
                _manageCertificateProfileList = manageCertificateManager.GetManageCertificateProfileList();
            }

            var profileId = actionParameter.InstantTask.DeviceActionCommon.ManageCertificate.ManageCertificateProfile;
            // Decides both the final status (Executed for the manual sub-type, Waiting otherwise)
            // and the "Instant"/"Schedule" label in the start log.
            var isInstantTask = scenario.ActionTypeSubId == ActionType.MngCertificateManual.ToInt();
            // A non-null ManageCertificateProfileEntity marks the scenario as already carrying its
            // profile snapshot. The local branch below writes one only into the in-memory parameters.
            var isClientAzureTask = actionParameter.InstantTask.DeviceActionCommon.ManageCertificate.ManageCertificateProfileEntity != null;
            List<DeviceData> targetDeviceList;
            ManageCertificateProfile manageCertificateProfile;
            // Shared failure path: marks the scenario Error, stores the message, persists the
            // scenario and tells the servers the scenario has finished, so the UI sees the failure
            // even though nothing ran.
            void NotifyResult(string resultMessage)
            {
                scenario.Status = DeviceActionScenarioData.TaskStatus.Error;
                scenario.ResultMessage = resultMessage;
                using (var manager = new DeviceActionScenarioManager(_dataBasePath))
                {
                    manager.UpdateDeviceActionScenario(scenario);
                }

                _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand().ToJson());
            }
            if (!isClientAzureTask)
            {
                // FirstOrDefault yields null when no stored profile has profileId, which the check
                // below turns into an Error result.
                manageCertificateProfile = _manageCertificateProfileList.FirstOrDefault(x => x.Id == profileId);
                // 個別に自動化の設定となるようにパラメータをセットする
                actionParameter.InstantTask.DeviceActionCommon.ManageCertificate.ManageCertificateProfileEntity = JsonUtil.Serialize(manageCertificateProfile);
                // A missing profile ends the scenario with a message carrying the id, e.g.
                // "Profile does not exist.(Profile id = 5)" for profile id 5.
                if (manageCertificateProfile == null)
                {
                    NotifyResult("Profile does not exist.(Profile id = " + profileId + ")");
                    return;
                }
                // An inactive profile ends the run quietly: the status stays as it was, no task
                // log is written and no finished command is sent.
                if (!manageCertificateProfile.Active)
                {
                    return;
                }
                // Target devices are those that DeviceDataHelper.CalcFilterMatch accepts against
                // the profile's TargetDeviceFilters, re-evaluated on every run so newly matching
                // devices are picked up.
                targetDeviceList = allDeviceList
                    .Where(x => DeviceDataHelper.CalcFilterMatch(x, manageCertificateProfile.TargetDeviceFilters))
                    .ToList();
                // If the filters match nothing, the scenario is marked Error rather than run on an
                // empty list.
                if (!targetDeviceList.Any())
                {
                    NotifyResult("Target devices do not exist.(Profile id = " + profileId + ")");
                    return;
                }

                // The stored device ids are replaced by the ids matched right now, so the
                // classifier and the saved scenario work on the profile's current target set.
                actionParameter.DeviceId = targetDeviceList.Select(x => x.MachineId).ToList();
                //　証明書更新インスタント作業処理は認可トークン期限日考慮しない。
                //　ただし、Azure連携ライト版で証明書更新インスタント作業処理を実行する場合はスケジュールの頻度を日次にし認可トークン期限日を考慮する。
                if (_config.SectionAzureConnect.Mode == ModeFilter.Client)
                {
                    // Every schedule of the scenario is changed in memory. The change is saved
                    // only by the UpdateDeviceActionScenario call after the run, and only when the
                    // run gets that far.
                    foreach (var schedule in scenario.ScheduleParameterList)
                    {
                        schedule.Frequency = FrequencyType.Daily;
                    }
                }
                // Saving the updated parameters into the scenario means the later
                // UpdateDeviceActionScenario call persists the device ids and frequency together.
                // The profile snapshot is kept out of the stored parameters.
                var profileEntity = actionParameter.InstantTask.DeviceActionCommon.ManageCertificate.ManageCertificateProfileEntity;
                actionParameter.InstantTask.DeviceActionCommon.ManageCertificate.ManageCertificateProfileEntity = null;
                scenario.ActionParameter = JsonUtil.Serialize(actionParameter);
                // The snapshot is restored after serializing, so the actionParameter passed to the
                // classifier still carries the profile while the stored JSON does not.
                actionParameter.InstantTask.DeviceActionCommon.ManageCertificate.ManageCertificateProfileEntity = profileEntity;
            }
            else
            {
                // Here the profile comes from the snapshot already in the parameters, not from the
                // stored list. Active is not checked, and the device ids and schedules are left as
                // stored.
                manageCertificateProfile = JsonUtil.Deserialize<ManageCertificateProfile>(actionParameter.InstantTask.DeviceActionCommon.ManageCertificate.ManageCertificateProfileEntity);

                if (manageCertificateProfile == null)
                {
                    NotifyResult("Profile does not exist.(Profile id = " + profileId + ")");
                    return;
                }
                // Uses the same filter rule as the local branch, but applied with the snapshot's
                // filters.
                targetDeviceList = allDeviceList
                    .Where(x => DeviceDataHelper.CalcFilterMatch(x, manageCertificateProfile.TargetDeviceFilters))
                    .ToList();
                if (!targetDeviceList.Any())
                {
                    NotifyResult("Target devices do not exist.(Profile id = " + profileId + ")");
                    return;
                }
            }
            
            Logger.Inform(LogCategory.CertificateAutoProvisioning, $"Start manage certificate (Profile Name = {manageCertificateProfile.Name}, Trigger = {(isInstantTask ? "Instant" : "Schedule")})");

            // Runs on the filtered devices with no client data. The result list is later matched
            // to devices by MachineId.
            var result = await ScenarioClassifier.ClassifyAndDoScenarioAsync(_config, scenario, _servers, targetDeviceList,
                    clientDataList: null, actionParameter, _dataBasePath);
            // Done while devicesService is still open, before the scenario status is written.
            await NotifyDeviceDataRefreshAsync(scenario.ActionTypeMainId, result, targetDeviceList, devicesService);

            if (!isClientAzureTask)
            {
                // Only the local-profile path writes a task log through TaskDeInit. Snapshot-based
                // runs skip it and go straight to the status update.
                TaskDeInit(scenario, manageCertificateProfile, result, targetDeviceList);
            }

            using (var manager = new DeviceActionScenarioManager(_dataBasePath))
            {
                // A manual run is marked Executed, while a scheduled run goes back to Waiting so
                // it can fire again.
                scenario.Status = isInstantTask ? DeviceActionScenarioData.TaskStatus.Executed : DeviceActionScenarioData.TaskStatus.Waiting;
                manager.UpdateDeviceActionScenario(scenario);
            }

            // This finished notice is tagged with ManageCertificate, unlike the untagged one
            // NotifyResult sends on failure.
            _servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommand(null, DeviceActionScenarioData.ActionType.ManageCertificate).ToJson());

            //全件マスタ更新日還元
            using (var manager = new PlatformDataManager(_dataBasePath))
            {
                // When no platform data is stored yet, a new record is created; either way the
                // device-master update time is set to now and saved through AddPlatformData.
                var data = manager.GetPlatformData() ?? new PlatformData();
                data.DeviceMasterSettingsLastUpdate = DateTimeOffset.Now;
                manager.AddPlatformData(data);
            }

            if (_config.SectionAzureConnect.Mode == ModeFilter.Client)
            {
                // In client mode, results for devices where IsClientDevice holds are sent first
                // with the flag set to true. Every result, client ones included, is sent again
                // below with false.
                var clientDevices = targetDeviceList.Where(device => device.IsClientDevice()).ToList();
                if (clientDevices.Any())
                {
                    // Keeps only the results whose MachineId belongs to a client device; for
                    // client devices A and B, results for A, B and C reduce to those for A and B.
                    var clientResults = result.Where(res => clientDevices.Select(device => device.MachineId).Contains(res.MachineId)).ToList();
                    NotifyDeviceDataRefresh(clientResults, true);
                }
            }
            NotifyDeviceDataRefresh(result, false);
            Logger.Inform(LogCategory.CertificateAutoProvisioning, $"End manage certificate (Profile Name = {manageCertificateProfile.Name})");
        }

        /// <summary>
        /// Runs an instant task on the requested clients. A client PC (client mode) keeps no client
        /// data, so the scenario receives an empty list.
        /// </summary>
        private async Task DoInstantTaskForClientAsync(DeviceActionScenarioData scenario)
        {
            // The task log is opened before any work, and the same taskLogData is closed by the
            // awaited TaskDeInit at the end.
            var taskLogData = TaskInit(scenario);
            var ap = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            var reqClientIds = ap.ClientId;
            var clientDataList = new List<ClientData>();
            // Outside client mode, the ClientData records for the requested ids are loaded; in
            // client mode the list stays empty as created above.
            if (_config.SectionAzureConnect.Mode != ModeFilter.Client)
            {
                using (ClientDataManager manager = new ClientDataManager(_dataBasePath))
                {
                    clientDataList = manager.GetClientDataRange(reqClientIds);
                }
            }

            // No device list is passed, so the classifier works only from clientDataList and the
            // parameters.
            var result = await ScenarioClassifier.ClassifyAndDoScenarioAsync(_config,
                scenario, _servers, null, clientDataList, ap, _dataBasePath);

            // マシン情報の端末状態などが変更されている場合があるため、要求端末情報を更新する
            await NotifyClientDataRefreshAsync(_config, _dataBasePath);

            // This TaskDeInit overload takes the client list and is awaited, unlike the device
            // overloads used elsewhere.
            await TaskDeInit(taskLogData, scenario, clientDataList,
                result,
                ap);
        }
        
        /// <summary>
        /// Sends SNMP network settings to an unconfigured device found by MAC, waits for it to
        /// answer at the new IP, scans it, and swaps the placeholder record for the scanned one.
        /// The single result is Normal0 on success, Cyclic when the device is unreachable or the
        /// scan fails, AlreadyExist when the scanned record is not found, and otherwise the SNMP
        /// call's own code.
        /// </summary>
        private async Task DoConfigureUnConfiguredDeviceAsync(DeviceActionScenarioData scenario)
        {
            var taskLogData = TaskInit(scenario);
            var ap = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            var setting = ap.InstantTask.DeviceActionNetwork.ConfigureUnconfiguredDevice;
            // A single result object is filled in on whichever path is taken and added to result
            // exactly once.
            var res = new UmbrellaCallbackResult();

            var result = new List<UmbrellaCallbackResult>();
            // （未設定端末情報発見時と）同じ処理
            var tmpResult = await SnmpFunctionScenario.SetUnConfigureDeviceAsync(
                setting.MacAddress.Replace(":", string.Empty), // SetUnConfigureDevice内でFormat.PlotConfigMacを使うため'-'は外しておく
                setting.IpAddress, setting.SubnetMask, setting.Gateway, setting.BootMethod,
                setting.DeviceMaker,
                _config.SectionSnmp.ConvertToSnmpConfig(), scenario.CancellationTokenSource.Token);
            // The manager stays open for the later RemoveDevice, the second GetDeviceList and the
            // refresh call.
            using var manager = new DeviceManager(_dataBasePath);
            var deviceDataList = manager.GetDeviceList();
            var tmpMac = setting.MacAddress;
            // The lookup uses the MAC exactly as given, colons included, while the SNMP call
            // received it with colons removed, e.g. "00:11:22:33:44:55" becomes "001122334455".
            var unconDev = deviceDataList.FirstOrDefault(x => x.MacAddress == tmpMac);
            // Without a matching record the task log is closed as Error with a count of 0. The
            // SNMP request has already been sent by this point.
            if (unconDev == null)
            {
                // ここに入ることは無い
                taskLogData.Status = TaskStatus.Error;
                TaskDeInit(taskLogData, scenario, 0);
                return;
            }

            // Only Normal0 from the SNMP call goes on to the reachability check and the scan; any
            // other code is reported as is below.
            if (tmpResult == CallbackResult.Normal0)
            {
                // スキャンできるかチェック
                if (!await DeviceUtil.IsDeviceWakeUp(setting.IpAddress, 10))
                {
                    // タイムアウト内にスキャンできるようにはならない
                    res.MachineId = unconDev.MachineId;
                    // The device did not become reachable within the wait given to IsDeviceWakeUp,
                    // so the placeholder's id is reported with Cyclic.
                    res.Result = CallbackResult.Cyclic;
                    result.Add(res);
                    TaskDeInit(taskLogData, scenario, deviceDataList, result, ap);
                    return;
                }

                // Scans only the one new IP address.
                var scanRet =
                    await AddDevicesScenario.AddDeviceAsync(new List<string> { setting.IpAddress }, _config, _dataBasePath,
                        default, true).ConfigureAwait(false);
                // Here only a return of exactly 1 counts as success, while DoAddDeviceAsync treats
                // any positive value as success.
                if (scanRet == 1)
                {
                    // 本来はまだDBの中に入っていないためここでの削除は不要
                    manager.RemoveDevice(unconDev.MachineId);

                    // The list is re-read after the removal, so a record found by the same MAC is
                    // the one written by the scan.
                    deviceDataList = manager.GetDeviceList();
                    var addedDevice = deviceDataList.FirstOrDefault(x => x.MacAddress == tmpMac);
                    if (addedDevice == null)
                    {
                        // ここに入ることは無い。DBにIP情報が反映されるまでに時間がかかるため
                        res.MachineId = unconDev.MachineId;
                        // The scan succeeded but no record with this MAC can be read yet, so the
                        // placeholder's id is reported with AlreadyExist.
                        res.Result = CallbackResult.AlreadyExist;
                        result.Add(res);
                        TaskDeInit(taskLogData, scenario, deviceDataList, result, ap);
                        return;
                    }

                    res.MachineId = addedDevice.MachineId;
                    res.Result = CallbackResult.Normal0;
                    result.Add(res);
                    // The list is narrowed to the added device, so the refresh and the task log
                    // cover only that device.
                    deviceDataList.Clear();
                    deviceDataList.Add(addedDevice);
                    await NotifyDeviceDataRefreshAsync(scenario.ActionTypeMainId, result, deviceDataList, manager);
                    TaskDeInit(taskLogData, scenario, deviceDataList, result, ap);
                }
                else
                {
                    // スキャンに失敗
                    res.MachineId = unconDev.MachineId;
                    // The scan returned something other than 1, so the placeholder's id is
                    // reported with Cyclic, the same as an unreachable device.
                    res.Result = CallbackResult.Cyclic;
                    result.Add(res);
                    TaskDeInit(taskLogData, scenario, deviceDataList, result, ap);
                }
            }
            else
            {
                res.MachineId = unconDev.MachineId;
                // The SNMP call's own code becomes the device result unchanged.
                res.Result = tmpResult;
                result.Add(res);
                TaskDeInit(taskLogData, scenario, deviceDataList, result, ap);
            }
        }

        /// <summary>
        /// For each result, finds the client whose ClientPrimaryId equals result.ClientId and
        /// appends an AzureClientResult with the result code and the client's id, name and profile.
        /// Results with no matching client are skipped, and no completed or error counts are set
        /// here.
        /// </summary>
        private void MakeTaskLogClientResults(TaskLogData tData, List<ClientData> clientList, List<UmbrellaCallbackResult> resultList)
        {
            resultList.ForEach(result =>
            {
                var client = clientList.FirstOrDefault(x => x.ClientPrimaryId == result.ClientId);
                if (client == null)
                {
                    return;
                }

                var clientResult = new AzureClientResult
                {
                    Result = result.Result,
                    ClientInfo = new ClientInfo()
                    {
                        ClientId = client.ClientPrimaryId,
                        ClientName = client.ClientName,
                        ProfileName = client.ProfileName
                    }
                };
               
                tData.ClientResults.Add(clientResult);

            });
        }

        /// <summary>
        /// Builds task-log device entries by matching each result to a device on MachineId;
        /// unmatched results add no entry. A result with certificate messages adds one entry per
        /// certificate, so a device with 3 certificates adds 3 entries. A result without messages
        /// adds one entry with an empty ManageCertResultInfo.
        /// </summary>
        private void MakeTaskLogDataDeviceResults(TaskLogData tData, List<DeviceData> deviceDataList, List<UmbrellaCallbackResult> resultList)
        {
            resultList.ForEach(result =>
            {
                var dev = deviceDataList.FirstOrDefault(x => x.MachineId == result.MachineId);
                if (dev == null)
                {
                    // ここに入ることは無い
                    return;
                }

                if(result.ManageCertResultMessage.Count > 0)
                {
                    foreach (var cert in result.ManageCertResultMessage)
                    {
                        var devResult = new DeviceResult
                        {
                            Result = result.Result,
                            MachineInfo = new MachineInfo
                            {
                                Contact = dev.Contact,
                                FirmVersion = new FirmVersion()
                                {
                                    FirmVersionMain = dev.MainFirmwareVersion,
                                    FirmVersionSub = dev.SubFirmwareVersion
                                },
                                Location = dev.Location,
                                ModelName = dev.ModelName,
                                SerialNo = dev.Serial,
                                MachineId = dev.MachineId,
                                CommunicationType = dev.CommunicationType,
                                ManageCertResultInfo = new ManageCertResultInfo()
                                {
                                    CommonName = cert.CommonName,
                                    Type = cert.Type,
                                    CurrentExpiryDate = cert.CurrentExpiryDate,
                                    NewExpiryDate = cert.NewExpiryDate,
                                    Result = cert.Result,
                                    IsModified = cert.IsModified
                                }
                            },
                            NetworkSettings = new NetworkSettings
                            {
                                MacAddress = dev.MacAddress,
                                NodeName = dev.NodeName,
                                IpAddress = dev.Ip
                            }
                        };
                        tData.DeviceResults.Add(devResult);
                    }
                }
                else
                {
                    var devResult = new DeviceResult
                    {
                        Result = result.Result,
                        MachineInfo = new MachineInfo
                        {
                            Contact = dev.Contact,
                            FirmVersion = new FirmVersion()
                            {
                                FirmVersionMain = dev.MainFirmwareVersion,
                                FirmVersionSub = dev.SubFirmwareVersion
                            },
                            Location = dev.Location,
                            ModelName = dev.ModelName,
                            SerialNo = dev.Serial,
                            MachineId = dev.MachineId,
                            CommunicationType = dev.CommunicationType,
                            ManageCertResultInfo = new ManageCertResultInfo()
                        },
                        NetworkSettings = new NetworkSettings
                        {
                            MacAddress = dev.MacAddress,
                            NodeName = dev.NodeName,
                            IpAddress = dev.Ip
                        }
                    };
                    tData.DeviceResults.Add(devResult);
                }
            });

            // The counts come from resultList, not from DeviceResults. One complete device with 3
            // certificates gives 3 entries but CompletedDevNum 1, and results with no matching
            // device are still counted.
            tData.CompletedDevNum = resultList.Count(x => AutoConfigurationUtil.IsComplete(x.Result));
            tData.ErrorDevNum = resultList.Count(x => AutoConfigurationUtil.IsError(x.Result));
        }

        
        /// <summary>
        /// Fills the auto-configuration part of the task log from the profile: its scenario list,
        /// trigger and start time, the main ids of its active scenarios, and one device result for
        /// each profile result whose MachineId is found in devList. The device results are then
        /// grouped against the profile's target filters with the smart-filter settings.
        /// </summary>
        private void MakeAutoConfigurationTaskLogData(TaskLogData taskLogData, AutoConfigurationProfile profile,
            List<DeviceData> devList)
        {
            taskLogData.AutoConfigurationTaskLogResult = new AutoConfigurationTaskLogResult()
            {
                DeviceActionScenarioDataList = profile.DeviceActionScenarioDataList,
                Trigger = profile.Trigger,
                StartDateTime = profile.StartDateTime
            };
            // Appends the main id of each active scenario in list order; entries already in
            // AutomationFlowList are kept.
            profile.DeviceActionScenarioDataList.ForEach(
                x => { if (x.Active) taskLogData.AutomationFlowList.Add(x.ActionTypeMainId); });
            var deviceResultList = new List<AutoConfigurationDeviceResult>();
            // Results whose machine is not in devList are skipped, so they do not appear in any
            // filter group.
            profile.AutoConfigurationResultList.ForEach(result =>
            {
                var dev = devList.FirstOrDefault(x => x.MachineId == result.UmbrellaCallbackResult.MachineId);
                if (dev == null)
                {
                    return;
                }

                var deviceResult = new AutoConfigurationDeviceResult()
                {
                    Result = result.UmbrellaCallbackResult.Result,
                    MachineInfo = new MachineInfo
                    {
                        Contact = dev.Contact,
                        FirmVersion = new FirmVersion()
                        {
                            FirmVersionMain = dev.MainFirmwareVersion,
                            FirmVersionSub = dev.SubFirmwareVersion
                        },
                        Location = dev.Location,
                        ModelName = dev.ModelName,
                        SerialNo = dev.Serial,
                        MachineId = dev.MachineId,
                    },
                    NetworkSettings = new NetworkSettings
                    {
                        MacAddress = dev.MacAddress,
                        NodeName = dev.NodeName,
                        IpAddress = dev.Ip
                    },
                    InCompleteFunctionList = result.IncompleteSettingList,
                    Ignored = result.Ignore
                };

                deviceResultList.Add(deviceResult);
            });
            taskLogData.AutoConfigurationTaskLogResult.AutoConfigurationFilterAndMatchDeviceResults =
                AutoConfigurationUtil.GetTargetDeviceFilterAndMatchedDeviceResults(
                    profile.TargetDeviceFilters, deviceResultList, _config.SectionSmartFilter);
        }

        /// <summary>
        /// Maps auto-configuration results to a task status. With failedNum 0 and two results, one
        /// of them needing attention, the result is Warning1. An empty list also gives Warning1,
        /// and only a non-empty list with no attention results gives Normal.
        /// </summary>
        private TaskStatus GetAutoconfigurationTaskStatus(List<AutoConfigurationResult> list, int failedNum)
        {
            // エラー（適用エラー含む）が1台でも存在する場合は「エラー」
            if (failedNum > 0)
            {
                return TaskStatus.Error;
            }

            // 要注意が存在するか未設定端末がいない場合は「要注意」
            if (list.IsEmpty() || list.Any(x => UmbrellaCallbackResult.IsAttention(x.UmbrellaCallbackResult.Result)))
            {
                return TaskStatus.Warning1;
            }

            return TaskStatus.Normal;
        }
        /// <summary>
        /// Picks the add method from the parameters. AddUsb wins over AddAzure, and the address
        /// list is used only when neither flag is set.
        /// </summary>
        private async Task DoAddDeviceAsync(DeviceActionScenarioData scenario)
        {
            var taskLogData = TaskInit(scenario);
            var ap = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            int scanRet;
            if (ap.InstantTask.DeviceActionCommon.AddDevice.AddUsb)
            {
                scanRet = await AddDevicesScenario.AddDeviceUsbAsync(_config, _dataBasePath,
                    scenario.CancellationTokenSource.Token);
            }
            else if (ap.InstantTask.DeviceActionCommon.AddDevice.AddAzure)
            {
                scanRet = await AddDevicesScenario.AddDeviceAzureAsync(_config, _dataBasePath, scenario.CancellationTokenSource.Token);
            }
            else
            {
                scanRet = await AddDevicesScenario.AddDeviceAsync(ap.InstantTask.DeviceActionCommon.AddDevice.AddDeviceList, _config,
                    _dataBasePath, scenario.CancellationTokenSource.Token, true);
            }
            // Any positive scan return counts as success. The same value is passed to TaskDeInit
            // as the count.
            taskLogData.Status = scanRet > 0 ? TaskStatus.Normal : TaskStatus.Error;
            TaskDeInit(taskLogData, scenario, scanRet);
        }
    }
}

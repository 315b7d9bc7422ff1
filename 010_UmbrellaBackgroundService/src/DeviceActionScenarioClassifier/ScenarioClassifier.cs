using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.BackgroundService.DeviceActionScenario;
using Umbrella.BackgroundService.DeviceActionScenario.AutoProvisioning;
using Umbrella.BackgroundService.DeviceActionScenario.CryptPjl;
using Umbrella.BackgroundService.DeviceActionScenario.CustomUiDeploy;
using Umbrella.BackgroundService.DeviceActionScenario.Deploy;
using Umbrella.BackgroundService.DeviceActionScenario.LightSolution;
using Umbrella.BackgroundService.DeviceActionScenario.LoadFirmware;
using Umbrella.BackgroundService.DeviceActionScenario.Send;
using Umbrella.BackgroundService.DeviceActionScenario.Snmp;
using Umbrella.BackgroundService.DeviceActionScenario.BrotherOnlineRegistration;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.DeviceManager;

namespace Umbrella.BackgroundService.DeviceActionScenarioClassifier
{
    /// <summary>
    /// Sends a device action scenario to the scenario class of its action type, with the
    /// parameters its action parameter holds, and returns one result per target.
    /// </summary>
    public static class ScenarioClassifier
    {
        /// <summary>
        /// scenario must not be null; a null device or client list counts as empty.
        /// </summary>
        public static async Task<List<UmbrellaCallbackResult>> ClassifyAndDoScenarioAsync(ConfigurationControl config, DeviceActionScenarioData scenario,
            NamedPipeServerManager servers, List<DeviceData> deviceDataList, List<ClientData> clientDataList, ActionParameter ap, string dbPath)
        {
            var devs = deviceDataList ?? new List<DeviceData>();
            var results = new List<UmbrellaCallbackResult>();
            // Without a token source the scenario cannot be cancelled.
            var token = scenario.CancellationTokenSource?.Token ?? CancellationToken.None;
            var id = scenario.DeviceActionScenarioId;
            var password = ap?.InstantTask?.DevicePassword;
            var useNodeName = config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename;
            var max = config.SectionPreferences.ConnectionMax;
            var snmp = config.SectionSnmp.ConvertToSnmpConfig();
            var network = ap?.InstantTask?.DeviceActionNetwork;
            var common = ap?.InstantTask?.DeviceActionCommon;
            Logger.Inform(LogCategory.ServiceDoActionScenario, $"Classify scenario {scenario.ActionTypeMainId} (Id = {id}, devices = {devs.Count})");

            // Guards are tried top to bottom and the first match wins, so reordering cases of one
            // action type changes which scenario runs.
            switch (scenario.ActionTypeMainId)
            {
                case DeviceActionScenarioData.ActionType.Snmp when network?.ConfigureNetworkSettings != null:
                    // The using spans the await, so the device manager is disposed only after
                    // configuring finishes.
                    using (var deviceManager = new DeviceManager(dbPath))
                        return await SnmpFunctionScenario.ConfigureNetworkSettingsAsync(config, scenario, servers, devs, ap, deviceManager);
                // A password change of the SetDevicePassword subtype is an initial change and gets
                // no current password. Any other change passes the task's password as the current
                // one.
                case DeviceActionScenarioData.ActionType.Snmp when network?.SetDevicePassword != null && scenario.ActionTypeSubId == DeviceActionCommon.DeviceActionSubtype.SetDevicePassword:
                    return await SnmpFunctionScenario.ChangeInitialPasswordAsync(devs, network.SetDevicePassword.DevicePassword, config, dbPath, results, token, servers, id, useNodeName, max);
                case DeviceActionScenarioData.ActionType.Snmp when network?.SetDevicePassword != null:
                    return await SnmpFunctionScenario.SetDevicePasswordAsync(devs, password, network.SetDevicePassword.DevicePassword, config, dbPath, results, token, servers, id, useNodeName, max);
                case DeviceActionScenarioData.ActionType.Snmp when network?.RebootDevice != null:
                    return await SnmpFunctionScenario.DeviceRebootAsync(devs, password, snmp, results, token, servers, id, useNodeName, max);
                case DeviceActionScenarioData.ActionType.Snmp when network?.ResetDevice != null:
                    return await SnmpFunctionScenario.DeviceResetAsync(devs, password, snmp, results, token, servers, id, useNodeName, max);
                // These three share one order: crypt PJL, then setting file, then plain file. None
                // of them set means the scenario is not found.
                case DeviceActionScenarioData.ActionType.SendFile:
                case DeviceActionScenarioData.ActionType.Send:
                case DeviceActionScenarioData.ActionType.SendCryptPjl:
                    if (common?.Send?.SendCryptPjl != null)
                        return await CryptPjlScenario.SetCryptPjlDataAsync(devs, common.Send.SendCryptPjl.File, common.Send.SendCryptPjl.SolutionProviderId, password, snmp, results, token, servers, id, useNodeName, max);
                    if (common?.Send?.ApplyDeviceSettingFile != null)
                        return await new DeployScenario().DeployAsync(devs, common.Send.ApplyDeviceSettingFile.SettingFile, password, common.Send.ApplyDeviceSettingFile.EdpkPassword, results, config, token, servers, id, useNodeName);
                    if (common?.Send?.SendFile != null)
                        return await new SendScenario().SendAsync(devs, common.Send.SendFile.File, password, dbPath, results, config, token, servers, id, useNodeName, max);
                    break;
                case DeviceActionScenarioData.ActionType.Deploy:
                    // The order here is apply, then retrieve, then Mapply.
                    if (common?.ApplyDeviceSettingFile != null)
                        return await new DeployScenario().DeployAsync(devs, common.ApplyDeviceSettingFile.SettingFile, password, common.ApplyDeviceSettingFile.EdpkPassword, results, config, token, servers, id, useNodeName);
                    if (common?.RetrieveDeviceSettingFile != null)
                        return await RetrieveAsync(common.RetrieveDeviceSettingFile);
                    if (common?.Mapply != null)
                        return await new DeployScenario().MapplylocalAsync(devs, common.Mapply.DeploymentProfilePath, common.Mapply.ZipPassword, results, config, token, servers, id, useNodeName);
                    break;
                case DeviceActionScenarioData.ActionType.RetrieveDeviceSettings when common?.RetrieveDeviceSettingFile != null:
                    return await RetrieveAsync(common.RetrieveDeviceSettingFile);
                case DeviceActionScenarioData.ActionType.EditAndSendConfigFile when common?.RetrieveDeviceSettingFile != null:
                    // The settings stay in memory (no file kept) and wait in the service for the setting file editor; each
                    // device's .edpk passes through a folder of its own.
                    common.RetrieveDeviceSettingFile.Output = common.RetrieveDeviceSettingFile.Output ?? System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName())).FullName;
                    var retrieved = await RetrieveAsync(common.RetrieveDeviceSettingFile);
                    // Only ClientResult entries with content go to the editor; the others are
                    // returned as they came.
                    foreach (var r in retrieved.OfType<ClientResult>().Where(c => c.Content != null))
                    {
                        // Each result's device must be in devs; First throws otherwise.
                        var editDev = devs.First(d => d.MachineId == r.MachineId);
                        // The editor's one-item queue takes one device; one it has no room for did not reach the editor.
                        if (!Umbrella.PF.BusinessLogic.Deploy.DevInfoWithEditor.EditBefore.TryAdd(new EditorDevInfo { DeviceId = editDev.MachineId, ModelName = editDev.ModelName, Serial = editDev.Serial, DevicePassword = password, FileData = (await Umbrella.PF.BusinessLogic.Deploy.DevInfoWithEditor.FileDataToZipAsync(r.Content)).ToList() }))
                            r.Result = CallbackResult.Failure;
                    }
                    return retrieved;
                case DeviceActionScenarioData.ActionType.DeviceMaster when common?.ApplyDeviceSettingFile != null:
                    // The settings the setting file editor sent back for each device, applied as a setting file.
                    foreach (var dev in devs)
                    {
                        // The editor must have sent back data for every device, because
                        // edited.FileData is read without a check.
                        var edited = Umbrella.PF.BusinessLogic.Deploy.DevInfoWithEditor.GetEditAfterData(dev.MachineId);
                        // Every device uses the same temp file name. Deploys run one at a time, so
                        // each file is written, deployed and deleted before the next.
                        var settingFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), common.ApplyDeviceSettingFile.SettingFile);
                        System.IO.File.WriteAllBytes(settingFile, Umbrella.PF.BusinessLogic.Deploy.DevInfoWithEditor.FileDataDecompression(edited.FileData.ToArray()));
                        await new DeployScenario().DeployAsync(new List<DeviceData> { dev }, settingFile, password, common.ApplyDeviceSettingFile.EdpkPassword, results, config, token, servers, id, useNodeName);
                        System.IO.File.Delete(settingFile);
                    }
                    return results;
                case DeviceActionScenarioData.ActionType.ManageCertificate when common?.ManageCertificate?.ManageCertificateProfileEntity != null:
                    // Certificates are read from the folder of the device certificate file.
                    var certProfile = common.ManageCertificate.ManageCertificateProfileEntity.Deserialize<Umbrella.Common.Data.AutoProvisioning.ManageCertificateProfile>();
                    var certOptions = new Umbrella.Common.Deployment.ManageCertificateCommandOptions { Password = certProfile.DevicePassword, InputDir = System.IO.Path.GetDirectoryName(certProfile.DeviceCertificateFile),
                        Period = certProfile.DaysRemaining, ListOnly = certProfile.ListOnly, DeviceCertificatePassword = certProfile.DeviceCertificatePassword };
                    // ListOnly only lists certificates by their days remaining; otherwise they are
                    // managed.
                    results.AddRange(certOptions.ListOnly ? await Umbrella.PF.BusinessLogic.CertificationInfo.ListCertInfoManager.ListCertInfoAsync(config, devs, certOptions.Password, certOptions.Period).ConfigureAwait(false)
                        : await new Umbrella.PF.BusinessLogic.Deploy.Deploy().ManageCertificateAsync(null, devs, certOptions, config, new List<Umbrella.Common.Data.Deploy.ManageCertCallbackResult>(), token).ConfigureAwait(false));
                    // The service's task log counts a device whose certificates were handled as finished.
                    results.Where(r => r.Result == CallbackResult.Success).ToList().ForEach(r => r.Result = CallbackResult.TaskFinished);
                    return results;
                case DeviceActionScenarioData.ActionType.Mapply when common?.Mapply != null:
                    return await new DeployScenario().MapplylocalAsync(devs, common.Mapply.DeploymentProfilePath, common.Mapply.ZipPassword, results, config, token, servers, id, useNodeName);
                case DeviceActionScenarioData.ActionType.ApplyProfile when ap?.AutoConfigurationTask?.ApplyProfile != null:
                // Both action types run the same apply-profile actions, without awaiting.
                case DeviceActionScenarioData.ActionType.AddToGroup when ap?.AutoConfigurationTask?.ApplyProfile != null:
                    return DiscoveryAutomation.DiscoveryAutomation.ExecuteApplyProfile(ap.AutoConfigurationTask.ApplyProfile.ApplyActions, devs, config,
                        AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, "\\user"), dbPath);
                case DeviceActionScenarioData.ActionType.CommonButtonPressActivate:
                    // Each device's login with the task's password; the programs open the remote panel of a device that
                    // let it in at https:// + ExtendedParam.
                    return (await SnmpFunctionScenario.CheckDevicePasswordAsync(devs, password, config, useNodeName, max)).Select(r => (UmbrellaCallbackResult)new CloudConnectionResult
                        { MachineId = r.MachineId, Result = r.Result, ExtendedParam = r.Result == CallbackResult.Success ? devs.First(d => d.MachineId == r.MachineId).Ip : null }).ToList();
                // Only a client-mode service answers RequestToDiscover here. Any other
                // DefaultValueDecision runs as client PC tasks through the cloud connection.
                case DeviceActionScenarioData.ActionType.DefaultValueDecision when scenario.ActionTypeSubId == (int)DeviceActionScenarioData.ClientSubType.RequestToDiscover
                                                                               && config.SectionAzureConnect.Mode == ModeFilter.Client:
                    // A client asked by the master (through Azure) discovers its devices, then answers its task rows by its client id.
                    var clientProfile = config.SectionAzureProfile.First(p => !string.IsNullOrEmpty(p.ModeClientId));
                    await new Umbrella.BackgroundService.DeviceActionScenario.Discovery.DiscoveryScenario().DiscoveryScenarioAsync(config, dbPath, token, false, true).ConfigureAwait(false);
                    // Success is reported once discovery has returned. MachineId and ClientId both
                    // carry the client id.
                    results.Add(new UmbrellaCallbackResult { MachineId = clientProfile.ModeClientId, ClientId = clientProfile.ModeClientId, Result = CallbackResult.Success });
                    // The answer goes to that profile's table under the scenario's own transaction
                    // ids.
                    await Umbrella.PF.BusinessLogic.Azure.Azure.UpdateInstantTaskResultAsync(clientProfile.TableUri, ProxyHelper.CreateWebProxy(config.SectionProxy), scenario.AzureTransactionIdList, results, null).ConfigureAwait(false);
                    return results;
                case DeviceActionScenarioData.ActionType.DefaultValueDecision:
                    return await CloudConnectionScenario.DoClientTaskAsync(clientDataList ?? new List<ClientData>(), scenario, config, token).ConfigureAwait(false);
                case DeviceActionScenarioData.ActionType.FirmwareUpdate:
                    // Only an explicit false just checks for updates; true, or no
                    // AutoCheckFirmwareUpdate at all, loads firmware.
                    if (common?.AutoCheckFirmwareUpdate?.AutoCheck == false)
                        return await LoadFirmwareScenario.FirmwareUpdateCheckerAsync(devs, dbPath, results, ProxyHelper.CreateWebProxy(config.SectionProxy), snmp, token, servers, id, useNodeName, max);
                    return await LoadFirmwareScenario.LoadFirmwareAsync(devs, password, dbPath, results, config, token, servers, id, useNodeName, max);
                case DeviceActionScenarioData.ActionType.CustomUiDeploy when common?.ManageSolution?.DeployCustomUi != null:
                    var customUi = common.ManageSolution.DeployCustomUi;
                    return await CustomUiDeployScenario.SetCustomUiDataAsync(devs, customUi.CustomUiFile, password, customUi.WriteLockPassword, snmp, results, token, servers, id, useNodeName, max);
                // When both are set, deploying the custom UI wins over setting the write lock.
                case DeviceActionScenarioData.ActionType.CustomUiDeploy when common?.ManageSolution?.WriteLockCustomUi != null:
                    var writeLock = common.ManageSolution.WriteLockCustomUi;
                    return await CustomUiDeployScenario.SetCustomUiDataWriteLockAsync(devs, writeLock.WriteLock, password, writeLock.WriteLockPassword, snmp, results, token, servers, id, useNodeName, max);
                // A TempId selects the command-id activation ahead of the general activation
                // below.
                case DeviceActionScenarioData.ActionType.LightSolution when common?.ManageSolution?.ActivateLightSolution?.TempId != null:
                    // The master's activation of devices this machine reaches (AzureScenarioUtil.AddLsInfoToScenario).
                    var lsInfo = common.ManageSolution.ActivateLightSolution;
                    return new LightSolutionScenario(AppInfo.GetProductName(AppInfo.Pro4RegistryPath), AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath))
                        .ActivateWithCommandIdList(config, devs, results, lsInfo.TempId, lsInfo.CommandIds ?? new Dictionary<string, List<string>>(), lsInfo.ToolVersion, lsInfo.EnvId, lsInfo.Language);
                case DeviceActionScenarioData.ActionType.LightSolution when common?.ManageSolution?.ActivateLightSolution != null:
                    var ls = new LightSolutionScenario(AppInfo.GetProductName(AppInfo.Pro4RegistryPath), AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath));
                    // Each progress result is sent to the pipe clients as a scenario-running
                    // command; with no servers nothing is sent.
                    return await ls.LsActivateAsync(result => servers?.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(id, result).ToJson()),
                        config, scenario, devs, password, common.ManageSolution.ActivateLightSolution);
                // LightSolution with ManageSolution set but no activation falls through to
                // scenario-not-found.
                case DeviceActionScenarioData.ActionType.LightSolution when common?.ManageSolution == null:
                    return await new LightSolutionScenario(AppInfo.GetProductName(AppInfo.Pro4RegistryPath), AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath))
                        .RecoveryAsync(result => servers?.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(id, result).ToJson()), config, scenario, devs, password);
                case DeviceActionScenarioData.ActionType.BrotherOnlineRegistration when common?.BrotherOnlineRegistration != null:
                    var bor = common.BrotherOnlineRegistration;
                    return await new BrotherOnlineRegistrationScenario().RegisterDeviceWithBrotherOnlineAsync(devs, password, bor.PinCode, snmp, dbPath, results, token, servers, id,
                        bor.EditProxySettings ? bor.Proxy : null, useNodeName, max);
                case DeviceActionScenarioData.ActionType.DeviceMasterSettings when common?.DeviceMasterSettings?.DeviceMasterSettingsEntity != null:
                    return await new DeviceMasterSettingsScenario().DeviceMasterSettingsAsync(devs, common.DeviceMasterSettings.DeviceMasterSettingsEntity.Deserialize<Umbrella.Common.Data.AutoProvisioning.DeviceMasterSettingsProfile>(), dbPath, results,
                        ProxyHelper.CreateWebProxy(config.SectionProxy), config, token, servers, id, useNodeName, max, scenario.ScheduleParameterList.Any());
            }

            // An action type (or parameter) no scenario class serves: each target is told so.
            Logger.Warn(LogCategory.ServiceDoActionScenario, $"No scenario for {scenario.ActionTypeMainId} (Id = {id})");
            // Devices and clients both get a not-found result, so every target is answered.
            results.AddRange(devs.Select(dev => new UmbrellaCallbackResult { MachineId = dev.MachineId, Result = CallbackResult.ScenarioNotFound }));
            results.AddRange((clientDataList ?? new List<ClientData>()).Select(client => new UmbrellaCallbackResult { ClientId = client.ClientPrimaryId, Result = CallbackResult.ScenarioNotFound }));
            return results;

            // The helper uses this method's devices, password, results list and token.
            Task<List<UmbrellaCallbackResult>> RetrieveAsync(RetrieveDeviceSettingFile retrieve) =>
                new DeployScenario().RetrieveAsync(devs, retrieve.Output, password, retrieve.BackupItems, results, config, token, servers, id, useNodeName, null, retrieve.NeedOutputFile);
        }
    }
}

/*
 * Handles byte packets that arrive on a named pipe. Each packet is decoded as UTF-16 text and
 * appended to _commandBuffer, which persists between calls, and the complete commands are split
 * off it. Each command is then handled by type, in order. Reload commands rebuild shared lists
 * from the database and swap them in under their locks. Cancel and query commands act on the
 * in-memory scenario list. Permission, Azure and export requests write their results back through
 * _servers. Awaited steps pause the loop, and the rest of the batch resumes after them.
 */
using Umbrella.BackgroundService.AutoConfiguration;
using static Umbrella.Common.Message.MessageConstants;
using Umbrella.BackgroundService.DiscoveryAutomation;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.PF.BusinessLogic.TaskLogListExport;
using System.ServiceProcess;
using System.Text;
using Umbrella.Common.Message;
using Umbrella.DataService.DiscoveryAutomationManager;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Threading;
using Umbrella.Common.Data.Azure;
# pragma warning disable IDE0060
# pragma warning disable CA1822

namespace Umbrella.BackgroundService
{
	/// <summary>
	/// Classes that inherit the following Service Base;
	/// executed when operating as a Windows Service/
	/// </summary> 
	public partial class BackgroundService : ServiceBase
	{
		/// <summary>
		/// Received
		/// </summary>
		/// <param name="pipeId">Pipe ID</param>
		/// <param name="revBuf">Received Packet</param>
		private async void Rcv(int pipeId, byte[] revBuf)
		{
			try
			{
				// Encoding.Unicode is UTF-16 little-endian. Trailing NUL characters come from zero
				// padding in the receive buffer and are trimmed. For example, a 10-byte buffer
				// holding "AB" followed by six zero bytes decodes to "AB" plus three NULs, which
				// becomes "AB".
				_commandBuffer += Encoding.Unicode.GetString(revBuf).TrimEnd('\0');
				// Whatever DeserializeAll hands back as rest becomes the new buffer. Text it does
				// not consume is therefore joined to the front of the next packet rather than
				// lost.
				var (commands, rest) = UmbrellaCommand.DeserializeAll(_commandBuffer);
				_commandBuffer = rest;

				foreach (var command in commands)
				{
					switch (command?.Type)
					{
						// A null command, or a null Type, is skipped without error.
						case null:
							break;
						// These types are accepted and need no action in this handler. Listing
						// them keeps them from reaching the default branch, which throws.
						case CommandType.InitService:
						case CommandType.UpdateScenarioList:
						case CommandType.ScenarioHasBeenStarted:
						case CommandType.ScenarioHasBeenFinished:
						case CommandType.ResponseInstantTaskInterimResults:
						case CommandType.UpdateConfigFinished:
						case CommandType.ExtensiblePermissionCheckResult:
						case CommandType.ServiceStatus:
						case CommandType.ClientConnected:
						case CommandType.ClientDisconnected:
							break;
						case CommandType.UpdateScenario:
							{
								// The full scenario list is reloaded from the database. Status,
								// InterimResults and CancellationTokenSource are in-memory run
								// state, so they are copied from the old entry with the same id.
								// Without this, running scenarios would lose their progress and
								// could no longer be cancelled.
								List<DeviceActionScenarioData> scenarios;
								using (var db = new DeviceActionScenarioManager(_dataBasePath))
								{
									scenarios = db.GetDeviceActionScenario();
								}
								scenarios.ForEach(scenario =>
								{
									// If _scenarioList is null, the ?. yields null and no state is
									// carried over. Scenarios with new ids keep their database
									// values.
									var oldScenario = _scenarioList?.FirstOrDefault(x =>
										x.DeviceActionScenarioId == scenario.DeviceActionScenarioId);
									if (oldScenario is not null)
									{
										scenario.Status = oldScenario.Status;
										scenario.InterimResults =
											oldScenario.InterimResults;
										scenario.CancellationTokenSource =
											oldScenario.CancellationTokenSource;
									}
								});
								// The swap and CheckScenario run under the same lock, so
								// CheckScenario sees the new list before any other holder of the
								// lock can change it.
								lock (_scenarioListLock)
								{
									_scenarioList = scenarios;
									CheckScenario();
								}
								// Other clients are told only when the sender asks for it. pipeId
								// is passed on to NotifyUpdateScenario.
								if (command.AllClientSend)
								{
									NotifyUpdateScenario(pipeId);
								}
								break;
							}
						case CommandType.UpdateConfig:
							// Schedule data is rebuilt under the scenario lock. Profile names, the
							// client notice, the ini log and FinishedUpdateConfig follow in this
							// order.
							lock (_scenarioListLock)
							{
								SetScheduleDataAndMore();
							}
							DiscoveryAutomationManager.UpdateDiscoveryAutomationProfilesName(_config, _dataBasePath);
							if (command.AllClientSend)
							{
								NotifyUpdateConfig(pipeId);
							}
							_config.OutputIniFileToLog();
							FinishedUpdateConfig();
							break;
						case CommandType.CancelScenario:
							{
								// The scenario is looked up by id in the current in-memory list.
								var cancelScenario = _scenarioList.FirstOrDefault(x =>
									x.DeviceActionScenarioId == command.ScenarioId);
								if (cancelScenario is null)
								{
									Logger.Debug(LogCategory.BackgroundService, "No CancelScenario");
									// This break leaves only this case. Commands later in the
									// same batch still run.
									break;
								}
								else if (cancelScenario.Status == DeviceActionScenarioData.TaskStatus.Wait)
								{
									Logger.Debug(LogCategory.BackgroundService, "CommandType.CancelScenario Waiting");
									// A waiting scenario has not started, so it is cancelled in
									// place. The Cancel status is saved to the database before the
									// UpdateScenarioList broadcast, so clients that reload will
									// see it. Clean-up then differs for BackupRestore scenarios.
									cancelScenario.Status = DeviceActionScenarioData.TaskStatus.Cancel;
									using (var db = new DeviceActionScenarioManager(_dataBasePath))
									{
										db.UpdateDeviceActionScenario(cancelScenario);
									}
									_servers.Write(UmbrellaCommand.CreateUpdateScenarioListCommand().ToJson());
									if (cancelScenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.BackupRestore)
									{
										TaskCancelDeInitForClient(cancelScenario);
									}
									else
									{
										TaskCancelDeInit(cancelScenario);
									}
									// This leaves only this case, so later commands in this batch
									// still run.
									break;
								}
								else if (cancelScenario.CancellationTokenSource is null)
								{
									Logger.Debug(LogCategory.BackgroundService, "CommandType.CancelScenario Null");
									// A running scenario without a token source cannot be
									// cancelled, so this command is ignored and the rest of the
									// batch still runs.
									break;
								}

								// A running scenario is cancelled on the thread pool. The handler
								// does not wait for it, so the rest of the batch is not held up.
								// The returned task is discarded.
								_ = Task.Run(() =>
								{
									taskCancel(cancelScenario);
								});
								break;
							}
						case CommandType.GetInstantTaskInterimResults:
							{
								// A response is written only when the id is found. An unknown id
								// gets no reply.
								var scenario = _scenarioList.FirstOrDefault(x =>
									x.DeviceActionScenarioId == command.ScenarioId);
								if (scenario is not null)
								{
									_servers.Write(UmbrellaCommand.ResponseInstantTaskInterimResultsCommand(
										scenario.DeviceActionScenarioId, scenario.InterimResults).ToJson());
								}

								break;
							}
						case CommandType.UpdateTaskStatus:
							if (command.AllClientSend)
							{
								NotifyUpdateTaskStatus(pipeId);
							}
							break;
						case CommandType.ExtensiblePermissionCheck:
							// The write and read permission checks take the same path and action
							// type. Each Notify method sends its own result.
							NotifyWritePermissionCheckResult(command.Path,
								command.ActionType);
							break;
						case CommandType.ExtensibleReadPermissionCheck:
							NotifyReadPermissionCheckResult(command.Path,
								command.ActionType);
							break;
						case CommandType.FilePathPermissionCheck:
							NotifyFilePathPermissionCheckResult(command.Config);
							break;
						case CommandType.RemoveOldFlowFromAutoConfigProfile:
							NotifyRemoveOldFlowFromAutoConfigProfileResult();
							break;
						case CommandType.ValidateDeploymentProfile:
							NotifyValidateDeploymentProfileResult(command.Path, command.ZipPassword);
							break;
						case CommandType.UpdateScheduledTaskScenario:
							// UpdateScheduledTaskScenario returns the list to keep. Assigning it
							// under the lock replaces the shared list in one step.
							lock (_scenarioListLock)
							{
								using (var deviceActionScenarioManager = new DeviceActionScenarioManager(this._dataBasePath))
								{
									this._scenarioList = this.UpdateScheduledTaskScenario(deviceActionScenarioManager, this._scenarioList, this._config);
								}
							}
							break;
						case CommandType.UpdateDeviceListScenario:
							lock (_scenarioListLock)
							{
								using (var deviceActionScenarioManager = new DeviceActionScenarioManager(this._dataBasePath))
								{
									this.UpdateDeviceListScenario(deviceActionScenarioManager);
								}
							}
							break;
						case CommandType.UpdateAutoConfigProfile:
							// The profile list is reloaded under its own lock, and the scenario
							// list is then rebuilt under the scenario lock. The two locks are
							// taken one after the other, never nested. The
							// UpdateDeviceMasterSettingsProfile and UpdateManageCertificateProfile
							// cases below use the same pattern.
							lock (_acProfileListLock)
							{
								_autoConfigurationProfileList = GetAutoConfigurationProfile();
							}
							lock (_scenarioListLock)
							{
								_scenarioList = UpdateScheduledAutoConfigurationScenario(_scenarioList, _autoConfigurationProfileList);
							}
							break;
						case CommandType.UpdateDeviceMasterSettingsProfile:
							lock (_dmsProfileListLock)
							{
								_deviceMasterSettingsProfileList = GetDeviceMasterSettingsProfiles();
							}
							lock (_scenarioListLock)
							{
								_scenarioList = UpdateDeviceMasterSettingsScenario(_scenarioList, _deviceMasterSettingsProfileList);
							}
							break;
						case CommandType.UpdateManageCertificateProfile:
							lock (_mcProfileListLock)
							{
								_manageCertificateProfileList = GetManageCertificateProfiles();
							}
							lock (_scenarioListLock)
							{
								_scenarioList = UpdateManageCertificateScenario(_scenarioList, _manageCertificateProfileList);
							}
							break;
						case CommandType.ConvertDiscoveryAutomationDataToAutoConfigurationProfile:
							// When the device is automatically managed, the Discovery Automation Profile is deleted
							// Convert to Auto Configuration Profile in advance because it cannot be referenced
							AutoConfigurationHelper.ConvertDiscoveryAutomationDataToAutoConfigurationProfile(this._dataBasePath, this._config);
							break;
						case CommandType.AzureCheckAccess:
							// This check passes _config. The AzureCheckAccessForUserSetting case
							// below checks the same Uri and Proxy without it. Both send the
							// serialized result back tagged with the command type.
							var accResult = await AzureCommon.CheckAccess(command.ExtendAzureParam.Uri, command.ExtendAzureParam.Proxy, _config);
							this._servers.Write(UmbrellaCommand.CreateAzureActionResultCommand(new AzureCommandData() { ActionParamString = JsonUtil.Serialize(accResult) }, command.Type).ToJson());
							break;
						case CommandType.AzureCheckAccessForUserSetting:
							var accResultForUserSetting = await AzureCommon.CheckAccess(command.ExtendAzureParam.Uri, command.ExtendAzureParam.Proxy);
							this._servers.Write(UmbrellaCommand.CreateAzureActionResultCommand(new AzureCommandData() { ActionParamString = JsonUtil.Serialize(accResultForUserSetting) }, command.Type).ToJson());
							break;
						case CommandType.AzureGetTableSettingsAsync:
							// The first tuple item is ignored. If the settings do not exist, the
							// reply carries null, whatever was returned in tableSettings.
							var (_, hasExistsTableSettings, tableSettings) = await AzureCommon.GetTableAzureSettingAsync(command.ExtendAzureParam.Profile, command.ExtendAzureParam.Proxy, "BRAdmin");
							tableSettings = hasExistsTableSettings ? tableSettings : null;
							this._servers.Write(UmbrellaCommand.CreateAzureActionResultCommand(new AzureCommandData() { ActionParamString = JsonUtil.Serialize(tableSettings) }, command.Type).ToJson());
							break;
						case CommandType.AzureUpdateTableSettingsAsync:
							var res = await AzureCommon.UpdateTableAzureSettingsAsync(command.ExtendAzureParam.Profile, command.ExtendAzureParam.Proxy);
							if (!res)
							{
								this._servers.Write(UmbrellaCommand.CreateAzureActionResultCommand(new AzureCommandData() { ActionParamString = JsonUtil.Serialize(res) }, command.Type).ToJson());
								// On failure, the false result goes to the client and the template
								// update is skipped. Later commands in this batch still run.
								break;
							}
							// Runs only after the settings update succeeds. The client then gets
							// the serialized template instead of a boolean.
							var template = await AzureCommon.UpdateTableTemplateAsync(command.ExtendAzureParam.Profile, command.ExtendAzureParam.Proxy);

							this._servers.Write(UmbrellaCommand.CreateAzureActionResultCommand(new AzureCommandData() { ActionParamString = JsonUtil.Serialize(template) }, command.Type).ToJson());
							break;
						case CommandType.AzureUpdateTableClientAsync:
							// No result data is sent. A separate "finished" command tells the
							// client the update is done.
							await AzureCommon.UpdateTableClientAsync(_config);
							this._servers.Write(UmbrellaCommand.CreateUpdateTableClientHasBeenFinishedCommand().ToJson());
							break;
						case CommandType.AzureUpdateTableDeviceDataAsync:
							using (var devMng = new DeviceManager(_dataBasePath))
							{
								// ActionParamList carries the ids used to select devices from the
								// local database.
								var devs = devMng.GetDeviceList(command.ExtendAzureParam.ActionParamList);
								await AzureCommon.UpdateTableDeviceDataAsync(
									command.ExtendAzureParam.Profile,
									command.ExtendAzureParam.Proxy,
									devs);

								this._servers.Write(
									UmbrellaCommand.CreateAzureActionResultCommand(null, command.Type).ToJson());
							}
							break;
						case CommandType.AzureUpdateTableDeviceProgressAsync:
							using (var devMng = new DeviceManager(_dataBasePath))
							{
								// Enum.Parse throws if the string is not a RegisterStatus name.
								// The catch below logs it.
								var status = (RegisterStatus)Enum.Parse(typeof(RegisterStatus),
									command.ExtendAzureParam.ActionParamString);
								var devs = devMng.GetDeviceList(command.ExtendAzureParam.ActionParamList);
								// The result is a dictionary keyed by MachineId, with a success
								// flag and a status for each device.
								var result = await AzureCommon.UpdateTableDeviceProgressAsync(devs, status, _config);
								var updateDevs = new List<DeviceData>();
								devs.ForEach(d =>
								{
									// Devices absent from the result are left out of updateDevs,
									// so their stored RegisterStatus is not touched.
									if (!result.TryGetValue(d.MachineId, out var registerResult))
									{
										return;
									}

									// On success the reported status is stored. A failed request
									// for NotRegister still marks the device NotRegister. Any
									// other failure keeps its current status but is still written
									// back. For example, with status NotRegister and a failed
									// entry, d.RegisterStatus becomes NotRegister.
									if (registerResult.IsSuccess)
									{
										d.RegisterStatus = registerResult.Status;
									}
									else if (status == RegisterStatus.NotRegister)
									{
										d.RegisterStatus = RegisterStatus.NotRegister;
									}
									updateDevs.Add(d);
								});
								// Only the RegisterStatus property is written for the selected
								// devices.
								devMng.UpdateSpecifiedDeviceProperties(updateDevs, new List<string> { "RegisterStatus" });
								// Each result becomes one "MachineId,IsSuccess,Status" string. For
								// example, key "M1" with a failed NotRegister result gives
								// "M1,False,NotRegister".
								var resultData = new AzureCommandData()
								{
									ActionParamList = result.Select(r => string.Format("{0},{1},{2}",
											r.Key, r.Value.IsSuccess, r.Value.Status))
										.ToList()
								};

								this._servers.Write(
									UmbrellaCommand.CreateAzureActionResultCommand(resultData, command.Type).ToJson());
							}
							break;
						case CommandType.AzureUpdateTableDeviceImageAsync:
							await AzureCommon.UpdateTableDeviceImageAsync(
								command.ExtendAzureParam.Profile,
								command.ExtendAzureParam.Proxy,
								command.ExtendAzureParam.ActionParamList);

							this._servers.Write(
								UmbrellaCommand.CreateAzureActionResultCommand(null, command.Type).ToJson());
							break;
						case CommandType.AzureDeleteTableDataBatchAsync:
							// Every row key is paired with the same partition key from
							// ActionParamString. For example, "P" with ["r1","r2"] gives (P,r1)
							// and (P,r2).
							List<(string pKey, string rowKey)> deletedTableKeys = command.ExtendAzureParam.ActionParamList
									.Select(rowKey => (command.ExtendAzureParam.ActionParamString, rowKey)).ToList();
							var antCreationResultResponses = await AzureCommonBase.DeleteTableDataBatchAsync(command.ExtendAzureParam.Uri, command.ExtendAzureParam.Proxy, deletedTableKeys);
							this._servers.Write(
								UmbrellaCommand.CreateAzureActionResultCommand(new AzureCommandData { ActionParamString = (antCreationResultResponses != null).ToString() }, command.Type).ToJson());
							break;
						case CommandType.TaskLogListExport:
							{
								// Path holds the export target, and write permission on it is
								// checked before anything is exported.
								string id = command.Path;
								if (!WritePermissionCheck(id))
								{
									var lang = LanguageId.English;
									// The language is found by comparing enum names with the
									// configured Lang as text. English is used when nothing
									// matches, and the localized message then goes back with a
									// false result.
									Enum.GetValues(typeof(LanguageId)).OfType<LanguageId>().ToList().ForEach(n =>
									{
										if (n.ToString() == _config.SectionPreferences.Lang.ToString())
										{
											lang = n;
										}
									});
									this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommandWithTaskLogExport(false, Message2Str.GeFilePathPermissionsCheckString(lang)).ToJson());
									// The export is refused when the target cannot be written.
									// The rest of the batch still runs.
									break;
								}

								// Task Log List Export
								var (success, message) = await new TaskLogListExport().DoTaskLogListExport(this._config.SectionPreferences, command.TaskLogList, id);
								this._servers.Write(UmbrellaCommand.CreateScenarioHasBeenFinishedCommandWithTaskLogExport(success, message).ToJson());
								break;
							}
						default:
							// Any type not listed here throws. The catch below logs it.
							throw new ArgumentOutOfRangeException();
					}
				}
			}
			catch (Exception e)
			{
				// The error is logged here, since no caller of an async void method can catch it.
				Logger.Error(LogCategory.BackgroundService, e.Message ?? "");
			}
		}
	}
}

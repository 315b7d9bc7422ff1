/*
 * Turns a task event into a snack-bar notification for the main window. With no command, the
 * CreateTaskType the UI has just created picks a created, started or updated message, often filled
 * with the target-device count from the creating view model. With a command, only response
 * commands and scenario-end data notices are examined. Discovery and refresh endings clear
 * IsSearching and report completion. Other actions report only when the given task log is Aborted,
 * usually with a callback that opens that task's detail. Discover and refresh notices go out
 * through DiscoverSnackBarSubjectOnNext, and all others through SnackBarSubjectOnNext.
 */
using System;
using Livet;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Documents;
using Bralenix.Services;
using Reactive.Bindings;
using System.Reactive;
using System.Windows.Controls.Primitives;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.ApplicationCommunication;
using UmbrellaUIModules;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Device;
using UmbrellaUIModules.Properties;
using UmbrellaUIModules.Common.UserControls;

namespace Bralenix.ViewModels
{
	public partial class MainWindowViewModel : ViewModel
	{
		/// <summary>
		/// All parameters are optional, so a call with none takes the command-less path with
		/// taskType Unknow. Unknow matches no case and returns without a notice. Callers pass
		/// taskType and vm when a task is created, or pass command and the matching task log when a
		/// response arrives. The task may be null, and then no error notice can be raised.
		/// </summary>
		private void ShowSnackBar(UmbrellaCommand command = null, CreateTaskType taskType = CreateTaskType.Unknow, CreateTaskCommonViewModel vm = null, TaskLogData task = null)
		{
			// A null command marks the local, just-created side of a task; the response path
			// starts after the return below.
			if (command == null)
			{
				switch (taskType)
				{
					// Discovery and AddDevice share the discover-start text, while Refresh and
					// UpdateSpecificDevice below share the refresh-start text. Both offer a Cancel
					// button bound to CancelDiscover and forward the task type.
					case CreateTaskType.Discovery:
					case CreateTaskType.AddDevice:
						DiscoverSnackBarSubjectOnNext(Resources.SNACKBAR_DISCOVER_START, string.Empty, Properties.Resources.Common_Button_Cancel, true, taskType, CancelDiscover);
						break;
					case CreateTaskType.Refresh:
					case CreateTaskType.UpdateSpecificDevice:
						DiscoverSnackBarSubjectOnNext(Resources.SNACKBAR_REFRESH_START, string.Empty, Properties.Resources.Common_Button_Cancel, true, taskType, CancelDiscover);
						break;
					case CreateTaskType.FirmwareUpdate:
						// The device count is read from vm with a null-conditional, so a null vm
						// gives a null argument, which string.Format writes as an empty string.
						// With three target devices the count argument is 3.
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Resources.SNACKBAR_TASK_FIRMWARE, vm?.TargetDeviceList.List.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					// OpenEws, like DeleteDevice further down, has an empty case, so the break
					// leads to the return with no notice.
					case CreateTaskType.OpenEws:
						break;
					case CreateTaskType.RebootDevice:
						// Each CREATED case differs only in the task label passed as the first
						// format argument.
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Resources.SNACKBAR_TASK_REBOOT, vm?.TargetDeviceList.List.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.RemotePanel:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Resources.SNACKBAR_TASK_REMOTEPANEL, vm?.TargetDeviceList.List.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.EditDeviceSettings:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Resources.SNACKBAR_TASK_EDIT, vm?.TargetDeviceList.List.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.PasswordSettings:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Resources.SNACKBAR_TASK_PASSWORD, vm?.TargetDeviceList.List.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.ManageSolutions:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Resources.SNACKBAR_TASK_SOLUTION, vm?.TargetDeviceList.List.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.SendFiles:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Resources.SNACKBAR_TASK_SENDFILE, vm?.TargetDeviceList.List.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.BackupDeviceSetting:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Resources.SNACKBAR_TASK_BACKUP, vm?.TargetDeviceList.List.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.EditSettingsWithEditor:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Resources.SNACKBAR_TASK_BACKUP, vm?.TargetDeviceList.List.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.SendfileWithEditor:
						// SendfileWithEditor passes a fixed count of 1 instead of reading vm, and
						// takes its label from the shared task resources.
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Properties.Resources.Common_Task_ApplyEditedSettings, 1), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.ResetNetworkSettings:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED, Resources.SNACKBAR_TASK_RESET, vm?.TargetDeviceList.List.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.SendDeviceLog:
						// The log and notification cases read the profile count through an
						// as-cast. A vm that is not a ScheduledTaskViewModel, or a null vm, yields
						// a null count and an empty slot in the UPDATED text.
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_UPDATED, Resources.SNACKBAR_TASK_LOG, (vm as ScheduledTaskViewModel)?.ProfileList.Value.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.SendDeviceStatus:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_UPDATED, Resources.SNACKBAR_TASK_NOTIFICATION, (vm as ScheduledTaskViewModel)?.ProfileList.Value.Count), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.DeviceMasterSettings:
						// The UPDATED2, STARTED and CREATED2 texts take only the task label, with
						// no device count.
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_UPDATED2, Properties.Resources.Common_Task_MasterSettings), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.RunDeviceMasterSettings:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_STARTED, Properties.Resources.Common_Task_MasterSettings), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.ManageCertificate:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_UPDATED2, Properties.Resources.Common_Task_ManageCertificate), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.RunManageCertificate:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_STARTED, Properties.Resources.Common_Task_ManageCertificate), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.SendTestMailStart:
						// On this path, test-mail start is the only SnackBarSubjectOnNext call
						// that forwards its own task type, together with a progress ring.
						SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_TEST_MAIL, string.Empty, Properties.Resources.Common_Button_Close, taskType: CreateTaskType.SendTestMailStart, isProgressRing: true);
						break;
					case CreateTaskType.DeleteDevice:
						break;
					case CreateTaskType.Autoconfiguration:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_STARTED, Properties.Resources.Common_Task_AutoConfiguration), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.SettingsUpload:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED2, Resources.SNACKBAR_TASK_SETTINGSUPLOAD), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.RequestToDiscover:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED2, Resources.SNACKBAR_TASK_REQUESTTODISCOVER), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.UpdateSasKey:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED2, Resources.SNACKBAR_TASK_UPDATESASKEY), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.ChangeSettingLockPassword:
						SnackBarSubjectOnNext(string.Format(Resources.SNACKBAR_TASK_CREATED2, Resources.SNACKBAR_TASK_CHANGESETTINGLOCKPASSWORD), string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case CreateTaskType.TaskLogExport:
						// Log export also shows a progress ring but sends Unknow as its type; its
						// finish notice comes from the LogExportResult case below.
						SnackBarSubjectOnNext(Properties.Resources.TaskActionDetailUserControl_ListViewItem_ExportLogToFile, string.Empty, Properties.Resources.Common_Button_Close, taskType: CreateTaskType.Unknow, isProgressRing: true);
						break;
					// Any type without a case, Unknow included, returns here with no notice.
					default:
						return;
				}

				// Returning here keeps the null command from reaching command.Type below, which
				// would throw.
				return;
			}

			// Only response commands and the service's notice that a scenario ended are handled
			// here. Any other command type falls through and shows nothing.
			if (command.Type == CommandType.ResponseCommand || (command.Type == CommandType.DataUpdateNotice && command.ScenarioId.HasValue))
			{
				// Tasks that TaskViewModel marks as hidden for this action type and subtype get no
				// notice. A command without ActionSubType skips this check and goes straight on to
				// the switch.
				if (command.ActionSubType.HasValue &&
					TaskViewModel.IsHiddenTask(command.ActionType, command.ActionSubType.Value))
				{
					return;
				}

				// The switch is keyed on the action type alone. Error cases also use the task log
				// passed in, and a few use the command's subtype.
				switch (command.ActionType)
				{
					// These cases show the discover-finished text with the new-device count (a
					// discovery or an add ends so), where a missing AddDeviceNum counts as 0.
					// IsSearching is cleared first so the search state ends together with the notice.
					case DeviceActionScenarioData.ActionType.Discover:
					case DeviceActionScenarioData.ActionType.AddDeviceRemote:
						IsSearching.Value = false;
						DiscoverSnackBarSubjectOnNext(Resources.SNACKBAR_DISCOVER_FINISH, $"{command.AddDeviceNum.GetValueOrDefault()} {Resources.SNACKBAR_DISCOVER_FINISH_NEW_DEVICE}", Properties.Resources.Common_Button_Close);
						break;
					// Refresh endings also clear IsSearching but report no device count.
					case DeviceActionScenarioData.ActionType.Refresh:
					case DeviceActionScenarioData.ActionType.ResponseRefresh:
						IsSearching.Value = false;
						DiscoverSnackBarSubjectOnNext(Resources.SNACKBAR_REFRESH_FINISH, string.Empty, Properties.Resources.Common_Button_Close);
						break;
					case DeviceActionScenarioData.ActionType.FirmwareUpdateRequest:
					case DeviceActionScenarioData.ActionType.ResponseApplyFirmware:
						// For this and most of the following actions, success shows nothing. Only
						// an Aborted task log raises an error notice, and a null task counts as
						// not aborted.
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							// The error notice pairs the generic error title with the action
							// label. It hands TasksTabViewModel and the task log along with a
							// callback that takes a tasks-tab view model and a log and opens that
							// log in the instant task view.
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_FIRMWARE, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
							});
						}
						break;
					case DeviceActionScenarioData.ActionType.ResponseRemotePanel:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_REMOTEPANEL, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
							});
						}
						break;
					case DeviceActionScenarioData.ActionType.RebootDeviceRequest:
					case DeviceActionScenarioData.ActionType.ResponseApplySettings:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							// The label depends on the settings subcommand stored in
							// ActionTypeSubId. For example, a Reboot sub id gives the reboot
							// label, and DevicePassword and DevicePasswordReset share the password
							// label.
							string type = string.Empty;
							switch (task.ActionTypeSubId)
							{
								case (int)SettingsCommandType.Reboot:
									type = Resources.SNACKBAR_TASK_REBOOT;
									break;
								case (int)SettingsCommandType.EditDeviceSettings:
									type = Resources.SNACKBAR_TASK_EDIT;
									break;
								case (int)SettingsCommandType.AutoConfiguration:
									type = Properties.Resources.Common_Task_SetUnConfigured;
									break;
								case (int)SettingsCommandType.NetworkReset:
									type = Resources.SNACKBAR_TASK_RESET;
									break;
								case (int)SettingsCommandType.DevicePassword:
								case (int)SettingsCommandType.DevicePasswordReset:
									type = Resources.SNACKBAR_TASK_PASSWORD;
									break;
								default:
									// This return leaves the whole method, not just the inner
									// switch, so an aborted task with an unmapped sub id shows no
									// notice.
									return;
							}
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, type, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
							});
						}
						break;
					case DeviceActionScenarioData.ActionType.ApplySettingFileRequest:
					case DeviceActionScenarioData.ActionType.ResponseApplySettingFile:
					// Setting-file and ICU-settings responses share the solution label.
					case DeviceActionScenarioData.ActionType.ResponseApplyIcuSettings:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_SOLUTION, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
							});
						}
						break;
					case DeviceActionScenarioData.ActionType.SendFileRequest:
					// Send-file requests and responses share the send-file label.
					case DeviceActionScenarioData.ActionType.ResponseSendFile:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_SENDFILE, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
							});
						}
						break;
					case DeviceActionScenarioData.ActionType.ResponseApplyEditedSettings:
						// Edited-settings responses are split by the command's subtype. ApiSetting
						// reports with the backup label, and FileUpload and Apply report with the
						// send-file label. Any other subtype shows nothing, even when the task is
						// aborted.
						if (command.ActionSubType == (int)ExecuteType.ApiSetting && task != null && task.Status == TaskStatus.Aborted)
						{
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_BACKUP, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
							});
						}
						else if (task != null && task.Status == TaskStatus.Aborted && (command.ActionSubType == (int)ExecuteType.FileUpload || command.ActionSubType == (int)ExecuteType.Apply))
						{
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_SENDFILE, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
							});
						}
						break;
					case DeviceActionScenarioData.ActionType.ResponseBackupSettings:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_BACKUP, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
							});
						}
						break;
					// Editor-based file sends report with the apply-edited-settings label used
					// when the task was created.
					case DeviceActionScenarioData.ActionType.ResponseSendFileWithEditor:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Properties.Resources.Common_Task_ApplyEditedSettings, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
							});
						}
						break;
					case DeviceActionScenarioData.ActionType.ResponseSetAccessKey:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							string type = string.Empty;
							// Laundry settings sub ids map to their own labels in the same way as
							// the settings sub ids above. An unknown sub id returns from the
							// method without a notice.
							switch (task.ActionTypeSubId)
							{
								case (int)LaundrySettingsCommandType.SettingsUpload:
									type = Resources.SNACKBAR_TASK_SETTINGSUPLOAD;
									break;
								case (int)LaundrySettingsCommandType.RequestToDiscover:
									type = Resources.SNACKBAR_TASK_REQUESTTODISCOVER;
									break;
								case (int)LaundrySettingsCommandType.UpdateSasKey:
									type = Resources.SNACKBAR_TASK_UPDATESASKEY;
									break;
								case (int)LaundrySettingsCommandType.ChangeSettingLockPassword:
									type = Resources.SNACKBAR_TASK_CHANGESETTINGLOCKPASSWORD;
									break;
								default:
									return;
							}
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, type, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
							});
						}
						break;
					case DeviceActionScenarioData.ActionType.ResponseTest:
						// The three test-mail responses follow one pattern. On abort, a Log
						// subtype gets a test-mail failure text that names the mail kind, and any
						// other subtype gets the generic error text. None of these error notices
						// carries a navigation callback.
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							if (command.ActionSubType == (int)TestMailType.Log)
							{
								SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_TEST_MAIL_LOG, Resources.SNACKBAR_TASK_TEST_MAIL_FAILED, Properties.Resources.Common_Button_Close, NotificationType.Error);
							}
							else
							{
								SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_LOG, Properties.Resources.Common_Button_Close, NotificationType.Error);
							}
						}
						else if (command.ActionSubType == (int)TestMailType.Log)
						{
							// A finished Log-subtype test sends empty texts with
							// SendTestMailSucceed as the task type, so the success is signalled by
							// the type alone.
							SnackBarSubjectOnNext(string.Empty, string.Empty, string.Empty, taskType: CreateTaskType.SendTestMailSucceed);
						}
						break;
					// This follows the same pattern as ResponseTest, using the notification
					// labels.
					case DeviceActionScenarioData.ActionType.ResponseDeviceList:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							if (command.ActionSubType == (int)TestMailType.Log)
							{
								SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_TEST_MAIL_NOTIFICATION, Resources.SNACKBAR_TASK_TEST_MAIL_FAILED, Properties.Resources.Common_Button_Close, NotificationType.Error);
							}
							else
							{
								SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_NOTIFICATION, Properties.Resources.Common_Button_Close, NotificationType.Error);
							}
						}
						else if (command.ActionSubType == (int)TestMailType.Log)
						{
							SnackBarSubjectOnNext(string.Empty, string.Empty, string.Empty, taskType: CreateTaskType.SendTestMailSucceed);
						}
						break;
					// This follows the same pattern again, using the list labels.
					case DeviceActionScenarioData.ActionType.SendTestMailListResponse:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							if (command.ActionSubType == (int)TestMailType.Log)
							{
								SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_TEST_MAIL_LIST, Resources.SNACKBAR_TASK_TEST_MAIL_FAILED, Properties.Resources.Common_Button_Close, NotificationType.Error);
							}
							else
							{
								SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_LIST, Properties.Resources.Common_Button_Close, NotificationType.Error);
							}
						}
						else if (command.ActionSubType == (int)TestMailType.Log)
						{
							SnackBarSubjectOnNext(string.Empty, string.Empty, string.Empty, taskType: CreateTaskType.SendTestMailSucceed);
						}
						break;
					case DeviceActionScenarioData.ActionType.ResponseDeviceError:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							// Connection errors are reported without task navigation.
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Resources.SNACKBAR_TASK_CONNECTION_ERROR, Properties.Resources.Common_Button_Close, NotificationType.Error);
						}
						break;
					case DeviceActionScenarioData.ActionType.ResponseAutoConfiguration:
						if (task != null && task.Status == TaskStatus.Aborted)
						{
							// Auto-configuration errors navigate through
							// AutoconfigurationViewModel rather than the instant task view.
							SnackBarSubjectOnNext(Resources.SNACKBAR_TASK_ERROR, Properties.Resources.Common_Task_AutoConfiguration, Properties.Resources.Common_Button_Close, NotificationType.Error, false, null, CreateTaskType.Unknow, TasksTabViewModel, task, true, (taskTabVm, taskLog) =>
							{
								NavigateToTaskDetail(taskTabVm.AutoconfigurationViewModel.Value, taskLog);
							});
						}
						break;
					case DeviceActionScenarioData.ActionType.LogExportResult:
						// TaskLogListCsvResult picks the outcome, and this case reads no task log.
						// True gives the export label, a colon and the completed label as a normal
						// notice. False gives the export label, a colon and the failed label as an
						// error.
						if (command.TaskLogListCsvResult)
						{
							SnackBarSubjectOnNext(string.Format(string.Concat(Properties.Resources.TaskActionDetailUserControl_ListViewItem_ExportLogToFile, ": ", Properties.Resources.Common_TaskStatus_Completed)), string.Empty, Properties.Resources.Common_Button_Close);
						}
						else
						{
							SnackBarSubjectOnNext(string.Format(string.Concat(Properties.Resources.TaskActionDetailUserControl_ListViewItem_ExportLogToFile, ": ", Resources.SNACKBAR_TASK_TEST_MAIL_FAILED)), string.Empty, Properties.Resources.Common_Button_Close, NotificationType.Error);
						}
						break;
					// These scenario and device actions match explicitly, but like any unlisted
					// action they fall to the break and show nothing.
					case DeviceActionScenarioData.ActionType.DeviceMasterSettingsRequest:
					case DeviceActionScenarioData.ActionType.DeviceMasterSettingsResponse:
					case DeviceActionScenarioData.ActionType.ManageCertificateRequest:
					case DeviceActionScenarioData.ActionType.ManageCertificateResponse:
					case DeviceActionScenarioData.ActionType.AzureCommandRequest:
					case DeviceActionScenarioData.ActionType.AzureCommandResponse:
					case DeviceActionScenarioData.ActionType.DeleteDeviceRequest:
					case DeviceActionScenarioData.ActionType.DeleteDeviceResponse:
					case DeviceActionScenarioData.ActionType.DeviceActionScenarioResult:
					case DeviceActionScenarioData.ActionType.DeviceActivityResult:
					default:
						break;
				}
			}
		}
	}
}

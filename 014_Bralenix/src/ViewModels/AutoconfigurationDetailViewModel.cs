/*
 * Shows the detail page of one auto-configuration task log. The user can mark selected device rows
 * as ignored or resume them, and can write all rows to a CSV report. The constructor combines
 * SelectionChangedCommand with SelectedIndex into two enable flags and binds the Ignore and Resume
 * commands to them; when handed an AutoConfigurationPageViewModel, it also fills that view model's
 * schedule and flow fields from the stored result. Ignore and Resume both go through SetIngore,
 * which flips the row flags, starts a profile save that is not awaited, and re-fires
 * SelectionChangedCommand so both flags are recomputed. Export builds its rows with
 * CreateResultList, which takes status text from GetStatusString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Bralenix.Models;
using Bralenix.Services;
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;
using Microsoft.WindowsAPICodePack.Dialogs;
using Livet;

using Reactive.Bindings;
using Umbrella.Common;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// TaskVm must hold a log before any command or predicate runs, because every one of them reads
    /// TaskVm.Value without a null check.
    /// </summary>
    public class AutoconfigurationDetailViewModel : ViewModel
    {
        /// <summary>
        /// Set once in the constructor from the log passed in, and read by every command
        /// afterwards.
        /// </summary>
        public ReactiveProperty<TaskDataLogViewModel> TaskVm { get; } = new ReactiveProperty<TaskDataLogViewModel>();

        /// <summary>
        /// Stays null unless the sub view model passed to the constructor is an
        /// AutoConfigurationPageViewModel.
        /// </summary>
        public ReactiveProperty<AutoConfigurationPageViewModel> SubVm { get; } = new ReactiveProperty<AutoConfigurationPageViewModel>();

        /// <summary>
        /// Built on every read by joining two resource strings with a single space.
        /// </summary>
        public string Title => Bralenix.Properties.Resources.Common_Text_Detail_Mess + " " + Bralenix.Properties.Resources.Common_Task_AutoConfiguration;

        /// <summary>
        /// Created in the constructor from IgnoreEnable, so the command can execute only while that
        /// flag is true.
        /// </summary>
        public ReactiveCommand IgnoreCommand { get; }
        /// <summary>
        /// Created in the constructor from ResumeEnable, so the command can execute only while that
        /// flag is true.
        /// </summary>
        public ReactiveCommand ResumeCommand { get; }

        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        //レポートの出力
        public ReactiveCommand ExportCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Executing this command is what triggers recomputing both enable flags. CombineLatest
        /// needs one value from each source, so both flags stay at false until this command has run
        /// at least once.
        /// </summary>
        public ReactiveCommand SelectionChangedCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// -1 means no row is selected, and both enable predicates return false for it before they
        /// look at any row.
        /// </summary>
        public ReactiveProperty<int> SelectedIndex { get; } = new ReactiveProperty<int>(-1);

        /// <summary>
        /// Holds the latest result of the ignore predicate and starts at false, the default for
        /// bool, until the first recomputation.
        /// </summary>
        public ReactiveProperty<bool> IgnoreEnable { get; }
        public ReactiveProperty<bool> ResumeEnable { get; }

        /// <summary>
        /// Emits false each time Cancel runs; callers subscribe to it to learn that the page was
        /// left without a result.
        /// </summary>
        public IObservable<bool> ResultObservable { get; }

        public AutoconfigurationDetailViewModel(IPageNavigationService service, TaskDataLogViewModel taskDataLogVm, CreateTaskCommonViewModel subVm)
        {
            // Must be assigned before the profile lookup below, which reads ProfileId from this
            // log.
            TaskVm.Value = taskDataLogVm;

            // Do runs once per subscriber on each Cancel, so navigation back happens only if
            // something subscribes to ResultObservable. When service is null, false is still
            // emitted but no navigation happens.
            ResultObservable = CancelCommand.Select(_ => false).Do(_ =>
            {
                service?.GoBack();
            });

            // The lookup runs once, here, and waits on Result. FirstOrDefault gives null when no
            // profile matches. Both predicates below capture this value, so later profile saves do
            // not change it.
            var profile = PlatformAccess.Instance.GetAutoConfigurationProfileListAsync(new List<string> { TaskVm.Value.ProfileId }).Result.FirstOrDefault(); // タスクログからプロファイルが見つからない可能性があるので

            // 初期化を解除する
            IgnoreEnable = SelectionChangedCommand.CombineLatest(SelectedIndex, (x, y) =>
            {
                // With nothing selected in the list, neither action is offered, whatever the row
                // flags hold.
                if (y == -1)
                {
                    return false;
                }

                // Ignore is offered only when every selected row has IsActurallyDevice set, has an
                // error status per AutoConfigurationUtil.IsError, and is not already ignored, and
                // the profile was found. Example: two selected error rows, one already ignored,
                // gives false. When no row has IsSelected set, All over an empty sequence returns
                // true, even if profile is null.
                return TaskVm.Value.ResultList.Where(r => r.IsSelected.Value).All(r => r.IsActurallyDevice.Value && AutoConfigurationUtil.IsError(r.Status.Value) && !r.IsIgnored.Value && profile != null);
            }).ToReactiveProperty();

            // 初期化除外する
            ResumeEnable = SelectionChangedCommand.CombineLatest(SelectedIndex, (x, y) =>
            {
                if (y == -1)
                {
                    return false;
                }

                // Resume needs every selected row to be already ignored. For a selection of one
                // ignored and one non-ignored row, this gives false, and so does the ignore
                // predicate, so neither action is offered.
                return TaskVm.Value.ResultList.Where(r => r.IsSelected.Value).All(r => r.IsActurallyDevice.Value && r.IsIgnored.Value && profile != null);
            }).ToReactiveProperty();

            // Export opens a modal dialog and runs synchronously inside the command handler.
            ExportCommand.Subscribe(() => Export());

            // ToReactiveCommand ties the command's executable state to the values IgnoreEnable
            // pushes.
            IgnoreCommand = IgnoreEnable.ToReactiveCommand();
            IgnoreCommand.Subscribe(() => Ignore());

            // Same pattern as Ignore: the command can execute only while ResumeEnable is true.
            ResumeCommand = ResumeEnable.ToReactiveCommand();
            ResumeCommand.Subscribe(() => Resume());

            // Any other sub view model type leaves SubVm null and skips filling the schedule
            // fields.
            if (subVm is AutoConfigurationPageViewModel con)
            {
                SubVm.Value = con;

                // When the log carries no auto-configuration result, the sub view model keeps
                // whatever values it was built with.
                var conResult = TaskVm.Value.AutoConfigurationResult.Value;
                if (conResult != null)
                {
                    // Only a Schedule trigger checks the at-the-time option; every other trigger
                    // value unchecks it.
                    SubVm.Value.AtTheTimeIsChecked.Value = conResult.Trigger == TriggerType.Schedule;
                    // SelectDate takes only the date part, while StartTime below keeps the full
                    // date and time of the same value.
                    SubVm.Value.SelectDate.Value = conResult.StartDateTime.DateTime.Date;
                    SubVm.Value.StartTime.Value = conResult.StartDateTime.DateTime;
                    // Passes the stored scenario list so the sub view shows the flows that were
                    // configured for this task.
                    SubVm.Value.UpdateAutomationFlowList(conResult.DeviceActionScenarioDataList, true);
                }
            }
        }

        /// <summary>
        /// Applies to every row whose IsSelected is true, not just the row at SelectedIndex.
        /// </summary>
        public void Ignore()
        {
            SetIngore(true);
        }

        /// <summary>
        /// Reverses Ignore for the selected rows; it is reachable only through ResumeCommand while
        /// ResumeEnable is true.
        /// </summary>
        public void Resume()
        {
            SetIngore(false);
        }

        // 初期化フラグを更新する
        private void SetIngore(bool ignore)
        {
            // ToList is needed here because ForEach is a List method. The local row flags change
            // at once, before and independently of the profile save.
            TaskVm.Value.ResultList.Where(x => x.IsSelected.Value).ToList().ForEach(x => { x.IsIgnored.Value = ignore; });

            // プロファイルを更新する
            UpdateProfileIngored(TaskVm.Value.ProfileId, ignore, TaskVm.Value.ResultList.Where(x => x.IsSelected.Value).Select(x => x.MachineId.Value).ToList());
            // The profile save above is not awaited, so this re-evaluation runs as soon as the
            // save starts. Example: after Ignore on two selected error rows, IgnoreEnable becomes
            // false and ResumeEnable becomes true (when those rows have IsActurallyDevice set and
            // the profile was found), even before the save ends.
            SelectionChangedCommand.Execute();
        }

        /// <summary>
        /// Fetches the profile again instead of using the instance read in the constructor, so the
        /// save starts from the stored state. ConfigureAwait(true) resumes each continuation on the
        /// captured context.
        /// </summary>
        private async void UpdateProfileIngored(string profileId, bool isIgnore, List<string> machineIds)
        {
            // プロファイルを取得する
            var profileList = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync(new List<string> { profileId }).ConfigureAwait(true);
            // When no profile matches profileId, nothing is saved and no message is shown; the row
            // flags set by SetIngore stay changed.
            if (profileList.Any())
            {
                // プロファイルのリザルトのフラグも更新しておく（UIには関係ないが不整合が起こらないように）
                var profile = profileList.First();
                // Results are matched by UmbrellaCallbackResult.MachineId; results whose machine
                // is not in machineIds keep their Ignore value, and selected IDs with no result in
                // the profile are passed over.
                profile.AutoConfigurationResultList.Where(x => machineIds.Contains(x.UmbrellaCallbackResult.MachineId)).ToList().ForEach(x => { x.Ignore = isIgnore; });

                // プロファイルを保存する
                var saveResult = await PlatformAccess.Instance.AddAutoConfigurationProfileAsync(new List<AutoConfigurationProfile> { profile }).ConfigureAwait(true);
                // A false save result shows an error dialog and returns before the in-memory
                // refresh request. The flags already set on the rows are not rolled back.
                if (!saveResult)
                {
                    // Invoke runs the dialog on the UI thread and blocks until the dialog call
                    // returns.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        new MainWindowService().ShowErrorDialog(Bralenix.Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                    });

                    return;
                }

                // Reached only after a successful save.
                PlatformAccess.Instance.UpdateAutoConfigurationProfile(false); // メモリ上のプロファイル更新要求を投げる（本来なくていいはずだが保険）
            }
        }

        // csv出力
        public void Export()
        {
            // Holds the path of the shared Common Documents folder.
            var edit = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

            // InitialDirectory comes from Path.GetDirectoryName, so the dialog opens in the parent
            // of that shared Documents folder, not in the folder itself.
            var saveFileDialog = new CommonSaveFileDialog
            {
                Title = Bralenix.Properties.Resources.SaveFileDlg_Title_Export2,
                DefaultFileName = "TargetList",
                DefaultExtension = "csv",
                OverwritePrompt = true,
                AlwaysAppendDefaultExtension = true,
                InitialDirectory = Path.GetDirectoryName(edit)
            };

            // The dialog shows only this single filter for CSV files.
            saveFileDialog.Filters.Add(new CommonFileDialogFilter(Bralenix.Properties.Resources.Common_DlgFilter_DeviceListFile, " *.csv"));
            // Replaces the dialog's OK button caption with the export text.
            CommonFileDialogReflector.SetOkButtonText(saveFileDialog, Bralenix.Properties.Resources.SaveFileDlg_Button_Export);

            // When the dialog is cancelled or closed, nothing is written and no message is shown.
            if (saveFileDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                try
                {
                    // CsvUtil returns a success flag and a message. The delimiter is read from
                    // configuration on each export, and the rows come from CreateResultList.
                    var (result, message) = CsvUtil.TargetDeviceListToCsv(CreateResultList(), saveFileDialog.FileName, CsvUtil.GetCsvDelimiterFromConfig());

                    // On success, an information message is shown over the main window.
                    if (result)
                    {
                        Application.Current.Dispatcher?.Invoke(() =>
                        {
                            MessageUtil.ShowMessage(Application.Current.MainWindow, Bralenix.Properties.Resources.Common_Application_Title, Bralenix.Properties.Resources.Message_Info_ExportSucceed, MessageDialogViewModel.MessageType.Info);
                        });
                    }
                    else
                    {
                        // On failure, the message returned by CsvUtil becomes the text of the
                        // error dialog.
                        Application.Current.Dispatcher?.Invoke(() =>
                        {
                            new MainWindowService().ShowErrorDialog(message, Application.Current.MainWindow);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Catches any exception thrown while building the rows or writing the file,
                    // and shows its message directly, without going through the Dispatcher.
                    new MainWindowService().ShowErrorDialog(ex.Message, Application.Current.MainWindow);
                }
            }
        }

        // Export用にリストを作る
        private List<TargetDeviceResult> CreateResultList()
        {
            // Every row in ResultList is exported, whether or not it is selected; the order of the
            // log's rows is kept.
            var result = new List<TargetDeviceResult>();
            TaskVm.Value.ResultList.ToList().ForEach(x =>
            {
                // Status is picked in three steps: rows without IsActurallyDevice use
                // CustomStatus; ignored rows use the ignored text; all others use GetStatusString.
                // Example: a row with IsActurallyDevice set, not ignored, status Unsupported and
                // HasChangedInitialDevicePasswordAction true gets the
                // Unsupported_SetUnConfigDevPwd text.
                result.Add(
                    new TargetDeviceResult
                    {
                        ModelName = x.ModelName.Value,
                        NodeName = x.NodeName.Value,
                        IpAddress = x.IpAddress.Value,
                        MacAddress = x.MacAddress.Value,
                        SerialNumber = x.SerialNumber.Value,
                        Location = x.Location.Value,
                        Contact = x.Contact.Value,
                        MainFirmwareVersion = x.MainFirmwareVersion.Value,
                        SubFirmwareVersion = x.SubFirmwareVersion.Value,
                        MachineId = x.MachineId.Value,
                        Status = x.IsActurallyDevice.Value ? (x.IsIgnored.Value ? Bralenix.Properties.Resources.Common_DeviceResult_Info_Ignored : GetStatusString(x.Status.Value, x.HasChangedInitialDevicePasswordAction.Value)) : x.CustomStatus.Value,
                        IncompleteSettings = x.IncompleteSettings.Value,
                        SmartFilter = x.SmartFilterName.Value
                    });
            });

            return result;
        }

        /// <summary>
        /// Maps a callback result to its display text. A null status skips the switch, so it gets
        /// the generic Other error text, the same as any value with no case.
        /// </summary>
        public static string GetStatusString(CallbackResult? status, bool hasChangedInitialDevicePasswordAction = false)
        {
            if (status != null)
            {
                switch (status)
                {
                    // This group of warning and DoNot codes only breaks out of the switch, so each
                    // of them ends at the final return and shows the generic Other error text.
                    case CallbackResult.ProvisioningPolicyWarningMinimumActiveSecurityDurationIsShort:
                    case CallbackResult.ProvisioningPolicyWarningMinimumRebootDurationIsShort:
                    case CallbackResult.ProvisioningPolicyWarningMinimumWaitDurationAfterResendInitialDeviceInformationNotificationIsShort:
                    case CallbackResult.ProvisioningPolicyWarningNotifyInitialDeviceInformationUntilCertificateIsInstalledIsOFF:
                    case CallbackResult.ProvisioningPolicyWarningProvisioningPolicyModified:
                    case CallbackResult.ProvisioningPolicyWarningForceChangeDhcpSettingToRecommendedSettingIsOff:
                    case CallbackResult.DoNotSetPasswordDueToALowProvisioningPolicy:
                    case CallbackResult.DoNotInstallPackageDueToALowProvisioningPolicy:
                    case CallbackResult.DoNotManageCertificateDueToALowProvisioningPolicy:
                    case CallbackResult.DoNotAutoApplyFilterAllowDueToALowProvisioningPolicy:
                    case CallbackResult.SetPasswordToUnconfiguredDeviceErrorDueToNoAuthenticationMethodsSupported:
                        break;

                    // Every case from here on returns directly; only codes with no return fall
                    // through to the final line.
                    case CallbackResult.Waiting:
                        return Bralenix.Properties.Resources.Common_TaskStatus_Waiting;

                    case CallbackResult.Success:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_Complete;

                    case CallbackResult.NewFirm:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_NewFirmExist;

                    case CallbackResult.NoNewFirm:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_FirmUpToDate;

                    case CallbackResult.NotRunYet:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_NotRun;


                    case CallbackResult.Unsupported:
                        // Unsupported is the only code whose text depends on the second argument.
                        // When the flag is true, the text for setting the password on an
                        // unconfigured device is used; otherwise it is the plain unsupported text,
                        // which is also what callers get when they leave out the argument.
                        return hasChangedInitialDevicePasswordAction == true ? Bralenix.Properties.Resources.Common_DeviceResult_Error_Unsupported_SetUnConfigDevPwd : Bralenix.Properties.Resources.Common_DeviceResult_Error_Unsupported;
                    case CallbackResult.ErrorDueToNotMatchIp:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_GlobalIpAddress;
                    case CallbackResult.Working:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_Working;
                    case CallbackResult.ConnectionError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Connection;
                    case CallbackResult.Activated:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_Activated;
                    case CallbackResult.PartiallyComplete:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_PartiallyComplete;
                    case CallbackResult.UnsupportedSolution:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_SolutionUnsupported;
                    case CallbackResult.UnsupportedSolutionOrActivated:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_SolutionUnsupportedOrActivated;
                    case CallbackResult.NoRepairRequired:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_NoRepairRequired;
                    case CallbackResult.Permission:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Permission;
                    case CallbackResult.WriteLock:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_WriteLock;
                    case CallbackResult.WriteLockPassword:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_WriteLockPassword;
                    case CallbackResult.PasswordError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Password;
                    // Both initial-password failure codes share one text.
                    case CallbackResult.InitialPasswordError:
                    case CallbackResult.SetPasswordToUnconfiguredDeviceAutoconfigurationErrorDueToInvalidInitialPassword:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_InitialPassword;
                    case CallbackResult.PackagePassword:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_PackagePassword;
                    case CallbackResult.Busy:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Busy;
                    case CallbackResult.UnknownCommType:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_UnknowCommType;
                    case CallbackResult.Cancelled:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Cancelled;
                    case CallbackResult.SnmpProcessingError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Snmp;
                    case CallbackResult.ServerProcesssingError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Server;
                    case CallbackResult.DefaultSerial:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_DefaultSerial;
                    case CallbackResult.AuthenticationError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_AuthAccess;
                    case CallbackResult.TimeoutError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Timeout;
                    case CallbackResult.LicenseFailed:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_License;
                    case CallbackResult.InternalProcesssingError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Internal;
                    case CallbackResult.IniFileError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Ini;
                    case CallbackResult.FileWriteFailed:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_FileWrite;
                    case CallbackResult.MismatchSerialNumber:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_MismatchSerial;
                    case CallbackResult.FirmwareUpdateDisable:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_FirmwareUpdateDisable;
                    case CallbackResult.InvalidSolutionId:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_InvalidSolutionId;
                    case CallbackResult.FileExpired:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_FileExpired;
                    case CallbackResult.InvalidFile:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_InvalidFile;
                    case CallbackResult.FileNotFound:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_FileNotFound;
                    case CallbackResult.InvalidDeployFile:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_InvalidDeployFile;
                    case CallbackResult.ConvertToPjlFailed:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_ConvertToPjl;
                    case CallbackResult.ConvertFromPjlFailed:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_ConvertFromPjl;
                    case CallbackResult.DeployComparisonFailed:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_DeployComparison;
                    case CallbackResult.NewerOrSameFirmware:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_DeployLowFirmware;
                    case CallbackResult.NewerOrSameSchema:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_DeployLowSchema;
                    case CallbackResult.DeviceInternalProcesssingError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_DeviceInternal;
                    case CallbackResult.AccLocked:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_AccLocked;
                    case CallbackResult.SnmpV3Only:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_SnmpV3;
                    case CallbackResult.DeviceNotFound:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_DeviceNotFound;
                    case CallbackResult.Initializing:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_Initializing;
                    case CallbackResult.DeviceIsNotRegistered:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_NotRegistered;
                    case CallbackResult.DeviceIsRegistered:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_Registered;
                    case CallbackResult.InvalidPinCode:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_InvalidPinCode;
                    case CallbackResult.NameResolutionFailed:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_NameResolutionFailed;
                    case CallbackResult.DeviceTimeNotSetError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_DateNotSet;
                    case CallbackResult.Port9100Disable:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Port9100Disabled;
                    // A socket error and a failed SSL connection both show the same
                    // unable-to-connect text.
                    case CallbackResult.SocketError:
                    case CallbackResult.SslConnectionFailed:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_UnableToConnect;
                    // These Smartconnect and always-connect codes return the generic Other error
                    // text, the same text used for unmapped codes.
                    case CallbackResult.ErrorDueToSmartconnectShortCode:
                    case CallbackResult.ErrorDueToSmartconnectLocalPort:
                    case CallbackResult.ErrorDueToSmartconnectLocalIpAddress:
                    case CallbackResult.ErrorDueToSmartconnectProxyServerPort:
                    case CallbackResult.ErrorDueToSmartconnectProxyServerIpAddress:
                    case CallbackResult.ErrorDueToSmartconnectGlobalServerPort:
                    case CallbackResult.ErrorDueToSmartconnectGlobalServerIpAddress:
                    case CallbackResult.ErrorDueToAlwaysConnect:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_Other;
                    case CallbackResult.NoChange:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_NoChange;
                    case CallbackResult.Modified:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_Modified;
                    case CallbackResult.InitialDeviceInformationNotificationTransmitError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_ModifiedFailed;
                    case CallbackResult.ProfileInactive:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_ProfileInactive;
                    case CallbackResult.NoProfile:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_NoProfile;
                    case CallbackResult.AutoconfigurationNotStarted:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_NotMasterMode;
                    case CallbackResult.DecryptFailed:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_DecryptFailed;
                    case CallbackResult.EncryptFailed:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_EncryptFailed;
                    case CallbackResult.PjlfNoFilterApplied:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_PjlfNoFilterApplied;
                    case CallbackResult.PjlfDetectDataError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_PjlfDetectDataError;
                    case CallbackResult.PjlfHeaderError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_PjlfHeaderError;
                    case CallbackResult.PjlfBodyError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_PjlfBodyError;
                    case CallbackResult.PjlfBodyRuleError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_PjlfBodyRuleError;
                    case CallbackResult.PjlfDeviceMemoryFull:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_PjlfDeviceMemoryFull;
                    case CallbackResult.PjlfFileAccessError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_PjlfFileAccessError;
                    case CallbackResult.PjlfInvalidDataReceived:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_PjlfInvalidDataReceived;
                    case CallbackResult.AlreadySet:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Info_AlreadySet;
                    case CallbackResult.AutoConfigurationTimeoutErrorNoResponse:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_TimeoutErrorNoResponse;
                    case CallbackResult.AutoConfigurationTimeoutErrorNoTaskResult:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_TimeoutErrorNoTaskResult;
                    case CallbackResult.AutoConfigurationDiscoverTimeoutError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_DiscoverTimeoutError;
                    case CallbackResult.AutoConfigurationBlobAccessError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_BlobAccessError;
                    case CallbackResult.ErrorDueToNotAllowedAccess:
                        return Bralenix.Properties.Resources.Common_DeviceResult_Error_NotAllowedAccess;
                    // Uses a Common_Text resource rather than a Common_DeviceResult one, unlike
                    // the other codes in this switch.
                    case CallbackResult.SetPasswordToUnconfiguredDeviceAutoconfigurationStatus:
                        return Bralenix.Properties.Resources.Common_Text_SetPwToUnconfiguredDeviceAutoconfigurationStatus;

                    // A certificate success that needs a restart shows the same text as a plain
                    // certificate success.
                    case CallbackResult.ManageCertificateSuccess:
                    case CallbackResult.ManageCertificateSuccessRestartRequired:
                        return Bralenix.Properties.Resources.Common_DeviceResult_ManageCertificateSuccess;
                    case CallbackResult.ManageCertificateSaveNewCertificate:
                        return Bralenix.Properties.Resources.Common_DeviceResult_ManageCertificateSaveNewCertificate;
                    case CallbackResult.ManageCertificateNoRequiredCertificate:
                        return Bralenix.Properties.Resources.Common_DeviceResult_ManageCertificateNoRequiredCertificate;
                    case CallbackResult.ManageCertificateSummaryPasswordError:
                        return Bralenix.Properties.Resources.Common_DeviceResult_ManageCertificateSummaryPasswordError;
                }
            }
            // Fallback for null, the break group above, and any CallbackResult value not listed.
            return Bralenix.Properties.Resources.Common_DeviceResult_Error_Other;
        }
    }
}

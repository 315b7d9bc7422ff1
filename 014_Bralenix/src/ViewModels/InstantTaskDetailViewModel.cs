/*
 * Shows the details of one instant task and fills the matching task page with the task's stored
 * settings, so a user can review it, stop it or retry it on the devices that failed. The
 * constructor first stores the selected task log and calls GetSubType, which turns the task's main
 * and sub action ids into a CreateTaskType held in SubType. A switch on that SubType then casts
 * the shared page view model to its concrete type, puts it in the matching SubVm property and
 * copies values from the task's InstantTask parameters into it. Cancel, stop and retry commands
 * are wired last, and retry can run only when RetryCanExecute (which reads SubType, IsClientMode
 * and TaskVm) allows it. The retry handler rebuilds a target list from the page's error ids and
 * hands it to the caller's addTask delegate.
 */
using Livet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Reactive.Bindings;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using System.IO;
using Bralenix.ViewModels.Azure;
using Bralenix.ViewModels.ContentVMs;

using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Services;
using Bralenix.Views.Pages.PageNavigations;
using Bralenix.Properties;
using System.Windows;
using DeviceActionScenarioData = Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// View model for the instant task detail page; at most one of the SubVm properties gets a
    /// value, chosen by SubType, and the rest stay null.
    /// </summary>
    public class InstantTaskDetailViewModel : ViewModel
    {
        /// <summary>
        /// Fixed at construction from the detail caption resource plus the action type text.
        /// </summary>
        public string Title { get; }
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// Can execute only while the selected task is working, active or waiting; built in the
        /// constructor.
        /// </summary>
        public ReactiveCommand StopCommand { get; }
        /// <summary>
        /// Can execute as decided by RetryCanExecute from the error-device and task-completed
        /// streams.
        /// </summary>
        public ReactiveCommand RetryCommand { get; }
        /// <summary>
        /// Holds the task log passed to the constructor; GetSubType, the title and RetryCanExecute
        /// all read its action ids.
        /// </summary>
        public ReactiveProperty<TaskDataLogViewModel> TaskVm { get; }
        public ReactiveProperty<SendFilesTaskPageViewModel> SendFileSubVm { get; } = new ReactiveProperty<SendFilesTaskPageViewModel>();
        public ReactiveProperty<FirmwareUpdatePageViewModel> FirmUpdateSubVm { get; } = new ReactiveProperty<FirmwareUpdatePageViewModel>();
        public ReactiveProperty<ManageSolutionsPageViewModel> ManageSolutionSubVm { get; } = new ReactiveProperty<ManageSolutionsPageViewModel>();
        public ReactiveProperty<RebootDevicePageViewModel> RebootDeviceSubVm { get; } = new ReactiveProperty<RebootDevicePageViewModel>();
        public ReactiveProperty<RemotePanelPageViewModel> RemotePanelSubVm { get; } = new ReactiveProperty<RemotePanelPageViewModel>();
        public ReactiveProperty<ResetNetworkSettingsPageViewModel> ResetNetworkSettingsSubVm { get; } = new ReactiveProperty<ResetNetworkSettingsPageViewModel>();
        public ReactiveProperty<EditDeviceSettingsPageViewModel> EditDeviceSettingsSubVm { get; } = new ReactiveProperty<EditDeviceSettingsPageViewModel>();
        public ReactiveProperty<EditSettingsWithEditorPageViewModel> EditSettingsWithEditorSubVm { get; } = new ReactiveProperty<EditSettingsWithEditorPageViewModel>();
        public ReactiveProperty<BackupDeviceSettingsPageViewModel> BackupDeviceSettingsSubVm { get; } = new ReactiveProperty<BackupDeviceSettingsPageViewModel>();
        public ReactiveProperty<PasswordSettingsTaskPageViewModel> PasswordSettingsSubVm { get; } = new ReactiveProperty<PasswordSettingsTaskPageViewModel>();
        public ReactiveProperty<ClientTaskPageViewModel> ClientTaskPageSubVm { get; } = new ReactiveProperty<ClientTaskPageViewModel>();
        /// <summary>
        /// Starts as SendFiles; GetSubType overwrites it only when it recognises the action ids, so
        /// an unmatched id pair leaves SendFiles in place.
        /// </summary>
        public ReactiveProperty<CreateTaskType> SubType { get; } = new ReactiveProperty<CreateTaskType>(CreateTaskType.SendFiles);
        /// <summary>
        /// True when the page's error device id list has any entry.
        /// </summary>
        public ReactiveProperty<bool> HasErrorDevice { get; }
        /// <summary>
        /// Emits false each time Cancel runs; see the constructor for the navigation side effect.
        /// </summary>
        public IObservable<bool> ResultObservable { get; }
        /// <summary>
        /// Read by RetryCanExecute; set first in the constructor so it is ready before the retry
        /// command is built.
        /// </summary>
        public readonly bool IsClientMode;

        /// <summary>
        /// Order matters: TaskVm must be set before the title and GetSubType read it, and SubType
        /// must be decided before the fill switch and the retry command use it.
        /// </summary>
        public InstantTaskDetailViewModel(IPageNavigationService service, TaskViewModel task, CreateTaskCommonViewModel subVm, TaskDataLogViewModel selectedTaskVm, Action<CreateTaskType, DeviceFilterList, List<ClientItemViewModel>> addTask, bool isClientMode = false)
        {
            IsClientMode = isClientMode;
            TaskVm = new ReactiveProperty<TaskDataLogViewModel>(selectedTaskVm);

            // Example: a caption resource "Detail" and an action text "Send files" give the title
            // "Detail Send files".
            Title = Resources.Common_Text_Detail_Mess + " " + TaskViewModel.ActionType2String(TaskVm.Value.ActionTypeMainId.Value, TaskVm.Value.ActionTypeSubId.Value);
            GetSubType();
            // Any yields one true or false for whether the error id list has at least one entry,
            // and ToReactiveProperty holds that value for the retry check.
            HasErrorDevice = subVm.ErrorDeviceIdList.ToObservable().Any().ToReactiveProperty();

            // All values copied into the page below come from this stored parameter object.
            ActionParameter actionParameter = TaskVm.Value.ActionParameter.Value;
            // With no InstantTask, no sub page is filled and every SubVm property stays null; the
            // commands are still wired.
            if (actionParameter.InstantTask != null)
            {
                // The device password is copied for every sub type, before the type-specific
                // switch.
                subVm.DevicePassword.Value = actionParameter.InstantTask.DevicePassword;
                switch (SubType.Value)
                {
                    // The file shown depends on the main action id: light solution tasks use the
                    // encrypted PJL file and its solution provider id, maintenance firmware tasks
                    // pick by sub id, and all others use the plain send file.
                    case (CreateTaskType.SendFiles):
                        SendFileSubVm.Value = (SendFilesTaskPageViewModel)subVm;
                        if (TaskVm.Value.ActionTypeMainId.Value == DeviceActionScenarioData.ActionType.MangeSolutionLightSolution)
                        {
                            SendFileSubVm.Value.FilePath.Value = actionParameter.InstantTask.DeviceActionCommon.Send.SendCryptPjl.File;
                            SendFileSubVm.Value.SolutionId.Value = actionParameter.InstantTask.DeviceActionCommon.Send.SendCryptPjl.SolutionProviderId;
                        }
                        else if (TaskVm.Value.ActionTypeMainId.Value == DeviceActionScenarioData.ActionType.MaintenanceFirmware)
                        {
                            // Sub id 1 reads the setting file path, sub id 3 reads the deployment
                            // profile path, and any other sub id shows an empty path.
                            SendFileSubVm.Value.FilePath.Value = TaskVm.Value.ActionTypeSubId.Value switch
                            {
                                1 => actionParameter.InstantTask.DeviceActionCommon.ApplyDeviceSettingFile.SettingFile,
                                3 => actionParameter.InstantTask.DeviceActionCommon.Mapply.DeploymentProfilePath,
                                _ => string.Empty
                            };
                        }
                        else
                        {
                            SendFileSubVm.Value.FilePath.Value = actionParameter.InstantTask.DeviceActionCommon.Send.SendFile.File;
                        }
                        // For a remote task that is still running only the file name is shown; for
                        // example "C:\\files\\a.bin" becomes "a.bin".
                        if (IsWorkingAzureTask(selectedTaskVm))
                        {
                            SendFileSubVm.Value.FilePath.Value = Path.GetFileName(SendFileSubVm.Value.FilePath.Value);
                        }
                        break;
                    case (CreateTaskType.FirmwareUpdate):
                        FirmUpdateSubVm.Value = (FirmwareUpdatePageViewModel)subVm;
                        // The page's update checkbox mirrors the stored auto-check flag.
                        FirmUpdateSubVm.Value.DoUpdate.Value = actionParameter.InstantTask.DeviceActionCommon.AutoCheckFirmwareUpdate.AutoCheck;
                        break;
                    case (CreateTaskType.ManageSolutions):
                        ManageSolutionSubVm.Value = (ManageSolutionsPageViewModel)subVm;
                        // Ensures the common action block exists so the member null checks below
                        // can be read without a null reference.
                        actionParameter.InstantTask.DeviceActionCommon ??= new DeviceActionCommon();
                        // The registration settings take priority: when present, the solution
                        // management block is not read at all.
                        if (actionParameter.InstantTask.DeviceActionCommon.BrotherOnlineRegistration != null)
                        {
                            ManageSolutionSubVm.Value.ManageSolutionsSelectedIndex.Value = 3;
                            ManageSolutionSubVm.Value.PinCode.Value = actionParameter.InstantTask.DeviceActionCommon.BrotherOnlineRegistration.PinCode;
                            // Proxy fields are filled only when a proxy block is stored; otherwise
                            // the proxy checkbox is just cleared and the proxy fields keep their
                            // current values.
                            if (actionParameter.InstantTask.DeviceActionCommon.BrotherOnlineRegistration.Proxy != null)
                            {
                                ManageSolutionSubVm.Value.ProxySettingsIsChecked.Value = true;
                                ManageSolutionSubVm.Value.UseProxyServerIsChecked.Value = actionParameter.InstantTask.DeviceActionCommon.BrotherOnlineRegistration.Proxy.Enable;
                                ManageSolutionSubVm.Value.ProxyServerName.Value = actionParameter.InstantTask.DeviceActionCommon.BrotherOnlineRegistration.Proxy.Server;
                                ManageSolutionSubVm.Value.ProxyServerPort.Value = actionParameter.InstantTask.DeviceActionCommon.BrotherOnlineRegistration.Proxy.Port;
                                ManageSolutionSubVm.Value.ProxyUsername.Value = actionParameter.InstantTask.DeviceActionCommon.BrotherOnlineRegistration.Proxy.Username;
                                ManageSolutionSubVm.Value.ProxyPassword.Value = actionParameter.InstantTask.DeviceActionCommon.BrotherOnlineRegistration.Proxy.Password;
                            }
                            else
                            {
                                ManageSolutionSubVm.Value.ProxySettingsIsChecked.Value = false;
                            }
                        }
                        else if (actionParameter.InstantTask.DeviceActionCommon.ManageSolution != null)
                        {
                            // The three checks below are independent, so a later match overwrites
                            // the selected index set by an earlier one; with both a custom UI
                            // deploy and a write lock stored, the index ends at 2.
                            if (actionParameter.InstantTask.DeviceActionCommon.ManageSolution.DeployCustomUi != null)
                            {
                                ManageSolutionSubVm.Value.ManageSolutionsSelectedIndex.Value = 1;
                                ManageSolutionSubVm.Value.CustomUiFilePath.Value = IsWorkingAzureTask(selectedTaskVm) ? Path.GetFileName(actionParameter.InstantTask.DeviceActionCommon.ManageSolution.DeployCustomUi.CustomUiFile) : actionParameter.InstantTask.DeviceActionCommon.ManageSolution.DeployCustomUi.CustomUiFile;
                                ManageSolutionSubVm.Value.WriteLockPassword.Value = actionParameter.InstantTask.DeviceActionCommon.ManageSolution.DeployCustomUi.WriteLockPassword;
                            }
                            if (actionParameter.InstantTask.DeviceActionCommon.ManageSolution.ActivateLightSolution != null)
                            {
                                // The file checkbox is on when the stored file name is not an
                                // empty string, and the code checkbox is on when any license code
                                // is stored.
                                ManageSolutionSubVm.Value.LicenseFileIsChecked.Value = actionParameter.InstantTask.DeviceActionCommon.ManageSolution.ActivateLightSolution.LicenseFile != "";
                                ManageSolutionSubVm.Value.LicenseCodeIsChecked.Value = actionParameter.InstantTask.DeviceActionCommon.ManageSolution.ActivateLightSolution.LicenseCode.Any();
                                ManageSolutionSubVm.Value.ManageSolutionsSelectedIndex.Value = 0;
                                ManageSolutionSubVm.Value.LicenseFilePath.Value = IsWorkingAzureTask(selectedTaskVm) ? Path.GetFileName(actionParameter.InstantTask.DeviceActionCommon.ManageSolution.ActivateLightSolution.LicenseFile) : actionParameter.InstantTask.DeviceActionCommon.ManageSolution.ActivateLightSolution.LicenseFile;
                                ManageSolutionSubVm.Value.ResultFolderPath.Value = actionParameter.InstantTask.DeviceActionCommon.ManageSolution.ActivateLightSolution.Output;
                                // The code text box is cleared even when codes are stored; only
                                // the checkbox reflects them.
                                ManageSolutionSubVm.Value.LicenseCode.Value = string.Empty;
                            }
                            if (actionParameter.InstantTask.DeviceActionCommon.ManageSolution.WriteLockCustomUi != null)
                            {
                                ManageSolutionSubVm.Value.ManageSolutionsSelectedIndex.Value = 2;
                                // The stored password goes to the lock-on field or the lock-off
                                // field depending on the stored write lock flag, and the other
                                // field is left unchanged.
                                if (actionParameter.InstantTask.DeviceActionCommon.ManageSolution.WriteLockCustomUi.WriteLock)
                                {
                                    ManageSolutionSubVm.Value.IsWriteLockOn.Value = true;
                                    ManageSolutionSubVm.Value.WriteLockOnPassword.Value = actionParameter.InstantTask.DeviceActionCommon.ManageSolution.WriteLockCustomUi.WriteLockPassword;
                                }
                                else
                                {
                                    ManageSolutionSubVm.Value.IsWriteLockOn.Value = false;
                                    ManageSolutionSubVm.Value.WriteLockOffPassword.Value = actionParameter.InstantTask.DeviceActionCommon.ManageSolution.WriteLockCustomUi.WriteLockPassword;
                                }
                            }
                        }
                        break;
                    // Reboot, remote panel and reset network pages only need the cast; no stored
                    // values are copied into them.
                    case (CreateTaskType.RebootDevice):
                        RebootDeviceSubVm.Value = (RebootDevicePageViewModel)subVm;
                        break;
                    case (CreateTaskType.RemotePanel):
                        RemotePanelSubVm.Value = (RemotePanelPageViewModel)subVm;
                        break;
                    case (CreateTaskType.ResetNetworkSettings):
                        ResetNetworkSettingsSubVm.Value = (ResetNetworkSettingsPageViewModel)subVm;
                        break;
                    // Both editor types share the same page view model.
                    case CreateTaskType.EditSettingsWithEditor:
                    case (CreateTaskType.SendfileWithEditor):
                        EditSettingsWithEditorSubVm.Value = (EditSettingsWithEditorPageViewModel)subVm;
                        break;
                    case (CreateTaskType.EditDeviceSettings):
                        EditDeviceSettingsSubVm.Value = (EditDeviceSettingsPageViewModel)subVm;
                        // An unconfigured-device block, when present, is used instead of the
                        // network settings block; in that branch only address, mask, gateway and
                        // boot method are filled and the change checkboxes are left unchanged.
                        if (actionParameter.InstantTask.DeviceActionNetwork.ConfigureUnconfiguredDevice != null)
                        {
                            // Each address string is turned into the page's address value by the
                            // page's own StringToIpAddress.
                            EditDeviceSettingsSubVm.Value.IpAddress.Value = EditDeviceSettingsSubVm.Value.StringToIpAddress(actionParameter.InstantTask.DeviceActionNetwork.ConfigureUnconfiguredDevice.IpAddress);
                            EditDeviceSettingsSubVm.Value.SubnetMask.Value = EditDeviceSettingsSubVm.Value.StringToIpAddress(actionParameter.InstantTask.DeviceActionNetwork.ConfigureUnconfiguredDevice.SubnetMask);
                            EditDeviceSettingsSubVm.Value.Gateway.Value = EditDeviceSettingsSubVm.Value.StringToIpAddress(actionParameter.InstantTask.DeviceActionNetwork.ConfigureUnconfiguredDevice.Gateway);
                            EditDeviceSettingsSubVm.Value.BootMethod.Value = (BootMethod)actionParameter.InstantTask.DeviceActionNetwork.ConfigureUnconfiguredDevice.BootMethod;
                        }
                        else
                        {
                            EditDeviceSettingsSubVm.Value.IpAddress.Value = EditDeviceSettingsSubVm.Value.StringToIpAddress(actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.IpAddress);
                            EditDeviceSettingsSubVm.Value.SubnetMask.Value = EditDeviceSettingsSubVm.Value.StringToIpAddress(actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.SubnetMask);
                            EditDeviceSettingsSubVm.Value.Gateway.Value = EditDeviceSettingsSubVm.Value.StringToIpAddress(actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.Gateway);
                            EditDeviceSettingsSubVm.Value.BootMethodIsChecked.Value = actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.ChangeBootMethod;
                            // A missing boot method is cast from -1, so the page receives the
                            // BootMethod value for -1 rather than null.
                            EditDeviceSettingsSubVm.Value.BootMethod.Value = (BootMethod)(actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.BootMethod ?? -1);
                            EditDeviceSettingsSubVm.Value.NodeNameIsChecked.Value = actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.ChangeNodeName;
                            EditDeviceSettingsSubVm.Value.NodeName.Value = actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.NodeName;
                            EditDeviceSettingsSubVm.Value.ContactIsChecked.Value = actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.ChangeContact;
                            EditDeviceSettingsSubVm.Value.Contact.Value = actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.Contact;
                            EditDeviceSettingsSubVm.Value.LocationIsChecked.Value = actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.ChangeLocation;
                            EditDeviceSettingsSubVm.Value.Location.Value = actionParameter.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings.Location;
                        }
                        break;
                    case (CreateTaskType.BackupDeviceSetting):
                        BackupDeviceSettingsSubVm.Value = (BackupDeviceSettingsPageViewModel)subVm;
                        // A remote task that is still running shows an empty save path; otherwise
                        // the stored output path is shown.
                        BackupDeviceSettingsSubVm.Value.SavePath.Value = IsWorkingAzureTask(selectedTaskVm) ? string.Empty : actionParameter.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.Output;
                        BackupDeviceSettingsSubVm.Value.ExcludeDeviceSpecificSettings.Value = actionParameter.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.ExcludeDeviceSpecificSettings;
                        // The stored check-all flag chooses between the all-settings method and
                        // the user-selected method.
                        if (actionParameter.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.IsCheckAll)
                        {
                            BackupDeviceSettingsSubVm.Value.BackupMethodIsAllSetting.Value = true;
                        }
                        else
                        {
                            BackupDeviceSettingsSubVm.Value.BackupMethodIsUserSelected.Value = true;
                            // Each backup item is marked selected only if its item value appears
                            // in the stored backup item list; ToList copies the items so ForEach
                            // can run over them.
                            BackupDeviceSettingsSubVm.Value.Items.ToList().ForEach(n => n.IsSelected.Value = actionParameter.InstantTask.DeviceActionCommon.RetrieveDeviceSettingFile.BackupItems.Contains(n.Item.Value));
                        }
                        break;
                    case (CreateTaskType.PasswordSettings):
                        PasswordSettingsSubVm.Value = (PasswordSettingsTaskPageViewModel)subVm;
                        // The ChangeDevicePassword sub id opens change mode, with the task's device
                        // password used as the current password. Any other sub id opens initial
                        // password mode. In both modes the new and confirm fields receive the same
                        // stored value.
                        if (TaskVm.Value.ActionTypeSubId.Value == DeviceActionCommon.DeviceActionSubtype.ChangeDevicePassword)
                        {
                            PasswordSettingsSubVm.Value.ChangePasswordMode.Value = true;
                            PasswordSettingsSubVm.Value.CurrentDevicePassword.Value = actionParameter.InstantTask.DevicePassword;
                            PasswordSettingsSubVm.Value.NewPassword.Value = actionParameter.InstantTask.DeviceActionNetwork.SetDevicePassword.DevicePassword;
                            PasswordSettingsSubVm.Value.ConfirmNewPassword.Value = actionParameter.InstantTask.DeviceActionNetwork.SetDevicePassword.DevicePassword;
                        }
                        else
                        {
                            PasswordSettingsSubVm.Value.SetInitialPasswordMode.Value = true;
                            PasswordSettingsSubVm.Value.NewPassword.Value = actionParameter.InstantTask.DeviceActionNetwork.SetDevicePassword.DevicePassword;
                            PasswordSettingsSubVm.Value.ConfirmNewPassword.Value = actionParameter.InstantTask.DeviceActionNetwork.SetDevicePassword.DevicePassword;
                        }
                        break;
                    // Discover and upload tasks only need the cast; their page has no stored
                    // values to restore.
                    case CreateTaskType.RequestToDiscover:
                    case CreateTaskType.SettingsUpload:
                        ClientTaskPageSubVm.Value = (ClientTaskPageViewModel)subVm;
                        break;
                    case CreateTaskType.UpdateSasKey:
                        ClientTaskPageSubVm.Value = (ClientTaskPageViewModel)subVm;
                        // The null-conditional chain leaves the URI fields null when the client
                        // action block or its SAS key block is missing.
                        ClientTaskPageSubVm.Value.BlobUri.Value = actionParameter.InstantTask.ClientActionCommon?.UpdateSasKey?.BlobUrl;
                        ClientTaskPageSubVm.Value.TableUri.Value = actionParameter.InstantTask.ClientActionCommon?.UpdateSasKey?.TableUrl;
                        break;
                    case CreateTaskType.ChangeSettingLockPassword:
                        ClientTaskPageSubVm.Value = (ClientTaskPageViewModel)subVm;
                        // The new and confirm fields both receive the stored new password; each
                        // field becomes null when either enclosing block is missing.
                        ClientTaskPageSubVm.Value.CurrentPassword.Value = actionParameter.InstantTask.ClientActionCommon?.ChangeSettingLockPassword?.CurrentSettingLockPassword;
                        ClientTaskPageSubVm.Value.NewPassword.Value = actionParameter.InstantTask.ClientActionCommon?.ChangeSettingLockPassword?.NewSettingLockPassword;
                        ClientTaskPageSubVm.Value.ConfirmNewPassword.Value = actionParameter.InstantTask.ClientActionCommon?.ChangeSettingLockPassword?.NewSettingLockPassword;
                        break;
                }
            }

            // Because Do runs per subscription, GoBack happens only while something subscribes to
            // ResultObservable, and once for each subscriber.
            ResultObservable = CancelCommand
                .Select(_ => false)
                .Do(_ => service?.GoBack());

            // The true argument makes the command executable until the selected task stream first
            // emits; a null selected task maps to not executable.
            StopCommand = task.SelectedTask?.Select(m => m != null && (m.TaskStatus.Value == TaskStatus.Working || m.TaskStatus.Value == TaskStatus.Active || m.TaskStatus.Value == TaskStatus.Waiting)).ToReactiveCommand(true);
            StopCommand.Subscribe(_ =>
            {
                // Only an explicit false from the dialog cancels; true or a null result goes on to
                // stop the task and navigate back.
                bool? stopTask = MessageUtil.ShowMessage(Application.Current.MainWindow, Resources.Common_Application_Title, Resources.Message_Info_StopTask, MessageDialogViewModel.MessageType.Warning);
                if (stopTask == false)
                {
                    return;
                }
                task.StopTask();
                service?.GoBack();
            });

            // CombineLatest calls RetryCanExecute each time either the error flag or the completed
            // flag changes; the command counts as executable until both have emitted.
            RetryCommand = HasErrorDevice.CombineLatest(selectedTaskVm.IsCompleted, RetryCanExecute).ToReactiveCommand(true);
            RetryCommand.Subscribe(_ =>
            {
                // Client-side tasks retry against client items, matched by primary id, with no
                // device filter; SettingsUpload never reaches here because RetryCanExecute always
                // refuses it.
                if (SubType.Value is CreateTaskType.UpdateSasKey or CreateTaskType.RequestToDiscover or CreateTaskType.ChangeSettingLockPassword)
                {
                    // Example: with error ids {A, C} and clients A, B and C, the retry list is A
                    // and C.
                    var retryTargetList = ClientTaskPageSubVm.Value.AllClients.Where(x => subVm.ErrorDeviceIdList.Contains(x.ClientPrimaryId)).ToList();
                    addTask(SubType.Value, null, retryTargetList);
                }
                else
                {
                    // Device tasks retry against the page's target devices whose machine id
                    // appears in the error list, wrapped in a new DeviceFilterList, with no client
                    // list.
                    var retryTargetList = subVm.TargetDeviceList.List
                        .Where(x => subVm.ErrorDeviceIdList.Contains(x.MachineId.Value)).ToList();
                    addTask(SubType.Value, new DeviceFilterList(retryTargetList), null);
                }
            });
        }

        /// <summary>
        /// True only for a remote task that has not completed yet; callers use it to hide local
        /// paths by showing only file names or an empty save path.
        /// </summary>
        public static bool IsWorkingAzureTask(TaskDataLogViewModel taskDataLogViewModel)
        {
            return taskDataLogViewModel.IsRemoteTask && !taskDataLogViewModel.IsCompleted.Value;
        }

        /// <summary>
        /// Maps the task's main action id, and for some main ids its sub id, to SubType.
        /// Maintenance firmware sub ids that are not matched set Unknow explicitly, whereas sub ids
        /// not matched under configure-device or client operations, and main ids not listed, leave
        /// SubType unchanged.
        /// </summary>
        public void GetSubType()
        {
            switch (TaskVm.Value.ActionTypeMainId.Value)
            {
                case (DeviceActionScenarioData.ActionType.SendFiles):
                // Light solution tasks reuse the send files page; the constructor then reads the
                // encrypted PJL file for them.
                case DeviceActionScenarioData.ActionType.MangeSolutionLightSolution:
                    SubType.Value = CreateTaskType.SendFiles;
                    break;
                case (DeviceActionScenarioData.ActionType.RetrieveFirmware):
                    SubType.Value = CreateTaskType.FirmwareUpdate;
                    break;
                case (DeviceActionScenarioData.ActionType.EditAndSendConfigFile):
                // Embedded tasks share the editor page, but RetryCanExecute always refuses retry
                // for them.
                case DeviceActionScenarioData.ActionType.Embedded:
                    SubType.Value = CreateTaskType.EditSettingsWithEditor;
                    break;
                case (DeviceActionScenarioData.ActionType.MangeSolutionBrotherOnlineRegistration):
                case DeviceActionScenarioData.ActionType.MangeSolution:
                case DeviceActionScenarioData.ActionType.MangeSolutionWriteLock:
                    SubType.Value = CreateTaskType.ManageSolutions;
                    break;
                case DeviceActionScenarioData.ActionType.RemotePanel:
                    SubType.Value = CreateTaskType.RemotePanel;
                    break;
                case (DeviceActionScenarioData.ActionType.ConfigureDevice):
                    // For device configuration the sub id decides the page; both address sub ids
                    // open the same device settings page.
                    switch (TaskVm.Value.ActionTypeSubId.Value)
                    {
                        case (DeviceActionCommon.DeviceActionSubtype.Reboot):
                            SubType.Value = CreateTaskType.RebootDevice;
                            break;
                        case DeviceActionCommon.DeviceActionSubtype.ApplyNetworkConfig:
                        case DeviceActionCommon.DeviceActionSubtype.ConfigureIp:
                            SubType.Value = CreateTaskType.EditDeviceSettings;
                            break;
                        case DeviceActionCommon.DeviceActionSubtype.ResetNetworkSettings:
                            SubType.Value = CreateTaskType.ResetNetworkSettings;
                            break;
                        case (DeviceActionCommon.DeviceActionSubtype.SetDevicePassword):
                        // Setting and changing the device password share one page; the constructor
                        // picks the mode from the sub id.
                        case (DeviceActionCommon.DeviceActionSubtype.ChangeDevicePassword):
                            SubType.Value = CreateTaskType.PasswordSettings;
                            break;
                    }
                    break;
                case (DeviceActionScenarioData.ActionType.MaintenanceFirmware):
                    // The client config and apply device setting sub ids both open the send files
                    // page, and backup opens the backup page.
                    switch (TaskVm.Value.ActionTypeSubId.Value)
                    {
                        case ((int)DeviceActionScenarioData.MaintenanceFirmwareActionSubType.ClientConfig):
                            SubType.Value = CreateTaskType.SendFiles;
                            break;
                        case ((int)DeviceActionScenarioData.MaintenanceFirmwareActionSubType.Backup):
                            SubType.Value = CreateTaskType.BackupDeviceSetting;
                            break;
                        case ((int)DeviceActionScenarioData.MaintenanceFirmwareActionSubType.ApplyDeviceSetting):
                            SubType.Value = CreateTaskType.SendFiles;
                            break;
                        default:
                            SubType.Value = CreateTaskType.Unknow;
                            break;
                    }
                    break;
                case (DeviceActionScenarioData.ActionType.OperateAzureDevice):
                    // Client operation sub ids map one to one onto the four client task page
                    // types.
                    switch (TaskVm.Value.ActionTypeSubId.Value)
                    {
                        case DeviceActionCommon.ClientActionSubType.UpdateClientInfo:
                            SubType.Value = CreateTaskType.UpdateSasKey;
                            break;
                        case DeviceActionCommon.ClientActionSubType.DiscoverClientDevice:
                            SubType.Value = CreateTaskType.RequestToDiscover;
                            break;
                        case DeviceActionCommon.ClientActionSubType.UploadSettings:
                            SubType.Value = CreateTaskType.SettingsUpload;
                            break;
                        case DeviceActionCommon.ClientActionSubType.ChangeClientSettingLockPassword:
                            SubType.Value = CreateTaskType.ChangeSettingLockPassword;
                            break;
                    }
                    break;
                default:
                    // 何もしない
                    break;
            }
        }

        /// <summary>
        /// Refuses retry for editor tasks in client mode, then allows it only when the task is not
        /// a settings upload, an error device exists, the task has completed and the main action is
        /// not Embedded. Example: SendFiles with an error device on a completed task gives true;
        /// the same task while still running gives false.
        /// </summary>
        public bool RetryCanExecute(bool hasErrorDevice, bool isTaskCompleted)
        {
            if (SubType.Value == CreateTaskType.EditSettingsWithEditor
                && IsClientMode)
            {
                return false;
            }
            return SubType.Value != CreateTaskType.SettingsUpload
                && hasErrorDevice && isTaskCompleted
                && TaskVm.Value.ActionTypeMainId.Value != DeviceActionScenarioData.ActionType.Embedded;
        }
    }
}

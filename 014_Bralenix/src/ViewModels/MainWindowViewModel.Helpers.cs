using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Util;
using TaskStatusData = Umbrella.Common.Data.TaskStatus.TaskStatusData;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// Helpers of the main window: the task lists, the badges, the menu and page actions, the
    /// group assignment rules, the Azure profile table and the device delete.
    /// </summary>
    public partial class MainWindowViewModel
    {
        // The selection kept across a rebuild of the group lists (OnStaticGroupUpdate, CreateStaticGroup).
        private List<string> notDeletedDeviceIdList = new List<string>();
        private string selectedSmartGroupId = string.Empty;
        private string selectedStaticGroupId = string.Empty;
        private string selectedStaticSubGroupId = string.Empty;

        public ReactiveProperty<bool> LeftSideIsHidden { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<string> LeftSideToolTip { get; } = new ReactiveProperty<string>(Resources.DeviceGroupsUserControl_ToolTip_Hide);
        public ReactiveProperty<bool> IsAzureActionEnable { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsAzureConnected { get; } = new ReactiveProperty<bool>();

        /// <summary>Enabled state of the menu buttons, by the task they start.</summary>
        public Dictionary<CreateTaskType, ReactiveProperty<bool>> MenuButtonEnable { get; } = new Dictionary<CreateTaskType, ReactiveProperty<bool>>();

        #region Task lists

        private void ClearTask() => TasksTabViewModel.ClearTask();

        private void LoadWorkingTask(List<DeviceActionScenarioData> scenarios, List<AutoConfigurationProfile> acProfiles, List<ClientData> clients)
        {
            List<DeviceDataVm> devices;
            // The list is copied under the read lock so that the tasks tab works on its own copy
            // without holding the lock.
            using (DeviceListLock.Read())
                devices = ExistDeviceList.ToList();
            TasksTabViewModel.LoadWorkingTask(scenarios, acProfiles, clients, devices);
        }

        private void LoadTaskLogData(List<TaskLogData> logs, List<AutoConfigurationProfile> acProfiles)
            => TasksTabViewModel.LoadTaskLogData(logs, acProfiles);

        /// <summary>The task tab badges from the service's task status: a new or finished task shows one, an error marks it.</summary>
        private async Task UpdateBudge()
        {
            var status = await PlatformAccess.Instance.GetTaskStatusDataAsync().ConfigureAwait(true);
            // When the service returns no status, the badges keep their current state.
            if (status == null) return;
            void Set(TaskViewModel vm, TaskStatusData.TaskStatus s)
            {
                vm.IsNeedShowBudge.Value = s != TaskStatusData.TaskStatus.None;
                vm.IsErrorBudge.Value = s == TaskStatusData.TaskStatus.Error;
            }
            Set(TasksTabViewModel.InstantTaskViewModel.Value, status.InstantTaskStatus);
            Set(TasksTabViewModel.SendLogDeviceViewModel.Value, status.DeviceLogStatus);
            Set(TasksTabViewModel.SendDeviceStatusViewModel.Value, status.DeviceStatusStatus);
            Set(TasksTabViewModel.DeviceMasterSettingsViewModel.Value, status.DeviceMasterSettingsStatus);
            Set(TasksTabViewModel.ManageCertificateViewModel.Value, status.ManageCertificateStatus);
            Set(TasksTabViewModel.SendDeviceListViewModel.Value, status.DeviceListStatus);
            Set(TasksTabViewModel.AutoconfigurationViewModel.Value, status.AutoConfigurationStatus);
        }

        /// <summary>A task changed its state: its row takes the new status, its log is reloaded, and the notice is shown; after the service refreshed the devices' data the device list is read again.</summary>
        private async Task UpdateTask((UmbrellaCommand Command, DeviceActionScenarioData.TaskStatus Status) x)
        {
            // Only the logs of the changed command's scenario are kept. A null answer skips the
            // reload and the notice, and an empty one shows the notice with no task.
            var logs = (await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync().ConfigureAwait(true))?
                .Where(l => l.DeviceActionScenarioId == x.Command.ScenarioId).ToList();
            if (logs != null)
            {
                LoadTaskLogData(logs, await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync().ConfigureAwait(true));
                ShowSnackBar(x.Command, task: logs.LastOrDefault());
            }
            // The badges are read again on every state change, whether or not logs came back.
            await UpdateBudge().ConfigureAwait(true);
            if (x.Command.ActionType == DeviceActionScenarioData.ActionType.DeviceDataRefresh)
                DeviceListRefresh();
        }

        private void UpdateInstantTask() => RefreshInstantTaskAsync();

        private async void RefreshInstantTaskAsync()
        {
            var scenarios = await PlatformAccess.Instance.GetDeviceActionScenarioAsync().ConfigureAwait(true);
            var clients = await PlatformAccess.Instance.GetClientDataAsync().ConfigureAwait(true);
            // Nothing is loaded without scenarios; missing clients are passed on as null, and no
            // autoconfiguration profiles are passed.
            if (scenarios == null) return;
            LoadWorkingTask(scenarios, null, clients);
        }

        private void UpdateAction() => TasksTabViewModel.InstantTaskViewModel.Value.SetMultipleTaskActionList();

        private void UpdateAutoconfigurationList(List<AutoConfigurationProfile> list)
        {
            // A null list leaves the current autoconfiguration tasks in place; any other list
            // replaces them.
            if (list == null) return;
            var vm = TasksTabViewModel.AutoconfigurationViewModel.Value;
            vm.ClearTask();
            vm.AddTask(list);
        }

        private void UpdateDmsTaskActionButton() => TasksTabViewModel.DeviceMasterSettingsViewModel.Value.SetMultipleTaskActionList();

        private void UpdateManageCertificateTaskActionButton() => TasksTabViewModel.ManageCertificateViewModel.Value.SetMultipleTaskActionList();

        private void UpdateScheduledTaskActionButton()
        {
            TasksTabViewModel.SendLogDeviceViewModel.Value.SetMultipleTaskActionList();
            TasksTabViewModel.SendDeviceStatusViewModel.Value.SetMultipleTaskActionList();
            TasksTabViewModel.SendDeviceListViewModel.Value.SetMultipleTaskActionList();
        }

        /// <summary>The device master settings profiles go to the service, which schedules them again.</summary>
        private async Task UpdateDmsSettings()
        {
            // The global list is made a copy of the current profiles before the service is asked
            // to reschedule.
            GlobalDmsProfileList.Clear();
            GlobalDmsProfileList.AddRange(DmsProfileList);
            // The service call runs off the UI thread, and the method continues on the UI context.
            await Task.Run(() => PlatformAccess.Instance.UpdateDeviceMasterSettingsScenario()).ConfigureAwait(true);
        }

        private async Task UpdateMcSettings()
        {
            GlobalMcProfileList.Clear();
            GlobalMcProfileList.AddRange(McProfileList);
            await Task.Run(() => PlatformAccess.Instance.UpdateScheduledTask()).ConfigureAwait(true);
        }

        #endregion

        #region Pages

        private Task<(bool IsSucceed, CreateTaskCommonViewModel TaskVm)> ShowPage(CreateTaskType type, DeviceFilterList deviceList, List<ClientItemViewModel> clientList)
            => ShowCreateTaskPage(type, deviceList, clientList);

        private Task ShowTaskDetailPage(TaskViewModel task, TaskDataLogViewModel log) => OnSelectionChangedAsync(log, task);

        private void OnSubmitDetailPage(CreateTaskType type, DeviceFilterList deviceList, List<ClientItemViewModel> clientList)
            => AddTaskProcess(type, deviceList, clientList);

        private Task ShowTaskSettingPage(TaskViewModel vm, ActionTypeTaskTab actionType) => ChangeActionAndShowListAsync(vm, actionType);

        /// <summary>
        /// The detail page of a task: the page of its kind (the one the detail page's sub type
        /// casts it to), on the log's devices with those that failed as its error list; it does not
        /// navigate itself.
        /// </summary>
        private CreateTaskCommonViewModel GetSubPageVm(TaskViewModel vm, TaskDataLogViewModel selectedTaskVm)
        {
            // Only log devices still present in the device list are taken, so a device removed
            // since the task ran is missing from the page.
            var ids = selectedTaskVm.ResultList.Select(r => r.MachineId.Value).ToList();
            DeviceFilterList devices;
            using (DeviceListLock.Read())
                devices = new DeviceFilterList(ExistDeviceList.Where(d => ids.Contains(d.MachineId.Value)).ToList());
            var sub = selectedTaskVm.ActionTypeSubId.Value;
            CreateTaskCommonViewModel page;
            switch (selectedTaskVm.ActionTypeMainId.Value)
            {
                // This case is tried first and matches on the task view model, not on the action
                // type, so an autoconfiguration task always opens the autoconfiguration page. Its
                // profile is the one named by the log's ProfileId, or null when the service
                // returns no list or no match.
                case var _ when vm is AutoconfigurationTaskViewModel:
                    page = new AutoConfigurationPageViewModel(_mainWindowService, null, devices, ExistDeviceList, Configuration,
                        PlatformAccess.Instance.GetAutoConfigurationProfileListAsync(new List<string> { selectedTaskVm.ProfileId }).Result?.FirstOrDefault());
                    break;
                case DeviceActionScenarioData.ActionType.RetrieveFirmware: page = new FirmwareUpdatePageViewModel(null, devices, Configuration); break;
                case DeviceActionScenarioData.ActionType.EditAndSendConfigFile:
                case DeviceActionScenarioData.ActionType.Embedded: page = new EditSettingsWithEditorPageViewModel(null, devices, Configuration); break;
                case DeviceActionScenarioData.ActionType.MangeSolutionBrotherOnlineRegistration:
                case DeviceActionScenarioData.ActionType.MangeSolution:
                case DeviceActionScenarioData.ActionType.MangeSolutionWriteLock: page = new ManageSolutionsPageViewModel(null, devices, Configuration); break;
                case DeviceActionScenarioData.ActionType.RemotePanel: page = new RemotePanelPageViewModel(null, devices, Configuration); break;
                // A ConfigureDevice or MaintenanceFirmware task whose sub type matches none of
                // these guards falls through to the default send files page.
                case DeviceActionScenarioData.ActionType.ConfigureDevice when sub == DeviceActionCommon.DeviceActionSubtype.Reboot: page = new RebootDevicePageViewModel(null, devices, Configuration); break;
                case DeviceActionScenarioData.ActionType.ConfigureDevice when sub == DeviceActionCommon.DeviceActionSubtype.ApplyNetworkConfig || sub == DeviceActionCommon.DeviceActionSubtype.ConfigureIp:
                    page = new EditDeviceSettingsPageViewModel(null, devices, Configuration); break;
                case DeviceActionScenarioData.ActionType.ConfigureDevice when sub == DeviceActionCommon.DeviceActionSubtype.ResetNetworkSettings: page = new ResetNetworkSettingsPageViewModel(null, devices, Configuration); break;
                case DeviceActionScenarioData.ActionType.ConfigureDevice when sub == DeviceActionCommon.DeviceActionSubtype.SetDevicePassword || sub == DeviceActionCommon.DeviceActionSubtype.ChangeDevicePassword:
                    page = new PasswordSettingsTaskPageViewModel(null, devices, Configuration); break;
                case DeviceActionScenarioData.ActionType.MaintenanceFirmware when sub == (int)DeviceActionScenarioData.MaintenanceFirmwareActionSubType.Backup:
                    page = new BackupDeviceSettingsPageViewModel(null, devices, Configuration); break;
                // The client page is built on all clients, not on the log's devices. The sub type
                // chooses its task type, and ChangeSettingLockPassword is the last branch of the
                // chain.
                case DeviceActionScenarioData.ActionType.OperateAzureDevice when sub is DeviceActionCommon.ClientActionSubType.UpdateClientInfo or DeviceActionCommon.ClientActionSubType.DiscoverClientDevice
                    or DeviceActionCommon.ClientActionSubType.UploadSettings or DeviceActionCommon.ClientActionSubType.ChangeClientSettingLockPassword:
                    page = new Azure.ClientTaskPageViewModel(sub == DeviceActionCommon.ClientActionSubType.UpdateClientInfo ? CreateTaskType.UpdateSasKey
                        : sub == DeviceActionCommon.ClientActionSubType.DiscoverClientDevice ? CreateTaskType.RequestToDiscover
                        : sub == DeviceActionCommon.ClientActionSubType.UploadSettings ? CreateTaskType.SettingsUpload : CreateTaskType.ChangeSettingLockPassword,
                        null, ClientTabViewModel.Value.AllClients, Configuration);
                    break;
                default: page = new SendFilesTaskPageViewModel(_mainWindowService, null, devices, ExistDeviceList, Configuration, false); break;
            }
            // Every result that is not Success is listed as an error, even when its device was not
            // found in the device list above.
            selectedTaskVm.ResultList.Where(r => r.Status.Value != Umbrella.Common.Data.Result.CallbackResult.Success).ToList()
                .ForEach(r => page.ErrorDeviceIdList.Add(r.MachineId.Value));
            return page;
        }

        /// <summary>Opens the page of a new task; with showSnackBar the notice of the created task follows.</summary>
        private async Task AddTask(CreateTaskType type, DeviceFilterList deviceList, List<ClientItemViewModel> clientList, bool showSnackBar)
        {
            var result = await ShowCreateTaskPage(type, deviceList, clientList).ConfigureAwait(true);
            // The notice follows only a page that reports success.
            if (result.IsSucceed && showSnackBar)
                ShowSnackBar(null, type, result.TaskVm, null);
        }

        private Task PageAction(CreateTaskType type) => RunAction(type);

        private Task Actions(CreateTaskType type) => RunAction(type);

        /// <summary>The menu item's action.</summary>
        private Task MenuAction(object x)
            => x is CreateTaskType type ? RunAction(type) : Task.CompletedTask;

        /// <summary>The device actions run their own handlers; every other type opens its task page.</summary>
        private Task RunAction(CreateTaskType type)
        {
            // Handlers that return a task are returned so the caller can await them; the others
            // run synchronously.
            switch (type)
            {
                case CreateTaskType.Export: DeviceExport(); break;
                case CreateTaskType.TransferredFilesExport: TransferredFilesExport(); break;
                case CreateTaskType.AddToGroups: OpenAddToGroupsDialog(); break;
                case CreateTaskType.RemoveFromThisGroup: RemoveFromThisGroup(); break;
                case CreateTaskType.DeleteDevice: OnDeleteDevice_Work(null); break;
                case CreateTaskType.DeleteDeviceFromAzure: return DeleteDeviceFromAzureAsync();
                case CreateTaskType.OpenEws: OpenWebPage(); break;
                // RegisterStatus.None clears the master delete mark on a copy of the checked
                // devices.
                case CreateTaskType.RestoreDeletedAzureDevice: return AzureUpdateProcessDeviceListAsync(CheckedDeviceList.List.ToList(), RegisterStatus.None);
                default: return AddTask(type, null, null, true);
            }
            return Task.CompletedTask;
        }

        /// <summary>The checked devices join the static groups the user picks.</summary>
        private void OpenAddToGroupsDialog()
        {
            var (res, selectedItems) = _mainWindowService.OpenAddToGroupsDialog(StaticGroupList.Value.Cast<StaticGroupBaseVm>().ToList());
            if (res)
                selectedItems.ForEach(g => AddDeviceToStaticGroup((g, CheckedDeviceList.List.ToList())));
        }

        /// <summary>The checked devices leave the selected static group and the groups below it, which are saved as adding saves them.</summary>
        private void RemoveFromThisGroup()
        {
            // An index of -1 means no group is selected. The selected group is the first non-null
            // result of GetSelectedGroup over the top groups.
            if (SelectedStaticGroupIndex.Value == -1 || !(StaticGroupList.Value.Select(GetSelectedGroup).FirstOrDefault(x => x != null) is StaticGroupBaseVm group))
                return;
            var ids = CheckedDeviceList.List.Select(d => d.MachineId.Value).ToList();
            // For a top group every connect type comes with its sub menu, the connect type first.
            // For a sub group only its sub menu is taken. The selected group itself is handled
            // first.
            var below = group is StaticGroupVm top ? top.AzureConnectTypes.Value.SelectMany(s => s.SubMenu.Value.Prepend(s)) : ((StaticGroupSubVm)group).SubMenu.Value;
            foreach (var g in below.Cast<StaticGroupBaseVm>().Prepend(group))
            {
                ids.ForEach(g.RemoveDevice);
                g.DeviceIdList.ForceNotify();
                // Only second and third level groups are written to their sections here; other
                // note types only lose the devices in memory.
                if (g.NoteType == StaticGroupSubNoteType.Two) SetGroupInfo(Configuration.SectionStaticGroupSub, g.GetGroupInfo());
                else if (g.NoteType == StaticGroupSubNoteType.Three) SetGroupInfo(Configuration.SectionStaticGroupSubSub, g.GetGroupInfo());
            }
            StaticGroupList.ForceNotify();
            FilterDevice();
        }

        /// <summary>The web page of each checked device opens in the browser.</summary>
        private void OpenWebPage()
            => CheckedDeviceList.List.Where(d => !string.IsNullOrEmpty(d.IpAddress.Value)).ToList().ForEach(d => System.Diagnostics.Process.Start("http://" + d.IpAddress.Value));

        private void SetMenuButtonEnable(CreateTaskType type, bool enable)
        {
            // The property is created on first use, and later calls set the same instance, so
            // existing bindings keep working.
            if (!MenuButtonEnable.TryGetValue(type, out var p))
                MenuButtonEnable[type] = p = new ReactiveProperty<bool>();
            p.Value = enable;
        }

        #endregion

        #region Devices

        /// <summary>Every device's status is read again from the service.</summary>
        private async Task UpdateDevice()
        {
            var list = await PlatformAccess.Instance.GetDeviceAsync().ConfigureAwait(true);
            // When the service returns no list, nothing changes and the smart groups are not
            // updated.
            if (list == null) return;
            using (DeviceListLock.Write())
            {
                foreach (var data in list)
                {
                    // Both the local and the Azure lists are searched. A device found in neither
                    // is created and added.
                    var vm = ExistDeviceList.Concat(AllAzureDeviceList).FirstOrDefault(d => d.MachineId.Value == data.MachineId);
                    if (vm != null) vm.UpdateDeviceData(data);
                    else AddCreatedDevice(CreateDeviceDataVm(data));
                }
            }
            // The smart groups and the dashboard are updated after the write lock is released.
            SmartGroupList.Value.ToList().ForEach(UpdateSmartGroupDevices);
            UpdateDeviceStatusDetail();
        }

        private void UpdateDeviceStatusDetail() => DashboardTabViewModel.Value?.UpdateDashboard(StaticGroupList.Value, ExistDeviceList, Configuration);

        private Task GetLastUpdateDate() => UpdateDevice();

        private void UpdateStatusStringLang()
        {
            using (DeviceListLock.Read())
                ExistDeviceList.ToList().ForEach(ModifyDeviceDetailProperties);
        }

        /// <summary>The checked local devices are removed from the service's list, after the user agrees.</summary>
        private async Task DeleteDevice()
        {
            // Only local devices are taken. With none checked, or when the user does not confirm
            // (a null answer counts as no), nothing is deleted.
            var targets = CheckedDeviceList.List.Where(IsLocalDevice).ToList();
            if (!targets.Any() || _mainWindowService.ShowMessageBox(Resources.Message_Info_DeleteDevice) != true)
                return;
            // The service removes the devices before they leave the local list.
            await PlatformAccess.Instance.RemoveDeviceAsync(targets.Select(d => d.MachineId.Value).ToList()).ConfigureAwait(true);
            using (DeviceListLock.Write())
                targets.ForEach(d => ExistDeviceList.Remove(d));
            FilterDevice();
        }

        /// <summary>
        /// The checked Azure devices are marked deleted by the master in their profile's table (the
        /// restore action clears the mark); those already so marked are removed from the table and
        /// from the service's list.
        /// </summary>
        private async Task DeleteDeviceFromAzureAsync()
        {
            // Azure devices are those that are not local.
            var checkedAzure = CheckedDeviceList.List.Where(d => !IsLocalDevice(d)).ToList();
            if (!checkedAzure.Any() || _mainWindowService.ShowMessageBox(Resources.Message_Info_DeleteAzureDevice) != true)
                return;
            var targets = checkedAzure.Where(d => d.DeviceDataCopy.IsMasterDeleteDevice()).ToList();
            // Devices not yet marked are marked MasterDelete here. A failed mark only shows the
            // error, and the deletion of the already marked devices below still goes on.
            if ((await AzureUpdateProcessDeviceListAsync(checkedAzure.Except(targets).ToList(), RegisterStatus.MasterDelete).ConfigureAwait(true)).Item1 != UpdateAzureDeviceResult.Succeed)
                _mainWindowService.ShowErrorDialog(Resources.Message_Error_DeleteAzureDeviceFailed, Application.Current.MainWindow);
            // Records are grouped by profile name. When no profile has that name its table records
            // stay, but the devices are still removed from the service and from both lists.
            foreach (var g in targets.GroupBy(d => d.DeviceDataCopy.AzureProfile))
            {
                var profile = Configuration.SectionAzureProfile.FirstOrDefault(p => p.ProfileName == g.Key);
                if (profile != null)
                    await DeleteDeviceTableRecordsAsync(profile, Configuration.SectionProxy, g.Select(d => d.MachineId.Value).ToList()).ConfigureAwait(true);
            }
            await PlatformAccess.Instance.RemoveDeviceAsync(targets.Select(d => d.MachineId.Value).ToList()).ConfigureAwait(true);
            // Both lists change under both write locks, with the Azure list's lock taken first.
            using (AzureDeviceListLock.Write())
            using (DeviceListLock.Write())
                targets.ForEach(d => { AllAzureDeviceList.Remove(d); ExistDeviceList.Remove(d); });
            FilterDevice();
        }

        private List<DeviceDataUi> MakeDeviceDataExport(List<DeviceDataVm> list)
            => Umbrella.PF.Control.DeviceListExport.DeviceListExport.ConvertDeviceDataToDeviceDataUi(list.Select(d => d.DeviceDataCopy).ToList(), Configuration.SectionPreferences);

        /// <summary>
        /// When a retrieve for the setting file editor has ended, the editor is started in its
        /// advanced mode, where it takes the settings the service holds; the ended task is removed so
        /// that it opens the editor once.
        /// </summary>
        private async Task JudgeOpenSettingFileEditorAsync()
        {
            var ended = (await PlatformAccess.Instance.GetDeviceActionScenarioAsync().ConfigureAwait(true))?
                .Where(s => s.ActionTypeMainId == DeviceActionScenarioData.ActionType.EditAndSendConfigFile && s.Status == DeviceActionScenarioData.TaskStatus.Done).ToList();
            if (ended == null || !ended.Any()) return;
            // A scenario without an id is sent as 0. The ended tasks are removed before the editor
            // starts, so the next check does not open the editor for them again.
            await PlatformAccess.Instance.RemoveDeviceActionScenarioAsync(ended.Select(s => (int)s.DeviceActionScenarioId.GetValueOrDefault()).ToList()).ConfigureAwait(true);
            System.Diagnostics.Process.Start(AppInfo.GetSettingFileEditorPath(), "EditSettingsWithEditorMode");
        }

        /// <summary>The imported settings become the program's: groups, columns and device rows are built again from them.</summary>
        private async Task RefreshScreenDataAsync(ConfigurationControl config, bool skipDisplayAlreadyLoaded)
        {
            // The configuration is replaced first, because the steps below read Configuration.
            Configuration = config;
            IsMasterMode.Value = config.SectionAzureConnect.IsAzureMasterMode();
            // The columns are cleared and rebuilt from the imported column section and the
            // advanced mode flag.
            ColumnSettings.Clear();
            ColumnSetting.GetColumnSettings(config.SectionDeviceListColumn, config.SectionOperationMode.AdvancedModeEnable).ForEach(ColumnSettings.Add);
            UpdateDateTimeFormat();
            // The devices are read again before filtering, so the filter runs on the current data.
            await UpdateDevice().ConfigureAwait(true);
            // Only with skipDisplayAlreadyLoaded does the dashboard take the new configuration
            // here.
            if (skipDisplayAlreadyLoaded)
                DashboardTabViewModel.Value.UpdateConfig(config);
            FilterDevice();
        }

        private void UpdateDashboardAfterImport(bool updateGroups)
        {
            if (updateGroups) UpdateGroup();
            UpdateDashboard();
        }

        #endregion

        #region Groups

        private void AddSubGroup(StaticGroupVm parent) => AddNewSubGroupVm(parent);

        private void AddSubGroup(StaticGroupSubVm parent) => AddNewSubSubGroupVm(parent);

        /// <summary>Whether the group may go (false when the user keeps a group that a profile assigns), and whether a profile assigns it.</summary>
        private (bool isUsed, bool IsAssigned) CheckGroupIsUsedAssigned(string groupId) => CanDeleteStaticGroup(service, groupId);

        private void RemoveAssignmentRules(StaticGroupVm group) => OnDeleteStaticGroupChild_Work(group);

        private void RemoveAssignmentRules(StaticGroupSubVm group) => OnDeleteStaticGroupChild_Work(group);

        private void RemoveAssignmentRuleVm(StaticGroupSubVm group) => OnDeleteStaticGroupChildSecondary_Work(group);

        #endregion

        #region Azure

        private async Task<(bool result, ConfigurationSectionAzureProfile setting)> GetAzureProfileSettingFromTable(ConfigurationSectionAzureProfile profile, bool useDefaultName)
            => await DownloadAzureSettingsIfNeed(profile, useDefaultName).ConfigureAwait(true);

        private Task UploadTableSetting(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, System.Reactive.Subjects.Subject<bool> closeSubject)
            => UpdateAzureSettingAndTemplateAsync(profile, proxy, closeSubject);

        /// <summary>The profile and client columns of the device list are shown while any profile exists.</summary>
        private void OperateAzureProfileAndClientColumn(int profileCount, bool isDelete)
        {
            // Any count above zero shows the columns; zero hides them.
            var show = profileCount > 0;
            foreach (var c in ColumnSettings.Where(c => c.IniKey == "azure_profile" || c.IniKey == "client"))
                c.IsVisible.Value = show;
            // The value is flipped rather than set, so every call is a change the bound view sees;
            // a ReactiveProperty set to its current value raises nothing.
            SortColumnsTrigger.Value = !SortColumnsTrigger.Value;
        }

        /// <summary>
        /// Azure actions are enabled only in master mode.
        /// </summary>
        private void SetAzureActionEnable(bool active) => IsAzureActionEnable.Value = active && IsMasterMode.Value;

        /// <summary>Each profile's status: an inactive profile, one without its addresses, or one while Azure is not reached.</summary>
        private void UpdateAzureProfileStatusForMaster(ConfigurationControl config)
        {
            foreach (var vm in AzureProfileList.Value)
            {
                // A profile view whose id matches no profile in the configuration is left as it
                // is.
                var p = config.SectionAzureProfile.FirstOrDefault(x => x.ProfileId == vm.GroupId.Value);
                if (p != null) vm.UpdateAzureProfileInfo(p, IsAzureConnected.Value);
            }
        }

        private void UpdateAzureConnectedStatus(ConfigurationControl config, bool isConnected)
        {
            IsAzureConnected.Value = isConnected;
            UpdateAzureProfileStatusForMaster(config);
            UpdateTitleAndHideAzureConnectedWarning();
        }

        /// <summary>
        /// The title carries the warning only in master mode, while Azure is not connected and at
        /// least one profile is active.
        /// </summary>
        private void UpdateTitleAndHideAzureConnectedWarning()
            => WindowTitle.Value = IsMasterMode.Value && !IsAzureConnected.Value && Configuration.SectionAzureProfile.Any(p => p.Active)
                ? Resources.Common_Application_Title + " - " + Resources.Message_Error_GetSettingFromAzure
                : Resources.Common_Application_Title;

        /// <summary>The sign-in data the service keeps is read; when it is missing while a profile needs it, the user is told.</summary>
        private async void CheckAndShowOAuthDataError()
        {
            // Outside master mode the sign-in data is not read.
            if (!IsMasterMode.Value) return;
            var data = await PlatformAccess.Instance.GetOAuthData().ConfigureAwait(true);
            // The error shows only when no data came back and an active profile exists.
            if (data == null && Configuration.SectionAzureProfile.Any(p => p.Active))
                _mainWindowService.ShowErrorDialog(Resources.Message_Error_GetSettingFromAzure, Application.Current.MainWindow);
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using Livet;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Microsoft.WindowsAPICodePack.Dialogs;
using LiveCharts.Wpf;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.TaskLog;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// Implementation of Main Window logic.
    /// </summary>
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// Update Static/Smart/Azure/Authority group list.
        /// </summary>
        private void OnStaticGroupUpdate()
        {
            // List with device IDs
            using (DeviceListLock.Read())
            {
                notDeletedDeviceIdList = ExistDeviceList.Select(device => device.MachineId.Value).ToList();
            }

            List<string> azureDeviceIdList;
            using (AzureDeviceListLock.Read())
            {
                azureDeviceIdList = AllAzureDeviceList.Select(device => device.MachineId.Value).ToList();
            }

            // The selected smart group id must be read before the clear below, because the rebuilt
            // list holds new view models whose selection state starts fresh.
            selectedSmartGroupId = SmartGroupList.Value.Where(x => x.IsSelect.Value).Select(x => x.GroupId.Value).FirstOrDefault();

            // Clearing the old collection before replacing it lets anything bound to the old
            // instance see it empty.
            SmartGroupList.Value.Clear();
            SmartGroupList.Value = new ObservableCollection<SmartGroupVm>(
                this.Configuration.SectionSmartFilter.Select(groupInfo =>
                    new SmartGroupVm(groupInfo, notDeletedDeviceIdList, groupInfo.Id == selectedSmartGroupId)));

            // Update device client numbers
            SmartGroupList.Value.ToList()
                .ForEach(g =>
                {
                    // The device list is copied under the read lock once per smart group, so each
                    // filter runs on a snapshot and the lock is not held while filtering.
                    List<DeviceData> deviceDataList;
                    using (DeviceListLock.Read())
                    {
                        deviceDataList = ExistDeviceList.Select(n => n.DeviceDataCopy).ToList();
                    }

                    var deviceList = Umbrella.Common.SmartFilter.SmartFilter.DoSmartFilter(
                        g.GetFilterInfo(),
                        deviceDataList,
                        true);
                    deviceList.ForEach(n =>
                    {
                        g.AddDevice(n.MachineId);
                    });

                    // Devices are added one by one, so the id list is notified once at the end
                    // instead of relying on per-item change events.
                    g.DeviceIdList.ForceNotify();
                });

            // Assigning Value above already raises a change, but the extra notify makes bindings
            // re-read the group counts filled in after the assignment.
            SmartGroupList.ForceNotify();

            // Static group
            selectedStaticGroupId    = string.Empty;
            selectedStaticSubGroupId = string.Empty;
            // Only the first selected static group is kept; if several report IsSelect, the rest
            // are ignored.
            var staticItem               = StaticGroupList.Value.FirstOrDefault(x => x.IsSelect.Value);
            if (staticItem is not null)
            {
                selectedStaticGroupId = staticItem.GroupId.Value;
                // A directly selected connect type wins; otherwise the first selected entry inside
                // any connect type's sub-menu is used, with a null sub-menu skipped.
                var selectedStaticSubItem =
                    staticItem.AzureConnectTypes.Value.FirstOrDefault(n => n.IsSelect.Value) ??
                    staticItem.AzureConnectTypes.Value?.Select(n =>
                    {
                        return n.SubMenu.Value?.FirstOrDefault(x => x.IsSelect.Value);
                    }).FirstOrDefault(it => it is not null);
                if (selectedStaticSubItem is not null)
                {
                    selectedStaticSubGroupId = selectedStaticSubItem.GroupId.Value;
                }
            }

            // The selection ids are captured above, before this clear, since UpdateStaticGroup
            // rebuilds the items.
            StaticGroupList.Value.Clear();
            this.UpdateStaticGroup();
            StaticGroupList.ForceNotify();

            // Azure profile
            var selectedItem = AzureProfileList.Value.FirstOrDefault(x => x.IsSelect.Value);
            var selectedAzureProfileId = selectedItem?.GroupId.Value ?? string.Empty;
            var selectedAzureConnectType = SubGroupType.None;
            // Captures each profile's id with whether any of its connect types was expanded, taken
            // before the list is cleared and rebuilt from configuration.
            var expandAndHiddenProfileIds = AzureProfileList.Value.Select(x => (x.GroupId.Value, x.AzureConnectTypes.Any(y => y.IsExpanded.Value))).ToList();
            var selectedConnectType = selectedItem?.AzureConnectTypes.FirstOrDefault(x => x.IsSelect.Value);
            if (selectedConnectType is not null)
            {
                selectedAzureConnectType = selectedConnectType.Type;
            }
            else
            {
                // Only the last connect type is searched for a selected sub-menu entry; a
                // selection under any other connect type is not picked up here, and an empty list
                // makes Last() throw.
                selectedConnectType = selectedItem?.AzureConnectTypes.Last().SubMenu.FirstOrDefault(x => x.IsSelect.Value);
                if (selectedConnectType is not null)
                {
                    selectedAzureConnectType = selectedConnectType.Type;
                }
            }

            AzureProfileList.Value.Clear();
            this.Configuration.SectionAzureProfile.ForEach(configSectionAzureProfile =>
            {
                var azureProfileVm = new AzureProfileVm(configSectionAzureProfile, AllAzureDeviceList.Select(d => d.DeviceDataCopy).ToList(), azureDeviceIdList, true,
                    configSectionAzureProfile.ProfileId == selectedAzureProfileId ? selectedAzureConnectType : SubGroupType.None);
                // The profile selected itself, and the expand state captured above, are restored
                // as the connect type's selection is.
                if (configSectionAzureProfile.ProfileId == selectedAzureProfileId)
                {
                    azureProfileVm.SetIsSelect(true);
                }
                var isExpanded = expandAndHiddenProfileIds.Any(x => x.Item1 == configSectionAzureProfile.ProfileId && x.Item2);
                azureProfileVm.AzureConnectTypes.ToList().ForEach(t => t.IsExpanded.Value = isExpanded);
                this.AzureProfileList.Value.Add(azureProfileVm);
            });

            AzureProfileList.ForceNotify();

            // If any rebuilt list still reports a selection, the user's choice stands and the
            // all-devices group is left alone.
            if (StaticGroupList.Value.Any(x => x.IsSelect.Value) == true ||
                SmartGroupList.Value.Any(x => x.IsSelect.Value) == true ||
                AzureProfileList.Value.Any(x => x.IsSelect.Value) == true)
            {
                return;
            }

            // Select all device it nothing selected
            var item = AllDeviceGroupList.Value.FirstOrDefault();
            // With no all-devices group there is nothing to fall back to, so the window can end
            // with nothing selected.
            if (item is not null)
            {
                item.IsSelect.Value = true;
            }
        }

        /// <summary>
        /// Does the smart filter.
        /// </summary>
        /// <param name="g">The g.</param>
        private void DoSmartFilter(SmartGroupVm g)
        {
            // Same steps as the per-group loop in OnStaticGroupUpdate: snapshot under the read
            // lock, filter, add ids, then notify once.
            List<DeviceData> deviceDataList;
            using (DeviceListLock.Read())
            {
                deviceDataList = ExistDeviceList.Select(n => n.DeviceDataCopy).ToList();
            }

            var deviceList = Umbrella.Common.SmartFilter.SmartFilter.DoSmartFilter(
                g.GetFilterInfo(),
                deviceDataList,
                true);
            deviceList.ForEach(n =>
            {
                g.AddDevice(n.MachineId);
            });

            g.DeviceIdList.ForceNotify();
        }

        /// <summary>
        /// Execute install/un install task.
        /// </summary>
        /// <param name="type">Is install task.</param>
        private async void PerfomTask(CreateTaskType type)
        {
            // async void lets this be bound as a command handler; an exception from PageAction is
            // raised on the UI context rather than returned to the caller.
            await this.PageAction(type).ConfigureAwait(true);
        }

        /// <summary>
        /// Add task process.
        /// </summary>
        /// <param name="type">Action type.</param>
        /// <param name="deviceList">Selected / All device.</param>
        /// <param name="clientList">List of client for automatic task.</param>
        private async void AddTaskProcess(CreateTaskType type, DeviceFilterList deviceList, List<ClientItemViewModel> clientList)
        {
            // The final argument is always true from this entry point.
            await this.AddTask(
                    type,
                    deviceList,
                    clientList,
                    true)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Execute task for action.
        /// </summary>
        /// <param name="type">CreateTaskType.WakeupTask.</param>
        private async void OnAction(CreateTaskType type)
        {
            // ConfigureAwait(true) keeps the continuation on the UI thread, which the view models
            // touched afterwards require.
            await this.Actions(type).ConfigureAwait(true);
        }

        /// <summary>
        /// Determines whether the action is an instant task that is not a same device operation.
        /// </summary>
        /// <param name="type">Type of the instant task.</param>
        /// <returns>
        ///   <c>true</c> if the action is an instant task; otherwise, <c>false</c>.
        /// </returns>
        private bool IsInstantActionTask(DeviceActionScenarioData.ActionType type)
        {
            // The seven same-device operation types are always excluded, even when IsInstantTask
            // would accept them; for every other type the result is whatever IsInstantTask
            // returns.
            return type is
                       (not DeviceActionScenarioData.ActionType.OperationSameDeviceActionNetworkInfo
                            and
                            not DeviceActionScenarioData.ActionType.OperationSameDeviceActionHardwareInfo
                            and
                            not DeviceActionScenarioData.ActionType.OperationSameDeviceActionBitLocker
                            and
                            not DeviceActionScenarioData.ActionType.OperationSameDeviceActionTpmDirect
                            and
                            not DeviceActionScenarioData.ActionType.OperationSameDeviceActionAAD
                            and
                            not DeviceActionScenarioData.ActionType.OperationSameDeviceActionEventLog
                            and
                            not DeviceActionScenarioData.ActionType.OperationSameDeviceActionSCCM) &&
                   this.IsInstantTask(type);
        }

        /// <summary>
        /// On action.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayTaskDetail(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            // Every detail handler except the autoconfiguration one opens the detail from the
            // instant task view model, whatever the task kind.
            this.NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
        }

        /// <summary>
        /// Show task complete detail.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayTaskCompleteDetail(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            this.NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
        }

        /// <summary>
        /// On action.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayTask(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            this.NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
        }

        /// <summary>
        /// On action.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayUpdateStartupDiskDetail(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            this.NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
        }

        /// <summary>
        /// On action.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayEnableBitLockerDetail(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            this.NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
        }

        /// <summary>
        /// On action.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayLockScreenDetail(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            this.NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
        }

        /// <summary>
        /// On action.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayDeleteTpmDetail(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            this.NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
        }

        /// <summary>
        /// Show task detail.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayTaskDetailForFdeTask(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            this.NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
        }

        /// <summary>
        /// Show task detail.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayInstantTaskDetail(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            this.NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
        }

        /// <summary>
        /// Show task detail.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayInstantTaskLogDetail(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            this.NavigateToTaskDetail(taskTabVm.InstantTaskViewModel.Value, taskLog);
        }

        /// <summary>
        /// Show task detail.
        /// </summary>
        /// <param name="taskTabVm">Task tab view model.</param>
        /// <param name="taskLog">Selected task log.</param>
        private void OnDisplayAutoconfigurationDetail(TasksTabViewModel taskTabVm, TaskLogData taskLog)
        {
            // Autoconfiguration logs are the only ones shown through the autoconfiguration view
            // model.
            this.NavigateToTaskDetail(taskTabVm.AutoconfigurationViewModel.Value, taskLog);
        }
    }
}

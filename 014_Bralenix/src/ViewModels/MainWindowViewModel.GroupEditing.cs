/*
 * Creates static subgroups two levels deep, adds devices to static groups, and creates, edits and
 * deletes smart filter groups for the main window. Each action opens a dialog through
 * _mainWindowService or a confirmation through service, and returns untouched if the user
 * declines. It then changes the group view models, mostly under a read lock on DeviceListLock, and
 * calls ForceNotify so bindings refresh. Devices added to a lower group are also added to its
 * ancestors. SetGroupInfo writes a subgroup's device list back to Configuration and saves the
 * file. RemoveGroupContentVmCommand_Execute rebuilds StaticGroupList after subgroups are created
 * or deleted.
 */
using Bralenix.Models.Configurations;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Log;
using Umbrella.Common.SmartFilter;
using Timer = System.Timers.Timer;

namespace Bralenix.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        #region Private

        /// <summary>
        /// Creates a second-level group (NoteType Two) under a top-level group and can seed it with
        /// the currently selected devices. The dialog gets the parent's existing child names, the
        /// number of selected devices in FilteringList, and whether any checked device is
        /// unconfigured.
        /// </summary>
        internal void AddNewSubGroupVm(StaticGroupVm originalGroupVm)
        {
            // The new group is linked to the parent through ParentGroupId. Its other fields come from
            // the dialog.
            ConfigurationSectionStaticGroup groupInfo = new ConfigurationSectionStaticGroup { ParentGroupId = originalGroupVm.GroupId.Value };

            List<string> allGroupNameList = originalGroupVm.AzureConnectTypes.Value.Select(g => g.GroupName.Value).ToList();
            var deviceCount = this.FilteringList.List.Count(device => device.IsSelected.Value);

            (bool result, bool keepChecked, ConfigurationSectionStaticGroup resultVm) updateGroupInfo = this._mainWindowService.ShowEditGroupDialog(groupInfo, allGroupNameList, deviceCount, CreateNoteGroupOrRenameEnum.NewSubGroup, this.CheckedDeviceList.List.Any(x => x.IsUnConfigured.Value));

            // A cancelled dialog returns before the wait cursor is set, so nothing needs
            // restoring.
            if (updateGroupInfo.result == false) return;

            Mouse.OverrideCursor = Cursors.Wait;

            // The read lock covers every enumeration of ExistDeviceList below.
            using (MainWindowViewModel.DeviceListLock.Read())
            {
                // The new subgroup starts with no children and receives the machine ids of all
                // existing devices. The parent's SetIsSelect is passed as its selection callback.
                StaticGroupSubVm newSubVm = new StaticGroupSubVm(originalGroupVm, updateGroupInfo.resultVm, new List<ConfigurationSectionStaticGroup>(), this.ExistDeviceList.Select(device => device.MachineId.Value).ToList(), originalGroupVm.SetIsSelect, StaticGroupSubNoteType.Two);

                if (updateGroupInfo.keepChecked == true)
                {
                    // With keepChecked, each selected device joins the new subgroup, and the
                    // subgroup's whole list is then copied into the parent. For example, if
                    // devices A and B are selected, both end up in the new subgroup and in its
                    // top-level parent.
                    this.ExistDeviceList.Where(n => n.IsSelected.Value).ToList().ForEach(n => newSubVm.AddDevice(n.MachineId.Value));
                    newSubVm.DeviceIdList.ForceNotify();

                    newSubVm.DeviceIdList.Value.ToList().ForEach(originalGroupVm.AddDevice);
                    originalGroupVm.DeviceIdList.ForceNotify();
                }

                // IsShown is set on the parent so the new child is visible without another click.
                originalGroupVm.AzureConnectTypes.Value.Add(newSubVm);

                originalGroupVm.IsShown.Value = true;
                this.StaticGroupList.ForceNotify();
            }

            // Runs after the lock is released and before the cursor is restored.
            RemoveGroupContentVmCommand_Execute(null);
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Third-level version of AddNewSubGroupVm: the parent is a second-level group, children
        /// live in SubMenu, SetSubIsSelect is the callback, NoteType is Three, and the parent is
        /// expanded rather than shown.
        /// </summary>
        internal void AddNewSubSubGroupVm(StaticGroupSubVm originalGroupVm)
        {
            ConfigurationSectionStaticGroup groupInfo = new ConfigurationSectionStaticGroup { ParentGroupId = originalGroupVm.GroupId.Value };

            List<string> allGroupNameList = originalGroupVm.SubMenu.Value.Select(g => g.GroupName.Value).ToList();
            var deviceCount = this.FilteringList.List.Count(device => device.IsSelected.Value);

            (bool result, bool keepChecked, ConfigurationSectionStaticGroup resultVm) updateGroupInfo = this._mainWindowService.ShowEditGroupDialog(groupInfo, allGroupNameList, deviceCount, CreateNoteGroupOrRenameEnum.NewSubGroup, this.CheckedDeviceList.List.Any(x => x.IsUnConfigured.Value));

            if (updateGroupInfo.result == false) return;

            Mouse.OverrideCursor = Cursors.Wait;

            using (MainWindowViewModel.DeviceListLock.Read())
            {
                StaticGroupSubVm newSubVm = new StaticGroupSubVm(originalGroupVm, updateGroupInfo.resultVm, new List<ConfigurationSectionStaticGroup>(), this.ExistDeviceList.Select(device => device.MachineId.Value).ToList(), originalGroupVm.SetSubIsSelect, StaticGroupSubNoteType.Three);

                if (updateGroupInfo.keepChecked == true)
                {
                    this.ExistDeviceList.Where(n => n.IsSelected.Value).ToList().ForEach(n => newSubVm.AddDevice(n.MachineId.Value));
                    newSubVm.DeviceIdList.ForceNotify();

                    newSubVm.DeviceIdList.Value.ToList().ForEach(originalGroupVm.AddDevice);
                    originalGroupVm.DeviceIdList.ForceNotify();

                    // The parent's full device list, not only the newly added devices, is copied
                    // into the top-level grandparent when the parent's ParentNodeVm is a
                    // StaticGroupVm.
                    List<string> deviceList = originalGroupVm.DeviceIdList.Value.ToList();
                    if (originalGroupVm.ParentNodeVm is StaticGroupVm noteOneVm)
                    {

                        deviceList.ForEach(noteOneVm.AddDevice);
                        noteOneVm.DeviceIdList.ForceNotify();
                    }
                }

                originalGroupVm.SubMenu.Value.Add(newSubVm);

                originalGroupVm.IsExpanded.Value = true;
                this.StaticGroupList.ForceNotify();
            }

            RemoveGroupContentVmCommand_Execute(null);
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Removes and re-adds the same instances in their original order, so bound views see the
        /// collection refilled while the group objects and their state stay unchanged. The
        /// parameter is ignored.
        /// </summary>
        internal void RemoveGroupContentVmCommand_Execute(object obj)
        {
            List<StaticGroupVm> staticGroupVms = this.StaticGroupList.Value.ToList();
            this.StaticGroupList.Value.Clear();
            staticGroupVms.ForEach(x => this.StaticGroupList.Value.Add(x));
        }

        /// <summary>
        /// Toggles visibility of a top-level group's children. The group is looked up in
        /// StaticGroupList by GroupId rather than by the clicked instance. Clicks on any other
        /// content type do nothing.
        /// </summary>
        internal void SmartFilter_Click(object obj)
        {
            object content = (obj as ListViewItem)?.Content;
            if (content is StaticGroupVm originalStaticGroupVm)
            {
                var noteVm = this.StaticGroupList.Value.FirstOrDefault(n => (n.GroupId.Value == originalStaticGroupVm.GroupId.Value));
                if (noteVm != null)
                {
                    noteVm.IsShown.Value = !noteVm.IsShown.Value;
                    this.StaticGroupList.ForceNotify();
                }
            }
        }

        /// <summary>
        /// The dialog receives the master-mode flag, whether any Azure profile is active, and the
        /// names of all existing smart groups.
        /// </summary>
        internal void NewMenu_Click(object a)
        {
            ConfigurationSectionSmartFilter filterInfo = new ConfigurationSectionSmartFilter
            {
                IsMasterMode = Configuration.SectionAzureConnect.IsAzureMasterMode(),
                HasActiveAzureProfile = this.Configuration.SectionAzureProfile.Any(x => x.Active == true),
            };

            (bool result, ConfigurationSectionSmartFilter resultVm) resultInfo = this._mainWindowService.ShowSmartFilterDialog(Resources.SmartFilterDlg_Title_New, filterInfo, this.SmartGroupList.Value.Select(n => n.GroupName.Value));

            if (!resultInfo.result) return;

            Mouse.OverrideCursor = Cursors.Wait;
            using (MainWindowViewModel.DeviceListLock.Read())
            {
                // The new smart group receives every existing machine id, and its members are then
                // computed once from DoSmartFilter over copies of the device data.
                var newVm = new SmartGroupVm(resultInfo.resultVm, this.ExistDeviceList.Select(device => device.MachineId.Value).ToList(), false);
                this.SmartGroupList.Value.Add(newVm);
                this.SmartGroupList.ForceNotify();
                SmartFilter.DoSmartFilter(newVm.GetFilterInfo(), this.ExistDeviceList.Select(n => n.DeviceDataCopy).ToList(), true).ForEach(n => newVm.AddDevice(n.MachineId));
                newVm.DeviceIdList.ForceNotify();
            }

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Names passed to the dialog exclude the edited filter's own name, so keeping the current
        /// name is not treated as a clash with itself.
        /// </summary>
        internal void EditSmartFilter_Click(object obj)
        {
            ListViewItem item = obj as ListViewItem;
            if (!(item?.Content is SmartGroupVm originalFilterVm)) return;

            var allOtherFilters = this.SmartGroupList.Value.Where(n => n.GroupName.Value != originalFilterVm.GroupName.Value).Select(n => n.GroupName.Value);

            (bool result, ConfigurationSectionSmartFilter resultVm) resultInfo = this._mainWindowService.ShowSmartFilterDialog(Resources.SmartFilterDlg_Title_Edit, originalFilterVm.GetFilterInfo(), allOtherFilters);
            if (!resultInfo.result) return;

            // The filter is found again by GroupId after the dialog closes. If it is gone, the
            // method returns before the cursor changes.
            var filterVm = this.SmartGroupList.Value.FirstOrDefault(n => n.GroupId.Value == originalFilterVm.GroupId.Value);
            if (filterVm == null) return;

            Mouse.OverrideCursor = Cursors.Wait;

            filterVm.UpdateFilterInfo(resultInfo.resultVm);
            this.SmartGroupList.ForceNotify();

            // Membership is rebuilt from the updated filter info: RemoveDevice is called with
            // null, then the filter's current matches are added under the read lock.
            filterVm.RemoveDevice(null);
            using (MainWindowViewModel.DeviceListLock.Read())
                SmartFilter.DoSmartFilter(filterVm.GetFilterInfo(), this.ExistDeviceList.Select(n => n.DeviceDataCopy).ToList(), true).ForEach(n => filterVm.AddDevice(n.MachineId));

            filterVm.DeviceIdList.ForceNotify();

            // FilterDevice runs after the lock is released and the membership is updated.
            FilterDevice();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Collects the filter ids of SmartFilter-type target filters from the auto-configuration
        /// profiles of the working tasks. The call blocks on Result. If it yields null, the list
        /// stays empty and the plain delete message is used.
        /// </summary>
        internal void DeleteSmartFilter_Click(object parameter)
        {
            SmartGroupVm groupVm = (parameter as ListViewItem)?.Content as SmartGroupVm;
            if (groupVm == null) return;

            var assignedSmartFilters = new List<string>();
            PlatformAccess.Instance.GetAutoConfigurationProfileListAsync(this.TasksTabViewModel.AutoconfigurationViewModel.Value.WorkingTaskList.Value.Select(task => task.ProfileId).ToList())
                .Result?.ForEach(task => assignedSmartFilters
                    .AddRange(task.TargetDeviceFilters.Where(f => f.Type == Umbrella.Common.Data.DiscoveryAutomation.TargetDeviceFilterType.SmartFilter).Select(f => f.Filter)));

            // An assigned filter only changes which confirmation text is shown. Deletion still
            // goes ahead once the user confirms.
            if (assignedSmartFilters.Contains(groupVm.GetFilterInfo().Id))
            {
                if (service.ShowMessageBox(Resources.Message_Info_DeleteAssignedFilterGroup) != true) return;
            }
            else
            {
                if (service.ShowMessageBox(Resources.Message_Error_DeleteFilterGroup) != true) return;
            }
            
            this.SmartGroupList.Value.Remove(groupVm);
            this.SmartGroupList.ForceNotify();
        }

        /// <summary>
        /// Adds devices to a static group and copies them into every ancestor. The whole batch is
        /// rejected if any device is unconfigured. Top-level groups are only refreshed here;
        /// second- and third-level groups also persist their lists through SetGroupInfo. For
        /// example, adding device X to a third-level group puts X into three groups and saves the
        /// configuration file twice.
        /// </summary>
        internal void AddDeviceToStaticGroup((StaticGroupBaseVm infoVm, List<DeviceDataVm> devices) addDeviceToGroupInfo)
        {
            if (addDeviceToGroupInfo.devices.Any(n => n.IsUnConfigured.Value)) return;
            Mouse.OverrideCursor = Cursors.Wait;

            addDeviceToGroupInfo.devices.ForEach(dev =>
            {
                addDeviceToGroupInfo.infoVm.AddDevice(dev.MachineId.Value);
            });
            addDeviceToGroupInfo.infoVm.DeviceIdList.ForceNotify();

            if (addDeviceToGroupInfo.infoVm.NoteType == StaticGroupSubNoteType.One)
            {
                this.StaticGroupList.ForceNotify();
            }
            else if (addDeviceToGroupInfo.infoVm.NoteType == StaticGroupSubNoteType.Two)
            {
                // Only the devices passed in are copied to the parent, not the group's whole list.
                this.SetGroupInfo(this.Configuration.SectionStaticGroupSub, addDeviceToGroupInfo.infoVm.GetGroupInfo());

                if (addDeviceToGroupInfo.infoVm is StaticGroupSubVm noteTwoVm && noteTwoVm.ParentNodeVm is StaticGroupVm noteOneVm)
                {
                    addDeviceToGroupInfo.devices.ForEach(dev =>
                    {
                        noteOneVm.AddDevice(dev.MachineId.Value);
                    });
                    noteOneVm.DeviceIdList.ForceNotify();
                    this.StaticGroupList.ForceNotify();
                }

            }
            else if (addDeviceToGroupInfo.infoVm.NoteType == StaticGroupSubNoteType.Three)
            {
                // The third-level group is saved to SectionStaticGroupSubSub, and its second-level
                // parent is saved to SectionStaticGroupSub after receiving the same devices.
                this.SetGroupInfo(this.Configuration.SectionStaticGroupSubSub, addDeviceToGroupInfo.infoVm.GetGroupInfo());

                if (addDeviceToGroupInfo.infoVm is StaticGroupSubVm noteThreeVm && noteThreeVm.ParentNodeVm is StaticGroupSubVm noteTwoVm)
                {
                    addDeviceToGroupInfo.devices.ForEach(dev =>
                    {
                        noteTwoVm.AddDevice(dev.MachineId.Value);
                    });
                    noteTwoVm.DeviceIdList.ForceNotify();

                    this.SetGroupInfo(this.Configuration.SectionStaticGroupSub, noteTwoVm.GetGroupInfo());

                    if (noteTwoVm.ParentNodeVm is StaticGroupVm noteOneVm)
                    {
                        addDeviceToGroupInfo.devices.ForEach(dev =>
                        {
                            noteOneVm.AddDevice(dev.MachineId.Value);
                        });
                        noteOneVm.DeviceIdList.ForceNotify();
                        this.StaticGroupList.ForceNotify();
                    }
                }
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Matches the configuration entry by Id and replaces its DeviceId with a copy of the given
        /// list, then saves the whole configuration to the default file path. If no entry matches,
        /// nothing is written or saved.
        /// </summary>
        internal void SetGroupInfo(List<ConfigurationSectionStaticGroup> groups, ConfigurationSectionStaticGroup groupInfo)
        {
            var deviceListGroup = groups.FirstOrDefault(x => x.Id == groupInfo.Id);
            if (deviceListGroup != null)
            {
                deviceListGroup.CheckAndSet(g => g.DeviceId, groupInfo.DeviceId.ToList());

                this.Configuration.SetFile(new ConfigurationFileLoader().DefaultConfigurationFilePath);
            }
        }

        /// <summary>
        /// A ListViewItem parameter means a top-level group, and its Content is used. A
        /// TreeViewItem means a subgroup, and its DataContext is used. When
        /// CheckGroupIsUsedAssigned reports isUsed as false, nothing is deleted. When IsAssigned is
        /// true, deletion proceeds without a confirmation here.
        /// </summary>
        internal void DeleteGroupContentVm_Execute(object parameter)
        {
            if (parameter is ListViewItem vm)
            {
                if (!(vm.Content is StaticGroupVm staticGroupVm)) return;

                var deleteResult = this.CheckGroupIsUsedAssigned(staticGroupVm.GetGroupInfo().Id);
                if (deleteResult.isUsed == false) return;
                if (deleteResult.IsAssigned == false)
                {
                    string messageText = Resources.Message_Error_DeleteFilterGroup;
                    // A group that still has children gets the root-group message instead of the
                    // plain delete message.
                    if (staticGroupVm.AzureConnectTypes.Value.Count > 0)
                    {
                        messageText = Resources.Message_Error_DeleteFilterRootGroup;
                    }

                    if (service.ShowMessageBox(messageText) != true)
                    {
                        return;
                    }
                }

                this.RemoveAssignmentRules(staticGroupVm);
            }
            else if (parameter is TreeViewItem subVm)
            {
                if (!(subVm.DataContext is StaticGroupSubVm staticGroupSubVm)) return;
                var deleteResult = this.CheckGroupIsUsedAssigned(staticGroupSubVm.GetGroupInfo().Id);
                if (deleteResult.isUsed == false) return;
                if (deleteResult.IsAssigned == false)
                {
                    string messageText = Resources.Message_Error_DeleteFilterGroup;
                    if (staticGroupSubVm.SubMenu.Value.Count > 0)
                    {
                        messageText = Resources.Message_Error_DeleteFilterRootGroup;
                    }

                    if (service.ShowMessageBox(messageText) != true)
                    {
                        return;
                    }
                }

                // Second-level groups go through RemoveAssignmentRules like top-level groups, and
                // third-level groups go through RemoveAssignmentRuleVm. Any other NoteType removes
                // nothing, but the list is still rebuilt.
                if (staticGroupSubVm.NoteType == StaticGroupSubNoteType.Two)
                {
                    this.RemoveAssignmentRules(staticGroupSubVm);
                }
                else if (staticGroupSubVm.NoteType == StaticGroupSubNoteType.Three)
                {
                    this.RemoveAssignmentRuleVm(staticGroupSubVm);
                }
            }

            // Also runs when the parameter is neither a ListViewItem nor a TreeViewItem.
            RemoveGroupContentVmCommand_Execute(null);
        }

        #endregion
    }
}

/*
 * Handles the main window's commands: each handler takes the clicked ListViewItem or TreeViewItem
 * (or nothing), gets the bound view model out of it, and usually opens a dialog through
 * _mainWindowService. On confirmation it changes the shared collections: AzureProfileList,
 * StaticGroupList, ExistDeviceList or AllAzureDeviceList. It then calls ForceNotify or flips a
 * trigger so bindings refresh even when the collection reference stays the same. Device lists are
 * read or written under DeviceListLock or AzureDeviceListLock. Column settings and Azure profile
 * exports are written to configuration files through ConfigurationFileSaver.
 */
using Umbrella.Common.Util;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Microsoft.WindowsAPICodePack.Dialogs;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels
{

    public partial class MainWindowViewModel : ViewModel
    {
        public void CloseWindowAction()
        {
            // Dispatcher.Invoke runs the waiting dialog on the UI thread and blocks until it
            // returns, so this can be called from a non-UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() => {
                new MainWindowService().ShowWaitingDialog(_closeWaitingWindow, true);
            });
        }

        public void TreeViewSelected(object obj)
        {
            var listViewItem = obj as ListViewItem;
            if (listViewItem?.Content is AzureProfileVm originalAzureProfileVm)
            {
                // The clicked item is matched by GroupId against AzureProfileList instead of being
                // used directly; with no match nothing changes.
                var azureProfileVm = AzureProfileList.Value.FirstOrDefault(n => n.GroupId.Value == originalAzureProfileVm.GroupId.Value);
                if (azureProfileVm != null)
                {
                    // IsShown takes the ShowMenu value returned by UpdateShowMenu, and the tooltip
                    // follows it: a shown profile offers the Hide text, a hidden one the Show
                    // text.
                    azureProfileVm.IsShown.Value = azureProfileVm.UpdateShowMenu(azureProfileVm.GetAzureProfileInfo()).ShowMenu;
                    azureProfileVm.TreeViewToolTip.Value = azureProfileVm.IsShown.Value ? Resources.DeviceGroupsUserControl_ToolTip_Hide : Resources.DeviceGroupsUserControl_ToolTip_Show;
                    AzureProfileList.ForceNotify();
                }
            }
        }

        public void HideDeviceListCommandAction()
        {
            RightSideIsHidden.Value = !RightSideIsHidden.Value;
        }

        public void ConfigSettingsAction()
        {
            // The dialog edits a deep copy, so cancelling leaves Configuration untouched.
            var configurationControl = DeepCopyHelper.DeepCopy(Configuration);
            var dialogResult = _mainWindowService.OpenColumnSettingsDialog(configurationControl);
            if (dialogResult.Item1)
            {
               
                Configuration = dialogResult.Item2;
                // 保存
                new ConfigurationFileSaver().SaveDefaultConfigurationControl(Configuration, "", true);
                // Columns are rebuilt from the new column section, and the advanced mode flag is
                // passed along with it; every existing device then recomputes its detail
                // properties.
                ColumnSettings.Clear();
                ColumnSetting.GetColumnSettings(Configuration.SectionDeviceListColumn, Configuration.SectionOperationMode.AdvancedModeEnable).ForEach(n => ColumnSettings.Add(n));
                ExistDeviceList.ForEach(ModifyDeviceDetailProperties);
                FilteringList.FilteringWord.ForceNotify();
                // Only the change of this flag matters, so it is inverted rather than set.
                SortColumnsTrigger.Value = !SortColumnsTrigger.Value;
            }
        }

        private bool CanProbeNetwork(bool isSearching, CollectionChanged<DeviceDataVm> existDevice)
        {
            // True only when no search is running and the filtered list holds at least one device.
            return !isSearching && FilteringList.List.Any();
        }

        public void EditStaticGroup(object obj)
        {
            var newGroup = new ConfigurationSectionStaticGroup();
            var groupNames = StaticGroupList.Value.Select(g => g.GroupName.Value).ToList();
            var selectedDevicesCount = FilteringList.List.Count(device => device.IsSelected.Value);
            // Opens the dialog in NewGroup mode and passes it the names of all current groups, the
            // number of selected filtered devices, and whether any checked device is unconfigured.
            var dialogResult = _mainWindowService.ShowEditGroupDialog(
                newGroup,
                groupNames,
                selectedDevicesCount,
                CreateNoteGroupOrRenameEnum.NewGroup,
                CheckedDeviceList.List.Any(x => x.IsUnConfigured.Value));
            // Item1 is the confirmation, Item2 says whether the selected devices are added, and
            // Item3 is the group info the new StaticGroupVm is built from.
            if (dialogResult.Item1)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The read lock covers both enumerations of ExistDeviceList, the constructor's
                // list of all machine ids and the selected-device pass.
                using (DeviceListLock.Read())
                {
                    var item = new StaticGroupVm(
                    dialogResult.Item3,
                    ExistDeviceList.Select(device => device.MachineId.Value).ToList());
                    if (dialogResult.Item2)
                    {
                        // ToList snapshots the selection before adding; with three selected
                        // devices AddDevice runs three times, followed by one DeviceIdList
                        // notification.
                        ExistDeviceList.Where(n =>n.IsSelected.Value).ToList().ForEach(n =>
                        {
                            item.AddDevice(n.MachineId.Value);
                        });
                        item.DeviceIdList.ForceNotify();
                    }
                    StaticGroupList.Value.Add(item);
                }

                // The notification is raised after the read lock is released.
                StaticGroupList.ForceNotify();
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        public void EditGroupCommandAction(object obj)
        {
            // A list row holding a StaticGroupVm goes to the top-level rename, and a tree node
            // whose DataContext is a StaticGroupSubVm goes to the sub-group edit; anything else is
            // ignored.
            if (obj is ListViewItem listViewItem)
            {
                if (!(listViewItem.Content is StaticGroupVm groupVm)) return;
                EditStaticGroup(groupVm);
                return;
            }

            if (obj is TreeViewItem treeViewItem)
            {
                if (!(treeViewItem.DataContext is StaticGroupSubVm subGroupVm)) return;
                EditFilterGroupAction(subGroupVm);
            }
        }

        private void EditStaticGroup(StaticGroupVm originalGroupInfoVm)
        {
            var originalVmCopied = originalGroupInfoVm.GetGroupInfo();
            // The group being edited is excluded from the name list by reference.
            var groupNames = StaticGroupList.Value
                .Where(g => g != originalGroupInfoVm)
                .Select(g => g.GroupName.Value)
                .ToList();

            var dialogResult = _mainWindowService.ShowEditGroupDialog(
                originalVmCopied,
                groupNames,
                0,
                CreateNoteGroupOrRenameEnum.Rename,
                false);
            if (!dialogResult.Item1) return;
            // The group is looked up again by GroupId, and if it is no longer in the list the
            // dialog result is dropped.
            var findResult = StaticGroupList.Value.FirstOrDefault(n => n.GroupId.Value == originalGroupInfoVm.GroupId.Value);
            if (findResult == null) return;
            // The device list is replaced with a new collection rather than changed in place.
            findResult.DeviceIdList.Value = new ObservableCollection<string>(dialogResult.Item3.DeviceId);
            findResult.GroupName.Value = dialogResult.Item3.GroupName;
            StaticGroupList.ForceNotify();
        }

        public void EditFilterGroupAction(StaticGroupSubVm parameter)
        {
            var originalVmCopied = parameter.GetGroupInfo();
            var groupNames = new List<string>();
            // The names passed to the dialog are the siblings from the node's parent: a
            // StaticGroupVm's AzureConnectTypes for Two nodes, or a StaticGroupSubVm's SubMenu for
            // Three nodes. Other cases pass an empty list.
            if (parameter.NoteType == StaticGroupSubNoteType.Two)
            {
                if (parameter.ParentNodeVm is StaticGroupVm ParentNodeVm)
                {
                    groupNames = ParentNodeVm.AzureConnectTypes.Value
                   .Where(g => g != parameter)
                   .Select(g => g.GroupName.Value)
                   .ToList();
                }
            }
            else if (parameter.NoteType == StaticGroupSubNoteType.Three)
            {
                if (parameter.ParentNodeVm is StaticGroupSubVm ParentNodeVm)
                {
                    groupNames = ParentNodeVm.SubMenu.Value
                   .Where(g => g != parameter)
                   .Select(g => g.GroupName.Value)
                   .ToList();
                }
            }



            var dialogResult = _mainWindowService.ShowEditGroupDialog(
                originalVmCopied,
                groupNames,
                0,
                CreateNoteGroupOrRenameEnum.Rename,
                false);
            if (!dialogResult.Item1) return;

            parameter.GroupName.Value = dialogResult.Item3.GroupName;
            parameter.DeviceIdList.Value = new ObservableCollection<string>(dialogResult.Item3.DeviceId);
            // Sub nodes live inside the top-level groups, so StaticGroupList is notified after the
            // node is changed in place.
            StaticGroupList.ForceNotify();
        }

        public void AddSubGroupCommandAction(object obj)
        {
            if (obj is ListViewItem listViewItem)
            {
                if (!(listViewItem.Content is StaticGroupVm groupVm)) return;
                AddSubGroup(groupVm);
                return;
            }

            if (obj is TreeViewItem treeViewItem)
            {
                if (!(treeViewItem.DataContext is StaticGroupSubVm subGroupVm)) return;
                // Three nodes get no children, so nesting stops at that level.
                if (subGroupVm.NoteType == StaticGroupSubNoteType.Three) return;
                AddSubGroup(subGroupVm);
            }
        }

        public void DeleteAzureProfileAction(object parameter)
        {
            var listViewItem = parameter as ListViewItem;
            if (!(listViewItem?.Content is AzureProfileVm azureProfileVm)) return;
            // GetValueOrDefault turns a null dialog result into false, which cancels the delete.
            if (!_mainWindowService.ShowMessageBox(Resources.Message_Error_DeleteFilterGroup).GetValueOrDefault()) return;

            var uniqueKey = azureProfileVm.GetAzureProfileInfo().ProfileId;
            // The affected devices are gathered before the write lock is taken, and each one then
            // loses this profile id from its AzureProfiles.
            var azureDeviceVms = AllAzureDeviceList.Where(deviceData => deviceData.DeviceDataCopy.AzureProfiles.Contains(uniqueKey)).ToList();
            using (AzureDeviceListLock.Write()) // DeviceListのLockだとだめ
            {
                AllAzureDeviceList.ForEach(deviceData =>
                {
                    if (azureDeviceVms.Contains(deviceData))
                    {
                        deviceData.DeviceDataCopy.AzureProfiles.Remove(uniqueKey);
                    }
                });
            }
            AzureProfileList.Value.Remove(azureProfileVm);
           
            // Receives the remaining profile count, so deleting the only profile passes 0.
            OperateAzureProfileAndClientColumn(AzureProfileList.Value.Count, true);
            AzureProfileList.ForceNotify();
        }

        public void ExportAzureFilesAction(object obj)
        {
            // パスワード入力プロパティ
            var enterPwDialog = _mainWindowService.ShowEnterPasswordDialog();
            var dialogResult = enterPwDialog.Item1;
            var pw = enterPwDialog.Item2;
           
            // The password comes first; cancelling that dialog ends the export before the item or
            // the save path is checked.
            if (!dialogResult) return;

            var listViewItem = obj as ListViewItem;
            if (!(listViewItem?.Content is AzureProfileVm param)) return;

            var path = FolderHelper.SelectSettingFileSavePath(Resources.SaveFileDlg_Title_ExportClientIniFile, Resources.SaveFileDlg_Button_Export, "setting.ini", "ini",
                _mainWindowService.TargetWindow, new CommonFileDialogFilter(Resources.Common_DlgFilter_INIFiles, "*.ini"));
            // An empty path from the save dialog ends the export.
            if (path == string.Empty) return;


            Mouse.OverrideCursor = Cursors.Wait;

            // A new ConfigurationControl holds only this profile, with the entered password set
            // into SettingLockPasswordHash and the connect section set to Discarding and marked
            // for export.
            var configControl = new ConfigurationControl();
            configControl.SectionAzureProfile.Add(param.GetAzureProfileInfo());
            ConfigurationPropertySetHelper.CheckAndSet(configControl.SectionAzureProfile.FirstOrDefault(), x => x.SettingLockPasswordHash, pw);
            // ロックモード解除への誘導
            ConfigurationPropertySetHelper.CheckAndSet(configControl.SectionAzureConnect, x => x.Mode, ModeFilter.Discarding);
            configControl.SectionAzureConnect.IsExportSection = true;
            // The operation mode section is exported only when advanced mode is on, and it copies
            // whether the advanced_mode.enable key existed in the current configuration.
            if (Configuration.SectionOperationMode.AdvancedModeEnable)
            {
                configControl.SectionOperationMode.AdvancedModeEnable = Configuration.SectionOperationMode.AdvancedModeEnable;
                configControl.SectionOperationMode.IsExportSection = true;
                configControl.SectionOperationMode.SetKeyExists("advanced_mode.enable",
                    Configuration.SectionOperationMode.IsKeyExists("advanced_mode.enable"));
            }

            // res.Item1 reports success; on failure res.Item2 is shown as the error message.
            var res = new ConfigurationFileSaver().SaveDefaultConfigurationControl(configControl, path, true);

            Mouse.OverrideCursor = Cursors.Arrow;
            MessageUtil.ShowMessage(_mainWindowService.TargetWindow, Resources.Common_Application_Title,
                res.Item1
                    ? Resources.Message_Info_ExportClientIniFileSucceed
                    : res.Item2, res.Item1 ? MessageDialogViewModel.MessageType.Info : MessageDialogViewModel.MessageType.Error);
        }
    }
}

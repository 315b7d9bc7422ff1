/*
 * Handles UI updates for the main window view model: it refreshes a device's Azure profile
 * display, refreshes instant tasks and actions, and shows error dialogs for service permission
 * changes, the removed old flow and the background service. It also reports a task log export
 * result through a snackbar and a message dialog, updates tab visibility and device detail
 * properties when the client connection state changes, and toggles the left panel. The count
 * checks compare static groups, Azure profiles and smart groups against a limit of 255.
 */
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Util;
using Configuration = Umbrella.Common.Data.ConfigurationControl.ConfigurationControl;

namespace Bralenix.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// 端末のAzureプロファイル名を更新する
        /// </summary>
        private void UpdateDeviceAzureProfileName(DeviceDataVm d)
        {
            // This writes the profile name into DeviceDataCopy from the configured Azure profile
            // section, so it must run before the next lines copy that value out.
            Umbrella.Common.Util.DeviceDataHelper.UpdateAzureProfileName(d.DeviceDataCopy, Configuration.SectionAzureProfile);
            d.AzureProfile.Value = d.DeviceDataCopy.AzureProfile;
            // The row is matched by its localized display name; if no row matches, only the
            // AzureProfile property is updated.
            var azureProfilePropertyInfo = d.PropertyList.FirstOrDefault(p => p.PropertyName == Resources.Common_Device_AzureProfile);
            if (azureProfilePropertyInfo != null) azureProfilePropertyInfo.Value = d.DeviceDataCopy.AzureProfile;
        }

        /// <summary>
        /// The bool argument is ignored, so any call refreshes both the instant tasks and the
        /// actions.
        /// </summary>
        private void RefreshInstantTaskAndAction(bool _)
        {
            UpdateInstantTask();
            UpdateAction();
        }

        /// <summary>
        /// サービス権限が変更されたタスク種別をエラー表示する
        /// </summary>
        private void ShowServicePermissionsChangedError(List<DeviceActionScenarioData.ActionType> errorActionList)
        {
            // An empty list, or a list with none of the handled types, leaves this empty, and then
            // no dialog is shown.
            string actionNames = "";
            // Each handled type appends a line break and its localized name, and duplicates are
            // appended twice. For example, [TaskLog, MasterSetting] gives "\r\n<task
            // log>\r\n<master settings>".
            foreach (var actionType in errorActionList)
            {
                if (actionType == DeviceActionScenarioData.ActionType.TaskLog)
                {
                    actionNames = string.Concat(actionNames, "\r\n", Resources.Common_Task_Log);
                }
                if (actionType == DeviceActionScenarioData.ActionType.DeviceList)
                {
                    actionNames = string.Concat(actionNames, "\r\n", Resources.ApplicationSettingsDlg_TabItem_List);
                }
                if (actionType == DeviceActionScenarioData.ActionType.DeviceListError)
                {
                    // This label holds Environment.NewLine, which is replaced by a space so the
                    // name takes a single line in the list.
                    actionNames = string.Concat(actionNames, "\r\n", Resources.ApplicationSettingsDlg_TabItem_ListError.Replace(Environment.NewLine, " "));
                }
                if (actionType == DeviceActionScenarioData.ActionType.MasterSetting)
                {
                    actionNames = string.Concat(actionNames, "\r\n", Resources.Common_Task_MasterSettings);
                }
                if (actionType == DeviceActionScenarioData.ActionType.ManageCertificate)
                {
                    actionNames = string.Concat(actionNames, "\r\n", Resources.Common_Task_ManageCertificate);
                }
                if (actionType == DeviceActionScenarioData.ActionType.AutoConfiguration)
                {
                    actionNames = string.Concat(actionNames, "\r\n", Resources.Common_Task_AutoConfiguration);
                }
            }

            if (!string.IsNullOrEmpty(actionNames))
            {
                // Because actionNames starts with "\r\n", the text is the message followed by two
                // blank lines and then one name per line.
                string errorMessage = string.Concat(Resources.Message_Error_ServicePermissionsChanged, "\r\n\r\n", actionNames);
                new MainWindowService().ShowErrorDialog(errorMessage, Application.Current.MainWindow);
            }

            // This runs whether or not the permission dialog was shown.
            CheckAndShowOAuthDataError();
        }

        /// <summary>
        /// タスクログのエクスポート結果を通知する
        /// </summary>
        private void OnTaskLogExported((bool, string) exportResult)
        {
            // The command is built with an empty log list and an empty name only to carry the
            // export result to the snackbar; its type and action type are set next.
            var command = UmbrellaCommand.CreateTaskLogExportScheduledScenarioCommand(new List<TaskLogData>(), "");
            command.Type = CommandType.TaskLogExport;
            command.ActionType = DeviceActionScenarioData.ActionType.TaskLogExport;
            command.TaskLogListCsvResult = exportResult.Item1;
            ShowSnackBar(command, CreateTaskType.TaskLogExport, null, null);

            // When Item1 is true, an info message is shown; otherwise Item2 is shown as the error
            // text.
            if (exportResult.Item1)
            {
                // Dispatcher.Invoke runs the dialog on the UI thread and waits for it to finish.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageUtil.ShowMessage(Application.Current.MainWindow, Resources.Common_Application_Title, Resources.Message_Info_ExportSucceed, MessageDialogViewModel.MessageType.Info, null, null);
                });
                // This return keeps the error dialog below from showing after a successful export.
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                new MainWindowService().ShowErrorDialog(exportResult.Item2, Application.Current.MainWindow);
            });
        }

        /// <summary>
        /// クライアント接続状態に合わせて表示を更新する
        /// </summary>
        private void UpdateClientConnectionVisibility(bool x)
        {
            ClientTabViewModel.Value.UpdateVisibility(Configuration);
            // The dashboard's visibility also depends on how many clients there are.
            DashboardTabViewModel.Value.UpdateVisibility(Configuration, ClientTabViewModel.Value.AllClients.Count);
            // When the client tab is selected and x is false, selection moves to the device tab.
            if (ClientTabViewModel.Value.IsSelected.Value && !x)
            {
                DeviceTabSelected.Value = true;
            }

            UpdateTitleAndHideAzureConnectedWarning();

            // The Azure device list is held for reading while the device list lock is taken for
            // writing, in that order.
            using (AzureDeviceListLock.Read())
            {
                using (DeviceListLock.Write())
                {
                    // ToList collects the existing and Azure devices while both locks are held,
                    // and then each device is passed to ModifyDeviceDetailProperties.
                    ExistDeviceList.Concat(AllAzureDeviceList).ToList().ForEach(ModifyDeviceDetailProperties);
                }
            }
        }

        private void UpdateAutoConfigProgress((List<TaskLogData>, List<AutoConfigurationProfile>, Configuration) x)
        {
            // The tuple supplies the task logs, the profiles and the configuration, in that order.
            DashboardTabViewModel.Value.AutoConfigProgress.Value.Update(TasksTabViewModel.AutoconfigurationViewModel.Value, x.Item1, x.Item2, x.Item3);
        }

        /// <summary>
        /// 左側パネルの表示・非表示を切り替える
        /// </summary>
        private void ToggleLeftSide()
        {
            LeftSideIsHidden.Value = !LeftSideIsHidden.Value;
            // The tooltip is chosen after the flip, so it names the next action: a hidden panel
            // shows the "Show" tooltip.
            LeftSideToolTip.Value = LeftSideIsHidden.Value
                ? Resources.DeviceGroupsUserControl_ToolTip_Show
                : Resources.DeviceGroupsUserControl_ToolTip_Hide;
        }

        private static void ShowOldFlowRemovedError(bool isRemoveOldFlow)
        {
            // A false argument shows nothing.
            if (isRemoveOldFlow)
            {
                // The ?? "" keeps the message non-null.
                string errorMessage = Resources.Message_Error_SetUnConfigDevPwd_OldFlow ?? "";
                new MainWindowService().ShowErrorDialog(errorMessage, Application.Current.MainWindow);
            }
        }

        private static void ShowBackgroundServiceError()
        {
            new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
        }

        /// <summary>
        /// 静的グループ、接続種別、サブメニューの合計が上限未満か
        /// </summary>
        private static bool IsStaticGroupTreeBelowLimit(ObservableCollection<StaticGroupVm> x)
        {
            var groups = x.ToList();
            var connectTypes = groups.SelectMany(g => g.AzureConnectTypes.Value).ToList();
            var subMenus = connectTypes.SelectMany(g => g.SubMenu.Value).ToList();
            // The limit counts groups, plus all of their connect types, plus all of those types'
            // submenus. For example, 10 groups with 3 types each and 2 submenus per type give
            // 10+30+60=100, which is below the limit; a total of 255 fails.
            return groups.Count + connectTypes.Count + subMenus.Count < 255;
        }

        private static bool IsAzureProfileCountBelowLimit(ObservableCollection<AzureProfileVm> x)
        {
            // The comparison is strict, so 254 profiles pass and 255 fail.
            return x.Count < 255;
        }

        private static bool IsSmartGroupCountBelowLimit(ObservableCollection<SmartGroupVm> g)
        {
            return g.Count < 255;
        }

        private static StaticGroupSubVm GetSelectedSubMenu(StaticGroupSubVm n)
        {
            var subMenu = n.SubMenu.Value;
            // A null submenu collection gives null instead of throwing.
            if (subMenu == null)
            {
                return null;
            }

            // This returns the first submenu whose IsSelect is true, or null if none is selected.
            return subMenu.FirstOrDefault(x => x.IsSelect.Value);
        }
    }
}

/*
 * Refreshes device status through the platform background service and adds or edits Azure
 * profiles, then pushes profile changes into the configuration, the client and dashboard tabs, the
 * device view models and the database. UpdateStatusAsync refreshes either every device or only the
 * device IDs of the selected smart or static group. AddAzureProfile and UpdateAzureProfile show
 * dialogs, try to read settings from the Azure table, change AzureProfileList, force a change
 * notification and, in master mode, upload the settings. AzureDeviceListLock guards
 * AllAzureDeviceList, and _closeWaitingWindow drives the waiting window: false shows it and true
 * closes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Bralenix.Models.Settings;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Reactive.Bindings;
using Color = System.Windows.Media.Color;
using Mouse = System.Windows.Input.Mouse;
using System.Windows.Threading;

namespace Bralenix.ViewModels
{
    /// <summary>
    ///     Class of control main window.
    /// </summary>
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// Refresh device info
        /// </summary>
        private async Task UpdateStatusAsync()
        {
            // Nothing happens, not even the snackbar, unless the device tab is selected.
            if (DeviceTabSelected.Value)
            {
                IsSearching.Value = true;
                // A selected row in the all-devices list means a refresh with no device filter. An
                // index of -1 means nothing is selected there, so the group branch is taken.
                if (SelectedAllDeviceIndex.Value != -1)
                {
                    // The read lock is held only to read the count for the log message.
                    using (DeviceListLock.Read())
                        Logger.Debug(LogCategory.ProgramStart, $"Type is All, Count is {ExistDeviceList.Count}");

                    // ConfigureAwait(true) resumes on the UI context, so the dialog and snackbar
                    // below can touch WPF objects. A response of -1 marks a background service
                    // failure.
                    var backgrundServiceResponse = await PlatformAccess.Instance.RefreshAsync().ConfigureAwait(true);
                    if (backgrundServiceResponse == -1)
                    {
                        new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, _mainWindowService.TargetWindow);
                        // Returning here skips the success snackbar.
                        return;
                    }
                }
                else
                {
                    // If neither a smart group nor a static group is selected, this stays null and
                    // RefreshAsync receives null instead of a device list.
                    GroupVm selectedGroupVm = null;
                    if (SelectedSmartGroupIndex.Value != -1)
                    {
                        // The group is found by its IsSelect flag, not by the index. If no item is
                        // flagged, the result is null even when the index is set.
                        selectedGroupVm = SmartGroupList.Value.FirstOrDefault(x => x.IsSelect.Value);
                        Logger.Debug(LogCategory.ProgramStart, $"Type is SmartFilter, GroupName is {selectedGroupVm?.GroupName.Value} , Count is {selectedGroupVm?.Number.Value}");
                    }
                    else if (SelectedStaticGroupIndex.Value != -1)
                    {
                        selectedGroupVm = StaticGroupList.Value.FirstOrDefault(x => x.IsSelect.Value);
                        Logger.Debug(LogCategory.ProgramStart, $"Type is Group, GroupName is {selectedGroupVm?.GroupName.Value} , Count is {selectedGroupVm?.Number.Value}");
                    }

                    // ToList passes the group's device IDs as a separate list rather than the
                    // reactive value itself.
                    var backgrundServiceResponse = await PlatformAccess.Instance.RefreshAsync(selectedGroupVm?.DeviceIdList.Value.ToList()).ConfigureAwait(true);

                    if(backgrundServiceResponse == -1)
                    {
                        new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, _mainWindowService.TargetWindow);
                        return;
                    }
                }

                // Both branches reach the snackbar only when the service did not return -1.
                ShowSnackBar(null, CreateTaskType.Refresh);
            }
        }

        /// <summary>
        /// This method only awaits UpdateDevice. The attribute silences the unused-private-member
        /// analyzer warning.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Designer")]
        private async Task UpdateStatusAsync1()
        {
            await UpdateDevice().ConfigureAwait(true);
        }

        /// <summary>
        /// Update the Azure profile job status.
        /// </summary>
        private async void UpdateAzureProfileStatusAndClientInfo(ObservableCollection<AzureProfileVm> azureProfileVmList)
        {
            // The list is written to the configuration first, so the master status and the tab
            // updates below read the new profiles. Because the method is async void, callers
            // cannot await it or observe its exceptions.
            SetSectionAzureProfileToConfigFile(azureProfileVmList);

            // UpdateAzureProfileStatusForMaster
            UpdateAzureProfileStatusForMaster(Configuration);

            // During start-up, the client and dashboard tabs are not updated here.
            if (!_startUpFlag)
            {
                // ClientTabViewModel
                ClientTabViewModel.Value.UpdateVisibility(Configuration);
                // This is awaited before the dashboard reads AllClients, so the dashboard sees the
                // updated client set.
                await ClientTabViewModel.Value.Update(Configuration, AllAzureDeviceList).ConfigureAwait(true);

                // DashboardTabViewModel
                DashboardTabViewModel.Value.ClientSummary.Value.ClientMaintenanceInfoViewModel.Value.UpdateData(ClientTabViewModel.Value.AllClients);
                DashboardTabViewModel.Value.UpdateVisibility(Configuration, ClientTabViewModel.Value.AllClients.Count);

                // View tab selection follows the visibility status of Client/Device and Bulk.
                if (ClientTabViewModel.Value.IsSelected.Value && ClientTabViewModel.Value.Visibility.Value != Visibility.Visible)
                    DeviceTabSelected.Value = true;
            }

            // A write lock is taken because each device's profile name is changed. ToList iterates
            // over a copy of the collection.
            using (AzureDeviceListLock.Write())
            {
                AllAzureDeviceList.ToList().ForEach(UpdateDeviceAzureProfileName);
            }

            // Update to DB
            List<(string, string, string)> azureDeviceInfoList;
            // The (MachineId, AzureProfilesString, AzureProfile) tuples are taken under a read
            // lock. The database call runs after the lock is released.
            using (AzureDeviceListLock.Read())
            {
                azureDeviceInfoList = AllAzureDeviceList.Select(d => (
                    d.DeviceDataCopy.MachineId,
                    d.DeviceDataCopy.AzureProfilesString,
                    d.DeviceDataCopy.AzureProfile)).ToList();
            }
            await PlatformAccess.Instance.UpdateDbDeviceAzureProfileAsync(azureDeviceInfoList);
        }

        /// <summary>
        ///     Execute to create Azure profile.
        /// </summary>
        /// <param name="obj">Nothing</param>
        private async void AddAzureProfile(object? obj)
        {
            // The finally block always closes the waiting window, whether the dialog is cancelled,
            // an early return is taken or an exception is thrown.
            try
            {
                // The name creator receives the existing profile names, so the generated name can
                // be checked against them.
                var profileInfoNameCreator = new ProfileInfoNameCreator(AzureProfileList.Value.Select(x => x.ProfileName).ToList())
                {
                    DefaultProfileName = $"Azure "
                };

                // The dialog returns a result flag and the entered setting. _closeWaitingWindow is
                // passed so the dialog can drive the waiting window.
                var result = _mainWindowService.ShowAzureConnectionDialog(new ConfigurationSectionAzureProfile(), Configuration, _closeWaitingWindow);

                if (result.result)
                {
                    // An inactive profile gets a generated name and is added without contacting
                    // Azure.
                    if (!result.azureSetting.Active) // Non-active profile, do not connect to azure and get setting 
                    {
                        result.azureSetting.ProfileName = profileInfoNameCreator.Create(1);
                        List<string> allAzureDeviceId;
                        using (AzureDeviceListLock.Read())
                            allAzureDeviceId = AllAzureDeviceList.Select(x => x.DeviceDataCopy.MachineId).ToList();
                        // A new profile starts with no devices and a snapshot of all Azure machine
                        // IDs taken under the read lock.
                        var azureProfileVm = new AzureProfileVm(result.azureSetting, new List<DeviceData>(), allAzureDeviceId, true, SubGroupType.None);
                        AzureProfileList.Value.Add(azureProfileVm);
                        OperateAzureProfileAndClientColumn(AzureProfileList.Value.Count, false);  // off Profile column
                        AzureProfileList.ForceNotify(); // The ViewModel child class does not detect changes in the parent class, so perform a manual notification.
                    }
                    else
                    {
                        // For an active profile, settings are read from the Azure table. On
                        // success, the table's setting is used as is, with no further dialog.
                        var getResult = await GetAzureProfileSettingFromTable(result.azureSetting, true);
                        if (getResult.result) // connect success
                        {
                            List<string> allAzureDeviceId;
                            using (AzureDeviceListLock.Read())
                                allAzureDeviceId = AllAzureDeviceList.Select(x => x.DeviceDataCopy.MachineId).ToList();
                            var azureProfileVm = new AzureProfileVm(getResult.setting, new List<DeviceData>(), allAzureDeviceId, true, SubGroupType.None);
                            AzureProfileList.Value.Add(azureProfileVm);
                            OperateAzureProfileAndClientColumn(AzureProfileList.Value.Count, false);

                            AzureProfileList.ForceNotify(); // The ViewModel child class does not detect changes in the parent class, so perform a manual notification.

                            // The cursor is reset before returning. The finally block still runs.
                            Mouse.OverrideCursor = Cursors.Arrow;
                            return;
                        }
                        else
                        {
                            // The waiting window is closed before the manual profile dialog opens.
                            _closeWaitingWindow.OnNext(true);

                            // create profile
                            var acceptAzureProfileSetting = _mainWindowService.ShowAzureProfileDialog
                            (
                                new ConfigurationSectionAzureProfile()
                                {
                                    Active = result.azureSetting.Active,
                                    BlobUri = result.azureSetting.BlobUri,
                                    TableUri = result.azureSetting.TableUri,
                                    ProfileName = profileInfoNameCreator.Create(1)
                                },
                                AzureProfileList.Value.Select(x => x.ProfileName)
                            );

                            // If the user cancels, no profile is added.
                            if (acceptAzureProfileSetting.isOk)
                            {
                                List<string> allAzureDeviceId;
                                using (AzureDeviceListLock.Read())
                                    allAzureDeviceId = AllAzureDeviceList.Select(x => x.DeviceDataCopy.MachineId).ToList();
                                // update gird
                                var azureProfileVm = new AzureProfileVm(acceptAzureProfileSetting.azureSetting, new List<DeviceData>(), allAzureDeviceId, true, SubGroupType.None);
                                AzureProfileList.Value.Add(azureProfileVm);
                                OperateAzureProfileAndClientColumn(AzureProfileList.Value.Count, false);

                                AzureProfileList.ForceNotify();

                                // Only master mode writes the new setting back to the Azure table.
                                if (IsMasterMode.Value)  // Update azure table setting
                                {
                                    // The waiting window is re-shown before the upload. The
                                    // finally block closes it again afterwards.
                                    Task.Run(() => _closeWaitingWindow.OnNext(false));
                                    await UploadTableSetting(acceptAzureProfileSetting.azureSetting, Configuration.SectionProxy, _closeWaitingWindow);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                _closeWaitingWindow.OnNext(true);
            }
        }

        /// <summary>
        ///     Execute to update Azure profile.
        /// </summary>
        /// <param name="obj">selected item</param>
        private async void UpdateAzureProfile(object? obj)
        {
            try
            {
                // Only a ListViewItem whose Content is an AzureProfileVm is handled. Any other
                // argument returns silently.
                var selectedAzureProfile = (obj as ListViewItem)?.Content;
                var originalAzureProfileVm = selectedAzureProfile as AzureProfileVm;
                if (originalAzureProfileVm == null)
                    return;

                // The edited profile is excluded so that its own name is not treated as a
                // duplicate. The query is lazy and is enumerated when the dialog reads it.
                var otherAzureProfileNameList = AzureProfileList.Value.Where((x) => x != originalAzureProfileVm).Select(x => x.ProfileName);

                ConfigurationSectionAzureProfile originalAzureProfile = originalAzureProfileVm.GetAzureProfileInfo();

                // Update device info list
                Task.Run(() => ClientTabViewModel.Value.Update(Configuration, AllAzureDeviceList));

                // Get and compare Azure profile info between table and profile UI
                var compareResult = await GetAzureProfileSettingFromTable(originalAzureProfile, false);
                // On success, the table's setting replaces the local one shown in the dialog. On
                // failure, an error is shown and the dialog opens with the local values.
                if (compareResult.result)
                {
                    _closeWaitingWindow.OnNext(true);
                    originalAzureProfile = compareResult.setting;
                }
                else
                {
                    _closeWaitingWindow.OnNext(true);
                    _mainWindowService.ShowErrorDialog(Resources.Message_Error_GetSettingFromAzure, Application.Current.MainWindow);
                }

                var updateOpt = _mainWindowService.ShowAzureProfileDialog(originalAzureProfile, otherAzureProfileNameList);
                if (updateOpt.isOk)
                {
                    // update gird
                    var azureProfile = AzureProfileList.Value.FirstOrDefault(x => x == originalAzureProfileVm);
                    if (azureProfile == null)
                        return;

                    // The existing view model is changed in place, so the list raises no change by
                    // itself and ForceNotify is needed.
                    azureProfile.UpdateAzureProfileInfo(updateOpt.azureSetting);

                    AzureProfileList.ForceNotify();

                    // As when adding, only master mode uploads the edited setting, with the
                    // waiting window shown during the upload.
                    if (IsMasterMode.Value)  // Update azure table setting
                    {
                        Task.Run(() => _closeWaitingWindow.OnNext(false));
                        await UploadTableSetting(updateOpt.azureSetting, Configuration.SectionProxy, _closeWaitingWindow);
                    }
                }
            }
            finally
            {
                _closeWaitingWindow.OnNext(true);
            }
        }
    }
}

/*
 * Shows Azure clients in a tab: an "all clients" entry and one entry per configured Azure profile
 * on the left, and a filterable grid of client rows. When the database signals a client-list
 * change, Update runs on the UI thread. It fetches client records and Azure devices, rebuilds
 * AllClients, syncs the profile entries and their counts, and drops records of profiles no longer
 * in the configuration. FilterClient then loads the matching subset into ClientItemList. Grid
 * selection drives the check-all state, the settings command and whether the delete action is
 * enabled, all using the device list that Update stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;

namespace Bralenix.ViewModels.Azure
{
    public class ClientTabViewModel : ViewModel
    {
        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>(true);

        public ReactiveProperty<Visibility> Visibility { get; } = new ReactiveProperty<Visibility>(System.Windows.Visibility.Visible);

        /// <summary>
        /// Holds exactly one entry, the "all clients" item added in the constructor; Update writes
        /// the total client count into index 0.
        /// </summary>
        public ReactiveCollection<ClientViewModel> AllClientList { get; } = new ReactiveCollection<ClientViewModel>();

        /// <summary>
        /// One entry per Azure profile in the configuration, with Id holding the profile ID. Update
        /// adds, renames, recounts or removes entries in place instead of rebuilding the list.
        /// </summary>
        public ReactiveCollection<ClientViewModel> ProfileClientList { get; } = new ReactiveCollection<ClientViewModel>();

        public ReactiveProperty<string> LeftSideToolTip { get; } = new ReactiveProperty<string>(Resources.DeviceGroupsUserControl_ToolTip_Hide);

        public ReactiveProperty<bool> LeftSideIsHidden { get; } = new ReactiveProperty<bool>(false);

        public ReactiveCommand LeftSideButtonCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 0 selects the "all clients" entry and -1 means nothing is selected in that list. The two
        /// index handlers keep at most one of this and ProfileClientSelectedIndex away from -1.
        /// </summary>
        public ReactiveProperty<int> AllClientSelectedIndex { get; } = new ReactiveProperty<int>(0);

        public IDisposable AllClientSelectedIndexSubject { get; set; }

        public ReactiveProperty<int> ProfileClientSelectedIndex { get; } = new ReactiveProperty<int>(-1);

        public IDisposable ProfileClientSelectedIndexSubject { get; set; }

        /// <summary>
        /// Three-state check-all value: true when every client is selected, false when none is, and
        /// null for a partial selection.
        /// </summary>
        public ReactiveProperty<bool?> IsCheckAll { get; } = new ReactiveProperty<bool?>(false);

        /// <summary>
        /// Unfiltered client rows, cleared and rebuilt on every Update; FilterClient takes its
        /// subset from here.
        /// </summary>
        public List<ClientItemViewModel> AllClients { get; set; } = new List<ClientItemViewModel>();

        /// <summary>
        /// The rows shown in the grid; FilterClient replaces its contents.
        /// </summary>
        public FilteringList<ClientItemViewModel> ClientItemList { get; }

        public ReactiveProperty<ClientItemViewModel> SelectedClient { get; } = new ReactiveProperty<ClientItemViewModel>();

        public ReactiveCollection<ActionButtonViewModel> ActionList { get; } = new ReactiveCollection<ActionButtonViewModel>();

        public ReactiveCollection<ActionButtonViewModel> ClientInstantTaskList { get; } = new ReactiveCollection<ActionButtonViewModel>();

        public ReactiveCommand RefreshCommand { get; }

        public ReactiveCommand SettingCommand { get; }

        /// <summary>
        /// Grid rows last reported by ClientChangedCommand. Update uses it to re-mark those rows as
        /// selected after a rebuild, and DeleteFromAzureTableAsync acts on it.
        /// </summary>
        public List<ClientItemViewModel> SelectClientList { get; set; } = new List<ClientItemViewModel>();

        public ReactiveProperty<bool> IsShowClientInfoOnRightPanel { get; set; } = new ReactiveProperty<bool>();

        public ReactiveCommand<object> ClientChangedCommand { get; } = new ReactiveCommand<object>();

        public ReactiveProperty<string> MultipleClientsSelectedString { get; } = new ReactiveProperty<string>(string.Empty);

        private readonly Umbrella.Common.Data.ConfigurationControl.ConfigurationControl _configuration;

        private IObservable<bool> ClientListRefreshObservable { get; }

        public IDisposable ClientListRefreshSubject { get; set; }

        /// <summary>
        /// Static, so every instance shares it; it receives AllClients after each refresh and after
        /// a deletion.
        /// </summary>
        public static Subject<List<ClientItemViewModel>> UpdateClientMaintenanceInfoPanelSubject { get; } = new Subject<List<ClientItemViewModel>>();

        /// <summary>
        /// Emits the task type of whichever instant-task button was pressed.
        /// </summary>
        public Subject<CreateTaskType> ShowTaskPageSubject = new Subject<CreateTaskType>();

        /// <summary>
        /// Raw client records from the last Update, including those skipped because their profile
        /// is not configured.
        /// </summary>
        public List<ClientData> AllClientDataList { get; set; } = new List<ClientData>();

        public Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> ShowSnackBarAction { get; }

        /// <summary>
        /// Azure devices from the latest Update; used to tell whether a selected client still has
        /// devices.
        /// </summary>
        private List<DeviceData> _allAzureDeviceList;

        /// <summary>
        /// Handed to the waiting dialog in DeleteFromAzureTableAsync and emitted once deletion and
        /// the refresh are done.
        /// </summary>
        private readonly Subject<bool> _closeWaitingWindow = new Subject<bool>();

        /// <summary>
        ///     クライアントTabのViewModel
        ///     Client Tab ViewModel
        /// </summary>
        /// <param name="service">メインウィンドウサービス<br/>Main window service</param>
        /// <param name="config">設定ファイル情報<br/>Configuration file contents</param>
        /// <param name="showSnackBar">スナックバー表示用Action<br/>Action for displaying snack bar</param>
        public ClientTabViewModel(MainWindowService service, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> showSnackBar)
        {
            // Kept for DeleteFromAzureTableAsync, which takes no configuration argument.
            _configuration = config;

            var db = DbModule.Current;

            ShowSnackBarAction = showSnackBar;

            // Collapses the tab unless the connection is in master mode and at least one profile
            // is active.
            UpdateVisibility(config);

            // Must be the first entry, because Update and FilterClient treat index 0 as "all
            // clients".
            AllClientList.Add(new ClientViewModel(Resources.ClientTab_ListView_AllClient, string.Empty, 0));
            // Starts empty until the first FilterClient; the lambda supplies the names of the
            // public properties of ClientItemViewModel.
            ClientItemList = new FilteringList<ClientItemViewModel>(new List<ClientItemViewModel>(), () =>
                typeof(ClientItemViewModel).GetProperties().Select(x => x.Name).ToList());

            LeftSideButtonCommand.Subscribe(() =>
            {
                LeftSideIsHidden.Value = !LeftSideIsHidden.Value;
                LeftSideToolTip.Value = LeftSideIsHidden.Value ? Resources.DeviceGroupsUserControl_ToolTip_Show : Resources.DeviceGroupsUserControl_ToolTip_Hide;
            });

            ClientListRefreshObservable = db.UpdateClientListSubject;
            // ObserveOn moves the handler onto the dispatcher, so Update changes the bound
            // collections on the UI thread. Afterward the panel gets the new rows and the
            // searching flag is cleared, which re-enables RefreshCommand.
            ClientListRefreshSubject = ClientListRefreshObservable.ObserveOn(Application.Current.Dispatcher).Subscribe(async void (_) =>
            {
                await Update(config).ConfigureAwait(true);
                UpdateClientMaintenanceInfoPanelSubject.OnNext(AllClients);
                MainWindowViewModel.IsSearching.Value = false;
            });

            // Skip(1) drops the current value that the ReactiveProperty replays on subscription,
            // so only real changes are handled.
            AllClientSelectedIndexSubject = AllClientSelectedIndex.Skip(1)
                .Subscribe(x =>
                {
                    // If both lists become unselected, "all clients" is reselected. BeginInvoke
                    // defers that reset until the current change notification has finished.
                    if (x == -1)
                    {
                        if (ProfileClientSelectedIndex.Value == -1)
                        {
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => { AllClientSelectedIndex.Value = 0; }));
                            return;
                        }
                    }
                    else
                    {
                        // Selecting "all clients" clears the profile selection. The profile
                        // handler then sees -1 while this index is 0, so it falls through and
                        // filters again.
                        ProfileClientSelectedIndex.Value = -1;
                    }

                    FilterClient();
                });

            ProfileClientSelectedIndexSubject = ProfileClientSelectedIndex.Skip(1)
                .Subscribe(x =>
                {
                    // Example: the user picks profile 2. The else branch sets
                    // AllClientSelectedIndex to -1, the other handler sees profile index 2 and
                    // filters, then this handler filters by profile 2 as well.
                    if (x == -1)
                    {
                        if (AllClientSelectedIndex.Value == -1)
                        {
                            AllClientSelectedIndex.Value = 0;
                            return;
                        }
                    }
                    else
                    {
                        AllClientSelectedIndex.Value = -1;
                    }

                    FilterClient();
                });

            ClientChangedCommand.Subscribe(x =>
            {
                // The command parameter is the grid itself, so its SelectedItems can be read
                // directly.
                if (x is DataGrid dataGrid)
                {
                    SelectClientList = dataGrid.SelectedItems.OfType<ClientItemViewModel>().ToList();
                    // This is compared with AllClients, not the filtered rows. Selecting all 3
                    // visible rows of a profile while 5 clients exist gives null, not true.
                    if (SelectClientList.Count == AllClients.Count)
                    {
                        IsCheckAll.Value = true;
                    }
                    else if (SelectClientList.Count == 0)
                    {
                        IsCheckAll.Value = false;
                    }
                    else
                    {
                        IsCheckAll.Value = null;
                    }

                    // The last selected row becomes SelectedClient, which drives SettingCommand
                    // and the right panel.
                    SelectedClient.Value = SelectClientList.Any() ? SelectClientList.Last() : null;

                    // With two or more rows selected, per-client details are hidden and a count
                    // text such as "3" formatted into the resource string is shown instead.
                    if (SelectClientList.Count > 1)
                    {
                        IsShowClientInfoOnRightPanel.Value = false;
                        MultipleClientsSelectedString.Value = string.Format(Resources.ClientTab_RightPanel_ClientsSelected, SelectClientList.Count);
                    }
                    else
                    {
                        IsShowClientInfoOnRightPanel.Value = true;
                    }

                    // Delete is enabled when any selected client ID has no Azure device. For
                    // example, selected {A, B} with devices only for A leaves B, so delete is
                    // enabled.
                    ActionList.First(a => a.CreateTaskType == CreateTaskType.DeleteClientFromAzure).Enable.Value = SelectClientList.Select(sc => sc.ClientId).Except(_allAzureDeviceList.Select(d => d.ClientId)).Any();
                }
            });

            InitializeInstantTasksList();

            InitializeActionList();

            // Refresh can run only while no search is in progress.
            RefreshCommand = MainWindowViewModel.IsSearching.Select(s => !s).ToReactiveCommand();
            RefreshCommand.Subscribe(async void (_) =>
            {
                // Cleared again in the client-list refresh handler once the update notification
                // arrives.
                MainWindowViewModel.IsSearching.Value = true;

                List<string> profileIdList;
                // With a profile selected, only that profile is refreshed; otherwise every listed
                // profile ID is sent.
                if (ProfileClientSelectedIndex.Value != -1)
                {
                    profileIdList = new List<string>();
                    profileIdList.Add(ProfileClientList[ProfileClientSelectedIndex.Value].Id);
                }
                else
                {
                    profileIdList = ProfileClientList.Select(x => x.Id).ToList();
                }

                await PlatformAccess.Instance.ClientRefreshAsync(profileIdList);
            });

            // Enabled only when a client with a ClientSetting is selected.
            SettingCommand = SelectedClient.Select(x => x != null && x.ClientSetting != null).ToReactiveCommand();
            SettingCommand.Subscribe(async void (_) =>
            {
                (bool result, ClientSetting newSetting) = service.ShowClientSettings(SelectedClient.Value.ClientSetting);
                // A false result means the dialog was cancelled, and the setting stays unchanged.
                if (!result)
                {
                    return;
                }

                // The snack bar appears and the local setting is replaced before the upload is
                // awaited.
                ShowSnackBarAction(null, CreateTaskType.SettingsUpload, null, null);
                SelectedClient.Value.ClientSetting = newSetting;
                await PlatformAccess.Instance.SettingUploadAsync(SelectedClient.Value.ClientPrimaryId, SelectedClient.Value.ClientSetting);
            });

            // Started without awaiting, after all commands are wired.
            SetSearchingStatus();
        }

        ///<inheritdoc/>
        public void DisposeIObservable()
        {
            // The three subscriptions stored in properties are disposed before the base view
            // model.
            ClientListRefreshSubject?.Dispose();
            AllClientSelectedIndexSubject?.Dispose();
            ProfileClientSelectedIndexSubject?.Dispose();
            base.Dispose();
        }

        private async void SetSearchingStatus()
        {
            var statusList = await PlatformAccess.Instance.GetDeviceActionScenarioAsync().ConfigureAwait(true);
            // A null list means database access failed, so the error dialog is shown and the
            // application exits.
            if (statusList == null)
            {
                await DbAccessErrorDialogService.ShowErrorAndExit();
                return;
            }

            // A client refresh, backup, restore or settings upload still at TaskReceiveCompleted
            // marks the tab as searching, which disables RefreshCommand.
            if (statusList.Any(s => ((s.ActionTypeMainId == DeviceActionScenarioData.ActionType.ClientInstantTaskRefresh ||
                                      s.ActionTypeMainId == DeviceActionScenarioData.ActionType.ClientInstantTaskSettingBackup ||
                                      s.ActionTypeMainId == DeviceActionScenarioData.ActionType.ClientInstantTaskSettingRestore ||
                                      s.ActionTypeMainId == DeviceActionScenarioData.ActionType.SettingsUpload) &&
                                     s.Status == DeviceActionScenarioData.TaskStatus.TaskReceiveCompleted)))
            {
                MainWindowViewModel.IsSearching.Value = true;
            }
        }

        // サーバー上のクライアントを表示する。
        // Show the client on the server.
        public async Task Update(Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, ObservableCollection<DeviceDataVm> devices = null)
        {
            // Outside master mode nothing is fetched and all lists keep their contents.
            if (!config.SectionAzureConnect.IsAzureMasterMode())
            {
                return;
            }

            // Primary IDs of the rows selected before the rebuild, used to restore their
            // IsSelected flag on the new rows.
            var selectedIdList = SelectClientList.Select(x => x.ClientPrimaryId);

            var allClientSettingList = await PlatformAccess.Instance.GetClientDataAsync();
            if (allClientSettingList == null)
            {
                await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                return;
            }

            // Supplied devices are copied as given, while fetched devices are filtered to Azure
            // devices.
            if (devices == null)
            {
                var allDeviceList = await PlatformAccess.Instance.GetDeviceAsync().ConfigureAwait(true);
                if (allDeviceList == null)
                {
                    await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                    return;
                }

                _allAzureDeviceList = allDeviceList.Where(a => a.IsAzureDevice()).ToList();
            }
            else
            {
                _allAzureDeviceList = devices.Select(d => d.DeviceDataCopy).ToList();
            }

            var updateClients = new List<ClientData>();
            AllClients.Clear();
            AllClientDataList = allClientSettingList;

            allClientSettingList.ForEach(cd =>
            {
                var profile = config.SectionAzureProfile.FirstOrDefault(p => p.ProfileId == cd.ProfileId);
                // 設定ファイルに登録されてないプロファイルIDを設定しているクライアント設定は無視する。
                // Ignore client settings that have profile IDs that are not registered in the configuration file.
                if (profile == null)
                {
                    return;
                }

                // Regenerates each record from its stored fields, its profile and the device list;
                // all regenerated records are written back together after the loop.
                var updateClient = ClientData.Generate(cd.ClientId, (cd.ClientSettingString, cd.ClientName, cd.LastUpdateDateTime), profile, _allAzureDeviceList);
                updateClients.Add(updateClient);

                AllClients.Add(new ClientItemViewModel(updateClient, config.SectionPreferences.DateFormat) { IsSelected = { Value = selectedIdList.Contains(updateClient.ClientPrimaryId) } });
            });
            await PlatformAccess.Instance.UpdateClientDataAsync(updateClients).ConfigureAwait(true);

            // Counts only clients whose profile is configured, since the others were skipped
            // above.
            AllClientList[0].ClientCount.Value = AllClients.Count;

            // Existing profile entries are updated in place, so the current
            // ProfileClientSelectedIndex keeps pointing at the same entry.
            config.SectionAzureProfile.ForEach(p =>
            {
                var count = AllClients.Count(c => c.ProfileId == p.ProfileId);
                var profileClient = ProfileClientList.FirstOrDefault(c => c.Id == p.ProfileId);
                if (profileClient == null)
                {
                    ProfileClientList.Add(new ClientViewModel(p.ProfileName, p.ProfileId, count));
                    return;
                }

                profileClient.Name.Value = p.ProfileName;
                profileClient.ClientCount.Value = count;
            });

            // Profiles listed on screen but missing from the configuration. This is a lazy query,
            // so it is materialized with ToList before entries are removed from the collection it
            // reads.
            var removedProfile = ProfileClientList.Where(x => config.SectionAzureProfile.All(p => p.ProfileId != x.Id));
            // Records of removed profiles are deleted from local client data; they were already
            // left out of AllClients above.
            var removedClientList = allClientSettingList.Where(clientData => removedProfile.Any(x => x.Id == clientData.ProfileId)).Select(clientData => clientData.ClientPrimaryId).ToList();

            removedProfile.ToList().ForEach(x => ProfileClientList.Remove(x));

            if (removedClientList.Any())
            {
                await PlatformAccess.Instance.RemoveClientDataAsync(removedClientList).ConfigureAwait(true);
            }

            // Reapplies the current left-side selection to the rebuilt rows.
            FilterClient();
        }

        // 設定ファイルのAzure接続情報を見て、画面を更新する。
        // See the Azure connection information in the configuration file, and update on the screen.
        public void UpdateVisibility(Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config) => Visibility.Value = config.SectionAzureConnect.IsAzureMasterMode() && config.SectionAzureProfile.Any(x => x.Active) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

        public void FilterClient()
        {
            // For example, All = -1 and Profile = 1 shows only clients whose ProfileId equals
            // ProfileClientList[1].Id; any other combination shows every client.
            if (AllClientSelectedIndex.Value == -1 && ProfileClientSelectedIndex.Value != -1)
            {
                var allClientList = AllClients.Where(x => x.ProfileId == ProfileClientList[ProfileClientSelectedIndex.Value].Id);
                ClientItemList.ChangeList(allClientList);
            }
            else
            {
                ClientItemList.ChangeList(AllClients);
            }
        }

        ///<summary>
        ///     操作ボタンリストを初期化する。
        /// </summary>
        private void InitializeActionList()
        {
            // The only action button; ClientChangedCommand toggles its Enable value.
            ActionList.Add(new ActionButtonViewModel(type =>
            {
                DeleteFromAzureTableAsync();
            }, CreateTaskType.DeleteClientFromAzure, Resources.ClientTab_Action_DeleteFromAzureTable, System.Windows.Visibility.Visible, ActionType.Action));
        }

        ///<summary>
        ///     タスクボタンリストを初期化する。
        /// </summary>
        private void InitializeInstantTasksList()
        {
            // Shared by all three buttons; it only forwards the task type to ShowTaskPageSubject.
            void Action(CreateTaskType type)
            {
                ShowTaskPageSubject.OnNext(type);
            }

            ClientInstantTaskList.Add(new ActionButtonViewModel(Action, CreateTaskType.RequestToDiscover, Resources.ClientTab_Action_RequestToDiscover, System.Windows.Visibility.Visible, ActionType.Action));
            ClientInstantTaskList.Add(new ActionButtonViewModel(Action, CreateTaskType.UpdateSasKey, Resources.ClientTab_Action_UpdateSasKey, System.Windows.Visibility.Visible, ActionType.Action));
            ClientInstantTaskList.Add(new ActionButtonViewModel(Action, CreateTaskType.ChangeSettingLockPassword, Resources.ClientTab_Action_ChangeSettingLockPassword, System.Windows.Visibility.Visible, ActionType.Action));
        }

        public async void DeleteFromAzureTableAsync()
        {
            var selected = MessageUtil.ShowMessage(Application.Current.MainWindow, Resources.Common_Application_Title, Resources.Message_Info_DeleteFromAzureTable, MessageDialogViewModel.MessageType.Warning, Resources.Common_Button_Delete, null);
            // Returns when the confirmation dialog result is false.
            if (selected == false)
            {
                return;
            }

            // Selected clients that still have Azure devices; if any exist, deletion is refused
            // before anything is removed.
            var inProfile = SelectClientList.Select(sc => sc.ClientId).Intersect(_allAzureDeviceList.Select(d => d.ClientId)).ToList();
            var targetProfiles = _configuration.SectionAzureProfile.Where(p => SelectClientList.Select(sc => sc.ProfileId).Contains(p.ProfileId)).ToList();
            if (inProfile.Any())
            {
                new MainWindowService().ShowErrorDialog(Resources.Message_Error_DeleteClientFromTable_ClientInUsing);
                return;
            }

            // Any inactive profile among the selected clients' profiles also blocks the whole
            // deletion.
            if (targetProfiles.Any(p => !p.Active))
            {
                new MainWindowService().ShowErrorDialog(Resources.Message_Error_DeleteClientFromTable_ProfileInactive);
                return;
            }

            // プログレスダイアログを開く
            _ = Task.Run(() =>
            {
                // The waiting dialog is opened on the UI thread from a background task, so this
                // method goes on to the deletions without waiting on the dialog.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    new MainWindowService().ShowWaitingDialog(_closeWaitingWindow, true);
                });
            });

            var isDeleteFailed = false;
            var progressClientList = new List<string>();
            foreach (var targetClient in SelectClientList)
            {
                // Clients whose profile is not configured are skipped and left in local data.
                var targetProfile = targetProfiles.FirstOrDefault(p => p.ProfileId == targetClient.ProfileId);
                if (targetProfile == null)
                {
                    continue;
                }

                progressClientList.Add(targetClient.ClientPrimaryId);

                // Subscribing to the next result before issuing the delete ensures the result is
                // not emitted before anyone listens.
                var resultTask = DbModule.Current.DeleteTableDateResultSubject.FirstAsync().ToTask();
                PlatformAccess.Instance.DeleteTableRecordsSamePartitionKey(targetProfile, _configuration.SectionProxy, AzureUtil.PartitionKeyClient, new List<string> { targetClient.ClientId });

                var result = await resultTask;

                // A failure is recorded, but the loop continues with the remaining clients.
                if (!result)
                {
                    isDeleteFailed = true;
                }

                // The client's progress record in the other partition is deleted as well. Its
                // result is awaited but does not count as a failure.
                var progressResultTask = DbModule.Current.DeleteTableDateResultSubject.FirstAsync().ToTask();
                PlatformAccess.Instance.DeleteTableRecordsSamePartitionKey(targetProfile, _configuration.SectionProxy, AzureUtil.PartitionKeyClientProgress, new List<string> { targetClient.ClientId });
                await progressResultTask;
            }

            // Local records are removed for every processed client, whether or not its table
            // deletion succeeded.
            if (progressClientList.Any())
            {
                await PlatformAccess.Instance.RemoveClientDataAsync(progressClientList).ConfigureAwait(true);
            }

            // The list is rebuilt and pushed to the panel before the waiting dialog is signalled,
            // so the dialog stays up during the refresh.
            await Update(_configuration).ConfigureAwait(true);
            UpdateClientMaintenanceInfoPanelSubject.OnNext(AllClients);

            _closeWaitingWindow.OnNext(true);

            // One error dialog covers any number of failed deletions.
            if (isDeleteFailed)
            {
                new MainWindowService().ShowErrorDialog(Resources.Message_Error_DeleteClientFromTableFailed);
            }
        }
    }
}

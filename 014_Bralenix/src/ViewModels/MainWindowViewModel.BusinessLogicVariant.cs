/*
 * Drives the main window's startup and the actions it offers on devices. Init loads the
 * configuration and drops protection profiles whose tables are gone, then builds groups and the
 * device filter on a background thread. It goes on to load Azure and detected devices, restore the
 * last selection and create the tab view models, after which FilterDevice pushes the filtered
 * devices to the dashboard. Refresh methods fetch data through PlatformAccess.Instance and apply
 * it on the UI thread through Dispatcher.InvokeAsync. Per-device actions record a tag in the
 * business logic, wrap one command in a summary command and open a notification overlay whose
 * callback is wired to SendCommand.
 */
using Bralenix.ViewModels.ContentVMs;
using Livet;
using LiveCharts;
using LiveCharts.Wpf;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using static Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;
using Umbrella.Common.Data.TaskLog;
using LogData = Umbrella.Common.Data.LogDataManagement.LogData;

namespace Bralenix.ViewModels
{
    public partial class MainWindowViewModel : Livet.ViewModel
    {
        #region Property
        /// <summary>
        /// Init replaces this with the configuration loaded from disk, so any member that runs
        /// before Init sees an empty Configuration.
        /// </summary>
        public Configuration Configuration { get; set; } = new();
        /// <summary>
        /// The locks are static, so every MainWindowViewModel instance shares them. In this file
        /// AzureDeviceListLock guards reads of AllAzureDeviceList and GroupListLock guards the
        /// rebuild of StaticGroup.
        /// </summary>
        public static ReadWriteLock DeviceListLock { get; } = new();
        public static ReadWriteLock AzureDeviceListLock { get; } = new();
        public static ReadWriteLock GroupListLock { get; } = new();
        /// <summary>
        /// Holds the detected devices that Init loads through GetDevices. FilterDevice filters this
        /// list for the dashboard.
        /// </summary>
        public ObservableList<DeviceDataVm> ExistDeviceList { get; } = new();
        /// <summary>
        /// Init fills this list once from PlatformAccess.Instance.AllAzureDevices. UpdateClientInfo
        /// later rewrites each entry's IsAzureUnconnected flag.
        /// </summary>
        public ObservableList<DeviceDataVm> AllAzureDeviceList { get; } = new();
        public ObservableList<string> DeviceAzureConnectList { get; } = new();
        /// <summary>
        /// Each Azure refresh replaces this list as a whole. SetConnectClientResult reads the
        /// DeviceIdList of every entry to find which devices are registered to a profile.
        /// </summary>
        public List<AzureProfileStatus> AzureProfileStatusList { get; set; } = new();

        #endregion
        #region BindingProperties
        public ReactiveProperty<string> WindowTitle { get; }
        /// <summary>
        /// Starts from the business logic's EmbargoLog flag and is cleared together with that flag
        /// when Init finishes.
        /// </summary>
        public ReactiveProperty<bool> EmbargoLogToUser { get; }
        public ReactiveProperty<bool> IsAppAutoStart { get; }
        public ReactiveProperty<bool> IsAppInitializing { get; }
        public ReactiveProperty<Overlay> ActiveOverlay { get; }

        /// <summary>
        /// Backing list for CurrentAvailableGroupInfoActionButtonIndex; that index decides which
        /// entry's IsOpen is true.
        /// </summary>
        List<ActionButtonAddRemove> availableGroupInfoOverlay = new();
        public ReactiveProperty<int> CurrentAvailableGroupInfoActionButtonIndex { get; }

        public ReactiveProperty<DashboardTabViewModel> DashboardTabViewModel { get; }
        public TasksTabViewModel TasksTabViewModel { get; set; }

        public ReactiveProperty<ClientTabViewModel> ClientTabViewModel { get; }
        public ReactiveCollection<BRCalendar> BRCalendars { get; }
        #endregion
        #region Design
        /// <summary>
        /// The business logic is stored first because EmbargoLogToUser is seeded from it at the
        /// end. In design mode design contents are filled, but construction still goes on to create
        /// every property.
        /// </summary>
        public MainWindowViewModel(MainWindowBusinessLogic businessLogic)
        {
            _mainWindowBusinessLogic = businessLogic;
            if (IsInDesignMode)
            {
                DesignContents();
            }

            //Text
            WindowTitle = new ReactiveProperty<string>(string.Format(MainWindowText.Common.WindowTitle, VersionInfo.Version));
            WrongActionAlertText.Value = MainWindowText.Common.WrongActionAlert;

            IsAppAutoStart = new ReactiveProperty<bool>();

            IsAppInitializing = new ReactiveProperty<bool>();
            // The window starts on the default overlay, which the ActiveDefaultOverlay check below
            // treats as the state with no message.
            ActiveOverlay = new ReactiveProperty<Overlay>(DefaultOverlayFactory.Create());
            // ReactiveProperty pushes its current value on subscribe, so ActiveDefaultOverlay is
            // set right away. After that it is true exactly when the active overlay's Message is
            // the empty string.
            ActiveOverlay.Subscribe(active => { ActiveDefaultOverlay.Value = ActiveOverlay.Value.Message == string.Empty; });
            CurrentAvailableGroupInfoActionButtonIndex = new ReactiveProperty<int>();
            // Keeps at most one group-info overlay open. For example, a value of 2 first closes
            // every entry and then opens the third one, while any negative value such as -1 only
            // closes them all.
            CurrentAvailableGroupInfoActionButtonIndex.Subscribe(v =>
            {
                foreach (var a in availableGroupInfoOverlay)
                {
                    a.IsOpen.Value = false;
                }
                if (v >= 0)
                {
                    availableGroupInfoOverlay[v].IsOpen.Value = true;
                }
            });
            DashboardTabViewModel = new ReactiveProperty<DashboardTabViewModel>();
            BRCalendars = new ReactiveCollection<BRCalendar>();
            ClientTabViewModel = new ReactiveProperty<ClientTabViewModel>();
            // Every ReactiveProperty above is created here, before Init runs, so bindings never
            // see a null property.
            EmbargoLogToUser = new ReactiveProperty<bool>(_mainWindowBusinessLogic.EmbargoLog);
        }
        #endregion

        #region init DesignVM
        /// <summary>
        /// Returns false when the scenario settings package cannot be sent, on a first run, or when
        /// an ordinary exception is caught. The two early returns leave before FilterDevice and
        /// before the log embargo is lifted at the end.
        /// </summary>
        public async Task<bool> Init(DispatcherObject d, DispatcherObject tb)
        {
            bool succeedInitProcess = true;
            // Measures how long initialisation takes; the elapsed time is printed to the console
            // after the try block.
            TimeCounter timeCounter = new();

            //initialize Contents
            try
            {
                // Loads the configuration for UmbrellaServer.Bradmin; all the later steps read
                // from this instance.
                Configuration = Configuration.Load(UmbrellaServer.Bradmin);
                //テーブルのない保護プロファイルを削除する
                Configuration.SectionProtectionProfile.RemoveAll(p =>
                {
                    // RemoveAll calls this predicate once for each protection profile. It fetches
                    // that profile's table data, caches a local hash for the actions of every
                    // table that returned 200 OK, and removes the profile only when the overall
                    // status is 404 Not Found.
                    var getData = PlatformAccess.Instance.GetTablesData(p);
                    foreach (var b in getData.StatusByTable.Where(b => b.Value.Status.Equals((int)HttpStatusCode.OK)))
                    {
                        // The action's type name is looked up in s_actionExtensionStatus to get
                        // the integer status passed to CacheLocalHashAsync. The returned task is
                        // not awaited inside this ForEach.
                        b.Value.Actions.ForEach(a => PlatformAccess.Instance.CacheLocalHashAsync(p, b.Value.ReceivedDataEx, b.Key, (int)ActionTypeExtensionTable.s_actionExtensionStatus[a.ActionType.ToString()]));
                    }

                    // Any overall status other than NotFound, including other errors, keeps the
                    // profile.
                    return getData.Status.Equals((int)HttpStatusCode.NotFound);
                });

                // The settings are sent only after the pruning, so profiles removed above are not
                // part of the package.
                if (!PlatformAccess.Instance.SendScenarioSettingsPackage(Configuration))
                {
                    return false;
                }

                //Dashboard
                await UpdateDashboard(Configuration);
                // The loading overlay's message is advanced at each stage: design ready here,
                // group ready once the background group build finishes.
                OverlayFactory.Overlays[OverlayScreenType.UmbrellaAppLoading].Message = MainWindowText.Overlay.DesignReady;
                // Every possible status starts with a zero amount; each GroupVm below receives
                // this same FilterModel instance.
                FilterModel filterModel = new FilterModel(new PossibleStatus[] { new (Status.None, 0m), new (Status.OK, 0m), new (Status.Warning, 0m), new (Status.NG_G, 0m), new (Status.None, 0m), new (Status.NA, 0m) });
                // Group building runs on a background thread and is awaited. Init continues with
                // the Azure refresh only after GroupList, Filter and the group tree have been
                // filled. The later GroupListLock write and FilterDevice rely on this work, and
                // any exception from it reaches the catch blocks below.
                await Task.Run(() =>
                {
                    // Wraps every configured static group, top-level or child, in a GroupVm and
                    // appends it to GroupList.
                    GroupList.AddRange(Configuration.SectionStaticGroup.Select(g => new GroupVm(g, filterModel)));
                    //Filter
                    GroupFilterExpression expression = GroupFilterExpression.GetOr(new List<GroupFilterExpression>(
                        Configuration.SectionStaticGroup.Select(g => GroupFilterExpression.GetAnd(
                            new List<GroupFilterExpression>(
                                Configuration.SectionStaticGroup.Where(sg => sg.ParentId == g.Id)
                                    .Select(sg => new GroupFilterExpression(sg)))))));
                    // The filter ORs, over each static group, an AND of its direct children. For
                    // example, with A having children B and C, A contributes AND(B, C), while B
                    // and C contribute an AND over an empty list. The filter also takes
                    // CurrentMonitoringTime.
                    Filter = new Filter(CurrentMonitoringTime, expression);

                    //Group
                    //StaticGroup
                    CreateSubGroup();
                    // Runs after CreateSubGroup and before UpdateGroup inside the same background
                    // task, so UpdateGroup sees the tree that was just built.
                    CreateGroupTree(Configuration);
                    UpdateGroup();
                    OverlayFactory.Overlays[OverlayScreenType.UmbrellaAppLoading].Message = MainWindowText.Overlay.GroupReady;
                });

                // Refreshes the Azure clients. The profile statuses it returns feed each profile's
                // online flag below.
                var getResult = await PlatformAccess.Instance.TryRefreshAzureClient(Configuration);
                AzureProfileStatusList = getResult.ProfileStatus;
                // Pairs each profile id with its expand flag. In all three branches the flag
                // equals !HideAtLaunch; for example, HideAtLaunch true gives false whether or not
                // the id is listed in ExpandAndHiddenIds.
                List<ValueTuple<string, bool>> expandAndHiddenProfileIds = Configuration.SectionAzureProfile.Select((n) =>
                {
                    if (Configuration.ExpandAndHiddenIds.Contains(n.ProfileId))
                    {
                        //保存記録あり
                        return (n.ProfileId, !n.HideAtLaunch);
                    }
                    else if (n.HideAtLaunch)
                    {
                        //保存記録なし,起動時非表示
                        return (n.ProfileId, false);
                    }
                    else
                    {
                        //保存記録なし,起動時非表示ではない
                        return (n.ProfileId, true);
                    }

                }).ToList();

                // This list is filled while Init has not yet started the background profile build
                // that reads it under AzureDeviceListLock.
                PlatformAccess.Instance.AllAzureDevices.ForEach(device =>
                {
                    AllAzureDeviceList.Add(new DeviceDataVm(device));
                });
                // Holds the machine ids of all Azure devices; every AzureProfileVm receives this
                // full list.
                List<string> azureDeviceIdList = AllAzureDeviceList.Select(device => device.MachineId.Value).ToList();

                var targetDevice = PlatformAccess.Instance.GetDevices(Configuration);
                // Detected devices come from the configuration-based query and are stored
                // separately from the Azure device list.
                ExistDeviceList.AddRange(targetDevice.Select(n => new DeviceDataVm(n)));

                // These selection values stay empty or None unless the cached selection below
                // restores them.
                string selectedStaticSubGroupId = string.Empty;
                SubGroupType selectedAzureConnectType = SubGroupType.None;
                string selectedAzureProfileId = string.Empty;

                //画面下部の選択アイテムの復元
                BRAdminCacheData cacheData = BRAdminCacheData.Load();
                // The last selection is restored only when the cache holds a non-empty SelectTag.
                if (!String.IsNullOrEmpty(cacheData.SelectTag))
                {
                    switch (cacheData.SelectedGroupType)
                    {
                        case GroupType.StaticSub:
                            if (StaticGroupSubs.Any(g => g.GroupId.Value == selectedStaticSubGroupId))
                            {
                                selectedStaticSubGroupId = cacheData.SelectedGroupIdString;
                            }
                            break;

                        case GroupType.AzureGroup:
                            // The sub-group type is restored for any Azure group selection. A
                            // profile id is restored only for ConnectProfile and only while that
                            // profile is still configured, so a deleted profile leaves the id
                            // empty.
                            selectedAzureConnectType = cacheData.SelectedSubGroupType;
                            if (selectedAzureConnectType == SubGroupType.ConnectProfile)
                            {
                                var p = Configuration.SectionAzureProfile.Find(x => x.ProfileId == cacheData.SelectedGroupIdString);
                                if (p != null)
                                {
                                    selectedAzureProfileId = p.ProfileId;
                                }
                            }
                            break;

                        default: break;
                    }
                }

                //初回起動判定
                var isFirstTime = string.IsNullOrEmpty(PlatformAccess.Instance.LastLoginUser);
                //最終ユーザ情報
                if (isFirstTime)
                {
                    // A missing or empty last login user counts as a first run, and this fixed
                    // text is shown in place of a user name.
                    LastLoginUser = "なし";
                }
                else
                {
                    LastLoginUser = PlatformAccess.Instance.LastLoginUser;
                }

                //最終接続日時
                var c = ClientDataAdmin.GetFirstAccessTimeToServer();
                // GetFirstAccessTimeToServer can return null; in that case the same fixed text is
                // used as for a missing user.
                if (c is not null)
                {
                    LastCommuteTime = ((DateTime)c).ToString(MainWindowText.Overlay.DateTimeFormat);
                }
                else
                {
                    LastCommuteTime = "なし";
                }

                //ライセンス関連
                UpdateLicenseIndication();

                //エラーがあったらファイルに吐く
                if (Umbrella.Common.ApplicationCommunication.Notice.MessageManager.ResultList.Count > 0)
                {
                    // Writes the collected results together with the current directory to the
                    // result output, then clears the list so these entries are not written again.
                    PlatformAccess.Instance.OutputResult($"Path:{Directory.GetCurrentDirectory()}" + Environment.NewLine + MessageBasement.NewLine);
                    Umbrella.Common.ApplicationCommunication.Notice.MessageManager.ResultList.Clear();
                }

                // Run Init
                if (isFirstTime)
                {
                    // A first run stops here with the user registration overlay and returns false.
                    // No Azure profile view models or tab view models are created in that case.
                    ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.InitialRegisterUser);
                    return false;
                }

                // The profile view models are built on a worker thread only when at least one
                // Azure profile is configured.
                if (Configuration.SectionAzureProfile.Any())
                {
                    await Task.Run(() =>
                     {
                         Configuration.SectionAzureProfile.ForEach(n =>
                         {
                             List<DeviceData> targetDevices;
                             // The read lock is held only while the device copies are selected;
                             // the AzureProfileVm itself is built outside the lock.
                             using (AzureDeviceListLock.Read())
                             {
                                 // A device belongs to a profile when its copy's AzureProfiles
                                 // contains the profile id. For example, a device listing profiles
                                 // P1 and P2 appears in both profile view models.
                                 targetDevices = AllAzureDeviceList.Where(t => t.DeviceDataCopy.AzureProfiles.Contains(n.ProfileId)).Select(t => t.DeviceDataCopy).ToList();
                             }
                             // Find always succeeds here, because expandAndHiddenProfileIds was
                             // built from the same SectionAzureProfile list.
                             var isHiddenVal = expandAndHiddenProfileIds.Find(x => x.Item1 == n.ProfileId);
                             // A profile that the refresh returned no status for is treated as
                             // offline.
                             var isOnlineVal = AzureProfileStatusList.FirstOrDefault(ap => ap.ProfileId == n.ProfileId)?.IsAzureOnline ?? false;
                             // A profile is marked selected only when its id equals the restored
                             // selectedAzureProfileId; while that id is empty, no profile is
                             // selected.
                             var azureProfile = new AzureProfileVm(n, targetDevices, azureDeviceIdList, isOnlineVal, selectedAzureConnectType,
                                 isHiddenVal.Item2,
                                 n.ProfileId == selectedAzureProfileId);
                             AzureProfileList.Value.Add(azureProfile);
                         });
                     });
                }

                // The tab view models are created only after the profile build has finished.
                // FilterDevice, which runs after the try block, reads DashboardTabViewModel and
                // ClientTabViewModel.
                TasksTabViewModel = new TasksTabViewModel();
                ClientTabViewModel.Value = new ClientTabViewModel();
                // A change of selection in the client tab triggers UpdateDashLowerFilter on the
                // dashboard.
                ClientTabViewModel.Value.SelectedItemChanged += UpdateDashLowerFilter;
                DashboardTabViewModel.Value = new DashboardTabViewModel();

                await GroupListLock.WriteAsync(() =>
                {
                    // StaticGroup keeps only top-level static groups, meaning those with an empty
                    // ParentId, wrapped as StaticGroupVm. The write runs synchronously, so the
                    // delegate returns Task.CompletedTask.
                    StaticGroup = GroupList.Where(x => x.Data is ConfigurationSectionStaticGroup).Where(x => ((ConfigurationSectionStaticGroup)x.Data).ParentId == string.Empty).Select(x => x.Data).Cast<ConfigurationSectionStaticGroup>().Select(x => new StaticGroupVm(x)).ToList();
                    return Task.CompletedTask;
                });

            }
            catch (StartupException se)
            {
                // Shutdown receives the startup message. succeedInitProcess is left unchanged, and
                // execution continues to FilterDevice and the return.
                Shutdown(se.Message, false);
            }
            catch (Exception e)
            {
                // succeedInitProcess is still true on entry here, so the overlay is shown with the
                // exception message before the flag records the failure.
                if (succeedInitProcess)
                {
                    ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.InvalidReactiveOperation, e.Message);
                }
                succeedInitProcess = false;
            }
            Console.WriteLine("TimeSlot_MainWindowVM.Init.end: " + timeCounter.GetElapsedTime());
            // Reached after a normal run or a caught exception, but not after the early returns
            // inside the try block.
            FilterDevice();

            // The log embargo is lifted in both the business logic and the bound property
            // together, so the two stay in step.
            _mainWindowBusinessLogic.EmbargoLog = false;
            EmbargoLogToUser.Value = false;

            return succeedInitProcess;
        }
        #endregion

        #region DashboardSummaryIndication
        /// <summary>
        /// Declared async void, so callers cannot await the acknowledgement or observe when it
        /// completes.
        /// </summary>
        static async void UpdateHeartBeetManualAck_In_Class(DeviceDataVm device)
        {
            await PlatformAccess.Instance.UpdateHeartBeetManualAck_In_Class(device.MachineId.Value);
        }

        static async void UpdateHeartBeetManualAck_Out_Class(DeviceDataVm device)
        {
            await PlatformAccess.Instance.UpdateHeartBeetManualAck_Out_Class(device.MachineId.Value);
        }
        #endregion
        #region FilterDevice
        public void FilterDevice()
        {
            // Filtering runs on the thread pool, so FilterDevice returns before the dashboard has
            // been updated.
            Task.Run(() =>
            {
                var filteredDevices = Filter.FilterData(ExistDeviceList);
                DashboardTabViewModel.Value.ClientSummary.Value.ClientEntireInfoViewModel.Value.FilterDevice(filteredDevices);
                // Passes the total client count and the filtered device count, so the dashboard's
                // visibility depends on both.
                DashboardTabViewModel.Value.UpdateVisibility(
                    Configuration,
                    ClientTabViewModel.Value.AllClients.Count,
                    filteredDevices.Count()
                );
            });
        }
        #endregion
        #region SortDevice
        /// <summary>
        /// Reorders the collection in place by MachineId with Move calls rather than replacing it,
        /// so bound views receive move notifications.
        /// </summary>
        private void SortDevice(ObservableCollection<DeviceDataVm> deviceList)
        {
            ObservableCollection<DeviceDataVm> orderList = new(deviceList.OrderBy(x => x.MachineId.Value));
            for (int index = 0; index < orderList.Count; index++)
            {
                // Each pass moves the item that belongs at this index into place. For example, C,
                // A, B becomes A, C, B after moving A to index 0, then A, B, C after moving B to
                // index 1, and C already sits at index 2.
                deviceList.Move(deviceList.IndexOf(orderList[index]), index);
            }
        }
        #endregion
        #region RefreshAzureClient
        #region SetConnectClientResult
        /// <summary>
        /// Builds a status for every configured profile plus the list of Azure devices that belong
        /// to no profile.
        /// </summary>
        ConnectClientResult SetConnectClientResult(List<AzureProfileStatus> getStatus)
        {
            List<AzureProfileStatus> azureProfileStatusList = new();
            // A profile counts as online when the input list has any entry with its id; that
            // entry's own IsAzureOnline value is not read.
            foreach (var profile in Configuration.SectionAzureProfile)
            {
                //Azureと繋がれているかが取れなかった場合はfalse
                AzureProfileStatus status = new()
                {
                    ProfileId = profile.ProfileId,
                    IsAzureOnline = getStatus.Any(log => log.ProfileId == profile.ProfileId),
                };
                azureProfileStatusList.Add(status);
            }

            //テーブルに登録されている端末
            List<string> registeredDeviceList = new();
            // The registered devices are read from the AzureProfileStatusList property, not from
            // getStatus. The one caller in this file passes that same list.
            AzureProfileStatusList.ForEach(profileStatus => profileStatus.DeviceIdList.ForEach(device => registeredDeviceList.Add(device)));
            List<string> allAzureDeviceList = new();
            using (AzureDeviceListLock.Read())
            {
                // The machine ids are made distinct under the read lock, so each device appears at
                // most once below.
                allAzureDeviceList = AllAzureDeviceList.Select(device => device.DeviceDataCopy.MachineId).Distinct().ToList();
            }

            //どのAzureProfileにも登録されていない端末
            List<string> notExistsAnyProfileDeviceList = new();
            allAzureDeviceList.ForEach(device => notExistsAnyProfileDeviceList.Add(device));
            // List.Remove drops one occurrence, which is enough because the list is already
            // distinct. For example, all devices d1, d2, d3 and registered d1, d1, d3 leave only
            // d2.
            registeredDeviceList.Distinct().ForEach(device => notExistsAnyProfileDeviceList.Remove(device));

            var azureConnectClientResult = new ConnectClientResult()
            {
                AzureProfileStatusList = azureProfileStatusList,
                NotExistsAnyProfileDeviceList = notExistsAnyProfileDeviceList
            };

            return azureConnectClientResult;
        }
        #endregion
        /// <summary>
        /// Declared async void, so the caller gets no completion or error from the client list file
        /// update.
        /// </summary>
        public async void ChangeList()
        {
            await Umbrella.Common.ApplicationCommunication.PlatformAccess.PlatformAccess.Instance.UpdateClientListFile();
        }
        #region UpdateClient
        public async Task UpdateClientInfo()
        {
            var getResult = await PlatformAccess.Instance.TryRefreshAzureClient(Configuration);
            // A null refresh result leaves every status and flag unchanged.
            if (getResult is not null)
            {
                AzureProfileStatusList = getResult.ProfileStatus;

                try
                {
                    // The UI updates below all run within one dispatcher call, after the network
                    // refresh has finished outside it.
                    Dispatcher dispatcher = CheckSubjectHelper.GetDispatcher();
                    await dispatcher.InvokeAsync(() =>
                    {
                        var azureConnectClientResult = SetConnectClientResult(AzureProfileStatusList);

                        //切断されているクライアントを視覚的に分ける
                        ClientTabViewModel.Value.UpdateColor(Configuration, azureConnectClientResult.NotExistsAnyProfileDeviceList);

                        // An Azure device is flagged as unconnected exactly when it is in no
                        // profile's device list.
                        AllAzureDeviceList.ForEach(d => d.IsAzureUnconnected.Value = azureConnectClientResult.NotExistsAnyProfileDeviceList.Contains(d.MachineId.Value));
                        // Each detected device recomputes its own flag; this happens after the
                        // Azure device flags above have been set.
                        ExistDeviceList.ForEach(d => d.UpdateIsAzureUnconnected());

                        {
                            // The maintenance summary is recalculated from all clients, and the
                            // lower notification area is refreshed from the notification settings.
                            DashboardTabViewModel.Value.ClientSummary.Value.ClientMaintenanceInfoViewModel.Value.UpdateData(ClientTabViewModel.Value.AllClients);
                            DashboardTabViewModel.Value.UpdateLowerNotification(Configuration.SectionNotification);
                        }
                    });
                }
                catch (TaskCanceledException)
                {
                    //バッチ処理実行中に再度バッチ処理するのは変なのでスルー。
                }
            }
        }
        #endregion
        #endregion
        #region RefreshRealtimeSummary
        public async Task RefreshRealtimeSummary()
        {
            // Forces a full garbage collection on every refresh, before the dispatcher work
            // begins.
            GC.Collect();
            try
            {
                Dispatcher dispatcher = CheckSubjectHelper.GetDispatcher();
                await dispatcher.InvokeAsync(() =>
                {
                    // Devices waiting on profile registration are copied into DataGridDevices. The
                    // pending list is then cleared, so each device is added only once.
                    foreach (var device in _mainWindowBusinessLogic.DeviceListRegisteringProfile)
                    {
                        PlatformAccess.Instance.DataGridDevices.Add(new DeviceData(device));
                    }
                    _mainWindowBusinessLogic.DeviceListRegisteringProfile.Clear();

                    // An empty StaticGroup list at this point is reported as error 6108.
                    if (!StaticGroup.Any())
                    {
                        OutputMessage(ActionResultDataMessage.Error.Code_6108, ActionResultDataMessage.Error.Code_6108.GetMessage($"Error-RefreshRealtimeSummary"));
                    }

                });
            }
            catch (TaskCanceledException)
            {
                //バッチ処理実行中に再度バッチ処理するのは変なのでスルー。
            }
        }
        #endregion
        #region SelectDevice
        public void SelectDevice(DeviceDataVm device)
        {
            // The shared selected device is set to the view model's copy before its window is
            // shown.
            PlatformAccess.Instance.SelectedDevice = device.DeviceDataCopy;

            device.ShowActiveWindow();
        }
        #endregion
        #region UpdateDevice
        public async Task UpdateDevice(DeviceDataVm device)
        {
            {//検出機器更新
                // The device update is fetched off the UI thread. Only its outcome is applied
                // inside the dispatcher call.
                var refresh = await PlatformAccess.Instance.UpdateExistDevice(device.DeviceDataCopy);
                try
                {
                    Dispatcher dispatcher = CheckSubjectHelper.GetDispatcher();
                    await dispatcher.InvokeAsync(() =>
                    {
                        // On success the view model is refreshed with the returned data; otherwise
                        // error 6144 is reported and the view model keeps its old data.
                        if (refresh.Result)
                        {
                            device.Refresh(refresh.DeviceData);
                        }
                        else
                        {
                            OutputMessage(ActionResultDataMessage.Error.Code_6144, ActionResultDataMessage.Error.Code_6144.GetMessage($"Json content does not exist"));
                        }
                    });
                }
                catch (TaskCanceledException)
                {
                    //バッチ処理実行中に再度バッチ処理するのは変なのでスルー。
                }
            }

            // Notifications are applied after the device refresh and regardless of whether it
            // succeeded.
            await DashboardTabViewModel.Value.ApplyNotification(GetSelectedTableStatus().ToList());
            if (IsTaskTabActive())
            {
                // The busy flag is refreshed from the scenario view model only while the task tab
                // is active.
                device.IsBusy.Value = (await TasksTabViewModel.ScenarioViewModel.Value.UpdateActionButton(device.MachineId.Value)).IsBusy;
            }

        }
        #endregion

        #region OpenCustomerCenter
        #region OpenCustomerCenter
        public void OpenCustomerCenter()
        {
            // Task.Run returns at once, while the dispatcher call shows the dialog modally on the
            // UI thread.
            Task.Run(async () =>
            {
                Dispatcher dispatcher = CheckSubjectHelper.GetDispatcher();
                await dispatcher.InvokeAsync(() =>
                {
                    // The dialog opens with the customer center address held by the business
                    // logic.
                    var setCustomerCenterCommand = new CustomerCenter(_mainWindowBusinessLogic.CustomerCenterUrl);
                    var windowContain = new WindowContain(setCustomerCenterCommand);
                    windowContain.ShowDialog();
                });
            });
        }
        #endregion
        #endregion

        #region VersionInfomation
        public void VersionInfomation()
        {
            var informationData = new SelectedDevice(_mainWindowBusinessLogic.SelectedDevice);
            // The version overlay shows information about the business logic's selected device.
            ActiveOverlay.Value = new InformationOverlay($"{MainWindowText.Overlay.UmbrellaVersionInfo}", informationData);
        }
        #endregion
        #region LicenseInfomation
        public void LicenseInfomation()
        {
            // The license overlay carries a command to go to the license screen, along with the
            // refresh text.
            Command command = Command.GetGotoLicense();
            ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.License, command, MainWindowText.Overlay.LicenseRefresh);
        }
        #endregion
        #region RunWizard
        #region SelectWizardDevice
        /// <summary>
        /// Reports an error result code as information message 6150 and still returns the result to
        /// the caller.
        /// </summary>
        public Result RunWizard()
        {
            Result result = PlatformAccess.Instance.RunWizard();
            // The message is output only when the result code is a member of
            // ActionResultDataMessage.Error.
            if (Enum.IsDefined(typeof(ActionResultDataMessage.Error), result.ResultCode))
            {
                OutputMessage(ActionResultDataMessage.Information.Code_6150, ActionResultDataMessage.Information.Code_6150.GetMessage(result.ResultCode.ToString()));
            }
            // The follow-up dialog opens only when the user answered Yes. It targets the shared
            // selected device and describes it as a batch process.
            if (result.Button == GUIType.Yes)
            {
                string executeBySelect = string.Empty;
                DeviceData targetDevice = PlatformAccess.Instance.SelectedDevice;
                executeBySelect = MainWindowText.Tab.Device.BatchProcess;
                string commandString = string.Format(MainWindowText.Overlay.CommandInfomation, executeBySelect);
                WindowContain windowContain = new(new TaskNotificationTrialGettingInvalidVersion(targetDevice, commandString));
                windowContain.ShowDialog();

            }

            return result;
        }
        #endregion
        #endregion

        #region BatchProccess
        #region Setting Batche Proccess
        public void SettingBatcheProccess()
        {
            Task.Run(async () =>
            {
                Dispatcher dispatcher = CheckSubjectHelper.GetDispatcher();
                await dispatcher.InvokeAsync(() =>
                {
                    // The scenario detail is built from the selected clients' action list.
                    // UpdateSelectedDevices runs only after the modal dialog has closed.
                    WindowContain windowContain = new(new ScenarioExecute(ScenarioDetail(ClientTabViewModel.Value.SelectedClientsActionList.Value)));
                    windowContain.ShowDialog();
                    ClientTabViewModel.Value.UpdateSelectedDevices();
                });
            });
        }
        #endregion

        #region BatchScenario
        #region StopLog
        public void StopLog()
        {
            Task.Run(async () =>
            {
                Dispatcher dispatcher = CheckSubjectHelper.GetDispatcher();
                await dispatcher.InvokeAsync(() =>
                {
                    // The dialog receives the selected client ids together with the "StopLog" tag.
                    WindowContain windowContain = new(new StopLogInfo(ClientTabViewModel.Value.SelectedClientsIdList.Value, "StopLog"));
                    windowContain.ShowDialog();
                });
            });
        }
        #endregion

        #region DisableEnhanceLog
        public void DisableEnhancedLog()
        {
            // The result is returned by DisableEnhanceLog but not used here; messages are already
            // output inside that call.
            var resutl = DisableEnhanceLog(ClientTabViewModel.Value.SelectedClientsIdList.Value);
        }
        #endregion

        public Result DisableEnhanceLog(List<string> machineIdList)
        {

            Command command = Command.GetDisableEnhanceLog();

            // The disable command runs for every id in machineIdList, with null passed as the
            // second argument. An error result code becomes information message 6069.
            var result = PlatformAccess.Instance.RunScenario(command, null, machineIdList);
            if (Enum.IsDefined(typeof(ActionResultDataMessage.Error), result.ResultCode))
            {
                OutputMessage(ActionResultDataMessage.Information.Code_6069, ActionResultDataMessage.Information.Code_6069.GetMessage(result.ResultCode.ToString()));
            }

            return result;
        }
        #endregion
        #endregion
        #region OutputDownload
        public void Output(bool csv = false)
        {
            Task.Run(async () =>
            {
                Dispatcher dispatcher = CheckSubjectHelper.GetDispatcher();
                await dispatcher.InvokeAsync(() =>
                {
                    string executeBySelect = string.Empty;
                    // executeBySelect is the empty string, so the command text is formatted with
                    // nothing in its placeholder.
                    string commandString = string.Format(MainWindowText.Overlay.CommandInfomation, executeBySelect);
                    // The csv flag and the selected client ids are passed on to the download
                    // dialog.
                    WindowContain windowContain = new(new IndividualOutput(GotoType.OutputDownload, new OutputDownload(), commandString, csv, machineIdList: ClientTabViewModel.Value.SelectedClientsIdList.Value));
                    windowContain.ShowDialog();
                });
            });
        }
        #endregion

        #region CableCheck
        public void CableCheck()
        {
            Result result = PlatformAccess.Instance.RunCableCheck();
            // An error result code is reported as information message 6151. A Yes answer then
            // opens the cable check dialog.
            if (Enum.IsDefined(typeof(ActionResultDataMessage.Error), result.ResultCode))
            {
                OutputMessage(ActionResultDataMessage.Information.Code_6151, ActionResultDataMessage.Information.Code_6151.GetMessage(result.ResultCode.ToString()));

            }
            if (result.Button == GUIType.Yes)
            {
                string executeBySelect = string.Empty;
                string commandString = string.Format(MainWindowText.Overlay.CommandInfomation, executeBySelect);
                WindowContain windowContain = new(new IndividualNotification(GotoType.CableCheck, new CableCheck(), commandString));
                windowContain.ShowDialog();
            }
        }
        #endregion

        #region RunCableCheckSettingScenario
        public Result RunCableCheckSettingScenario()
        {
            // The returned result is created here with Code_6016 and is never reassigned, so
            // callers always get that code, whatever the scenario does.
            Result result = new(ActionResultDataMessage.Error.Code_6016, null);
            Dictionary<string, string> machineIdList = new();
            // Only the currently selected device is targeted, mapped to an empty string.
            machineIdList.Add(PlatformAccess.Instance.SelectedDevice.MachineId, "");

            // Runs the scenario setting with a reporter that reports nothing and StopCallBack as
            // the stop callback.
            PlatformAccess.Instance.RunScenarioSetting(INotice.GetNoneReporter(), StopCallBack, machineIdList);

            return result;
        }
        #endregion

        #region RunScenarioSetting
        #region SelectDevice
        public void SelectDevice(Dictionary<string, string> machineIdList)
        {
            // Takes the first key in the dictionary. The call needs at least one entry, and a
            // device in the business logic's list whose machine id matches it.
            PlatformAccess.Instance.SelectedDevice = _mainWindowBusinessLogic.ExistDeviceList.Find(dd => dd.MachineId == machineIdList.First().Key);
            PlatformAccess.Instance.SelectedDevice.ShowActiveWindow();
        }
        #endregion

        #region UpdateDevice
        public async Task UpdateDevice(Dictionary<string, string> machineIdList)
        {
            // Here notifications are applied before the device update, the reverse of the order in
            // UpdateDevice(DeviceDataVm).
            await DashboardTabViewModel.Value.ApplyNotification(GetSelectedTableStatus().ToList());
            {//検出機器更新
                // Updates the business logic's selected device. On success every listed machine is
                // refreshed with that one returned data set.
                var result = await PlatformAccess.Instance.UpdateExistDevice(_mainWindowBusinessLogic.SelectedDevice);
                try
                {
                    Dispatcher dispatcher = CheckSubjectHelper.GetDispatcher();
                    await dispatcher.InvokeAsync(() =>
                    {
                        if (result.Result)
                        {
                            // Only devices whose MachineId is a key of machineIdList are
                            // refreshed; listed ids without a matching device are skipped.
                            var target = _mainWindowBusinessLogic.ExistDeviceList.Where(d => machineIdList.ContainsKey(d.MachineId)).ToList();
                            target.ForEach(t => t.Refresh(result.DeviceData));
                            DashboardTabViewModel.Value.ClientSummary.Value.ClientMaintenanceInfoViewModel.Value.UpdateData(ClientTabViewModel.Value.AllClients);
                        }
                        else
                        {
                            OutputMessage(ActionResultDataMessage.Error.Code_6144, ActionResultDataMessage.Error.Code_6144.GetMessage($"Json content does not exist"));
                        }
                    });
                }
                catch (TaskCanceledException)
                {
                    //バッチ処理実行中に再度バッチ処理するのは変なのでスルー。
                }
            }
            {//更新
                // After the device step, the dashboard summary is refreshed for the top-level
                // static groups, and the maintenance info is recalculated.
                var refresh = await PlatformAccess.Instance.RefreshDashboardSummaryIndication(StaticGroup);
                try
                {
                    Dispatcher dispatcher = CheckSubjectHelper.GetDispatcher();
                    await dispatcher.InvokeAsync(() =>
                    {
                        DashboardTabViewModel.Value.ClientSummary.Value.ClientMaintenanceInfoViewModel.Value.UpdateData(ClientTabViewModel.Value.AllClients);
                    });
                }
                catch (TaskCanceledException)
                {
                    //バッチ処理実行中に再度バッチ処理するのは変なのでスルー。
                }
            }
        }
        #endregion
        #endregion

        #region WakeUp
        /// <summary>
        /// Like each action below, this stores a tag, clears the stored action string and wraps one
        /// command in a summary-data command. It then opens a confirmation overlay whose callback
        /// pairs the activation message with SendCommand.
        /// </summary>
        public void WakeUp()
        {
            _mainWindowBusinessLogic.StoreTag = "WakeUp";
            _mainWindowBusinessLogic.StoreScenarioActionString = "";
            List<Command> listCommand = new() { Command.GetWakeup() };
            // Wake-up addresses the device by MAC address, so the dialog data carries it and the
            // overlay shows it instead of the machine id.
            ScenarioDialogData scenarioDialogData = new(null, listCommand, new()
            {
                [ItemType.MacAddress] = PlatformAccess.Instance.SelectedDevice.MacAddress
            });

            string callMethodName = "GotoWakeup";
            string methodName = "GotoWakeup";
            // The control type is Overlay. The name, title and both method names are all "Wakeup"
            // or "GotoWakeup", and the target is the MAC address.
            IndividualControlProperty setIndividualControlProperty = new(IndividualControlType.Overlay, "Wakeup", "Wakeup", callMethodName, methodName, scenarioDialogData, scenarioDialogData.ItemData.MacAddress);
            Command command = Command.GetSetIndividualSummaryData();
            command.IndividualControlProperty = setIndividualControlProperty;
            Callback callback = new(this.GetBindingDataActivateMessage(command), this.SendCommand);

            // The overlay text joins the target, the command's action text for the selected device
            // and the action prompt, each on its own line.
            ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.Notification, CreateNotificationData(MainWindowText.BatchProcess.ExecuteIndividualSummary, _mainWindowBusinessLogic.KeyWord,
                PlatformAccess.Instance.SelectedDevice.MacAddress
                + Environment.NewLine + string.Format(MainWindowText.Overlay.Command, command.GetActionText(_mainWindowBusinessLogic.SelectedDevice))
                + Environment.NewLine + MainWindowText.Overlay.Action), true, callback);
        }
        #endregion

        #region Shutdown
        public void Shutdown()
        {
            _mainWindowBusinessLogic.StoreTag = "Shutdown";
            _mainWindowBusinessLogic.StoreScenarioActionString = "";
            List<Command> listCommand = new() { Command.GetShutdown() };
            // Shutdown passes no extra items, so its dialog data third argument is null.
            ScenarioDialogData scenarioDialogData = new(null, listCommand, null);

            string callMethodName = "GotoShutdown";
            string methodName = "GotoShutdown";
            IndividualControlProperty setIndividualControlProperty = new(IndividualControlType.Overlay, "Shutdown", "Shutdown", callMethodName, methodName, scenarioDialogData, PlatformAccess.Instance.SelectedDevice.MachineId);
            Command command = Command.GetSetIndividualSummaryData();
            command.IndividualControlProperty = setIndividualControlProperty;
            Callback callback = new(this.GetBindingDataActivateMessage(command), this.SendCommand);

            // This action shows the selected device's name in the overlay rather than its machine
            // id.
            ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.Notification, CreateNotificationData(MainWindowText.BatchProcess.ExecuteIndividualSummary, _mainWindowBusinessLogic.KeyWord,
                PlatformAccess.Instance.SelectedDevice.MixedDevice.Name
                + Environment.NewLine + string.Format(MainWindowText.Overlay.Command, command.GetActionText(_mainWindowBusinessLogic.SelectedDevice))
                + Environment.NewLine + MainWindowText.Overlay.Action), true, callback);
        }
        #endregion

        #region UninstallAgent
        public void UninstallAgent()
        {
            _mainWindowBusinessLogic.StoreTag = "UninstallAgent";
            _mainWindowBusinessLogic.StoreScenarioActionString = "";
            List<Command> listCommand = new() { Command.GetUninstallAgent() };
            // The uninstall dialog carries a fixed description text as its only extra item.
            ScenarioDialogData scenarioDialogData = new(null, listCommand, new()
            {
                [ItemType.Description] = MainWindowText.Notification.Description.UninstallAgent
            });

            string callMethodName = "GotoUninstallAgent";
            string methodName = "GotoUninstallAgent";
            IndividualControlProperty setIndividualControlProperty = new(IndividualControlType.Overlay, "UninstallAgent", "UninstallAgent", callMethodName, methodName, scenarioDialogData, PlatformAccess.Instance.SelectedDevice.MachineId);
            Command command = Command.GetSetIndividualSummaryData();
            command.IndividualControlProperty = setIndividualControlProperty;
            Callback callback = new(this.GetBindingDataActivateMessage(command), this.SendCommand);

            // As with shutdown, the device name is shown; the command targets the machine id.
            ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.Notification, CreateNotificationData(MainWindowText.BatchProcess.ExecuteIndividualSummary, _mainWindowBusinessLogic.KeyWord,
                PlatformAccess.Instance.SelectedDevice.MixedDevice.Name
                + Environment.NewLine + string.Format(MainWindowText.Overlay.Command, command.GetActionText(_mainWindowBusinessLogic.SelectedDevice))
                + Environment.NewLine + MainWindowText.Overlay.Action), true, callback);
        }
        #endregion

        #region ForceTransfer
        public void ForceTransfer()
        {
            _mainWindowBusinessLogic.StoreTag = "ForceTransfer";
            _mainWindowBusinessLogic.StoreScenarioActionString = "";
            List<Command> listCommand = new() { Command.GetForceTransfer() };
            ScenarioDialogData scenarioDialogData = new(null, listCommand, null);

            string callMethodName = "GotoForceTransfer";
            string methodName = "GotoForceTransfer";
            IndividualControlProperty setIndividualControlProperty = new(IndividualControlType.Overlay, "ForceTransfer", "ForceTransfer", callMethodName, methodName, scenarioDialogData, PlatformAccess.Instance.SelectedDevice.MachineId);
            Command command = Command.GetSetIndividualSummaryData();
            command.IndividualControlProperty = setIndividualControlProperty;
            Callback callback = new(this.GetBindingDataActivateMessage(command), this.SendCommand);

            // The machine id identifies the target in the overlay text.
            ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.Notification, CreateNotificationData(MainWindowText.BatchProcess.ExecuteIndividualSummary, _mainWindowBusinessLogic.KeyWord,
                PlatformAccess.Instance.SelectedDevice.MachineId
                + Environment.NewLine + string.Format(MainWindowText.Overlay.Command, command.GetActionText(_mainWindowBusinessLogic.SelectedDevice))
                + Environment.NewLine + MainWindowText.Overlay.Action), true, callback);
        }
        #endregion
        #region IsLatest
        public void IsLatest()
        {
            _mainWindowBusinessLogic.StoreTag = "IsLatest";
            _mainWindowBusinessLogic.StoreScenarioActionString = "";
            List<Command> listCommand = new() { Command.GetIsLatest() };
            ScenarioDialogData scenarioDialogData = new(null, listCommand, null);

            string callMethodName = "GotoIsLatest";
            string methodName = "GotoIsLatest";
            IndividualControlProperty setIndividualControlProperty = new(IndividualControlType.Overlay, "IsLatest", "IsLatest", callMethodName, methodName, scenarioDialogData, PlatformAccess.Instance.SelectedDevice.MachineId);
            Command command = Command.GetSetIndividualSummaryData();
            command.IndividualControlProperty = setIndividualControlProperty;
            Callback callback = new(this.GetBindingDataActivateMessage(command), this.SendCommand);

            // Same overlay layout as ForceTransfer, built around the IsLatest command.
            ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.Notification, CreateNotificationData(MainWindowText.BatchProcess.ExecuteIndividualSummary, _mainWindowBusinessLogic.KeyWord,
                PlatformAccess.Instance.SelectedDevice.MachineId
                + Environment.NewLine + string.Format(MainWindowText.Overlay.Command, command.GetActionText(_mainWindowBusinessLogic.SelectedDevice))
                + Environment.NewLine + MainWindowText.Overlay.Action), true, callback);
        }
        #endregion

        #region DeleteSettingData
        public void DeleteSettingData()
        {
            _mainWindowBusinessLogic.StoreTag = "DeleteSettingData";
            _mainWindowBusinessLogic.StoreScenarioActionString = "";
            List<Command> listCommand = new() { Command.GetDeleteSettingData() };
            ScenarioDialogData scenarioDialogData = new(null, listCommand, null);

            string callMethodName = "GotoDeleteSettingData";
            string methodName = "GotoDeleteSettingData";
            IndividualControlProperty setIndividualControlProperty = new(IndividualControlType.Overlay, "DeleteSettingData", "DeleteSettingData", callMethodName, methodName, scenarioDialogData, PlatformAccess.Instance.SelectedDevice.MachineId);
            Command command = Command.GetSetIndividualSummaryData();
            command.IndividualControlProperty = setIndividualControlProperty;
            Callback callback = new(this.GetBindingDataActivateMessage(command), this.SendCommand);

            // Same overlay layout, built around the delete-setting-data command.
            ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.Notification, CreateNotificationData(MainWindowText.BatchProcess.ExecuteIndividualSummary, _mainWindowBusinessLogic.KeyWord,
                PlatformAccess.Instance.SelectedDevice.MachineId
                + Environment.NewLine + string.Format(MainWindowText.Overlay.Command, command.GetActionText(_mainWindowBusinessLogic.SelectedDevice))
                + Environment.NewLine + MainWindowText.Overlay.Action), true, callback);
        }
        #endregion

        #region QuitClient
        public void QuitClient()
        {
            _mainWindowBusinessLogic.StoreTag = "QuitClient";
            _mainWindowBusinessLogic.StoreScenarioActionString = "";
            List<Command> listCommand = new() { Command.GetQuitClient() };
            ScenarioDialogData scenarioDialogData = new(null, listCommand, null);

            string callMethodName = "GotoQuitClient";
            string methodName = "GotoQuitClient";
            IndividualControlProperty setIndividualControlProperty = new(IndividualControlType.Overlay, "QuitClient", "QuitClient", callMethodName, methodName, scenarioDialogData, PlatformAccess.Instance.SelectedDevice.MachineId);
            Command command = Command.GetSetIndividualSummaryData();
            command.IndividualControlProperty = setIndividualControlProperty;
            Callback callback = new(this.GetBindingDataActivateMessage(command), this.SendCommand);

            // Same overlay layout, built around the quit-client command.
            ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.Notification, CreateNotificationData(MainWindowText.BatchProcess.ExecuteIndividualSummary, _mainWindowBusinessLogic.KeyWord,
                PlatformAccess.Instance.SelectedDevice.MachineId
                + Environment.NewLine + string.Format(MainWindowText.Overlay.Command, command.GetActionText(_mainWindowBusinessLogic.SelectedDevice))
                + Environment.NewLine + MainWindowText.Overlay.Action), true, callback);
        }
        #endregion

        #region SetServer
        public void SetUmbrellaServer(UmbrellaServer umbrellaServer)
        {
            _mainWindowBusinessLogic.StoreTag = "SetServer";
            _mainWindowBusinessLogic.StoreScenarioActionString = "";
            List<Command> listCommand = new() { Command.GetSetServer() };

            string selectedServerName = MainWindowText.BatchProcess.Clerk;
            Dictionary<ItemType, bool> addItem = new()
            {
                [ItemType.RadiosClerk] = true
            };
            // The offered server is the opposite of the device's current one. A device on Clerk is
            // offered the update server with the RadiosUpdate item, and any other device is
            // offered Clerk with RadiosClerk.
            if (PlatformAccess.Instance.SelectedDevice.MixedDevice.DeviceAdvance.Server == UmbrellaServer.Clerk)
            {
                selectedServerName = MainWindowText.BatchProcess.UpdateServer;
                addItem = new()
                {
                    [ItemType.RadiosUpdate] = true
                };
            }
            // The dialog's list holds one "Server:name" line naming the server that was chosen.
            ScenarioDialogData scenarioDialogData = new(new List<string> { $"{MainWindowText.BatchProcess.Server}:{selectedServerName}" }, listCommand, addItem);

            string callMethodName = "GotoSetServer";
            string methodName = "GotoSetServer";
            IndividualControlProperty setIndividualControlProperty = new(IndividualControlType.Overlay, "SetServer", "SetServer", callMethodName, methodName, scenarioDialogData, PlatformAccess.Instance.SelectedDevice.MachineId);
            Command command = Command.GetSetIndividualSummaryData();
            command.IndividualControlProperty = setIndividualControlProperty;
            Callback callback = new(this.GetBindingDataActivateMessage(command), this.SendCommand);

            // The first line of the overlay text is the chosen server name followed by the
            // confirmation text.
            ActiveOverlay.Value = OverlayFactory.Create(OverlayScreenType.Notification, CreateNotificationData(MainWindowText.BatchProcess.ExecuteIndividualSummary, _mainWindowBusinessLogic.KeyWord,
                $"{selectedServerName}{MainWindowText.BatchProcess.UpdateServerConfirmation}"
                + Environment.NewLine + string.Format(MainWindowText.Overlay.Command, command.GetActionText(_mainWindowBusinessLogic.SelectedDevice))
                + Environment.NewLine + MainWindowText.Overlay.Action), true, callback);
        }
        #endregion

    }
}

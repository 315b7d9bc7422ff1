/*
 * Creates or edits an auto-configuration profile. The profile is made of a task name, an immediate
 * or scheduled start, a list of device target filters, and automation-flow rows built from the
 * profile's device action scenarios. The constructor does all the wiring: it snapshots the device
 * list, loads the names of the other profiles for the duplicate check, fills the page from an
 * existing profile in edit mode, and subscribes every command and stream. The dialog helpers and
 * the settings-change stream replace _profile and Config as whole objects, and each then rebuilds
 * AfSettingList from the new profile. CreateCommand copies the page values into _profile and saves
 * it through PlatformAccess; ResultObservable navigates back after a successful save or a cancel.
 * SetPageService must be called before any target dialog or edit-mode save, because both use
 * _pageService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Models.Filtering;
using Bralenix.Models.Settings;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;
using static System.String;
using Resources = Bralenix.Properties.Resources;


namespace Bralenix.ViewModels
{
    /// <summary>
    /// State is split between _profile, the profile being built, and Config, the current
    /// configuration. Dialogs and the settings stream can swap either one out, so the methods read
    /// both fresh on every call instead of caching values taken from them.
    /// </summary>
    public class AutoConfigurationPageViewModel : CreateTaskCommonViewModel
    {
        #region Constructor

        /// <summary>
        /// A null profile means create mode, and a new empty AutoConfigurationProfile is used.
        /// allDeviceList is snapshotted here and is also passed live to the automation-flow and
        /// settings dialogs.
        /// </summary>
        public AutoConfigurationPageViewModel(
            MainWindowService mainWindowService,
            IPageNavigationService service,
            DeviceFilterList checkedDeviceList,
            ObservableCollection<DeviceDataVm> allDeviceList,
            ConfigurationControl configurationControl,
            AutoConfigurationProfile profile = null) : base(service, checkedDeviceList, configurationControl)
        {
            //profile初期化
            _profile = profile ?? new AutoConfigurationProfile();

            // This copy is taken once under the read lock of DeviceListLock, which keeps writers
            // out while the list is enumerated. The edit-mode confirmation in CreateCommand
            // matches completed devices against this copy, so devices added after the page opened
            // are not considered.
            List<DeviceDataVm> allDeviceListBackup;
            using (MainWindowViewModel.DeviceListLock.Read())
            {
                allDeviceListBackup = allDeviceList.ToList();

            }

            // The call waits synchronously on the async result. The profile being edited is
            // excluded by name, so keeping the same name in edit mode is not reported as a
            // duplicate. For example, with stored profiles A and B and A being edited, the list is
            // [B]. The list is reassigned by the settings stream later on.
            var existProfileName = PlatformAccess.Instance.GetAutoConfigurationProfileListAsync()
              .Result
              .Where(n => n.Name != profile?.Name)
              .Select(n => n.Name).ToList();

            // This runs once before either branch so the discovery message and schedule text are
            // correct before the trigger checkbox is bound.
            UpdateScheduleDiscovery();



            #region プロパティ初期化

            //作成の場合、プロパティ初期化
            if (profile == null)
            {
              
                IsEditMode.Value = false;
                Title = Resources.Common_Task_AutoConfiguration_New;
                // Create mode proposes a default name that is built from the other profiles'
                // names.
                TaskName.Value = GetProfileName(existProfileName);

            }
            else
            {
                IsEditMode.Value = true;
                Title = Resources.TaskSettingPage_Title + " " + Resources.Common_Task_AutoConfiguration;
                // This must be set before UpdateAutomationFlowList runs, because that method shows
                // the AssignBsc row outside advanced mode only while this flag is true.
                _borVisibility = GetScenarioDateActive(DeviceActionScenarioData.ActionType.AssignBsc);
                var updateFirmwareData = _profile.DeviceActionScenarioDataList
                    .FirstOrDefault(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.Firmware);
                if (updateFirmwareData != null)
                {
                    // _ufVisibility becomes true only when a Firmware scenario exists and its
                    // parameter holds a non-empty FilePathList. A missing scenario, a null
                    // parameter or a null list leaves it false. The flag is passed on to the
                    // automation-flow dialog.
                    var actonPara = updateFirmwareData.ActionParameter.Deserialize<ActionParameter>();
                    if (actonPara?.AutoConfigurationTask?.FirmwareUpdate?.FilePathList != null)
                    {
                        _ufVisibility = actonPara.AutoConfigurationTask.FirmwareUpdate.FilePathList.Any();
                    }
                   
                }
                // The order matters here. LoadTargetList fills TargetInfoList from the saved
                // filters, and UpdateTargetItem then refreshes those rows' smart-filter names and
                // enabled state from Config, so it needs the rows to exist first.
                LoadTargetList();
                UpdateAutomationFlowList(_profile.DeviceActionScenarioDataList);
                UpdateTargetItem();
                // TriggerType.Now maps to a checked box and anything else to unchecked.
                // CreateCommand performs the reverse mapping when it saves.
                AtTheTimeIsChecked.Value = profile.Trigger == TriggerType.Now ? true : false;
                TaskName.Value = profile.Name;
                // The start moment is split into a date property and a time property.
                // CreateCommand joins them back together, taking the date from SelectDate and the
                // time of day from StartTime.
                SelectDate.Value = profile.StartDateTime.DateTime.Date;
                StartTime.Value = profile.StartDateTime.DateTime;
                
            }
            // The count is set once after the initial load. From then on the CollectionChanged
            // handler keeps it in step with TargetInfoList, and CreateCommand's enabled state
            // depends on it.
            TargetInfoCount.Value = TargetInfoList.Count;

            #endregion

            #region コマンド初期化
            //TargetDeviceListの更新より発火するコマンド
            TargetInfoList.CollectionChanged += (sender, e) => { TargetInfoCount.Value = TargetInfoList.Count; };
            // Toggling between the immediate and scheduled trigger changes which discovery message
            // is shown, so the visibilities are recomputed on every change.
            AtTheTimeIsChecked.Subscribe(x => { UpdateScheduleDiscovery(); });
            //自動化フローの設定
            SetAutomationFlowCommand.Subscribe(() =>
            {
                //自動化フローの設定数が0の場合、タスクの種類を選ぶダイアログを表示する。
                if (AfSettingList.Count == 0)
                {
                    //一つAFを設定するタスクの種類を選ぶダイアログを表示する
                    var result = mainWindowService.ShowAutomationFlowTypeDialog();
                    //キャンセルされた場合、処理を終了する
                    if (!result.Item1)
                    {
                        // If the type dialog is cancelled, _profile and AfSettingList are left
                        // exactly as they were.
                        return;
                    }
                    //デバイスパスワードを変更を設定する場合、デバイスパスワードを変更を設定するダイアログを表示する
                    if (result.Item2)
                    {
                        // Item2 of the type-dialog result selects the password route. Any other
                        // confirmed choice opens the full automation-flow dialog.
                        DoShowSetPwdForUnConfiguredDevDialog(mainWindowService);
                    }
                    //設定しない場合、自動化フロー設定ダイアログを表示する
                    else
                    {
                        DoShowAutomationFlowDialog(mainWindowService, allDeviceList);
                    }

                }
                else
                {
                     //タスク設定数の中でデバイスパスワードを変更が設定されてる場合、デバイスパスワードを変更を設定するダイアログを表示する
                    if (_profile.DeviceActionScenarioDataList.Any(x =>
                        x.ActionTypeMainId == DeviceActionScenarioData.ActionType.DevicePassword &&
                        x.ActionTypeSubId == DeviceActionCommon.DeviceActionSubtype.SetDevicePassword))
                    {
                        // Once rows exist, the route is chosen from the saved profile instead of
                        // being asked again. A DevicePassword scenario with the SetDevicePassword
                        // subtype reopens the password dialog; every other profile goes to the
                        // automation-flow dialog.
                        DoShowSetPwdForUnConfiguredDevDialog(mainWindowService);
                    }
                    //設定しない場合、自動化フロー設定ダイアログを表示する
                    else
                    {
                        DoShowAutomationFlowDialog(mainWindowService, allDeviceList);
                    }
                }

            });

            // The collection-change stream is turned into a property so that CombineLatest
            // re-evaluates each time rows are cleared or added. The lambda ignores the value it
            // receives and reads AfSettingList directly. The command is enabled only for a
            // non-empty name, at least one target, and at least one row whose IsSet is true. For
            // example, a name with three targets but no row set stays disabled.
            var deviceListChanges = AfSettingList.ToCollectionChanged();
            // The same subject serves both roles: the create handler pushes results into it, and
            // ResultObservable reads them, keeping only the true values.
            CreateCommandResultObservable = CreateCommandResultSubject;
            //一番下に作成ボタンを有効化
            CreateCommand = TaskName.CombineLatest(TargetInfoCount, deviceListChanges.ToReactiveProperty(),
                (taskName, targetInfoCount, a) =>
                    !IsNullOrEmpty(taskName) && targetInfoCount > 0 && AfSettingList.Any(x => x.IsSet.Value))
                .ToReactiveCommand();

            //作成するボタンを押下したら
            CreateCommand.Subscribe(async @_ =>
            {
                //タスク名の重複チェック
                if (existProfileName.Any(n => n == TaskName.Value))
                {
                    // The check is an exact, case-sensitive string match against existProfileName.
                    // Emitting false does not navigate, because ResultObservable filters out false
                    // values, so the user stays on the page to rename.
                    MessageUtil.ShowMessage(Application.Current.MainWindow, Resources.Common_Application_Title,
                        Resources.Message_Error_DuplicatedDiscoveryTaskName ?? "", MessageDialogViewModel.MessageType.Error);
                    CreateCommandResultSubject.OnNext(false);
                    return;
                }

                // The warning appears only for an immediate trigger when no discovery schedule
                // exists. Any answer other than false lets the save continue.
                if (!Config.SectionDeviceTargetSchedule.Any() && AtTheTimeIsChecked.Value)
                {
                    var confirm = MessageUtil.ShowMessage(Application.Current.MainWindow, Resources.Common_Application_Title,
                        Resources.Message_Info_DiscoveryScheduleNotSet, MessageDialogViewModel.MessageType.Warning);
                    if (confirm == false)
                    {
                        CreateCommandResultSubject.OnNext(false);
                        return;
                    }
                }

                // The filters are built from the current rows. They are used both for the
                // edit-mode match below and for the value finally saved.
                var targetList = GetTargetList();
                if (IsEditMode.Value)
                {
                    // In edit mode the new filters are applied to the device snapshot to find
                    // which machines the edited profile would now target.
                    var machineList = AutoConfigurationUtil.GetTargetFilterMatchedDeviceDataList(
                        allDeviceListBackup.Select(x => x.DeviceDataCopy).ToList(), targetList, Config.SectionSmartFilter);
                    var completedResults = _profile.AutoConfigurationResultList
                        .Where(x => x.CompletedDeviceActionScenario.Any()).ToList();
                    if (completedResults.Any())
                    {
                        // Machines that already finished scenarios under this profile are kept
                        // only if the new filters still match them. For example, if M1 and M2
                        // completed but the new filters match only M2, the confirm dialog lists
                        // M2. Declining returns without emitting a result, so the page stays open.
                        var machineIds = completedResults.Select(x => x.UmbrellaCallbackResult.MachineId).ToList();
                        var completedDevices = allDeviceListBackup.Where(x => machineIds.Contains(x.MachineId.Value)).ToList();
                        completedDevices = completedDevices
                            .Where(x => machineList.Any(y => y.MachineId == x.MachineId.Value)).ToList();
                        if (completedDevices.Any() && !_pageService.ShowConfirmDialog(_profile, completedDevices))
                        {
                            return;
                        }
                    }
                }

                // _profile is changed in place only after every check has passed. From here on, a
                // failed save still leaves these new values in the in-memory profile.
                _profile.TargetDeviceFilters = targetList;
                _profile.Name = TaskName.Value;
                // Milliseconds are dropped. The DateTime has an unspecified Kind, so the
                // DateTimeOffset constructor applies the local machine's UTC offset. For example,
                // a selected day combined with a StartTime of 09:30:15 becomes that day at
                // 09:30:15 local time.
                _profile.StartDateTime = new DateTimeOffset(new DateTime(
                    SelectDate.Value.Date.Year,
                    SelectDate.Value.Date.Month,
                    SelectDate.Value.Date.Day,
                    StartTime.Value.Hour,
                    StartTime.Value.Minute,
                    StartTime.Value.Second));
                _profile.Trigger = AtTheTimeIsChecked.Value ? TriggerType.Now : TriggerType.Schedule;

                // The save sends a one-element list. ConfigureAwait(true) resumes on the captured
                // UI context before the result is checked.
                var isAdded = await PlatformAccess.Instance
                    .AddAutoConfigurationProfileAsync(new List<AutoConfigurationProfile> { _profile })
                    .ConfigureAwait(true);
                if (!isAdded)
                {
                    // On failure an error dialog is shown and no result is emitted, so the page
                    // remains open with the user's values.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService,
                            Application.Current.MainWindow);
                    });
                    return;
                }

                PlatformAccess.Instance.UpdateAutoConfigurationProfile(false);
                // True is emitted only after the save succeeded and PlatformAccess was told to
                // update its profile state; ResultObservable turns that into navigation back.
                CreateCommandResultSubject.OnNext(true);
            });

            //押した場合、結果returnする
            ResultObservable = CreateCommandResultObservable
                    .Where(n => n)
                    .Select(_ => true)
                    .Merge(CancelCommand.Select(_ => false)).Do(x =>
                    {
                        // GoBack runs as a side effect for both a successful save and a cancel.
                        // Publish().RefCount() shares one upstream subscription, so GoBack runs
                        // once per event no matter how many observers are attached. Nothing runs
                        // until something subscribes.
                        service?.GoBack();
                    })
                    .Publish()
                    .RefCount();

            // Built from AtTheTimeIsChecked, so the discovery-settings command can execute only
            // while the immediate trigger is selected.
            ConfigDiscoverySettingCommand = AtTheTimeIsChecked.ToReactiveCommand();
            ConfigDiscoverySettingCommand.Subscribe(async @_ =>
            {
                // The dialog receives a deep copy of Config, so cancelling leaves the page's
                // configuration untouched. On OK the returned copy replaces Config.
                var (isOk, configurationControlLocal, dmsProfileList, _) = mainWindowService.ShowApplicationSettings(
                    DeepCopyHelper.DeepCopy(Config),
                    MainWindowViewModel.GlobalDmsProfileList,
                    MainWindowViewModel.GlobalMcProfileList,
                    ApplicationSettingType.DeviceDiscovery,
                    allDeviceList,
                    false);
                if (isOk)
                {
                    // The waiting dialog is opened from a worker thread through Dispatcher.Invoke,
                    // so this handler can go on and await. It is closed by closeSubj after the
                    // refresh steps, and not opened once they are done.
                    var closeSubj = new Subject<bool>();
                    var isDone = false;
                    _ = Task.Run(() =>
                    {
                        Application.Current.Dispatcher.Invoke(() => { if (!isDone) mainWindowService.ShowWaitingDialog(closeSubj, true); });
                    });
                    // Config is assigned first because SettingChangedAction,
                    // UpdateScheduleDiscovery, UpdateTargetItem and UpdateAutomationFlowList all
                    // read it.
                    Config = configurationControlLocal;
                    await SettingChangedAction(Config).ConfigureAwait(true);
                    DmsSettingChangedAction(dmsProfileList);
                    UpdateScheduleDiscovery();
                    UpdateTargetItem();
                    UpdateAutomationFlowList(_profile.DeviceActionScenarioDataList);
                    isDone = true;
                    closeSubj.OnNext(true);
                }

                // The flag may have been set by the settings stream while the dialog was open. The
                // check runs whether or not the dialog returned OK.
                if (_needBackToTaskPage)
                {
                    CancelCommand.Execute();
                }
            });
            #endregion

            #region ターゲット初期化

            // The smart-filter entry is enabled only when the configuration holds at least one
            // smart filter; the other five condition types are always enabled. Every entry is
            // handed ShowAssignTargetDialog.
            TargetMenuList.Add(new MenuItemViewModel(ConditionType.SmartFilterId, ShowAssignTargetDialog,
                configurationControl.SectionSmartFilter.Any()));
            TargetMenuList.Add(new MenuItemViewModel(ConditionType.ModelName , ShowAssignTargetDialog,true));
            TargetMenuList.Add(new MenuItemViewModel(ConditionType.NodeName, ShowAssignTargetDialog,true));
            TargetMenuList.Add(new MenuItemViewModel(ConditionType.IpAddress, ShowAssignTargetDialog,true));
            TargetMenuList.Add(new MenuItemViewModel(ConditionType.SerialNumber, ShowAssignTargetDialog,true));
            TargetMenuList.Add(new MenuItemViewModel(ConditionType.MacAddress, ShowAssignTargetDialog,true));

            // The command can execute only while a row is selected. Its parameter is expected to
            // be the multi-selection list; any other parameter type does nothing.
            DeleteTargetDeviceCommand = new ReactiveCommand<object>(SelectedTargetItem.Select(n => n != null));
            DeleteTargetDeviceCommand.Subscribe((selectedItems) =>
            {
            
                if (selectedItems is IList itemList)
                {
                    // The selection is copied with ToList before anything is removed, so removing
                    // rows does not disturb the enumeration. Items that are not in TargetInfoList
                    // are skipped.
                    itemList.OfType<TargetItemViewModel>().ToList().ForEach(n =>
                    {
                        if (TargetInfoList.Contains(n))
                        {
                            TargetInfoList.Remove(n);
                        }
                    });
                }
            });

            UpdateTaskSettingObservable = DbModule.Current.UpdateApplicationSettingObservable;
            // Notifications are observed on the WPF dispatcher, so the collections below are
            // changed on the UI thread. Results other than Success are ignored.
            UpdateTaskSettingSubscribe = UpdateTaskSettingObservable.ObserveOn(Application.Current.Dispatcher).Subscribe(async (x) =>
            {
                if (x.Item1 != CallbackResult.Success)
                {
                    return;
                }

                // The configuration is reloaded through ConfigurationFileLoader. Only when Item2
                // is true does the loaded value replace Config; otherwise the current Config
                // stays.
                var result = new ConfigurationFileLoader().LoadDefaultConfigurationControl(path: "",
                    oldConfig: Config);

                //Configファイルを読み込み、
                if (result.Item2)
                {
                    Config = result.Item1;
                    UpdateScheduleDiscovery();
                }

                var allAutoConfigurationProfileList = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync()
                    .ConfigureAwait(true);

                //作成中、または編集中のプロフィールが削除された場合、タスク画面に戻る
                if (!IsEditMode.Value ||
                    allAutoConfigurationProfileList.All(i => i.ProfileId != _profile?.ProfileId))
                {
                    // In create mode, every successful settings update sets this flag. In edit
                    // mode it is set only when no stored profile has this ProfileId any more. The
                    // flag is acted on only after a dialog closes, by running CancelCommand.
                    _needBackToTaskPage = true;
                    return;
                }

                // The stored copy replaces _profile, so unsaved edits to the name and targets are
                // discarded. TargetInfoList is cleared before LoadTargetList because that method
                // only appends, and both visibility flags are recomputed as in the constructor.
                var currentProfile = allAutoConfigurationProfileList.FirstOrDefault(i => i.ProfileId == _profile.ProfileId);
                if (currentProfile != null)
                {
                    TaskName.Value = currentProfile.Name;
                    TargetInfoList.Clear();
                    _profile = currentProfile;
                    _borVisibility = GetScenarioDateActive(DeviceActionScenarioData.ActionType.AssignBsc);
                    var firmwareScenario = _profile.DeviceActionScenarioDataList
                        .FirstOrDefault(t => t.ActionTypeMainId == DeviceActionScenarioData.ActionType.Firmware);
                    if (firmwareScenario != null)
                    {
                        var firmwareParameter = firmwareScenario.ActionParameter.Deserialize<ActionParameter>();
                        if (firmwareParameter?.AutoConfigurationTask?.FirmwareUpdate?.FilePathList != null)
                        {
                            _ufVisibility = firmwareParameter.AutoConfigurationTask.FirmwareUpdate.FilePathList.Any();
                        }
                    }
                    LoadTargetList();
                }

                // The create handler's lambda captures the variable existProfileName, not its
                // value, so this reassignment is seen by later duplicate checks.
                existProfileName = allAutoConfigurationProfileList.Where(n => n.Name != _profile.Name)
                    .Select(n => n.Name).ToList();

                // The profile-list request starts before SettingChangedAction is awaited, so the
                // two overlap. Its result is then read synchronously.
                var deviceMasterSettingsProfileTask = PlatformAccess.Instance.GetDeviceMasterSettingsProfileListAsync();
                await SettingChangedAction(Config).ConfigureAwait(true);

                DmsSettingChangedAction(deviceMasterSettingsProfileTask.GetAwaiter().GetResult());
                UpdateTargetItem();
                UpdateAutomationFlowList(_profile.DeviceActionScenarioDataList);
            });

            #endregion
        }

        #endregion

        /// <summary>
        /// Ends the settings-stream subscription and then disposes the view model. Until this is
        /// called, settings updates keep replacing _profile and Config.
        /// </summary>
        public void DisposeIObservable()
        {


            UpdateTaskSettingSubscribe?.Dispose();
            Dispose();
        }

        /// <summary>
        /// This is the reverse of LoadTargetList. Each row becomes one filter holding the field
        /// that matches its condition type. The type is cast by number from ConditionType to
        /// TargetDeviceFilterType, so the two enums must keep matching values. A smart-filter row
        /// stores the group id in Filter and its display name in SmartFilterName. A row of any
        /// other type yields an empty filter.
        /// </summary>
        private List<TargetDeviceFilter> GetTargetList()
        {
            return TargetInfoList.Select(d =>
            {
                switch (d.TargetItemType)
                {
                    case ConditionType.IpAddress:
                        return new TargetDeviceFilter()
                        {
                            Type = (TargetDeviceFilterType)d.TargetItemType,
                            Filter = d.IpAddress.Value
                        };
                    case ConditionType.MacAddress:
                        return new TargetDeviceFilter()
                        {
                            Type = (TargetDeviceFilterType)d.TargetItemType,
                            Filter = d.MacAddress.Value
                        };
                    case ConditionType.ModelName:
                        return new TargetDeviceFilter()
                        {
                            Type = (TargetDeviceFilterType)d.TargetItemType,
                            Filter = d.ModelName.Value
                        };
                    case ConditionType.NodeName:
                        return new TargetDeviceFilter()
                        {
                            Type = (TargetDeviceFilterType)d.TargetItemType,
                            Filter = d.NodeName.Value
                        };
                    case ConditionType.SerialNumber:
                        return new TargetDeviceFilter()
                        {
                            Type = (TargetDeviceFilterType)d.TargetItemType,
                            Filter = d.SerialNumber.Value
                        };
                    case ConditionType.SmartFilterId:
                        return new TargetDeviceFilter()
                        {
                            Type = (TargetDeviceFilterType)d.TargetItemType,
                            Filter = d.SmartGroupId,
                            SmartFilterName = d.SmartFilter.Value,
                        };
                    default:
                        return new TargetDeviceFilter();
                }

            }).ToList();
        }

        /// <summary>
        /// Rows are appended and nothing is cleared, so callers must start from an empty
        /// TargetInfoList. Filters whose type has no case are skipped. Each row carries its value
        /// only in the field for its type; all other fields are Empty.
        /// </summary>
        private void LoadTargetList()
        {
            _profile.TargetDeviceFilters.ForEach(n =>
            {
                switch ((ConditionType)n.Type)
                {
                    case ConditionType.IpAddress:
                        TargetInfoList.Add(new TargetItemViewModel(
                            conditionType: (ConditionType)n.Type,
                            smartGroupId: Empty,
                            smartName: Empty,
                            modelName: Empty,
                            nodeName: Empty,
                            IpAddress: n.Filter,
                            macAddress: Empty,
                            serialNumber: Empty));
                        break;
                    case ConditionType.MacAddress:
                        TargetInfoList.Add(new TargetItemViewModel(
                            conditionType: (ConditionType)n.Type,
                            smartGroupId: Empty,
                            smartName: Empty,
                            modelName: Empty,
                            nodeName: Empty,
                            IpAddress: Empty,
                            macAddress: n.Filter,
                            serialNumber: Empty));
                        break;
                    case ConditionType.ModelName:
                        TargetInfoList.Add(new TargetItemViewModel(
                            conditionType: (ConditionType)n.Type,
                            smartGroupId: Empty,
                            smartName: Empty,
                            modelName: n.Filter,
                            nodeName: Empty,
                            IpAddress: Empty,
                            macAddress: Empty,
                            serialNumber: Empty));
                        break;
                    case ConditionType.NodeName:
                        TargetInfoList.Add(new TargetItemViewModel(
                            conditionType: (ConditionType)n.Type,
                            smartGroupId: Empty,
                            smartName: Empty,
                            modelName: Empty,
                            nodeName: n.Filter,
                            IpAddress: Empty,
                            macAddress: Empty,
                            serialNumber: Empty));
                        break;
                    case ConditionType.SerialNumber:
                        TargetInfoList.Add(new TargetItemViewModel(
                            conditionType: (ConditionType)n.Type,
                            smartGroupId: Empty,
                            smartName: Empty,
                            modelName: Empty,
                            nodeName: Empty,
                            IpAddress: Empty,
                            macAddress: Empty,
                            serialNumber: n.Filter));
                        break;
                    case ConditionType.SmartFilterId:
                        TargetInfoList.Add(new TargetItemViewModel(
                            conditionType: (ConditionType)n.Type,
                            smartGroupId: n.Filter,
                            smartName: n.SmartFilterName,
                            modelName: Empty,
                            nodeName: Empty,
                            IpAddress: Empty,
                            macAddress: Empty,
                            serialNumber: Empty));
                        break;
                }
            });

        }

        /// <summary>
        /// Looks only at the first scenario of the given type. It returns false when there is none.
        /// </summary>
        private bool GetScenarioDateActive(DeviceActionScenarioData.ActionType type)
        {
            var scenario = _profile.DeviceActionScenarioDataList.FirstOrDefault(x =>
                x.ActionTypeMainId == type);
            return scenario != null && scenario.Active;
        }

        /// <summary>
        /// The rows are cleared and rebuilt with one row per scenario, in list order. Scenario
        /// types without a case produce no row. GetContent(x) is evaluated before x.Active, and
        /// GetContent can set Active to false, so a row whose content cannot be resolved is built
        /// as inactive. Clearing and re-adding also makes CreateCommand re-evaluate.
        /// </summary>
        public void UpdateAutomationFlowList(List<DeviceActionScenarioData> deviceActionScenarios, bool isDetail = false)
        {
            AfSettingList.Clear();
            deviceActionScenarios.ForEach(x =>
            {
                switch (x.ActionTypeMainId)
                {
                    case DeviceActionScenarioData.ActionType.DevicePassword:
                        AfSettingList.Add(new AfSetting(Resources.Common_ACType_DevicePassword_Mess, GetContent(x),
                            x.Active));
                        break;
                    case DeviceActionScenarioData.ActionType.Firmware:
                        AfSettingList.Add(new AfSetting(Resources.Common_ACType_UpdateFirmware_Mess, GetContent(x),
                            x.Active));
                        break;
                    case DeviceActionScenarioData.ActionType.LightSolution:
                        AfSettingList.Add(new AfSetting(Resources.Common_ACType_ActivateSolutions_Mess, GetContent(x),
                            x.Active));
                        break;
                    case DeviceActionScenarioData.ActionType.SendFile:
                        AfSettingList.Add(new AfSetting(Resources.Common_ACType_SendFiles_Mess, GetContent(x),
                            x.Active));
                        break;
                    case DeviceActionScenarioData.ActionType.CustomUI:
                        AfSettingList.Add(new AfSetting(Resources.Common_ACType_SendCustomUiFile_Mess, GetContent(x),
                            x.Active));
                        break;
                    case DeviceActionScenarioData.ActionType.AssignBsc:
                        // The detail view always shows the AssignBsc row. Otherwise it appears
                        // only in advanced mode, or when the loaded profile already had the
                        // AssignBsc scenario active.
                        if (isDetail)
                        {
                            AfSettingList.Add(new AfSetting(Resources.Common_ACType_BrotherOnlineRegistration_Mess, GetContent(x),
                                x.Active));
                            break;
                        }
                        if (ConfigurationControlHelper.IsAdvanceMode(Config) || _borVisibility)
                        {
                            AfSettingList.Add(new AfSetting(Resources.Common_ACType_BrotherOnlineRegistration_Mess, GetContent(x),
                                x.Active));
                        }
                        break;
                    case DeviceActionScenarioData.ActionType.ApplyProfiles:
                        AfSettingList.Add(new AfSetting(Resources.Common_ACType_ApplyProfiles_Mess, GetContent(x, isDetail),
                            x.Active));
                        break;
                    case DeviceActionScenarioData.ActionType.AddToGroup:
                        AfSettingList.Add(new AfSetting(Resources.Common_ACType_AddToGroup_Mess, GetContent(x, isDetail),
                            x.Active));
                        break;

                }

            });

        }

        /// <summary>
        /// Returns the text shown for one scenario. As a side effect it sets scenario.Active to
        /// false when the parameter cannot be deserialized, when nothing can be resolved, or when
        /// the type or subtype has no case. For example, an ApplyProfiles scenario whose profile
        /// ids all fail to resolve returns the not-configured text and becomes inactive.
        /// </summary>
        public string GetContent(DeviceActionScenarioData scenario, bool isDetail = false)
        {
            if (!scenario.Active)
            {
                return Resources.Common_Text_NotConfigured;
            }

            var actionParameter = scenario.ActionParameter.Deserialize<ActionParameter>();
            if (actionParameter == null)
            {
                scenario.Active = false;
                return Resources.Common_Text_NotConfigured;
            }

            switch (scenario.ActionTypeMainId)
            {
                case DeviceActionScenarioData.ActionType.DevicePassword:
                    if (scenario.ActionTypeSubId == DeviceActionCommon.DeviceActionSubtype.SetDevicePassword)
                    {
                        return Resources.Common_Text_SetPwToUnconfiguredDevice;
                    }
                    else if (scenario.ActionTypeSubId == DeviceActionCommon.DeviceActionSubtype.ChangeDevicePassword)
                    {
                        return Resources.Common_Text_ChangeDevicePw;
                    }
                    else if (scenario.ActionTypeSubId == 7)
                    {
                        return Resources.Common_Text_NoChange;
                    }
                    break;
                case DeviceActionScenarioData.ActionType.Firmware:
                    // Subtype 1 shows the update-to-latest text, with a different string in
                    // advanced mode. Every other subtype lists the firmware file paths, one per
                    // line.
                    if (scenario.ActionTypeSubId == 1)
                    {

                        if (Config.SectionOperationMode.AdvancedModeEnable)
                        {
                            return Resources.Common_Text_UpdateToLatest_Mess2;
                        }
                        else
                        {
                            return Resources.Common_Text_UpdateToLatest;
                        }
                    }
                    else
                    {
                        return Join(Environment.NewLine, actionParameter.AutoConfigurationTask.FirmwareUpdate.FilePathList.Select(t => t.ToString()).ToList());
                    }
                case DeviceActionScenarioData.ActionType.LightSolution:
                    // A license file takes priority over license codes and is shown in quotes.
                    // Otherwise the codes are listed one per line, and null codes give an empty
                    // string while the scenario stays active.
                    if (!IsNullOrEmpty(actionParameter.AutoConfigurationTask.ActivateLightSolution.LicenseFile))
                    {
                        return $"\"{actionParameter.AutoConfigurationTask.ActivateLightSolution.LicenseFile}\"";
                    }
                    var licenseCode = actionParameter.AutoConfigurationTask.ActivateLightSolution.LicenseCode;
                    var s = string.Empty;
                    if (licenseCode != null)
                    {
                        s = Join(Environment.NewLine, licenseCode);
                    }
                    return s;
                case DeviceActionScenarioData.ActionType.SendFile:
                    // Each send entry is turned into the file path used by its action type, and
                    // the paths are joined one per line.
                    var sendParameter = scenario.ActionParameter.Deserialize<ActionParameter>();
                    return Join(Environment.NewLine,
                        sendParameter.AutoConfigurationTask.SendList.Select(t => GetSendFilePath(t)).ToList());
                case DeviceActionScenarioData.ActionType.CustomUI:
                    return $"\"{actionParameter.AutoConfigurationTask.DeployCustomUi.CustomUiFile}\"";
                case DeviceActionScenarioData.ActionType.AssignBsc:
                    return Resources.Common_Text_Configured;
                case DeviceActionScenarioData.ActionType.AddToGroup:
                    if (isDetail)
                    {
                        // The detail view uses the ProfileName stored in each StaticGroup action,
                        // with no lookup in Config.
                        var staticGroup = actionParameter.AutoConfigurationTask.ApplyProfile.ApplyActions.Where(
                                n => n.ProfileType == ProfileType.StaticGroup)
                            .Select(x => x.ProfileName);
                        var c = Join(Environment.NewLine, staticGroup);
                        return IsNullOrEmpty(c) ? Resources.Common_Text_NotConfigured : c;
                    }
                    else
                    {
                        // The indent width for each group level. Top-level groups get no indent,
                        // second-level groups get 4 spaces and third-level groups get 8. For
                        // example, an id found only in SectionStaticGroupSub under the name Floor2
                        // yields "    Floor2".
                        const int preFix = 4;
                        var b = Join(Environment.NewLine,
                            actionParameter.AutoConfigurationTask.ApplyProfile.ApplyActions.Select(x =>
                            {
                                if (x.ProfileType == ProfileType.StaticGroup)
                                {
                                    var l1Group = Config.SectionStaticGroup.Find(p => p.Id == x.ProfileId);
                                    if (l1Group != null) return l1Group.GroupName;
                                    var l2Group = Config.SectionStaticGroupSub.Find(p => p.Id == x.ProfileId);
                                    if (l2Group != null) return Empty.PadRight(preFix, ' ') + l2Group.GroupName;
                                    var l3Group = Config.SectionStaticGroupSubSub.Find(p => p.Id == x.ProfileId);
                                    if (l3Group != null)
                                        return Empty.PadRight(preFix * 2, ' ') + l3Group.GroupName;
                                    return Empty;
                                }
                                else
                                {
                                    return Empty;
                                }
                            }).Where(x => !IsNullOrEmpty(x)).ToList());
                        // Empty names were filtered out before the join, so any character here
                        // means at least one group id was resolved in Config.
                        if (b.Any())
                        {
                            return b;
                        }
                        scenario.Active = false;
                        return Resources.Common_Text_NotConfigured;
                    }

                case DeviceActionScenarioData.ActionType.ApplyProfiles:
                    if (isDetail)
                    {
                        // The detail view lists the stored ProfileName of every action that is not
                        // a StaticGroup.
                        var deviceSetting = actionParameter.AutoConfigurationTask.ApplyProfile.ApplyActions
                            .Where(n => n.ProfileType != ProfileType.StaticGroup).Select(x => x.ProfileName);
                        var c = Join(Environment.NewLine, deviceSetting);
                        return IsNullOrEmpty(c) ? Resources.Common_Text_NotConfigured : c;
                    }
                    else
                    {
                        // Log-acquisition and device-status ids are resolved against Config. Every
                        // other type, StaticGroup included, is looked up by ProfileId in
                        // GlobalDmsProfileList. Ids that do not resolve give null and are dropped.
                        var a = Join(Environment.NewLine,
                            actionParameter.AutoConfigurationTask.ApplyProfile.ApplyActions.Select(x =>
                            {
                                if (x.ProfileType == ProfileType.DeviceLogAcquisition)
                                {
                                    return Config.SectionDeviceLogProfile
                                        .Find(p => p.Id == x.ProfileId)
                                        ?.Name;
                                }
                                if (x.ProfileType == ProfileType.DeviceStatus)
                                {
                                    return Config.SectionDeviceStatusProfile
                                        .Find(p => p.Id == x.ProfileId)
                                        ?.Name;
                                }
                                else
                                {
                                    return MainWindowViewModel.GlobalDmsProfileList.Find(p => p.ProfileId == x.ProfileId)?.Name;
                                }
                            }).Where(x => !IsNullOrEmpty(x)).ToList());
                        if (a.Any())
                        {
                            return a;
                        }
                        scenario.Active = false;
                        return Resources.Common_Text_NotConfigured;
                    }

            }

            // Reached by DevicePassword subtypes that have no match and by scenario types that
            // have no case in the switch.
            scenario.Active = false;
            return Resources.Common_Text_NotConfigured;
        }

        /// <summary>
        /// Chooses the file field that matches the send entry's action type. DeviceSetting uses the
        /// setting file, SnmpV3 uses the SendCryptPjl file, and every other type uses
        /// SendFile.File.
        /// </summary>
        private string GetSendFilePath(Umbrella.Common.Data.DeviceActionScenario.Send send)
        {
            switch (send.ActionType)
            {
                case DeviceActionScenarioData.ActionType.DeviceSetting:
                    return send.ApplyDeviceSettingFile.SettingFile;
                case DeviceActionScenarioData.ActionType.SnmpV3:
                    return send.SendCryptPjl.File;
                default:
                    return send.SendFile.File;
            }

        }

        /// <summary>
        /// Smart-filter rows are renamed from the current group names in Config; when several rows
        /// share a group id, only the first one is renamed. Rows with a non-empty smart-filter name
        /// are then enabled only if their group id still exists. A deleted group therefore stays in
        /// the list but is disabled. Rows of other condition types hold an Empty name and are not
        /// touched.
        /// </summary>
        public void UpdateTargetItem()
        {
            Config.SectionSmartFilter.ForEach(group =>
            {
                if (TargetInfoList.Any(n => n.SmartGroupId == group.Id))
                {
                    TargetInfoList.First(n => n.SmartGroupId == group.Id).SmartFilter.Value = group.GroupName;
                }
            });
            TargetInfoList.Where(x => x.SmartFilter.Value != Empty).ToList().ForEach(x =>
            {
                x.IsEnable.Value = Config.SectionSmartFilter.Any(g => g.Id == x.SmartGroupId);
            });
        }

        private string GetProfileName(List<string> existNameList)
        {
            // ProfileInfoNameCreator receives a copy of the existing names and the prefix, and
            // Create(1) returns the name proposed for a new profile.
            return new ProfileInfoNameCreator(existNameList.Select(n => n).ToList())
            { DefaultProfileName = "Autoconfiguration " }.Create(1);

        }

        public void ShowAssignTargetDialog(ConditionType conditionType)
        {
            if (conditionType == ConditionType.SmartFilterId)
            {
                // The dialog receives the current rows as (group id, name) pairs. Its result pairs
                // are read in the other order, with Item1 as the name and Item2 as the id.
                var targetList = TargetInfoList.Select(n => new ValueTuple<string, string>(n.SmartGroupId,
                    n.SmartFilter.Value)).ToList();
                var (state, filterList) = _pageService.ShowSelectSmartGroupDialog(Config.SectionSmartFilter, targetList);
                if (state)
                {
                    filterList.ForEach(n =>
                    {
                        // A pair is skipped only when a row matches both its name and its id.
                        if (TargetInfoList.FirstOrDefault(t => t.SmartFilter.Value == n.Item1 && t.SmartGroupId == n.Item2) == null)
                        {
                            TargetInfoList.Add(new TargetItemViewModel(
                                 conditionType: ConditionType.SmartFilterId,
                                 modelName: Empty,
                                 smartGroupId: n.Item2,
                                 smartName: n.Item1,
                                 nodeName: Empty,
                                 IpAddress: Empty,
                                 macAddress: Empty,
                                 serialNumber: Empty
                            ));
                        }
                    });
                }
            }
            else
            {
                // A cancelled condition dialog returns without changing anything.
                var (state, filterList) = _pageService.ShowConditionDialog(conditionType);
                if (!state)
                {
                    return;
                }

                switch (conditionType)
                {
                    case ConditionType.MacAddress:
                        filterList.ForEach(n=> 
                        {
                            // Empty strings and values already present in that field are skipped.
                            // Every add happens before the next value is checked, so a value
                            // repeated in the dialog result is added only once. Rows of other
                            // condition types hold Empty in this field, so they never cause a
                            // match.
                            if (n == Empty || TargetInfoList.FirstOrDefault(t => t.MacAddress.Value == n) != null)
                            {
                                return;
                            }
                            TargetInfoList.Add(new TargetItemViewModel(
                             conditionType: conditionType,
                             modelName: Empty,
                             smartGroupId: Empty,
                             smartName: Empty,
                             nodeName: Empty,
                             IpAddress: Empty,
                             macAddress: n,
                             serialNumber: Empty
                            ));
                        });
                        break;
                    case ConditionType.IpAddress:
                        filterList.ForEach(n =>
                        {
                            if (n == Empty || TargetInfoList.FirstOrDefault(t => t.IpAddress.Value == n) != null)
                            {
                                return;
                            }
                            TargetInfoList.Add(new TargetItemViewModel(
                            conditionType: conditionType,
                            modelName: Empty,
                            smartGroupId: Empty,
                            smartName: Empty,
                            nodeName: Empty,
                            IpAddress: n,
                            macAddress: Empty,
                            serialNumber: Empty
                            ));
                        });
                        break;
                    case ConditionType.NodeName:
                        filterList.ForEach(n =>
                        {
                            if (n == Empty || TargetInfoList.FirstOrDefault(t => t.NodeName.Value == n) != null)
                            {
                                return;
                            }
                            TargetInfoList.Add(new TargetItemViewModel(
                            conditionType: conditionType,
                            modelName: Empty,
                            smartGroupId: Empty,
                            smartName: Empty,
                            nodeName: n,
                            IpAddress: Empty,
                            macAddress: Empty,
                            serialNumber: Empty
                            ));
                        });
                        break;
                    case ConditionType.SerialNumber:
                        filterList.ForEach(n =>
                        {
                            if (n == Empty || TargetInfoList.FirstOrDefault(t => t.SerialNumber.Value == n) != null)
                            {
                                return;
                            }
                            TargetInfoList.Add(new TargetItemViewModel(
                            conditionType: conditionType,
                            modelName: Empty,
                            smartGroupId: Empty,
                            smartName: Empty,
                            nodeName: Empty,
                            IpAddress: Empty,
                            macAddress: Empty,
                            serialNumber: n
                            ));
                        });
                        break;
                    case ConditionType.ModelName:
                        filterList.ForEach(n =>
                        {
                            if (n == Empty || TargetInfoList.FirstOrDefault(t => t.ModelName.Value == n) != null)
                            {
                                return;
                            }
                            TargetInfoList.Add(new TargetItemViewModel(
                            conditionType: conditionType,
                            modelName: n,
                            smartGroupId: Empty,
                            smartName: Empty,
                            nodeName: Empty,
                            IpAddress: Empty,
                            macAddress: Empty,
                            serialNumber: Empty
                            ));
                        });
                        break;
                }
            }
        }

        private void UpdateScheduleDiscovery()
        {
            // This chooses between three states. An unchecked box with no schedules gives Hidden,
            // a checked box with no schedules gives Visible, and any existing schedule gives
            // Collapsed whatever the checkbox shows.
            DiscoverySettingMessageVisibility.Value = AtTheTimeIsChecked.Value == false && !Config.SectionDeviceTargetSchedule.Any() 
                    ? Visibility.Hidden :  !Config.SectionDeviceTargetSchedule.Any() 
                    ? Visibility.Visible : Visibility.Collapsed;
            
            ScheduledDiscoveryVisibility.Value = Config.SectionDeviceTargetSchedule.Any() ? Visibility.Visible : Visibility.Collapsed;
            
            // The text is rebuilt from scratch. Each schedule with non-empty text is appended and
            // followed by a newline, so the result ends with a trailing newline.
            ScheduledDiscovery.Value = Empty;
            Config.SectionDeviceTargetSchedule.ForEach(s =>
            {
                var scheduleString = new ConfigurationScheduleEx(s).ToString();
                if (!IsNullOrEmpty(scheduleString))
                {
                    ScheduledDiscovery.Value += scheduleString;
                    ScheduledDiscovery.Value += Environment.NewLine;
                }

            });


        }

        #region Private Method
        /// <summary>
        /// The dialog receives Config, both change callbacks, _profile and the mode flags.
        /// Afterwards the configuration is reloaded whether or not the dialog returned OK. _profile
        /// is replaced by the second tuple item only on OK, the rows are always rebuilt, and a
        /// pending _needBackToTaskPage is acted on last.
        /// </summary>
        private void DoShowAutomationFlowDialog(
         MainWindowService mainWindowService,
         ObservableCollection<DeviceDataVm> allDeviceList
     )
        {


            var (r, configurationControlLocal) =

                mainWindowService.ShowAutomationFlowDialog(Config, mainWindowService, allDeviceList, SettingChangedAction
                    , DmsSettingChangedAction, _profile, IsEditMode.Value, _borVisibility, _ufVisibility);

            var result = new ConfigurationFileLoader().LoadDefaultConfigurationControl(path: "",
                oldConfig: Config);

            var configurationControl = result.Item1;
            //Configファイルを読み込み、
            if (result.Item2)
            {

                Config = configurationControl;
            }
            if (r)
            {
                 _profile = configurationControlLocal;
            }

            UpdateAutomationFlowList(_profile.DeviceActionScenarioDataList);
            if (_needBackToTaskPage)
            {

                CancelCommand.Execute();
            }

        }

        /// <summary>
        /// Follows the same sequence as DoShowAutomationFlowDialog, but the password dialog
        /// receives only _profile.
        /// </summary>
        private void DoShowSetPwdForUnConfiguredDevDialog(
            MainWindowService mainWindowService)
        {
            var (r, configurationControlLocal) =
                mainWindowService.ShowSetPwdForUnConfiguredDevDialog(_profile);

            var result = new ConfigurationFileLoader().LoadDefaultConfigurationControl(path: "",
                oldConfig: Config);

            var configurationControl = result.Item1;
            //Configファイルを読み込み、
            if (result.Item2)
            {
                Config = configurationControl;
            }
            if (r)
            {
                _profile = configurationControlLocal;
            }

            UpdateAutomationFlowList(_profile.DeviceActionScenarioDataList);
            if (_needBackToTaskPage)
            {
                CancelCommand.Execute();
            }


        }
        #endregion

        /// <summary>
        /// Must run before ShowAssignTargetDialog or an edit-mode save, because both of them
        /// dereference _pageService.
        /// </summary>
        public void SetPageService(AutoConfigurationPageService pageService)
        {
            _pageService = pageService;
        }
        private AutoConfigurationPageService _pageService;
        /// <summary>
        /// Set only by the settings stream and never reset in this class. Once it is true, every
        /// dialog that closes afterwards triggers CancelCommand.
        /// </summary>
        private bool _needBackToTaskPage;
        #region Private Property

        public string Title { get; }


        #region AutoconfigInfoProperty

        /// <summary>
        /// Only the hour, minute and second are used when saving.
        /// </summary>
        public ReactiveProperty<DateTime> StartTime { get; } = new ReactiveProperty<DateTime>(DateTime.Now);

        public ReactiveProperty<DateTime> SelectDate { get; } = new ReactiveProperty<DateTime>(DateTime.Today);
        /// <summary>
        /// True selects the immediate trigger. New profiles start with it checked.
        /// </summary>
        public ReactiveProperty<bool> AtTheTimeIsChecked { get; } = new ReactiveProperty<bool>(true);

        public ReactiveProperty<bool> IsEditMode { get; } = new ReactiveProperty<bool>();

       
        #endregion AutomationFlowProperty


        public ReactiveCommand SetAutomationFlowCommand { get; } = new ReactiveCommand();



        public ReactiveCollection<AfSetting> AfSettingList { get; } = new ReactiveCollection<AfSetting>();



        #endregion

        #region Private Properties

        /// <summary>
        /// Shares CreateCommandResultSubject. ResultObservable keeps only the true values from it,
        /// so a false result never navigates.
        /// </summary>
        private IObservable<bool> CreateCommandResultObservable { get; }



        private Subject<bool> CreateCommandResultSubject { get; } = new Subject<bool>();
        #endregion
        #region Public classes

        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public ReactiveCommand CreateCommand { get; }
        public ReactiveCommand<object> DeleteTargetDeviceCommand { get; }
        public ReactiveCommand ConfigDiscoverySettingCommand { get; }

        #region Target

        private IObservable<ValueTuple<CallbackResult, bool>> UpdateTaskSettingObservable { get; }
        /// <summary>
        /// Held so that DisposeIObservable can end the settings-stream subscription.
        /// </summary>
        private IDisposable UpdateTaskSettingSubscribe { get; }

        public ReactiveCollection<MenuItemViewModel> TargetMenuList { get; } = new ReactiveCollection<MenuItemViewModel>();
        public ReactiveCollection<TargetItemViewModel> TargetInfoList { get; } = new ReactiveCollection<TargetItemViewModel>();
        public ReactiveProperty<int> TargetInfoCount { get; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<string> TaskName { get; } = new ReactiveProperty<string>(Empty);

        /// <summary>
        /// Drives whether DeleteTargetDeviceCommand can execute; a null selection disables it.
        /// </summary>
        public ReactiveProperty<TargetItemViewModel> SelectedTargetItem { get; } = new ReactiveProperty<TargetItemViewModel>();
        public ReactiveProperty<string> ScheduledDiscovery { get; } = new ReactiveProperty<string>(Empty);
        public ReactiveProperty<Visibility> ScheduledDiscoveryVisibility { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);
        public ReactiveProperty<Visibility> DiscoverySettingMessageVisibility { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);

        #endregion
        #endregion
        /// <summary>
        /// Never null once the constructor has run. Dialogs and the settings stream replace it as a
        /// whole object rather than editing its fields.
        /// </summary>
        private AutoConfigurationProfile _profile;

        /// <summary>
        /// True when the loaded profile had an active AssignBsc scenario, which keeps that row
        /// visible outside advanced mode.
        /// </summary>
        private bool _borVisibility;
        /// <summary>
        /// True when the loaded Firmware scenario lists at least one file. It is passed to the
        /// automation-flow dialog.
        /// </summary>
        private bool _ufVisibility;
    }
}

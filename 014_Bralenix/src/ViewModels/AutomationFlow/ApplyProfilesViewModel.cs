/*
 * Edits the list of profiles (device log, status notification and device master settings) that an
 * automation scenario applies, and turns that list back into scenario data. LoadData fills
 * ActionInfoList from the scenario JSON, keeping only actions whose profile still exists in Config
 * or in MainWindowViewModel.GlobalDmsProfileList. The menu commands and the SMTP command open
 * dialogs that return new settings; each path replaces Config, rebuilds the list through
 * UpdateActionList and publishes the settings on Af.SettingsSubject. Settings that arrive on that
 * subject go through the same refresh. CheckSetting and GetSetting are the read side, used when
 * the flow is validated and saved.
 */
using System;
using System.Reactive.Disposables;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using Bralenix.Models;
using Bralenix.Services;
using Bralenix.Properties;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Util;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Util.AutoConfiguration;

namespace Bralenix.ViewModels.AutomationFlow
{
    public class ApplyProfilesViewModel : ViewModel, IAutomationFlowBase
    {
        /// <summary>
        /// Holds three entries, one per ConditionType; the device master settings entry is the only
        /// one whose IsEnable changes after construction.
        /// </summary>
        public ReactiveCollection<MenuItemViewModel> ActionMenuList { get; } = new ReactiveCollection<MenuItemViewModel>();
        /// <summary>
        /// Comes from scenario.Active in LoadData; CheckSetting only demands a non-empty list while
        /// this is true.
        /// </summary>
        public ReactiveProperty<bool> IsSet { get; } = new ReactiveProperty<bool>();
        public ReactiveCommand<object> DeleteActionCommand { get; }

        /// <summary>
        /// Central state of the view model: one entry per applied profile, keyed by the profile id
        /// in Id. GetProfiles saves the entries in this order.
        /// </summary>
        public ReactiveCollection<AssociateActionViewModel> ActionInfoList { get; } = new ReactiveCollection<AssociateActionViewModel>();

        public ReactiveProperty<AssociateActionViewModel> SelectedActionItem { get; } = new ReactiveProperty<AssociateActionViewModel>();
        
        /// <summary>
        /// Replaced as a whole by each dialog result or published setting rather than edited in
        /// place; every filter and visibility check reads the current instance.
        /// </summary>
        public ConfigurationControl Config { get; set; }
        /// <summary>
        /// Disposing it ends the Af.SettingsSubject subscription made in the constructor.
        /// </summary>
        public IDisposable SettingChange { get; set; }
        
        public ReactiveProperty<Visibility> SmtpSettingButtonVisibility {get;} = new ReactiveProperty<Visibility>(Visibility.Collapsed);
        public ReactiveProperty<Visibility> SmtpSettingMessageVisibility {get;} = new ReactiveProperty<Visibility>(Visibility.Collapsed);
        public ReactiveCommand ConfigSmtpSettingCommand {get;} = new ReactiveCommand();
        
        /// <summary>
        /// Passed unchanged to both settings dialogs.
        /// </summary>
        private readonly ObservableCollection<DeviceDataVm> _allDeviceList;
        private readonly MainWindowService _mainWindowService;
        private readonly AutomationFlowService _automationFlowService;

        /// <summary>
        /// Callbacks that persist application settings and the DMS profile list; they are handed on
        /// to the profile dialog as well as called here.
        /// </summary>
        private readonly Func<ConfigurationControl, Task> _updateApplicationSetting;
        private readonly Action<List<DeviceMasterSettingsProfile>> _updateDmsSetting;
        private readonly Func<bool> _needBackToTaskPage;
        private readonly Action _closeWindow;


        /// <summary>
        /// LoadData runs before the CollectionChanged handler is attached, so its Clear and Add
        /// calls do not reach that handler before ActionMenuList holds the entry the handler looks
        /// up with First.
        /// </summary>
        public ApplyProfilesViewModel(DeviceActionScenarioData scenario, MainWindowService service, System.Windows.Window afWindow, ConfigurationControl settings, ObservableCollection<DeviceDataVm> allDeviceList, 
                                        Func<ConfigurationControl, Task> updateApplicationSetting, Action<List<DeviceMasterSettingsProfile>> updateDmsSetting, Action closeWindow, Func<bool> needBackToTaskPage)
        {
            //ウィンドウ操作用サービス作成
            this._mainWindowService = new MainWindowService(afWindow);
            this._automationFlowService = new AutomationFlowService(afWindow);
            this._updateApplicationSetting = updateApplicationSetting;
            this._updateDmsSetting = updateDmsSetting;
            this._closeWindow = closeWindow;
            this._allDeviceList = allDeviceList;
            this._needBackToTaskPage = needBackToTaskPage;
            
            //画面表示のデータ読み込み
            this.LoadData(scenario, settings);

            // Enabled only while an item is selected. The command parameter is expected to be an
            // IList of selected items, which allows several entries to be deleted at once.
            this.DeleteActionCommand = SelectedActionItem.Select(n => n != null).ToReactiveCommand<object>(true);
            this.DeleteActionCommand.Subscribe(selectedItems =>
            {
                if(selectedItems is System.Collections.IList items)
                {
                    // The selection is copied with ToList first, so removing entries from
                    // ActionInfoList does not change the sequence being enumerated, even if the
                    // passed list tracks the current selection.
                    items.OfType<AssociateActionViewModel>().ToList().ForEach(n =>
                    {
                        if(ActionInfoList.Contains(n))
                        {
                            ActionInfoList.Remove(n);
                        }
                    });
                    // Removing the last notification or email log entry can hide the SMTP button
                    // and message.
                    this.UpdateSmtpSettingVisibility();
                }
            });

            // The settings window works on a deep copy of Config, so a cancelled dialog leaves the
            // current settings untouched. It opens on the email server page.
            this.ConfigSmtpSettingCommand.Subscribe(async _ =>{
                (bool isSuccess, ConfigurationControl AppSettings, List<DeviceMasterSettingsProfile> DmsList, List<ManageCertificateProfile> McList) result = service.ShowApplicationSettings(DeepCopyHelper.DeepCopy(this.Config), MainWindowViewModel.GlobalDmsProfileList, MainWindowViewModel.GlobalMcProfileList, ApplicationSettingType.EmailServer, allDeviceList);
                
                //起動している設定ウィンドウを閉じる
                this._closeWindow();
                
                // A failed or cancelled dialog changes nothing, although the calling window has
                // already been closed.
                if (result.isSuccess)
                {
                    // The waiting dialog is opened through a Task.Run and Dispatcher hop so it
                    // does not block this handler. It closes when closeSubj emits at the end of
                    // the update; it is not opened once the update is done.
                    var closeSubj = new Subject<bool>();
                    var isDone = false;
                    _ = Task.Run(() =>
                    {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (!isDone) service.ShowWaitingDialog(closeSubj, true);
                    });
                    });
                    
                    // Config is replaced before the await so the visibility checks that follow
                    // read the new email server settings.
                    this.Config = result.AppSettings;

                    try
                    {
                    // ConfigureAwait(true) resumes on the captured context, which keeps the later
                    // changes to the bound collections on the UI thread.
                    await this._updateApplicationSetting(this.Config).ConfigureAwait(true);
                    this._updateDmsSetting(result.DmsList);

                    // IsEnable is recomputed before the SMTP visibility, because the button rule
                    // only counts enabled entries.
                    this.UpdateApplyActionItemEnable();
                    this.UpdateSmtpSettingVisibility();
                    
                    UpdateApplyAction();
                    // Other screens that subscribe receive the new settings. This instance's own
                    // handler also receives the object it has just stored and returns at the
                    // Equals check.
                    Af.SettingsSubject.OnNext(result.AppSettings);
                    }
                    finally
                    {
                    // Runs even when the update throws. Setting isDone first stops a dialog that
                    // has not opened yet from opening at all, and the OnNext closes one that is
                    // already open.
                    isDone = true;
                    closeSubj.OnNext(true);
                    }
                }
            });
            
            //プロフィール追加するアイテムのメニュー作成
            ActionMenuList.Add(new MenuItemViewModel(ConditionType.AddToLog, ShowAssignActionDlg, true));
            ActionMenuList.Add(new MenuItemViewModel(ConditionType.AddToNotification, ShowAssignActionDlg, true));
            // At most one device master settings profile can be assigned, so its menu item starts
            // disabled when the loaded list already holds one.
            ActionMenuList.Add(new MenuItemViewModel(ConditionType.DeviceMasterSettings, ShowAssignActionDlg, ActionInfoList.All(a => a.Type.Value != ProfileType.DeviceMasterSettings)));

            // 他画面で行なわれた設定の更新を反映する
            SettingChange = Af.SettingsSubject.Subscribe(config =>
            {
                // Skips the refresh for settings equal to the current ones, including the copies
                // this view model publishes itself.
                if(Config.Equals(config))
                {
                    return;
                }
                
                this.Config = config;
                UpdateApplyAction();
                UpdateSmtpSettingVisibility();
            });
            
            // 手動でアクションを削除したときにメニューの有効・無効判定を行う
            ActionInfoList.CollectionChanged += (sender, e) =>
            {
                // Re-enables the device master settings menu item once its entry is removed,
                // whether by the delete command or by pruning in UpdateActionList.
                this.ActionMenuList.First(m => m.ConditionType.Value == ConditionType.DeviceMasterSettings).IsEnable.Value = ActionInfoList.All(a => a.Type.Value != ProfileType.DeviceMasterSettings);
            };
        }
        
        /// <summary>
        /// Config is assigned first because the filters below and the two update calls at the end
        /// read it.
        /// </summary>
        public void LoadData(DeviceActionScenarioData scenario, ConfigurationControl settings)
        {
            Config = settings;
            
            // With a null scenario the list stays empty and IsSet keeps its previous value.
            ActionInfoList.Clear();
            
            if (scenario != null)
            {
                // A deserialization that yields null, or data with no AutoConfigurationTask, also
                // leaves the list empty.
                var d = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                IsSet.Value = scenario.Active;

                if (d?.AutoConfigurationTask != null)
                {
                    // Actions are added grouped by type (logs, then notifications, then DMS), not
                    // in their stored order. Any action whose profile id no longer exists in its
                    // source is dropped, and its name is taken from the source rather than from
                    // the stored data.
                    var profile = d.AutoConfigurationTask.ApplyProfile;
                    
                    //ログ出力
                    profile.ApplyActions.Where(t =>
                        t.ProfileType == ProfileType.SendLog && Config.SectionDeviceLogProfile.Any(x => x.Id == t.ProfileId))
                        .ToList().ForEach(x => ActionInfoList.Add(new AssociateActionViewModel(
                                                    ApplyActionType.SendLog, 
                                                    Config.SectionDeviceLogProfile
                                                        .Where(p => p.Id == x.ProfileId).Select(p => p.Name).FirstOrDefault(), 
                                                    x.ProfileId)));

                    //プッシュ通知
                    profile.ApplyActions.Where(t =>
                        t.ProfileType == ProfileType.Notification && Config.SectionDeviceStatusProfile.Any(x => x.Id == t.ProfileId))
                        .ToList().ForEach(x => ActionInfoList.Add(new AssociateActionViewModel(
                                                    ApplyActionType.Notification,
                                                    Config.SectionDeviceStatusProfile
                                                        .Where(p => p.Id == x.ProfileId).Select(p => p.Name).FirstOrDefault(),
                                                    x.ProfileId)));

                    //DMS
                    profile.ApplyActions.Where(t =>
                        t.ProfileType == ProfileType.DeviceMasterSettings && MainWindowViewModel.GlobalDmsProfileList.Any(x => x.ProfileId == t.ProfileId))
                    .ToList().ForEach(x => ActionInfoList.Add(new AssociateActionViewModel(
                                                   ApplyActionType.DeviceMasterSettings,
                                                   MainWindowViewModel.GlobalDmsProfileList
                                                       .Where(p => p.ProfileId == x.ProfileId).Select(p => p.Name).FirstOrDefault(),
                                                   x.ProfileId)));
                }
            }
            
            // IsEnable must be set before UpdateSmtpSettingVisibility reads it.
            UpdateApplyActionItemEnable();
            UpdateSmtpSettingVisibility();
        }
        
        /// <summary>
        /// Opens the profile picker for one action type, then takes over whatever settings the
        /// dialog returns.
        /// </summary>
        private void ShowAssignActionDlg(ConditionType conditionType)
        {

            //「SendLog」「Notification」「SettingsProfile」のいずれか
            var type = ApplicationSettingType.SendDeviceLog;
            // These defaults match AddToLog, so a condition type not named in the switch opens the
            // device log picker.
            var actionType = ApplyActionType.SendLog;

            switch (conditionType)
            {
                case ConditionType.AddToLog:
                    type = ApplicationSettingType.SendDeviceLog;
                    actionType = ApplyActionType.SendLog;
                    break;
                case ConditionType.AddToNotification:
                    type = ApplicationSettingType.SendDeviceStatus;
                    actionType = ApplyActionType.Notification;
                    break;
                case ConditionType.DeviceMasterSettings:
                    type = ApplicationSettingType.DeviceMasterSettings;
                    actionType = ApplyActionType.DeviceMasterSettings;
                    break;
            }

            // Ids of every current entry, of all types, are passed so the dialog can show which
            // profiles are already assigned.
            var selectItem = ActionInfoList.Select(n => n.Id).ToList();
            var (item1, item2, item3) = this._automationFlowService.ShowSelectProfileDialog(type, Config, 
                                                            selectItem, _allDeviceList, 
                                                            this._mainWindowService, this._updateApplicationSetting, this._updateDmsSetting, this._needBackToTaskPage);
            
            var result = item1;
            var selectedProfile = item2;
            var appSetting = item3;
            
            this._closeWindow();
            
            // Config is taken from the dialog even when the selection was not accepted, because
            // profiles may have been edited or deleted inside the dialog.
            Config = appSetting;

            // With result false nothing is added, but stale entries are still pruned and names
            // refreshed. Profiles left unselected in the dialog are not removed from the list.
            UpdateActionList(selectedProfile.Select(n => n.Id).ToList(), result, actionType);
            
            UpdateApplyActionItemEnable();
            UpdateSmtpSettingVisibility();
            
            // Published on every exit from the dialog, not only on acceptance.
            Af.SettingsSubject.OnNext(appSetting);
        }

        private void UpdateSmtpSettingVisibility()
        {
            // True when any entry's id matches a device log profile with OutputEmail set. The join
            // is on id alone, whatever the entry's type.
            var needSendLogMail = ActionInfoList
                                  .Join(Config.SectionDeviceLogProfile, profile => profile.Id, deviceLog => deviceLog.Id, (profile, deviceLog) => new {profile, deviceLog})
                                  .Where(t => t.deviceLog.OutputEmail)
                                  .Select(t => t.deviceLog.OutputEmail)
                                  .Any(t => t);
            
            // Visible if an enabled entry is a notification, or if needSendLogMail holds and any
            // entry is enabled. Example: one enabled log entry whose profile has OutputEmail true
            // gives needSendLogMail true, so the button shows.
            SmtpSettingButtonVisibility.Value = ActionInfoList.Any(action => action.IsEnable.Value && (action.Type.Value == ProfileType.Notification || needSendLogMail)) ? Visibility.Visible : Visibility.Collapsed;
            
            //Cloudが有効かを確認
            var cloudOAuth = PlatformAccess.Instance.GetOAuthData().Result ?? new Umbrella.Common.Data.OAuth.OAuthData { IsValid = false };
            // Warns only while the button shows, when SMTP authentication has an empty server name
            // or OAuth is chosen and the cloud OAuth data is not valid. That data is read by
            // blocking on GetOAuthData().Result, and a null result counts as invalid.
            SmtpSettingMessageVisibility.Value = 
                SmtpSettingButtonVisibility.Value == Visibility.Visible && (Config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.SMTPAuth && Config.SectionSmtpSettings.ServerName == string.Empty ||
                                                                            Config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth && !cloudOAuth.IsValid)
                                                                                ? Visibility.Visible
                                                                                : Visibility.Collapsed;
        }

        /// <summary>
        /// Each call passes ids already in the list, so the add branch never fires. The net effect
        /// is to drop entries whose profiles were deleted and refresh the names of the rest.
        /// </summary>
        public void UpdateApplyAction()
        {
            UpdateActionList(ActionInfoList.Where(x => x.Type.Value == ProfileType.SendLog).Select(x => x.Id).ToList(), 
                                true, ApplyActionType.SendLog);
            
            UpdateActionList(ActionInfoList.Where(x => x.Type.Value == ProfileType.Notification).Select(x => x.Id).ToList(),
                                true, ApplyActionType.Notification);
            
            UpdateActionList(ActionInfoList.Where(x => x.Type.Value == ProfileType.DeviceMasterSettings).Select(x => x.Id).ToList(),
                                true, ApplyActionType.DeviceMasterSettings);
        }

        /// <summary>
        /// Reconciles the list with Config and the global DMS list, then adds the selected profiles
        /// of one type when isAccept is true.
        /// </summary>
        private void UpdateActionList(List<string> selectProfiles, bool isAccept, ApplyActionType type)
        {
            var dataList = ActionInfoList.ToList();
            // Drops entries whose profile no longer exists. The discard arm treats every other
            // type as device master settings.
            dataList.RemoveAll(x => x.Type.Value switch
                                        {
                                            ProfileType.SendLog => Config.SectionDeviceLogProfile.All(t => t.Id != x.Id),
                                            ProfileType.Notification => Config.SectionDeviceStatusProfile.All(t => t.Id != x.Id),
                                            _ => MainWindowViewModel.GlobalDmsProfileList.All(t => t.ProfileId != x.Id),
                                        });

            // The list is rebuilt with Clear and Add, so subscribers see a reset followed by one
            // add per kept entry.
            ActionInfoList.Clear();
            dataList.ForEach(x => { ActionInfoList.Add(x); });

            // For each profile source, an entry with the same id, of any type, gets the current
            // profile name; otherwise the profile is appended if selected and of the requested
            // type. Example: selectProfiles ["A","B"], type Notification, list holding "A": A is
            // renamed and B is appended at the end.
            Config.SectionDeviceStatusProfile.ForEach(profile =>
            {
                if (ActionInfoList.Any(n => n.Id == profile.Id))
                {
                    ActionInfoList.First(n => n.Id == profile.Id).Condition.Value = profile.Name;
                }
                else if (selectProfiles.Contains(profile.Id) && isAccept && type == ApplyActionType.Notification)
                {
                    ActionInfoList.Add(new AssociateActionViewModel(ApplyActionType.Notification, profile.Name, profile.Id));
                }
            });

            Config.SectionDeviceLogProfile.ForEach(profile =>
            {
                if (ActionInfoList.Any(n => n.Id == profile.Id))
                {
                    ActionInfoList.First(n => n.Id == profile.Id).Condition.Value = profile.Name;
                }
                else if (selectProfiles.Contains(profile.Id) && isAccept && type == ApplyActionType.SendLog)
                {
                    ActionInfoList.Add(new AssociateActionViewModel(ApplyActionType.SendLog, profile.Name, profile.Id));
                }
            });

            MainWindowViewModel.GlobalDmsProfileList.ForEach(profile =>
            {
                if (ActionInfoList.Any(n => n.Id == profile.ProfileId))
                {
                    ActionInfoList.First(n => n.Id == profile.ProfileId).Condition.Value = profile.Name;
                }
                else if (selectProfiles.Contains(profile.ProfileId) && isAccept && type == ApplyActionType.DeviceMasterSettings)
                {
                    ActionInfoList.Add(new AssociateActionViewModel(ApplyActionType.DeviceMasterSettings, profile.Name, profile.ProfileId));
                }
            });
        }
        /// <summary>
        /// Marks each entry enabled only while its profile exists in the matching source. Entries
        /// of an unknown type keep their old value.
        /// </summary>
        private void UpdateApplyActionItemEnable()
        {
            var SendLogActionList = ActionInfoList.Where(n => n.Type.Value == ProfileType.SendLog).ToList();
            SendLogActionList.ForEach(n => { n.IsEnable.Value = Config.SectionDeviceLogProfile.Any(m => m.Id == n.Id); });

            var NotificationActionList = ActionInfoList.Where(n => n.Type.Value == ProfileType.Notification).ToList();
            NotificationActionList.ForEach(n => { n.IsEnable.Value = Config.SectionDeviceStatusProfile.Any(m => m.Id == n.Id); });

            var DmsActionList = ActionInfoList.Where(n => n.Type.Value == ProfileType.DeviceMasterSettings).ToList();
            DmsActionList.ForEach(n => { n.IsEnable.Value = MainWindowViewModel.GlobalDmsProfileList.Any(m => m.ProfileId == n.Id); });
        }

        /// <summary>
        /// Fails only when the scenario is active with no profiles. The message joins the action
        /// title and the error text on two lines.
        /// </summary>
        public (bool, string) CheckSetting()
        {
            var result = true;
            var messageText = string.Empty;

            if (IsSet.Value && ActionInfoList.Count == 0)
            {
                result = false;
                messageText = Bralenix.Properties.Resources.Common_ACType_ApplyProfiles_Mess + Environment.NewLine + Bralenix.Properties.Resources.Message_Error_ProfileNotSet;
            }

            return (result, messageText);
        }

        /// <summary>
        /// The double cast goes through object, so a T other than the type the utility returns
        /// throws InvalidCastException.
        /// </summary>
        public T GetSetting<T>()
        {
            return (T) (object) AutoConfigurationSettingsUtil.CreateApplyProfilesScenarioData(IsSet.Value, GetProfiles());
        }
        
        /// <summary>
        /// Each entry maps to an ApplyAction carrying its id, the displayed name in Condition and
        /// its type, in list order.
        /// </summary>
        private List<ApplyAction> GetProfiles()
        {
            var profiles = new List<ApplyAction>();
            ActionInfoList.ToList().ForEach(x =>
            {
                profiles.Add(new ApplyAction()
                {
                    ProfileId = x.Id,
                    ProfileName = x.Condition.Value,
                    ProfileType = x.Type.Value
                });
            });
            return profiles;
        }
    }
}

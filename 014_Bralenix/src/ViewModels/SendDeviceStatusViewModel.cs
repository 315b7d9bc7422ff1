/*
 * Backs the device-status notification settings dialog. It holds an editable list of profile item
 * view models and the network and USB notification periods. Add, edit and delete go through
 * profile dialogs from the window service, and delete asks for confirmation while a device still
 * uses the profile for notification. OK and close both run the close action, but only OK marks the
 * result accepted. GetSetting then returns that flag, the profiles and the updated status object.
 */
using Umbrella.Common.Util;
using Bralenix.Models;
using Bralenix.Models.Settings;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels
{
    public class SendDeviceStatusViewModel : ViewModel
    {
        /// <summary>
        /// Set only by OkCommand, so GetSetting reports false after a plain close.
        /// </summary>
        private bool isAccept;

        #region
        /// <summary>
        /// 選択したプロファイル
        /// </summary>
        public ReactiveProperty<SendDeviceStatusSettingUserControlViewModel> SelectedProfile { get; }

        /// <summary>
        /// プロファイルの追加ボタンが有効か
        /// </summary>
        public ReactiveProperty<bool> IsAddButtonEnable { get; }

        /// <summary>
        /// プロファイル追加コマンド
        /// </summary>
        public ReactiveCommand AddProfileCommand { get; }

        /// <summary>
        /// プロファイル編集コマンド
        /// </summary>
        public ReactiveCommand<object> EditProfileCommand { get; }

        /// <summary>
        /// プロファイル削除コマンド
        /// </summary>
        public ReactiveCommand<object> DeleteProfileCommand { get; }
        #endregion

        #region
        /// <summary>
        /// ネットワーク機器通知周期
        /// </summary>
        public ReactiveProperty<int> NetworkPeriod { get; }

        /// <summary>
        /// USB接続機器通知周期
        /// </summary>
        public ReactiveProperty<int> UsbPeriod { get; }
        #endregion


        /// <summary>
        /// ウィンドウ表示状態
        /// </summary>
        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>();

        /// <summary>
        /// 通知プロファイル名リスト
        /// </summary>
        public ReactiveCollection<SendDeviceStatusSettingUserControlViewModel> Profiles { get; } = new ReactiveCollection<SendDeviceStatusSettingUserControlViewModel>();
        
        /// <summary>
        /// 送信元メールアドレスの入力が有効か
        /// </summary>
        public ReactiveProperty<bool> IsEmailFromEnable { get; } = new ReactiveProperty<bool>(true);

        /// <summary>
        /// デバイスステータス設定
        /// </summary>
        private ConfigurationSectionDeviceStatus DeviceStatus { get; }

        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();
        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

        public SendDeviceStatusViewModel(IEnumerable<ConfigurationSectionDeviceStatusProfile> profiles, ConfigurationSectionDeviceStatus deviceStatus, IApplicationSettingWindowService service, ObservableCollection<DeviceDataVm> allDeviceList, Func<string, MessageDialogViewModel.MessageType, bool?> showMessage = null, Action closeAction = null)
        {
            WindowService = service;
            // DeviceStatus is the object GetSetting updates and returns, while the two periods are
            // seeded from the argument.
            DeviceStatus = DeepCopyHelper.DeepCopy(deviceStatus);
            NetworkPeriod = new ReactiveProperty<int>(deviceStatus.NetworkPeriod);
            UsbPeriod = new ReactiveProperty<int>(deviceStatus.UsbPeriod);
            // Each item gets the IsEmailFromEnable value, which is true at this point.
            profiles.Select(p => new SendDeviceStatusSettingUserControlViewModel(p, service, IsEmailFromEnable.Value)).ToList()
                .ForEach(p => Profiles.Add(p));

            // Null when there are no profiles, which also keeps edit and delete disabled.
            SelectedProfile = new ReactiveProperty<SendDeviceStatusSettingUserControlViewModel>(Profiles.FirstOrDefault());

            // Caps adding at 255 profiles. With 254 the button is on, and after the 255th is added
            // the check fails and turns it off. Every collection change rechecks it, so a delete
            // turns it back on.
            IsAddButtonEnable = new ReactiveProperty<bool>(Profiles.Count < 255);
            Profiles.ToCollectionChanged().Subscribe(x => IsAddButtonEnable.Value = Profiles.Count < 255);
            AddProfileCommand = IsAddButtonEnable.ToReactiveCommand();
            AddProfileCommand.Subscribe(_ =>
            {
                var settingName = new ProfileInfoNameCreator(Profiles.Select(p => p.ProfileName.Value).ToList());

                var newProfile = new ConfigurationSectionDeviceStatusProfile();
                newProfile.CheckAndSet(p => p.Name, settingName.Create(1));
                // The cast throws InvalidCastException for any other
                // IApplicationSettingWindowService implementation. Item1 tells whether the dialog
                // was accepted, and Item2 carries the resulting profile.
                var result = ((ApplicationSettingWindowService)WindowService).ShowDeviceStatusEmailProfile(newProfile, Profiles.Select(n => n.ProfileName.Value).ToList(), IsEmailFromEnable.Value);
                if (result.Item1)
                {
                    var viewmodel = new SendDeviceStatusSettingUserControlViewModel(result.Item2, service, IsEmailFromEnable.Value);
                    Profiles.Add(viewmodel);
                    // The new item becomes the selection, which also enables edit and delete.
                    SelectedProfile.Value = viewmodel;
                }
            });
            var selected = SelectedProfile.Select(x => x != null);
            EditProfileCommand = selected.ToReactiveCommand();
            // The edit command passes its parameter straight through, and
            // ShowDeviceStatusProfileSetting accepts it only as a non-negative int index.
            EditProfileCommand.Subscribe(ShowDeviceStatusProfileSetting);

            DeleteProfileCommand = selected.ToReactiveCommand();
            DeleteProfileCommand.Subscribe(x =>
            {
                // Delete expects the item view model as its parameter, and any other value does
                // nothing.
                if (x is SendDeviceStatusSettingUserControlViewModel vm)
                {
                    bool usedforNotification;
                    // The devices' profile lists are read under the shared read lock of the main
                    // device list.
                    using (MainWindowViewModel.DeviceListLock.Read())
                    {
                        usedforNotification = allDeviceList.SelectMany(n => n.NotificationProfiles).Contains(vm.GetSetting().Item2.Id);
                    }
                    if (usedforNotification)
                    {
                        // With no showMessage callback the result is null, so a profile still used
                        // for notification is never removed.
                        var result = showMessage?.Invoke(Resources.Message_Error_DeleteProfile, MessageDialogViewModel.MessageType.Warning);
                        if (result != true) { return; }
                    }

                    Profiles.Remove(vm);
                }
            });

            CloseCommand.Subscribe(() => { closeAction?.Invoke(); });
            OkCommand.Subscribe(() =>
            {
                // Only this path marks the dialog accepted, and CloseCommand closes without it.
                this.isAccept = true;
                closeAction?.Invoke();
            });
        }

        /// <summary>
        /// デバイスステータスプロファイルの編集
        /// </summary>
        public void ShowDeviceStatusProfileSetting(object parameter)
        {
            // Rejects null, non-int and negative parameters. An index at or past Profiles.Count is
            // not checked and makes the indexer throw.
            if (parameter == null || !(parameter is int index) || !(index >= 0)) { return; }

            // The names of every profile except the selected one are handed to the dialog.
            var settingNames = Profiles.Where(n => !n.Equals(SelectedProfile.Value)).Select(n => n.ProfileName.Value).ToList();

            var profile = Profiles[index].GetSetting();
            var result = ((ApplicationSettingWindowService)WindowService).ShowDeviceStatusEmailProfile(profile.Item2, settingNames, IsEmailFromEnable.Value);
            if (result.Item1)
            {
                // The item at the same index is replaced by a new view model, so the selection is
                // reassigned to that new instance.
                Profiles[index] = new SendDeviceStatusSettingUserControlViewModel(result.Item2, WindowService, IsEmailFromEnable.Value);
                SelectedProfile.Value = Profiles[index];
            }
        }

        /// <summary>
        /// 変更を確定しずらい設定の確認
        /// </summary>
        public List<(string, string, string)> CheckSetting()
        {
            var errors = new List<(string, string, string)>();

            if (IsEmailFromEnable.Value)
            {
                foreach (var profile in Profiles)
                {
                    // Stops at the first invalid sender address, so at most one error is returned.
                    // The list is empty when sender input is disabled or every address passes.
                    if (!profile.CheckEmailFrom())
                    {
                        (string tabName, string label) = (Resources.ApplicationSettingsDlg_TabItem_Notification, Resources.Common_Label_From_Mess);
                        errors.Add((tabName, label, Resources.Message_Error_InvalidAddress));
                        break;
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// OAuthでメールアドレス認証をする場合はFromをクリアする
        /// UIよりGetSetting()を呼び出した方が良い
        /// </summary>
        public void IfSaveWithOAuthSelectClearEmailFrom()
        {
            // OAuthが保存される場合 From を初期化
            if (!IsEmailFromEnable.Value)
            {
                // Clears the sender address of every profile, but only while sender input is
                // disabled.
                Profiles.ForEach(p => { p.EmailFrom.Value = string.Empty; });
            }
        }

        public (bool, IEnumerable<ConfigurationSectionDeviceStatusProfile> profile, ConfigurationSectionDeviceStatus status) GetSetting()
        {
            // ネットワーク機器通知周期
            DeviceStatus.CheckAndSet(status => status.NetworkPeriod, NetworkPeriod.Value);
            // USB接続機器通知周期
            DeviceStatus.CheckAndSet(status => status.UsbPeriod, UsbPeriod.Value);

            // Both periods are written into DeviceStatus first, so every call returns it with the
            // current values.
            return (isAccept, GetProfiles(), DeviceStatus);
        }

        /// <summary>
        /// 通知プロファイルの設定を取得する
        /// </summary>
        public IEnumerable<ConfigurationSectionDeviceStatusProfile> GetProfiles()
        {
            // ToList calls each item's GetSetting once here, not again on each enumeration by the
            // caller.
            return Profiles.Select(p => p.GetSetting().Item2).ToList();
        }

        /// <summary>
        /// Assigned first in the constructor, before any command that opens a profile dialog can
        /// use it.
        /// </summary>
        private IApplicationSettingWindowService WindowService { get; }
    }
}

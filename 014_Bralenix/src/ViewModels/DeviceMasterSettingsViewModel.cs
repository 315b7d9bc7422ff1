/*
 * Manages the Device Master Settings profile list. The constructor copies the loaded profiles into
 * ProfileList view models, selects the first one, and wires three commands. Add stays enabled
 * while fewer than 255 profiles exist. Edit and Delete stay enabled while a profile is selected.
 * Add and Edit open the profile dialog through the settings service, passing the names of the
 * other profiles so the dialog can check for duplicates. Delete first checks, under the
 * device-list read lock, whether any device references the profile and, if so, asks for
 * confirmation. GetSettings rebuilds the serialisable profile list from the view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using Reactive.Bindings;
using Umbrella.Common.Data.AutoProvisioning;
using Bralenix.Services;
using Bralenix.Models.Settings;
using Umbrella.Common.Data.DeviceActionScenario;
using System.Windows;
using Bralenix.ViewModels.ContentVMs;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// Device Master Settingsに対応するViewModel
    /// </summary>
    public class DeviceMasterSettingsViewModel : Livet.ViewModel
    {
        private readonly ApplicationSettingWindowService _service;

        public DeviceMasterSettingsViewModel(
            List<DeviceMasterSettingsProfile> dmsProfileList,
            IApplicationSettingWindowService appSettingService,
            ObservableCollection<DeviceDataVm> allDeviceList,
            Func<string, MessageDialogViewModel.MessageType, bool?> showMessage = null!)
        {
            // 手動追加したレコードのみではdmsProfielListはnullになるためその時は返却するのみとする
            if (dmsProfileList is null)
            {
                // After this early return, SelectedProfile, _service and all three commands stay
                // null. Only IsVisible, ProfileList and DmsProfileList are initialised.
                return;
            }

            // This is a direct cast, so any other IApplicationSettingWindowService implementation
            // throws InvalidCastException here.
            _service = (ApplicationSettingWindowService)appSettingService;

            // 255件以上は追加禁止
            AddProfileCommand =
                ProfileList
                .ToCollectionChanged().Select(_ => ProfileList.Count < 255)
                .ToReactiveCommand(initialValue: true);

            // 初期化時使用のリストと順番を登録
            dmsProfileList.ForEach(DmsProfileList.Add);
            // ProfileList is filled after AddProfileCommand is built, so each Add raises a change
            // that re-evaluates the limit. For example, loading 255 profiles leaves the command
            // disabled at count 255, whereas the initialValue of true alone would have left it
            // enabled.
            dmsProfileList.ForEach(p =>
                ProfileList.Add(new DeviceMasterSettingsProfileViewModel(p))
            );

            // FirstOrDefault gives null for an empty list. Because a ReactiveProperty pushes its
            // current value to new subscribers, Edit and Delete then start disabled.
            SelectedProfile = new ReactiveProperty<DeviceMasterSettingsProfileViewModel>(ProfileList.FirstOrDefault());

            // 新規設定
            AddProfileCommand.Subscribe(_ => OpenAddSettingWindow());

            // 選択を設定を編集するボタンの実行可/不可の設定
            EditProfileCommand =
                SelectedProfile
                .Select(n => n is not null)
                .ToReactiveCommand(initialValue: true);

            // 編集
            EditProfileCommand.Subscribe(_ => OpenEditSettingWindow());

            // 選択を設定を削除するボタンの実行可/不可の設定
            DeleteProfileCommand =
                SelectedProfile
                .Select(n => n is not null)
                .ToReactiveCommand(initialValue: true);

            // 削除
            DeleteProfileCommand.Subscribe(_ => DeleteSetting(allDeviceList,showMessage));

        }

        /// <summary>
        /// 選択中のプロファイル
        /// </summary>
        public ReactiveProperty<DeviceMasterSettingsProfileViewModel> SelectedProfile { get; }
        /// <summary>
        /// 新規追加を実行するViewModel
        /// </summary>
        public ReactiveCommand AddProfileCommand { get; }

        /// <summary>
        /// 設定を編集するボタンの実行可/不可のViewMOdel
        /// </summary>
        public ReactiveCommand EditProfileCommand { get; }

        /// <summary>
        /// 設定を削除するボタンの実行可/不可のViewMOdel
        /// </summary>
        public ReactiveCommand DeleteProfileCommand { get; }

        /// <summary>
        /// XMLから読み込んだプロファイルの本体(XML化用。一覧表作成には使用しない)
        /// </summary>
        private List<DeviceMasterSettingsProfile> DmsProfileList { get; } = new();

        // タブの表示制御
        public ReactiveProperty<Visibility> IsVisible { get; } = new (Visibility.Visible);

        /// <summary>
        /// 画面表示用プロファイルリスト
        /// </summary>
        public ReactiveCollection<DeviceMasterSettingsProfileViewModel> ProfileList { get; } = new();

        /// <summary>
        /// Device Master Settingsリストの設定内容を取得します。
        /// </summary>
        /// <returns>Device Master SettingsリストのList型ViewModel</returns>
        public List<DeviceMasterSettingsProfile> GetSettings()
        {
            // The same list instance is cleared and refilled on every call, so a list returned by
            // an earlier call changes as well.
            DmsProfileList.Clear();

            // Each entry is built from the current view-model values. Frequency, week and start
            // time are converted back from the view model's own representation.
            ProfileList.ToList().ForEach(
                p => DmsProfileList.Add(new DeviceMasterSettingsProfile
                {
                    Active = p.IsActive,
                    DeviceMasterSettingsId = p.DeviceMasterSettingsId,
                    ProfileId = p.Id.Value,
                    Name = p.ProfileName.Value,
                    DevicePassword = p.Password.Value,
                    UpdateToLatestFirmware = p.IsUpdateToLatest.Value,
                    SettingsFile = new ApplyDeviceSettingFile
                    {
                        SettingFile = p.FilePath.Value,
                        EdpkPassword = p.EdpkPassword
                    },
                    ScheduleParameter = new ScheduleParameter
                    {
                        Frequency = p.ToDmsProfileFrequency(),
                        Week = p.ToDmsProfileWeek(),
                        StartTime = p.ToDmsProfileStartTime()
                    }
                }));

            return DmsProfileList;
        }

        /// <summary>
        /// Add Settingsダイアログの呼出しと結果保存を行います。
        /// </summary>
        private void OpenAddSettingWindow()
        {
            // 追加時はデフォルト名でProfileInfoNameCreatorを呼出して
            // 未使用の最小番号を持つ名称候補を作成して追加用ダイアログを呼び出す。
            var infoCreator = new ProfileInfoNameCreator(ProfileList.Select(p => p.ProfileName.Value).ToList())
            {
                DefaultProfileName = "Device Master Settings "
            };

            // The suggested name comes from infoCreator.Create(1). The start time parsed from
            // "13:00" carries the current date. Every existing name is passed so the dialog can
            // reject duplicates.
            var result = _service.ShowDeviceMasterSettingsProfileDialog(
                new DeviceMasterSettingsProfile
                {
                    Name = infoCreator.Create(1),
                    ScheduleParameter = new ScheduleParameter
                    {
                        StartTime = Convert.ToDateTime("13:00")
                    }
                }, ProfileList.Select(p => p.ProfileName.Value).ToList());
            // A cancelled dialog leaves the list and the selection unchanged.
            if (result.isOk)
            {
                var viewmodel = new DeviceMasterSettingsProfileViewModel(result.profile);
                ProfileList.Add(viewmodel);
                // Selecting the new entry makes Edit and Delete available for it straight away.
                SelectedProfile.Value = viewmodel;
            }
        }

        /// <summary>
        /// Edit Settingsダイアログの呼出しと結果保存を行います。
        /// </summary>
        private void OpenEditSettingWindow()
        {
            // 編集時は対象外のリストを作成し、名称の重複チェック用として渡す
            var list = ProfileList
                .Where(p => p.ProfileName.Value != SelectedProfile.Value.ProfileName.Value)
                .Select(p => p.ProfileName.Value).ToList();

            // 重複チェックは各画面で行う
            var result = _service
                .ShowDeviceMasterSettingsProfileDialog(
                    SelectedProfile.Value.GetSettings().profile, list);

            // The list passed above excludes every profile sharing the selected profile's name, so
            // the profile can keep its own name without failing the duplicate check.
            if (result.isOk)
            {
                // The old view model is replaced by a fresh one at the same position rather than
                // being updated in place.
                int index = ProfileList.IndexOf(SelectedProfile.Value);

                // 全置換し再作成
                ProfileList[index] = new DeviceMasterSettingsProfileViewModel(result.profile);
                // The selection is pointed at the new instance, because the previous one is no
                // longer in ProfileList.
                SelectedProfile.Value = ProfileList[index];
            }
        }

        /// <summary>
        /// 設定削除を実行します。設定の消費先があるときは確認ダイアログを出します
        /// 消費者から削除した後に各種メッセージボックス処理後に削除
        /// </summary>
        private void DeleteSetting(ObservableCollection<DeviceDataVm> allDeviceList,
            Func<string, MessageDialogViewModel.MessageType, bool?>? showMessage)
        {

            // 削除対象が消費先にあるかチェックする。
            bool isContain;

            // allDeviceList is read under the shared device-list read lock. The lock is released
            // before any confirmation dialog opens.
            using (MainWindowViewModel.DeviceListLock.Read())
            {
                // 設定が使用中か調べる
                isContain = allDeviceList.Where(n => !string.IsNullOrEmpty(n.DeviceMasterSettingsProfileId.Value))
                   .Select(n => n.DeviceMasterSettingsProfileId.Value).Contains(SelectedProfile.Value!.GetSettings().profile.ProfileId);
            }

            // 使用中の場合は確認するダイアログを表示する
            // メッセージボックスのタイプ Yes/No
            if (isContain)
            {
                // showMessage defaults to null. With no callback, showResult is null and
                // GetValueOrDefault gives false, so a profile still in use is never deleted. Only
                // an explicit true continues.
                bool? showResult = showMessage?.Invoke(Properties.Resources.Message_Error_DeleteProfile,
                            MessageDialogViewModel.MessageType.Warning);
                if (!showResult.GetValueOrDefault())
                {
                    return;
                }
            }

            // This is reached when no device uses the profile, or when the user has confirmed the
            // deletion.
            _ = ProfileList.Remove(SelectedProfile.Value);

        }
    }
}

/*
 * Holds the editable list of certificate update profiles for the settings dialog, wrapping each
 * ManageCertificateProfile in a ManageCertificateProfileViewModel. The constructor copies the
 * incoming profiles into both the raw list and the bound list. It then wires add, edit and delete
 * commands: add and edit open the profile dialog through the settings window service, and delete
 * first checks device assignments. Edits live only in ProfileList until GetSettings converts them
 * back into ManageCertificateProfile objects, so callers read the result by calling GetSettings
 * after the dialog closes.
 */
using Bralenix.Models.Settings;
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
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.DeviceActionScenario;

namespace Bralenix.ViewModels {
    /// <summary>
    /// 管理対象端末の証明書更新プロファイル編集ダイアログ表示用ビューモデルクラス
    /// </summary>
    public class ManageCertificateViewModel : ViewModel {

        #region 公開プロパティー

        /// <summary>
        /// 選択されているプロファイル
        /// </summary>
        public ReactiveProperty<ManageCertificateProfileViewModel> SelectedProfile { get; }

        /// <summary>
        /// プロファイル一覧
        /// </summary>
        public ReactiveCollection<ManageCertificateProfileViewModel> ProfileList { get; }
            = new ReactiveCollection<ManageCertificateProfileViewModel>();

        /// <summary>
        /// プロファイル追加コマンド
        /// </summary>
        public ReactiveCommand AddProfileCommand { get; }

        /// <summary>
        /// プロファイル編集コマンド
        /// </summary>
        public ReactiveCommand EditProfileCommand { get; }

        /// <summary>
        /// プロファイル削除コマンド
        /// </summary>
        public ReactiveCommand DeleteProfileCommand { get; }
        #endregion
        #region 非公開プロパティ

        /// <summary>
        /// 削除などで必要になる証明書マスタを管理する
        /// </summary>
        private List<ManageCertificateProfile> McProfileList { get; } = new List<ManageCertificateProfile>();

        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);
        #endregion
        #region 公開メソッド
        public ManageCertificateViewModel(List<ManageCertificateProfile> mcProfileList, IApplicationSettingWindowService appSettingService,
            ObservableCollection<DeviceDataVm> allDeviceList,
            Func<string, MessageDialogViewModel.MessageType, bool?> showMessage = null) {

            // With a null list the constructor returns before anything below runs, so
            // SelectedProfile and all three commands stay null.
            if (mcProfileList is null) { return; }

            // The dialog method is reached through the concrete ApplicationSettingWindowService,
            // so the injected service must be that class; any other implementation makes this cast
            // throw InvalidCastException.
            var service = (ApplicationSettingWindowService)appSettingService;

            #region コマンド実行判定
            // Enabled while fewer than 255 profiles exist, and it starts enabled by default. The
            // check reruns on every collection change, including the initial adds below: with 254
            // profiles, one more Add makes the count 255 and disables the command.
            AddProfileCommand = ProfileList.ToCollectionChanged().Select(a => ProfileList.Count < 255).ToReactiveCommand();
            #endregion
            #region コマンド実行処理

            // McProfileList keeps the incoming models; GetSettings later clears and rebuilds it
            // from ProfileList.
            mcProfileList.ForEach(McProfileList.Add);
            mcProfileList.ForEach(p => ProfileList.Add(new ManageCertificateProfileViewModel(p)));

            // Starts on the first profile, or null when the list is empty, which keeps edit and
            // delete disabled.
            SelectedProfile = new ReactiveProperty<ManageCertificateProfileViewModel>(ProfileList.FirstOrDefault());
            // A new profile starts with 30 days remaining, a 13:00 start time on the current date,
            // and a name built from the names already present using the base text "Manage
            // certificate ". The dialog also receives every existing name.
            AddProfileCommand.Subscribe(_ => {
                // 現在登録済みのプロファイル名リストを作成
                var profileNameService = new ProfileInfoNameCreator(ProfileList.Select(p => p.ProfileName.Value).ToList()) {
                    DefaultProfileName = "Manage certificate "
                };

                var (res, viewModel) = service
                .ShowManageCertificateProfileDialog(new ManageCertificateProfile() {
                    Name = profileNameService.Create(1),
                    DaysRemaining = 30,
                    ScheduleParameter = new ScheduleParameter() {
                        StartTime = Convert.ToDateTime("13:00") }},
                    ProfileList.Select(p => p.ProfileName.Value).ToList());

                // Only a confirmed dialog adds the returned profile, and the new profile becomes
                // the selection.
                if (res) {
                    var p = new ManageCertificateProfileViewModel(viewModel);
                    ProfileList.Add(p);
                    SelectedProfile.Value = p;
                }
            });

            EditProfileCommand = SelectedProfile.Select(n => n != null).ToReactiveCommand();
            EditProfileCommand.Subscribe(_ => {
                // The name list given to the dialog holds every other profile's name; the selected
                // profile's own name is filtered out by value.
                var (res, viewModel) = service
                  .ShowManageCertificateProfileDialog(
                      SelectedProfile.Value.GetSettings().Profile,
                      ProfileList.Where(p => p.ProfileName.Value != SelectedProfile.Value.ProfileName.Value)
                      .Select(p => { return p.ProfileName.Value; }).ToList());

                // The edited profile replaces the old entry at the same index to keep list order.
                // The selection is then reassigned because the replaced element is a new object.
                if (res) {
                    var selectedIndex = ProfileList.IndexOf(SelectedProfile.Value);
                    ProfileList[selectedIndex] = new ManageCertificateProfileViewModel(viewModel);
                    SelectedProfile.Value = ProfileList[selectedIndex];
                }
            });

            DeleteProfileCommand = SelectedProfile.Select(n => n != null).ToReactiveCommand();
            DeleteProfileCommand.Subscribe(_ => {

                // Under the device-list read lock, checks whether any device has this profile's
                // ProfileId as its assigned certificate profile; devices with a null or empty id
                // are skipped.
                bool selectedProfileSettingProfileAllDevice;
                using (MainWindowViewModel.DeviceListLock.Read()) {
                    selectedProfileSettingProfileAllDevice = (allDeviceList.Where(n => !String.IsNullOrEmpty(n.ManageCertificateProfileId.Value))
                        .Select(n => n.ManageCertificateProfileId.Value)).Contains(SelectedProfile.Value.GetSettings().Profile.ProfileId);
                }

                // An assigned profile is removed only when the warning dialog returns true. If no
                // showMessage callback was given, the result is null and the delete is abandoned.
                // Unassigned profiles are removed with no prompt.
                if (selectedProfileSettingProfileAllDevice) {
                    var res = showMessage?.Invoke(Properties.Resources.Message_Error_DeleteProfile, MessageDialogViewModel.MessageType.Warning);
                    if (!res.HasValue || !res.Value) { return; }
                }
                ProfileList.Remove(SelectedProfile.Value);
            });
            #endregion
        }

        /// <summary>
        /// プロファイルデータを取得する
        /// </summary>
        public List<ManageCertificateProfile> GetSettings() {
            // Each call empties McProfileList and refills it in ProfileList order. The same list
            // instance is returned every time, so a previously returned list also shows the new
            // contents.
            McProfileList.Clear();
            ProfileList.ToList().ForEach(
                p => {
                    // Schedule fields are built through the profile view model's ToDmsProfile
                    // conversion methods rather than copied from a stored ScheduleParameter.
                    McProfileList.Add(new ManageCertificateProfile {

                        Active = p.IsActive,
                        ManageCertificateId = p.ManageCertificateId,
                        ProfileId = p.Id.Value,
                        Name = p.ProfileName.Value,
                        DevicePassword = p.DevicePassword.Value,
                        CaCertificateFile = p.CaCertificateFilePath.Value,
                        DeviceCertificateFile = p.DeviceCertificateFilePath.Value,
                        DeviceCertificatePassword = p.DeviceCertificatePassword.Value,
                        DaysRemaining = p.DaysRemaining.Value,

                        ScheduleParameter = new ScheduleParameter {
                            Frequency = p.ToDmsProfileFrequency(),
                            Week = p.ToDmsProfileWeek(),
                            StartTime = p.ToDmsProfileStartTime(),
                        }
                    });
                });
            return McProfileList;
        }
        #endregion
    }
}

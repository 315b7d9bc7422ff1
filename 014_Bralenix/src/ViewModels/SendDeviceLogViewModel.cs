/*
 * Manages the list of device-log profiles in the application settings. Configured profiles become
 * SendLogSettingViewModel items, and commands add, edit or delete them, with adding and editing
 * going through a profile window opened via the window service. Adding is disabled once the list
 * reaches 255 entries, and deleting a profile that a device still uses asks for confirmation
 * first. CheckSetting validates sender addresses, IfSaveWithOAuthSelectClearEmailFrom blanks them
 * when the From field is disabled, and GetProfiles returns the configuration objects.
 */
using Umbrella.Common.Util;
using Bralenix.Models.Settings;
using Bralenix.Properties;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Umbrella.Common.Data.ConfigurationControl;
using IApplicationSettingWindowServiceExt = Bralenix.Services.IApplicationSettingWindowService;

namespace Bralenix.ViewModels
{
    public class SendDeviceLogViewModel : ViewModel
    {
        public ReactiveCollection<SendLogSettingViewModel> Profiles { get; } = new ReactiveCollection<SendLogSettingViewModel>();
        public ReactiveProperty<SendLogSettingViewModel> SelectedProfile { get; }
        public ReactiveProperty<bool> IsAddButtonEnable { get; }
        public ReactiveCommand AddProfileCommand { get; }
        public ReactiveCommand EditProfileCommand { get; }
        public ReactiveCommand<object> DeleteProfileCommand { get; }
        private IApplicationSettingWindowServiceExt WindowService { get; }
        public ReactiveProperty<bool> IsEmailFromEnable { get; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);

        public SendDeviceLogViewModel(ConfigurationControl setting, IApplicationSettingWindowService service, ObservableCollection<ContentVMs.DeviceDataVm> allDeviceList, Func<string,MessageDialogViewModel.MessageType, bool?> showMessage = null)
        {
            WindowService = service;
            // Each item receives the IsEmailFromEnable value as it is at build time, not the
            // property itself.
            setting.SectionDeviceLogProfile.Select(p => new SendLogSettingViewModel(p, service, IsEmailFromEnable.Value)).ToList().ForEach(Profiles.Add);
            SelectedProfile = new ReactiveProperty<SendLogSettingViewModel>(Profiles.FirstOrDefault());
            // The 255-profile limit is checked at construction and re-evaluated on every
            // collection change, and AddProfileCommand follows the result.
            IsAddButtonEnable = new ReactiveProperty<bool>(Profiles.Count < 255);
            Profiles.ToCollectionChanged().Subscribe(x =>
            {
                IsAddButtonEnable.Value = Profiles.Count < 255;
            });

          
            AddProfileCommand = IsAddButtonEnable.ToReactiveCommand();
            AddProfileCommand.Subscribe(x => 
            {
                // A new profile gets a name from ProfileInfoNameCreator based on the existing
                // names with the base "Device Log", plus a default subject and log file name. It
                // joins the list and becomes selected only if the window reports success.
                var info = new ProfileInfoNameCreator(Profiles.Select(p => p.ProfileName.Value).ToList()){DefaultProfileName = "Device Log"};
                var newProfile = new ConfigurationSectionDeviceLogProfile();
                newProfile.CheckAndSet(p => p.Name, info.Create(1));
                newProfile.EmailSubject = "Devices Report";
                newProfile.Logfilename = "machinelog";
                var (result, resultProfile) = ShowEditProfileWindow(newProfile);
                if (result)
                {
                    var profileViewModel = new SendLogSettingViewModel(resultProfile, WindowService, IsEmailFromEnable.Value);
                    Profiles.Add(profileViewModel);
                    SelectedProfile.Value = profileViewModel;
                }
            });

            
            // Edit and delete are enabled only while a profile is selected.
            EditProfileCommand = SelectedProfile.Select(n => n != null).ToReactiveCommand();
            EditProfileCommand.Subscribe(EditProfile);

            DeleteProfileCommand = SelectedProfile.Select(n => n != null).ToReactiveCommand();
            DeleteProfileCommand.Subscribe(x =>
            {
                // The delete parameter comes from the view and must be a SendLogSettingViewModel;
                // null or any other type is ignored.
                if (x == null) return; 
                SendLogSettingViewModel viewModel;
                if ((viewModel = x as SendLogSettingViewModel) == null) return;
                bool exists;
                // The shared device list is read under the main window's read lock while checking
                // whether any device refers to this profile's Id.
                using (MainWindowViewModel.DeviceListLock.Read())
                {
                    exists = allDeviceList.SelectMany(n => n.DeviceLogProfiles).Contains(viewModel.GetSetting().Item2.Id);
                }
                // If the profile is in use, deletion goes on only when the warning dialog returns
                // true. Without a showMessage callback the result is null, so deletion is
                // abandoned.
                if (exists)
                {
                    var result = showMessage?.Invoke(Resources.Message_Error_DeleteProfile, MessageDialogViewModel.MessageType.Warning);
                    if (result != true)
                    {
                        return;
                    }
                }
                // メモリが開放されないのでDisposeしておく
                viewModel.DisposeIObservable();
                Profiles.Remove(viewModel);  
            });
        }

        /// <summary>
        /// Disposes every profile item before disposing this view model.
        /// </summary>
        public void DisposeIObservable()
        {
            Profiles.ForEach(vm => vm.DisposeIObservable());
            Dispose();
        }
        public (bool, ConfigurationSectionDeviceLogProfile) ShowEditProfileWindow(ConfigurationSectionDeviceLogProfile profile)
        {
            // The profile's own name is left out, so the window gets only the other profiles'
            // names. The comparison is case-sensitive and culture-invariant, and duplicates of the
            // name are dropped too.
            var names = Profiles.Where(n => !n.ProfileName.Value.Equals(profile.Name, StringComparison.InvariantCulture)).Select(n => n.ProfileName.Value).ToList();            
            // The service must be the concrete ApplicationSettingWindowService; any other
            // implementation of the interface fails this cast with InvalidCastException.
            return ((ApplicationSettingWindowService)WindowService).ShowDeviceLogProfileWindow(profile, names,IsEmailFromEnable.Value);
        }
        /// <summary>
        /// Relies on SelectedProfile being non-null, which EditProfileCommand's enable state
        /// ensures. On success the old item is disposed and replaced at the same index, then
        /// reselected, so the list position is kept.
        /// </summary>
        public void EditProfile()
        {
            var (result, resultProfile) = ShowEditProfileWindow(SelectedProfile.Value.GetSetting().Item2);
            if (result)
            {
                var selectedIndex = Profiles.IndexOf(SelectedProfile.Value);
                Profiles[selectedIndex].DisposeIObservable();
                Profiles[selectedIndex] = new SendLogSettingViewModel(resultProfile, WindowService, IsEmailFromEnable.Value);
                SelectedProfile.Value = Profiles[selectedIndex];
            }
        }

        public System.Collections.Generic.List<(string, string, string)> CheckSetting()
        {
            var resultList = new System.Collections.Generic.List<(string, string, string)>();
            // Addresses are checked only when the From field is enabled. The first invalid profile
            // adds one error entry and stops the loop, so the result holds at most one entry.
            if (IsEmailFromEnable.Value)
            {
                foreach (var profile in Profiles)
                {
                    if (!profile.CheckEmailFrom())
                    {
                        resultList.Add((Resources.ApplicationSettingsDlg_TabItem_Log,Resources.Common_Label_From_Mess,Resources.Message_Error_InvalidAddress));
                        break;
                    }
                }
            }

            return resultList;
        }

        public void IfSaveWithOAuthSelectClearEmailFrom()
        {
            // When the From field is disabled, every profile's sender address is blanked.
            if (!IsEmailFromEnable.Value)
            {
                Profiles.ForEach(p => p.EmailFrom.Value = string.Empty);
            }
        }

        public System.Collections.Generic.IEnumerable<ConfigurationSectionDeviceLogProfile> GetProfiles()
        {
            // Returns a list built from the second element of each profile's GetSetting result, in
            // list order.
            return Profiles.Select(p => p.GetSetting().Item2).ToList();
        }
    }
}

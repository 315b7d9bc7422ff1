/*
 * Backs the general settings page by building fixed choice lists for language, device
 * communication type and CSV delimiter, and seeding each selection from the configuration passed
 * to the constructor. Preference is obtained once in the constructor and later overwritten by
 * GetSettings with the current selections, so GetSettings should run after editing is finished. In
 * client mode, an unlock command asks for the settings-lock password and, if it matches the first
 * Azure profile's hash, reports false through updateSettingMode. UpdateRefreshSettingDisplay lets
 * a caller replace the displayed refresh intervals with a profile's client values.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Security.Principal;
using System.Windows;
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util.Security;
using static Bralenix.Services.IApplicationSettingWindowService;
using ModeFilter = Umbrella.Common.Data.ConfigurationControl.ModeFilter;

namespace Bralenix.ViewModels
{
    public class GeneralViewModel : ViewModel
    {
        public ReactiveCollection<string> UiLanguageList { get; }
        public ReactiveCollection<string> DeviceCommTypeList { get; }
        public ReactiveCollection<string> CsvDelimiterList { get; }
        public string DateFormatUi { get; }
        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);

        public ReactiveProperty<int> SelectedLanguage { get; }
        public ReactiveProperty<int> SelectedDeviceCommType { get; }
        public ReactiveProperty<int> SelectedCsvDelimiter { get; }
        public ReactiveProperty<bool> AutoRefreshEnable { get; }
        public ReactiveProperty<int> AutoRefreshPeriodNetwork { get; }
        public ReactiveProperty<int> AutoRefreshPeriodUsb { get; }
        public ReactiveProperty<bool> IsClientMode { get; }
        public ReactiveCommand UnlockCommand { get; }

        private ConfigurationSectionPreferences Preference { get; }

        public GeneralViewModel(IApplicationSettingWindowService service, ConfigurationControl setting, Action<bool> updateSettingMode = null)
        {
            // SelectedLanguage stores the UiLanguage enum's integer value and GetSettings casts it
            // back, so an index only names the intended language if this list follows the enum's
            // order.
            UiLanguageList = new ReactiveCollection<string>
            {
                Resources.Common_Language_Dan,
                Resources.Common_Language_Dut,
                Resources.Common_Language_Eng,
                Resources.Common_Language_Fin,
                Resources.Common_Language_Fre,
                Resources.Common_Language_Ger,
                Resources.Common_Language_Ita,
                Resources.Common_Language_Jpn,
                Resources.Common_Language_Nor,
                Resources.Common_Language_Pol,
                Resources.Common_Language_Por,
                Resources.Common_Language_Bra,
                Resources.Common_Language_Rus,
                Resources.Common_Language_Chn,
                Resources.Common_Language_Spa,
                Resources.Common_Language_Swe
            };

            // Order matters here: index 0 means node name and index 1 means IP address, which
            // matches how SelectedDeviceCommType is seeded and how GetSettings reads it.
            DeviceCommTypeList = new ReactiveCollection<string>
            {
                Resources.GeneralUserControl_ComboBox_DeviceCommType_Item_NodeName,
                Resources.GeneralUserControl_ComboBox_DeviceCommType_Item_IpAddr
            };

            // As with languages, the selected index is cast to and from the Delimiter enum, so
            // this order has to follow that enum.
            CsvDelimiterList = new ReactiveCollection<string>
            {
                Resources.GeneralUserControl_ComboBox_CsvDelimiter_Item_Colon,
                Resources.GeneralUserControl_ComboBox_CsvDelimiter_Item_Comma,
                Resources.GeneralUserControl_ComboBox_CsvDelimiter_Item_Equal,
                Resources.GeneralUserControl_ComboBox_CsvDelimiter_Item_Semicolon,
                Resources.GeneralUserControl_ComboBox_CsvDelimiter_Item_Space,
                Resources.GeneralUserControl_ComboBox_CsvDelimiter_Item_Tab
            };
            // Preference is the object that GetSettings fills and returns; DateFormatUi is read
            // once here and written back unchanged, since nothing in this class edits it.
            Preference = DeepCopyHelper.DeepCopy(setting.SectionPreferences);
            DateFormatUi = Preference.DateFormat;

            var settingModeClient = setting.SectionAzureConnect.Mode == ModeFilter.Client;
            IsClientMode = new ReactiveProperty<bool>(settingModeClient);
            // The command can execute only while IsClientMode is true.
            UnlockCommand = IsClientMode.Select(x => x).ToReactiveCommand();
            UnlockCommand.Subscribe(x =>
            {
                // The cast throws InvalidCastException if a different implementation of the
                // service interface is passed in.
                var pswService = (ApplicationSettingWindowService)service;
                var (isAccept, password) = pswService.ShowEnterPasswordDialog(PasswordDialogType.TypeIniFilePassword);
                if (!isAccept)
                {
                    return;
                }

                // First throws InvalidOperationException if SectionAzureProfile is empty, and only
                // the first profile's lock hash is checked.
                var profile = setting.SectionAzureProfile.First();
                var check = PasswordHash.IsIdenticalPasswordHash(password, profile.SettingLockPasswordHash);
                if (!check)
                {
                    pswService.ShowInvalidPasswordErrorDialog();
                    return;
                }

                // Reached only after the dialog was accepted and the hash matched; a cancelled
                // dialog or a wrong password leaves the mode untouched.
                updateSettingMode?.Invoke(false);
            });

            // config value
            SelectedLanguage = new ReactiveProperty<int>((int)Preference.Lang);
            // Inverts the node-name flag into a list index: UseNodename true gives 0 (the node
            // name item) and false gives 1 (the IP address item).
            SelectedDeviceCommType = new ReactiveProperty<int>(!setting.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename ? 1 : 0);
            SelectedCsvDelimiter = new ReactiveProperty<int>((int)Preference.CsvDelimiter);
            AutoRefreshEnable = new ReactiveProperty<bool>(Preference.StatusRefreshEnable);
            AutoRefreshPeriodNetwork = new ReactiveProperty<int>(Preference.StatusRefreshNetworkInterval);
            AutoRefreshPeriodUsb = new ReactiveProperty<int>(Preference.StatusRefreshUsbInterval);
        }

        /// <summary>
        /// Copies the current UI values into Preference and returns it with a flag that is true
        /// when the node-name item is selected; for example, SelectedDeviceCommType 1 returns
        /// (false, Preference). The device communication choice is not stored in Preference, so the
        /// caller must apply the flag itself.
        /// </summary>
        public (bool, ConfigurationSectionPreferences) GetSettings()
        {
            Preference.CheckAndSet(preference => preference.DateFormat, DateFormatUi);
            Preference.CheckAndSet(preference => preference.Lang, (ConfigurationSectionPreferences.UiLanguage)SelectedLanguage.Value);

            Preference.StatusRefreshEnable = AutoRefreshEnable.Value;
            Preference.CheckAndSet(preference => preference.StatusRefreshNetworkInterval, AutoRefreshPeriodNetwork.Value);
            Preference.CheckAndSet(preference => preference.StatusRefreshUsbInterval, AutoRefreshPeriodUsb.Value);
            Preference.CheckAndSet(preference => preference.CsvDelimiter, (ConfigurationSectionPreferences.Delimiter)SelectedCsvDelimiter.Value);
            return (SelectedDeviceCommType.Value == 0, Preference);
        }

        /// <summary>
        /// Only the displayed values change here; they reach the configuration once GetSettings is
        /// called.
        /// </summary>
        public void UpdateRefreshSettingDisplay(ConfigurationSectionAzureProfile profile)
        {
            AutoRefreshPeriodNetwork.Value = profile.ClientNetworkInterval;
            AutoRefreshPeriodUsb.Value = profile.ClientUsbInterval;
        }
    }
}

/*
 * Backs the SNMPv3 settings dialog by editing the copy made by DeepCopyUtil.DeepCopyTo rather than
 * the passed section, and Get hands that copy back. Combo box indices drive the selected hash and
 * privacy protocols. Each protocol change swaps in the password remembered for that protocol, so
 * switching back restores what was typed. The OK command checks the four text properties and
 * invokes the close action only when all of them pass. DisposeIObservable ends the two
 * password-swap subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Livet;
using Reactive.Bindings;
using UmbrellaUIModules.ApplicationSettings.Models;
using UmbrellaUIModules.Common.Models;
using UmbrellaUIModules.Common.Services;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util;
using static Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionSNMP;

namespace UmbrellaUIModules.ApplicationSettings.ViewModels
{
    class Snmpv3SettingsWindowViewModel : ViewModel
    {
        /// <summary>
        /// Working copy that the reactive properties below are created on; Get returns this same
        /// instance.
        /// </summary>
        private ConfigurationSectionSNMP ConfigurationSectionSNMP { get; }

        private IMessageBoxService MessageBoxService { get; }

        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

        public ReactivePropertyForConfiguration<string> UserName { get; }

        public IReadOnlyList<string> Snmpv3HashList { get; }

        public ReactiveProperty<Snmpv3HashType> SelectedSnmpv3Hash { get; }

        /// <summary>
        /// Handle for the subscription that swaps the auth password on hash changes, kept so
        /// DisposeIObservable can end it.
        /// </summary>
        private IDisposable SelectedSnmpv3HashSubject { get; }

        public ReactiveProperty<int> SelectedSnmpv3HashIndex { get; }

        public ReactivePropertyForConfiguration<string> Snmpv3AuthPassword { get; }

        /// <summary>
        /// プロトコルごとにパスワードを保持しプロトコルを変更された時に、今表示しているパスワードの入れ替えを行う。
        /// </summary>
        private Dictionary<Snmpv3HashType, string> AuthPasswordPerProtocol { get; } = new Dictionary<Snmpv3HashType, string>();

        public IReadOnlyList<string> Snmpv3PriProtocolList { get; }

        public ReactiveProperty<Snmpv3PriProtocolType> SelectedSnmpv3PriProtocol { get; }

        private IDisposable SelectedSnmpv3PriProtocolSubject { get; }

        public ReactiveProperty<int> SelectedSnmpv3PriProtocolIndex { get; }

        public ReactivePropertyForConfiguration<string> Snmpv3PriPassword { get; }

        /// <summary>
        /// プロトコルごとにパスワードを保持しプロトコルを変更された時に、今表示しているパスワードの入れ替えを行う。
        /// </summary>
        private Dictionary<Snmpv3PriProtocolType, string> PriPasswordPerProtocol { get; } = new Dictionary<Snmpv3PriProtocolType, string>();

        public ReactivePropertyForConfiguration<string> Snmpv3ContextName { get; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="closeWindowAction">ウィンドウ終了アクション</param>
        /// <param name="messageBoxService">messageBoxService</param>
        /// <param name="configurationSectionSNMP">configurationSectionSNMP</param>
        public Snmpv3SettingsWindowViewModel(Action closeWindowAction, IMessageBoxService messageBoxService, ConfigurationSectionSNMP configurationSectionSNMP)
        {
            ConfigurationSectionSNMP = DeepCopyUtil.DeepCopyTo(configurationSectionSNMP);

            MessageBoxService = messageBoxService;

            UserName = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(ConfigurationSectionSNMP, c => c.Snmpv3UserName, Properties.Resources.MESSAGE_ERROR_USER_NAME, minLength: 1);

            // Every Snmpv3HashType value needs an entry here, or building Snmpv3HashList throws
            // KeyNotFoundException.
            var authNames = new Dictionary<Snmpv3HashType, string>()
            {
                { Snmpv3HashType.Md5, Properties.Resources.SnmpV3SettingsDlg_ComboBoxItem_Md5 },
                { Snmpv3HashType.Sha1, Properties.Resources.SnmpV3SettingsDlg_ComboBoxItem_Sha1 },
                { Snmpv3HashType.Sha256, Properties.Resources.SnmpV3SettingsDlg_ComboBoxItem_Sha256 },
                { Snmpv3HashType.Sha512, Properties.Resources.SnmpV3SettingsDlg_ComboBoxItem_Sha512 },
            };
            // Names follow Enum.GetValues order, ascending by underlying value, and the index
            // property converts a position straight to the enum member with that number, so
            // position 0 selects the member whose value is 0.
            Snmpv3HashList = Enum.GetValues(typeof(Snmpv3HashType)).OfType<Snmpv3HashType>().Select(n => authNames[n]).ToList();

            SelectedSnmpv3Hash = RpForConfigurationSectionBaseHelper.CreateReactiveProperty(ConfigurationSectionSNMP, c => c.Snmpv3Hash);
            // Skip(1) drops the value a ReactiveProperty pushes on subscribe, so only later hash
            // changes replace the shown password; the null check covers changes raised before
            // Snmpv3AuthPassword is assigned further down.
            SelectedSnmpv3HashSubject = SelectedSnmpv3Hash.Skip(1).Subscribe(protocol =>
            {
                if (this.Snmpv3AuthPassword != null)
                    this.Snmpv3AuthPassword.Value = AuthPasswordPerProtocol[protocol];
            });
            // Starts at the numeric value of the stored hash; each later index is converted back
            // and written into SelectedSnmpv3Hash.
            SelectedSnmpv3HashIndex = new ReactiveProperty<int>((int)SelectedSnmpv3Hash.Value);
            SelectedSnmpv3HashIndex.Subscribe(i => SelectedSnmpv3Hash.Value = (Snmpv3HashType)Enum.ToObject(typeof(Snmpv3HashType), i));

            Snmpv3AuthPassword = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(ConfigurationSectionSNMP, c => c.Snmpv3AuthPassword, Properties.Resources.MESSAGE_ERROR_AUTH_PASS);
            // Stores every edit under the currently selected hash, which is what lets a switch
            // back to that hash restore it.
            Snmpv3AuthPassword.Subscribe(str => this.AuthPasswordPerProtocol[this.SelectedSnmpv3Hash.Value] = str);
            // Subscribing above already stored the saved password under the current hash; this
            // loop blanks every entry, that one included, so hashes never saved start empty.
            foreach (var authEnum in Enum.GetValues(typeof(Snmpv3HashType)))
                this.AuthPasswordPerProtocol[(Snmpv3HashType)authEnum] = string.Empty;

            // Puts back the saved password the loop just cleared: with Sha256 saved alongside
            // password "x", Sha256 maps to "x" and the other three hashes to empty.
            this.AuthPasswordPerProtocol[ConfigurationSectionSNMP.Snmpv3Hash] = ConfigurationSectionSNMP.Snmpv3AuthPassword; // プロトコル名の辞書に保存値を追加

            // As with the hash names, each Snmpv3PriProtocolType value needs an entry.
            var privacyNames = new Dictionary<Snmpv3PriProtocolType, string>()
            {
                { Snmpv3PriProtocolType.Des, Properties.Resources.SnmpV3SettingsDlg_ComboBoxItem_Des },
                { Snmpv3PriProtocolType.Aes128 , Properties.Resources.SnmpV3SettingsDlg_ComboBoxItem_Aes128 },
                { Snmpv3PriProtocolType.Aes256 , Properties.Resources.SnmpV3SettingsDlg_ComboBoxItem_Aes256 },
            };
            Snmpv3PriProtocolList = Enum.GetValues(typeof(Snmpv3PriProtocolType)).OfType<Snmpv3PriProtocolType>().Select(n => privacyNames[n]).ToList();

            SelectedSnmpv3PriProtocol = RpForConfigurationSectionBaseHelper.CreateReactiveProperty(ConfigurationSectionSNMP, c => c.Snmpv3PriProtocol);
            // Mirrors the hash swap: after the initial value, a privacy-protocol change shows the
            // privacy password remembered for the new protocol.
            SelectedSnmpv3PriProtocolSubject = SelectedSnmpv3PriProtocol.Skip(1).Subscribe(protocol =>
            {
                if (this.Snmpv3PriPassword != null)
                    this.Snmpv3PriPassword.Value = PriPasswordPerProtocol[protocol];
            });
            SelectedSnmpv3PriProtocolIndex = new ReactiveProperty<int>((int)SelectedSnmpv3PriProtocol.Value);
            SelectedSnmpv3PriProtocolIndex.Subscribe(i => SelectedSnmpv3PriProtocol.Value = (Snmpv3PriProtocolType)Enum.ToObject(typeof(Snmpv3PriProtocolType), i));

            Snmpv3PriPassword = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(ConfigurationSectionSNMP, c => c.Snmpv3PriPassword, Properties.Resources.MESSAGE_ERROR_PRI_PASS);
            Snmpv3PriPassword.Subscribe(str => this.PriPasswordPerProtocol[this.SelectedSnmpv3PriProtocol.Value] = str);
            // This clears the value the subscription just stored, and the next statement restores
            // the saved one, as with the auth passwords.
            foreach (var privacyEnum in Enum.GetValues(typeof(Snmpv3PriProtocolType)))
                this.PriPasswordPerProtocol[(Snmpv3PriProtocolType)privacyEnum] = string.Empty;

            this.PriPasswordPerProtocol[ConfigurationSectionSNMP.Snmpv3PriProtocol] = ConfigurationSectionSNMP.Snmpv3PriPassword; // プロトコル名の辞書に保存値を追加

            Snmpv3ContextName = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(ConfigurationSectionSNMP, c => c.Snmpv3ContextName, Properties.Resources.MESSAGE_ERROR_CONTEXT);

            // OK only validates and closes; reading the result is left to the caller through Get.
            OkCommand.Subscribe( _ =>
            {
                this.CheckAndCloseWindow(closeWindowAction);
            });
        }

        /// <summary>
        /// Ends only the two subscriptions that swap passwords on protocol changes.
        /// </summary>
        public void DisposeIObservable()
        {
            SelectedSnmpv3HashSubject?.Dispose();
            SelectedSnmpv3PriProtocolSubject?.Dispose();
        }

        /// <summary>
        /// Returns the working copy itself, not a new copy, holding whatever the dialog's
        /// properties have written into it.
        /// </summary>
        public ConfigurationSectionSNMP Get()
        {
            return this.ConfigurationSectionSNMP;
        }

        private void CheckAndCloseWindow(Action closeWindowAction)
        {
            // Only these four properties are validated; the protocol selections are not checked.
            string[] filteringPropertyNames = { nameof(this.UserName), nameof(this.Snmpv3AuthPassword), nameof(this.Snmpv3PriPassword), nameof(this.Snmpv3ContextName) };
            // Reflection keeps public properties whose type is built from
            // ReactivePropertyForConfiguration<>, narrows them to the four names, and reads their
            // current instances.
            var rpLstForCheck = this.GetType().GetProperties()
                .Where(p => p.PropertyType.IsGenericType)
                .Where(p => p.PropertyType.GetGenericTypeDefinition() == typeof(ReactivePropertyForConfiguration<>).GetGenericTypeDefinition())
                .Where(p => filteringPropertyNames.Any(f => f == p.Name))
                .Select(p => p.GetValue(this))
                .OfType<ReactivePropertyForConfiguration<string>>()
                .ToList();

            // Stops at the first failing property, shows its message and leaves the window open.
            foreach (ReactivePropertyForConfiguration<string> rp in rpLstForCheck)
            {
                if (rp.ConfigurationHasError)
                {
                    this.ShowErrorMessageBox(rp.ErrorMessage);
                    return;
                }
                // Catches values that pass the error check but are too short; with a MinLength of
                // 1, an empty value fails here.
                if (rp.Value == null || rp.Value.Length < rp.MinLength)
                {
                    this.ShowErrorMessageBox(rp.ErrorMessage);
                    return;
                }
            }
            // Reached only when all four pass; a null action closes nothing.
            closeWindowAction?.Invoke();
        }

        private void ShowErrorMessageBox (string errorMassage)
        {
            // Caution box titled with the application name from MessageManager, with an OK button
            // only.
            MessageBoxService.ShowMessage(
                MessageManager.GetInstance().GetAppliName(),
                errorMassage,
                MessageType.Caution,
                ButtonType.OK
            );
        }
    }
}

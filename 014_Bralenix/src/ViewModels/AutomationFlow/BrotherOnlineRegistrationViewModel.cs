/*
 * Backs the online-registration step of an automation flow: it fills the pin code and proxy fields
 * from a saved scenario, keeps its own visibility in step with settings changes, validates the pin
 * and turns the fields back into scenario data. The constructor calls LoadData before subscribing,
 * so the stored visibility flag is ready when the first settings notification arrives.
 * CheckSetting and GetSetting both read the current Visibility. A hidden step is therefore neither
 * validated nor saved with its entered values, and GetSetting writes a blank, inactive entry
 * instead.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Properties;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;

namespace Bralenix.ViewModels.AutomationFlow
{
    public class BrotherOnlineRegistrationViewModel : ViewModel, IAutomationFlowBase
    {
        /// <summary>
        /// Caller's visibility flag from the last LoadData, kept so that each later settings
        /// notification can combine it with that notification's mode.
        /// </summary>
        private bool _isBorVisibility;
        public IDisposable SettingChange { get; set; }
        public ReactiveProperty<string> PinCode { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<bool> EnableEditProxySetting { get; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> EnableUseProxyServer { get; } = new ReactiveProperty<bool>();

        public ReactiveProperty<string> ServerName { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// 8080 stays in place whenever no scenario is loaded or LoadData returns before reaching
        /// the proxy fields.
        /// </summary>
        public ReactiveProperty<int> Port { get; } = new ReactiveProperty<int>(8080);

        public ReactiveProperty<string> UserName { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<string> Password { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<Visibility> Visibility { get; } = new ReactiveProperty<Visibility>();
        public ReactiveProperty<bool> IsSet { get; } = new ReactiveProperty<bool>(false);

        public BrotherOnlineRegistrationViewModel(DeviceActionScenarioData scenario, bool visibility, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config)
        {
            LoadData(scenario, visibility, config);
            // Each configuration pushed through Af.SettingsSubject recomputes visibility: visible
            // when the stored flag is true or that configuration is in advance mode, collapsed
            // otherwise.
            SettingChange= Af.SettingsSubject.Subscribe(conf =>
            {
                Visibility.Value = (_isBorVisibility || ConfigurationControlHelper.IsAdvanceMode(conf)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            });
        }
        public void LoadData(DeviceActionScenarioData scenario, bool visibility, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config)
        {
            _isBorVisibility = visibility;
            Visibility.Value = (visibility || ConfigurationControlHelper.IsAdvanceMode(config)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            if(scenario != null)
            {
                var parameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                // Active is copied before the null checks, so a scenario whose parameter cannot be
                // read still sets IsSet.
                IsSet.Value = scenario.Active;
                if (parameter?.AutoConfigurationTask == null)
                {
                    return;
                }

                // Without a proxy section nothing of the registration is loaded, not even the pin
                // code, and every field keeps its default.
                if(parameter.AutoConfigurationTask.BrotherOnlineRegistration?.Proxy == null)
                {
                    return;
                }
                
                PinCode.Value = parameter.AutoConfigurationTask.BrotherOnlineRegistration.PinCode;
                EnableEditProxySetting.Value = parameter.AutoConfigurationTask.BrotherOnlineRegistration.EditProxySettings;
                EnableUseProxyServer.Value = parameter.AutoConfigurationTask.BrotherOnlineRegistration.Proxy.Enable;
                ServerName.Value = parameter.AutoConfigurationTask.BrotherOnlineRegistration.Proxy.Server;
                Port.Value = parameter.AutoConfigurationTask.BrotherOnlineRegistration.Proxy.Port;
                UserName.Value = parameter.AutoConfigurationTask.BrotherOnlineRegistration.Proxy.Username;
                Password.Value = parameter.AutoConfigurationTask.BrotherOnlineRegistration.Proxy.Password;
            }
        }

        public (bool, string) CheckSetting()
        {
            // Only a visible, enabled step is checked; a hidden or unset one passes with an empty
            // message.
            if(Visibility.Value == System.Windows.Visibility.Visible && IsSet.Value)
            {
                // The pin must have at least five characters: "1234" fails and "12345" passes, and
                // longer values are not limited here.
                if(string.IsNullOrEmpty(PinCode.Value) || PinCode.Value.Length < 5)
                {
                    return (false, Resources.Common_ACType_BrotherOnlineRegistration_Mess + System.Environment.NewLine + Resources.Message_Error_InvalidPinCode);
                }
            }
            return (true, string.Empty);
        }
        public T GetSetting<T>()
        {
            if(Visibility.Value == System.Windows.Visibility.Visible)
            {
                var proxy = new Umbrella.Common.Data.BrotherOnlineRegistration.ProxySettings
                {
                    Enable = EnableUseProxyServer.Value,
                    Password = Password.Value,
                    Port = Port.Value,
                    Server = ServerName.Value,
                    Username = UserName.Value
                };
              // The cast through object lets the generic method return the concrete result; T must
              // match the helper's return type or the cast throws InvalidCastException.
              return (T)(object)AutoConfigurationSettingsUtil.CreateBrotherOnlineRegistrationScenarioData(IsSet.Value, PinCode.Value, EnableEditProxySetting.Value, proxy);
            }
            // For a hidden step, write an inactive entry with an empty pin, editing off and a
            // default proxy, ignoring whatever the fields hold.
            return (T)(object)AutoConfigurationSettingsUtil.CreateBrotherOnlineRegistrationScenarioData(false, string.Empty, false, new Umbrella.Common.Data.BrotherOnlineRegistration.ProxySettings());
        }
    }
}

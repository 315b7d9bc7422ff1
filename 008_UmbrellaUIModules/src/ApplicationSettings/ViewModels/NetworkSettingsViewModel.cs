/*
 * Edits the network part of the application settings: SNMP (version, v1 community names, timeout,
 * retry count, v3 details) and the proxy. The constructor takes the objects returned by DeepCopyTo
 * on the two sections passed in. It builds its reactive properties from them, and all edits go
 * into those objects. The SnmpVertion selection drives IsEnabledV1 and IsEnabledV3 through
 * SnmpVertionTypeConverter. Those two flags are written back into the SNMP object only when
 * GetSettings is called. GetErrors and CheckSettins report a missing v3 user name.
 */
using Livet;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util;
using UmbrellaUIModules.ApplicationSettings.Models;
using UmbrellaUIModules.Properties;
using UmbrellaUIModules.ApplicationSettings.SettingDialogs.Services;
using UmbrellaUIModules.ViewModels;
using static Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionProxy;
using Reactive.Bindings;

namespace UmbrellaUIModules.ApplicationSettings.ViewModels
{
    public class NetworkSettingsViewModel : ViewModel, ISettingErrorCheck
    {
        public ReactiveProperty<bool> IsEnabledSNMPSetting { get; }

        public ReactiveProperty<SnmpVertionType> SnmpVertion { get; }
        public ReactivePropertyForConfiguration<string> Snmpv1ReadCommunityName { get; }
        public ReactivePropertyForConfiguration<string> Snmpv1WriteCommunityName { get; }
        public ReactivePropertyForConfiguration<int> Timeout_Seconds { get; }
        public ReactivePropertyForConfiguration<int> RetryCount { get; }
        public ReactiveProperty<bool> IsEnabledV1 { get; }
        public ReactiveProperty<bool> IsEnabledV3 { get; }
        public ReactiveCommand EditSnmpv3SettingsCommand { get; }

        public ReactiveProperty<bool> IsUseProxySetting { get; }
        public ReactiveProperty<bool> IsEnabledProxySetting { get; }
        public ReactiveProperty<ProxyMode> ProxyMode { get; }
        public ReactivePropertyForConfiguration<string> ProxyServerName { get; }
        public ReactivePropertyForConfiguration<int> ProxyServerPort { get; }
        public ReactivePropertyForConfiguration<string> ProxyUsername { get; }
        public ReactivePropertyForConfiguration<string> ProxyPassword { get; }

        public NetworkSettingsViewModel(ISnmpV3SettingsWindowService windowService,
            ConfigurationSectionSNMP snmpSettings,
            ConfigurationSectionProxy proxySettings,
            bool isEnabledNetworkSettings = true,
            bool isUseProxySetting = true)
        {
            // SNMP
            IsEnabledSNMPSetting = new(isEnabledNetworkSettings);
            CurrentSnmpSettings = snmpSettings.DeepCopyTo();
            IsEnabledV1 = new(snmpSettings.Snmpv1Enable);
            IsEnabledV3 = new(snmpSettings.Snmpv3Enable);

            // The starting selection is derived from the two stored flags; v1 is checked first.
            // Example: v1 true and v3 false gives EnableV1, and both false gives EnableV3.
            SnmpVertion = new(new SnmpVertionTypeConverter().Convert(snmpSettings.Snmpv1Enable, snmpSettings.Snmpv3Enable));
            // A ReactiveProperty replays its current value on subscribe by default, so this runs
            // once straight away. Stored flags that are both false therefore become (false, true)
            // before any user input.
            SnmpVertion.Subscribe(v =>
            {
                (IsEnabledV1.Value, IsEnabledV3.Value) = new SnmpVertionTypeConverter().Convert(v);
            });

            Snmpv1ReadCommunityName = CurrentSnmpSettings
                .CreateReactiveErrorCheckedProperty(p => p.Snmpv1ReadCommunityName);
            Snmpv1WriteCommunityName = CurrentSnmpSettings
                .CreateReactiveErrorCheckedProperty(p => p.Snmpv1WriteCommunityName);
            Timeout_Seconds = CurrentSnmpSettings.CreateReactiveErrorCheckedProperty(p => p.Timeout);
            RetryCount = CurrentSnmpSettings.CreateReactiveErrorCheckedProperty(p => p.RetryCount);
            // The command can execute only while IsEnabledV3 is true.
            EditSnmpv3SettingsCommand = IsEnabledV3.ToReactiveCommand();
            EditSnmpv3SettingsCommand.Subscribe(_ =>
            {
                // The dialog receives the current working SNMP object itself.
                var result = windowService.ShowDialog(CurrentSnmpSettings);

                if (result.IsSuccess)
                {
                    // On success, every public property value of the dialog's result is copied
                    // onto the existing object rather than replacing it. The properties created
                    // from CurrentSnmpSettings above therefore keep referring to the same
                    // instance.
                    CurrentSnmpSettings.GetType().GetProperties().ToList()
                        .ForEach(p =>
                        {
                            p.SetValue(CurrentSnmpSettings, p.GetValue(result.Value));
                        });
                }
            });


            // Proxy
            IsUseProxySetting = new(isUseProxySetting);
            IsEnabledProxySetting = new(isEnabledNetworkSettings);
            CurrentProxySettings = proxySettings.DeepCopyTo();

            ProxyMode = CurrentProxySettings
                .CreateReactiveProperty(p => p.Mode);
            ProxyServerName = CurrentProxySettings
                .CreateReactiveErrorCheckedProperty(p => p.Server);
            ProxyServerPort = CurrentProxySettings
                .CreateReactiveErrorCheckedProperty(p => p.ServerPort);
            ProxyUsername = CurrentProxySettings
                .CreateReactiveErrorCheckedProperty(p => p.Username);
            ProxyPassword = CurrentProxySettings
                .CreateReactiveErrorCheckedProperty(p => p.Password);
        }

        public (ConfigurationSectionSNMP snmpSettings, ConfigurationSectionProxy proxySettings) GetSettings()
        {
            // The enable flags live only in IsEnabledV1 and IsEnabledV3 until this point. Callers
            // must take the settings through this method to get the current selection.
            CurrentSnmpSettings.Snmpv1Enable = IsEnabledV1.Value;
            CurrentSnmpSettings.Snmpv3Enable = IsEnabledV3.Value;

            return (CurrentSnmpSettings, CurrentProxySettings);
        }

        public IEnumerable<(SettingErrorErrorType errorType, string? message)> CheckSettins()
        {
            // Same checks as GetErrors, with the category and tab name dropped.
            return GetErrors().Select(e => (e.errorType, e.message));
        }

        public IEnumerable<(SettingErrorErrorType errorType, string? settingCategory, string? tabName, string? message)> GetErrors()
        {
            List<(SettingErrorErrorType errorType, string? settingCategory, string? tabName, string? message)> l = new();
            // The check applies only while v3 is enabled, and a null user name counts the same as
            // an empty one. The tuple carries the network tab as category, the v3 dialog title as
            // tab name, and the user label as message.
            if(IsEnabledV3.Value && string.IsNullOrEmpty(CurrentSnmpSettings.Snmpv3UserName))
            {
                l.Add((SettingErrorErrorType.Error, Resources.ApplicationSettingsDlg_TabItem_Network, Resources.SnmpV3SettingsDlg_Title, Resources.SnmpV3SettingsDlg_TextBlock_User));
            }
            return l;
        }

        private ConfigurationSectionSNMP CurrentSnmpSettings { get; set; }
        private ConfigurationSectionProxy CurrentProxySettings { get; }
    }

    /// <summary>
    /// Maps between the two SNMP enable flags and the SnmpVertionType choice shown to the user.
    /// </summary>
    internal class SnmpVertionTypeConverter
    {
        public SnmpVertionType Convert(bool snmpv1Enable, bool snmpv3Enable)
        {
            if (!snmpv1Enable)
            {
                return SnmpVertionType.EnableV3;
            }

            if (!snmpv3Enable)
            {
                return SnmpVertionType.EnableV1;

            }

            return SnmpVertionType.EnableV1andV3;
        }

        public (bool snmpv1Enable, bool snmpv3Enable) Convert(SnmpVertionType type)
        {
            return type switch
            {
                SnmpVertionType.EnableV1 => (true, false),
                SnmpVertionType.EnableV1andV3 => (true, true),
                SnmpVertionType.EnableV3 => (false, true),
                _ => (true, false),
            };
        }
    }
}

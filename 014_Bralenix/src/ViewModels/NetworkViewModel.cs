/*
 * Edits SNMP and proxy settings for an application settings screen, exposing each value as a
 * bindable reactive property seeded from working copies of the configuration sections. The SNMP
 * version choice and the two enable flags stay in step through a subscription, and SNMPv3 details
 * are edited in a separate window reached through the window service. Proxy values are rebuilt
 * into a new section on every change and pushed to the shared settings view model. Edited values
 * reach the working sections only when GetSnmpSetting or GetProxySetting is called.
 */
using Bralenix.Services;
using Reactive.Bindings;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using static Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionProxy;
using UmbrellaUIModules.ApplicationSettings.Models;

namespace Bralenix.ViewModels
{
    public class NetworkViewModel : Livet.ViewModel
    {
        /// <summary>
        /// SNMPv1 or v3
        /// </summary>
        public enum SnmpVertionType
        {
            /// <summary>
            /// SNMPv1
            /// </summary>
            EnableV1 = 0,

            /// <summary>
            /// SNMPv3
            /// </summary>
            EnableV3 = 1,

            /// <summary>
            /// SNMPv1 and v3
            /// </summary>
            EnableV1AndV3 = 2
        }

        private bool _isAccept;

        /// <summary>
        /// アプリケーション設定情報を共有するクラス
        /// </summary>
        public ApplicationSettingsShareViewModel ShareApplicationSettings { get; set; }

        /// <summary>
        /// Mirrors Snmpv1Enable; kept in step with SnmpVertion by the constructor's subscription
        /// and written back by GetSnmpSetting.
        /// </summary>
        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<bool> IsEnabledV1 { get; }

        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<string> Snmpv1ReadCommunityName { get; }

        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<string> Snmpv1WriteCommunityName { get; }

        /// <summary>
        /// Also decides whether EditSnmpv3SettingsCommand can execute, since that command is
        /// created from this property.
        /// </summary>
        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<bool> IsEnabledV3 { get; }

        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<int> Timeout { get; }

        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<int> RetryCount { get; }

        /// <summary>
        /// SNMPv3設定を編集するコマンド
        /// </summary>
        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveCommand EditSnmpv3SettingsCommand { get; }

        /// <summary>
        /// 変更前SNMPv3設定
        /// </summary>
        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<ConfigurationSectionSNMP> Snmpv3Settings { get; set; } = new ReactiveProperty<ConfigurationSectionSNMP>();

        /// <summary>
        /// SNMP設定
        /// </summary>
        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<SnmpVertionType> SnmpVertion { get; }

        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<ProxyMode> ProxyMode { get; }

        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<string> ProxyServerName { get; }

        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<int> ProxyServerPort { get; }

        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<string> ProxyUsername { get; }

        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveProperty<string> ProxyPassword { get; }

        /// <summary>
        /// Working SNMP section that GetSnmpSetting fills from the bound properties and returns;
        /// the same instance is returned on every call.
        /// </summary>
        private ConfigurationSectionSNMP SnmpSetting { get; }

        /// <summary>
        /// Working proxy section that GetProxySetting fills and returns; it is separate from the
        /// sections the constructor's proxy pipeline builds for the shared settings.
        /// </summary>
        private ConfigurationSectionProxy ProxySetting { get; }

        public NetworkViewModel(ConfigurationControl setting, IApplicationSettingWindowService service, ApplicationSettingsShareViewModel shareApplicationSettings)
        {
            // Must be set before the proxy pipeline below is subscribed, because that subscription
            // runs at once during construction and writes to
            // ShareApplicationSettings.SectionProxy.
            ShareApplicationSettings = shareApplicationSettings;
            // Works on the object returned by DeepCopyHelper rather than on setting.SectionSnmp
            // itself.
            SnmpSetting = Models.DeepCopyHelper.DeepCopy(setting.SectionSnmp);

            WindowService = service;

            IsEnabledV1 = new ReactiveProperty<bool>(SnmpSetting.Snmpv1Enable);
            Snmpv1ReadCommunityName = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(SnmpSetting, p => p.Snmpv1ReadCommunityName);
            Snmpv1WriteCommunityName = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(SnmpSetting, p => p.Snmpv1WriteCommunityName);
            IsEnabledV3 = new ReactiveProperty<bool>(SnmpSetting.Snmpv3Enable);
            Timeout = new ReactiveProperty<int>(SnmpSetting.Timeout);
            RetryCount = new ReactiveProperty<int>(SnmpSetting.RetryCount);
            // Starts as the very same instance as SnmpSetting; only an accepted SNMPv3 window
            // replaces it with the object the window returns.
            Snmpv3Settings.Value = SnmpSetting;

            // Executable only while IsEnabledV3 is true; for example, choosing EnableV1 sets
            // IsEnabledV3 to false and disables the edit command.
            EditSnmpv3SettingsCommand = IsEnabledV3.ToReactiveCommand();
            EditSnmpv3SettingsCommand.Subscribe(ShowEditSnmpv3SettingsWindow);

            // Maps the stored flags to a version: both on gives EnableV1AndV3, only v3 gives
            // EnableV3, and v1 only or neither falls through to EnableV1.
            if(IsEnabledV1.Value && IsEnabledV3.Value)
            {
                SnmpVertion = new ReactiveProperty<SnmpVertionType>(SnmpVertionType.EnableV1AndV3);
            }
            else if(!IsEnabledV1.Value && IsEnabledV3.Value)
            {
                SnmpVertion = new ReactiveProperty<SnmpVertionType>(SnmpVertionType.EnableV3);
            }
            else
            {
                SnmpVertion = new ReactiveProperty<SnmpVertionType>(SnmpVertionType.EnableV1);
            }

            // ReactiveProperty replays its current value on subscribe, so this runs immediately
            // and normalizes the flags; with both flags stored false, the EnableV1 choice above
            // sets IsEnabledV1 to true here, and GetSnmpSetting then writes Snmpv1Enable as true.
            SnmpVertion.Subscribe(
                x =>
                {
                    switch(x)
                    {
                        case SnmpVertionType.EnableV1:
                            IsEnabledV1.Value = true;
                            IsEnabledV3.Value = false;
                            break;
                        case SnmpVertionType.EnableV3:
                            IsEnabledV1.Value = false;
                            IsEnabledV3.Value = true;
                            break;
                        case SnmpVertionType.EnableV1AndV3:
                            IsEnabledV1.Value = true;
                            IsEnabledV3.Value = true;
                            break;
                    }
                });

            // Same working-object pattern as the SNMP section; GetProxySetting writes into this
            // object.
            ProxySetting = Models.DeepCopyHelper.DeepCopy(setting.SectionProxy);

            ProxyMode = new ReactiveProperty<ProxyMode>(ProxySetting.Mode);
            ProxyServerName = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(ProxySetting, p => p.Server);
            ProxyServerPort = new ReactiveProperty<int>(ProxySetting.ServerPort);
            ProxyUsername = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(ProxySetting, p => p.Username);
            ProxyPassword = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(ProxySetting, p => p.Password);

            // CombineLatest emits once every source has a value, which the properties supply at
            // subscription, so the shared proxy section is set during construction and again after
            // any of the five values changes.
            ProxyMode.CombineLatest(ProxyServerName, ProxyServerPort, ProxyUsername, ProxyPassword,
                (proxyMode, proxyServerName, proxyServerPort, proxyUsername, proxyPassword) =>
                {
                    // A fresh section per emission, so the shared settings never receive the
                    // ProxySetting instance itself.
                    ConfigurationSectionProxy sectionProxy = new ConfigurationSectionProxy();
                    sectionProxy.Mode = proxyMode;
                    sectionProxy.CheckAndSet(config => config.Server, proxyServerName);
                    sectionProxy.CheckAndSet(config => config.ServerPort, proxyServerPort);
                    sectionProxy.CheckAndSet(config => config.Username, proxyUsername);
                    sectionProxy.CheckAndSet(config => config.Password, proxyPassword);
                    return sectionProxy;
                }).Subscribe(
                sectionProxy =>
                {
                    ShareApplicationSettings.SectionProxy.Value = sectionProxy;
                });
        }

        /// <summary>
        /// SNMPv3設定ウィンドウを表示する。
        /// </summary>
        public void ShowEditSnmpv3SettingsWindow()
        {
            (bool isAccept, ConfigurationSectionSNMP snmpSetting) = WindowService.ShowSnmpv3SettingsWindow(Snmpv3Settings.Value);

            // A cancelled window leaves the previous SNMPv3 settings in place; neither path
            // touches SnmpSetting until GetSnmpSetting copies the values over.
            if(isAccept)
            {
                Snmpv3Settings.Value = snmpSetting;
            }
        }

        /// <summary>
        /// SNMP設定のアクセプトと設定を取得する。
        /// </summary>
        /// <returns>(SNMP設定のアクセプト、SNMP設定)</returns>
        public (bool, ConfigurationSectionSNMP setting) GetSnmpSetting()
        {
            // Copies the bound values into the working section; the properties alone never update
            // SnmpSetting, so this call is what makes edits visible in the result.
            SnmpSetting.CheckAndSet(config => config.Snmpv1ReadCommunityName, Snmpv1ReadCommunityName.Value);
            SnmpSetting.CheckAndSet(config => config.Snmpv1WriteCommunityName, Snmpv1WriteCommunityName.Value);
            SnmpSetting.Snmpv1Enable = IsEnabledV1.Value;
            SnmpSetting.Snmpv3Enable = IsEnabledV3.Value;

            SnmpSetting.CheckAndSet(config => config.Timeout, Timeout.Value);
            SnmpSetting.CheckAndSet(config => config.RetryCount, RetryCount.Value);

            // SNMPv3 fields come from Snmpv3Settings.Value, which is SnmpSetting itself unless the
            // SNMPv3 window was accepted, in which case the accepted values replace the stored
            // ones.
            SnmpSetting.CheckAndSet(config => config.Snmpv3UserName, Snmpv3Settings.Value.Snmpv3UserName);
            SnmpSetting.Snmpv3Hash = Snmpv3Settings.Value.Snmpv3Hash;
            SnmpSetting.Snmpv3PriProtocol = Snmpv3Settings.Value.Snmpv3PriProtocol;
            SnmpSetting.Snmpv3Keytype = Snmpv3Settings.Value.Snmpv3Keytype;
            // Null passwords and keys become empty strings before CheckAndSet; user name and
            // context name are passed as they are.
            SnmpSetting.CheckAndSet(config => config.Snmpv3AuthPassword, Snmpv3Settings.Value.Snmpv3AuthPassword ?? string.Empty);
            SnmpSetting.CheckAndSet(config => config.Snmpv3PriPassword, Snmpv3Settings.Value.Snmpv3PriPassword ?? string.Empty);
            SnmpSetting.CheckAndSet(config => config.Snmpv3AuthKey, Snmpv3Settings.Value.Snmpv3AuthKey ?? string.Empty);
            SnmpSetting.CheckAndSet(config => config.Snmpv3PriKey, Snmpv3Settings.Value.Snmpv3PriKey ?? string.Empty);
            SnmpSetting.CheckAndSet(config => config.Snmpv3ContextName, Snmpv3Settings.Value.Snmpv3ContextName);

            return (_isAccept, SnmpSetting);
        }

        /// <summary>
        /// Proxy設定のアクセプトと設定を取得する。
        /// </summary>
        /// <returns>(Proxy設定のアクセプト、Proxy設定)</returns>
        public (bool, ConfigurationSectionProxy setting) GetProxySetting()
        {
            // Mode is assigned directly while the other four values go through CheckAndSet, as in
            // the constructor's proxy pipeline.
            ProxySetting.Mode = ProxyMode.Value;
            ProxySetting.CheckAndSet(config => config.Server, ProxyServerName.Value);
            ProxySetting.CheckAndSet(config => config.ServerPort, ProxyServerPort.Value);
            ProxySetting.CheckAndSet(config => config.Username, ProxyUsername.Value);
            ProxySetting.CheckAndSet(config => config.Password, ProxyPassword.Value);

            // Returns the same ProxySetting instance each call, so repeated calls overwrite and
            // hand back one object.
            return (_isAccept, ProxySetting);
        }

        private IApplicationSettingWindowService WindowService { get; }
    }
}

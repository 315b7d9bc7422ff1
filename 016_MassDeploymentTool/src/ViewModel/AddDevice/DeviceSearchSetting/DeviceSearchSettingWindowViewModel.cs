/*
 * Wraps a device-discovery-method view model for the search-setting window and forwards settings
 * retrieval, the error check and error listing to it unchanged.
 */
using System.Collections.Generic;
using Umbrella.Common.Data.ConfigurationControl;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.ViewModels;

namespace MassDeploymentTool.ViewModels.AddDevice.DeviceSearchSetting
{
    public sealed class DeviceSearchSettingWindowViewModel : Livet.ViewModel, UmbrellaUIModules.ViewModels.ISettingErrorCheck
    {
        public DeviceDiscoveryMethodViewModel DeviceDiscoveryMethodVM { get; }

        public DeviceSearchSettingWindowViewModel(ConfigurationSectionDeviceTarget sectionDeviceTarget, List<ConfigurationTargetIpRange> sectionDeviceTargetIpRanges, bool isEnabledDeviceSearchSetting = true, int snmpTimeoutSeconds = 3)
        {
            // Forwards the target section, IP ranges, enabled flag and SNMP timeout (default 3
            // seconds), with the last argument fixed to false.
            this.DeviceDiscoveryMethodVM = new DeviceDiscoveryMethodViewModel(sectionDeviceTarget, sectionDeviceTargetIpRanges, isEnabledDeviceSearchSetting, snmpTimeoutSeconds, false);
        }

        public (ConfigurationSectionDeviceTarget, List<ConfigurationTargetIpRange>) GetSettings()
        {
            return DeviceDiscoveryMethodVM.GetSettings();
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an ISettingErrorCheck
        /// reference.
        /// </summary>
        IEnumerable<(SettingErrorErrorType errorType, string message)> ISettingErrorCheck.CheckSettins()
        {
            return DeviceDiscoveryMethodVM.CheckSettins();
        }

        /// <summary>
        /// エラー項目取得
        /// </summary>
        /// <returns>ErrorType, PropertyName, Message1, Message2</returns>
        public IEnumerable<(SettingErrorErrorType errorType, string settingCategory, string tabName, string message)> GetErrors()
        {
            return DeviceDiscoveryMethodVM.GetErrors();
        }
    }
}

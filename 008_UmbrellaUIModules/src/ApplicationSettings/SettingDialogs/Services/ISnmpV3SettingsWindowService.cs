/*
 * Shows a dialog for an SNMP configuration section and returns its outcome as a Result.
 */
using Umbrella.Common.Data.ConfigurationControl;
using UmbrellaUIModules.Models;

namespace UmbrellaUIModules.ApplicationSettings.SettingDialogs.Services;

public interface ISnmpV3SettingsWindowService
{
    Result<ConfigurationSectionSNMP> ShowDialog(ConfigurationSectionSNMP configurationSectionSNMP);
}

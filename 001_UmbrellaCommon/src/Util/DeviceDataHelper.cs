/*
 * Extension predicates and mutators for DeviceData. They classify a device by ConnectionType,
 * where Azure means edge client or cloud connection and local means anything else, and by
 * RegisterStatus, where either of two delete states counts as deleted. Other helpers reconcile the
 * device's Azure profile ids with configuration. IsExecutableDevice and
 * ClearScheduleProfileInfoForAzureDevice build on these classifications, and CalcFilterMatch runs
 * the shared auto-configuration filter on a one-device list.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;

namespace Umbrella.Common.Util
{
    public static class DeviceDataHelper
    {
        public static bool IsLocalDevice(this DeviceData device)
        {
            return !device.IsAzureDevice();
        }

        public static bool IsAzureDevice(this DeviceData device)
        {
            return device.IsClientDevice() || device.IsCloudConnectionDevice();
        }

        public static bool IsClientDevice(this DeviceData device)
        {
            return device.ConnectionType == ConnectionType.EdgeClient;
        }

        public static bool IsCloudConnectionDevice(this DeviceData device)
        {
            return device.ConnectionType == ConnectionType.CloudConnection;
        }

        public static bool IsDeleteDevice(this DeviceData dev)
        {
            return dev.IsMasterDeleteDevice() || dev.IsClientCloudConnectionDeleteDevice();
        }

        public static bool IsMasterDeleteDevice(this DeviceData dev)
        {
            return dev.RegisterStatus == RegisterStatus.MasterDelete;
        }

        public static bool IsClientCloudConnectionDeleteDevice(this DeviceData dev)
        {
            return dev.RegisterStatus ==
                   RegisterStatus.ClientCloudConnectionDelete;
        }

        public static bool IsExecutableDevice(this DeviceData dev, bool isMasterMode)
        {
            // False only when the device is in a delete state and master mode is on; outside
            // master mode, deleted devices still count as executable.
            return !(dev.IsDeleteDevice() & isMasterMode);
        }

        public static bool IsProfileExistDevice(this DeviceData dev, ConfigurationControl config)
        {
            // True when at least one of the device's Azure profile ids appears among the
            // configured profile ids; an empty list on either side gives false.
            return dev.AzureProfiles.Intersect(config.SectionAzureProfile.Select(p => p.ProfileId)).Any();
        }

        public static void ClearScheduleProfileInfoForAzureDevice(this DeviceData dev)
        {
            // Local devices keep their profile settings untouched.
            if (!dev.IsAzureDevice())
                return;
            // Each list is cleared together with its string form so the two stay consistent, and
            // DeviceLogId is reset to 0.
            dev.NotificationProfiles.Clear();
            dev.NotificationProfilesString = string.Empty;
            dev.DeviceLogProfiles.Clear();
            dev.DeviceLogProfilesString = string.Empty;
            dev.DeviceLogId = 0;
            dev.DeviceMasterSettingsProfileId = string.Empty;
            dev.DeviceMasterSettingsProfileString = string.Empty;
            dev.ManageCertificateProfileId = string.Empty;
            dev.ManageCertificateProfileString = string.Empty;
        }

        public static void UpdateAzureProfileName(this DeviceData dev,
            List<ConfigurationSectionAzureProfile> azureProfiles)
        {
            var profileNames = new List<string>();
            // Names follow the order of the device's ids, and ids with no configured match are
            // skipped: ids a, b, c where only a and c are configured give "NameA,NameC". With no
            // matches at all, AzureProfile becomes an empty string.
            dev.AzureProfiles.ForEach(a =>
            {
                var profile = azureProfiles.FirstOrDefault(p => p.ProfileId == a);
                if (profile != null)
                {
                    profileNames.Add(profile.ProfileName);
                }
            });
            dev.AzureProfile = string.Join(",", profileNames);
        }

        /// <summary>Whether the device matches any of the target device filters (smart filters looked up in the given list).</summary>
        public static bool CalcFilterMatch(DeviceData device, List<Data.DiscoveryAutomation.TargetDeviceFilter> filters, List<ConfigurationSectionSmartFilter> smartFilters = null)
            => AutoConfiguration.AutoConfigurationUtil.GetTargetFilterMatchedDeviceDataList(new List<DeviceData> { device },
                filters ?? new List<Data.DiscoveryAutomation.TargetDeviceFilter>(), smartFilters ?? new List<ConfigurationSectionSmartFilter>()).Any();
    }
}

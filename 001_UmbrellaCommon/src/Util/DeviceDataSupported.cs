/*
 * Capability checks on DeviceData that gate device operations. Each check combines maker,
 * communication or connection type, schema version and per-feature support flags. The methods are
 * independent and read only the device's properties, plus the file extension in
 * IsCryptPjlSupported.
 */
using System;
using System.IO;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Phoenix;

namespace Umbrella.Common.Util
{
    public static class DeviceDataSupported
    {
        public static bool IsFirmwareUpdateSupported(this DeviceData dev)
        {
            return dev.DeviceMaker == DeviceMaker.Brother;
        }

        public static bool IsActivateSolutionsSupport(this DeviceData dev)
        {
            return dev.DeviceMaker == DeviceMaker.Brother &&
                   dev.LightSolutionSupport &&
                   dev.LsActivationModelName != string.Empty &&
                   dev.DeviceValidationId != string.Empty;
        }

        public static bool IsSendCustomUiFileSupport(this DeviceData dev)
        {
            // Custom UI files are sent only to devices that do not use the ODM-type deployment,
            // while the write lock below needs only the custom UI flag.
            return dev.CustomUiSupport && dev.IsSupportOdmTypeDeployment == false;
        }

        public static bool IsCustomUiWriteLockSupport(this DeviceData dev)
        {
            return dev.CustomUiSupport;
        }

        public static bool IsBrotherOnlineRegistrationSupport(this DeviceData dev)
        {
            return dev.DeviceMaker == DeviceMaker.Brother &&
                   dev.BrotherOnlineSupport == true &&
                   dev.CommunicationType == CommunicationType.Network;
        }

        public static bool IsManageCertificateSupport(this DeviceData dev)
        {
            // Requires the maker check, an enabled certificate capability, a non-USB connection
            // and schema version 1 or later, and excludes label models reached through a cloud
            // connection.
            return dev.DeviceMaker == DeviceMaker.Brother &&
                   dev.PhoenixCapability.CertificationInfo == PhoenixCapability.CapabilityStatus.Enabled &&
                   dev.ConnectionType != ConnectionType.Usb &&
                   dev.SchemaVersion >= 1 && !(dev.ModelType == ModelType.Label && dev.ConnectionType == ConnectionType.CloudConnection);
        }

        public static bool IsBackupDeviceSettingsSupportedForCloudConnection(this DeviceData dev)
        {
            return dev.SchemaVersion >= 1;
        }

        public static bool IsRebootDeviceSupported(this DeviceData dev)
        {
            return dev.DeviceMaker == DeviceMaker.Brother;
        }

        public static bool IsResetNetworkSettingsSupported(this DeviceData dev)
        {
            return dev.DeviceMaker == DeviceMaker.Brother &&
                   dev.CommunicationType == CommunicationType.Network;
        }

        public static bool IsPasswordSettingSupported(this DeviceData dev)
        {
            if (dev.DeviceMaker == DeviceMaker.Brother)
            {
                // For the matching maker, USB devices need a schema version above 0, and any other
                // communication type is accepted as is.
                return dev.CommunicationType == CommunicationType.Usb ? dev.SchemaVersion > 0 : true;
            }

            return false;
        }

        public static bool IsCryptPjlSupported(this DeviceData dev, string filePath)
        {
            if (!dev.CryptPjlSupport)
            {
                return false;
            }

            // The expected extension depends on the deployment type and is compared
            // case-insensitively: "job.CPJL" passes for a non-ODM device, while ".fpjl" files pass
            // only for an ODM-type one.
            if (dev.IsSupportOdmTypeDeployment)
            {
                // fpjl
                return Path.GetExtension(filePath).Equals(@".fpjl", StringComparison.OrdinalIgnoreCase);
            }

            // cpjl
            return Path.GetExtension(filePath).Equals(@".cpjl", StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Builds ApplicationOptionalSettings from appSettings, reading SkipVerify and four
 * ApplyEmptyString_ flags through this class's own strict boolean parser. Each flag falls back to
 * false when it is missing, unreadable or not TRUE/FALSE.
 */
using System;
using System.Configuration;

namespace MassDeploymentTool.Models
{
    class ApplicationOptionalSettingsLoader
    {
        public static ApplicationOptionalSettings Load()
        {
            return new ApplicationOptionalSettings()
            {
                DeploySettings = LoadDeploySettings(),
                SendingEmptyStringToDeviceSettings = LoadSendingEmptyStringToDeviceSettings(),
            };
        }

        private static DeploySettings LoadDeploySettings()
        {
            return new DeploySettings()
            {
                SkipVerify = GetBooleanValue("SkipVerify"),
            };
        }

        /// <summary>
        /// Each ApplyEmptyString_ key sets one field of the device settings. A key absent from the
        /// config leaves its field false.
        /// </summary>
        private static Umbrella.PF.Control.Deploy.SendingEmptyStringToDeviceSettings LoadSendingEmptyStringToDeviceSettings()
        {
            return new()
            {
                LanNodeName = GetBooleanValue("ApplyEmptyString_LanNodeName"),
                WLanNodeName = GetBooleanValue("ApplyEmptyString_WlanNodename"),
                Contact = GetBooleanValue("ApplyEmptyString_Contact"),
                Location = GetBooleanValue("ApplyEmptyString_Location"),
            };
        }

        /// <summary>
        /// Accepts only TRUE or FALSE, in any case, with surrounding spaces ignored. " True " gives
        /// true, while "yes", "1" or an empty value give errorDefaultValue. A missing key or any
        /// exception while reading configuration also gives errorDefaultValue.
        /// </summary>
        private static bool GetBooleanValue(string key, bool errorDefaultValue = false)
        {
            try
            {
                var value = ConfigurationManager.AppSettings[key];
                if (value == null)
                {
                    return errorDefaultValue;
                }

                var upperSegment = value.ToUpperInvariant().Trim();
                return upperSegment == "TRUE" ? true
                    : upperSegment == "FALSE" ? false
                    : errorDefaultValue;
            }
            catch
            {
                return errorDefaultValue;
            }
        }
    }
}

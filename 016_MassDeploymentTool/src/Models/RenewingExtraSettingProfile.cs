/*
 * Normalizes four text fields of an extra setting profile: non-empty text is kept, and null or
 * empty text becomes an empty string or null depending on the matching per-field flag.
 */
using System.Runtime.CompilerServices;
using Umbrella.Common.Data.Deploy;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models
{
    class RenewingExtraSettingProfile
    {
        public static void Renew(ExtraSettingProfile extraSetting, SendingEmptyStringToDeviceSettings settings)
        {
            // Example: a Contact of "" becomes null when its flag is false, and an empty string
            // when its flag is true.
            string ConvertNullorEmptyIfNeed(string value, bool doesSendingEmptyString)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }

                if (!doesSendingEmptyString)
                {
                    return null;
                }

                return string.Empty;
            }

            // A null profile is left unchanged, and null settings fall back to a new default
            // settings object.
            if (extraSetting is null)
            {
                return;
            }

            var compatSetting = settings ?? new SendingEmptyStringToDeviceSettings();

            extraSetting.LanNodeName = ConvertNullorEmptyIfNeed(extraSetting.LanNodeName, compatSetting.LanNodeName);
            extraSetting.WlanNodeName = ConvertNullorEmptyIfNeed(extraSetting.WlanNodeName, compatSetting.WLanNodeName);
            extraSetting.Contact = ConvertNullorEmptyIfNeed(extraSetting.Contact, compatSetting.Contact);
            extraSetting.Location = ConvertNullorEmptyIfNeed(extraSetting.Location, compatSetting.Location);
        }
    }
}

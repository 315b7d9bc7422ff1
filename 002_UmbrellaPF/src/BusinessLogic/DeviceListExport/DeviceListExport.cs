/*
 * Business-logic entry points for device list export. Each method forwards its arguments
 * unchanged, in the same order, to the matching static method in the control layer and returns the
 * awaited result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util.OAuth;
using Umbrella.PF.Control.DeviceListExport;

namespace Umbrella.PF.BusinessLogic.DeviceListExport
{
    public class DeviceListExport
    {
        /// <summary>
        /// Runs the full export and returns the control layer's result object; callers that do not
        /// use OAuth can leave useOAuth and oauthUtil at their defaults of false and null.
        /// </summary>
        public async Task<DeviceListExportResult> DoDeviceListExport(ConfigurationSectionDeviceListProfile deviceListProfileConfig, ConfigurationSectionSmtpSettings smtpConfig, ConfigurationSectionDeviceListColumn columnConfig, ConfigurationSectionPreferences preferences, List<DeviceData> deviceDataList, bool useOAuth = false, OAuthUtil oauthUtil = null)
        {
            return await Control.DeviceListExport.DeviceListExport.DeviceListExportControl(deviceListProfileConfig, smtpConfig,columnConfig, preferences,deviceDataList, useOAuth, oauthUtil);
        }
        /// <summary>
        /// Takes the same inputs as the full export plus the emailTo address, and returns only a
        /// status value instead of a full result.
        /// </summary>
        public async Task<DeviceListExportStatus> DoDeviceListExportTestEmail(ConfigurationSectionDeviceListProfile deviceListProfileConfig, ConfigurationSectionSmtpSettings smtpConfig, ConfigurationSectionDeviceListColumn columnConfig, ConfigurationSectionPreferences preferences, List<DeviceData> deviceDataList, string emailTo, bool useOAuth = false, OAuthUtil oauthUtil = null)
        {
            return await Control.DeviceListExport.DeviceListExport.DeviceListExportTestEmail(deviceListProfileConfig, smtpConfig, columnConfig, preferences, deviceDataList , emailTo, useOAuth, oauthUtil);
        }
    }
}

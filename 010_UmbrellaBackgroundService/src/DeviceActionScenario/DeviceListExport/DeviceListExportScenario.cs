/*
 * Runs a device-list export profile, which saves a file and/or sends email, and sends a test email
 * of that export. Both methods read the SMTP, column and preference sections of the configuration
 * and load OAuth data from the database at dbPath. They build an OAuthUtil with a fixed local
 * loopback redirect address. They refresh its tokens before calling the business layer only when
 * email authentication is OAuth. Outcomes are logged, and the business result is returned
 * unchanged.
 */
using System.Collections.Generic;
using Umbrella.Common.Util.OAuth;
using System.Threading.Tasks;
using Umbrella.BackgroundService.OAuth;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Log;
using Umbrella.PF.Control.DeviceListExport;

namespace Umbrella.BackgroundService.DeviceActionScenario.DeviceListExport
{
    public class DeviceListExportScenario
    {
        public async Task<DeviceListExportResult> DeviceListExportAsync(ConfigurationSectionDeviceListProfile deviceListProfileConfig, ConfigurationControl config, List<DeviceData> deviceDataList, string dbPath)
        {
            Logger.Inform(LogCategory.DeviceListExport, "Start DeviceListExport");

            // Get from config.
            var smtpConfig = config.SectionSmtpSettings;
            var columnConfig = config.SectionDeviceListColumn;
            var preferences = config.SectionPreferences;
            var deviceListExport = new Umbrella.PF.BusinessLogic.DeviceListExport.DeviceListExport();

            // OAuth data is loaded and an OAuthUtil is built on every call, even when email does
            // not use OAuth, because the export call always takes a util.
            OAuthData oauthData = OAuthService.GetOAuthData(dbPath);
            string clientId = OAuthService.GetClientId(oauthData.AuthenticationType);
            var oauthUtil = new OAuthUtil(oauthData, config.SectionProxy, clientId, "http://localhost:55850/");
            // Tokens are refreshed only when this profile sends email and the server uses OAuth.
            // The refreshed util replaces the one built above.
            if (deviceListProfileConfig.OutputEmail && config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth)
            {
                oauthUtil = await OAuthService.RefreshTokensAsync(dbPath, oauthUtil).ConfigureAwait(false);
            }

            // The boolean tells the export whether to authenticate email with OAuth.
            var deviceListExportResult = await deviceListExport.DoDeviceListExport(deviceListProfileConfig, smtpConfig, columnConfig, preferences, deviceDataList,
                config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth, oauthUtil).ConfigureAwait(false);

            // A Canceled status logs nothing. Every status other than Success or Canceled is
            // logged as Failure.
            switch (deviceListExportResult.FileSaveResult)
            {
                case DeviceListExportStatus.Success:
                    Logger.Inform(LogCategory.DeviceListExport,"File Save Result : Success");
                    break;
                case DeviceListExportStatus.Canceled:
                    break;
                default:
                    Logger.Inform(LogCategory.DeviceListExport, "File Save Result : Failure");
                    break;
            }

            // EmailResult is a tuple, and only its first item, the status, is checked here.
            switch (deviceListExportResult.EmailResult.Item1)
            {
                case DeviceListExportStatus.Success:
                    Logger.Inform(LogCategory.DeviceListExport, "Email Result : Success");
                    break;
                case DeviceListExportStatus.Canceled:
                    break;
                default:
                    Logger.Inform(LogCategory.DeviceListExport, "Email Result : Failure");
                    break;
            }

            Logger.Inform(LogCategory.DeviceListExport, "End DeviceListExport");
            
            return deviceListExportResult;
        }

        /// <summary>
        /// Because a test always sends email, the token refresh depends only on the server's
        /// authentication method and not on the profile's OutputEmail flag.
        /// </summary>
        public static async Task<DeviceListExportStatus> DeviceListExportTestEmailAsync(ConfigurationSectionDeviceListProfile deviceListProfileConfig, ConfigurationControl config, List<DeviceData> deviceDataList, string emailTo, string dbPath)
        {
            Logger.Inform(LogCategory.DeviceListExport, "Start DeviceListExport EmailTest");

            // Get from config.
            var smtpConfig = config.SectionSmtpSettings;
            var columnConfig = config.SectionDeviceListColumn;
            var preferences = config.SectionPreferences;
            var deviceListExport = new Umbrella.PF.BusinessLogic.DeviceListExport.DeviceListExport();

            OAuthData oauthData = OAuthService.GetOAuthData(dbPath);
            string clientId = OAuthService.GetClientId(oauthData.AuthenticationType);
            var oauthUtil = new OAuthUtil(oauthData, config.SectionProxy, clientId, "http://localhost:55850/");
            if (config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth)
            {
                oauthUtil = await OAuthService.RefreshTokensAsync(dbPath, oauthUtil).ConfigureAwait(false);
            }

            var result = await deviceListExport.DoDeviceListExportTestEmail(deviceListProfileConfig, smtpConfig, columnConfig, preferences, deviceDataList, emailTo,
                config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth, oauthUtil).ConfigureAwait(false);

            // Unlike the export above, a Canceled status is logged here as Failure, because only
            // Success is checked.
            Logger.Inform(LogCategory.DeviceListExport, result == DeviceListExportStatus.Success ? "Result : Success" : "Result : Failure");
            Logger.Inform(LogCategory.DeviceListExport, "End DeviceListExport EmailTest");

            return result;
        }
    }
}

/*
 * Holds two dotted configuration key names: one for the email server method and one for the OAuth
 * refresh interval in days.
 */
namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    public static class ConfigConstantsEmailServerSettings
    {
        public const string EmailServerMethod = "email.server.method";

        public const string OAuthRefreshIntervalDay = "oauth.refresh.interval.day";
    }
}

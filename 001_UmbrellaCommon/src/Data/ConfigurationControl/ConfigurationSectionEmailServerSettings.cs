/*
 * Email server section holding the authentication method and an OAuth refresh interval in days,
 * limited to 1 through 180 and defaulting to 3; neither property carries a JSON name attribute.
 */
using System;
using log4net;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [Serializable]
    public class ConfigurationSectionEmailServerSettings : ConfigurationSectionBase
    {
        [SectionKey("email.server.method", true)]
        public EmailServerAuthenticationMethod AuthenticationMethod { get; set; }

        [SectionKey("oauth.refresh.interval.day", true)]
        [ValidationValue(1, 180)]
        public int OAuthRefreshIntervalDay { get; set; } = 3;
    }
}

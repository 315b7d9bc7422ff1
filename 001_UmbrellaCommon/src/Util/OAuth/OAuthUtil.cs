using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.OAuth;

namespace Umbrella.Common.Util.OAuth
{
    /// <summary>
    /// A signed-in account's OAuth record together with the provider that refreshes its tokens
    /// and sends its mail (the service's mail jobs hand it on).
    /// </summary>
    public class OAuthUtil
    {
        public OAuthUtil(OAuthData oAuthData, ConfigurationSectionProxy sectionProxy, string clientId, string redirectUrl = "http://localhost:55850/")
        {
            OAuthData = oAuthData;
            OAuthCapability = new OutlookOAuthCapability(sectionProxy, clientId, redirectUrl);
        }

        public OAuthData OAuthData { get; set; }

        public OAuthCapabilityBase OAuthCapability { get; }
    }
}

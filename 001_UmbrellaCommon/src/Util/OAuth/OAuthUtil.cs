using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.OAuth;

namespace Umbrella.Common.Util.OAuth
{
    /// <summary>
    /// The OAuth account the mail jobs send with: its stored data (tokens) and the provider's
    /// capability that refreshes the tokens and sends mail with them.
    /// </summary>
    public class OAuthUtil
    {
        /// <summary>
        /// Builds the capability of the account's provider; an account of no known provider has none.
        /// </summary>
        public OAuthUtil(OAuthData oAuthData, ConfigurationSectionProxy sectionProxy, string clientId, string redirectUrl = "http://localhost:55850/")
        {
            OAuthData = oAuthData;
            if (oAuthData?.AuthenticationType == AuthenticationType.OutLook)
            {
                OAuthCapability = new OutlookOAuthCapability(sectionProxy, clientId, redirectUrl);
            }
        }

        /// <summary>
        /// The account's data, replaced when its tokens are refreshed.
        /// </summary>
        public OAuthData OAuthData { get; set; }

        /// <summary>
        /// The provider's capability, or null.
        /// </summary>
        public OAuthCapabilityBase OAuthCapability { get; }
    }
}

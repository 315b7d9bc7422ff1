/*
 * Loads and refreshes the OAuth tokens that the background service keeps in a database at dbPath.
 * GetOAuthData reads the stored record and decrypts its refresh token, and RefreshTokensAsync
 * later takes a util holding that data and asks its capability for new tokens. The refresh outcome
 * is written back to the same database through OAuthManager, and the data is handed back on the
 * util.
 */
using System;
using Umbrella.Common.Util.OAuth;
using System.Threading.Tasks;
using Umbrella.Common.Data.OAuth;
using Umbrella.DataService.OAuthManager;

namespace Umbrella.BackgroundService.OAuth
{
    public static class OAuthService
    {
        public static string GetClientId(AuthenticationType authenticationType)
        {
            // Every authentication type other than Imprivata falls through the switch, so the
            // caller gets an empty string rather than null.
            var clientId = string.Empty;

            switch (authenticationType)
            {
                case AuthenticationType.Imprivata:
                    clientId = "<imprivata-client-id>";
                    break;
            }

            return clientId;
        }

        /// <summary>
        /// Get information about the OAuth, including refresh/access tokens.
        /// </summary>
        /// <param name="dbPath">Path to DB.</param>
        /// <returns>OAuth data.</returns>
        public static OAuthData GetOAuthData(string dbPath)
        {
            using (var manager = new OAuthManager(dbPath, null))
            {
                var data = manager.GetOAuthData();

                if (data == null)
                {
                    // A missing record becomes a new OAuthData with IsValid false, so callers get
                    // no null from this method.
                    return new OAuthData
                    {
                        IsValid = false,
                    };
                }

                data.TryDecryptRefreshToken();

                return data;
            }
        }

        /// <summary>
        /// Refresh the tokens in an OAuth util.
        /// </summary>
        /// <param name="dbPath">Path to DB.</param>
        /// <param name="oAuthUtil">OAuth to refresh.</param>
        public static async Task<OAuthUtil> RefreshTokensAsync(string dbPath, OAuthUtil oAuthUtil)
        {
            var data = oAuthUtil.OAuthData;

            // Invalid or expired data skips the token request, and the util is returned with its
            // data unchanged.
            if (data.IsValid && !data.IsExpired)
            {
                using (var manager = new OAuthManager(dbPath, null))
                {
                    // Request new tokens
                    var result = await oAuthUtil.OAuthCapability.RefreshTokensAsync(data.RefreshToken).ConfigureAwait(false);

                    if (result.requestTokensResult == RequestTokensResult.Success)
                    {
                        // Update the OAuth info in Umbrella
                        data.AccessToken = result.accessToken;
                        data.RefreshToken = result.refreshToken;
                        // The new refresh token is encrypted before UpdateOAuthData stores it,
                        // matching the decrypt step in GetOAuthData.
                        data.EncryptRefreshToken();
                        data.LastUpdateDate = DateTimeOffset.Now;
                        manager.UpdateOAuthData(data);
                    }
                    else if (result.requestTokensResult == RequestTokensResult.RefreshExpired)
                    {
                        // Storing IsExpired makes later refreshes skip the request through the
                        // IsValid and IsExpired check.
                        data.IsExpired = true;
                        data.LastUpdateDate = DateTimeOffset.Now;
                        manager.UpdateOAuthData(data);
                    }
                    else
                    {
                        // Any other result marks the data invalid only in memory, because nothing
                        // is written here, so a later GetOAuthData call reloads the stored record.
                        data.IsValid = false;
                    }
                }
            }

            oAuthUtil.OAuthData = data;

            return oAuthUtil;
        }
    }
}

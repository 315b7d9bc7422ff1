/*
 * Stores and loads OAuth data in a per-provider file under the local application directory
 * "Common". The file holds JSON encrypted with the Windows data protection API for the current
 * user. Load logs the problem and returns null when the file is missing or cannot be decrypted or
 * read, while Save logs the failure and rethrows it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Log;
using Umbrella.PF.Control.Deploy;

namespace SettingCommand
{
    internal static class OAuthTokenHelper
    {
        public static string GetTokenFilePath(string provider)
        {
            var tokenDir = SettingUtils.GetMyLocalAppDirectory("Common");
            // Lowercasing with the invariant culture maps "Outlook" to "oauth_data_outlook.dat".
            var fileName = $"oauth_data_{provider.ToLowerInvariant()}.dat";
            return Path.Combine(tokenDir, fileName);
        }

        public static OAuthData LoadOAuthDataFromFile(string filePath, LogCategory logCategory)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    Logger.Inform(logCategory, $"Token file not found: {filePath}");
                    return null;
                }

                var encryptedData = File.ReadAllBytes(filePath);
                // The CurrentUser scope means only the Windows account that encrypted the data can
                // decrypt it; any other account gets a CryptographicException, which is caught
                // below.
                var decryptedData = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser);
                var json = Encoding.UTF8.GetString(decryptedData);
                return JsonConvert.DeserializeObject<OAuthData>(json);
            }
            catch (CryptographicException cryptoEx)
            {
                Logger.Error(logCategory, $"Failed to decrypt OAuth token (possibly encrypted by another user): {cryptoEx.Message}");
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(logCategory, $"Failed to load OAuth token: {ex.GetType().Name} - {ex.Message}");
                return null;
            }
        }

        public static void SaveOAuthDataToFile(string filePath, OAuthData oAuthData, LogCategory logCategory)
        {
            try
            {
                var tokenDir = Path.GetDirectoryName(filePath);
                // Path.GetDirectoryName returns null for a root path, and in that case no
                // directory is created.
                if (!Directory.Exists(tokenDir) && tokenDir != null)
                {
                    Directory.CreateDirectory(tokenDir);
                }

                // This changes the caller's object as well as the saved copy.
                oAuthData.LastUpdateDate = DateTimeOffset.UtcNow;

                var json = JsonConvert.SerializeObject(oAuthData, Newtonsoft.Json.Formatting.Indented);
                var jObject = JObject.Parse(json);
                // The protected refresh token is removed from the JSON before encryption, so it is
                // never written to the file.
                jObject.Remove(nameof(OAuthData.ProtectedRefreshToken));
                
                var plainJson = jObject.ToString(Newtonsoft.Json.Formatting.Indented);

                var plainData = Encoding.UTF8.GetBytes(plainJson);
                var encryptedData = ProtectedData.Protect(plainData, null, DataProtectionScope.CurrentUser);

                File.WriteAllBytes(filePath, encryptedData);
                Logger.Inform(logCategory, $"Token saved (encrypted). Account: {oAuthData.AccountName}");
            }
            catch (Exception ex)
            {
                Logger.Error(logCategory, $"Failed to save OAuth token: {ex.GetType().Name} - {ex.Message}");
                // The exception is rethrown after logging, unlike in the load method, so a failed
                // save reaches the caller.
                throw;
            }
        }
    }
}

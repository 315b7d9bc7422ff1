/*
 * Checks whether a string names a supported OAuth provider, by matching it against each enum
 * member's string value.
 */
using System;
using System.Text;
using Umbrella.Common.Deployment;

namespace SettingCommand
{
    public static class OAuthProviders
    {
        private enum OAuthProvider
        {
            [StringValue("Outlook")]
            Outlook
        }

        public static bool IsValidOAuthProviders(string param)
        {
            return ConvertStringToOAuthProvider(param) != null;
        }

        private static OAuthProvider? ConvertStringToOAuthProvider(string param)
        {
            foreach (OAuthProvider item in Enum.GetValues(typeof(OAuthProvider)))
            {
                // == on strings is case-sensitive and ordinal, so "outlook" does not match
                // "Outlook".
                if (param == item.GetString())
                {
                    return item;
                }
            }

            return null;
        }
    }
}

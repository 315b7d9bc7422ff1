/*
 * Attribute carrying a key string, fixed at construction, and an Ext suffix that defaults to
 * "ciphertext".
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    internal class CipherKeyAttribute : Attribute
    {
        public string CryptKey;

        public string Ext = "ciphertext";

        public CipherKeyAttribute(string cryptKey)
        {
            CryptKey = cryptKey;
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace Umbrella.PF.Protocol.Snmp
{
    /// <summary>
    /// SNMPv3 user-based security (RFC 3414, 3826): keys localized from passwords, the message
    /// HMAC, and the keys the privacy ciphers take.
    /// </summary>
    internal static class V3Util
    {
        private static HashAlgorithm Hash(int authProto)
        {
            switch ((SnmpV3AuthMode)authProto)
            {
                case SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_MD5: return MD5.Create();
                case SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_SHA256: return SHA256.Create();
                case SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_SHA384: return SHA384.Create();
                case SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_SHA512: return SHA512.Create();
                default: return SHA1.Create();
            }
        }

        private static HMAC Hmac(int authProto, byte[] key)
        {
            switch ((SnmpV3AuthMode)authProto)
            {
                case SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_MD5: return new HMACMD5(key);
                case SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_SHA256: return new HMACSHA256(key);
                case SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_SHA384: return new HMACSHA384(key);
                case SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_SHA512: return new HMACSHA512(key);
                default: return new HMACSHA1(key);
            }
        }

        private static int KeyLength(int authProto)
        {
            using (var h = Hash(authProto))
            {
                return h.HashSize / 8;
            }
        }

        /// <summary>RFC 3414 A.2: hash of 1 MB of the repeated password, localized with the engine id.</summary>
        private static byte[] LocalizedKey(string password, byte[] engineId, int authProto)
        {
            var pw = Encoding.UTF8.GetBytes(password);
            var buf = new byte[1048576];
            for (var i = 0; i < buf.Length; i++)
            {
                buf[i] = pw[i % pw.Length];
            }

            using (var h = Hash(authProto))
            {
                var ku = h.ComputeHash(buf);
                var kul = new byte[ku.Length * 2 + engineId.Length];
                Buffer.BlockCopy(ku, 0, kul, 0, ku.Length);
                Buffer.BlockCopy(engineId, 0, kul, ku.Length, engineId.Length);
                Buffer.BlockCopy(ku, 0, kul, ku.Length + engineId.Length, ku.Length);
                var key = h.ComputeHash(kul);

                // Ciphers with keys longer than the hash (3DES, AES-192/256) get the key extended
                // by hashing it again and appending the result.
                while (key.Length < 32)
                {
                    var more = h.ComputeHash(key);
                    var longer = new byte[key.Length + more.Length];
                    Buffer.BlockCopy(key, 0, longer, 0, key.Length);
                    Buffer.BlockCopy(more, 0, longer, key.Length, more.Length);
                    key = longer;
                }

                return key;
            }
        }

        /// <summary>
        /// Localizes the auth and privacy passwords with V3AuthEngineId into V3UsmAuthKey and
        /// V3UsmPrivacyKey. Returns 0, or -1 when there is no auth password.
        /// </summary>
        public static int GenerateKeyedHash(SnmpBase snmp)
        {
            if (string.IsNullOrEmpty(snmp.V3AuthPassword))
            {
                return -1;
            }

            var auth = LocalizedKey(snmp.V3AuthPassword, snmp.V3AuthEngineId, snmp.V3AuthProto);
            Array.Clear(snmp.V3UsmAuthKey, 0, snmp.V3UsmAuthKey.Length);
            Buffer.BlockCopy(auth, 0, snmp.V3UsmAuthKey, 0, KeyLength(snmp.V3AuthProto));

            if (!string.IsNullOrEmpty(snmp.V3PrivacyPassword))
            {
                var priv = LocalizedKey(snmp.V3PrivacyPassword, snmp.V3AuthEngineId, snmp.V3AuthProto);
                Array.Clear(snmp.V3UsmPrivacyKey, 0, snmp.V3UsmPrivacyKey.Length);
                Buffer.BlockCopy(priv, 0, snmp.V3UsmPrivacyKey, 0, Math.Min(priv.Length, snmp.V3UsmPrivacyKey.Length));
            }

            return 0;
        }

        /// <summary>Copies the localized privacy (or auth) key into key.</summary>
        public static void UsmGetKey(ref byte[] key, int kind, SnmpBase snmp)
        {
            var src = kind == TaltaVio.Snmp.V3_USM_PRIVACY_KEY ? snmp.V3UsmPrivacyKey : snmp.V3UsmAuthKey;
            Buffer.BlockCopy(src, 0, key, 0, Math.Min(key.Length, src.Length));
        }

        /// <summary>
        /// When msgFlag asks for authentication, puts the HMAC of message (whose auth parameters are
        /// zero) into V3AuthParameters, truncated to that field's length.
        /// </summary>
        public static void GenerateHmac(byte msgFlag, int authProto, byte[] message, SnmpBase snmp)
        {
            if ((msgFlag & 1) == 0)
            {
                return;
            }

            var key = new byte[KeyLength(authProto)];
            Buffer.BlockCopy(snmp.V3UsmAuthKey, 0, key, 0, key.Length);
            using (var hmac = Hmac(authProto, key))
            {
                var digest = hmac.ComputeHash(message);
                Buffer.BlockCopy(digest, 0, snmp.V3AuthParameters, 0, Math.Min(digest.Length, snmp.V3AuthParameters.Length));
            }
        }
    }
}

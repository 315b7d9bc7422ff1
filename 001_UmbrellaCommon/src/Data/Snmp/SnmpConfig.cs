/*
 * Holds the settings for SNMP requests: which versions are enabled, the community strings, the
 * port, the v3 user credentials and engine values, and the bulk, timeout and retry tuning. The two
 * binary-key string properties parse hex text into the matching byte-array fields when set.
 * Callers that assign the string therefore get the bytes filled in, and the arrays stay as 20-byte
 * initial arrays until then.
 */
using System;

namespace Umbrella.Common.Data.Snmp
{
    public class SnmpConfig
    {
        public enum V1v2Priority
        {
            Snmpv1,
            Snmpv2c,
            // used by 002 (device search)
            V1 = Snmpv1
        }

        public enum SnmpV3KeyType
        {
            Password,
            BinaryKey,
            /// <summary>
            /// PASSWORD and Key share values with Password and BinaryKey, so either spelling
            /// selects the same key type.
            /// </summary>
            PASSWORD = Password,
            Key = BinaryKey
        }

        private string _authenticationBinaryKeyString;
        private string _privacyBinaryKeyString;

        public SnmpConfig()
        {
        }

        public bool Snmpv3Enable { get; set; }

        public bool Snmpv1Enable { get; set; } = true;

        public int SnmpVer { get; set; }

        public string WriteCommunity { get; set; } = "internal";

        public string ReadCommunity { get; set; } = "public";

        public int SnmpPort { get; set; } = 161;

        public int V3AuthEngineBoots { get; set; }

        public int V3AuthEngineTime { get; set; }

        public string UserName { get; set; }

        public int V3AuthProto { get; set; }

        public int V3PrivacyProto { get; set; }

        public SnmpV3KeyType KeyType { get; set; }

        public string AuthenticationPassword { get; set; }

        public string PrivacyPassword { get; set; }


        public string AuthenticationBinaryKeyString
        {
            get
            {
                return _authenticationBinaryKeyString;
            }
            set
            {
                // Only 40 or 32 characters are accepted; any other length is ignored and leaves
                // the earlier string and bytes unchanged, while a null value throws on Length.
                if (value.Length != 40 && value.Length != 32)
                {
                    return;
                }
                _authenticationBinaryKeyString = value;
                // Each two hex characters become one byte, so 40 characters fill 20 bytes and 32
                // fill 16; the pair "0a" gives 10.
                AuthenticationBinaryKey = _authenticationBinaryKeyString.Length == 40 ? new byte[20] : new byte[16];
                for (int i = 0; i < _authenticationBinaryKeyString.Length / 2; i++)
                {
                    string hex = _authenticationBinaryKeyString.Substring(i * 2, 2);
                    // A non-hex pair throws here, after the string field has already been
                    // replaced.
                    AuthenticationBinaryKey[i] = (byte)Convert.ToInt32(hex, 16);
                }
            }
        }

        public string PrivacyBinaryKeyString
        {
            get
            {
                return _privacyBinaryKeyString;
            }
            set
            {
                // Same length rule and parsing as the authentication key setter.
                if (value.Length != 40 && value.Length != 32)
                {
                    return;
                }
                _privacyBinaryKeyString = value;
                PrivacyBinaryKey = _privacyBinaryKeyString.Length == 40 ? new byte[20] : new byte[16];
                for (int i = 0; i < _privacyBinaryKeyString.Length / 2; i++)
                {
                    string hex = _privacyBinaryKeyString.Substring(i * 2, 2);
                    PrivacyBinaryKey[i] = (byte)Convert.ToInt32(hex, 16);
                }
            }
        }

        public string ContextName { get; set; }

        public byte[] EngineId { get; set; } = new byte[12];

        /// <summary>
        /// The string setter replaces this array, while assigning the array directly leaves the
        /// string property as it was.
        /// </summary>
        public byte[] AuthenticationBinaryKey = new byte[20];

        public byte[] PrivacyBinaryKey = new byte[20];

        public int NonRepeaters { get; set; }

        public bool UseBulk { get; set; } = true;

        public int MaxRepetitions { get; set; } = 10;

        public int Timeout { get; set; } = 3000;

        public int Retransmits { get; set; } = 3;

        public V1v2Priority V1v2priority { get; set; } = V1v2Priority.Snmpv2c;
    }
}

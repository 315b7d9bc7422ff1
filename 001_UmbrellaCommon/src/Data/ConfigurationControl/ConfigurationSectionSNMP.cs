using System;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;
using Umbrella.Common.Data.Snmp;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     The [SNMP] section: which SNMP versions are used to reach devices, and how.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionSNMP : ConfigurationSectionBase
    {
        /// <summary>
        /// The EnumKeyValInfo text is the value written to the file. The member order is also a
        /// contract: ConvertToSnmpConfig casts to int for V3AuthProto (Md5=0, Sha1=1, Sha256=2,
        /// Sha512=3). Reordering or inserting members changes what the protocol layer gets.
        /// </summary>
        public enum Snmpv3HashType
        {
            [EnumKeyValInfo("md5")] Md5,
            [EnumKeyValInfo("sha1")] Sha1,
            [EnumKeyValInfo("sha256")] Sha256,
            [EnumKeyValInfo("sha512")] Sha512
        }

        /// <summary>
        /// Cast to int for V3PrivacyProto (Des=0, Aes128=1, Aes256=2), so the member order must
        /// stay.
        /// </summary>
        public enum Snmpv3PriProtocolType
        {
            [EnumKeyValInfo("des")] Des,
            [EnumKeyValInfo("aes128")] Aes128,
            [EnumKeyValInfo("aes256")] Aes256
        }

        public enum Snmpv3KeyType
        {
            [EnumKeyValInfo("password")] Password,
            [EnumKeyValInfo("binarykey")] BinaryKey
        }

        public enum V1v2cPriorityType
        {
            [EnumKeyValInfo("v1")] Snmpv1,
            [EnumKeyValInfo("v2c")] Snmpv2c
        }

        [SectionKey(ConfigConstantsSNMP.SnmpV1Enable, true)]
        public bool Snmpv1Enable { get; set; } = true;

        /// <summary>
        /// Other classes cannot assign the community names directly. They must be non-empty, up to
        /// 32 characters.
        /// </summary>
        [SectionKey(ConfigConstantsSNMP.SnmpV1ReadCommunityName, true)]
        [ValidationLength(1, 32)]
        public string Snmpv1ReadCommunityName { get; private set; } = "public";

        [SectionKey(ConfigConstantsSNMP.SnmpV1WriteCommunityName, true)]
        [ValidationLength(1, 32)]
        public string Snmpv1WriteCommunityName { get; private set; } = "internal";

        [SectionKey(ConfigConstantsSNMP.SnmpV3Enable, true)]
        public bool Snmpv3Enable { get; set; }

        [SectionKey(ConfigConstantsSNMP.SnmpV3Username, true)]
        [ValidationLength(0, 32)]
        public string Snmpv3UserName { get; set; } = string.Empty;

        [SectionKey(ConfigConstantsSNMP.SnmpV3Hash, true)]
        public Snmpv3HashType Snmpv3Hash { get; set; } = Snmpv3HashType.Sha256;

        [SectionKey(ConfigConstantsSNMP.SnmpV3PriProtocol, true)]
        public Snmpv3PriProtocolType Snmpv3PriProtocol { get; set; } = Snmpv3PriProtocolType.Aes128;

        [SectionKey(ConfigConstantsSNMP.SnmpV3KeyType, true)]
        public Snmpv3KeyType Snmpv3Keytype { get; set; } = Snmpv3KeyType.Password;

        [SectionKey(ConfigConstantsSNMP.SnmpV3AuthPassword)]
        [CipherKey("SNMPV3_PASSWORD_CIPHER_KEY")]
        [ValidationLength(0, 32)]
        public string Snmpv3AuthPassword { get; set; } = string.Empty;

        [SectionKey(ConfigConstantsSNMP.SnmpV3PriPassword)]
        [CipherKey("SNMPV3_PASSWORD_CIPHER_KEY")]
        [ValidationLength(0, 32)]
        public string Snmpv3PriPassword { get; set; } = string.Empty;

        /// <summary>
        /// Binary keys allow up to 40 characters, against 32 for the passwords. All four secrets
        /// use the same cipher key name.
        /// </summary>
        [SectionKey(ConfigConstantsSNMP.SnmpV3AuthKey)]
        [CipherKey("SNMPV3_PASSWORD_CIPHER_KEY")]
        [ValidationLength(0, 40)]
        public string Snmpv3AuthKey { get; set; } = string.Empty;

        [SectionKey(ConfigConstantsSNMP.SnmpV3PriKey)]
        [CipherKey("SNMPV3_PASSWORD_CIPHER_KEY")]
        [ValidationLength(0, 40)]
        public string Snmpv3PriKey { get; set; } = string.Empty;

        [SectionKey(ConfigConstantsSNMP.SnmpV3ContextName, true)]
        [ValidationLength(0, 32)]
        public string Snmpv3ContextName { get; set; } = string.Empty;

        /// <summary>Milliseconds.</summary>
        [SectionKey(ConfigConstantsSNMP.Timeout, true)]
        [ValidationValue(1, 60000)]
        public int Timeout { get; set; } = 3000;

        [SectionKey(ConfigConstantsSNMP.RetryCount, true)]
        [ValidationValue(0, 10)]
        public int RetryCount { get; set; } = 3;

        /// <summary>
        /// The default is v2c.
        /// </summary>
        [SectionKey(ConfigConstantsSNMP.V1v2cPriority)]
        public V1v2cPriorityType Snmpv1v2cPriority { get; set; } = V1v2cPriorityType.Snmpv2c;

        /// <summary>
        ///     The settings in the form the SNMP protocol layer takes.
        /// </summary>
        public SnmpConfig ConvertToSnmpConfig()
        {
            // This uses a fresh SnmpConfig, so fields not written here keep SnmpConfig's own
            // defaults.
            var config = new SnmpConfig();
            ConvertToSnmpConfig(config);
            return config;
        }

        /// <summary>
        ///     Writes the settings into the given SnmpConfig; its other fields are kept.
        /// </summary>
        public void ConvertToSnmpConfig(SnmpConfig config)
        {
            config.Snmpv1Enable = Snmpv1Enable;
            config.Snmpv3Enable = Snmpv3Enable;
            config.ReadCommunity = Snmpv1ReadCommunityName;
            config.WriteCommunity = Snmpv1WriteCommunityName;
            config.UserName = Snmpv3UserName;
            config.V3AuthProto = (int)Snmpv3Hash;
            config.V3PrivacyProto = (int)Snmpv3PriProtocol;
            // This maps by name, not by cast, so the two key-type enums do not need to share an
            // order.
            config.KeyType = Snmpv3Keytype == Snmpv3KeyType.BinaryKey ? SnmpConfig.SnmpV3KeyType.BinaryKey : SnmpConfig.SnmpV3KeyType.Password;
            config.AuthenticationPassword = Snmpv3AuthPassword;
            config.PrivacyPassword = Snmpv3PriPassword;
            config.ContextName = Snmpv3ContextName;
            config.Timeout = Timeout;
            config.Retransmits = RetryCount;
            // This maps by name too, so V1v2cPriorityType's order does not matter.
            config.V1v2priority = Snmpv1v2cPriority == V1v2cPriorityType.Snmpv1 ? SnmpConfig.V1v2Priority.Snmpv1 : SnmpConfig.V1v2Priority.Snmpv2c;
            // In password mode, the binary key strings already in config are left as they were.
            // That matters when an existing config is reused. Null keys become empty strings.
            if (Snmpv3Keytype == Snmpv3KeyType.BinaryKey)
            {
                config.AuthenticationBinaryKeyString = Snmpv3AuthKey ?? string.Empty;
                config.PrivacyBinaryKeyString = Snmpv3PriKey ?? string.Empty;
            }
        }
    }
}

namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// SNMP constant.
    /// </summary>
    public static class ConfigConstantsSNMP
    {
        /// <summary>
        /// SNMPv1 enable
        /// </summary>
        public const string SnmpV1Enable = "snmpv1.enable";

        /// <summary>
        /// Read community name.
        /// </summary>
        public const string SnmpV1ReadCommunityName = "snmpv1.read_community_name";

        /// <summary>
        /// Write community name.
        /// </summary>
        public const string SnmpV1WriteCommunityName = "snmpv1.write_community_name";

        /// <summary>
        /// SNMPv3 enable
        /// </summary>
        public const string SnmpV3Enable = "snmpv3.enable";

        /// <summary>
        /// User name.
        /// </summary>
        public const string SnmpV3Username = "snmpv3.username";

        /// <summary>
        /// Hash.
        /// </summary>
        public const string SnmpV3Hash = "snmpv3.hash";

        /// <summary>
        /// Privacy protocol.
        /// </summary>
        public const string SnmpV3PriProtocol = "snmpv3.pri_protocol";

        /// <summary>
        /// Key type.
        /// </summary>
        public const string SnmpV3KeyType = "snmpv3.keytype";

        /// <summary>
        /// Authentication password phrase.
        /// </summary>
        public const string SnmpV3AuthPassword = "snmpv3.auth_password";

        /// <summary>
        /// Encrypting password phrase.
        /// </summary>
        public const string SnmpV3PriPassword = "snmpv3.pri_password";

        /// <summary>
        /// Authentication key.
        /// </summary>
        public const string SnmpV3AuthKey = "snmpv3.auth_key";

        /// <summary>
        /// Encrypting key.
        /// </summary>
        public const string SnmpV3PriKey = "snmpv3.pri_key";

        /// <summary>
        /// Context name.
        /// </summary>
        public const string SnmpV3ContextName = "snmpv3.contextname";

        /// <summary>
        /// Timeout(msec).
        /// </summary>
        public const string Timeout = "timeout";

        /// <summary>
        /// The number of retries.
        /// </summary>
        public const string RetryCount = "retry_count";

        /// <summary>
        /// SNMPv1/v2c.priority
        /// </summary>
        public const string V1v2cPriority = "v1v2c.priority";
    }
}

namespace Umbrella.PF.Control.LightSolution
{
    /// <summary>
    /// LightSolutionMib
    /// </summary>
    public static class LightSolutionMib
    {
        /// <summary>
        /// SNMP OID node name
        /// </summary>
        public const string OidNodeName = "1.3.6.1.2.1.1.5.0";

        /// <summary>
        /// SNMP OID model name
        /// </summary>
        public const string OidModelName = "1.3.6.1.2.1.25.3.2.1.3.1";

        /// <summary>
        /// SNMP OID serial number
        /// </summary>
        public const string OidSerialNumber = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.1.0";

        /// <summary>
        /// SNMP OID location
        /// </summary>
        public const string OidLocation = "1.3.6.1.2.1.1.6.0";

        /// <summary>
        /// SNMP OID contact
        /// </summary>
        public const string OidContact = "1.3.6.1.2.1.1.4.0";

        /// <summary>
        /// SNMP OID localization charset
        /// </summary>
        public const string OidLocalizationCharset = "1.3.6.1.2.1.43.7.1.1.4.1";

        /// <summary>
        /// SNMP OID ps reset
        /// </summary>
        public const string OidPsReset = "1.3.6.1.4.1.1240.2.3.4.2.3.0";

        /// <summary>
        /// SNMP OID pjl challenge key
        /// </summary>
        public const string OidBrPjlChallengeKey = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.11.0";

        /// <summary>
        /// SNMP OID light solution activation model name
        /// </summary>
        public const string OidBrLsActivationModelName = "1.3.6.1.4.1.2435.2.4.3.2435.5.102.3.0";

        /// <summary>
        /// SNMP OID Switch All Light Solution Status
        /// </summary>
        public const string OidBrSolutionSwitchAllStatus = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.82.4.0";

        /// <summary>
        /// SNMP OID Light Solution Activation Version
        /// </summary>
        public const string OidBrLsActivationVersion = "1.3.6.1.4.1.2435.2.4.3.2435.5.102.1.0";

        /// <summary>
        /// SNMP OID Light Solution Activation Enable
        /// </summary>
        public const string OidBrLsActivationEnable = "1.3.6.1.4.1.2435.2.4.3.2435.5.102.2.0";

        /// <summary>
        /// SNMP OID Device Validation Id
        /// </summary>
        public const string OidBrDeviceValidationId = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.12.0";

        /// <summary>
        /// SNMP OID Switch All Light Solution Capability
        /// </summary>
        public const string OidBrSolutionSwitchAllCapability = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.82.5.0";

        /// <summary>
        /// SNMP OID network informations
        /// </summary>
        public const string OidIfPhysAddress1 = "1.3.6.1.2.1.2.2.1.6.1";

        /// <summary>
        /// SNMP OID network informations
        /// </summary>
        public const string OidIfPhysAddress2 = "1.3.6.1.2.1.2.2.1.6.2";

        /// <summary>
        /// SNMP OID gd status busy
        /// </summary>
        public const string OidGdStatusBusy = "1.3.6.1.4.1.11.2.3.9.1.1.2.14.0";

        /// <summary>
        /// SNMP OID value status not set
        /// </summary>
        public const string OidValueStatusNotSet = "0000000000";

        /// <summary>
        /// SNMP OID brLsActivationEnable true value
        /// </summary>
        public const string OidValueBrLsActivationEnableTrue = "1";

        /// <summary>
        /// SNMP OID ls activation unsupported value
        /// </summary>
        public const string OidValueLsActivationUnsupported = "0";
    }
}

/*
 * Holds the SNMP object identifiers, as dotted-decimal strings, that code in this assembly reads
 * or writes on devices; the class is internal, so it is visible only within the assembly. Each
 * value is a full OID including its instance suffix: those ending in .0 address scalar objects,
 * while those ending in .1 address row 1 of a table. Several values repeat constants kept
 * separately in LightSolutionMib, so an edit here does not carry over there.
 */
namespace Umbrella.PF.Control.Snmp
{
    internal static class Oids
    {
        public const string OidGdStatusBusy = "1.3.6.1.4.1.11.2.3.9.1.1.2.14.0";

        /// <summary>
        /// Both localization OIDs end in .1, the first row of their printer tables, not a scalar .0
        /// instance.
        /// </summary>
        public const string PrtGeneralCurrentLocalization = "1.3.6.1.2.1.43.5.1.1.2.1";

        public const string PrtLocalizationCharacterSet = "1.3.6.1.2.1.43.7.1.1.4.1";

        /// <summary>
        /// PasswordVerify and Password are sibling nodes (.6.0 and .7.0) under one parent prefix.
        /// </summary>
        public const string PasswordVerify = "1.3.6.1.4.1.2435.2.4.3.1240.1.6.0";

        public const string Password = "1.3.6.1.4.1.2435.2.4.3.1240.1.7.0";

        /// <summary>
        /// The DeviceNegotiation values share one prefix: the versions sit under .100.1, and
        /// challenge, confirm and change sit under .100.10.
        /// </summary>
        public const string DeviceNegotiationEncryptVer = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.1.0";

        public const string DeviceNegotiationPasswordChangeVer = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.3.0";

        public const string DeviceNegotiationGetChallenge = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.1.0";

        public const string DeviceNegotiationConfirmPassword = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.2.0";

        public const string DeviceNegotiationChangePassword = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.3.0";

        public const string PsSetDefault = "1.3.6.1.4.1.1240.2.3.4.2.2.0";

        public const string PsReset = "1.3.6.1.4.1.1240.2.3.4.2.3.0";

        public const string BrResetNetwork = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.4.1.4.0";

        public const string BrPjlInfoFirmwareUpdateConfig = "1.3.6.1.4.1.2435.2.4.3.99.3.1.6.1.2";

        /// <summary>
        /// The PsTcpIp values share the prefix ending in .5.2 and differ only in the arc before .0.
        /// </summary>
        public const string PsTcpIpAddress = "1.3.6.1.4.1.1240.2.3.4.5.2.3.0";

        public const string PsTcpIpSubnetMask = "1.3.6.1.4.1.1240.2.3.4.5.2.4.0";

        public const string PsTcpIpGateway = "1.3.6.1.4.1.1240.2.3.4.5.2.5.0";

        public const string PsTcpIpMethod = "1.3.6.1.4.1.1240.2.3.4.5.2.6.0";

        public const string PsTcpIpUpdate = "1.3.6.1.4.1.1240.2.3.4.5.2.12.0";

        public const string SysContact = "1.3.6.1.2.1.1.4.0";

        public const string SysName = "1.3.6.1.2.1.1.5.0";

        public const string SysLocation = "1.3.6.1.2.1.1.6.0";

        public const string PrtGeneralSerialNumber = "1.3.6.1.2.1.43.5.1.1.17.1";

        public const string RemixUiDataVersion = "1.3.6.1.4.1.2435.2.4.3.2435.5.55.2.0";

        public const string RemixUiDataWriteLock = "1.3.6.1.4.1.2435.2.4.3.2435.5.55.3.0";

        /// <summary>
        /// WriteLockOn and WriteLockOff are separate objects next to RemixUiDataWriteLock, not
        /// values written to it.
        /// </summary>
        public const string BrRemixUiDataWriteLockOn = "1.3.6.1.4.1.2435.2.4.3.2435.5.55.4.0";

        public const string BrRemixUiDataWriteLockOff = "1.3.6.1.4.1.2435.2.4.3.2435.5.55.5.0";

        public const string BrPjlChallengeKey = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.11.0";

        public const string BrFirmUpdateSupported = "1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0";

        public const string BrFirmUpdateEnable = "1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0";

        /// <summary>
        /// Oid for Account Lockout status
        /// </summary>
        public const string BraleNixAccountLockStatus = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.4.0";

        public const string BrFirmwareUpdateKeywordCount = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.1.0";

        public const string BrFirmwareUpdateKeyword = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.2.1.2";

        public const string ProxyServerEnabled = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.2.0";

        /// <summary>
        /// Name, port, user name and password differ only in column number (3 to 6) under the same
        /// table entry, and all address row 1.
        /// </summary>
        public const string ProxyServerName = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.3.1";

        public const string ProxyServerPort = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.4.1";

        public const string ProxyServerUserName = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.5.1";

        public const string ProxyServerPassword = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.6.1";

        public const string BrBocLongPin = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.21.0";

        public const string BrMysoraClientStatus = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.33.0";
    }
}

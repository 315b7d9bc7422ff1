/*
 * Groups SNMP settings as strings, even numeric ones such as timeout and retry count: version,
 * v1/v2c priority, v3 user, passwords, hash, Pri protocol and context name.
 */
namespace Umbrella.Common.Deployment
{
    public interface ISnmpSettingOption
    {
        string SnmpVersion { get; set; }
        string Snmpv1v2cPriority { get; set; }
        string Snmpv3UserName { get; set; }
        string Snmpv3AuthPassword { get; set; }
        string Snmpv3PriPassword { get; set; }
        string Snmpv3Hash { get; set; }
        string Snmpv3PriProtocol { get; set; }
        string Snmpv3ContextName { get; set; }
        string SnmpTimeout { get; set; }
        string SnmpRetryCount { get; set; }
    }
}

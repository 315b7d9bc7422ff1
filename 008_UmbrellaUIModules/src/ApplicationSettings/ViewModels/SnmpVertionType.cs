/*
 * Values 0 to 2 enable SNMP version 1 only, version 3 only, or both.
 */
namespace UmbrellaUIModules.ApplicationSettings.ViewModels;

public enum SnmpVertionType
{
    EnableV1 = 0,
    EnableV3 = 1,
    EnableV1andV3 = 2
}

/*
 * Resolves a WSD port to a network port by IP address. The port's ContainerID in the PRINTENUM
 * registry branch links it to a DAFWSDProvider device entry, whose location text supplies the
 * address. Any failure, including a missing ID or device entry, yields null so that PortGetter can
 * try the next source.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace Umbrella.PF.Interface.Printer
{
    public static class WsdPortGetter
    {
        private const string RegistryBaseKey = @"HKEY_LOCAL_MACHINE\System\ControlSet001\Enum\SWD\PRINTENUM\";
        private const string RegistryValueNameContainerId = @"ContainerID";

        /// <summary>
        /// WSDポートを取得します。
        /// </summary>
        /// <param name="portName">ポート名。</param>
        /// <returns>WSDポート。</returns>
        public static IPort? Get(string portName)
        {
            try
            {
                var containerId = GetContaierId(portName);

                if (containerId == null)
                {
                    return null;
                }

                // Container IDs are compared with ordinal string equality, and among the matches
                // only an entry with service WSDPrintDevice is taken; if the enumerator returns
                // null, Where throws and the catch returns null.
                var information = WsdPortRegistryInformationEnumrator
                                  .Enum()
                                  .Where(info => info.ContainerId == containerId)
                                  .FirstOrDefault(info => info.Service == "WSDPrintDevice");
                return information?.IpAddressString != null
                           ? new NetworkPort(portName, information.IpAddressString,
                                             NetworkPortDestinationType.IpAddress)
                           : null;
            }
            catch
            {
                return null;
            }
        }

        private static string? GetContaierId(string portName)
        {
            return Registry.GetValue(RegistryBaseKey + portName, RegistryValueNameContainerId, null) as string;
        }
    }
}

/*
 * Reads every device subkey under the DAFWSDProvider registry branch into
 * WsdPortRegistryInformation objects, dropping entries that fail to read or have no ContainerID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Umbrella.PF.Interface.Printer
{
    public static class WsdPortRegistryInformationEnumrator
    {
        private const string RegistryBaseKey = @"System\CurrentControlSet\Enum\SWD\DAFWSDProvider\";

        public static IEnumerable<WsdPortRegistryInformation>? Enum()
        {
            try
            {
                // Opened read-only; a missing branch makes rootKey null, and the method then
                // returns null rather than an empty list.
                using (var rootKey = Registry.LocalMachine.OpenSubKey(RegistryBaseKey, false))
                {
                    // ToList evaluates the query before the using block and the try end; a lazy
                    // query would run later, outside both.
                    return rootKey?.GetSubKeyNames()
                                  .Select(Get)
                                  .Where(info => info != null)
                                  .Where(info => info.ContainerId != null)
                                  .ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static WsdPortRegistryInformation? Get(string subKeyName)
        {
            try
            {
                var pathname =
                    $@"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Enum\SWD\DAFWSDProvider\{subKeyName}";
                // Each value is read by full path; a missing value gives null, and a value that is
                // not a string makes the cast throw, which returns null for the whole entry.
                var friendlyName = (string)Registry.GetValue(pathname, "FriendlyName", null);
                friendlyName = (string)Registry.GetValue(pathname, "FriendlyName", null);
                var locationInformation = (string)Registry.GetValue(pathname, "LocationInformation", null);
                var containerId = (string)Registry.GetValue(pathname, "ContainerID", null);
                var service = (string)Registry.GetValue(pathname, "Service", null);
                return new WsdPortRegistryInformation(friendlyName, locationInformation, service, containerId);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

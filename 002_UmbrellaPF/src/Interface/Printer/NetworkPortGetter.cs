using Microsoft.Win32;

namespace Umbrella.PF.Interface.Printer
{
    /// <summary>
    /// Reads the destination of a Standard TCP/IP port from the port monitor's registry key.
    /// </summary>
    public static class NetworkPortGetter
    {
        private const string RegistryBaseKey =
            @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\control\Print\Monitors\Standard TCP/IP Port\Ports\";

        private const string RegistryValueNameIPaddress = "IPAddress";
        private const string RegistryValueNameHostName = "HostName";

        public static IPort Get(string portName)
        {
            // HostName is preferred over IPAddress; HostName produces NodeName and IPAddress
            // produces IPAddress as the destination type.
            return GetFromRegistry(portName, RegistryValueNameHostName)
                  ?? GetFromRegistry(portName, RegistryValueNameIPaddress);
        }

        private static IPort GetFromRegistry(string portName, string entryName)
        {
            try
            {
                // Without this check, a null name would build a path ending at the base key
                // itself.
                if (portName == null)
                {
                    return null;
                }

                // Null when the port key or the value is absent or empty, or when the value is
                // not a string.
                var value = Registry.GetValue(RegistryBaseKey + portName, entryName, null) as string;
                var destinationType = entryName == RegistryValueNameIPaddress
                    ? NetworkPortDestinationType.IpAddress
                    : NetworkPortDestinationType.NodeName;
                return !string.IsNullOrEmpty(value) ? new NetworkPort(portName, value, destinationType) : null;
            }
            catch
            {
                // A registry access failure counts as "not a TCP/IP port".
                return null;
            }
        }
    }
}

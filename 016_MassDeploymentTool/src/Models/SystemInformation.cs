/*
 * Gathers a snapshot of the operating system name, memory size, CPU name, IPv4 addresses, 64-bit
 * flag and machine name at construction, for the application log. Each value is fetched in its own
 * try block, so a failed query leaves only that property at its initial empty string, empty list
 * or false. WMI reads one property from the first instance of a management class, and ToString
 * lays the values out as an indented block.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace MassDeploymentTool.Models
{
    internal class SystemInformation
    {
        public bool Is64BitOperationSystem { get; private set; }
        public string PlatformName { get; private set; } = string.Empty;
        public string CPUName { get; private set; } = string.Empty;
        public string MemorySize { get; private set; } = string.Empty;
        public List<IPAddress> IPAddresses { get; private set; } = new List<IPAddress>();
        public string MachineName { get; private set; } = string.Empty;

        public SystemInformation()
        {
            try
            {
                PlatformName = WMI("Win32_OperatingSystem", "Caption");
            }
            catch (System.Exception)
            {
            }

            try
            {
                // Stored as the raw value WMI reports, with no unit conversion.
                MemorySize = WMI("Win32_OperatingSystem", "TotalVisibleMemorySize");
            }
            catch (System.Exception)
            {
            }
            try
            {
                CPUName = WMI("Win32_Processor", "Name");
            }
            catch (System.Exception)
            {
            }
            try
            {
                IPAddresses = GetIPAddresses();
            }
            catch (System.Exception)
            {
            }
            try
            {
                Is64BitOperationSystem = System.Environment.Is64BitOperatingSystem;
            }
            catch (System.Exception)
            {
            }
            try
            {
                MachineName = System.Environment.MachineName;
            }
            catch (System.Exception)
            {
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("System Information");
            sb.AppendLine();
            sb.AppendLine("  Platform Name : " + PlatformName);
            // The culture argument does not change the text, which is True or False.
            sb.AppendLine("  64 bit        : " + Is64BitOperationSystem.ToString(CultureInfo.CurrentCulture));
            sb.AppendLine("  CPU Name      : " + CPUName);
            sb.AppendLine("  Memory Size   : " + MemorySize);
            sb.AppendLine("  Machine Name  : " + MachineName);
            sb.AppendLine("  IP Addresses  : " + string.Join(", ", IPAddresses.Select(ip => ip.ToString())));
            return sb.ToString();
        }

        private static string WMI(string managementPath, string propertyName)
        {
            using (var mc = new ManagementClass(managementPath))
            using (ManagementObjectCollection result = mc.GetInstances())
            {
                // First throws when the class has no instances, and the constructor catches that;
                // a property missing from the first instance gives null instead.
                var prop = result
                        .Cast<ManagementObject>().Select(mo => mo).First()
                        .Properties.Cast<PropertyData>()
                        .Where(prop => prop.Name == propertyName).FirstOrDefault();

                string retval = null;
                if (prop != null)
                {
                    // A property that is present but has a null value makes ToString throw, which
                    // the caller also catches.
                    retval = prop.Value.ToString();
                }

                return retval;
            }
        }

        private static List<IPAddress> GetIPAddresses()
        {
            // Keeps adapters that are up, are neither loopback nor tunnel, and report at least one
            // DHCP server, so statically addressed adapters are left out. Each kept adapter
            // contributes its first non-loopback IPv4 unicast address; if one of them has none,
            // First throws and the constructor keeps the empty list.
            return new List<IPAddress>(NetworkInterface.GetAllNetworkInterfaces()
                  .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up &&
                  adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                  !(adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel))
                  .Select(adapter => adapter.GetIPProperties())
                  .Where(ipIntf => ipIntf != null && ipIntf.DhcpServerAddresses != null && ipIntf.DhcpServerAddresses.Count > 0)
                  .Select(ipIntf => ipIntf.UnicastAddresses.Select(uni => uni.Address).Where(ip => ip != null && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip)).First()));
        }
    }
}

using System;
using System.Globalization;
using System.Text;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Serializable connection details. USB uses VendorID and ProductID. The network types use
    /// IPAddress, NodeName and MACAddress.
    /// </summary>
    [Serializable]
    public class DeviceInterface
    {
        /// <summary>
        /// Member order fixes the numeric values, and USB is 0, so a new DeviceInterface reads as
        /// USB until Connection is set. Adding members at the end keeps the existing numbers.
        /// </summary>
        public enum ConnectionType : int
        {
            /// <summary>
            /// Connected with USB cable
            /// </summary>
            USB,
            /// <summary>
            /// Connected with IPv4
            /// </summary>
            Network_IPv4,
            /// <summary>
            /// Connected with IPv6
            /// </summary>
            Network_IPv6,
            /// <summary>
            /// Connected with Bluetooth
            /// </summary>
            Bluetooth,
            /// <summary>
            /// Unknown interface
            /// </summary>
            Unknown,

            // the names the mass deployment tool (016) gives a network device: by its address,
            // wired, watched by the native status monitor; and one reached by its NetBIOS name
            IP = Network_IPv4,
            Wired = Network_IPv4,
            NativeStateMonitor = Network_IPv4,
            Netbios = 5
        };

        public ConnectionType Connection { get; set; }

        public SettingCommunicationPort CommunicationPort { get; set; }

        public string IPAddress { get; set; }

        public string NodeName { get; set; }

        public string MACAddress { get; set; }

        public int VendorID { get; set; }

        public int ProductID { get; set; }

        public bool PhoenixAvailable { get; set; }

        public bool DataControlSupport { get; set; }

        /// <summary>
        /// USB lists the vendor and product IDs. Every other connection type lists the network
        /// fields and the two feature flags.
        /// </summary>
        public override string ToString()
        {
            StringBuilder work = new StringBuilder();
            work.Append(Connection.ToString());
            work.Append(", ");
            if (Connection == ConnectionType.USB)
            {
                work.Append(VendorID);
                work.Append(", ");
                work.Append(ProductID);
            }
            else
            {
                work.Append(IPAddress);
                work.Append(", ");
                work.Append(NodeName);
                work.Append(", ");
                work.Append(MACAddress);
                work.Append(", ");
                work.Append(PhoenixAvailable.ToString(CultureInfo.InvariantCulture));
                work.Append(", ");
                work.Append(DataControlSupport.ToString(CultureInfo.InvariantCulture));
            }
            work.Append(", ");
            work.Append(CommunicationPort.ToString());
            return work.ToString();
        }
    }
}

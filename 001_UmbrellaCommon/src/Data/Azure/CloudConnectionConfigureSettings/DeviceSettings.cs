/*
 * Models a device configuration document as nested classes whose lower-case, snake_case member
 * names mirror the JSON keys. A new DeviceSettings gets a config whose attributes are preset,
 * while its settings and the outer attributes member stay null until filled. The wired and
 * wireless network types share NetworkBase and can be built from any NetworkBase.
 */
namespace Umbrella.Common.Data.Azure.CloudConnectionConfigureSettings
{
    public class DeviceSettings
    {
        public DeviceSettings()
        {
            // Only config is created here. The outer attributes field is left null, unlike
            // config.attributes, which its own initializer fills.
            config = new ConfigureSettings();
        }

        public ConfigureSettings config;

        public Attributes attributes;

        public class ConfigureSettings
        {
            public Settings settings { get; set; }
            public Attributes attributes { get; set; } = new Attributes();
        }

        public class Attributes
        {
            public string software_id { get; set; }
            public string setting_version { get; set; }
            public int schema_revision { get; set; }

            public Attributes()
            {
                // These defaults are applied to every new Attributes, so callers override them
                // only when they need different values.
                software_id = "pns_firmware";
                setting_version = "";
                schema_revision = 4;
            }

        }

        public class Settings
        {
            public Network network { get; set; }
            public Administrator administrator { get; set; }
        }

        public class Network
        {
            public Wired_Network wired_network { get; set; }
            public Wlan_Network wlan_network { get; set; }

        }

        public class NetworkBase
        {
            public Tcp_Ip tcp_ip { get; set; }
            public string node_name { get; set; }
        }

        public class Wired_Network : NetworkBase
        {
            public Wired_Network()
            {
            }

            public Wired_Network(NetworkBase network)
            {
                // Both constructors copy the Tcp_Ip reference rather than cloning it, so the new
                // network and its source share one Tcp_Ip object.
                tcp_ip = network.tcp_ip;
                node_name = network.node_name;
            }
        }

        public class Wlan_Network : NetworkBase
        {
            public Wlan_Network()
            {
            }

            public Wlan_Network(NetworkBase network)
            {
                tcp_ip = network.tcp_ip;
                node_name = network.node_name;
            }
        }

        public class Tcp_Ip
        {
            public string ip_address { get; set; }
            public string subnet_mask { get; set; }
            public string gateway { get; set; }
            public string boot_method { get; set; }
        }

        public class Administrator
        {
            public string administrator_password { get; set; }
        }
    }
}

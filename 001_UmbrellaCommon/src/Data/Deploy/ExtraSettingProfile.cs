/*
 * Holds four device setting values (wired and wireless node name, location, contact) and maps each
 * one to a JSON path key; TargetKeys lists the keys and GetExtraValue returns the property that
 * matches a key.
 */
using System.Collections.Generic;
using System.Text;

namespace Umbrella.Common.Data.Deploy
{
    public class ExtraSettingProfile
    {
        private static class JsonPath
        {
            public static readonly string LanNodeName = "$.settings.network.wired_network.node_name";
            public static readonly string WlanNodeName = "$.settings.network.wlan_network.node_name";
            public static readonly string Location = "$.settings.general.contact_and_location.location";
            public static readonly string Contact = "$.settings.general.contact_and_location.contact";
        }

        /// <summary>
        /// The set uses the default case-sensitive comparer, while GetExtraValue matches keys
        /// ignoring case.
        /// </summary>
        public static readonly HashSet<string> TargetKeys = new HashSet<string>(){
            JsonPath.LanNodeName,
            JsonPath.WlanNodeName,
            JsonPath.Location,
            JsonPath.Contact
        };

        public string LanNodeName { get; set; }
        public string WlanNodeName { get; set; }
        public string Location { get; set; }
        public string Contact { get; set; }

        /// <summary>
        /// Returns null both for an unknown key and for a known key whose property is unset, so
        /// callers cannot tell the two apart from the result.
        /// </summary>
        public string GetExtraValue(string key)
        {
            if (string.Equals(JsonPath.LanNodeName, key, System.StringComparison.InvariantCultureIgnoreCase))
                return LanNodeName;
            if (string.Equals(JsonPath.WlanNodeName, key, System.StringComparison.InvariantCultureIgnoreCase))
                return WlanNodeName;
            if (string.Equals(JsonPath.Location, key, System.StringComparison.InvariantCultureIgnoreCase))
                return Location;
            if (string.Equals(JsonPath.Contact, key, System.StringComparison.InvariantCultureIgnoreCase))
                return Contact;
            return null;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            // Null properties print as empty, e.g. only Location "Room 2" set gives "(,,Room 2,)".
            builder.AppendFormat("({0},{1},{2},{3})", LanNodeName, WlanNodeName, Location, Contact);
            return builder.ToString();
        }
    }
}

/*
 * Lists the columns of a device error file in order. Each member's Description attribute holds its
 * display heading, and the members take implicit values from 0 (IpAddress) to 8 (Discovered).
 */
using System.ComponentModel;

namespace Umbrella.Common.Data.ConnectionErrorDevice
{
    public enum FileColumnErrorDevice
    {
        [Description("IP Address")] IpAddress,
        [Description("Model Name")] ModelName,
        [Description("Node Name")] NodeName,
        [Description("Serial Number")] SerialNumber,
        [Description("MAC Address")] MacAddress,
        [Description("Location")] Location,
        [Description("Contact")] Contact,
        [Description("Updated")] Updated,
        [Description("Discovered")] Discovered
    }
}

/*
 * Builds a fixed CsvHelper column map for TargetDeviceResult, whose twelve columns are named by
 * their keys and indexed in the order of a hard-coded list; the result class holds one target
 * device row as strings.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using CsvHelper.Configuration;

namespace Umbrella.Common.Util
{
    public static class TargetDeviceMapper
    {
        public static ClassMap<TargetDeviceResult> CreateTargetDeviceMapper()
        {
            // The order of this list, not of the switch cases, decides each column index: status
            // gets 1, model_name 3, smart_filter 4 and firm_version_sub 12.
            var columnList = new List<string>
            {
                "status",
                "incomplete",
                "model_name",
                "smart_filter",
                "node_name",
                "ip_address",
                "serial_number",
                "mac_address",
                "location",
                "contact",
                "firm_version_main",
                "firm_version_sub"
            };

            var mapper = new DefaultClassMap<TargetDeviceResult>();
            // Pre-incremented before each mapping, so indexes run from 1 to 12 and index 0 is left
            // unmapped.
            var index = 0;
            foreach (var key in columnList)
                switch (key)
                {
                    case "status":
                        // Header names are the keys themselves, unlike DeviceDataMapper, which
                        // takes display names from the settings file.
                        mapper.Map(d => d.Status).Index(++index).Name(key);
                        break;
                    case "incomplete":
                        mapper.Map(d => d.IncompleteSettings).Index(++index).Name(key);
                        break;
                    case "smart_filter":
                        mapper.Map(d => d.SmartFilter).Index(++index).Name(key);
                        break;
                    case "model_name":
                        mapper.Map(d => d.ModelName).Index(++index).Name(key);
                        break;
                    case "node_name":
                        mapper.Map(d => d.NodeName).Index(++index).Name(key);
                        break;
                    case "ip_address":
                        mapper.Map(d => d.IpAddress).Index(++index).Name(key);
                        break;
                    case "serial_number":
                        mapper.Map(d => d.SerialNumber).Index(++index).Name(key);
                        break;
                    case "mac_address":
                        mapper.Map(d => d.MacAddress).Index(++index).Name(key);
                        break;
                    case "location":
                        mapper.Map(d => d.Location).Index(++index).Name(key);
                        break;
                    case "contact":
                        mapper.Map(d => d.Contact).Index(++index).Name(key);
                        break;
                    case "firm_version_main":
                        // The firmware keys map to MainFirmwareVersion and SubFirmwareVersion,
                        // whose names differ from the keys.
                        mapper.Map(d => d.MainFirmwareVersion).Index(++index).Name(key);
                        break;
                    case "firm_version_sub":
                        mapper.Map(d => d.SubFirmwareVersion).Index(++index).Name(key);
                        break;
                }

            return mapper;
        }
    }

    /// <summary>
    /// Every property is a string, so values pass through the CSV as text with no type conversion.
    /// </summary>
    public class TargetDeviceResult
    {
        public string ModelName { get; set; }
        public string NodeName { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public string SerialNumber { get; set; }
        public string Location { get; set; }
        public string Contact { get; set; }
        public string MainFirmwareVersion { get; set; }
        public string SubFirmwareVersion { get; set; }
        /// <summary>
        /// MachineId has no case in the map, so it is neither written nor read through this map.
        /// </summary>
        public string MachineId { get; set; }
        public string Status { get; set; }
        public string IncompleteSettings { get; set; }
        public string SmartFilter { get; set; }
    }
}

/*
 * Builds CsvHelper column maps that tie device list CSV columns to DeviceDataUi properties. A
 * two-column settings CSV under the installation folder, read by ReadDeviceListCsvColumnFile,
 * pairs each key with its display name. The list overload walks the caller's keys in order, giving
 * each enabled key the next column index and its display name as the header. The header-name
 * overload turns display names back into keys and passes them to the list overload. Each call
 * rereads the settings file, so edits to it take effect on the next map built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Util
{
    public static class DeviceDataMapper
    {
        /// <summary>this value need to define at the limit of the device_list.csv column definition</summary>
        private const string IgnoreData = "IgnoreData";

        /// <summary>default device list csv path where from install directory</summary>
        private const string CsvFilePath = "\\str\\DeviceListCsvColumn.csv";
        /// <summary>
        /// Column indexes follow the order of columnKeyList, not the order of the switch cases.
        /// Keys that are disabled or match no case take no index, while IgnoreData takes one and
        /// maps nothing. For example, [("device_status", true), ("model_name", false),
        /// ("ip_address", true)] gives StatusString index 1 and IpAddress index 2.
        /// </summary>
        public static ClassMap<DeviceDataUi> CreateDeviceDataMapper(List<Tuple<string, bool>> columnKeyList)
        {
            var mapper = new DefaultClassMap<DeviceDataUi>();
            var deviceDataColumnSettingList = ReadDeviceListCsvColumnFile();
            // Pre-incremented before each use, so the first mapped column gets index 1 and index 0
            // is left unmapped.
            var index = 0;
            foreach (var (key, isEnable) in columnKeyList)
            {
                // Matches the key by ordinal comparison; with no matching row, or an empty
                // settings list after a read failure, the header name falls back to an empty
                // string.
                var deviceDataColumnSetting = deviceDataColumnSettingList.Find(n => n.IniKey.Equals(key, StringComparison.Ordinal));
                var columnName = deviceDataColumnSetting == null ? string.Empty :deviceDataColumnSetting.DisplayName;

                switch (key)
                {
                    case "device_status":
                        if (isEnable) mapper.Map(d => d.StatusString).Index(++index).Name(columnName);
                        break;
                    case "model_name":
                        if (isEnable) mapper.Map(d => d.ModelName).Index(++index).Name(columnName);
                        break;
                    case "toner_ink_volume":
                        if (isEnable)
                        {
                            // The four colour columns share one display name with a colour suffix,
                            // so this key uses four consecutive indexes.
                            mapper.Map(d => d.TonerInkLevelC).Index(++index).Name(columnName + " (Cyan)");
                            mapper.Map(d => d.TonerInkLevelM).Index(++index).Name(columnName + " (Magenta)");
                            mapper.Map(d => d.TonerInkLevelY).Index(++index).Name(columnName + " (Yellow)");
                            mapper.Map(d => d.TonerInkLevelK).Index(++index).Name(columnName + " (Black)");
                        }

                        // Sub-tank columns are mapped whenever toner_ink_volume appears in the
                        // list, even when it is disabled, adding four more indexes. If the
                        // settings file has no ink_reservoir_volume row, subTankLevel is null and
                        // each name is just its suffix, such as " (Cyan)".
                        var subTankLevel = deviceDataColumnSettingList
                            .FirstOrDefault(n => n.IniKey.Equals("ink_reservoir_volume", StringComparison.Ordinal))?.DisplayName;
                        mapper.Map(d => d.SubTankLevelC).Index(++index).Name(subTankLevel + " (Cyan)");
                        mapper.Map(d => d.SubTankLevelM).Index(++index).Name(subTankLevel + " (Magenta)");
                        mapper.Map(d => d.SubTankLevelY).Index(++index).Name(subTankLevel + " (Yellow)");
                        mapper.Map(d => d.SubTankLevelK).Index(++index).Name(subTankLevel + " (Black)");
                        break;
                    case "node_name":
                        if (isEnable) mapper.Map(d => d.NodeName).Index(++index).Name(columnName);
                        break;
                    case "ip_address":
                        if (isEnable) mapper.Map(d => d.IpAddress).Index(++index).Name(columnName);
                        break;
                    case "serial_number":
                        if (isEnable) mapper.Map(d => d.SerialNumber).Index(++index).Name(columnName);
                        break;
                    case "mac_address":
                        if (isEnable) mapper.Map(d => d.MacAddress).Index(++index).Name(columnName);
                        break;
                    case "location":
                        if (isEnable) mapper.Map(d => d.Location).Index(++index).Name(columnName);
                        break;
                    case "contact":
                        if (isEnable) mapper.Map(d => d.Contact).Index(++index).Name(columnName);
                        break;
                    case "total_page_count":
                        if (isEnable) mapper.Map(d => d.TotalPageCount).Index(++index).Name(columnName);
                        break;
                    case "color_page_count":
                        if (isEnable) mapper.Map(d => d.ColorPageCount).Index(++index).Name(columnName);
                        break;
                    case "monochrome_page_count":
                        if (isEnable) mapper.Map(d => d.MonochromePageCount).Index(++index).Name(columnName);
                        break;
                    case "firm_version_main":
                        if (isEnable) mapper.Map(d => d.FirmVersionMain).Index(++index).Name(columnName);
                        break;
                    case "firm_version_sub":
                        if (isEnable) mapper.Map(d => d.FirmVersionSub).Index(++index).Name(columnName);
                        break;
                    case "updated_date":
                        if (isEnable) mapper.Map(d => d.UpdateDate).Index(++index).Name(columnName);
                        break;
                    case "discovered_date":
                        if (isEnable) mapper.Map(d => d.DiscoverDate).Index(++index).Name(columnName);
                        break;
                    case "connection_type":
                        if (isEnable) mapper.Map(d => d.ConnectionType).Index(++index).Name(columnName);
                        break;
                    case "azure_profile":
                        if (isEnable) mapper.Map(d => d.AzureProfile).Index(++index).Name(columnName);
                        break;
                    case "edge_client":
                        if (isEnable) mapper.Map(d => d.EdgeClient).Index(++index).Name(columnName);
                        break;
                    case "device_log_profiles":
                        if (isEnable) mapper.Map(d => d.DeviceLogProfiles).Index(++index).Name(columnName);
                        break;
                    case "device_notification_profiles":
                        if (isEnable) mapper.Map(d => d.DeviceNotificationProfiles).Index(++index).Name(columnName);
                        break;
                    case "device_master_settings_profiles":
                        if (isEnable) mapper.Map(d => d.DeviceMasterSettingsProfile).Index(++index).Name(columnName);
                        break;
                    case "activated_functions":
                        if (isEnable) mapper.Map(d => d.ActivatedFunctions).Index(++index).Name(columnName);
                        break;
                    case "customui_version":
                        if (isEnable) mapper.Map(d => d.CustomUiVersion).Index(++index).Name(columnName);
                        break;
                    case "customui_writelock":
                        if (isEnable) mapper.Map(d => d.CustomUiWriteLock).Index(++index).Name(columnName);
                        break;
                    case "brother_online_status":
                        if (isEnable) mapper.Map(d => d.BrotherOnlineStatus).Index(++index).Name(columnName);
                        break;
                    case IgnoreData:
                        // Advances the index without mapping anything, so a CSV column with no
                        // known key keeps its position and the columns after it stay aligned.
                        ++index;
                        break;
                }
            }

            return mapper;
        }

        /// <summary>
        /// Maps each header name to the IniKey of the first settings row whose DisplayName equals
        /// it exactly; unknown headers become IgnoreData, and every column counts as enabled. For
        /// example, headers ["Model", "Unknown", "IP"], where the first and last match model_name
        /// and ip_address, give ModelName index 1, skip index 2 and give IpAddress index 3.
        /// </summary>
        public static ClassMap<DeviceDataUi> CreateDeviceDataMapper(IEnumerable<string> headerNames)
        {
            var deviceDataColumnSettingList = ReadDeviceListCsvColumnFile();
            return CreateDeviceDataMapper(headerNames
                .Select(n => deviceDataColumnSettingList.FirstOrDefault(c => c.DisplayName == n)?.IniKey ?? IgnoreData)
                .Select(k => new Tuple<string, bool>(k, true)).ToList());
        }

        /// <summary>Decide the column order in CSV</summary>
        private static List<DeviceDataColumnSetting> ReadDeviceListCsvColumnFile()
        {
            try
            {
                // A missing registry value falls back to an empty string, and the CSV path is
                // appended to the full path of that folder.
                var installFolder = AppInfo.GetInstallationFolder(AppInfo.Pro4RegistryPath) ?? string.Empty;
                using (var reader = new CsvReader(new StreamReader(Path.GetFullPath(installFolder) + CsvFilePath, Encoding.UTF8), CultureInfo.InvariantCulture))
                {
                    // The file has no header row, so rows are read by position: column 0 fills
                    // IniKey and column 1 fills DisplayName.
                    var mapper = new DefaultClassMap<DeviceDataColumnSetting>();
                    mapper.Map(c => c.IniKey).Index(0);
                    mapper.Map(c => c.DisplayName).Index(1);

                    reader.Configuration.Delimiter = ",";
                    reader.Configuration.HasHeaderRecord = false;
                    reader.Configuration.RegisterClassMap(mapper);

                    return reader.GetRecords<DeviceDataColumnSetting>().ToList();
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing or unreadable file, yields an empty list without
                // logging. After that, every display name looked up is empty, and the header-name
                // overload treats every header as IgnoreData.
                return new List<DeviceDataColumnSetting>();
            }
        }
    }

    /// <summary>For reading csv file</summary>
    internal class DeviceDataColumnSetting
    {
        /// <summary>
        /// One row of the settings file: the key matched against column keys and the header text
        /// shown for it.
        /// </summary>
        public string IniKey = string.Empty;
        public string DisplayName = string.Empty;
    }
}

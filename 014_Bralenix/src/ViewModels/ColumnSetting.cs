/*
 * Describes one column of the device list. A configuration key is looked up in a fixed table to
 * get the view-model property the column binds to and its localized header. Each column also
 * carries reactive visibility and position values that other code can change. The static factories
 * build whole column lists from configuration and number positions from 1 in the order columns are
 * added. Configured columns come first and are visible, and the rest follow hidden. Each instance
 * owns its two reactive properties and releases them on Dispose.
 */
using Umbrella.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Properties;
using Bralenix.ViewModels.ContentVMs;

namespace Bralenix.ViewModels
{
    /// <summary>
    ///     ColumnName Setting
    /// </summary>
    public class ColumnSetting : IDisposable
    {
        /// <summary>
        /// Maps each configuration key to a tuple: the DeviceDataVm property name (taken with
        /// nameof, so renaming that property without updating this entry fails the build), the
        /// header text resource and a category resource. It is an instance field, so every
        /// ColumnSetting builds its own copy and reads the resource strings, and so the current UI
        /// culture, when it is constructed. A key missing here makes the constructor throw
        /// KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<string, (string, string, string)> ColumnDictionary =
            new Dictionary<string, (string, string, string)>
            {
                { "device_status", (nameof(DeviceDataVm.Status), Resources.Common_Device_Status, Resources.Common_Category_Device) },
                { "model_name", (nameof(DeviceDataVm.ModelName), Resources.Common_Device_ModelName, Resources.Common_Category_Device) },
                { "toner_ink_volume", (nameof(DeviceDataVm.TonerInkVolume), Resources.Common_Device_TonerInk, Resources.Common_Category_Device) },
                { "toner_ink_info_black", (nameof(DeviceDataVm.TonerInkGenuineInfoBlack), Resources.Common_Device_TonerInkName_Black, Resources.Common_Category_Device) },
                { "toner_ink_info_cyan", (nameof(DeviceDataVm.TonerInkGenuineInfoCyan), Resources.Common_Device_TonerInkName_Cyan, Resources.Common_Category_Device) },
                { "toner_ink_info_magenta", (nameof(DeviceDataVm.TonerInkGenuineInfoMagenta), Resources.Common_Device_TonerInkName_Magenta, Resources.Common_Category_Device) },
                { "toner_ink_info_yellow", (nameof(DeviceDataVm.TonerInkGenuineInfoYellow), Resources.Common_Device_TonerInkName_Yellow, Resources.Common_Category_Device) },
                { "drum_info", (nameof(DeviceDataVm.DrumGenuineInfo), Resources.Common_Device_DrumGenuineInfoName, Resources.Common_Category_Device) },
                { "node_name", (nameof(DeviceDataVm.NodeName), Resources.Common_Device_NodeName, Resources.Common_Category_Network) },
                { "ip_address", (nameof(DeviceDataVm.IpAddress), Resources.Common_Device_Ip, Resources.Common_Category_Network) },
                { "serial_number", (nameof(DeviceDataVm.SerialNumber), Resources.Common_Device_Serial, Resources.Common_Category_Device) },
                { "mac_address", (nameof(DeviceDataVm.MacAddress), Resources.Common_Device_Mac, Resources.Common_Category_Network) },
                { "location", (nameof(DeviceDataVm.Location), Resources.Common_Device_Location, Resources.Common_Category_Device) },
                { "contact", (nameof(DeviceDataVm.Contact), Resources.Common_Device_Contact, Resources.Common_Category_Device) },
                { "total_page_count", (nameof(DeviceDataVm.TotalPageCount), Resources.Common_Device_TotalPageCount, Resources.Common_Category_Pagecount) },
                { "color_page_count", (nameof(DeviceDataVm.ColorPageCount), Resources.Common_Device_ColorPageCount, Resources.Common_Category_Pagecount) },
                { "monochrome_page_count", (nameof(DeviceDataVm.MonochromePageCount), Resources.Common_Device_MonochromePageCount, Resources.Common_Category_Pagecount) },
                { "total_scanned_page_count", (nameof(DeviceDataVm.TotalPagesScanned), Resources.Common_Device_TotalPagesScanned, Resources.Common_Category_Pagecount) },
                { "firm_version_main", (nameof(DeviceDataVm.MainFirmwareVersion), Resources.Common_Device_FirmwareVerMain, Resources.Common_Category_Device) },
                { "firm_version_sub", (nameof(DeviceDataVm.SubFirmwareVersion), Resources.Common_Device_FirmwareVerSub, Resources.Common_Category_Device) },
                { "security_version", (nameof(DeviceDataVm.SecurityVersion), Resources.Common_Device_SecurityVersion, Resources.Common_Category_Device) },
                { "data_encryption", (nameof(DeviceDataVm.DataEncryption), Resources.Common_Data_Encryption, Resources.Common_Category_Device) },
                { "updated_date", (nameof(DeviceDataVm.LastUpdateDateShow), Resources.Common_Device_TimeUpdated, Resources.Common_Category_Device) },
                { "discovered_date", (nameof(DeviceDataVm.InitialDiscoveryDateShow), Resources.Common_Device_TimeDiscovered, Resources.Common_Category_Device) },
                { "device_log_profiles", (nameof(DeviceDataVm.DeviceLogString), Resources.Common_Device_LogProfiles, Resources.Common_Category_Profile) },
                { "device_notification_profiles", (nameof(DeviceDataVm.DeviceNotificationString), Resources.Common_Device_NotificationProfiles, Resources.Common_Category_Profile) },
                { "device_master_settings_profiles", (nameof(DeviceDataVm.DeviceMasterSettingsProfileString), Resources.Common_Device_MasterSettingsProfiles, Resources.Common_Category_Profile) },
                { "device_manage_certificate_profiles", (nameof(DeviceDataVm.ManageCertificateProfileString), Resources.Common_ManageCertificateProfiles, Resources.Common_Category_Profile) },
                { "activated_functions", (nameof(DeviceDataVm.ActivatedFunctions), Resources.Common_Device_Functions, Resources.Common_Category_Solutions) },
                { "customui_version", (nameof(DeviceDataVm.CustomUiVersion), Resources.Common_Device_CustomUiVer, Resources.Common_Category_Solutions) },
                { "customui_writelock", (nameof(DeviceDataVm.CustomUiLockState), Resources.Common_Device_CustomUiWriteLock, Resources.Common_Category_Solutions) },
                { "brother_online_status", (nameof(DeviceDataVm.BrotherOnlineStatus), Resources.Common_Device_BrotherOnlineStatus, Resources.Common_Category_Solutions) },
                { "connection_type", (nameof(DeviceDataVm.ConnectionType), Resources.Common_Device_ConnectionType, Resources.Common_Category_Device) },
                { "client", (nameof(DeviceDataVm.Client), Resources.Common_Device_Client, Resources.Common_Category_Azure) },
                { "azure_profile", (nameof(DeviceDataVm.AzureProfile), Resources.Common_Device_AzureProfile, Resources.Common_Category_Azure) },
                { "pjl_filter", (nameof(DeviceDataVm.PjlFilter), Resources.Common_Device_PjlFilter, Resources.Common_Category_Solutions) },
                { "pcl_filter", (nameof(DeviceDataVm.PclFilter), Resources.Common_Device_PclFilter, Resources.Common_Category_Solutions) },
                { "total_print_length", (nameof(DeviceDataVm.TotalPrintLength), Resources.Common_Device_TotalPrintLength, Resources.Common_Category_Label_Mobile_Printer) },
                { "total_cut_count", (nameof(DeviceDataVm.TotalCutCount), Resources.Common_Device_TotalCutCount, Resources.Common_Category_Label_Mobile_Printer) },
                { "total_full_cut_count", (nameof(DeviceDataVm.TotalFullCutCount), Resources.Common_Device_TotalFullCutCount, Resources.Common_Category_Label_Mobile_Printer) },
                { "total_half_cut_count", (nameof(DeviceDataVm.TotalHalfCutCount), Resources.Common_Device_TotalHalfCutCount, Resources.Common_Category_Label_Mobile_Printer) },
                { "battery_charge_cycle", (nameof(DeviceDataVm.BatteryChargeCycle), Resources.Common_Device_BatteryCharge_Cycle, Resources.Common_Category_Label_Mobile_Printer) },
                { "battery_health_level", (nameof(DeviceDataVm.BatteryHealthLevel), Resources.Common_Device_BatteryHealthLevel, Resources.Common_Category_Label_Mobile_Printer) },
                { "battery_level", (nameof(DeviceDataVm.BatteryLevel), Resources.Common_Device_BatteryLevel, Resources.Common_Category_Label_Mobile_Printer) },
                { "installed_data_bases", (nameof(DeviceDataVm.InstalledDataBases), Resources.Common_Device_InstalledDatabases, Resources.Common_Category_Label_Mobile_Printer) },
                { "installed_templates", (nameof(DeviceDataVm.InstalledTemplates), Resources.Common_Device_InstalledTemplates, Resources.Common_Category_Label_Mobile_Printer) },
                { "media_type_setting", (nameof(DeviceDataVm.MediaTypeSetting), Resources.Common_Device_MediaTypeSetting, Resources.Common_Category_Label_Mobile_Printer) },
                { "media_width_setting", (nameof(DeviceDataVm.MediaWidthSetting), Resources.Common_Device_MediaWidthSetting, Resources.Common_Category_Label_Mobile_Printer) },
                { "media_length_setting", (nameof(DeviceDataVm.MediaLengthSetting), Resources.Common_Device_MediaLengthSetting, Resources.Common_Category_Label_Mobile_Printer) }
            };

        /// <summary>
        /// Name of the DeviceDataVm property this column shows, taken from the first tuple item.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Whether the column is shown; it starts with the value passed to the constructor.
        /// </summary>
        public ReactiveProperty<bool> IsVisible { get; }

        /// <summary>
        /// One-based order of the column; the factories here hand out 1, 2, 3 and so on in creation
        /// order, and callers may renumber it.
        /// </summary>
        public ReactiveProperty<int> Position { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Equals DisplayName except for the three media setting columns, which get a shared media
        /// setting tooltip instead.
        /// </summary>
        public string ToolTip { get; }

        /// <summary>
        /// Configuration key this column was built from; CreateTaskCommonViewModel matches on it to
        /// drop columns.
        /// </summary>
        public string IniKey { get; }

        /// <summary>
        /// iniKey must be a key of ColumnDictionary; an unknown key throws on the first lookup,
        /// before either reactive property is created.
        /// </summary>
        public ColumnSetting(string iniKey, bool isVisible, int position)
        {
            this.IniKey = iniKey;
            this.Key = this.ColumnDictionary[iniKey].Item1;
            this.DisplayName = this.ColumnDictionary[iniKey].Item2;
            // For "media_width_setting" the tooltip is Resources.Common_ToolTip_MediaSetting; for
            // "ip_address" it is the same text as the header.
            this.ToolTip = IsMediaSettings(iniKey) ? Resources.Common_ToolTip_MediaSetting : this.DisplayName;
            this.IsVisible = new ReactiveProperty<bool>(isVisible);
            this.Position = new ReactiveProperty<int>(position);
        }

        /// <summary>
        /// Leaves every property at its default, so Key, DisplayName and both reactive properties
        /// are null on an instance built this way.
        /// </summary>
        public ColumnSetting()
        {
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the three media setting keys; null gives false.
        /// </summary>
        private static bool IsMediaSettings(string iniKey)
        {
            return iniKey == "media_type_setting" ||
                   iniKey == "media_width_setting" ||
                   iniKey == "media_length_setting";
        }

        /// <summary>
        /// Builds the full column list for the given mode. Every column the configuration lists for
        /// display comes first, visible and in configured order. Every remaining column of
        /// GetAllColumns(advancedMode) follows, hidden, with positions continuing the count. For
        /// example, with displayed columns model_name, ip_address and an all-columns list of
        /// device_status, model_name, ip_address, location, the result is model_name 1 visible,
        /// ip_address 2 visible, device_status 3 hidden, location 4 hidden.
        /// </summary>
        public static List<ColumnSetting> GetColumnSettings(ConfigurationSectionDeviceListColumn settings,
                                                            bool advancedMode)
        {
            var columnSettings = new List<ColumnSetting>();
            var columns = settings.GetColumnsToDisplay();

            // With nothing configured for display, the method returns an empty list rather than a
            // list of all-hidden columns.
            if (columns == null || !columns.Any())
            {
                return columnSettings;
            }

            // Shared by both lambdas below, so hidden columns' positions continue after the
            // visible ones; the pre-increment makes the first position 1.
            var index = 0;
            columns.ForEach(item => columnSettings.Add(new ColumnSetting(item, true, ++index)));

            // Keeps only columns absent from the displayed list (All with != is a not-contains
            // test), so no key gets two entries; a displayed key missing from GetAllColumns still
            // stays in the list as visible.
            ConfigurationSectionDeviceListColumn.GetAllColumns(advancedMode)
                .Where(n => columns.All(m => m != n))
                .ForEach(item => columnSettings.Add(new ColumnSetting(item, false, ++index)));

            return columnSettings;
        }

        /// <summary>
        /// Every column of the mode becomes visible, positioned 1 to n in GetAllColumns order,
        /// regardless of which columns are configured for display.
        /// </summary>
        public static List<ColumnSetting> GetAllColumnSettings(bool advancedMode)
        {
            var columnSettings = new List<ColumnSetting>();
            var columns = ConfigurationSectionDeviceListColumn.GetAllColumns(advancedMode);

            var index = 0;
            columns.ForEach(item => columnSettings.Add(new ColumnSetting(item, true, ++index)));

            return columnSettings;
        }

        #region IDisposable Support
        /// <summary>
        /// Disposes the two reactive properties, releasing their subscribers; the column should not
        /// be used afterwards.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is true on the only shown call path; with false nothing is released.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.IsVisible.Dispose();
                this.Position.Dispose();
            }
        }
        #endregion
    }
}

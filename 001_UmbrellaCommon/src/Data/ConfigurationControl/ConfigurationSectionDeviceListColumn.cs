using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     The [DeviceListColumn] section: one "column=yes|no" line per device list column, in
    ///     display order; yes shows the column. The order of the lines is kept, so this section is
    ///     written out as a whole (a pseudo list). A new setting.ini gets the default columns (those
    ///     marked for a new file, shown); ConfigurationControl.ModifySectionDeviceListColumn adds the
    ///     others when the file is read.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionDeviceListColumn : ConfigurationSectionBase
    {
        /// <summary>
        /// GetAllColumns offers these only in advanced mode.
        /// </summary>
        private static readonly string[] AdvancedModeColumns =
        {
            ConfigConstantsDeviceListColumn.CustomUiVersion,
            ConfigConstantsDeviceListColumn.CustomWriteLock,
            ConfigConstantsDeviceListColumn.BrotherOnlineStatus
        };

        /// <summary>
        /// GetAllColumns never offers these, in either mode.
        /// </summary>
        private static readonly string[] MasterModeColumns =
        {
            ConfigConstantsDeviceListColumn.EdgeClient,
            ConfigConstantsDeviceListColumn.AzureProfile
        };

        /// <summary>The column keys in display order.</summary>
        private readonly List<string> _order = new List<string>();

        /// <summary>
        /// Columns marked for a new file (third argument) default to shown. Unmarked ones default
        /// to hidden.
        /// </summary>
        [SectionKey(ConfigConstantsDeviceListColumn.DeviceStatus, false, true)]
        public bool DeviceStatus { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.ModelName, false, true)]
        public bool ModelName { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.TonerInkVolume, false, true)]
        public bool TonerInkVolume { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.NodeName, false, true)]
        public bool NodeName { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.IpAddress, false, true)]
        public bool IpAddress { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.SerialNumber, false, true)]
        public bool SerialNumber { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.MacAddress, false, true)]
        public bool MacAddress { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.Location, false, true)]
        public bool Location { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.Contact, false, true)]
        public bool Contact { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.TotalPageCount, false, true)]
        public bool TotalPageCount { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.ColorPageCount, false, true)]
        public bool ColorPageCount { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.MonochromePageCount, false, true)]
        public bool MonochromePageCount { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.FirmVersionMain, false, true)]
        public bool FirmVersionMain { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.FirmVersionSub, false, true)]
        public bool FirmVersionSub { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.UpdatedDate, false, true)]
        public bool UpdatedDate { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.DiscoveredDate, false, true)]
        public bool DiscoveredDate { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.DeviceLogProfiles)]
        public bool DeviceLogProfiles { get; set; }

        [SectionKey(ConfigConstantsDeviceListColumn.DeviceNotificationProfiles)]
        public bool DeviceNotificationProfiles { get; set; }

        [SectionKey(ConfigConstantsDeviceListColumn.DeviceMasterSettingsProfile)]
        public bool DeviceMasterSettingsProfile { get; set; }

        [SectionKey(ConfigConstantsDeviceListColumn.ActivatedFunctions, false, true)]
        public bool ActivatedFunctions { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceListColumn.CustomUiVersion)]
        public bool CustomUiVersion { get; set; }

        [SectionKey(ConfigConstantsDeviceListColumn.CustomWriteLock)]
        public bool CustomWriteLock { get; set; }

        [SectionKey(ConfigConstantsDeviceListColumn.BrotherOnlineStatus)]
        public bool BrotherOnlineStatus { get; set; }

        [SectionKey(ConfigConstantsDeviceListColumn.ConnectionType)]
        public bool ConnectionType { get; set; }

        [SectionKey(ConfigConstantsDeviceListColumn.EdgeClient)]
        public bool EdgeClient { get; set; }

        [SectionKey(ConfigConstantsDeviceListColumn.AzureProfile)]
        public bool AzureProfile { get; set; }

        /// <summary>Each column in display order with whether it is shown.</summary>
        public IEnumerable<Tuple<string, bool>> Items => _order.Select(k => Tuple.Create(k, GetVisible(k)));

        /// <summary>Every column the device list offers in the given mode, in their default order.</summary>
        public static List<string> GetAllColumns(bool advancedMode)
        {
            // The columns come from every public field of ConfigConstantsDeviceListColumn. Each
            // one must be a static string, or GetValue(null) or the cast throws. The default order
            // is the order GetFields returns. Master-mode columns are always dropped, and advanced
            // ones are dropped unless advancedMode is set.
            return typeof(ConfigConstantsDeviceListColumn).GetFields()
                .Select(f => (string)f.GetValue(null))
                .Where(k => !MasterModeColumns.Contains(k) && (advancedMode || !AdvancedModeColumns.Contains(k)))
                .ToList();
        }

        /// <summary>The keys of the shown columns, in display order.</summary>
        public List<string> GetColumnsToDisplay()
        {
            return Items.Where(i => i.Item2).Select(i => i.Item1).ToList();
        }

        /// <summary>Replaces all columns with the given ones, in that order.</summary>
        public void SetColumns(List<(string key, bool visible)> columns)
        {
            // Iterate over a copy, because RemoveColumn changes _order. Looping over _order itself
            // would throw. Removal also clears KeyAssignedInfo, so columns missing from the new
            // list are not marked assigned.
            _order.ToList().ForEach(RemoveColumn);
            // If a key appears twice, the later entry moves it to the end and its visibility wins.
            columns.ForEach(c => RemoveAndAddColumn(c.key, c.visible));
        }

        /// <summary>Moves (or adds) the column to the end.</summary>
        public void RemoveAndAddColumn(string key, bool visible)
        {
            _order.Remove(key);
            _order.Add(key);
            SetVisible(key, visible);
        }

        /// <summary>Adds the column right after another one, or at the end when that one is missing.</summary>
        public void InsertColumn(string key, bool visible, string afterKey)
        {
            // Removing first keeps the key unique, and the afterKey index is taken after the
            // removal. Example: [A,B,C] with A after B gives [B,C] and index 0, so A goes in at 1,
            // giving [B,A,C]. If key equals afterKey, it ends up at the end.
            _order.Remove(key);
            var index = _order.IndexOf(afterKey);
            _order.Insert(index < 0 ? _order.Count : index + 1, key);
            SetVisible(key, visible);
        }

        public void RemoveColumn(string key)
        {
            _order.Remove(key);
            // An unknown key may have no entry, so check before clearing it.
            if (KeyAssignedInfo.ContainsKey(key))
            {
                KeyAssignedInfo[key] = false;
            }
        }

        public override ConfigurationControlBase.ParseIniFileError SetKeyValue(string key, string value)
        {
            var ret = base.SetKeyValue(key, value);
            // Only known keys are recorded. The order of the lines in the file becomes the display
            // order, and a repeated key keeps its first position.
            if (KeyPropertyTable.ContainsKey(key) && !_order.Contains(key))
            {
                _order.Add(key);
            }
            return ret;
        }

        public override List<string> OutputIniKeySection()
        {
            // Only columns in _order are written, in display order. A column never read or added
            // is left out of the file.
            return _order.Select(OutputIniKey).ToList();
        }

        private bool GetVisible(string key)
        {
            // The key must be in KeyPropertyTable. Every column property is bool, so the cast
            // holds.
            return (bool)KeyPropertyTable[key].GetValue(this, null);
        }

        private void SetVisible(string key, bool visible)
        {
            KeyPropertyTable[key].SetValue(this, visible, null);
            KeyAssignedInfo[key] = true;
        }
    }
}

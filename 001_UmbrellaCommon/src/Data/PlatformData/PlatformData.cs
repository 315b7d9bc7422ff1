/*
 * Persists platform-wide bookkeeping as a database row: scheduler timestamps, region and language
 * text, a connection flag and a list of per-action base times. Each DateTimeOffset is marked
 * NotMapped and reaches storage only through a paired Text-column string property. That string's
 * getter formats the value with the invariant culture, and its setter parses it back, falling to
 * DateTimeOffset.MinValue when parsing fails. The list is carried the same way as JSON text
 * through JsonUtil. The key comes from a constant, so every instance reports the same primary key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using Umbrella.Common.Data.Db;

namespace Umbrella.Common.Data.PlatformData
{
    /// <summary>
    /// Only properties marked with a Db attribute name a column type. The NotMapped values carry
    /// none and depend on their string twins.
    /// </summary>
    [Table("PlatformData")]
    public class PlatformData
    {
        /// <summary>
        /// PlatformDataId is get-only and returns this constant. A key read from the table is
        /// therefore never written back into an instance, and every instance reports 1.
        /// </summary>
        private const int Id = 1;

        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey)]
        public int PlatformDataId => Id;

        /// <summary>
        /// A plain integer column with no conversion. It is zero on a new instance.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int MaxDeviceLogId { get; set; }

        /// <summary>
        /// This value is not stored as it is; DeviceLogLastUpdateString below is the column that
        /// carries it. Every later NotMapped DateTimeOffset in this class has such a string twin.
        /// </summary>
        [NotMapped]
        public DateTimeOffset DeviceLogLastUpdate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceLogLastUpdateString
        {
            // Invariant formatting gives month/day/year and hours:minutes:seconds followed by the
            // offset, with no fractional seconds. A value that goes to the table and back
            // therefore loses its milliseconds but keeps its offset.
            get => DeviceLogLastUpdate.ToString(CultureInfo.InvariantCulture);
            // TryParse with the invariant culture reads the getter's own format. Null, empty or
            // malformed text yields MinValue instead of throwing. That is also the value a
            // never-set timestamp holds, so the two cases can't be told apart after loading.
            set => DeviceLogLastUpdate = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        [NotMapped]
        public DateTimeOffset DeviceListExportLastUpdate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceListExportLastUpdateString
        {
            // This uses the same invariant round trip as the pair above. The setter parses only
            // text in the invariant culture's pattern, so a change to the format in a getter must
            // be matched by its setter.
            get => DeviceListExportLastUpdate.ToString(CultureInfo.InvariantCulture);
            set => DeviceListExportLastUpdate = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        [NotMapped]
        public DateTimeOffset DiscoverLastUpdate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DiscoverLastUpdateString
        {
            get => DiscoverLastUpdate.ToString(CultureInfo.InvariantCulture);
            // A value the setter can't parse leaves DiscoverLastUpdate at MinValue rather than at
            // whatever it held before.
            set => DiscoverLastUpdate = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        [NotMapped]
        public DateTimeOffset UsbRefreshLastUpdate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string UsbRefreshLastUpdateString
        {
            get => UsbRefreshLastUpdate.ToString(CultureInfo.InvariantCulture);
            set => UsbRefreshLastUpdate = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        [NotMapped]
        public DateTimeOffset NetworkRefreshLastUpdate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string NetworkRefreshLastUpdateString
        {
            get => NetworkRefreshLastUpdate.ToString(CultureInfo.InvariantCulture);
            set => NetworkRefreshLastUpdate = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        [NotMapped]
        public DateTimeOffset ScheduleCheckLastUpdate { get; set; } = DateTimeOffset.MinValue;
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ScheduleCheckLastUpdateString
        {
            get => ScheduleCheckLastUpdate.ToString(CultureInfo.InvariantCulture);
            set => ScheduleCheckLastUpdate = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Starts as an empty list, so the JSON getter below has a list to serialize on a fresh
        /// instance.
        /// </summary>
        [NotMapped]
        public List<ScheduleTaskCyclicBaseDatetimeInfo> ScheduleTaskCyclicBaseDatetimeInfoList { get; set; } = new List<ScheduleTaskCyclicBaseDatetimeInfo>();
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ScheduleTaskCyclicBaseDatetimeInfoListString
        {
            // The whole list is serialized into one Text column on each read. Items added to or
            // removed from the list after loading are therefore picked up whenever this property
            // is read for saving.
            get => Util.JsonUtil.GetStringFromClassList<ScheduleTaskCyclicBaseDatetimeInfo>(ScheduleTaskCyclicBaseDatetimeInfoList);
            // Assigning replaces the list object entirely, so references to the old list held
            // elsewhere stop reflecting this instance. What JsonUtil returns for empty or
            // unreadable text decides what the list becomes.
            set => ScheduleTaskCyclicBaseDatetimeInfoList = Util.JsonUtil.GetClassListFromString<ScheduleTaskCyclicBaseDatetimeInfo>(value);
        }

        /// <summary>
        /// Stored through the Bool column type. It is false on a new instance.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool IsClientAzureConnected { get; set; }

        [NotMapped]
        public DateTimeOffset DeviceMasterSettingsLastUpdate { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceMasterSettingsLastUpdateString
        {
            get => DeviceMasterSettingsLastUpdate.ToString(CultureInfo.InvariantCulture);
            set => DeviceMasterSettingsLastUpdate = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Base and Next timestamps are separate columns. Nothing in this class derives one from
        /// the other or keeps Next later than Base.
        /// </summary>
        [NotMapped]
        public DateTimeOffset FirmwareUpdateCheckBaseDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string FirmwareUpdateCheckBaseDateTimeString
        {
            get => FirmwareUpdateCheckBaseDateTime.ToString(CultureInfo.InvariantCulture);
            set => FirmwareUpdateCheckBaseDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        [NotMapped]
        public DateTimeOffset FirmwareUpdateCheckNextDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string FirmwareUpdateCheckNextDateTimeString
        {
            get => FirmwareUpdateCheckNextDateTime.ToString(CultureInfo.InvariantCulture);
            set => FirmwareUpdateCheckNextDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Stored as given, with no conversion. It has no initializer, so it is null on a new
        /// instance, unlike the timestamp strings, which always format some value.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PcRegion { get; set; }

        /// <summary>
        /// Like PcRegion, this is plain text that may be null.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PcLanguage { get; set; }

        [NotMapped]
        public DateTimeOffset EdgeClientAzureCheckBaseDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string EdgeClientAzureCheckBaseDateTimeString
        {
            get => EdgeClientAzureCheckBaseDateTime.ToString(CultureInfo.InvariantCulture);
            // A parse failure silently resets EdgeClientAzureCheckBaseDateTime to MinValue, so a
            // damaged column reads the same as a value that was never set.
            set => EdgeClientAzureCheckBaseDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        [NotMapped]
        public DateTimeOffset EdgeClientAzureCheckNextDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string EdgeClientAzureCheckNextDateTimeString
        {
            get => EdgeClientAzureCheckNextDateTime.ToString(CultureInfo.InvariantCulture);
            // Like every setter here, this writes only the NotMapped property. The string itself
            // is never kept, so reading it back gives the reformatted value, not the text that was
            // loaded.
            set => EdgeClientAzureCheckNextDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }

        // the service's (010) cyclic schedules, kept like the pairs above
        [NotMapped]
        public DateTimeOffset AzureInstantTaskMaintenanceBaseDateTime { get; set; }
        /// <summary>
        /// This string is the only persisted form of AzureInstantTaskMaintenanceBaseDateTime.
        /// Renaming or removing it drops that value from storage even though the in-memory property
        /// remains.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string AzureInstantTaskMaintenanceBaseDateTimeString
        {
            get => AzureInstantTaskMaintenanceBaseDateTime.ToString(CultureInfo.InvariantCulture);
            set => AzureInstantTaskMaintenanceBaseDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset AzureInstantTaskMaintenanceNextDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string AzureInstantTaskMaintenanceNextDateTimeString
        {
            get => AzureInstantTaskMaintenanceNextDateTime.ToString(CultureInfo.InvariantCulture);
            set => AzureInstantTaskMaintenanceNextDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        /// <summary>
        /// Together with its Next partner, this timestamp is independent of the edge-client pair
        /// above, even though both pairs are stored the same way.
        /// </summary>
        [NotMapped]
        public DateTimeOffset ClientAzureCheckBaseDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientAzureCheckBaseDateTimeString
        {
            get => ClientAzureCheckBaseDateTime.ToString(CultureInfo.InvariantCulture);
            set => ClientAzureCheckBaseDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset ClientAzureCheckNextDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientAzureCheckNextDateTimeString
        {
            get => ClientAzureCheckNextDateTime.ToString(CultureInfo.InvariantCulture);
            set => ClientAzureCheckNextDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset ClientDeviceLogBaseDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientDeviceLogBaseDateTimeString
        {
            get => ClientDeviceLogBaseDateTime.ToString(CultureInfo.InvariantCulture);
            set => ClientDeviceLogBaseDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset ClientDeviceLogNextDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientDeviceLogNextDateTimeString
        {
            get => ClientDeviceLogNextDateTime.ToString(CultureInfo.InvariantCulture);
            set => ClientDeviceLogNextDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset ClientNotificationNetBaseDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientNotificationNetBaseDateTimeString
        {
            get => ClientNotificationNetBaseDateTime.ToString(CultureInfo.InvariantCulture);
            // Parsing uses DateTimeStyles.None, so the offset written by the getter is kept as it
            // is rather than converted to local time or UTC.
            set => ClientNotificationNetBaseDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset ClientNotificationNetNextDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientNotificationNetNextDateTimeString
        {
            get => ClientNotificationNetNextDateTime.ToString(CultureInfo.InvariantCulture);
            set => ClientNotificationNetNextDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset ClientNotificationUsbBaseDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientNotificationUsbBaseDateTimeString
        {
            get => ClientNotificationUsbBaseDateTime.ToString(CultureInfo.InvariantCulture);
            set => ClientNotificationUsbBaseDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset ClientNotificationUsbNextDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientNotificationUsbNextDateTimeString
        {
            get => ClientNotificationUsbNextDateTime.ToString(CultureInfo.InvariantCulture);
            set => ClientNotificationUsbNextDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset CyclicSendBFirstLogBaseDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CyclicSendBFirstLogBaseDateTimeString
        {
            get => CyclicSendBFirstLogBaseDateTime.ToString(CultureInfo.InvariantCulture);
            set => CyclicSendBFirstLogBaseDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset CyclicSendBFirstLogNextDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CyclicSendBFirstLogNextDateTimeString
        {
            get => CyclicSendBFirstLogNextDateTime.ToString(CultureInfo.InvariantCulture);
            set => CyclicSendBFirstLogNextDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        /// <summary>
        /// The DbMaintenance pair ends the class. Any new stored timestamp needs both a NotMapped
        /// property and a Text-column string twin in this shape, or its value is not persisted.
        /// </summary>
        [NotMapped]
        public DateTimeOffset DbMaintenanceBaseDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DbMaintenanceBaseDateTimeString
        {
            get => DbMaintenanceBaseDateTime.ToString(CultureInfo.InvariantCulture);
            set => DbMaintenanceBaseDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
        [NotMapped]
        public DateTimeOffset DbMaintenanceNextDateTime { get; set; }
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DbMaintenanceNextDateTimeString
        {
            get => DbMaintenanceNextDateTime.ToString(CultureInfo.InvariantCulture);
            set => DbMaintenanceNextDateTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue;
        }
    }

    /// <summary>
    /// One entry pairs an action type and a profile id with a base time. PlatformData stores a list
    /// of these as a single JSON column, so this class has no Db attributes of its own.
    /// </summary>
    public class ScheduleTaskCyclicBaseDatetimeInfo
    {
        public DeviceActionScenario.DeviceActionScenarioData.ActionType ActionTypeMainId { get; set; }
        public string ProfileId { get; set; }
        /// <summary>
        /// Defaults to the current local time, with the machine's offset, at construction. An entry
        /// created without a value therefore carries the moment it was built.
        /// </summary>
        public DateTimeOffset BaseDateTime { get; set; } = DateTimeOffset.Now;

    }

}

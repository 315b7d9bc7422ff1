/*
 * Kinds of profile a discovery automation can apply: four base values from 1 to 4 with many alias
 * names, plus ManageCertificate.
 */
namespace Umbrella.Common.Data.DiscoveryAutomation
{
    public enum ProfileType
    {
        StaticGroup = 1,
        DeviceLog = 2,
        Notification = 3,
        DeviceMasterSettings = 4,
        // used by 010 (the service)
        LogProfile = DeviceLog, DeviceLogProfile = DeviceLog, NotificationProfile = Notification, DeviceStatus = Notification,
        DeviceStatusProfile = Notification, DeviceSettingSaver = DeviceMasterSettings,
        // used by 014
        AddToGroup = StaticGroup,
        DeviceGroup = StaticGroup,
        DeviceLogAcquisition = DeviceLog,
        GroupProfile = StaticGroup,
        Log = DeviceLog,
        /// <summary>
        /// ManageCertificate is the only member with its own value outside 1–4. Casting any other
        /// int, including the default 0, gives an unnamed value.
        /// </summary>
        ManageCertificate = 3800,
        NotificationLogProfile = DeviceLog,
        NotificationStatusProfile = Notification,
        SendLog = DeviceLog,
        UserSettings = DeviceMasterSettings,
    }
}

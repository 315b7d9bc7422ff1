/*
 * Filter condition kinds with fixed numbers; 6 to 10 are unused and All stands apart at 3800, so
 * code matching these numbers depends on them staying fixed.
 */
namespace Bralenix.ViewModels.ContentVMs
{
    public enum ConditionType
    {
        ModelName = 1,

        IpAddress = 2,

        NodeName = 3,

        SerialNumber = 4,

        MacAddress = 5,

        SmartFilterId = 11,

        Location = 12,

        Contact = 13,

        AddToLog = 14,

        AddToNotification = 15,

        AddToGroup = 16,

        DeviceMasterSettings = 17,

        Client = 18,

        All = 3800,
    }
}

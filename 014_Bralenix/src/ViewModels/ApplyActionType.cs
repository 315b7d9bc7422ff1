/*
 * Explicit values start at 1, so zero, the default, names no member.
 */
namespace Bralenix.ViewModels
{
    public enum ApplyActionType
    {
        AddToGroup = 1,
        SendLog = 2,
        Notification = 3,
        DeviceMasterSettings = 4,
    }
}

/*
 * Operations on a task from the task tab; ShowTaskSettingsPageObservable receives one.
 */
namespace Bralenix.ViewModels
{
    public enum ActionTypeTaskTab
    {
        Detail,

        OpenLog,

        Export,

        Delete,

        Stop,

        Setting,

        SendMail,

        Deactivate,

        Activate,

        RunNow,
    }
}

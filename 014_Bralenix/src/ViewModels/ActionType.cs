/*
 * Tells an immediate action apart from instant and scheduled tasks.
 */
namespace Bralenix.ViewModels
{
    public enum ActionType
    {
        Action,

        InstantTask,

        ScheduleTask,
    }
}

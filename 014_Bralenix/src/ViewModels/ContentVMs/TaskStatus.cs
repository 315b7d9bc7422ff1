/*
 * All is first at zero; adding a member before WorkingStart changes its value.
 */
namespace Bralenix.ViewModels.ContentVMs
{
    /// <summary>
    /// タスク一覧のフィルター条件
    /// </summary>
    public enum TaskStatus
    {
        All,

        Waiting,

        Working,

        Active,

        Inactive,

        Stop,

        Completed,

        Error,

        Attention,

        WorkingStart,
    }
}

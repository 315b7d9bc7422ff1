namespace Umbrella.Common.Data.TaskLog
{
    /// <summary>
    /// タスクの種別
    /// </summary>
    public enum TaskType
    {
        /// <summary>即時</summary>
        InstantTask = 1,
        /// <summary>スケジュール</summary>
        ScheduledTask = 2,
        /// <summary>発見</summary>
        DiscoveryTask = 3,
    }
}

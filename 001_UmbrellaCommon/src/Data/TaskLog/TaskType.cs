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
        // used by 010 (the service)
        AutoProvisioning = 4, DeviceRefresh, DeviceStatusWrite, ExecHistory,
        Test = InstantTask, ByScenario = ScheduledTask, DeviceAutomation = DiscoveryTask,

    }
}

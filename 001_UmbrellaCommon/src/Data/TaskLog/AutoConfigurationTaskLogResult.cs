using System;
using System.Collections.Generic;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;

namespace Umbrella.Common.Data.TaskLog
{
    /// <summary>
    /// Each filter is paired with the device results it matched, kept as a list of tuples so order
    /// is preserved and the same filter may repeat.
    /// </summary>
    public class AutoConfigurationTaskLogResult
    {
        /// <summary>
        /// TargetDeviceFilterとDeviceResultの辞書
        /// </summary>
        public List<(TargetDeviceFilter, List<AutoConfigurationDeviceResult>)> AutoConfigurationFilterAndMatchDeviceResults { get; set; }
        /// <summary>
        /// DeviceActionScenario一覧
        /// </summary>
        public List<DeviceActionScenarioData> DeviceActionScenarioDataList { get; set; }
        /// <summary>
        /// TaskTrigger
        /// </summary>
        public TriggerType Trigger { get; set; }
        /// <summary>
        /// Started time
        /// </summary>
        public DateTimeOffset StartDateTime { get; set; }
    }

    /// <summary>
    /// Ignored results still carry a Result, so summaries must check Ignored before counting them.
    /// </summary>
    public class AutoConfigurationDeviceResult : DeviceResult
    {
        /// <summary>
        /// Configure not completed AvailableFunctionValues
        /// </summary>
        public List<DeviceActionScenarioData.ActionType> InCompleteFunctionList { get; set; }
        
        /// <summary>
        /// Whether to ignore the results of this device
        /// True if the results should be ignored.
        /// False if results are not ignored.
        /// </summary>
        public bool Ignored { get; set; }
    }
}

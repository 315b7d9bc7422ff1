/*
 * Holds one entry of an AutoConfigurationProfile's result list. It records the callback result,
 * the scenario actions that completed, the action types still incomplete, and the last action
 * executed, with an end time stored as invariant-culture text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;

namespace Umbrella.Common.Data.AutoProvisioning
{
    public class AutoConfigurationResult
    {
        /// <summary>
        /// The callback result and both lists start non-null, so callers can add to them without
        /// creating them first.
        /// </summary>
        public UmbrellaCallbackResult UmbrellaCallbackResult { get; set; } = new UmbrellaCallbackResult();
        public List<(DeviceActionScenarioData.ActionType, int?)> CompletedDeviceActionScenario { get; set; } = new List<(DeviceActionScenarioData.ActionType, int?)>();
        public List<DeviceActionScenarioData.ActionType> IncompleteSettingList { get; set; } = new List<DeviceActionScenarioData.ActionType>();
        public bool AlreadyApplied { get; set; }
        public bool Ignore { get; set; }
        /// <summary>
        /// Stays (default ActionType, 0) until it is assigned.
        /// </summary>
        public (DeviceActionScenarioData.ActionType, int) LastExecutedDeviceActionScenario { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public string EndTimeString
        {
            get { return EndTime.ToString(CultureInfo.InvariantCulture); }
            // Same parse rule as the profile's start time: text that does not parse gives
            // DateTimeOffset.MinValue.
            set { EndTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTimeOffset.MinValue; }
        }
    }
}

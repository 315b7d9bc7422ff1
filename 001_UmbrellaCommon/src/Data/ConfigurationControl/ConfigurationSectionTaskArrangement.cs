using Umbrella.Common.Data.DeviceActionScenario;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>The task types 014's instant task list arranges by client rather than by device.</summary>
    public static class ConfigurationSectionTaskArrangement
    {
        public static class InstantTaskType
        {
            public const DeviceActionScenarioData.ActionType PowerOn = DeviceActionScenarioData.ActionType.PowerOn;
        }
    }
}

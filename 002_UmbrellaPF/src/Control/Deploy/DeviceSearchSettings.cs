using Umbrella.Common.Data.ConfigurationControl;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// The configuration a deploy run reads its limits from (ParallelTaskExecutor: connection.max);
    /// the programs set it from their setting.ini before a run.
    /// </summary>
    public static class DeviceSearchSettings
    {
        public static ConfigurationControl Config { get; set; } = new ConfigurationControl();

        /// <summary>Takes the configuration a run was started with (MicrosoftUniversalPrint, Deploy).</summary>
        public static void UpdateDeviceTarget(ConfigurationControl config)
        {
            Config = config ?? new ConfigurationControl();
        }
    }
}

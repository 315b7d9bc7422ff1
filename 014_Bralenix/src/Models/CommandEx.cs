using Umbrella.Common.Data.DeviceActionScenario;

namespace Bralenix.Models
{
    /// <summary>
    /// A command name with the task it concerns and the status that task reached, as
    /// MainWindowViewModel.ModifyTask reads it.
    /// </summary>
    public class CommandEx
    {
        public string Command { get; set; }

        public DeviceActionScenarioData.TaskStatus Status { get; set; }

        public long? ScenarioId { get; set; }
    }
}

/*
 * Carries one entry's UI state, optional result, setting profile and an untyped command state; a
 * null ResultType means no result is set.
 */
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models
{
    public class SettingState
    {
        public UIState UIState { get; set; }
        public ResultType? ResultType { get; set; }
        public SettingProfile SettingProfile { get; set; }
        public object CommandState { get; set; }
    }
}

/*
 * Selects between the AutomationFlow and SetPwdForUnConfiguredDev flow modes.
 */
namespace Bralenix.ViewModels.AutomationFlow
{
    public enum AutomationFlowMode
    {
        AutomationFlow,

        SetPwdForUnConfiguredDev,
    }
}

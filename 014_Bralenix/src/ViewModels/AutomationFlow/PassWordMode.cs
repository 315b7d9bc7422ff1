/*
 * Whether the password is left unchanged or changed.
 */
namespace Bralenix.ViewModels.AutomationFlow
{
    public enum PassWordMode
    {
        NoChange,

        Change,
    }
}

/*
 * Whether an update uses the latest version or a sent file.
 */
namespace Bralenix.ViewModels.AutomationFlow
{
    public enum UpdateMode
    {
        Latest,

        SendFile,
    }
}

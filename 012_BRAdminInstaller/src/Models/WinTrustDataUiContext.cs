/*
 * Fixed uint codes 0 and 1 that give the user-interface context value.
 */
namespace BRAdmin.Installer.Models
{
    enum WinTrustDataUiContext : uint
    {
        Execute = 0,
        Install = 1
    }
}

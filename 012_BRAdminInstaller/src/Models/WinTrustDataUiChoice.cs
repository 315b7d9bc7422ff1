/*
 * Fixed uint codes, starting at 1, that select the user-interface choice value.
 */
namespace BRAdmin.Installer.Models
{
    enum WinTrustDataUiChoice : uint
    {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4
    }
}

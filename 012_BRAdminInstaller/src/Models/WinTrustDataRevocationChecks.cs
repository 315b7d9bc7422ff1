/*
 * Fixed uint codes, where zero means no revocation checking is requested.
 */
namespace BRAdmin.Installer.Models
{
    enum WinTrustDataRevocationChecks : uint
    {
        None = 0x00000000,
        WholeChain = 0x00000001
    }
}

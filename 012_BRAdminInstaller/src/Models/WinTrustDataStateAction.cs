/*
 * Fixed uint codes from 0 to 4 that choose the state action value.
 */
namespace BRAdmin.Installer.Models
{
    enum WinTrustDataStateAction : uint
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }
}

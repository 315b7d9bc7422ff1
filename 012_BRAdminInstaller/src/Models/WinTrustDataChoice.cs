/*
 * Codes backed by uint with fixed values, kept stable for passing to native code.
 */
namespace BRAdmin.Installer.Models
{
    enum WinTrustDataChoice : uint
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5
    }
}

/*
 * The file or purpose for which a password dialog asks.
 */
namespace Bralenix.ViewModels
{
    public enum PasswordDialogType
    {
        EdpkFilePassword,
        CreateIniFilePassword,
        TypeIniFilePassword,
        ZipFilePassword,
    }
}

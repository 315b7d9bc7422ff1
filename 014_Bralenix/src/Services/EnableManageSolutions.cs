/*
 * Chooses whether all solution management is enabled or only Ls_CustomUi.
 */
namespace Bralenix.Services
{
    public enum EnableManageSolutions
    {
        All,
        Ls_CustomUi,
    }
}

/*
 * File kinds for an open dialog: text only, or text and CSV.
 */
namespace Bralenix.ViewModels
{
    public enum OpenDlgType
    {
        TextSupport = 0,
        TextCsvSupport = 1,
    }
}

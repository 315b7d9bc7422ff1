/*
 * Kinds of transferred file; Other, zero, is the default value.
 */
namespace Umbrella.Common.Data.TransferredFiles
{
    public enum FileType
    {
        Other = 0,
        Template = 1,
        Database = 2,
    }
}

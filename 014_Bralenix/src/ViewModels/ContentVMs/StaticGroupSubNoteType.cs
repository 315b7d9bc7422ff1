/*
 * Counts from zero to three, each name matching its value.
 */
namespace Bralenix.ViewModels.ContentVMs
{
    public enum StaticGroupSubNoteType
    {
        None = 0,

        One = 1,

        Two = 2,

        Three = 3,
    }
}

/*
 * None means no operation; the other members choose renaming, a new group or a new sub group.
 */
namespace Bralenix.ViewModels
{
    public enum CreateNoteGroupOrRenameEnum
    {
        None,

        Rename,

        NewGroup,

        NewSubGroup,
    }
}

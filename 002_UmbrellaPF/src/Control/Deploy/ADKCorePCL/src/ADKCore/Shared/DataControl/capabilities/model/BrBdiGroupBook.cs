/*
 * Declares the group phone book, which adds only the group caps interface to BrBdiPhoneBook.
 */
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    public class BrBdiGroupBook : BrBdiPhoneBook, IBrGroupPhoneBookCaps
    {
    }
}

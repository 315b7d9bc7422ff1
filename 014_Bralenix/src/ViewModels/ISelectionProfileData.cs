/*
 * Contract for one selectable enum option: its message, its enum value, a selected flag, and a
 * converter from any item to text.
 */
using System;
using Reactive.Bindings;

namespace Bralenix.ViewModels
{
    public interface ISelectionProfileData<TSelection> where TSelection : Enum
    {
        string Message { get; }

        TSelection Selection { get; }

        ReactiveProperty<bool> IsSelected { get; }

        string EnumItemToMessageConverter(TSelection item);
    }
}

/*
 * Wraps a condition type as a bindable menu entry. Its command runs a caller-supplied action with
 * whatever ConditionType value the command is executed with, and it is enabled or disabled by the
 * IsEnable flag.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Reactive.Linq;

namespace Bralenix.ViewModels
{
    public class MenuItemViewModel : ViewModel
    {
        public ReactiveProperty<ContentVMs.ConditionType> ConditionType { get; }
        public ReactiveProperty<bool> IsEnable { get; }
        public ReactiveCommand<ContentVMs.ConditionType> Command { get; }       
        public MenuItemViewModel(ContentVMs.ConditionType conditionType, Action<ContentVMs.ConditionType> action, bool isEnable = true)
        {
            ConditionType = new ReactiveProperty<ContentVMs.ConditionType>(conditionType);
            IsEnable = new ReactiveProperty<bool>(isEnable);
            // The command's CanExecute follows IsEnable directly, so setting IsEnable.Value to
            // false disables the command at once.
            Command = IsEnable.Select(n => n).ToReactiveCommand<ContentVMs.ConditionType>();
            Command.Subscribe(action);
        }
    }
}

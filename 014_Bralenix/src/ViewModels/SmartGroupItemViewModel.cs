/*
 * Holds one smart-group row as bindable properties for name, id, checked state and enabled state;
 * IsEnable defaults to true, and the selection dialog overwrites it after construction.
 */
using System.Windows;
using Reactive.Bindings;
using Livet;
using System.Collections.Generic;
using Bralenix.ViewModels.ContentVMs;

namespace Bralenix.ViewModels
{
    public class SmartGroupItemViewModel : ViewModel
    {
        public ReactiveProperty<string> Name { get; }

        public ReactiveProperty<string> Id { get; }

        public ReactiveProperty<bool> IsSelect { get; }

        public ReactiveProperty<bool> IsEnable { get; }

        /// <summary>
        /// Created here with no subscription of its own; any handling is attached by its users.
        /// </summary>
        public ReactiveCommand<List<DeviceDataVm>> CheckCommand { get; } = new ReactiveCommand<List<DeviceDataVm>>();

        public SmartGroupItemViewModel(string name, string id, bool isSelected, bool isEnable = true)
        {
            Name = new ReactiveProperty<string>(name);
            IsSelect = new ReactiveProperty<bool>(isSelected);
            this.IsEnable = new ReactiveProperty<bool>(isEnable);
            this.Id = new ReactiveProperty<string>(id);
        }
    }
}

/*
 * Holds one selectable dashboard period option: its label, whether it is a custom range, and a
 * period value that defaults to 1. Its command can execute only while the option is custom.
 */
using System.Reactive.Linq;
using Livet;
using Reactive.Bindings;

namespace Bralenix.ViewModels.Dashboard
{
    public class PeriodItemViewModel : ViewModel
    {
        public ReactiveProperty<string> Name { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<bool> IsCustomize { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<int> Period { get; } = new ReactiveProperty<int>();

        public ReactiveCommand Command { get; }

        public PeriodItemViewModel(string name, bool isCustomize, int period = 1)
        {
            this.Name.Value = name;
            this.IsCustomize.Value = isCustomize;
            this.Period.Value = period;

            // Select(x => x) passes IsCustomize through unchanged, so CanExecute follows every
            // later change to it.
            this.Command = this.IsCustomize.Select(x => x).ToReactiveCommand();
        }
    }
}

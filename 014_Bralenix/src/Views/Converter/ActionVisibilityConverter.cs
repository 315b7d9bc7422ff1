/*
 * Shows or hides action buttons from a flag and hands the same collection back to the binding. It
 * works by setting each button view model's IsVisible value as a side effect, so the object it
 * returns is the collection it was given, not a visibility value.
 */
namespace Bralenix.Views.Converter
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    using Bralenix.ViewModels;

    internal class ActionVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var vm = (ObservableCollection<ActionButtonViewModel>)values[0];

            // When the flag in values[1] is true, every button becomes visible. When it is false,
            // only buttons after the first two are collapsed; for five buttons, items 3 to 5
            // collapse and the first two keep their current visibility.
            if ((bool)values[1])
            {
                vm.ToList().ForEach(action =>
                {
                    action.IsVisible.Value = System.Windows.Visibility.Visible;
                });
            }
            else
            {
                vm.Skip(2).ToList().ForEach(action =>
                {
                    action.IsVisible.Value = System.Windows.Visibility.Collapsed;
                });
            }

            return vm;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

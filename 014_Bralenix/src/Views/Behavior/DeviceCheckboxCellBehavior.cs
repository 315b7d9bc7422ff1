/*
 * Replaces a checkbox's own toggle on left press: the box is set to the inverse of the Parent
 * row's IsSelected, and the press is swallowed.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views.Behavior
{
    public class DeviceCheckboxCellBehavior: Microsoft.Xaml.Behaviors.Behavior<CheckBox>
    {
        public static readonly DependencyProperty ParentProperty = DependencyProperty.Register("Parent", typeof(DataGridRow), typeof(DeviceCheckboxCellBehavior));

        public DataGridRow Parent
        {
            get => (DataGridRow)GetValue(ParentProperty);
            set => SetValue(ParentProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseLeftButtonDown += OnClicked;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewMouseLeftButtonDown -= OnClicked;
        }

        private void OnClicked(object sender, RoutedEventArgs e)
        {
            // Example: if the row is selected, the box becomes unchecked, and if it is not,
            // checked, whatever the box showed before.
            AssociatedObject.IsChecked = !Parent.IsSelected;
            // Handling the preview press keeps the CheckBox from toggling itself on top of the
            // value just set.
            e.Handled = true;
        }
    }
}

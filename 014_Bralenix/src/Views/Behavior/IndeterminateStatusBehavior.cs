/*
 * Intercepts a left press on a checkbox that is already fully checked. Instead of letting the box
 * move to its next state, it runs CheckCommand with a copy of DeviceList and swallows the press. A
 * box whose IsChecked is false or null receives the click as usual.
 */
using Bralenix.ViewModels.ContentVMs;
using Microsoft.Xaml.Behaviors;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bralenix.Views.Behavior
{
    public class IndeterminateStatusBehavior: Microsoft.Xaml.Behaviors.Behavior<CheckBox>
    {
        public static readonly DependencyProperty CheckCommandProperty =
            DependencyProperty.Register(nameof(CheckCommand), typeof(ICommand), typeof(IndeterminateStatusBehavior));
        public static readonly DependencyProperty DeviceListProperty =
            DependencyProperty.Register(nameof(DeviceList), typeof(IList<DeviceDataVm>), typeof(IndeterminateStatusBehavior));

        public ICommand CheckCommand
        {
            get => (ICommand)GetValue(CheckCommandProperty);
            set => SetValue(CheckCommandProperty, value);
        }
        public IList<DeviceDataVm> DeviceList
        {
            get => (IList<DeviceDataVm>)GetValue(DeviceListProperty);
            set => SetValue(DeviceListProperty, value);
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
            if (AssociatedObject.IsChecked == true)
            {
                // Select(n => n).ToList() hands the command a new list, so later changes to
                // DeviceList do not alter what the command received.
                CheckCommand.Execute(DeviceList.Select(n => n).ToList());
                // Handling the preview press keeps the box checked unless the command changes it.
                e.Handled = true;
            }
        }
    }
}

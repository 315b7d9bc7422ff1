/*
 * Keeps keyboard focus inside a TextBox while its text is empty or already in the list of existing
 * profile names, and runs a bound command so the view can react with an error. The check runs in
 * the preview phase of losing focus, so focus cannot leave the box until the name is non-empty and
 * not in the list.
 */
using Microsoft.Xaml.Behaviors;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bralenix.Views.Behavior
{
    public class CheckProfileNameBehavior: Microsoft.Xaml.Behaviors.Behavior<TextBox>
    {
        public static readonly DependencyProperty ExistProfileNameListProperty =
            DependencyProperty.Register("ExistProfileNameList", typeof(List<string>), typeof(CheckProfileNameBehavior));
        public static readonly DependencyProperty ShowErrorMessageCommandProperty =
            DependencyProperty.Register(nameof(ShowErrorMessageCommand), typeof(ICommand), typeof(CheckProfileNameBehavior));

        public List<string> ExistProfileNameList
        {
            get => (List<string>)GetValue(ExistProfileNameListProperty);
            set => SetValue(ExistProfileNameListProperty, value);
        }
        public ICommand ShowErrorMessageCommand
        {
            get => (ICommand)GetValue(ShowErrorMessageCommandProperty);
            set => SetValue(ShowErrorMessageCommandProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewLostKeyboardFocus += LostKeyboardFocus;
        }

        void LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Contains compares with ordinal, case-sensitive string equality, so "Home" and "home"
            // count as different names, and whitespace-only text is not treated as empty.
            if (ExistProfileNameList.Contains(AssociatedObject.Text) || AssociatedObject.Text == string.Empty)
            {
                // Marking the preview event handled cancels the focus move and leaves the caret in
                // this box.
                e.Handled = true;
                ShowErrorMessageCommand?.Execute(null);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewLostKeyboardFocus -= LostKeyboardFocus;
        }
    }
}

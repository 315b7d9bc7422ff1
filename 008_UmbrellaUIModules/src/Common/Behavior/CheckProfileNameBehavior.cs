/*
 * Keeps keyboard focus inside a profile-name TextBox while its text is empty or already in
 * ExistProfileNameList, and runs the bound command to show an error instead. Both settings are
 * dependency properties so they can be bound from the view model. The check runs only on the
 * preview of losing keyboard focus, not while typing.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using UmbrellaUIModules.Common.Helper;

namespace UmbrellaUIModules.Common.Behavior
{
    public class CheckProfileNameBehavior : Behavior<TextBox>
    {
        #region Dependency

        public static readonly DependencyProperty ExistProfileNameListProperty = DependencyProperty.Register(nameof(ExistProfileNameList), typeof(List<string>), typeof(CheckProfileNameBehavior));
        public static readonly DependencyProperty ShowErrorMessageCommandProperty = DependencyProperty.Register(nameof(ShowErrorMessageCommand), typeof(ICommand), typeof(CheckProfileNameBehavior));

        public ICommand ShowErrorMessageCommand
        {
            get => (ICommand)GetValue(ShowErrorMessageCommandProperty);
            set => SetValue(ShowErrorMessageCommandProperty, value);
        }

        public List<string> ExistProfileNameList
        {
            get => (List<string>)GetValue(ExistProfileNameListProperty);
            set => SetValue(ExistProfileNameListProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewLostKeyboardFocus += LostKeyboardFocus;
        }

        private void LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Contains uses default string equality, so "Work" and "work" count as different
            // names.
            if (ExistProfileNameList.Contains(AssociatedObject.Text) || AssociatedObject.Text == string.Empty)
            {
                // Marking the preview event handled cancels the focus change, so the caret stays
                // in the box until the name is changed.
                e.Handled = true;
                // The command runs with a null parameter; when no command is bound, nothing
                // happens beyond keeping focus.
                ShowErrorMessageCommand?.Execute(null);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewLostKeyboardFocus -= LostKeyboardFocus;
        }

        #endregion
    }
}

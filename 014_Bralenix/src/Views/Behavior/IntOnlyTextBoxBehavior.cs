/*
 * Strips every non-digit character from a TextBox whenever its text stops parsing as an int, then
 * moves the caret to the end.
 */
using Microsoft.Xaml.Behaviors;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Bralenix.Views.Behavior
{
    public class IntOnlyTextBoxBehavior: Microsoft.Xaml.Behaviors.Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += AssociatedObject_TextChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
            base.OnDetaching();
        }

        private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            var f = (TextBox)sender;

            // Text that already parses is kept, so "-5" survives, while "12a3" becomes "123" and a
            // lone "-" becomes empty.
            if (!int.TryParse(f.Text, out _))
            {
                f.Text = Regex.Replace(f.Text, "[^0-9]", "");
                f.SelectionStart = f.Text.Length;
            }
        }
    }
}

/*
 * A TextBox that selects all its text whenever it gains focus, puts "0" back into an empty box
 * when focus leaves, and turns the first mouse click into a plain focus.
 */
using System.Windows;

namespace UmbrellaUIModules.Views.UserControls
{
    internal class TextBoxEx : System.Windows.Controls.TextBox
    {
        public TextBoxEx()
        {
            GotFocus += (s, e) =>
            {
                SelectAll();
            };

            LostFocus += (s, e) =>
            {
                if (string.IsNullOrEmpty(Text))
                {
                    Text = "0";
                }
            };
            PreviewMouseDown += (s, e) =>
            {
                if (IsFocused)
                {
                    return;
                }

                // Handling the click keeps the TextBox from placing the caret, which would undo
                // the SelectAll done in GotFocus.
                e.Handled = true;
                Focus();
            };
        }
    }
}

/*
 * A menu that runs the base keyboard-focus-within change handling and discards any exception it
 * throws instead of letting it propagate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    public class CustomMenu : Menu
    {
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                base.OnIsKeyboardFocusWithinChanged(e);
            }
            catch { }
            
        }
    }
}

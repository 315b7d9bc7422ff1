using System.Windows;

namespace BRAdmin.Installer.Views.Helper
{
    public static class WindowHelper
    {
        /// <summary>
        /// Shows the window modally, centred on its owner or, with no owner, on the screen.
        /// </summary>
        public static bool? ShowDialogOnCenter(Window window, Window owner)
        {
            window.Owner = owner;
            window.WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            return window.ShowDialog();
        }
    }
}

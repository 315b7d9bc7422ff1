using System.Windows;

namespace BRAdmin.Installer.Services
{
    /// <summary>
    /// Dialogs the installer shows.
    /// </summary>
    public static class MainWindowService
    {
        /// <summary>
        /// With an owner the message box stays over that window. Without one it opens with no owner
        /// window.
        /// </summary>
        public static void ShowErrorDialog(string message, Window owner)
        {
            var title = Properties.Resources.Title;
            if (owner == null)
            {
                MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(owner, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

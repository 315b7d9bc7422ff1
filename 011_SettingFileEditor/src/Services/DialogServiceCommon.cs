/*
 * Base class for modal dialog services. It fixes an owner window at construction, falling back to
 * the application's main window, and shows each dialog centred on that owner and hidden from the
 * taskbar.
 */
using System;
using System.Windows;

namespace SettingFileEditor.Services
{
    public abstract class DialogServiceCommon
    {
        public DialogServiceCommon(Window owner = null) => OwnerWindow = owner ?? Application.Current.MainWindow;

        protected bool? ShowDialog(Window targetWindow)
        {
            if (targetWindow == null)
            {
                throw new ArgumentNullException(nameof(targetWindow));
            }

            targetWindow.Owner = OwnerWindow;
            targetWindow.ShowInTaskbar = false;
            targetWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            return targetWindow.ShowDialog();
        }

        protected Window OwnerWindow { get; }
    }
}

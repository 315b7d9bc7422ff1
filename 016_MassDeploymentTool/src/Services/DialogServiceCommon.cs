/*
 * Base for the dialog services: shows a window modally, parented to and centred on an owner, and
 * returns the window's dialog result.
 */
using System;
using System.Linq;
using System.Windows;

namespace MassDeploymentTool.Services
{
    public abstract class DialogServiceCommon
    {
        public DialogServiceCommon(Window owner = null)
        {
            this.OwnerWindow = owner;
        }

        protected bool? ShowDialog(Window targetWindow)
        {
            if (targetWindow == null)
            {
                throw new ArgumentNullException(nameof(targetWindow));
            }

            // The owner is the one given to the constructor, else the currently active window,
            // else the main window.
            var owner = OwnerWindow ?? Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive) ?? Application.Current.MainWindow;

            // Only a loaded window is used as owner; otherwise the dialog opens without one.
            if (owner.IsLoaded)
            {
                targetWindow.Owner = owner;
            }
            targetWindow.ShowInTaskbar = false;
            targetWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            return targetWindow.ShowDialog();
        }

        protected Window OwnerWindow { get; }
    }
}

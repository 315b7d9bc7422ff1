/*
 * Shared modal display for the dialog services. It picks an owner window in a fixed order: the one
 * given to the constructor, then the process window whose handle matches the Win32 active window,
 * then the application main window. The dialog is hidden from the taskbar, centered on its owner,
 * and its nullable DialogResult is returned.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace UmbrellaUIModules.Services
{
    public abstract class DialogServiceCommon
    {
        protected DialogServiceCommon(Window? owner = null)
        {
            OwnerWindow = owner;
        }

        protected Window? OwnerWindow { get; }

        protected bool? ShowDialog(Window targetWindow)
        {
            var ownerWindow = OwnerWindow ?? ActiveWindowGetter.Get() ?? Application.Current.MainWindow;

            // An owner is assigned only if it has finished loading; otherwise the dialog opens
            // without one.
            if (ownerWindow is not null && ownerWindow.IsLoaded)
            {
                targetWindow.Owner = ownerWindow;
            }

            targetWindow.ShowInTaskbar = false;
            targetWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return targetWindow.ShowDialog();
        }
    }

    internal class ActiveWindowGetter
    {
        /// <summary>
        /// Returns null when no window of this application has the handle reported as active.
        /// </summary>
        public static Window? Get()
        {
            var windowHandle = NativeMethods.GetActiveWindow();
            return Application.Current.Windows
                .OfType<Window>()
                .FirstOrDefault(window => new WindowInteropHelper(window).Handle == windowHandle);
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
            [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
            public static extern IntPtr GetActiveWindow();
        }
    }
}

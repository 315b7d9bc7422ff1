/*
 * Finds which of the application's WPF windows is active by asking Win32 for the active window
 * handle and matching it against each window's interop handle.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Bralenix.Views.Helper
{
    internal class ActiveWindowGetter
    {
        public static Window Get()
        {
            var windowHandle = NativeMethods.GetActiveWindow();
            // GetActiveWindow only sees windows of the calling thread. If no window's handle
            // matches, the result is null.
            return Application.Current.Windows.OfType<Window>()
                .SingleOrDefault( window => new WindowInteropHelper( window ).Handle == windowHandle );
        }

        private static class NativeMethods
        {
            [DllImport( "user32.dll" )]
            [DefaultDllImportSearchPaths( DllImportSearchPath.System32 )]
            public static extern IntPtr GetActiveWindow();
        }
    }
}

/*
 * Imports user32 calls that read and change a window's style value, move or resize it, and send it
 * messages. Each import loads user32.dll only from the system directory. GetWindowLong and
 * SetWindowLong pass 32-bit int values. SendMessage uses CharSet.Auto, which picks the Unicode
 * entry point on Windows NT.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Bralenix.Views.Helper
{
    internal static class NativeMethods
    {
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hWnd, int index);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hWnd, int index, int newStyle);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, uint flags);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace UmbrellaUIModules.Views.Helper;

public static class WindowHelper
{
    private const int GwlStyle = -16;
    private const int WsSysMenu = 0x00080000;

    /// <summary>
    /// Removes the system menu and with it the title-bar close button; the window handle must
    /// exist (call from OnSourceInitialized).
    /// </summary>
    public static void RemoveCloseButton(Window window)
    {
        var handle = new WindowInteropHelper(window).Handle;
        NativeMethods.SetWindowLong(handle, GwlStyle, NativeMethods.GetWindowLong(handle, GwlStyle) & ~WsSysMenu);
    }

    private static class NativeMethods
    {
        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);
    }
}

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace UmbrellaUIModules.Views.Helper;

public static class IconHelper
{
    private const int GwlExStyle = -20;
    private const int WsExDlgModalFrame = 0x0001;
    private const int SwpNoSize = 0x0001;
    private const int SwpNoMove = 0x0002;
    private const int SwpNoZorder = 0x0004;
    private const int SwpFrameChanged = 0x0020;
    private const uint WmSetIcon = 0x0080;

    /// <summary>
    /// Removes the title-bar icon; the window handle must exist (call from OnSourceInitialized).
    /// </summary>
    public static void RemoveIcon(this Window window)
    {
        // The handle is zero until the window's source is initialized, and then none of the calls
        // below reach a window.
        var handle = new WindowInteropHelper(window).Handle;
        var exStyle = NativeMethods.GetWindowLong(handle, GwlExStyle);
        // OR keeps the existing extended styles; the modal-frame style gives a frame drawn without
        // an icon.
        NativeMethods.SetWindowLong(handle, GwlExStyle, exStyle | WsExDlgModalFrame);
        // wParam 0 clears the small icon and 1 clears the big one.
        NativeMethods.SendMessage(handle, WmSetIcon, IntPtr.Zero, IntPtr.Zero);
        NativeMethods.SendMessage(handle, WmSetIcon, new IntPtr(1), IntPtr.Zero);
        // The frame change is applied only with SwpFrameChanged; the other flags keep position,
        // size and Z order, so the zeros are ignored.
        NativeMethods.SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, SwpNoMove | SwpNoSize | SwpNoZorder | SwpFrameChanged);
    }

    private static class NativeMethods
    {
        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, int flags);

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}

/*
 * Puts a native window above other windows through the Win32 SetWindowPos call.
 */
using System;
using System.Runtime.InteropServices;

namespace SettingFileEditor.Views.Helper
{
    public static class WindowHelper
    {
        static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        const int SWP_NOSIZE = 0x0001;
        const int SWP_NOMOVE = 0x0002;

        public static void SetWindowTop(IntPtr hWnd)
        {
            if (hWnd != IntPtr.Zero)
            {
                // With the no-size and no-move flags, the zero position and size are ignored and
                // only the Z order changes; a zero handle is skipped.
                NativeMethods.SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
            }
        }

        internal static class NativeMethods
        {
            /// <summary>
            /// Restricts loading of user32.dll to the system directory.
            /// </summary>
            [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
            [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
            internal extern static bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);
        }
    }
}

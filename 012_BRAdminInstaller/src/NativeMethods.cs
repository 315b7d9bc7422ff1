/*
 * Declares user32 GetWindowLong and SetWindowLong for reading and writing a window's 32-bit value
 * at index nIndex. DefaultDllImportSearchPaths limits DLL loading to System32.
 */
using System;
using System.Runtime.InteropServices;

namespace BRAdmin.Installer
{
    static class NativeMethods
    {
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}

/*
 * Keeps a file path in unmanaged memory inside a sequential layout marshaled as Unicode, whose
 * field order must match the native structure. The constructor allocates the string, and Dispose
 * frees it.
 */
using System;
using System.Runtime.InteropServices;

namespace BRAdmin.Installer.Models
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    class WinTrustFileInfo : IDisposable
    {
        uint structSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
        IntPtr pszFilePath;
        IntPtr hFile = System.IntPtr.Zero;
        IntPtr pgKnownSubject = System.IntPtr.Zero;

        public WinTrustFileInfo(string filePath)
        {
            pszFilePath = Marshal.StringToCoTaskMemAuto(filePath);
        }

        public void Dispose()
        {
            if (pszFilePath != System.IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pszFilePath);
                // Zeroing the pointer makes a repeated Dispose call skip freeing.
                pszFilePath = System.IntPtr.Zero;
            }
        }
    }
}

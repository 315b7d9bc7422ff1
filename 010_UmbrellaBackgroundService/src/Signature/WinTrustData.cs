using System;
using System.Runtime.InteropServices;

namespace Umbrella.BackgroundService.Signature
{
    /// <summary>
    /// Wrapping class for native WINTRUST_DATA structure: a file subject checked without user
    /// interface and without revocation checks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class WinTrustData : IDisposable
    {
        uint structSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
        IntPtr policyCallbackData = IntPtr.Zero;
        IntPtr sipClientData = IntPtr.Zero;
        WinTrustDataUiChoice uiChoice = WinTrustDataUiChoice.None;
        WinTrustDataRevocationChecks revocationChecks = WinTrustDataRevocationChecks.None;
        WinTrustDataChoice unionChoice = WinTrustDataChoice.File;
        IntPtr fileInfoPtr;
        WinTrustDataStateAction stateAction = WinTrustDataStateAction.Ignore;
        IntPtr stateData = IntPtr.Zero;
        IntPtr urlReference = IntPtr.Zero;
        WinTrustDataProvFlags provFlags = WinTrustDataProvFlags.RevocationCheckNone;
        WinTrustDataUiContext uiContext = WinTrustDataUiContext.Execute;
        IntPtr signatureSettings = IntPtr.Zero;

        /// <summary>
        /// Copies the file information into unmanaged memory that the structure points at.
        /// </summary>
        public WinTrustData(WinTrustFileInfo fileInfo)
        {
            fileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
        }

        /// <summary>
        /// Free the copied file information.
        /// </summary>
        public void Dispose()
        {
            if (fileInfoPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(fileInfoPtr);
                fileInfoPtr = IntPtr.Zero;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SettingFileEditor.Models;

namespace Umbrella.Common.Util.Security
{
    /// <summary>
    /// The signature check 007, 011, 012 and 016 run at start: every .dll and .exe under the
    /// program's folder must pass WinVerifyTrust (WINTRUST_ACTION_GENERIC_VERIFY_V2), or the check
    /// throws. The WINTRUST_DATA choices are 011's (Models/NativeMethod.cs, built here).
    /// </summary>
    public static class WinVerifyTrustClass
    {
        private const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";
        private static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = false)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern uint WinVerifyTrust([In] IntPtr hwnd, [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionId, [In] WinTrustData pWvtData);

        public static void VerifySignatureCurrentFolderAndSubFolder()
        {
            var folder = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
            if (folder == null)
            {
                throw new Exception();
            }

            var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => new[] { ".dll", ".exe" }.Contains(Path.GetExtension(f).ToLowerInvariant()));
            if (!files.All(VerifySignature))
            {
                throw new Exception("-1");
            }
        }

        public static bool VerifySignature(string fileName)
        {
            try
            {
                using (var fileInfo = new WinTrustFileInfo(fileName))
                using (var data = new WinTrustData(fileInfo))
                {
                    return WinVerifyTrust(InvalidHandleValue, new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2), data) == 0;
                }
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The WINTRUST_DATA block WinVerifyTrust reads: one file, no user interface, no revocation
    /// check. It holds the file information in unmanaged memory until disposed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    class WinTrustData : IDisposable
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
        string urlReference = null;
        uint provFlags = 0x10; // WTD_REVOCATION_CHECK_NONE
        WinTrustDataUiContext uiContext = WinTrustDataUiContext.Execute;

        public WinTrustData(WinTrustFileInfo fileInfo)
        {
            fileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
        }

        public void Dispose()
        {
            if (fileInfoPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(fileInfoPtr);
                fileInfoPtr = IntPtr.Zero;
            }
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    class WinTrustFileInfo : IDisposable
    {
        uint structSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
        IntPtr pszFilePath;
        IntPtr hFile = IntPtr.Zero;
        IntPtr pgKnownSubject = IntPtr.Zero;

        public WinTrustFileInfo(string filePath)
        {
            pszFilePath = Marshal.StringToCoTaskMemAuto(filePath);
        }

        public void Dispose()
        {
            if (pszFilePath != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pszFilePath);
                pszFilePath = IntPtr.Zero;
            }
        }
    }
}

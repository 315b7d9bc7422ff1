using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SettingCommand
{
    /// <summary>
    /// The signature check at every start: each .exe and .dll under the program's folder must pass
    /// WinVerifyTrust (generic Authenticode verify action), else the check throws.
    /// </summary>
    public class WinVerifyTrustClass
    {
        const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        /// <summary>
        /// A handle value of -1 asks WinVerifyTrust to show no user interface.
        /// </summary>
        static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionId, [In] WinTrustData pWvtData);

        public static void VerifySignatureCurrentFolderAndSubFolder()
        {
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
            if (path == null)
            {
                throw new Exception();
            }

            var files = Directory.GetFiles(path, "*", SearchOption.AllDirectories)
                .Where(fileName => Path.GetExtension(fileName).ToLower() is ".dll" or ".exe")
                .ToList();
            if (!VerifySignatureOfFileList(files).result)
            {
                throw new Exception("-1");
            }
        }

        public static (bool result, List<(string file, WinVerifyTrustResult status)> results) VerifySignatureOfFileList(List<string> fileList)
        {
            try
            {
                var results = fileList.Select(file => (file, VerifySignatureWithResult(file))).ToList();
                return (results.All(x => x.Item2 == WinVerifyTrustResult.Success), results);
            }
            catch
            {
                return (false, null);
            }
        }

        static WinVerifyTrustResult VerifySignatureWithResult(string filename)
        {
            try
            {
                using var fileInfo = new WinTrustFileInfo(filename);
                using var data = new WinTrustData(fileInfo);
                return WinVerifyTrust(InvalidHandleValue, new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2), data);
            }
            catch
            {
                // A failure to call counts as unsigned, never as a pass.
                return WinVerifyTrustResult.FileNotSigned;
            }
        }
    }

    public enum WinVerifyTrustResult : uint
    {
        Success = 0,
        FileNotSigned = 0x800B0100,
    }

    /// <summary>
    /// The native WINTRUST_FILE_INFO structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustFileInfo : IDisposable
    {
        uint structSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
        IntPtr pszFilePath;
        IntPtr hFile = IntPtr.Zero;
        IntPtr pgKnownSubject = IntPtr.Zero;

        public WinTrustFileInfo(string filePath)
        {
            pszFilePath = Marshal.StringToCoTaskMemUni(filePath);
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

    /// <summary>
    /// The native WINTRUST_DATA structure for a file subject: no UI, no revocation check,
    /// verify state action.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustData : IDisposable
    {
        uint structSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
        IntPtr policyCallbackData = IntPtr.Zero;
        IntPtr sipClientData = IntPtr.Zero;
        uint uiChoice = 2;
        uint revocationChecks = 0;
        uint unionChoice = 1;
        IntPtr fileInfoPtr;
        uint stateAction = 0;
        IntPtr stateData = IntPtr.Zero;
        string urlReference = null;
        uint provFlags = 0x00000010;
        uint uiContext = 0;
        IntPtr signatureSettings = IntPtr.Zero;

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
}

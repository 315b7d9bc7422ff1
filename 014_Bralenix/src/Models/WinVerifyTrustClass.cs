/*
 * Checks the digital signatures of files through the native WinVerifyTrust function.
 * VerifySignatureCurrentFolderAndSubFolder collects every .dll and .exe below the entry assembly's
 * folder and passes them to VerifySignatureOfFileList. That method calls VerifySignature for each
 * file, which gets the native status from VerifySignatureWithResult and pairs it with a success
 * flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Bralenix.Models;

public class WinVerifyTrustClass
{
    private const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";
    private static readonly IntPtr InvalidHandleValue = new(-1);

    [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = false)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionId, [In] WinTrustData pWvtData);

    public static void VerifySignatureCurrentFolderAndSubFolder()
    {
        string currentDllExeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
        // GetDirectoryName returns null when the entry assembly or its location is null, so
        // verification stops here with an exception.
        if (currentDllExeDir == null)
        {
            throw new Exception();
        }

        if (!VerifySignatureOfFileList(Directory.GetFiles(currentDllExeDir, "*", SearchOption.AllDirectories).ToList().Where(fileName =>
        {
            // The extension is lowercased, so "A.DLL" and "b.Exe" both qualify; files with any
            // other extension or none are skipped.
            var fileLower = Path.GetExtension(fileName).ToLower();
            return fileLower == ".dll" || fileLower == ".exe";
        }).ToList()).result)
        {
            // Thrown when any file fails verification, and also when the list check itself hit an
            // exception.
            throw new Exception("-1");
        }
    }

    public static (bool result, List<(string file, WinVerifyTrustResult signingResult)>) VerifySignatureOfFileList(List<string> fileList)
    {
        try
        {
            // An empty list passes, because All over no items is true. Any exception discards the
            // partial results and returns (false, null), so callers must allow a null list.
            var fileResultList = fileList.Select(file => (file, signingResult: VerifySignature(file).errorType)).ToList();
            return (fileResultList.All(x => x.signingResult == WinVerifyTrustResult.Success), fileResultList);
        }
        catch
        {
            return (false, null);
        }
    }

    public static (bool result, WinVerifyTrustResult errorType) VerifySignature(string fileName)
    {
        var result = VerifySignatureWithResult(fileName);
        switch (result)
        {
            case WinVerifyTrustResult.Success:
                return (true, result);
            default:
                return (false, result);
        }
    }

    private static WinVerifyTrustResult VerifySignatureWithResult(string filename)
    {
        try
        {
            Guid wintrust_action_generic_verify_v2 = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);
            using WinTrustFileInfo winTrustFileInfo = new WinTrustFileInfo(filename);
            using WinTrustData winTrustData = new WinTrustData(winTrustFileInfo);
            return WinVerifyTrust(InvalidHandleValue, wintrust_action_generic_verify_v2, winTrustData);
        }
        catch
        {
            // Any managed exception during setup, the call or disposal is reported as
            // FileNotSigned instead of being thrown.
            return WinVerifyTrustResult.FileNotSigned;
        }
    }
}

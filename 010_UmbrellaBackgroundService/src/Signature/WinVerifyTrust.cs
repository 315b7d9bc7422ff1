using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Umbrella.BackgroundService.Signature
{
    /// <summary>
    /// WinVerifyTrust processing block.
    /// </summary>
    public class WinVerifyTrustClass
    {
        /// <summary>
        /// Action GUID for the generic Authenticode policy check passed to WinVerifyTrust.
        /// </summary>
        const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        /// <summary>
        /// A handle value of -1 asks WinVerifyTrust to show no user interface.
        /// </summary>
        static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// Native WinVerifyTrust call.
        /// </summary>
        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern WinVerifyTrustResult
        WinVerifyTrust(
            [In] IntPtr hwnd,
            [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionId,
            [In] WinTrustData pWvtData);

        /// <summary>
        /// From the folder where the executable is located, check the signature of the file with the extension .exe or .dll.
        /// </summary>
        public static void VerifySignatureCurrentFolderAndSubFolder()
        {
            // The entry assembly may be null, for example when called from unmanaged code;
            // GetDirectoryName then returns null and the check stops.
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
            if (path == null)
            {
                throw new Exception();
            }

            // Checks every .exe and .dll under the executable folder, including subfolders;
            // matching on the lowercased extension makes it case insensitive.
            var result = VerifySignatureOfFileList(
                Directory.GetFiles(path, "*", SearchOption.AllDirectories).ToList()
                        .Where(fileName =>
                        {
                            var ext = Path.GetExtension(fileName).ToLower();
                            return ext is ".dll" or ".exe";
                        })
                        .ToList());

            // A single unverified file fails the whole check; callers see an exception, not a
            // return value.
            if (!result.fingerprint)
            {
                throw new Exception("-1");
            }
        }

        /// <summary>
        /// Verify  the signature of the file in the list.
        /// </summary>
        /// <param name="fileList">List of file names to check.</param>
        /// <returns>If all the signatures are legitimate, return true.</returns>
        public static (bool fingerprint, List<(string fileName, WinVerifyTrustResult status)> result) VerifySignatureOfFileList(List<string> fileList)
        {
            // Any exception during enumeration gives (false, null), so callers must handle a null
            // list.
            try
            {
                var result = fileList.Select(file =>
                {
                    return (file, VerifySignature(file).status);
                }).ToList();

                // Only Success counts; any other status, including a file that failed to open,
                // fails the whole list. An empty list gives true.
                return (result.All(x => x.status is WinVerifyTrustResult.Success), result);
            }
            catch
            {
                return (false, null);
            }
        }

        /// <summary>
        /// Check the signature of a module or executable file.
        /// Parameter: fileName is the name of the module or executable file to check.
        /// </summary>
        /// <param name="fileName">File name to check.</param>
        /// <returns>Whether the signature is trusted, and the verification status.</returns>
        static (bool isFingerprintTrusted, WinVerifyTrustResult status) VerifySignature(String fileName)
        {
            // Every status except Success maps to untrusted; the named cases and the default
            // branch give the same result.
            WinVerifyTrustResult status = VerifySignatureWithResult(fileName);

            return status switch
            {
                WinVerifyTrustResult.Success => (true, status),
                WinVerifyTrustResult.FileNotSigned => (false, status),
                WinVerifyTrustResult.SignatureOrFileCorrupt => (false, status),
                WinVerifyTrustResult.HashMismatch => (false, status),
                WinVerifyTrustResult.NotSignedError => (false, status),
                WinVerifyTrustResult.ExecutionFailed => (false, status),
                WinVerifyTrustResult.TimestampVerificationFailed => (false, status),
                WinVerifyTrustResult.UntrustedRoot => (false, status),
                WinVerifyTrustResult.UntrustedTestRoot => (false, status),
                WinVerifyTrustResult.SubjectExplicitlyDistrusted => (false, status),
                WinVerifyTrustResult.SubjectCertificateRevoked => (false, status),
                WinVerifyTrustResult.SubjectCertificateExpired => (false, status),
                WinVerifyTrustResult.UntrustedSubPublisher => (false, status),
                _ => (false, status),
            };
        }

        /// <summary>
        /// Check the signatures of the module or executable file.
        /// Parameter: filename is the name of the module or executable file to check.
        /// </summary>
        /// <param name="filename">File name to check.</param>
        /// <returns>Result, return != 0 indicates error.</returns>
        static WinVerifyTrustResult VerifySignatureWithResult(String filename)
        {
            // Both wrappers are disposed before returning so the unmanaged path string is freed
            // even if the native call throws.
            try
            {
                var guidAction = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);

                using var wtfiledata = new WinTrustFileInfo(filename);
                using var wtdata = new WinTrustData(wtfiledata);

                return WinVerifyTrust(InvalidHandleValue, guidAction, wtdata);
            }
            catch
            {
                // Any managed failure while building or calling is reported as unsigned, so it
                // counts as a failed check and never as a pass.
                return WinVerifyTrustResult.FileNotSigned;
            }
        }
    }

    /// <summary>
    /// Wrapping class for native WINTRUST_FILE_INFO structure.
    /// </summary>

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustFileInfo : IDisposable
    {
        /// Size of this structure.
        uint structSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));

        /// File path name   
        IntPtr pszFilePath;

        /// Open file handle
        IntPtr hFile = IntPtr.Zero;

        /// Known GUID pointer of subject, specify NULL
        IntPtr pgKnownSubject = IntPtr.Zero;

        /// <summary>
        /// Convert the given file path to native WINTRUST_FILE_INFO.
        /// </summary>
        /// <param name="filePath">File path to check.</param>
        public WinTrustFileInfo(string filePath)
        {
            // The string is unmanaged memory, so Dispose must be called to free it.
            pszFilePath = Marshal.StringToCoTaskMemAuto(filePath);
        }

        /// <summary>
        /// Free allocated pointer.
        /// </summary>
        public void Dispose()
        {
            // Zeroing the pointer after freeing makes a second Dispose call do nothing.
            if (pszFilePath != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pszFilePath);
                pszFilePath = IntPtr.Zero;
            }
        }
    }
}

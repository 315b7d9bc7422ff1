/*
 * Reads license texts embedded as manifest resources of the entry assembly, named from that
 * assembly's name plus a Resources path. The EULA resource is chosen by the current UI culture
 * with an English fallback. It is returned as bytes, a stream, UTF-8 text or a SHA-256 hash.
 * InnerFileReader does the actual resource lookup for both the EULA and OSS readers. NeedsMdtEula
 * checks for MassDeploymentTool.exe beside the entry assembly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Umbrella.Common.Util
{
    public class MdtEulaUtil
    {
        public static byte[] GetEulaFileHash()
        {
            var bytes = GetEulaByteData(GetPath());
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                return sha256.ComputeHash(bytes);
            }
        }

        public static MemoryStream GetMemoryStream()
        {
            return new InnerFileReader(GetPath()).GetMemoryStream();
        }

        public static string Get()
        {
            var data = GetEulaByteData(GetPath());
            return data != null ? Encoding.UTF8.GetString(data) : null;
        }

        private static string GetPath()
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            // Tries the full language tag, then the two-letter name with "nn" mapped to "nb", then
            // "en": for nn-NO that is ...EULA.nn-NO.rtf, then ...EULA.nb.rtf, then ...EULA.en.rtf.
            var paths = new[]
            {
                CreatePath(culture.IetfLanguageTag),
                CreatePath(Regex.Replace(culture.TwoLetterISOLanguageName, "^nn$", "nb"))
            };
            return paths.FirstOrDefault(f => new InnerFileReader(f).IsExist()) ?? CreatePath("en");
        }

        private static string CreatePath(string languageName)
        {
            return Assembly.GetEntryAssembly()?.GetName().Name + ".Resources.EULA." + languageName + ".rtf";
        }

        private static byte[] GetEulaByteData(string eulaFilePath)
        {
            return new InnerFileReader(eulaFilePath).GetByteData();
        }
        public static bool NeedsMdtEula()
        {
            var mdtExecutablePath = Assembly.GetEntryAssembly()?.Location;
            return mdtExecutablePath != null && new FileInfo(Path.Combine(new FileInfo(mdtExecutablePath).Directory?.FullName ?? string.Empty, "MassDeploymentTool.exe")).Exists;
        }
    }

    public class OssFileReader
    {
        public static MemoryStream GetMemoryStream()
        {
            const string ossLicenseFile = "license.rtf";
            var path = Assembly.GetEntryAssembly()?.GetName().Name + ".Resources.OSS." + ossLicenseFile;

            return new InnerFileReader(path).GetMemoryStream();
        }
    }

    internal class InnerFileReader
    {
        internal InnerFileReader(string innerFilePath)
        {
            InnerFilePath = innerFilePath;
        }

        internal MemoryStream GetMemoryStream()
        {
            var data = GetByteData();
            return data != null ? new MemoryStream(data) : null;
        }

        internal byte[] GetByteData()
        {
            using (var stream = Assembly.GetEntryAssembly()?.GetManifestResourceStream(InnerFilePath))
            {
                if (stream == null)
                {
                    return null;
                }
                var bytes = new byte[stream.Length];
                // Uses a single Read and returns null unless it filled the whole buffer, so
                // callers get either the full resource or null. A missing resource also gives
                // null.
                return stream.Read(bytes, 0, bytes.Length) == bytes.Length ? bytes : null;
            }
        }

        internal bool IsExist()
        {
            try
            {
                var data = GetByteData();
                // A resource counts as present only if it has at least one byte; any exception
                // counts as absent.
                return data != null && data.Any();
            }
            catch
            {
                return false;
            }
        }

        internal string InnerFilePath { get; }
    }
}

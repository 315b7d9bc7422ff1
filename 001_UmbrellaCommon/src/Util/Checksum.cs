/*
 * Hashes a string's UTF-8 bytes with MD5, SHA-1 or SHA-256 and writes the digest as uppercase hex.
 * GetHashFilePath calls GetFileChecksum, builds one "hash name" line, writes it to a temporary
 * file whose extension matches the algorithm, and returns both the path and the text. A failed
 * hash or a non-zero write result comes back as a null value, not as an exception.
 */
using Umbrella.Common.Data.ConfigurationControl;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Umbrella.Common.Util
{
    public static class Checksum
    {
        private const string ExtensionMd5 = ".md5";
        private const string ExtensionSha1 = ".sha1";
        private const string ExtensionSha256 = ".sha256";
        private const string ChecksumFileName = "checksum";

        /// <summary>
        /// Hashes the UTF-8 encoding of the given text, not any file on disk. Any exception, such
        /// as a null fileContent rejected by GetBytes, is swallowed and yields null.
        /// ChecksumType.None and unlisted values also yield null.
        /// </summary>
        public static string GetFileChecksum(string fileContent, ChecksumType hash = ChecksumType.Md5)
        {
            try
            {
                var encoding = new UTF8Encoding();
                var fileData = encoding.GetBytes(fileContent);

                byte[] fileHash;
                switch (hash)
                {
                    case ChecksumType.Md5:
                        using (var cryptoHash = new MD5CryptoServiceProvider())
                        {
                            fileHash = cryptoHash.ComputeHash(fileData);
                        }

                        break;
                    case ChecksumType.Sha1:
                        using (var cryptoHash = new SHA1CryptoServiceProvider())
                        {
                            fileHash = cryptoHash.ComputeHash(fileData);
                        }

                        break;
                    case ChecksumType.Sha256:
                        using (var cryptoHash = new SHA256CryptoServiceProvider())
                        {
                            fileHash = cryptoHash.ComputeHash(fileData);
                        }

                        break;
                    case ChecksumType.None:
                    default:
                        return null;
                }

                // Each byte becomes two uppercase hex digits (0x0A gives "0A"), so MD5, SHA-1 and
                // SHA-256 give 32, 40 and 64 characters.
                return fileHash.Aggregate(string.Empty,
                    (current, b) => current + b.ToString("X2", CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns (null, empty string) on a None algorithm, an empty logFileName, a null checksum
        /// or a non-zero FileWrite result. Otherwise the path is the temp folder plus "checksum"
        /// and the algorithm's extension, e.g. checksum.sha256.
        /// </summary>
        public static (string tempToSaveFile, string hashFileContents) GetHashFilePath(string logFileName,
            string fileContent, ChecksumType hash = ChecksumType.Md5)
        {
            var hashFileContents = new System.Collections.Generic.List<string>();
            if (hash == ChecksumType.None || string.IsNullOrEmpty(logFileName))
            {
                return (null, string.Empty);
            }

            string hashValue = null;

            string tempHashFile = Path.GetTempPath() + ChecksumFileName;
            hashValue = GetFileChecksum(fileContent, hash);
            if (!string.IsNullOrEmpty(hashValue))
            {
                // The hex digest and the log file name are separated by one space. The list holds
                // at most this one entry, so the join below adds no separator.
                hashFileContents.Add(hashValue + " " + logFileName);
            }

            if (!hashFileContents.Any())
            {
                return (null, string.Empty);
            }

            if (hash == ChecksumType.Md5)
            {
                tempHashFile += ExtensionMd5;
            }
            else if (hash == ChecksumType.Sha1)
            {
                tempHashFile += ExtensionSha1;
            }
            else if (hash == ChecksumType.Sha256)
            {
                tempHashFile += ExtensionSha256;
            }

            var hashFileData = string.Join(Environment.NewLine, hashFileContents);
            // The file is written as UTF-8 with no byte-order mark and no trailing newline.
            if (FileUtil.FileWrite(tempHashFile, hashFileData, new UTF8Encoding(false)) != 0)
            {
                return (null, string.Empty);
            }

            // Only the returned text gets a CRLF ending, so it is two characters longer than the
            // file content.
            hashFileData += "\r\n";

            return (tempHashFile, hashFileData);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Util
{
    /// <summary>
    /// File operations that report their outcome as a FileState instead of throwing.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// Normal and Safe are Success (0), and FileNotExist is FileNotFound. They can't be
        /// separate case labels, and ToString of 0 may give any of the three names.
        /// </summary>
        public enum FileState
        {
            Success = 0,
            Normal = Success,
            Safe = Success,
            FileNotFound,
            FileNotExist = FileNotFound,
            AccessDeny,
            DenyAccessByAcl,
            Disable,
            FileSize0,
            FileCopyError,
            FileWriteError,
            FileReadError
        }

        public enum DeleteFileAndParentFolderResult
        {
            Succeed,
            FileDeleteFailed,
            FolderDeleteFailed
        }

        /// <summary>
        /// Only FileReadThreadSafe takes this lock. The write, copy and delete methods don't, and
        /// it does not keep out other processes.
        /// </summary>
        private static readonly object FileLock = new object();

        /// <summary>Reads all lines; other threads of this process are kept out meanwhile.</summary>
        public static Tuple<FileState, List<string>> FileReadThreadSafe(string path)
        {
            lock (FileLock)
            {
                try
                {
                    // File.Exists is also false for a path the process may not see or that is
                    // invalid, so those report FileNotFound rather than AccessDeny.
                    if (!File.Exists(path))
                    {
                        // Failures return an empty list, never null.
                        return Tuple.Create(FileState.FileNotFound, new List<string>());
                    }
                    // FileShare.ReadWrite lets the file be read while another handle has it open
                    // for writing. A narrower share would fail there with an IOException, reported
                    // as FileReadError.
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream))
                    {
                        var lines = new List<string>();
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            lines.Add(line);
                        }
                        return Tuple.Create(FileState.Success, lines);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    return Tuple.Create(FileState.AccessDeny, new List<string>());
                }
                catch (Exception e)
                {
                    Logger.Error(LogCategory.FileUtil, e.Message);
                    return Tuple.Create(FileState.FileReadError, new List<string>());
                }
            }
        }

        /// <summary>Whether the file can be opened for reading, and if not, why.</summary>
        public static FileState CheckFileReadPermission(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return FileState.FileNotFound;
                }
                using (File.OpenRead(path))
                {
                }
                // A readable but empty file is FileSize0, not Safe.
                return new FileInfo(path).Length == 0 ? FileState.FileSize0 : FileState.Safe;
            }
            catch (UnauthorizedAccessException)
            {
                return FileState.DenyAccessByAcl;
            }
            catch (Exception)
            {
                // Other failures, such as a sharing violation or a bad path, are Disable.
                return FileState.Disable;
            }
        }

        public static FileState FileWrite(string path, string contents, Encoding encoding)
        {
            // A null encoding makes File.WriteAllText throw, which comes back as FileWriteError.
            return Run(() => File.WriteAllText(path, contents, encoding), FileState.FileWriteError);
        }

        /// <summary>
        /// Unlike FileWrite, throws as File.WriteAllText does: its callers catch the write errors
        /// (PathTooLongException and others) and report them.
        /// </summary>
        public static FileState WriteAllText(string path, string contents, Encoding encoding = null)
        {
            // The default is UTF-8 without a byte order mark.
            File.WriteAllText(path, contents, encoding ?? new UTF8Encoding(false));
            return FileState.Success;
        }

        public static FileState WriteAllBytes(string path, byte[] bytes)
        {
            return Run(() => File.WriteAllBytes(path, bytes), FileState.FileWriteError);
        }

        public static FileState FileCopy(string source, string destination, bool overwrite)
        {
            if (!File.Exists(source))
            {
                return FileState.FileNotFound;
            }
            return Run(() => File.Copy(source, destination, overwrite), FileState.FileCopyError);
        }

        public static FileState FileDelete(string path)
        {
            // Deleting a missing file in an existing folder does not throw, so it reports Success.
            return Run(() => File.Delete(path), FileState.FileWriteError);
        }

        /// <summary>Copies the file into a new folder under the temp folder; null when that fails.</summary>
        public static string CopyFileToTempFolder(string path)
        {
            // Each call gets its own new 32-hex-digit folder, so copies of files with the same
            // name never collide.
            var destination = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), Path.GetFileName(path));
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            return FileCopy(path, destination, true) == FileState.Success ? destination : null;
        }

        /// <summary>Deletes the file, then its folder when that is left empty.</summary>
        public static DeleteFileAndParentFolderResult DeleteFileAndParentFolder(string path)
        {
            // The file goes first, because its folder can only be empty after it.
            if (FileDelete(path) != FileState.Success)
            {
                return DeleteFileAndParentFolderResult.FileDeleteFailed;
            }
            try
            {
                var folder = Path.GetDirectoryName(path);
                // A folder still holding anything is left in place, and the result is still
                // Succeed.
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
                {
                    Directory.Delete(folder);
                }
                return DeleteFileAndParentFolderResult.Succeed;
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.FileUtil, e.Message);
                return DeleteFileAndParentFolderResult.FolderDeleteFailed;
            }
        }

        /// <summary>The file's hash as lower-case hex; algorithm is a HashAlgorithm name (SHA256 when none is given).</summary>
        public static string ComputeHashHex(string path, string algorithm)
        {
            // Hyphens are dropped, so "SHA-256" becomes "SHA256". An unknown name makes Create
            // return null and the call throw; unlike the other methods, failures here throw.
            using (var hash = HashAlgorithm.Create(string.IsNullOrEmpty(algorithm) ? "SHA256" : algorithm.Replace("-", string.Empty)))
            using (var stream = File.OpenRead(path))
            {
                // Two lower-case hex digits per byte, so a SHA-256 hash gives 64 characters.
                return string.Concat(hash.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Access denied comes back as AccessDeny without a log entry; any other exception is
        /// logged and mapped to failure.
        /// </summary>
        private static FileState Run(Action action, FileState failure)
        {
            try
            {
                action();
                return FileState.Success;
            }
            catch (UnauthorizedAccessException)
            {
                return FileState.AccessDeny;
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.FileUtil, e.Message);
                return failure;
            }
        }
    }
}

/*
 * Packs files into zip archives, optionally AES-encrypted with a key derived from a password, and
 * unpacks them again. The same namespace group also holds a plain data holder for device usage
 * details and two file-system helpers. FilePackager's archive methods build a zip at the path a
 * FileEncryptionHandler supplies and then call its Encrypt; the extract methods call Decrypt first
 * and then read the zip at that same path, with CleanUp run in finally to delete any temporary
 * file. When EncryptInfo is null, the base handler works on the target file directly and its
 * Encrypt and Decrypt do nothing, so the same flow yields plain zips. All AES work goes through
 * CreateAesManaged, so every encrypt and decrypt path shares one key derivation and one IV, in
 * memory or on disk.
 */
namespace Umbrella.Common.Util.DetailsUsage
{
    #region using 

    using Umbrella.Common.Log;
    using Umbrella.Common.Data.Log;
    using System;
    using System.IO;
    using System.Linq;

    #endregion

    /// <summary>
    /// Holds descriptive and counter values for one device as settable strings; the page counts are
    /// strings too, so any parsing into numbers is left to whoever reads them.
    /// </summary>
    public class DetailsUsage
    {
        public DetailsUsage()
        {
        }

        public string ModelName { get; set; }

        public string NodeName { get; set; }

        public string IpAddress { get; set; }

        public string MacAddress { get; set; }

        public string SerialNumber { get; set; }

        public string Location { get; set; }

        public string Contact { get; set; }

        public string TotalPageRangeCount { get; set; }

        public string ColorPageRangeCount { get; set; }

        public string MonochromePageRangeCount { get; set; }
    }

}
namespace Umbrella.Common.Util.Deploy
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Text;
    using System.Security.Cryptography;
    using System.Linq;

    using Ionic.Zip;
    using Umbrella.Common.Log;
    using Umbrella.Common.Data.Log;
    using Umbrella.Common.Data.Deploy;
    using System.Threading.Tasks;

    /// <summary>
    /// Instance methods need a working folder for temporary files, given once to the constructor;
    /// the static methods work only on the files, folders or byte arrays passed to them.
    /// </summary>
    public class FilePackager
    {
        /// <summary>
        /// Marker matched against lowercased file names by the archive methods: exactly one packed
        /// item must contain it. Because Contains is used and not EndsWith, a name such as
        /// 'a.json.bak' also counts as a match.
        /// </summary>
        private readonly static string sNativeSettingFile = ".json";
        /// <summary>
        /// Folder handed to every handler this instance creates; encrypted archive and extract runs
        /// put their GUID-named temporary zip files here.
        /// </summary>
        private readonly DirectoryInfo _workingDirectory;

        /// <summary>The kind of device or file the encryption is for; every kind uses the same key scheme here.</summary>
        public enum Model
        {
            /// <summary>
            /// The aliases below all share the value 0 with Other, so they compare equal to it and
            /// to each other; Specified, Ads4_Cds3 and CDS3 take 1, 2 and 3.
            /// </summary>
            Other,
            // the name the setting file editor (011) gives it
            AESCBCPKCS5 = Other,
            // used by 002 (vendor list, ODM scanner packages)
            Specified,
            Ads4_Cds3,
            CDS3,
            // the names 002's Mapply (.edpk) and MUP registration give the AES kind
            FileFormat = Other,
            AESCrypto = Other,
            // the name 004 (remote deployment) gives it
            AES = Other,
            // the name 007 (SettingCommand) gives it for .edpk packages
            DkeyPassword = Other,
            // the name the mass deployment tool (016) gives it
            NHSO2 = Other
        }

        /// <summary>
        /// Carries the password that CreateAesManaged hashes into the key, plus the fixed IV text.
        /// Password must be set before any encrypt or decrypt call, or key derivation throws.
        /// </summary>
        public class EncryptInfo
        {
            public EncryptInfo()
            {
                // Every instance gets the same IV, so a package made with one password can be
                // opened by any EncryptInfo holding that password, with no IV stored in the file.
                this.IV = sIV;
            }

            /// <summary>
            /// Chains to the parameterless constructor, so the IV and key scheme come out the same
            /// whatever model is passed.
            /// </summary>
            public EncryptInfo(Model model) : this()
            {
            }

            public string Password { get; set; }
            public string IV { get; }
            /// <summary>
            /// Its UTF-8 bytes become the AES IV, which must be exactly 16 bytes to match the
            /// 128-bit block size set in CreateAesManaged, or assigning the IV throws.
            /// </summary>
            private static readonly string sIV = "95C03FD5-5C21-4C";
        }

        /// <summary>
        /// The base class is the no-encryption case: it works on the target file itself, and its
        /// Encrypt, Decrypt and CleanUp do nothing. GetFileEncryptionHandler returns the private
        /// subclass instead when encryption info is given.
        /// </summary>
        public class FileEncryptionHandler
        {
            /// <summary>
            /// Routes the zip through a temporary file. Archiving saves the zip to WorkingFilePath,
            /// and Encrypt then writes its ciphertext to the target; extracting has Decrypt write
            /// the plaintext zip from the target to WorkingFilePath.
            /// </summary>
            private class FileEncryptionHandlerImplementation : FileEncryptionHandler
            {
                private readonly EncryptInfo _encryption;
                private readonly FileInfo _workingFile;
                public override string WorkingFilePath { get { return _workingFile.FullName; } }

                public FileEncryptionHandlerImplementation(
                    FileInfo targetFile, EncryptInfo eInfo, DirectoryInfo workingFolder) : base(targetFile)
                {
                    _encryption = eInfo;
                    // The temp path is only chosen by name here; no file exists there until the
                    // zip is saved or Decrypt writes it.
                    _workingFile = CreateTempFile(workingFolder);
                }

                public override bool Encrypt()
                {
                    return EncryptFile(_workingFile, _targetFile, _encryption);
                }

                public override bool Decrypt()
                {
                    return DecryptFile(_targetFile, _workingFile, _encryption);
                }

                /// <summary>
                /// Deletes the temporary plaintext zip; callers run this in finally, so it is
                /// removed whether packing or unpacking succeeded or not.
                /// </summary>
                public override void CleanUp()
                {
                    if (_workingFile.Exists)
                    {
                        _workingFile.Delete();
                    }
                }
            }

            public virtual void CleanUp()
            {
                // do nothing 
            }
            private readonly FileInfo _targetFile;
            public FileInfo TargetFileHandle { get { return _targetFile; } }
            /// <summary>
            /// Without encryption, the zip is read from or written to the target file itself.
            /// </summary>
            public virtual string WorkingFilePath { get { return _targetFile.FullName; } }

            public FileEncryptionHandler(FileInfo targetFile)
            {
                _targetFile = targetFile;
            }

            /// <summary>
            /// Null encryption info selects the pass-through base handler, so callers use one code
            /// path for plain and encrypted archives.
            /// </summary>
            public static FileEncryptionHandler GetFileEncryptionHandler(
                FileInfo targetFile, EncryptInfo encryptionInfo, DirectoryInfo workingFolder)
            {
                if (encryptionInfo != null)
                {
                    return new FileEncryptionHandlerImplementation(targetFile, encryptionInfo, workingFolder);
                }
                else
                {
                    return new FileEncryptionHandler(targetFile);
                }
            }

            public virtual bool Encrypt()
            {
                return true;
            }

            public virtual bool Decrypt()
            {
                return true;
            }


            /// <summary>
            /// Streams the source through an AES encryptor into the target, which is created or
            /// overwritten. Returns false for a missing source or null target, and logs and returns
            /// false on any exception, such as a null password failing in key derivation.
            /// </summary>
            public static bool EncryptFile(FileInfo sourceFile, FileInfo targetFile, EncryptInfo eInfo)
            {
                try
                {
                    if (sourceFile == null || !sourceFile.Exists || targetFile == null)
                    {
                        return false;
                    }

                    AesManaged aes = CreateAesManaged(eInfo);

                    using (FileStream fs = sourceFile.OpenRead())
                    {
                        // Declared outside the using so the finally can dispose it if creating the
                        // encryptor or the CryptoStream throws before the CryptoStream takes it
                        // over.
                        FileStream fds = null;
                        try
                        {
                            fds = targetFile.Open(FileMode.Create, FileAccess.Write);

                            using (ICryptoTransform transfrom = aes.CreateEncryptor())
                            {
                                using (CryptoStream crs = new CryptoStream(fds, transfrom, CryptoStreamMode.Write))
                                {
                                    // From here the CryptoStream owns the file stream and closes
                                    // it on dispose; clearing the local keeps finally from
                                    // disposing it a second time.
                                    fds = null;

                                    byte[] buffer = new byte[1024];
                                    int length;
                                    // Copies in 1 KB chunks. Flush only pushes whole blocks; the
                                    // padded last block is written when the CryptoStream is
                                    // disposed at the end of its using.
                                    while ((length = fs.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        crs.Write(buffer, 0, length);
                                        crs.Flush();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (fds != null)
                            {
                                fds.Dispose();
                            }
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error(
                        LogCategory.Deploy,
                        $"[{nameof(FileEncryptionHandler)}] {nameof(FileEncryptionHandler.EncryptFile)} has failed. " + ex.Message);
                    return false;
                }
            }

            /// <summary>
            /// Mirror of EncryptFile: reads the source through an AES decryptor and writes
            /// plaintext to the target, creating or overwriting it. A wrong password usually shows
            /// up as a padding error, which is caught, logged and returned as false.
            /// </summary>
            internal static bool DecryptFile(FileInfo sourceFile, FileInfo targetFile, EncryptInfo eInfo)
            {
                try
                {
                    if (sourceFile == null || !sourceFile.Exists || targetFile == null)
                    {
                        return false;
                    }

                    AesManaged aes = CreateAesManaged(eInfo);

                    FileStream fds = null;
                    try
                    {
                        fds = sourceFile.OpenRead();

                        using (ICryptoTransform transfrom = aes.CreateDecryptor())
                        {
                            using (CryptoStream crs = new CryptoStream(fds, transfrom, CryptoStreamMode.Read))
                            {
                                // Ownership of the source stream passes to the CryptoStream here,
                                // the same hand-off as in EncryptFile.
                                fds = null;
                                using (FileStream fs = targetFile.Open(FileMode.Create, FileAccess.Write))
                                {
                                    byte[] buffer = new byte[1024];
                                    int length;
                                    while ((length = crs.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        fs.Write(buffer, 0, length);
                                        fs.Flush();
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (fds != null)
                        {
                            fds.Dispose();
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error(
                        LogCategory.Deploy,
                        $"[{nameof(FileEncryptionHandler)}] {nameof(FileEncryptionHandler.DecryptFile)} has failed. " + ex.Message);
                    return false;
                }
            }



            /// <summary>
            /// Picks a GUID-named path in the working folder that does not yet exist; if about a
            /// hundred regenerated names in a row all collide, it throws instead of looping on.
            /// </summary>
            private static FileInfo CreateTempFile(DirectoryInfo workingFolder)
            {
                int count = 0;
                var filePath = Path.Combine(workingFolder.FullName, Guid.NewGuid().ToString());
                while (File.Exists(filePath))
                {
                    filePath = Path.Combine(workingFolder.FullName, Guid.NewGuid().ToString());
                    if (++count > 100)
                    {
                        throw new InvalidOperationException("Working Folder might have something wrong.");
                    }
                }
                return new FileInfo(filePath);
            }
        }

        /// <summary>
        /// Creates the working folder if missing, so later temporary files have somewhere to go; a
        /// null folder throws ArgumentNullException.
        /// </summary>
        public FilePackager(DirectoryInfo workingFolder)
        {
            if (workingFolder == null)
            {
                throw new ArgumentNullException();
            }
            if (!workingFolder.Exists)
            {
                workingFolder.Create();
            }
            _workingDirectory = workingFolder;
        }

        private static byte[] Sha256(string data)
        {
            var dataArray = System.Text.Encoding.UTF8.GetBytes(data);
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                // CAUTION!
                // Don't use 'SHA256 or SHA256.Create()'
                // '[SHA256.]Create()' create Microsoft.NETCore.Platforms.CrossPlatform.SHA256Cng(?) on Framework Builds. And CryptoStream doesn't work for it. 
                return sha256.ComputeHash(dataArray);
            }
        }

        /// <summary>
        /// Decrypts the whole file with the given password into memory and builds a ZipInputStream
        /// over the result. Returns true if all of that runs without an exception; returns false
        /// for a null argument or a missing file, and logs and returns false if any step throws.
        /// </summary>
        public static bool CheckEdpkPassword(string filePath, string password)
        {
            try
            {
                if (filePath == null || password == null)
                {
                    return false;
                }
                // Only Password is set; the IV comes from the EncryptInfo constructor, matching
                // what the archive methods use.
                var eInfo = new EncryptInfo { Password = password };
                var file = new FileInfo(filePath);
                if (!file.Exists)
                {
                    return false;
                }

                AesManaged aes = CreateAesManaged(eInfo);

                FileStream fds = null;
                try
                {
                    fds = file.OpenRead();

                    using (ICryptoTransform transfrom = aes.CreateDecryptor())
                    {
                        using (CryptoStream crs = new CryptoStream(fds, transfrom, CryptoStreamMode.Read))
                        {
                            fds = null;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                byte[] buffer = new byte[1024];
                                int length;
                                while ((length = crs.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    ms.Write(buffer, 0, length);
                                    ms.Flush();
                                }
                                new ZipInputStream(ms);
                            }
                        }
                    }
                }
                finally
                {
                    if (fds != null)
                    {
                        fds.Dispose();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(
                    LogCategory.Deploy,
                    $"[{nameof(FilePackager)}] {nameof(FilePackager.CheckEdpkPassword)} has failed. " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks its arguments before Task.Run, so bad input faults the returned task without
        /// starting background work; zipping and optional encryption then run on a thread-pool
        /// thread. The result is the FileInfo for saveFolder plus targetFileName, holding AES
        /// ciphertext of the zip when eInfo is given and the plain zip otherwise.
        /// </summary>
        public async Task<FileInfo> DpkArchiveAsync(
    List<FileInfo> targetFiles, DirectoryInfo saveFolder, string targetFileName, EncryptInfo eInfo = null)
        {
            if (targetFiles == null || targetFiles.Any(e => !e.Exists))
            {
                throw new ArgumentException("Target files must have existing files.");
            }
            // For example, a list of 'a.json' and 'b.bin' passes, while a list with two .json
            // files or none throws ArgumentException.
            if (targetFiles.Count(e => e.Name.ToLowerInvariant().Contains(sNativeSettingFile)) != 1)
            {
                throw new ArgumentException($"Target files must have just one Native Setting File whose extension should be '{sNativeSettingFile}'.");
            }
            if (saveFolder == null)
            {
                throw new ArgumentNullException("Save folder must be specified.");
            }
            if (string.IsNullOrEmpty(targetFileName))
            {
                throw new ArgumentException("Target file name must be specified.");
            }

            return await Task.Run(() =>
            {
                var eHandler = FileEncryptionHandler.GetFileEncryptionHandler(
                    new FileInfo(Path.Combine(saveFolder.FullName, targetFileName)), eInfo, _workingDirectory);
                try
                {
                    // Each file is read fully into memory and added under its bare Name, so folder
                    // structure is flattened, and two files with the same Name would give
                    // duplicate entry names.
                    using (ZipFile zip = new ZipFile())
                    {
                        // Setting Name makes Save write to the handler's working path: a temporary
                        // file when encrypting, the target itself otherwise.
                        zip.Name = eHandler.WorkingFilePath;

                        foreach (var file in targetFiles)
                        {
                            using (var fs = file.OpenRead())
                            {
                                using (var ms = new MemoryStream())
                                {
                                    fs.CopyTo(ms);
                                    zip.AddEntry(file.Name, ms.ToArray());
                                }
                            }
                        }
                        zip.Save();
                    }

                    // Runs after the using has closed the saved zip, so the encryptor reads a
                    // complete archive; for the plain handler this always returns true.
                    if (!eHandler.Encrypt())
                    {
                        throw new InvalidDataException("File encryption has failed.");
                    }
                    return eHandler.TargetFileHandle;
                }
                finally
                {
                    // Removes the temporary zip even when saving or encryption threw.
                    eHandler.CleanUp();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Decrypts the package to a temporary zip, or uses it as is when eInfo is null, then
        /// writes each entry into extractFolder and returns the files in entry order. A wrong
        /// password makes Decrypt return false, which surfaces here as InvalidDataException.
        /// </summary>
        public async Task<List<FileInfo>> DpkExtractAsync(
            FileInfo targetFile, DirectoryInfo extractFolder, EncryptInfo eInfo = null)
        {
            if (targetFile == null || !targetFile.Exists)
            {
                throw new ArgumentException();
            }
            if (extractFolder == null)
            {
                throw new ArgumentException();
            }
            if (!extractFolder.Exists)
            {
                extractFolder.Create();
            }

            return await Task.Run(() =>
            {
                var eHandler = FileEncryptionHandler.GetFileEncryptionHandler(
                    targetFile, eInfo, _workingDirectory);
                try
                {
                    if (!eHandler.Decrypt())
                    {
                        throw new InvalidDataException("File decryption has failed.");
                    }

                    // 展開したファイルを移しておくリストを作成
                    var extractFiles = new List<FileInfo>();

                    using (ZipFile zip = new ZipFile(eHandler.WorkingFilePath))
                    {
                        foreach (ZipEntry entry in zip.Entries)
                        {
                            // Rejects an entry name that resolves outside extractFolder before
                            // anything is written for that entry; files from earlier entries stay
                            // on disk.
                            var extractFile = GetExtractFile(extractFolder, entry.FileName);

                            using (var fs = entry.OpenReader())
                            {
                                using (var targetFs = extractFile.Open(FileMode.Create, FileAccess.Write))
                                {
                                    fs.CopyTo(targetFs);
                                    targetFs.Flush();
                                    extractFiles.Add(extractFile);
                                }
                            }
                        }
                    }
                    return extractFiles;
                }
                finally
                {
                    eHandler.CleanUp();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Static plain-zip builder with entry names stored as UTF-8. A non-empty password applies
        /// the library's PkzipWeak zip encryption, not the AES scheme used by the .dpk methods.
        /// </summary>
        public static async Task<FileInfo> ZipArchiveAsync(
            List<FileInfo> targetFiles, DirectoryInfo saveFolder, string targetFileName, string password = null)
        {
            if (targetFiles == null)
            {
                throw new ArgumentException("Target files must have existing files.");
            }

            // Refresh drops any cached state, so the Exists check below reflects the disk now
            // rather than when each FileInfo was first queried.
            foreach (var file in targetFiles)
            {
                file.Refresh();
            }

            if (!targetFiles.All(e => e.Exists))
            {
                throw new ArgumentException("Target files must have existing files.");
            }
            if (saveFolder == null)
            {
                throw new ArgumentNullException("Save folder must be specified.");
            }
            if (string.IsNullOrEmpty(targetFileName))
            {
                throw new ArgumentException("Target file name must be specified.");
            }

            // Archive zip file and return it's instance.
            return await Task.Run<FileInfo>(() =>
            {
                try
                {
                    var saveFile = new FileInfo(Path.Combine(saveFolder.FullName, targetFileName));
                    using (ZipFile zip = new ZipFile(Encoding.UTF8))
                    {
                        zip.Name = saveFile.FullName;

                        if (!string.IsNullOrEmpty(password))
                        {
                            zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                            zip.Password = password;
                        }

                        foreach (var file in targetFiles)
                        {
                            using (var fs = file.OpenRead())
                            {
                                using (var ms = new MemoryStream())
                                {
                                    fs.CopyTo(ms);
                                    zip.AddEntry(file.Name, ms.ToArray());
                                }
                            }
                        }
                        zip.Save();
                    }
                    return saveFile;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens the zip with UTF-8 names and copies each entry into extractFolder. The password,
        /// when given, is set before any entry is opened, so OpenReader can decrypt the entries.
        /// </summary>
        public static async Task<List<FileInfo>> ZipExtractAsync(
            FileInfo targetFile, DirectoryInfo extractFolder, string password = null)
        {
            if (targetFile == null || !targetFile.Exists)
            {
                throw new ArgumentException();
            }
            if (extractFolder == null)
            {
                throw new ArgumentException();
            }
            if (!extractFolder.Exists)
            {
                extractFolder.Create();
            }

            return await Task.Run<List<FileInfo>>(() =>
            {
                var extractFiles = new List<FileInfo>();

                using (ZipFile zip = new ZipFile(targetFile.FullName, Encoding.UTF8))
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        zip.Password = password;
                        zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                    }

                    foreach (ZipEntry entry in zip.Entries)
                    {
                        var extractFile = GetExtractFile(extractFolder, entry.FileName);

                        using (var fs = entry.OpenReader())
                        {
                            using (var targetFs = extractFile.Open(FileMode.Create, FileAccess.Write))
                            {
                                fs.CopyTo(targetFs);
                                targetFs.Flush();
                                extractFiles.Add(extractFile);
                            }
                        }
                    }
                }
                return extractFiles;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves an entry name against the extract folder and throws InvalidDataException when
        /// the result lands outside it. The trailing separator matters: with base 'C:\out\', an
        /// entry '..\out2\x' resolves to 'C:\out2\x', which fails the prefix test, but against
        /// 'C:\out' without the separator it would pass.
        /// </summary>
        private static FileInfo GetExtractFile(DirectoryInfo extractFolder, string entryName)
        {
            var basePath = Path.GetFullPath(extractFolder.FullName);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"Entry '{entryName}' is outside of the extract folder.");
            }
            return new FileInfo(fullPath);
        }


        /// <summary>
        /// Runs DecryptFile on the thread pool; failures come back as false, not as exceptions,
        /// because DecryptFile catches and logs them. ConfigureAwait(false) lets the continuation
        /// run without the caller's context.
        /// </summary>
        public static async Task<bool> DecryptFileAsync(FileInfo sourceFile, FileInfo targetFile, EncryptInfo eInfo)
        {
            return await Task.Run<bool>(() =>
            {
                return FileEncryptionHandler.DecryptFile(sourceFile, targetFile, eInfo);
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Thread-pool wrapper over EncryptFile, with the same false-on-failure result.
        /// </summary>
        public static async Task<bool> EncryptFileAsync(FileInfo sourceFile, FileInfo targetFile, EncryptInfo eInfo)
        {
            return await Task.Run<bool>(() =>
            {
                return FileEncryptionHandler.EncryptFile(sourceFile, targetFile, eInfo);
            }).ConfigureAwait(false);

        }



        /// <summary>
        /// Decrypts an in-memory package. Unlike the other byte-array methods it logs and rethrows,
        /// so callers of ExtractDpkData see decryption errors as exceptions.
        /// </summary>
        public static byte[] DecryptEdpkData(byte[] edpkData, FilePackager.EncryptInfo eInfo)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (AesManaged aes = CreateAesManaged(eInfo))
                    {
                        using (ICryptoTransform transfrom = aes.CreateDecryptor())
                        {
                            using (CryptoStream crs = new CryptoStream(new MemoryStream(edpkData), transfrom, CryptoStreamMode.Read))
                            {
                                crs.CopyTo(ms);
                            }
                        }
                    }
                    var data = ms.ToArray();
                    return data;
                }
            }
            catch (Exception e)
            {
                Logger.Error(
                    LogCategory.Deploy,
                    $"[{nameof(FilePackager.DecryptEdpkData)}] {nameof(FilePackager.DecryptEdpkData)} has failed. " + e.Message);
                throw;
            }
        }


        /// <summary>
        /// Turns package bytes into SettingFileData items, decrypting first when eInfo is given.
        /// Decryption errors throw, because that call sits outside the try, while zip reading
        /// errors are logged and return null.
        /// </summary>
        public static List<SettingFileData> ExtractDpkData(byte[] sourceData, EncryptInfo eInfo = null)
        {
            if (eInfo != null)
            {
                sourceData = DecryptEdpkData(sourceData, eInfo);
            }

            try
            {
                var settingFiles = new List<SettingFileData>();
                using (ZipInputStream zis = new ZipInputStream(new MemoryStream(sourceData)))
                {
                    ZipEntry entry;
                    while ((entry = zis.GetNextEntry()) != null)
                    {
                        if (!entry.IsDirectory)
                        {
                            // UncompressedSize comes from the entry header. The loop keeps reading
                            // because one Read can return fewer bytes than asked, and it stops
                            // early if the stream ends; a 2500-byte entry might arrive as 1024 +
                            // 1024 + 452.
                            var size = entry.UncompressedSize;
                            var data = new byte[size];
                            int offset = 0;
                            int read;
                            while (offset < data.Length && (read = zis.Read(data, offset, data.Length - offset)) > 0)
                            {
                                offset += read;
                            }
                            // Path.GetFullPath resolves the entry name against the process's
                            // current directory, so the stored path is absolute rather than the
                            // entry's relative name.
                            settingFiles.Add(new SettingFileData(Path.GetFullPath(entry.FileName), data));
                        }
                    }
                }
                return settingFiles;
            }
            catch (Exception e)
            {
                Logger.Error(
                    LogCategory.Deploy,
                    $"[{nameof(FilePackager.ExtractDpkData)}] {nameof(FilePackager.ExtractDpkData)} has failed. " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// In-memory counterpart of DpkArchiveAsync. It runs the same existence and single-marker
        /// checks, which throw, then zips each item under its Name and encrypts when eInfo is
        /// given; zip failures are logged and return null.
        /// </summary>
        public static byte[] ArchiveToDpkData(List<SettingFileData> settingFileDatas, EncryptInfo eInfo = null)
        {

            if (settingFileDatas == null || settingFileDatas.Any(d => !d.Exists))
            {
                throw new ArgumentException("Target files must have existing files.");
            }
            if (settingFileDatas.Count(d => d.Name.ToLowerInvariant().Contains(sNativeSettingFile)) != 1)
            {
                throw new ArgumentException($"Target files must have just one Native Setting File whose extension should be '{sNativeSettingFile}'.");
            }

            try
            {
                var resultStream = new MemoryStream();
                byte[] result;
                using (ZipOutputStream zos = new ZipOutputStream(resultStream))
                {
                    foreach (var file in settingFileDatas)
                    {
                        zos.PutNextEntry(file.Name);
                        file.CopyContentsTo(zos);
                    }
                }
                // Taken after the ZipOutputStream is disposed, because disposal writes the
                // archive's closing records; MemoryStream.ToArray still works on a closed stream.
                result = resultStream.ToArray();

                if (eInfo == null)
                {
                    return result;
                }
                else
                {
                    return EncryptDpkData(result, eInfo);
                }
            }
            catch (Exception e)
            {
                Logger.Error(
                    LogCategory.Deploy,
                    $"[{nameof(FilePackager.ArchiveToDpkData)}] {nameof(FilePackager.ArchiveToDpkData)} has failed. " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Encrypts the whole buffer in one write and logs and returns null on failure. PKCS7
        /// always pads to the next 16-byte boundary, adding a full block when the length is already
        /// a multiple of 16, so 100 bytes become 112 and 96 bytes become 112 as well.
        /// </summary>
        public static byte[] EncryptDpkData(byte[] dpkData, FilePackager.EncryptInfo eInfo)
        {
            try
            {
                var resultStream = new MemoryStream();
                using (AesManaged aes = CreateAesManaged(eInfo))
                {
                    using (ICryptoTransform transfrom = aes.CreateEncryptor())
                    {
                        using (CryptoStream crs = new CryptoStream(resultStream, transfrom, CryptoStreamMode.Write))
                        {
                            crs.Write(dpkData, 0, dpkData.Length);
                        }
                    }
                }
                // Read only after the CryptoStream has been disposed, which writes the padded
                // final block; reading earlier would miss it.
                return resultStream.ToArray();
            }
            catch (Exception e)
            {
                Logger.Error(
                    LogCategory.Deploy,
                    $"[{nameof(FilePackager.EncryptDpkData)}] {nameof(FilePackager.EncryptDpkData)} has failed. " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The single source of cipher settings for every encrypt and decrypt path: AES-CBC with
        /// PKCS7 padding, a 256-bit key from SHA-256 of the UTF-8 password, and the IV from
        /// EncryptInfo. Changing any of these makes existing packages unreadable, and a null eInfo
        /// or Password throws here.
        /// </summary>
        private static AesManaged CreateAesManaged(FilePackager.EncryptInfo eInfo)
        {
            return new AesManaged
            {
                BlockSize = 128,
                KeySize = 256,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                Key = Sha256(eInfo.Password),
                IV = Encoding.UTF8.GetBytes(eInfo.IV)
            };
        }
    }

    public static class FileIoExtension
    {
        /// <summary>
        /// Returns the sub-folder, creating it first when missing; Refresh updates the cached
        /// Exists, so callers see true afterwards.
        /// </summary>
        public static DirectoryInfo GetOrCreateSubDirectory(this DirectoryInfo dirInfo, string subDirName)
        {
            var subDir = new DirectoryInfo(Path.Combine(dirInfo.FullName, subDirName));
            if (!subDir.Exists)
            {
                subDir.Create();
                subDir.Refresh();
            }
            return subDir;
        }
        /// <summary>
        /// Strips the last extension, matched case-insensitively: 'Report.tar.GZ' has Extension
        /// '.GZ' and gives 'Report.tar', while a name with no extension comes back unchanged.
        /// </summary>
        public static string GetNameWithoutExtension(this FileInfo fileInfo)
        {
            var result = fileInfo.Name;
            var idx = string.IsNullOrEmpty(fileInfo.Extension) ? -1 : result.LastIndexOf(fileInfo.Extension, StringComparison.InvariantCultureIgnoreCase);
            if (idx >= 0)
            {
                result = result.Substring(0, idx);
            }
            return result;
        }
    }
}

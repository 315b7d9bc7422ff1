using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using AzureConnector.Core.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace AzureConnector.Core.Azure.Storage.Blob
{
    public class BlobHelper
    {
        #region - Public functions -

        private BlobServiceClient ServiceClient { get; }
        private BlobContainerClient BlobContainer { get; }

        public BlobHelper(Uri uriWithSasKey, IWebProxy proxy)
        {
            if (uriWithSasKey == null)
            {
                throw new ArgumentNullException(nameof(uriWithSasKey));
            }

            // Parse container and service from uri
            var containerName = uriWithSasKey.LocalPath.Replace("/", string.Empty);

            string sharedAccessSignature = uriWithSasKey.Query;
            // Only the scheme and host are kept. The SAS is passed separately as a credential, and
            // the fresh GUID tags the service address with a request id.
            var serviceUri = uriWithSasKey.Scheme + "://" + uriWithSasKey.DnsSafeHost + "?client-request-id=" + Guid.NewGuid();

            // Check if sasKey is null or empty
            if (string.IsNullOrEmpty(sharedAccessSignature))
            {
                // The query string is used as the SAS token, so an address without one cannot
                // authenticate.
                throw new ArgumentException("The format of the URI could not be determined.");
            }

            IWebProxy webProxy = AzureUtil.CreateWebProxy(proxy);

            HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                Proxy = webProxy
            };

            // Requests go through this handler, so any proxy from AzureUtil applies to every call
            // made by this helper.
            var options = new BlobClientOptions()
            {
                Transport = new global::Azure.Core.Pipeline.HttpClientTransport(httpClientHandler)
            };

            AzureSasCredential credential = new AzureSasCredential(sharedAccessSignature);
            ServiceClient = new BlobServiceClient(new Uri(serviceUri), credential, options);
            BlobContainer = ServiceClient.GetBlobContainerClient(containerName);
        }

        /// <summary>
        /// This function recursively search all blob files (file name beginning with the root folder name) by the specified root folder
        /// </summary>
        /// <param name="rootFolderName">The root folder to search blob files in a container</param>
        /// <returns>
        /// If success: (a list of the blob file paths, empty string), if failed: (null, error message)
        /// </returns>
        public (IEnumerable<string> blobFilePaths, string errorMessage) GetBlobFilePathsByRootFolder(string rootFolderName)
        {
            try
            {
                List<string> blobFilePaths = new List<string>();
                // An empty root folder lists the whole container. A null one throws and is
                // returned as the error message.
                GetBlobFilePath(rootFolderName, blobFilePaths);
                return (blobFilePaths, string.Empty);
            }
            catch (Exception e)
            {
                return (null, e.Message);
            }
        }

        /// <summary>
        /// This function uploads a blob file into blob container from a specified physical file
        /// If the blob path does not exist, then will create one
        /// </summary>
        /// <param name="blobPath">The destination folder in blob container</param>
        /// <param name="filePath">The physical source file path</param>
        /// <returns>
        /// If success: (true, empty string), if failed: (false, error message)
        /// </returns>
        public async Task<(bool success, string errorMessage)> UploadFileFromFileAsync(string blobPath, string filePath)
        {
            try
            {
                var fileName = Path.GetFileName(filePath);
                if (fileName == null)
                {
                    return (false, "file name is null");
                }

                // The container client maps this to a blob name. The overwrite flag of true
                // replaces an existing blob.
                var blobClient = BlobContainer.GetBlobClient(Path.Combine(blobPath, fileName));
                await blobClient.UploadAsync(filePath, true).ConfigureAwait(false);
                return (true, string.Empty);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        /// <summary>
        /// This function uploads a blob file from stream
        /// If the blob path does not exist, then will create one
        /// </summary>
        /// <param name="blobPath">The destination folder in blob container</param>
        /// <param name="fileName">Blob file name</param>
        /// <param name="stream">The stream</param>
        /// <returns>
        /// If success: (true, empty string), if failed: (false, error message)
        /// </returns>
        public async Task<(bool success, string errorMessage)> UploadFromStreamAsync(string blobPath, string fileName, Stream stream)
        {
            try
            {
                if (fileName == null)
                {
                    return (false, "file name is null");
                }

                // UploadBlobAsync does not overwrite, so an existing blob of the same name makes
                // this return false with the service error.
                await BlobContainer.UploadBlobAsync(Path.Combine(blobPath, fileName), stream).ConfigureAwait(false);

                return (true, string.Empty);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        /// <summary>
        /// This function downloads a blob file into a specified folder of a physical file system, and overwrites if the file already exists 
        /// If the folder does not exist, then will create it
        /// </summary>
        /// <param name="blobFilePath">The source blob file path to be downloaded</param>
        /// <param name="destFolder">The destination folder to be downloaded</param>
        /// <returns>
        /// If success: (true, file path, empty string), if failed: (false, empty string, error message)
        /// </returns>
        public async Task<(bool success, string filePath, string errorMessage)> DownloadToFileAsync(string blobFilePath, string destFolder)
        {
            try
            {
                var fileName = Path.GetFileName(blobFilePath);
                if (fileName == null)
                { 
                    return (false, string.Empty, "file name is null");
                }

                var filePath = Path.Combine(destFolder, fileName);

                // The folder is created before the download because DownloadToAsync opens the file
                // path directly.
                Directory.CreateDirectory(destFolder);

                await BlobContainer.GetBlobClient(blobFilePath).DownloadToAsync(filePath).ConfigureAwait(false);

                return (true, filePath, string.Empty);
            }
            catch (Exception e)
            {
                return (false, string.Empty, e.Message);
            }
        }

        /// <summary>
        /// This function downloads a blob file into a stream, and returns the stream to caller
        /// </summary>
        /// <param name="blobFilePath">The blob file path to be downloaded</param>
        /// <returns>
        /// If success: (true, the stream, empty string), if failed: (false, null, error message)
        /// </returns>
        public async Task<(bool success, MemoryStream ms, string errorMessage)> DownloadToStreamAsync(string blobFilePath)
        {
            try
            {
                var blobClient = BlobContainer.GetBlobClient(blobFilePath);
                // The stream position is left at the end after the download, so callers must
                // rewind it before reading. The caller owns and disposes the stream.
                var ms = new MemoryStream();
                await blobClient.DownloadToAsync(ms).ConfigureAwait(false);
                return (true, ms, string.Empty);
            }
            catch (Exception e)
            {
                return (false, null, e.Message);
            }
        }

        /// <summary>
        /// This function returns all the block blobs in a container with last modified time in UTC time, also including the blobs in sub pseudo folders.
        /// </summary>
        /// <returns>
        /// If success: a list of (block blob name, last modified time(UTC)), if failed: an empty list
        /// </returns>
        public List<(string name, DateTimeOffset lastModified)> GetAllBlockBlobLastModifiedInContainer()
        {
            try
            {
                List<(string name, DateTimeOffset lastModified)> results = new List<(string name, DateTimeOffset lastModified)>();

                // ToList pulls the whole flat listing into memory before any filtering. Blobs
                // without a LastModified value are left out.
                BlobContainer.GetBlobs().ToList().ForEach(x =>
                {
                    if (x.Properties.LastModified.HasValue == true)
                    {
                        results.Add((x.Name, x.Properties.LastModified.Value));
                    }
                });

                return results;
            }
            catch (Exception)
            {
                // Failures are not reported; an empty list is returned just as for an empty
                // container.
                return new List<(string name, DateTimeOffset lastModified)>();
            }
        }

        /// <summary>
        /// This function deletes a blob file from blob storage, of delete file snapshots
        /// </summary>
        /// <param name="blobFilePath">The source blob file path to be deleted</param>
        /// <returns>
        /// If success: (true, empty string), if failed: (false, error message).
        /// </returns>
        public async Task<(bool success, string errorMessage)> DeleteBlobFileAsync(string blobFilePath)
        {
            try
            {
                if (blobFilePath == null)
                {
                    return (false, "blobFilePath is null");
                }

                List<string> blobFilePaths = new List<string>();
                // The path is used as a prefix, but only the blob of that exact name is kept for a
                // file path. A folder path deletes everything beneath it.
                GetBlobFilePath(blobFilePath, blobFilePaths);
                string normalizedPath = blobFilePath.Replace("\\", "/");
                string folderPrefix = normalizedPath.Length == 0 ? string.Empty : normalizedPath.TrimEnd('/') + "/";
                blobFilePaths = blobFilePaths.Where(x => x == normalizedPath || x.StartsWith(folderPrefix, StringComparison.Ordinal)).ToList();

                foreach (var file in blobFilePaths)
                {
                    // The loop stops at the first blob that did not exist, and blobs already
                    // deleted stay deleted. Snapshots must be included or the delete is refused
                    // for blobs that have them.
                    if (await BlobContainer.GetBlobClient(file).DeleteIfExistsAsync(DeleteSnapshotsOption.IncludeSnapshots).ConfigureAwait(false) == false)
                    {
                        return (false, "Failed DeleteIfExistsAsync");
                    }
                }

                return (true, string.Empty);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        /// <summary>
        /// This function deletes all files in specified blob path in container
        /// </summary>
        /// <param name="blobPath">The source blob file path to be deleted</param>
        /// <returns>
        /// If success: (true, empty string, a empty list), if failed: (false, error message, error file name list)
        /// </returns>
        public async Task<(bool success, string errorMessage, List<string> errorFiles)> DeleteAllFilesInSpecifiedPathAsync(string blobPath)
        {
            List<string> errorFiles = new List<string>();
            // This check sits outside the try because GetBlobFilePath would throw on a null
            // prefix.
            if (blobPath == null)
            {
                return (false, "blobPath is null", errorFiles);
            }

            try
            {
                List<string> blobFilePaths = new List<string>();
                GetBlobFilePath(blobPath, blobFilePaths);

                foreach (var blobFilePath in blobFilePaths)
                {
                    // Unlike DeleteBlobFileAsync, this loop keeps going and collects every blob
                    // that reported false.
                    if (await BlobContainer.GetBlobClient(blobFilePath).DeleteIfExistsAsync(DeleteSnapshotsOption.IncludeSnapshots).ConfigureAwait(false) == false)
                    {
                        errorFiles.Add(blobFilePath);
                    }
                }

                // errorFiles is returned in both cases, so callers can always read it without a
                // null check.
                return (errorFiles.Any() ? (false, "Failed DeleteIfExistsAsync", errorFiles) : (true, string.Empty, errorFiles));
            }
            catch (Exception e)
            {
                // On an exception, errorFiles holds only the failures found before the throw.
                return (false, e.Message, errorFiles);
            }
        }

        /// <summary>
        /// This function upload a local directory to blob container, overwrtitten if the blob is already existed
        /// </summary>
        /// <param name="blobDirectory">The destination directory in blob</param>
        /// <param name="localDirectory">The source directory in local</param>
        public async Task UploadLocalDirectoryToAzureBlobDirectory(string blobDirectory, string localDirectory)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();

            try
            {
                var files = Directory.GetFiles(localDirectory, "*", SearchOption.AllDirectories);

                foreach (var filePath in files)
                {
                    // The relative part is cut by length, so localDirectory must be the exact
                    // leading text of each path returned by GetFiles. A value with a trailing
                    // separator still works because of the TrimStart.
                    var relativePath = filePath.Substring(localDirectory.Length).TrimStart('\\', '/');
                    // Path.Combine uses "\" on Windows, so blob names keep backslashes unless the
                    // service normalises them.
                    var blobFilePath = Path.Combine(blobDirectory, relativePath);
                    await BlobContainer.GetBlobClient(blobFilePath).UploadAsync(filePath, overwrite: true).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                throw;
            }

            stopWatch.Stop();
        }

        /// <summary>
        /// This function downloads a blob directory to a local directory, overwrtitten if the file is already existed
        /// </summary>
        /// <param name="blobDirectory">The source directory in blob</param>
        /// <param name="localDirectory">The destination directory in local</param>
        public async Task DownloadAzureBlobDirectoryToLocalDirectory(string blobDirectory, string localDirectory)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();

            try
            {
                List<string> blobFilePaths = new List<string>();
                GetBlobFilePath(blobDirectory, blobFilePaths);

                foreach (string blobFilePath in blobFilePaths)
                {
                    BlobClient blob = BlobContainer.GetBlobClient(blobFilePath);

                    // blobDirectory must be written exactly as the listed blob names begin, with
                    // "/" separators. Otherwise the length cut lands on the wrong characters.
                    string relativePath = blobFilePath.Substring(blobDirectory.Length).TrimStart('\\', '/');
                    string localPath = Path.Combine(localDirectory, relativePath);

                    // A relative part holding ".." could resolve to a path outside localDirectory.
                    // Such blobs are skipped rather than written.
                    if (IsInsideDirectory(localDirectory, localPath) == false)
                    {
                        continue;
                    }

                    string directoryPath = Path.GetDirectoryName(localPath);
                    if (Directory.Exists(directoryPath) == false && directoryPath != null)
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    await blob.DownloadToAsync(localPath).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                throw;
            }

            stopWatch.Stop();
        }
        #endregion - Public functions -

        #region - Private functions -
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            // An empty or null base directory is treated as the current working directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator stops a sibling such as "C:\data2" from passing the
            // StartsWith check for the base "C:\data".
            if (basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
            {
                basePath += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(path);
            // The comparison ignores case, which matches how Windows treats paths.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void GetBlobFilePath(string prefix, List<string> blobFilePaths)
        {
            //Set the blob Name prefix correct if windows.
            prefix = prefix.Replace("\\", "/");

            foreach (var item in BlobContainer.GetBlobsByHierarchy(prefix: prefix, delimiter: "/"))
            {
                if (item.IsPrefix)
                {
                    prefix = item.Prefix;
                    // Each sub-prefix is listed again with "/" as the delimiter, so blobs at any
                    // depth are collected. Reassigning prefix here is harmless, because the
                    // foreach keeps enumerating the listing it started with.
                    GetBlobFilePath(prefix, blobFilePaths);
                }
                else
                {
                    blobFilePaths.Add(item.Blob.Name);
                }
            }
        }
        #endregion - Private functions -
    }
}

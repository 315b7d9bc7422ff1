using Umbrella.Common.Data.ExportApplicationData;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace Umbrella.PF.BusinessLogic.ExportApplicationData
{
    /// <summary>
    /// Applicationデータ保存: the data folder's contents go into one zip file, the form that
    /// ImportApplicationDataMain restores from.
    /// </summary>
    public class ExportApplicationDataMain
    {
        public async Task<ExportApplicationDataResult> ExportApplicationData(string applicationDataPath, string zipFilePath, CancellationToken cancel)
        {
            if (string.IsNullOrEmpty(applicationDataPath) || !Directory.Exists(applicationDataPath))
            {
                return ExportApplicationDataResult.ApplicationDataPathNotExist;
            }
            // GetFullPath resolves a bare file name against the current directory, so a name with
            // no folder part still gets a folder to check.
            var zipFolder = string.IsNullOrEmpty(zipFilePath) ? null : Path.GetDirectoryName(Path.GetFullPath(zipFilePath));
            if (string.IsNullOrEmpty(zipFolder) || !Directory.Exists(zipFolder))
            {
                return ExportApplicationDataResult.InvalidZipFilePath;
            }

            try
            {
                // The zip holds the folder's contents at its root, as the import extracts them.
                await Task.Run(() =>
                {
                    // CreateFromDirectory throws when the target file exists, so an earlier zip is
                    // removed first.
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }
                    // The token is only checked before the work starts. A cancelled token ends in
                    // the general catch below as FailedToCompress.
                    ZipFile.CreateFromDirectory(applicationDataPath, zipFilePath, CompressionLevel.Optimal, false);
                }, cancel).ConfigureAwait(false);
                return ExportApplicationDataResult.Success;
            }
            catch (UnauthorizedAccessException)
            {
                // On a permission error nothing is deleted.
                return ExportApplicationDataResult.PermissionError;
            }
            catch (Exception)
            {
                // A partly written zip is removed. A failure to delete is ignored so the compress
                // result is still returned.
                try { File.Delete(zipFilePath); } catch (Exception) { }
                return ExportApplicationDataResult.FailedToCompress;
            }
        }
    }
}

/*
 * Zips the contents of a directory into one file, replacing any file already at the target path.
 * Failures are logged and reported as FailedToSaveZip for I/O and access errors or InternalError
 * for anything else, and a flag read in the finally block removes a zip left behind by a failure.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Util
{
    public static class CompressUtil
    {
        public enum CompressResult
        {
            Success,
            FailedToSaveZip,
            InternalError
        }
        /// <summary>
        /// The existing zip is deleted before the directory is checked, so an empty directory
        /// yields Success with no zip at the path.
        /// </summary>
        public static (CompressResult Result, string ErrMessage) Compress(string targetDirectory, string zipFilePath)
        {
            bool isError = false;

            try
            {
                if (System.IO.File.Exists(zipFilePath))
                {
                    System.IO.File.Delete(zipFilePath);
                }

                // A missing targetDirectory throws DirectoryNotFoundException here, which is an
                // IOException and so is reported as FailedToSaveZip.
                if (Directory.EnumerateFileSystemEntries(targetDirectory).Any())
                {
                    // Entries are stored relative to targetDirectory because the base directory
                    // itself is not included.
                    ZipFile.CreateFromDirectory(targetDirectory, zipFilePath, CompressionLevel.Optimal, false);
                }

                return (CompressResult.Success, string.Empty);
            }
            catch (IOException ex)
            {
                Logger.Debug(LogCategory.SaveAnalysisData, "IOException Exception Occured");
                Logger.Error(LogCategory.SaveAnalysisData, ex.Message ?? "");
                // isError has to be set before returning so the finally block deletes the partial
                // zip.
                isError = true;
                return (CompressResult.FailedToSaveZip, ex.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.Debug(LogCategory.SaveAnalysisData, "UnauthorizedAccessException Exception Occured");
                Logger.Error(LogCategory.SaveAnalysisData, ex.Message ?? "");
                isError = true;
                return (CompressResult.FailedToSaveZip, ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception type is reported as InternalError, with the same cleanup.
                Logger.Error(LogCategory.SaveAnalysisData, ex.Message ?? "");
                isError = true;
                return (CompressResult.InternalError, ex.Message);
            }
            finally
            {
                // On any failure a partly written zip is removed where possible, so the caller
                // does not find a truncated archive.
                if (isError)
                {
                    if (System.IO.File.Exists(zipFilePath))
                    {
                        try
                        {
                            System.IO.File.Delete(zipFilePath);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(LogCategory.SaveAnalysisData, ex.Message ?? "");
                        }
                    }
                }
            }
        }
    }
}

/*
 * Zips the application log folder under the user folder into the file at filePath on a thread-pool
 * task, and turns the compressor's outcome into one of three results with a message.
 */
using System.IO;
using System.Threading.Tasks;
using Umbrella.Common.Util;

namespace Bralenix.Models
{
    /// <summary>
    /// The analysis data for support: the application log folder (applilog, where the program and
    /// the service write their logs) saved as one zip file.
    /// </summary>
    public static class AnalysisData
    {
        public enum AnalysisDataResult
        {
            Success,
            Failed,
            InternalError
        }

        public static Task<(AnalysisDataResult result, string message)> SaveAnalysisDataToPro4Async(string filePath)
        {
            return Task.Run(() =>
            {
                // The path is joined by plain string concatenation; no separator is inserted
                // between the two parts.
                var logFolder = AppInfo.UserFolder + AppInfo.ApplicationLogFolderName;
                // A missing log folder is created first, so the compressor always gets an existing
                // source folder.
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                var (result, message) = CompressUtil.Compress(logFolder, filePath);
                // Success carries an empty message; only FailedToSaveZip maps to Failed, and any
                // other compressor result becomes InternalError with its message.
                switch (result)
                {
                    case CompressUtil.CompressResult.Success:
                        return (AnalysisDataResult.Success, string.Empty);
                    case CompressUtil.CompressResult.FailedToSaveZip:
                        return (AnalysisDataResult.Failed, message);
                    default:
                        return (AnalysisDataResult.InternalError, message);
                }
            });
        }
    }
}

using System;
using System.IO;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Util
{
    /// <summary>
    /// Saves what a fault is analysed from (the user folder: setting.ini, application logs and
    /// database, without its temp folder) as one zip file.
    /// </summary>
    public static class AnalysisData
    {
        public enum AnalysisDataResult
        {
            Success,
            Failed,
            InternalError
        }

        public static Task<(AnalysisDataResult, string)> SaveAnalysisDataToPro4Async(string zipFilePath)
        {
            return Task.Run(() =>
            {
                var workFolder = Path.Combine(Path.GetTempPath(), "AnalysisData_" + Guid.NewGuid().ToString("N"));
                try
                {
                    CopyFolder(AppInfo.UserFolder, workFolder, Path.GetFullPath(AppInfo.TempFolder));
                    var (result, message) = CompressUtil.Compress(workFolder, zipFilePath);
                    switch (result)
                    {
                        case CompressUtil.CompressResult.Success:
                            return (AnalysisDataResult.Success, string.Empty);
                        case CompressUtil.CompressResult.FailedToSaveZip:
                            return (AnalysisDataResult.Failed, message);
                        default:
                            return (AnalysisDataResult.InternalError, message);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.SaveAnalysisData, ex.Message ?? "");
                    return (AnalysisDataResult.InternalError, ex.Message);
                }
                finally
                {
                    if (Directory.Exists(workFolder))
                    {
                        Directory.Delete(workFolder, true);
                    }
                }
            });
        }

        private static void CopyFolder(string source, string destination, string excludedFolder)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
            }

            foreach (var folder in Directory.GetDirectories(source))
            {
                if (string.Equals(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar), excludedFolder.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                CopyFolder(folder, Path.Combine(destination, Path.GetFileName(folder)), excludedFolder);
            }
        }
    }
}

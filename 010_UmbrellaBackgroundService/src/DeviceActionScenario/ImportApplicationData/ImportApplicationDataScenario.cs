/*
 * Restores the application data folder from the zip at importPath while holding the database and
 * HTML log semaphores, then logs the outcome and maps it to a CallbackResult. The import returns a
 * result code plus a destPath text, which is logged as an error whenever it differs from the empty
 * string, independent of the result. Each known result has its own log level and callback code,
 * and unknown values give Failure.
 */
using System;
using Umbrella.PF.BusinessLogic.ExportApplicationData;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ImportApplicationData;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;
using Umbrella.PF.BusinessLogic.ImportApplicationData;

namespace Umbrella.BackgroundService.DeviceActionScenario.ImportApplicationData
{
    class ImportApplicationDataScenario
    {
        public async Task<CallbackResult> ImportApplicationDataAsync(string importPath , CancellationToken cancelToken)
        {
            Logger.Inform(LogCategory.ImportApplicationData, "ImportApplicationData start:" + importPath);
            DbSemaphore.WaitOne();
            // Starts as null so the finally can dispose it with ?. even when the GC calls or the
            // constructor throw before it is assigned.
            ApplicationLoggerSemaphore appSem = null;
            (ImportApplicationDataResult result, string destPath) res;
            // Unlike the export, the GC calls and semaphore creation sit inside the try, so
            // DbSemaphore is released even when they throw.
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                appSem = new ApplicationLoggerSemaphore(Logger.GetHtmlLogSemaphoreName());
                // The TryWait result is ignored; the import runs either way.
                appSem.TryWait(true);

                res = await new ImportApplicationDataMain().ImportApplicationData(importPath, AppInfo.UserFolder, cancelToken).ConfigureAwait(false);
            }
            finally
            {
                DbSemaphore.Release();
                appSem?.Dispose();
            }
            ImportApplicationDataResult result = res.result;
            string destPath = res.destPath;
            // Any destPath other than the empty string is logged at error level, even when the
            // result is Success.
            if (destPath != string.Empty)
            {
                Logger.Error(LogCategory.ImportApplicationData, destPath);
            }
            switch (result)
            {
                case ImportApplicationDataResult.Success:
                    Logger.Inform(LogCategory.ImportApplicationData, "ImportApplicationData finished successfully.");
                    return CallbackResult.Success;

                case ImportApplicationDataResult.InvalidPath:
                    Logger.Error(LogCategory.ImportApplicationData, "ZipFile does not Exist:" + importPath);
                    return CallbackResult.WebBadRequest;

                case ImportApplicationDataResult.InvalidData:
                    Logger.Error(LogCategory.ImportApplicationData, "Invalid Application Data Folder path.");
                    return CallbackResult.WebDestinationNotFound;

                case ImportApplicationDataResult.CanNotBackUp:
                    Logger.Error(LogCategory.ImportApplicationData, " Failed to backup Application Data Folder(Can't remove old ImportApplication Data folder).");
                    return CallbackResult.WebFailedDependency;

                case ImportApplicationDataResult.DuplicateBackUpFile:
                    Logger.Error(LogCategory.ImportApplicationData, "Failed to backup Application Data Folder(Same name file exist).");
                    return CallbackResult.WebConflict;

                case ImportApplicationDataResult.IOException:
                    Logger.Error(LogCategory.ImportApplicationData, "Failed to backup Application Data Folder(IO error).");
                    return CallbackResult.WebServerError;

                case ImportApplicationDataResult.InvalidData_restore:
                    Logger.Error(LogCategory.ImportApplicationData, "Failed to restore Application Data Folder(extraction failed).");
                    return CallbackResult.WebGone;

                case ImportApplicationDataResult.Does_not_have_permission:
                    Logger.Error(LogCategory.ImportApplicationData, "Failed to restore Application Data Folder(no permission).");
                    return CallbackResult.WebNotExtended;

                // The message reports that the import finished but the backup folder remains, so
                // this case is logged as a warning, yet it still returns WebTooEarly rather than
                // Success.
                case ImportApplicationDataResult.Can_not_remove_backup_folder:
                    Logger.Warn(LogCategory.ImportApplicationData, "Failed to remove backup folder(ImportApplicationData finished successfully).");
                    return CallbackResult.WebTooEarly;
               
                // The only case logged as Fatal, because the application data folder could not be
                // recovered.
                case ImportApplicationDataResult.Failed_to_recover:
                    Logger.Fatal(LogCategory.ImportApplicationData, "Failed to recover Application Data Folder.");
                    return CallbackResult.WebVariantAlsoNegotiates;

                default:
                    return CallbackResult.Failure;
            }
        }   
    }
}

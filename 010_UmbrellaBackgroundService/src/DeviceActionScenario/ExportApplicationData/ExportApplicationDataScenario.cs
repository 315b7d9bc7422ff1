/*
 * Exports the application data folder to exportPath while holding the database semaphore and the
 * HTML log semaphore, then turns the export result into a CallbackResult and logs it. Finalizers
 * are forced to run before the export starts. Each known result maps to one web-style callback
 * code, and anything else maps to Failure.
 */
using System;
using Umbrella.PF.BusinessLogic.ExportApplicationData;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ExportApplicationData;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;

namespace Umbrella.BackgroundService.DeviceActionScenario.ExportApplicationData
{
    class ExportApplicationDataScenario
    {        
        public async Task<CallbackResult> ExportApplicationDataAsync(string exportPath, CancellationToken cancelToken)
        {
            Logger.Inform(LogCategory.ExportApplicationData, "ExportApplicationData start:"+ exportPath);
            // Taken before the export and released in the finally below; holding it blocks other
            // DbSemaphore users for the whole export.
            DbSemaphore.WaitOne();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            ApplicationLoggerSemaphore appSem = new ApplicationLoggerSemaphore(Logger.GetHtmlLogSemaphoreName());
            // The return value of TryWait is not checked, so the export goes ahead whether or not
            // the log semaphore was obtained.
            appSem.TryWait(true);
            
            ExportApplicationDataResult result;
            try
            {
                result = await new ExportApplicationDataMain().ExportApplicationData(AppInfo.UserFolder, exportPath, cancelToken).ConfigureAwait(false);
            }
            finally
            {
            
                // The locks are released whether the export returns normally or throws.
                DbSemaphore.Release();
                appSem.Dispose();
            }
            // Result codes are reused as status values. For example, InvalidPath maps to
            // WebPreconditionFailed and a missing data folder maps to WebTemporaryRedirect.
            switch (result)
            {
                case ExportApplicationDataResult.Success:
                    Logger.Inform(LogCategory.ExportApplicationData, "ExportApplicationData finished successfully.");
                    return CallbackResult.Success;
                case ExportApplicationDataResult.InvalidPath:
                    Logger.Error(LogCategory.ExportApplicationData, "Invalid ZipFile path:" + exportPath);
                    return CallbackResult.WebPreconditionFailed;
                case ExportApplicationDataResult.InvalidData:
                    Logger.Error(LogCategory.ExportApplicationData, "Application Data Folder does not Exist");
                    return CallbackResult.WebTemporaryRedirect;

                case ExportApplicationDataResult.Failed:
                    Logger.Error(LogCategory.ExportApplicationData, "Failed to create ZipFile.");
                    return CallbackResult.WebUnsupportedMediaType;

                case ExportApplicationDataResult.Does_not_have_permission:
                    Logger.Error(LogCategory.ExportApplicationData, "No permission to create ZipFile.");
                    return CallbackResult.WebNotExtended;

                default:
                    return CallbackResult.Failure;
            }
        }
    }
}

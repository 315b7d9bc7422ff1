using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Update.Application;
using Umbrella.Common.Data.Update.Device;
using Umbrella.Common.Log;
using Umbrella.Common.Util.Http;
using Logger = Umbrella.Common.Log.Logger;

namespace Umbrella.Common.Update
{
    /// <summary>
    /// Class for application update
    /// </summary>
    public static class ApplicationUpdate
    {
        /// <summary>
        /// Check the update existence
        /// </summary>
        /// <param name="modelName">model name</param>
        /// <param name="applicationId">application id</param>
        /// <param name="version">application version</param>
        /// <param name="language">language</param>
        /// <param name="proxy">use if you need connection over proxy; otherwise, use Null.</param>
        /// <param name="isUpdateSupport">update function</param>
        /// <returns>a ValueTuple contains check application update result and update URL. if no update, URL value is nothing.</returns>
        public static async Task<(ApplicationUpdateResult, string)>
            CheckApplicationUpdateAsync(
                string modelName,
                string applicationId,
                string version,
                string language,
                Func<string, bool> isUpdateSupport,
                IWebProxy proxy = null)
        {
            try
            {
                Logger.Inform(LogCategory.Update, "Start CheckApplicationUpdate");
                // isUpdateSupport runs before the setting is read. With ForcedUpdateCheck exactly
                // "ON", the check goes on even for versions it rejects.
                if (!isUpdateSupport(version)
                    && ConfigurationManager.AppSettings["ForcedUpdateCheck"] != "ON")
                {
                    Logger.Inform(LogCategory.Update, "Application Update does not exists");
                    Logger.Inform(LogCategory.Update, "End CheckApplicationUpdate");
                    return (ApplicationUpdateResult.UpdateNotExist, null);
                }

                // create message
                ApplicationsInformation applicationInformation
                    = new ApplicationsInformation(modelName, language, applicationId, version);

                // setup InspectMode
                InspectMode inspectMode = (ConfigurationManager.AppSettings["InspectMode"] == "ON")
                                            ? InspectMode.On : InspectMode.Off;

                (bool, UpdateInformation) result = (false, new UpdateInformation());
                // A checker without a proxy is built when none is given.
                var updateChecker = proxy == null ? new UpdateChecker() : new UpdateChecker(proxy);
                // Up to four attempts, back to back with no delay. Any success breaks out with
                // that result; only the fourth failure returns ConnectionError.
                for (int i = 0; i < 4; i++)
                {
                    result = await updateChecker.CheckUpdateAsync(applicationInformation, inspectMode).ConfigureAwait(false);

                    if (result.Item1)
                    {
                        break;
                    }
                    else
                    {
                        if (i == 3)
                        {
                            Logger.Error(LogCategory.Update, "Connection Error to Server");
                            Logger.Inform(LogCategory.Update, "End CheckApplicationUpdate");
                            return (ApplicationUpdateResult.ConnectionError, null);
                        }
                    }
                }

                // Any result other than UpdateExists is reported as UpdateNotExist with a null
                // URL.
                if (result.Item2.Result == UpdateCheckResultType.UpdateExists)
                {
                    Logger.Inform(LogCategory.Update, "Application Update exists");
                    Logger.Inform(LogCategory.Update, "End CheckApplicationUpdate");
                    return (ApplicationUpdateResult.UpdateExist, result.Item2.URL);
                }
                else
                {
                    Logger.Inform(LogCategory.Update, "Application Update does not exists");
                    Logger.Inform(LogCategory.Update, "End CheckApplicationUpdate");
                    return (ApplicationUpdateResult.UpdateNotExist, null);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by isUpdateSupport, is returned as
                // InternalError.
                Logger.Error(LogCategory.Update, ex.Message);
                Logger.Inform(LogCategory.Update, "End CheckApplicationUpdate");
                return (ApplicationUpdateResult.InternalError, null);
            }
        }

        /// <summary>
        /// Determine whether the specific application updating is supported.
        /// </summary>
        /// <param name="version">application version</param>
        /// <returns>whether the update is supported.</returns>
        public static bool IsUpdateSupportForPro4(string version)
        {
            // Needs a third dot-separated part that is not empty. "1.2.0" and "1.2.05" pass,
            // "1.2.1" does not. "1.2" throws IndexOutOfRangeException and "1.2." throws
            // ArgumentOutOfRangeException.
            string[] feilds = version.Split('.');
            return (feilds[2].Substring(0, 1) == "0");
        }

        /// <summary>
        /// Determine whether the specific application updating is supported.
        /// </summary>
        /// <param name="version">application version</param>
        /// <returns>whether the update is supported.</returns>
        public static bool IsUpdateSupportForMdt(string version)
        {
            var resultParse = int.TryParse(
                version.Split('.')
                     .Skip(3)
                     .FirstOrDefault(),
                out int releaseUpdate);

            return resultParse && (releaseUpdate == 0);
        }

        /// <summary>
        /// download latest application
        /// </summary>
        /// <param name="url">a downloadable url of latest application</param>
        /// <param name="folderPath">a folder path to destination which downloaded application put on.</param>
        /// <param name="proxy">use if you need connection over proxy; otherwise, use Null.</param>
        /// <returns>a URL of the package</returns>
        public static async Task<(bool, string)> DownloadLatestApplicationAsync(string url, string folderPath, IWebProxy proxy = null)
        {
            // The blocking download runs on a thread-pool thread. The file is named after the
            // url's last segment, so ".../x/setup.exe" is saved as folderPath\setup.exe.
            return await Task.Run(() =>
            {
                if (url == null)
                {
                    return (false, null);
                }

                // make path for download.
                var destinationPath = Path.Combine(folderPath, Path.GetFileName(url));

                // download
                return ((proxy == null) ? ServerCommunicator.DownLoadFile(url, destinationPath) : ServerCommunicator.DownLoadFile(url, destinationPath, proxy), destinationPath);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// download latest application
        /// </summary>
        /// <param name="url">a downloadable url of latest application</param>
        /// <param name="folderPath">a folder path to destination which downloaded application put on.</param>
        /// <param name="cancelToken">when this token has cancellation request, this function will cancel downloading.</param>
        /// <param name="proxy">set a value if you need to go via proxy; otherwise, use Null.</param>
        /// <param name="progressPercentageAction">set action if you need value of percentage of progress; otherwise, use Null.</param>
        /// <returns>a value of result and download filepath</returns>
        public static async Task<(CallbackResult result, string filePath)> DownloadLatestApplicationAsync(string url, string folderPath, CancellationToken cancelToken, Action<int> progressPercentageAction = null, IWebProxy proxy = null)
        {
            Logger.Inform(LogCategory.Update, "Start download latest application");

            // A null url returns InternalError before any network use.
            if (url == null)
            {
                Logger.Error(LogCategory.Update, "Url does not exist");
                return (CallbackResult.InternalError, null);
            }

            // make path for download.
            var destinationPath = Path.Combine(folderPath, Path.GetFileName(url));
            var serverCommunication = new ServerCommunicator(progressPercentageAction);

            var result =
                await serverCommunication.DownloadFileAsync(url, destinationPath, cancelToken, proxy).ConfigureAwait(false);
            if (result == CallbackResult.Success)
            {
                Logger.Inform(LogCategory.Update, "Succeed to download");
            }

            Logger.Inform(LogCategory.Update, "End download latest application");
            // The path is returned even when the download failed or was cancelled, so callers must
            // check result before using the file.
            return (result, destinationPath);
        }
    }
}

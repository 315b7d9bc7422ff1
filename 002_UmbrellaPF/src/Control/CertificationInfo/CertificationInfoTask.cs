/*
 * Fetches a device's certificate information through PhoenixFunction and turns the HTTP status of
 * that call into one SettingErrorInfo. The returned data string is passed back unchanged whatever
 * the status, and the error list always holds exactly one entry, which is null on success.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Phoenix;

namespace Umbrella.PF.Control.CertificationInfo
{
    /// <summary>
    /// Class that retrieves Cert information
    /// </summary>
    public static class CertificationInfoTask
    {
        /// <summary>
        /// Retrieves certification
        /// </summary>
        /// <param name="address">IP address</param>
        /// <param name="password">admin passwordf</param>
        /// <param name="certificateType">Type of Cert information to retrieve</param>
        /// <returns>Cert info string and error info</returns>
        public static async Task<(string jString, List<SettingErrorInfo> settingErrorInfoList)> GetCertInfoAsync(string address, string password, CertificateType certificateType = CertificateType.RootCertificate)
        {
            // ConfigureAwait(false) lets the rest of the method run without returning to the
            // caller's synchronization context.
            var (csvData, httpStatusCode) = await PhoenixFunction.GetCertificationInfoAsync(address, password, certificateType).ConfigureAwait(false);

            SettingErrorInfo errorInfo;

            switch (httpStatusCode)
            {

                case HttpStatusCode.OK:
                    // On success the entry stays null, so callers get a one-element list holding
                    // null rather than an empty list.
                    errorInfo = null;
                    break;

                case HttpStatusCode.Unauthorized:
                    errorInfo = new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidPassword, string.Empty);
                    break;

                case HttpStatusCode.Forbidden:
                    errorInfo = new SettingErrorInfo(SettingErrorInfo.ErrorType.PasswordLock, string.Empty);
                    break;

                case HttpStatusCode.InternalServerError:
                    // A 500 response is reported as TargetNotFound, not as an internal error.
                    errorInfo = new SettingErrorInfo(SettingErrorInfo.ErrorType.TargetNotFound, string.Empty);
                    break;

                case HttpStatusCode.ServiceUnavailable:
                    errorInfo = new SettingErrorInfo(SettingErrorInfo.ErrorType.DeviceBusy, string.Empty);
                    break;

                // Both 405 and 406 map to the same InvalidDevice error.
                case HttpStatusCode.MethodNotAllowed:
                case HttpStatusCode.NotAcceptable:
                    errorInfo = new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidDevice, string.Empty);
                    break;

                default:
                    // Any status not listed above, such as 404, falls back to DeviceInternalError.
                    errorInfo = new SettingErrorInfo(SettingErrorInfo.ErrorType.DeviceInternalError, string.Empty);
                    break;
            }

            // csvData is returned even when an error was mapped, so callers must check the error
            // entry before using it.
            return (csvData, new List<SettingErrorInfo> { errorInfo });
        }

    }
}

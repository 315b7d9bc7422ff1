/*
 * Fetches the content of one device certificate slot and turns the outcome into a CallbackResult,
 * returning the certificate text only on success. PhoenixFunction supplies the raw response body
 * and an HTTP status. A 200 body is parsed as a JSON object: its 'status' is mapped through
 * CertJob.ConvertCertJobStatusToCallbackResult, and its 'body' carries the certificate. Every
 * failure path returns an empty string paired with the failure result, so callers test the result
 * rather than the text.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.PF.Control.Phoenix;

namespace Umbrella.PF.Control.CertJob
{
    /// <summary>
    /// デバイス証明書コンテンツを取得するための処理
    /// </summary>
    public static class ExportDevCertTask
    {
        /// <summary>
        /// デバイス証明書のコンテンツを取得する
        /// </summary>
        /// <param name="address">対象機器のIPアドレスまたはホスト名</param>
        /// <param name="password">対象機器の認証パスワード</param>
        /// <param name="entryIdx">対象デバイス証明書のスロット番号</param>
        /// <returns>デバイス証明書コンテンツ</returns>
        public static async Task<(string certContent, CallbackResult result)> GetDevCertContentAsync(
            string address, string password, int entryIdx)
        {
            // The status code, not an exception, carries the outcome here. Each branch of the
            // switch below turns it into a CallbackResult, and only the OK branch reads the body.
            var (certContent, httpStatusCode) =
                await PhoenixFunction.GetDevCertContentAsync(address, password, entryIdx).ConfigureAwait(false);

            switch (httpStatusCode)
            {
                case HttpStatusCode.OK:
                {
                    // A 200 reply with no body is treated as a malformed reply rather than as
                    // success.
                    if (string.IsNullOrEmpty(certContent))
                    {
                        return (string.Empty, CallbackResult.BadHttpResponse);
                    }

                    JObject root;
                    try
                    {
                        root = JObject.Parse(certContent);
                    }
                    catch (Newtonsoft.Json.JsonReaderException jsonEx)
                    {
                        // The preview caps the logged text at 200 characters plus an ellipsis, so
                        // a 5,000-character body logs only its first 200 characters.
                        var preview = certContent.Length > 200 ? certContent.Substring(0, 200) + "..." : certContent;
                        Logger.Error(LogCategory.Certificate, "Failed to parse cert content response JSON: " + jsonEx.Message + ". Body preview: " + preview);
                        return (string.Empty, CallbackResult.BadHttpResponse);
                    }

                    var statusToken = root["status"];
                    // Any token whose text parses as an int is accepted, so both 0 and "0" pass. A
                    // missing field, 1.5 or "ok" all end in BadHttpResponse.
                    if (statusToken == null || !int.TryParse(statusToken.ToString(), out var deviceResponseStatus))
                    {
                        Logger.Error(LogCategory.Certificate, "Cert content response missing or invalid 'status' field: " + certContent);
                        return (string.Empty, CallbackResult.BadHttpResponse);
                    }

                    // The device-level status decides the result before the body is looked at, and
                    // any result other than Success is returned as is with no content.
                    var jobStatus = CertJob.ConvertCertJobStatusToCallbackResult(deviceResponseStatus);
                    if (jobStatus != CallbackResult.Success)
                    {
                        return (string.Empty, jobStatus);
                    }

                    var bodyToken = root["body"];
                    // For a JSON string value, ToString yields the raw text without quotes, while
                    // a nested object or array comes back as its JSON text. A missing 'body'
                    // leaves this null and a JSON null gives an empty string, and both fall into
                    // the error branch.
                    var extractedCertContent = bodyToken?.ToString();
                    if (string.IsNullOrEmpty(extractedCertContent))
                    {
                        var preview = certContent.Length > 200 ? certContent.Substring(0, 200) + "..." : certContent;
                        Logger.Error(LogCategory.Certificate, "Cert content response has missing/empty 'body' despite status=0. Body preview: " + preview);
                        return (string.Empty, CallbackResult.BadHttpResponse);
                    }

                    return (extractedCertContent, CallbackResult.Success);
                }
                // The remaining statuses map straight to results: 403 is PasswordLock, 401
                // InvalidPassword, and 405, 406 and 404 UnsupportedDevice. 408 and 502 give
                // NoResponse, 503 DeviceBusy, and 500 and 400 Unknown.
                case HttpStatusCode.Forbidden:
                    return (string.Empty, CallbackResult.PasswordLock);
                case HttpStatusCode.Unauthorized:
                    return (string.Empty, CallbackResult.InvalidPassword);
                case HttpStatusCode.MethodNotAllowed:
                case HttpStatusCode.NotAcceptable:
                    return (string.Empty, CallbackResult.UnsupportedDevice);
                case HttpStatusCode.NotFound:
                    // Endpoint not implemented on firmware
                    Logger.Error(LogCategory.Certificate,
                        $"GetDevCertContent returned 404. Endpoint may be missing on firmware (entryIdx={entryIdx}).");
                    return (string.Empty, CallbackResult.UnsupportedDevice);
                case HttpStatusCode.RequestTimeout:
                    Logger.Error(LogCategory.Certificate,
                        $"GetDevCertContent timed out (entryIdx={entryIdx}).");
                    return (string.Empty, CallbackResult.NoResponse);
                case HttpStatusCode.BadGateway:
                    Logger.Error(LogCategory.Certificate,
                        $"GetDevCertContent reported network error (entryIdx={entryIdx}).");
                    return (string.Empty, CallbackResult.NoResponse);
                case HttpStatusCode.ServiceUnavailable:
                    Logger.Error(LogCategory.Certificate,
                        $"GetDevCertContent returned 503 (device busy, entryIdx={entryIdx}).");
                    return (string.Empty, CallbackResult.DeviceBusy);
                case HttpStatusCode.InternalServerError:
                    Logger.Error(LogCategory.Certificate,
                        $"GetDevCertContent failed with unexpected client-side error (entryIdx={entryIdx}).");
                    return (string.Empty, CallbackResult.Unknown);
                case HttpStatusCode.BadRequest:
                    Logger.Error(LogCategory.Certificate,
                        $"GetDevCertContent rejected request parameters client-side (entryIdx={entryIdx}). This indicates an upstream validation gap.");
                    return (string.Empty, CallbackResult.Unknown);
                // Any status not listed, such as 302 or 429, logs both its numeric and its named
                // form and reports DeviceSystemError.
                default:
                    Logger.Error(LogCategory.Certificate,
                        $"GetDevCertContent returned unexpected HTTP status: {(int)httpStatusCode} {httpStatusCode} (entryIdx={entryIdx}).");
                    return (string.Empty, CallbackResult.DeviceSystemError);
            }
        }
    }
}

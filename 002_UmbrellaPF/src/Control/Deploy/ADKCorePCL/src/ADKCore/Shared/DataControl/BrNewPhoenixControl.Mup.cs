using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Connection.Network.DataControlHttp;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl
{
    /// <summary>
    /// The device's cloud registration (MUP) over its web API: the device hands out an approval
    /// token, takes the registration content under it and answers an auth token, reports the
    /// registration job's status, and deletes the job and the token again. It also reports its
    /// registration state (ZenleVikRegistrationStatus) with the error of its last registration.
    /// </summary>
    public partial class BrNewPhoenixControl
    {
        /// <summary>
        /// For example, the name "job" gives the device base URI followed by "/mup/job".
        /// </summary>
        private Uri URL_MUP(string name)
        {
            return new Uri(URI_BASE(_config) + "/mup/" + name);
        }

        public async Task<(bool success, int error_code, string approvalToken)> GetApprovalTokenAsync()
        {
            var json = await ExecuteMupAsync("POST", URL_MUP("approval_token"), null).ConfigureAwait(false);
            // A missing error_code counts as 0, that is success. A missing approval_token comes
            // back as null.
            int error = (int?)json["error_code"] ?? 0;
            return (error == 0, error, (string)json["approval_token"]);
        }

        public async Task<(bool success, int error_code, string authToken)> PutAzureRegistrationTokenAsync(string approvalToken, string serializedContent)
        {
            // The approval token from GetApprovalTokenAsync goes with the request under the name
            // approval_token.
            var uri = BrTool.Set(URL_MUP("registration"), "approval_token", approvalToken);
            var json = await ExecuteMupAsync("PUT", uri, serializedContent).ConfigureAwait(false);
            int error = (int?)json["error_code"] ?? 0;
            return (error == 0, error, (string)json["auth_token"]);
        }

        public async Task<(int status, int errorCode)> GetJobStatusAsync(string approvalToken, string authToken)
        {
            var uri = BrTool.Set(BrTool.Set(URL_MUP("job"), "approval_token", approvalToken), "auth_token", authToken);
            var json = await ExecuteMupAsync("GET", uri, null).ConfigureAwait(false);
            // A field the device leaves out is read as 0.
            return ((int?)json["status"] ?? 0, (int?)json["error_code"] ?? 0);
        }

        public Task<(bool success, int statusCode)> DeleteJobIdAsync(string approvalToken, string authToken)
        {
            return DeleteMupAsync(BrTool.Set(BrTool.Set(URL_MUP("job"), "approval_token", approvalToken), "auth_token", authToken));
        }

        public Task<(bool success, int statusCode)> DeleteApprovalTokenAsync(string approvalToken)
        {
            return DeleteMupAsync(BrTool.Set(URL_MUP("approval_token"), "approval_token", approvalToken));
        }

        public async Task<(int status, int errorCode)> GetRegistrationStatusAsync()
        {
            var json = await ExecuteMupAsync("GET", URL_MUP("registration"), null).ConfigureAwait(false);
            return ((int?)json["status"] ?? 0, (int?)json["error_code"] ?? 0);
        }

        /// <summary>A failed delete is reported by its HTTP status (-1 without an answer), never thrown.</summary>
        private async Task<(bool success, int statusCode)> DeleteMupAsync(Uri uri)
        {
            try
            {
                // Only the status of the delete matters, so the answer's body is never read.
                using (BrHttpResponse response = await ExecuteDelete(CreateSettingRequestFactory(_config, null), uri).ConfigureAwait(false))
                {
                    return (true, response.StatusCode);
                }
            }
            catch (WebException ex)
            {
                // -1 means the WebException carried no HTTP answer, for example when the
                // connection failed.
                return (false, ex.Response is HttpWebResponse res ? (int)res.StatusCode : -1);
            }
        }

        private async Task<JObject> ExecuteMupAsync(string method, Uri uri, string content)
        {
            // Content-Type is set only when there is a body to send, so GET and body-less POST
            // requests go without it.
            var factory = CreateSettingRequestFactory(_config, content == null ? null : "application/json; charset=UTF-8");
            var body = content == null ? null : new StringContent(content, Encoding.UTF8, "application/json");
            try
            {
                // Any method other than GET or PUT is sent as POST.
                using (BrHttpResponse response = method == "GET" ? await ExecuteGet(factory, uri, null).ConfigureAwait(false)
                                               : method == "PUT" ? await ExecutePut(factory, uri, body).ConfigureAwait(false)
                                               : await ExecutePostAsync(factory, uri, body).ConfigureAwait(false))
                using (var reader = new StreamReader(response.ResponseStream))
                {
                    // The answer must be one JSON object. An array or malformed text raises
                    // JsonException, which is reported below as a wrong format.
                    return JObject.Parse(await reader.ReadToEndAsync().ConfigureAwait(false));
                }
            }
            catch (WebException ex)
            {
                // The failed path goes into the message, so it shows which MUP call failed.
                throw CreatePhoenixIOException(ex, "MUP " + uri.AbsolutePath + " has failed.");
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", ex);
            }
        }
    }
}

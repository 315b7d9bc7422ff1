/*
 * Registers a browser shortcut on a device and changes the device's browser settings, using REST
 * endpoints under rws/sop/webbrowsernx. One HttpClient is built in the constructor with a base
 * address and a Basic credentials header, and every later request reuses it.
 * CheckDeviceRegistrationStatus looks for the shortcut name that RegisterShortcut posts and
 * DeregisterShortcut deletes. Each public call blocks on its task and throws the response's reason
 * phrase when the status is not 200.
 */
using Braravik.Ralvirix.RemoteDeployment.Model;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Text;

namespace Braravik.Ralvirix.RemoteDeployment
{
    public class DeviceRegistration
    {
        /// <summary>
        /// Shared by all requests, so its default headers apply to every call; DeregisterShortcut
        /// adds a header to them for the length of one request.
        /// </summary>
        private readonly HttpClient _client;
        private readonly string _eccLogoBase64;
        private readonly string _registrationUrl;
        private readonly string _userName;
        private readonly string _password;

        public DeviceRegistration(string eccLogoBase64, string registrationUrl, string deviceBaseUrl, bool? useSsl, string userName, string password)
        {
            _eccLogoBase64 = eccLogoBase64;
            _registrationUrl = registrationUrl;
            _userName = userName;
            _password = password;
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = ServerCertificateCustomValidationCallback,
                SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13
            };

            _client = new HttpClient(handler)
            {
                BaseAddress = new Uri(useSsl != null && useSsl.Value ? "https://" + deviceBaseUrl : "http://" + deviceBaseUrl)
            };
            // Set before GetSettingAvailability so that the constructor's own request already
            // carries the credentials.
            _client.DefaultRequestHeaders.Add("Authorization", "Basic " + GetAuthorizationCode());
            GetSettingAvailability();
        }

        private static bool ServerCertificateCustomValidationCallback(HttpRequestMessage arg1, System.Security.Cryptography.X509Certificates.X509Certificate2 arg2,
            System.Security.Cryptography.X509Certificates.X509Chain arg3, System.Net.Security.SslPolicyErrors arg4)
        {
            // Accepts the server certificate only when validation reports no policy errors at all.
            return arg4 == System.Net.Security.SslPolicyErrors.None;
        }

        public bool CheckDeviceRegistrationStatus()
        {
            HttpResponseMessage responseMessage;
            try
            {
                // The registration URL is appended as given, as the url query parameter.
                responseMessage = _client.GetAsync("/rws/sop/webbrowsernx/shortcuts?url=" + _registrationUrl).Result;
            }
            catch (Exception exception)
            {
                // Failures from .Result arrive wrapped, so the whole inner-exception chain is
                // flattened into one message.
                throw new Exception(GetAggregateExceptionMessage(exception));
            }

            if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Returns true when the response body contains the shortcut name that
                // RegisterShortcut sends, wherever that text appears.
                return responseMessage.Content.ReadAsStringAsync().Result.Contains("Braravik Cloud");
            }
            else
            {
                throw new Exception(responseMessage.ReasonPhrase);
            }
        }

        private string GetAggregateExceptionMessage(Exception e)
        {
            var sb = new StringBuilder();
            // Walks from the outer exception to the innermost one and writes one line per level.
            for (Exception ie = e; ie != null; ie = ie.InnerException)
            {
                sb.AppendLine(ie.Message);
            }

            return sb.ToString();
        }

        public void RegisterShortcut()
        {
            // A null registration URL is sent as an empty string, and the image string is sent as
            // given.
            var content = new StringContent(JsonConvert.SerializeObject(new RegisterRequest
            {
                ShortcutText = "Braravik Cloud",
                EccUrl = _registrationUrl ?? "",
                Base64Image = _eccLogoBase64
            }), Encoding.UTF8, "application/json");

            var response = _client.PostAsync("rws/sop/webbrowsernx/shortcuts", content).Result;

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(response.ReasonPhrase);
            }
        }

        private string GetAuthorizationCode()
        {
            var stringUserNameAndPassword = _userName + ":" + _password;
            // For example, user "a" with password "b" gives "a:b", which encodes to "YTpi".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(stringUserNameAndPassword));
        }

        public void DeregisterShortcut()
        {
            try
            {
                // The delete goes out as a POST, with this header asking the device to treat it as
                // DELETE.
                _client.DefaultRequestHeaders.Add("X-HTTP-Method-Override", "DELETE");

                var content = new StringContent("{\"name\":\"Braravik Cloud\"}", Encoding.UTF8, "application/json");

                var response = _client.PostAsync("rws/sop/webbrowsernx/shortcuts", content).Result;

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception(response.ReasonPhrase);
                }
            }
            finally
            {
                // This runs even when the request throws, so later requests on the shared client
                // are not sent as deletes.
                _client.DefaultRequestHeaders.Remove("X-HTTP-Method-Override");
            }
        }

        public void SetBrowserSetting()
        {
            // Always posts the same fixed set of values, with no input from the caller.
            var content = new StringContent(JsonConvert.SerializeObject(new UpdateDeviceSettingRequest
            {
                InitialPage = "https://login.printportal.example/Ralvirix/Login",
                CheckSSLError = true,
                RestrictUsageForUsers = false,
                SaveCookie = true,
                SaveFormData = true,
                SavePasswords = false,
                StoreApplicationCache = true
            }), Encoding.UTF8, "application/json");

            var response = _client.PostAsync("rws/sop/webbrowsernx/settings", content).Result;

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(response.ReasonPhrase);
            }
        }

        private void GetSettingAvailability()
        {
            try
            {
                // The response is discarded and any exception is swallowed, so this request never
                // makes the constructor fail.
                var response = _client.GetAsync("/rws/sop/webbrowsernx/settings/capability?method=POST").Result;
            }
            catch
            {
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Protocol.Phoenix;

namespace Umbrella.PF.Control.Send
{
    /// <summary>
    /// Sends PJL or firmware data through the device's web API instead of port 9100. The PJL
    /// answer comes back as {"response":{"status":..,"body":[bytes]}}.
    /// </summary>
    public class SendWithPhoenix : PhoenixClientBase
    {
        /// <summary>
        /// The user is always "admin", and only the password varies.
        /// </summary>
        private SendWithPhoenix(string password)
            : base("admin", password, "POST", true)
        {
        }

        /// <summary>
        /// The capability query is sent without a password, and an HTTP error, parse error or any
        /// other exception counts as unsupported.
        /// </summary>
        public static bool IsSupportedDataType(string address, DataType dataType)
        {
            try
            {
                using (var client = new SendWithPhoenix(null))
                using (var response = client.HttpClient.GetAsync(IpUtil.GetUrl(address, "phoenix/capabilities", null)).Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return false;
                    }
                    // The capabilities answer is read as XML, unlike the JSON answers to a send.
                    var caps = System.Xml.Linq.XDocument.Parse(response.Content.ReadAsStringAsync().Result);
                    var name = dataType == DataType.Firmware ? "firmware" : "pjl";
                    // An element with that name at any depth is enough if its supported attribute
                    // is exactly "true", and any type other than Firmware is checked as pjl.
                    return caps.Descendants(name).Any(e => (string)e.Attribute("supported") == "true");
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(LogCategory.Send, "IsSupportedDataType : " + ex.Message);
                return false;
            }
        }

        public static CallbackResult SendFile(string file, DataType dataType, string address, string password)
        {
            // The whole file is read into memory, and a read error throws here, outside Post's
            // catch.
            return SendFile(File.ReadAllBytes(file), dataType, address, password);
        }

        public static CallbackResult SendFile(byte[] data, DataType dataType, string address, string password)
        {
            return Post(data, dataType, address, password).Item1;
        }

        public static (CallbackResult, byte[]) SendAndReadFile(string file, DataType dataType, string address, string password, bool checkWriteAfterSend)
        {
            return SendAndReadFile(File.ReadAllBytes(file), dataType, address, password, checkWriteAfterSend);
        }

        /// <summary>
        /// checkWriteAfterSend: a write that the device did not finish ("done") is a failure.
        /// </summary>
        public static (CallbackResult, byte[]) SendAndReadFile(byte[] data, DataType dataType, string address, string password, bool checkWriteAfterSend)
        {
            var (result, status, body) = Post(data, dataType, address, password);
            // The status is checked only after a successful post, and a missing status (null) also
            // counts as not done.
            if (result == CallbackResult.Success && checkWriteAfterSend && status != "done")
            {
                result = CallbackResult.ErrorOccured;
            }
            return (result, body);
        }

        private static (CallbackResult, string, byte[]) Post(byte[] data, DataType dataType, string address, string password)
        {
            try
            {
                using (var client = new SendWithPhoenix(password))
                {
                    // Every type except Firmware is posted to the PJL endpoint.
                    var path = dataType == DataType.Firmware ? "phoenix/firmware" : "phoenix/pjl";
                    var content = new ByteArrayContent(data);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    using (var response = client.HttpClient.PostAsync(IpUtil.GetUrl(address, path, null), content).Result)
                    {
                        var result = ConvertResult(response.StatusCode);
                        if (result != CallbackResult.Success)
                        {
                            // A failed HTTP result carries no status and no body.
                            return (result, null, null);
                        }
                        var answer = JObject.Parse(response.Content.ReadAsStringAsync().Result)["response"];
                        // A missing response or body gives an empty array, so a successful post
                        // never returns a null body.
                        var body = answer?["body"]?.Select(b => (byte)(int)b).ToArray() ?? new byte[0];
                        return (CallbackResult.Success, (string)answer?["status"], body);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(LogCategory.Send, "SendWithPhoenix : " + ex.Message);
                // Every exception, a malformed JSON answer included, is reported as
                // ConnectionError.
                return (CallbackResult.ConnectionError, null, null);
            }
        }
    }
}

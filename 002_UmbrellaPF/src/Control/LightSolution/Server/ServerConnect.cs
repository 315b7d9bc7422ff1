/*
 * Sends the light solution activation requests to the server as JSON POSTs. Each public method
 * joins the server address from the common data with a relative path from ServerUrl. It builds a
 * body through one of the private converters and passes both to HttpPost with the shared Proxy.
 * The converters fill a PostItemData, serialize it with LsJson and parse the text back into a
 * JObject. HttpPost appends the version, environment and language query, posts the body and logs
 * the exchange. It returns the response text together with 200 on success or 0 on failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Log;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Util.Http;

namespace Umbrella.PF.Control.LightSolution.Server
{
    public static class ServerConnect
    {
        /// <summary>
        /// Shared by every request this class sends and null unless a caller assigns one. Each
        /// method reads it at the moment it calls HttpPost, so a change affects only requests
        /// started afterwards.
        /// </summary>
        public static IWebProxy Proxy { get; set; } = null;

        /// <summary>
        /// Posts an empty JSON object, so the request carries nothing but the query parameters that
        /// HttpPost adds.
        /// </summary>
        public static async Task<Tuple<string,int>> AccessCheck(LightSolutionCommonData commonData)
        {
            var url = commonData.SeverAddress + ServerUrl.AccessCheckUrl;
            JObject data = new JObject();
            var result = await HttpPost(url, data, Proxy, commonData).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        /// <summary>
        /// useTmpId only chooses which LsJson converter builds the device list:
        /// ConvertPostDeviceByTempId when true, ConvertPostDeviceForGetTempId otherwise. The
        /// endpoint and query stay the same either way.
        /// </summary>
        public static async Task<Tuple<string,int>> GetActivatedFunctionList(LightSolutionCommonData commonData,List<LsDevice> devices, bool useTmpId = false)
        {
            var url = commonData.SeverAddress + ServerUrl.GetActivatedFunctionListUrl;
            var data = GetConvertPostDataForGetActivatedFunctionList(devices, useTmpId);
            var result = await HttpPost(url, data, Proxy, commonData).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        /// <summary>
        /// The two ActivationCodeCheck overloads are the only callers that set jsonReport, which
        /// appends jsonReport=true to the query. For the same arguments the body matches what
        /// GetActivationDevices sends.
        /// </summary>
        public static async Task<Tuple<string, int>> ActivationCodeCheck(LightSolutionCommonData commonData, List<LsDevice> devices, List<string> activateCds)
        {
            var url = commonData.SeverAddress + ServerUrl.ActivationCodeCheckUrl;
            var data = GetConvertPostDataForActivateCheck(devices, activateCds);
            var result = await HttpPost(url, data, Proxy, commonData, true).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        /// <summary>
        /// In this overload the body carries ActivateCdsFile in place of ActivateCds. A null file
        /// name produces an empty body instead of an error.
        /// </summary>
        public static async Task<Tuple<string, int>> ActivationCodeCheck(LightSolutionCommonData commonData, List<LsDevice> devices, string activateCdsFile)
        {
            var url = commonData.SeverAddress + ServerUrl.ActivationCodeCheckUrl;
            var data = GetConvertPostDataForActivateCheck(devices, activateCdsFile);
            var result = await HttpPost(url, data, Proxy, commonData, true).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        /// <summary>
        /// Uses the same body builder as ActivationCodeCheck and differs only in the endpoint and
        /// in leaving jsonReport off. A null code list sends an empty object.
        /// </summary>
        public static async Task<Tuple<string, int>> GetActivationDevices(LightSolutionCommonData commonData, List<LsDevice> devices, List<string> activateCds)
        {
            var url = commonData.SeverAddress + ServerUrl.GetActivationDevicesUrl;
            var data = GetConvertPostDataForActivateCheck(devices, activateCds);
            var result = await HttpPost(url, data, Proxy, commonData).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        public static async Task<Tuple<string, int>> GetActivationDevices(LightSolutionCommonData commonData, List<LsDevice> devices, string activateCdsFile)
        {
            var url = commonData.SeverAddress + ServerUrl.GetActivationDevicesUrl;
            var data = GetConvertPostDataForActivateCheck(devices, activateCdsFile);
            var result = await HttpPost(url, data, Proxy, commonData).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        /// <summary>
        /// commandId defaults to an empty string and goes unchanged, together with the devices, to
        /// LsJson.CommandConvertSendDevice.
        /// </summary>
        public static async Task<Tuple<string,int>> GetActivateCommand(LightSolutionCommonData commonData, List<LsDevice> devices, string commandId = "")
        {
            var url = commonData.SeverAddress + ServerUrl.GetActivateCommandUrl;
            var data = GetConvertPostDataForGetActivatecomands(devices, commandId);
            var result = await HttpPost(url, data, Proxy, commonData).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        /// <summary>
        /// The body is the device list from LsJson.ConvertSendDevice, with its two flags fixed at
        /// true and false, so callers cannot change them.
        /// </summary>
        public static async Task<Tuple<string,int>> SendActivateFinish(LightSolutionCommonData commonData, List<LsDevice> devices)
        {
            var url = commonData.SeverAddress + ServerUrl.SendActivateFinishUrl;
            var data = GetConvertPostDataForSendFinish(devices);
            var result = await HttpPost(url, data, Proxy, commonData).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        /// <summary>
        /// Passes null for devices to the shared body builder, so the Devices field is whatever
        /// TmpIdOnlyConvertSendDevice returns for null.
        /// </summary>
        public static async Task<Tuple<string, int>> SendActivateResult(LightSolutionCommonData commonData, List<string> activateCds)
        {
            var url = commonData.SeverAddress + ServerUrl.SendActivateResultUrl;
            var data = GetConvertPostDataForActivateCheck(null, activateCds);
            var result = await HttpPost(url, data, Proxy, commonData).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        public static async Task<Tuple<string, int>> SendActivateResult(LightSolutionCommonData commonData, string activateCdsFile)
        {
            var url = commonData.SeverAddress + ServerUrl.SendActivateResultUrl;
            var data = GetConvertPostDataForActivateCheck(null, activateCdsFile);
            var result = await HttpPost(url, data, Proxy, commonData).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        /// <summary>
        /// Like AccessCheck, this posts an empty object, and only the query values go with it.
        /// </summary>
        public static async Task<Tuple<string, int>> SendActivateCancel(LightSolutionCommonData commonData)
        {
            var url = commonData.SeverAddress + ServerUrl.CancelUrl;
            JObject data = new JObject();
            var result = await HttpPost(url, data, Proxy, commonData).ConfigureAwait(false);
            return new Tuple<string, int>(result.Item1, result.Item2);
        }

        /// <summary>
        /// Common path for every request. When the url is empty it returns (string.Empty, 0)
        /// without any network call. Otherwise the second item is 200 when PostAsync reports
        /// success and 0 when it does not. The first item is resultData in both cases, so callers
        /// must check the code before using the text.
        /// </summary>
        private static async Task<Tuple<string, int>> HttpPost(string url, JObject jObject, IWebProxy proxy, LightSolutionCommonData common, bool jsonReport = false)
        {
            if (string.IsNullOrEmpty(url))
            {
                Logger.Debug(LogCategory.LightSolution, "post url is null or empty.");
                return new Tuple<string, int>(string.Empty, 0);
            }

            // The values are inserted as they stand. For example, EnvId 3 and Language en make the
            // tail read &envId=3&language=en.
            string query = $"?ToolVersion={common.ToolVersion}" +
                            $"&envId={common.EnvId}" +
                            $"&language={common.Language}";
            
            if (jsonReport)
            {
                query += $"&jsonReport=true";
            }

            // default(CancellationToken?) is null, so nothing here can cancel the post. A new
            // ServerCommunicator is created for each request.
            var (success, resultData) = await new ServerCommunicator(null).PostAsync(url + query, jObject.ToString(), proxy, default(CancellationToken?)).ConfigureAwait(false);

            // These lines run after the await, so they appear only once the post has finished. A
            // failed post logs a fixed message instead of resultData.
            Logger.Debug(LogCategory.LightSolution, "post:" + url + query);
            Logger.Debug(LogCategory.LightSolution, $"data:{ jObject }");
            Logger.Debug(LogCategory.LightSolution, "response:" + (success ? resultData : "Server connection error"));

            // GetHashCode on an enum value returns its underlying integer, so success maps to 200.
            return new Tuple<string, int>(resultData, success ? HttpStatusCode.OK.GetHashCode() : 0);
        }

        private static JObject GetConvertPostDataForGetActivatedFunctionList(List<LsDevice> devices, bool useTmpId = false)
        {
            var postData = new PostItemData()
            {
                // TmpId付け替え用送信デバイス一覧
                Devices = useTmpId ? LsJson.ConvertPostDeviceByTempId(devices) : LsJson.ConvertPostDeviceForGetTempId(devices)
            };

            var text = LsJson.PostSerialize(postData);

            // The object is round-tripped through text so the body follows the output of
            // LsJson.PostSerialize. The as cast yields null if the text parses to anything other
            // than a JSON object.
            return JsonConvert.DeserializeObject(text) as JObject;
        }

        private static JObject GetConvertPostDataForGetActivatecomands(List<LsDevice> devices, string commandId = "")
        {
            var postData = new PostItemData()
            {
                // 送信デバイス一覧CommandId付き
                Devices = LsJson.CommandConvertSendDevice(devices, commandId)
            };

            var text = LsJson.PostSerialize(postData);

            return JsonConvert.DeserializeObject(text) as JObject;
        }

        private static JObject GetConvertPostDataForSendFinish(List<LsDevice> devices)
        {
            var postData = new PostItemData()
            {
                // 送信デバイス一覧
                Devices = LsJson.ConvertSendDevice(devices, true, false)
            };

            var text = LsJson.PostSerialize(postData);

            return JsonConvert.DeserializeObject(text) as JObject;
        }

        private static JObject GetConvertPostDataForActivateCheck(List<LsDevice> devices, List<string> activateCds)
        {
            // A null code list short-circuits to an empty object, and the devices are then not
            // sent at all.
            if (activateCds == null)
            {
                return new JObject();
            }

            var postData = new PostItemData()
            {
                // 送信デバイス一覧
                Devices = LsJson.TmpIdOnlyConvertSendDevice(devices),
                ActivateCds = activateCds,
                ActivateCdsFile = null
            };

            var text = LsJson.PostSerialize(postData);

            return JsonConvert.DeserializeObject(text) as JObject;
        }

        private static JObject GetConvertPostDataForActivateCheck(List<LsDevice> devices, string activateCdsFile)
        {
            if (activateCdsFile == null)
            {
                return new JObject();
            }

            var postData = new PostItemData()
            {
                // 送信デバイス一覧
                Devices = LsJson.TmpIdOnlyConvertSendDevice(devices),
                ActivateCds = null,
                ActivateCdsFile = activateCdsFile
            };

            var text = LsJson.PostSerialize(postData);

            // Only this overload guards against empty serializer output, returning an empty object
            // instead of parsing it.
            if (string.IsNullOrEmpty(text))
            {
                return new JObject();
            }

            return JsonConvert.DeserializeObject(text) as JObject;
        }
    }
}

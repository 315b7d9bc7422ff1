/*
 * Sends device settings (DPK), status queries, PJL data and firmware data over HTTP to endpoints
 * under the "/phoenix" path of the configured node, and parses the JSON replies. Each public
 * method builds its URI from URI_BASE plus a sub-path, wraps the caller's stream in a
 * StreamContent with a media type, and sends it with a request factory that
 * CreateSettingRequestFactory builds fresh for each call. The DPK setting and status calls also
 * add the session id as a "session_id" query value. Every WebException becomes a
 * BrPhoenixIOException, carrying the HTTP status code when a response exists, and every
 * ArgumentException raised inside a try is wrapped as a format error. GetContentType and
 * GetDPKSettingType map between BrDPKSettingType and MIME strings in both directions.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Connection.Network.DataControlHttp;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.firmware;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.pjl;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl
{
    public partial class BrNewPhoenixControl : serio.BrNewSerioControl, IBrNewPhoenixControl
    {
        /// <summary>
        /// Accept header for every factory built by CreateSettingRequestFactory, so the device may
        /// answer with JSON, zip or raw bytes.
        /// </summary>
        private static readonly string SettingHeaderAccept = "*/*";
        /// <summary>
        /// The PJL and firmware ports both take raw bytes, so their bodies carry this media type on
        /// the StreamContent rather than on the factory.
        /// </summary>
        private static readonly string PJL_PORT_CONTENT_TYPE = "application/octet-stream";
        private static readonly string FIRMWARE_PORT_CONTENT_TYPE = "application/octet-stream";

        public BrNewPhoenixControl(serio.IBrSerioControlConfig config)
            : base(config)
        {
        }

        /// <summary>
        /// Each call gets a new factory with three retries, no redirect following, an 8192-byte
        /// buffer and the Cert certificate callback. contentType stays null for GET and for the PJL
        /// and firmware posts, where only the StreamContent header names the type.
        /// </summary>
        private static BrHttpRequestFactory CreateSettingRequestFactory(
            serio.IBrSerioControlConfig config, string contentType = null
        )
        {
            var context = new BrHttpRequestFactory.RequestInitializeContext
            {
                RetryCount = 3,
                Accept = SettingHeaderAccept,
                AllowAutoRedirect = false,
                BufferSize = 8192,
                Config = config,
                CertificateValidationCallback = Cert,
                ContentType = contentType,
            };

            return new BrHttpRequestFactory(context);
        }

        private static String URI_BASE(serio.IBrSerioControlConfig config)
        {
            // For example, node name "dev1" gives HTTP_PREFIX + "dev1/phoenix", and the URL_
            // helpers below append "/dpk/status", "/dpk/setting", "/pjl" or "/firmware". The
            // invariant culture keeps the formatting the same on every locale.
            return string.Format(CultureInfo.InvariantCulture, HTTP_PREFIX + "{0}/phoenix",
                                 config.getPhoenixNodeName());
        }

        private static Uri URL_DPK_STATUS(serio.IBrSerioControlConfig config)
        {
            return new Uri(URI_BASE(config) + "/dpk/status");
        }

        private static Uri URL_DPK_SETTING(serio.IBrSerioControlConfig config)
        {
            return new Uri(URI_BASE(config) + "/dpk/setting");
        }

        private static Uri URL_PJL_PORT(serio.IBrSerioControlConfig config)
        {
            return new Uri(URI_BASE(config) + "/pjl");
        }

        private static Uri URL_FIRMWARE_PORT(serio.IBrSerioControlConfig config)
        {
            return new Uri(URI_BASE(config) + "/firmware");
        }

        public async Task ExecuteApplySetting(
            serio.IBrSessionControl session, BrDPKSettingData applyData
        )
        {
            // This check runs before the try, so the caller gets a plain ArgumentException here
            // rather than a BrPhoenixIOException, and nothing is sent.
            if (session == null || applyData?.SettingData == null)
            {
                throw new ArgumentException("Setting data must not be null. It should be made with either of json/dpk/edpk.");
            }

            try
            {
                int sessionId = session.SessionId;
                Uri urlDpkSetting = URL_DPK_SETTING(_config);
                // The session id is formatted with the invariant culture so the query value is
                // plain ASCII digits on every locale.
                urlDpkSetting = BrTool.Set(urlDpkSetting, "session_id", sessionId.ToString(CultureInfo.InvariantCulture));

                string contentType = GetContentType(applyData.SettingType);

                var streamContent = new StreamContent(applyData.SettingData);
                {
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);

                    //Because the DPK file extension is json. It child needs to be an exceptional child.
                    if (applyData.SettingType == BrDPKSettingType.JSON)
                    {
                        // A JSON payload is marked UTF-8 in two places: on the content header, and
                        // in the factory's content type string, which becomes "application/json;
                        // charset=UTF-8". Zip and EDPK payloads keep their bare type.
                        streamContent.Headers.ContentType.CharSet = "utf-8";
                        contentType += "; charset=UTF-8";
                    }
                }

                // The reply body is not read. Success only means that a non-null response came
                // back. A null response is turned into a WebException, which the catch below wraps
                // without a status code because that exception has no Response.
                using (BrHttpResponse response = await ExecutePut(CreateSettingRequestFactory(_config, contentType), urlDpkSetting, streamContent)
                   .ConfigureAwait(false))
                {
                    if (response == null)
                    {
                        throw new WebException();
                    }
                }

            }
            catch (WebException ex)
            {
                // A response with an HTTP status gets its number appended to the message, so a 400
                // reply reads "Put setting has failed.400".
                throw CreatePhoenixIOException(ex, "Put setting has failed.");
            }
            catch (ArgumentException ex)
            {
                // Wraps any ArgumentException raised while building the URI, the headers or the
                // request.
                throw new BrPhoenixIOException("It could be wrong response format.", ex);
            }
        }

        /// <summary>
        /// Sends a GET to "/dpk/status" with the session id and deserializes the JSON body directly
        /// from the response stream into BrDPKStatus. Because of the "as" cast, the result is null
        /// when the deserialized object is not a BrDPKStatus.
        /// </summary>
        public async Task<BrDPKStatus> ExecuteGetStatus(serio.IBrSessionControl session)
        {
            try
            {
                int sessionId = session.SessionId;
                Uri urlDpkStatus = URL_DPK_STATUS(_config);
                urlDpkStatus = BrTool.Set(urlDpkStatus, "session_id", sessionId.ToString(CultureInfo.InvariantCulture));

                // Passes no body and no factory content type, since a GET carries no payload.
                using (BrHttpResponse response = await ExecuteGet(CreateSettingRequestFactory(_config, null), urlDpkStatus, null)
                   .ConfigureAwait(false))
                {
                    using (Stream resposeStream = response.ResponseStream)
                    {
                        var ser = new DataContractJsonSerializer(typeof(BrDPKStatus));
                        return ser.ReadObject(resposeStream) as BrDPKStatus;
                    }
                }

            }
            catch (WebException ex)
            {
                throw CreatePhoenixIOException(ex, "Put setting has failed.");
            }
            catch (ArgumentException ex)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", ex);
            }
        }

        /// <summary>
        /// Posts the caller's setting data just as ExecuteApplySetting does, copies the whole reply
        /// body into retrievedData, and returns the setting type read from the reply's content
        /// type. retrievedData is left positioned after the written bytes and is not rewound, so
        /// the caller must seek before reading it.
        /// </summary>
        public async Task<BrDPKSettingType> ExecuteRetrieveSetting(
            serio.IBrSessionControl session, BrDPKSettingData applyData, Stream retrievedData
        )
        {
            if (session == null || applyData?.SettingData == null)
            {
                throw new ArgumentException("Setting data must not be null. It should be made with either of json/dpk/edpk.");
            }

            // The output stream is checked before the try as well, so a missing target also fails
            // before any request is sent.
            if (retrievedData == null)
            {
                throw new ArgumentException("Setting data must not be null. It should be made with either of json/dpk/edpk.");
            }

            try
            {
                int sessionId = session.SessionId;
                Uri urlDpkSetting = URL_DPK_SETTING(_config);
                urlDpkSetting = BrTool.Set(urlDpkSetting, "session_id", sessionId.ToString(CultureInfo.InvariantCulture));

                string contentType = GetContentType(applyData.SettingType);
                var streamContent = new StreamContent(applyData.SettingData);
                {
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);

                    // Because the DPK file extension is json. It child needs to be an exceptional child.
                    if (applyData.SettingType == BrDPKSettingType.JSON)
                    {
                        streamContent.Headers.ContentType.CharSet = "utf-8";
                        contentType += "; charset=UTF-8";
                    }
                }

                // ExecutePostGet both sends the body and returns a readable response, unlike the
                // PUT in ExecuteApplySetting, which ignores the reply.
                using (BrHttpResponse response = await ExecutePostGet(CreateSettingRequestFactory(_config, contentType), urlDpkSetting, streamContent)
                   .ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        // The type is taken from the response header before the body is copied. A
                        // value other than the exact zip or octet-stream strings, or no value at
                        // all, yields JSON.
                        BrDPKSettingType responseType = GetDPKSettingType(response.ContentType);

                        // ------------- Read ResponseString
                        var buffer = new byte[8192];
                        int len;
                        // Copies the body in chunks of up to 8192 bytes until Read returns 0,
                        // flushing after each chunk. An empty body writes nothing and still
                        // returns the header-derived type.
                        while ((len = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            retrievedData.Write(buffer, 0, len);
                            retrievedData.Flush();
                        }

                        return responseType;
                    }
                }

            }
            catch (WebException ex)
            {
                throw CreatePhoenixIOException(ex, "Put setting has failed.");
            }
            catch (ArgumentException ex)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", ex);
            }
        }

        /// <summary>
        /// Posts raw PJL bytes to "/pjl", buffers the whole JSON reply, and deserializes it into
        /// BrPjlReturn. The status is always returned, and the reply body goes to result only when
        /// that status is Done.
        /// </summary>
        public async Task<BrPjlResponseStatusType> ExecutePjlPortAsync(
            Stream request, Stream result = null
        )
        {
            if (request == null)
            {
                // Thrown before the try, so this reaches the caller unwrapped.
                throw new ArgumentNullException("Arguments stream must not be null. It should have data.");
            }

            try
            {
                Uri urlPjlPort = URL_PJL_PORT(_config);

                var streamContent = new StreamContent(request);
                {
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue(PJL_PORT_CONTENT_TYPE);
                }

                using (BrHttpResponse response = await ExecutePostAsync(CreateSettingRequestFactory(_config, null), urlPjlPort, streamContent)
                   .ConfigureAwait(false))
                {
                    using (Stream responseStream = response.ResponseStream)
                    {
                        using (var jsonStream = new MemoryStream())
                        {
                            var buffer = new byte[8192];
                            int len;

                            while ((len = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                jsonStream.Write(buffer, 0, len);
                                jsonStream.Flush();
                            }

                            jsonStream.Position = 0;

                            var ser = new DataContractJsonSerializer(typeof(BrPjlReturn));
                            var pjlReturn = ser.ReadObject(jsonStream) as BrPjlReturn;

                            if (pjlReturn != null)
                            {
                                // When result is null, or for any status other than Done, the
                                // reply body is dropped and only the status is returned.
                                if (result != null && pjlReturn.Response.Status == BrPjlResponseStatusType.Done)
                                {
                                    result.Write(pjlReturn.Response.Body, 0, pjlReturn.Response.Body.Length);
                                    result.Flush();
                                }
                                return pjlReturn.Response.Status;
                            }
                            // A reply that does not deserialize to a BrPjlReturn ends up in the
                            // ArgumentException catch below, and the caller sees a
                            // BrPhoenixIOException reporting a format error.
                            throw new ArgumentException("Parse error.");
                        }
                    }
                }


            }
            catch (WebException ex)
            {
                throw CreatePhoenixIOException(ex, "Send pjl has failed.");
            }
            catch (ArgumentException ex)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", ex);
            }
        }

        /// <summary>
        /// Same flow as the PJL port, but it posts to "/firmware", deserializes straight from the
        /// response stream without buffering, and returns only the status, with no body.
        /// </summary>
        public async Task<BrFirmwareResponseStatus> ExecuteFirmwarePortAsync(Stream request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("Arguments stream must not be null. It should have data.");
            }

            try
            {
                Uri urlFirmwarePort = URL_FIRMWARE_PORT(_config);

                var streamContent = new StreamContent(request);
                {
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue(FIRMWARE_PORT_CONTENT_TYPE);
                }

                using (BrHttpResponse response = await ExecutePostAsync(CreateSettingRequestFactory(_config, null), urlFirmwarePort, streamContent)
                   .ConfigureAwait(false))
                {
                    using (Stream responseStream = response.ResponseStream)
                    {
                        var ser = new DataContractJsonSerializer(typeof(BrFirmwareReturn));
                        var pjlReturn = ser.ReadObject(responseStream) as BrFirmwareReturn;

                        if (pjlReturn != null)
                        {
                            return pjlReturn.Response.Status;
                        }
                        // As in the PJL path, this parse failure is rewrapped by the
                        // ArgumentException catch.
                        throw new ArgumentException("Parse error.");
                    }
                }
            }
            catch (WebException ex)
            {
                throw CreatePhoenixIOException(ex, "Send firmware has failed.");
            }
            catch (ArgumentException ex)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", ex);
            }
        }

        /// <summary>
        /// Maps a setting type to the media type sent: DPK gives "application/zip", EDPK gives
        /// "application/octet-stream", and JSON or any other value keeps the "application/json"
        /// default.
        /// </summary>
        private static String GetContentType(BrDPKSettingType type)
        {
            String retStr = "application/json";

            switch (type)
            {
                case BrDPKSettingType.DPK:
                    retStr = "application/zip";
                    break;
                case BrDPKSettingType.EDPK:
                    retStr = "application/octet-stream";
                    break;
            }

            return retStr;
        }

        /// <summary>
        /// The inverse of GetContentType, using exact string matches. "application/zip" gives DPK
        /// and "application/octet-stream" gives EDPK. Null, "application/json", or a type with
        /// added parameters such as "application/zip; x=1" all give JSON.
        /// </summary>
        private static BrDPKSettingType GetDPKSettingType(String contentType)
        {
            BrDPKSettingType retType = BrDPKSettingType.JSON;

            switch (contentType)
            {
                case "application/zip":
                    retType = BrDPKSettingType.DPK;
                    break;
                case "application/octet-stream":
                    retType = BrDPKSettingType.EDPK;
                    break;
            }

            return retType;
        }

        /// <summary>
        /// Produces, for example, "Send pjl has failed.500" with status code 500 for an HTTP error
        /// reply. With no HttpWebResponse, such as on a connection failure or the WebException
        /// thrown on a null response, it keeps the base message and sets no code.
        /// </summary>
        private static BrPhoenixIOException CreatePhoenixIOException(
            WebException webException, string errorMessageBase
        )
        {
            var res = webException.Response as HttpWebResponse;
            if (res != null)
            {
                var statusCode = (int)res.StatusCode;
                return new BrPhoenixIOException(errorMessageBase + statusCode, webException, statusCode);
            }

            return new BrPhoenixIOException(errorMessageBase, webException);
        }
    }
}

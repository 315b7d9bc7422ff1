/*
 * Fetches the device capability document over HTTP from the node's "/phoenix/capabilities"
 * endpoint, parses it as XML into BrMfpCapabilities, and caches the result in mCap. The
 * constructor builds four request factories from the same settings, and the capabilities GET uses
 * capsFactory. ExecuteGetMfpCapabilities buffers the whole response in memory and parses it. It
 * rejects a null or unsuccessful result, runs BrConstrainedHelper.UpdateChild on the parsed
 * object, and only then stores it. Network, null-reference and argument errors are each turned
 * into a BrPhoenixIOException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Connection.Network.DataControlHttp;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl
{
    /// Phoenix Control Interface
    public class BrPhoenixControlImpl : serio.BrSerioControlImpl, IBrPhoenixControl
    {
        private readonly BrHttpRequestFactory capsFactory;
        /// <summary>
        /// Holds the last capabilities that passed validation. Because it is assigned only after
        /// the checks and UpdateChild, a failed fetch leaves the previous value in place.
        /// </summary>
        private capabilities.model.BrMfpCapabilities mCap;
        private BrHttpRequestFactory vcardFactory;
        private BrHttpRequestFactory responsesFactory;
        private BrHttpRequestFactory faxFactory;

        private String URI_BASE()
        {
            return string.Format(CultureInfo.InvariantCulture, HTTP_PREFIX + "{0}/phoenix",
                                 config.getPhoenixNodeName());
        }

        private Uri URL_CAPABILITIES()
        {
            return new Uri(URI_BASE() + "/capabilities");
        }

        /// <summary>
        /// Convenience constructor that wraps a node name and user agent in a Config and delegates
        /// to the config constructor.
        /// </summary>
        public BrPhoenixControlImpl(String node, String ua)
            : this(
                new Config
                {
                    NodeName = node,
                    UA = ua,
                })
        {
        }

        public BrPhoenixControlImpl(serio.IBrSerioControlConfig config)
            : base(config)
        {
            capsFactory = createMyRequestFactory(capabilities.model.BrMfpCapabilities.NAMESPACE_DICTIONARY);
            vcardFactory = createMyRequestFactory(vcards.BrVcards.NAMESPACE_DICTIONARY);
            responsesFactory = createMyRequestFactory(vcards.BrResponses.NAMESPACE_DICTIONARY);
            faxFactory = createMyRequestFactory(fax.BrFaxFeed.NAMESPACE_DICTIONARY);
        }

        private BrHttpRequestFactory createMyRequestFactory(XmlSerializerNamespaces namespaceDictionary)
        {
            // Every factory gets the same context: three retries, no redirects, an 8192-byte
            // buffer, a 60000 ms read/write timeout, the shared accept headers and the Cert
            // callback.
            var context = new BrHttpRequestFactory.RequestInitializeContext
            {
                RetryCount = 3,
                Accept = HEADER_ACCEPT,
                AcceptEncoding = HEADER_ACCEPT_ENCODING,
                AllowAutoRedirect = false,
                BufferSize = 8192,
                ReadWriteTimeout = 60000,
                Config = config,
                CertificateValidationCallback = Cert
            };

            return new BrHttpRequestFactory(context);
        }

        public async Task<capabilities.IBrCapabilities> ExecuteGetMfpCapabilities()
        {
            try
            {
                using (BrHttpResponse response = await ExecuteGet(capsFactory, URL_CAPABILITIES(), null).ConfigureAwait(false))
                {
                    using (Stream str = response.ResponseStream)
                    {
                        using (var ms = new MemoryStream())
                        {
                            var buff = new byte[4096];
                            int len;

                            // Copies the response in 4096-byte chunks. The Seek that follows
                            // rewinds the buffer so the XML parser reads from the first byte.
                            while ((len = str.Read(buff, 0, buff.Length)) > 0)
                            {
                                ms.Write(buff, 0, len);
                                ms.Flush();
                            }
                            ms.Seek(0, SeekOrigin.Begin);
                            capabilities.model.BrMfpCapabilities caps = BrXmlRootElement.Parse<capabilities.model.BrMfpCapabilities>(ms);

                            // A null parse result or a reply whose isSuccess() is false is
                            // rejected before UpdateChild runs and before mCap is touched.
                            if (caps == null || (caps.isSuccess() == false))
                            {
                                throw new BrPhoenixIOException("capabilities result error");
                            }

                            BrConstrainedHelper.UpdateChild(caps);

                            mCap = caps;

                            return caps;

                        }

                    }
                }

            }
            catch (WebException ex)
            {
                throw CreatePhoenixIOException(ex, "ExecuteGet failed=");

            }
            catch (NullReferenceException ex)
            {
                // The caught exception's text is folded into the message string rather than kept
                // as an inner exception.
                throw new BrPhoenixIOException("parse error \n" + ex);
            }
            catch (ArgumentException ex)
            {
                throw new BrPhoenixIOException("maybe wrong response format", ex);
            }

        }

        /// <summary>
        /// Appends the HTTP status when one exists. With the base message "ExecuteGet failed=", a
        /// 503 reply reads "ExecuteGet failed=503" and carries code 503.
        /// </summary>
        private static BrPhoenixIOException CreatePhoenixIOException(
            WebException webException, String errorMessageBase
        )
        {
            var res = webException.Response as HttpWebResponse;
            if (null != res)
            {
                int statusCode = (int)res.StatusCode;
                return new BrPhoenixIOException(errorMessageBase + statusCode, webException, statusCode);
            }

            return new BrPhoenixIOException(errorMessageBase, webException);
        }

    }
}

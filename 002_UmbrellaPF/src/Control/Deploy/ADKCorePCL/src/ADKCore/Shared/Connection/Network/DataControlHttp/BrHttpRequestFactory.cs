using System;
using System.IO;
using System.Net;
using System.Net.Security;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Connection.Network.DataControlHttp
{
    /// <summary>
    /// Builds the HTTP requests to the device's web API: the headers, timeouts and certificate check
    /// its context names, and the user agent and credentials of the control's configuration.
    /// </summary>
    public class BrHttpRequestFactory
    {
        /// <summary>
        /// Settings shared by every request of one factory. A zero, negative, empty or null value
        /// leaves HttpWebRequest's own default in place.
        /// </summary>
        public class RequestInitializeContext
        {
            public int RetryCount { get; set; }
            public string Accept { get; set; }
            public string AcceptEncoding { get; set; }
            public bool AllowAutoRedirect { get; set; }
            public int BufferSize { get; set; }
            public int ReadWriteTimeout { get; set; }
            public IBrSerioControlConfig Config { get; set; }
            public RemoteCertificateValidationCallback CertificateValidationCallback { get; set; }
            public string ContentType { get; set; }
        }

        private readonly RequestInitializeContext _context;

        public BrHttpRequestFactory(RequestInitializeContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>How many times a request that got no HTTP answer is sent again.</summary>
        public int RetryCount => _context.RetryCount;

        /// <summary>
        /// For example, a BufferSize of 0 or -1 gives 8192 bytes.
        /// </summary>
        public int BufferSize => _context.BufferSize > 0 ? _context.BufferSize : 8192;

        public HttpWebRequest Create(Uri uri, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.AllowAutoRedirect = _context.AllowAutoRedirect;
            // A null callback leaves certificate checking to ServicePointManager's default
            // validation.
            request.ServerCertificateValidationCallback = _context.CertificateValidationCallback;
            if (!string.IsNullOrEmpty(_context.Accept))
            {
                request.Accept = _context.Accept;
            }
            if (!string.IsNullOrEmpty(_context.AcceptEncoding))
            {
                request.Headers[HttpRequestHeader.AcceptEncoding] = _context.AcceptEncoding;
                // Because compression is announced, the answer is decompressed here, so readers of
                // ResponseStream get the plain body.
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            if (_context.ReadWriteTimeout > 0)
            {
                request.ReadWriteTimeout = _context.ReadWriteTimeout;
            }
            if (!string.IsNullOrEmpty(_context.ContentType))
            {
                request.ContentType = _context.ContentType;
            }
            var config = _context.Config;
            if (config != null)
            {
                // The user agent is taken from the configuration even when it is null or empty.
                request.UserAgent = config.getUA();
                if (!string.IsNullOrEmpty(config.getUsername()))
                {
                    // Credentials are sent only when there is a user name. A null password becomes
                    // an empty one.
                    request.Credentials = new NetworkCredential(config.getUsername(), config.getPassword() ?? string.Empty);
                }
            }
            return request;
        }
    }

    /// <summary>The device's answer: its body and content type. Disposing closes it.</summary>
    public sealed class BrHttpResponse : IDisposable
    {
        private readonly HttpWebResponse _response;

        public BrHttpResponse(HttpWebResponse response)
        {
            _response = response;
        }

        public Stream ResponseStream => _response.GetResponseStream();

        /// <summary>The Content-Type header as the device sent it.</summary>
        public string ContentType => _response.ContentType;

        /// <summary>
        /// The HTTP status as a number, for example 200 or 404.
        /// </summary>
        public int StatusCode => (int)_response.StatusCode;

        public void Dispose()
        {
            _response.Dispose();
        }
    }
}

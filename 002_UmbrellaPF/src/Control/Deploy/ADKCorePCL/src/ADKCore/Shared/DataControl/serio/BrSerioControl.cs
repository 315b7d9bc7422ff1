using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Connection.Network.DataControlHttp;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio
{
    /// <summary>Which of the device's functions a session locks for itself.</summary>
    public enum BrSessionLockPolicy
    {
        AllFunction,
    }

    /// <summary>Where and as whom a control talks to the device.</summary>
    public interface IBrSerioControlConfig
    {
        string getPhoenixNodeName();
        void SetNodeName(string nodeName);
        string getUA();
        void setUA(string ua);
        string getUsername();
        void setUsername(string username);
        string getPassword();
        void setPassword(string password);
        BrSessionLockPolicy GetSessionLockPolicy();
        void SetSessionLockPolicy(BrSessionLockPolicy policy);
    }

    public class BrSerioControlConfig : IBrSerioControlConfig
    {
        public string NodeName { get; set; }
        public string UA { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public BrSessionLockPolicy SessionLockPolicy { get; set; }

        /// <summary>The node as a URL host: an IPv6 address goes in brackets.</summary>
        public string getPhoenixNodeName()
        {
            var node = NodeName ?? string.Empty;
            return node.Contains(":") && !node.StartsWith("[", StringComparison.Ordinal) ? "[" + node + "]" : node;
        }

        public void SetNodeName(string nodeName) { NodeName = nodeName; }
        public string getUA() { return UA; }
        public void setUA(string ua) { UA = ua; }
        public string getUsername() { return Username; }
        public void setUsername(string username) { Username = username; }
        public string getPassword() { return Password; }
        public void setPassword(string password) { Password = password; }
        public BrSessionLockPolicy GetSessionLockPolicy() { return SessionLockPolicy; }
        public void SetSessionLockPolicy(BrSessionLockPolicy policy) { SessionLockPolicy = policy; }
    }

    /// <summary>A session the device opened: setting transfers and status reads name its id.</summary>
    public interface IBrSessionControl
    {
        int SessionId { get; }
        IBrSerioControlConfig GetConfig();
    }

    /// <summary>Disposing closes the session on the device (once; a failure to close is not raised).</summary>
    public class BrNewSessionControl : IBrSessionControl, IDisposable
    {
        private readonly IBrSerioControlConfig _config;
        private Func<Task> _close;

        /// <summary>
        /// With a null close, Dispose leaves the device untouched.
        /// </summary>
        public BrNewSessionControl(IBrSerioControlConfig config, int sessionId, Func<Task> close = null)
        {
            _config = config;
            SessionId = sessionId;
            _close = close;
        }

        public void Dispose()
        {
            // Swapping in null hands the close to the first Dispose only, even when several
            // threads dispose at once. Later calls find null and do nothing.
            var close = System.Threading.Interlocked.Exchange(ref _close, null);
            try
            {
                // This blocks until the DELETE ends. Its failure arrives wrapped in an
                // AggregateException and is dropped, so Dispose never throws for it.
                close?.Invoke().Wait();
            }
            catch (AggregateException)
            {
            }
        }

        public int SessionId { get; }

        public IBrSerioControlConfig GetConfig()
        {
            return _config;
        }
    }

    /// <summary>
    /// Sends the requests of a control to the device's web API over HTTPS. A request that gets no
    /// HTTP answer is sent again as often as its factory's retry count says; an HTTP error status
    /// leaves as the WebException that carries the response.
    /// </summary>
    public class BrSerioControlImpl
    {
        protected const string HTTP_PREFIX = "https://";
        protected const string HEADER_ACCEPT = "application/xml, text/xml, */*";
        protected const string HEADER_ACCEPT_ENCODING = "gzip, deflate";

        protected readonly IBrSerioControlConfig config;

        /// <summary>A configuration given by its properties.</summary>
        public class Config : BrSerioControlConfig
        {
        }

        public BrSerioControlImpl(IBrSerioControlConfig config)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public IBrSerioControlConfig GetConfig()
        {
            return config;
        }

        /// <summary>A device presents its own self-signed certificate, which is taken as it is.</summary>
        protected static bool Cert(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return true;
        }

        protected Task<BrHttpResponse> ExecuteGet(BrHttpRequestFactory factory, Uri uri, HttpContent content)
        {
            return Execute(factory, "GET", null, uri, content);
        }

        protected Task<BrHttpResponse> ExecutePut(BrHttpRequestFactory factory, Uri uri, HttpContent content)
        {
            return Execute(factory, "PUT", null, uri, content);
        }

        protected Task<BrHttpResponse> ExecutePostAsync(BrHttpRequestFactory factory, Uri uri, HttpContent content)
        {
            return Execute(factory, "POST", null, uri, content);
        }

        /// <summary>A read that carries a body: POST, overridden to GET by the method-override header.</summary>
        protected Task<BrHttpResponse> ExecutePostGet(BrHttpRequestFactory factory, Uri uri, HttpContent content)
        {
            return Execute(factory, "POST", "GET", uri, content);
        }

        protected Task<BrHttpResponse> ExecuteDelete(BrHttpRequestFactory factory, Uri uri)
        {
            return Execute(factory, "DELETE", null, uri, null);
        }

        private static async Task<BrHttpResponse> Execute(BrHttpRequestFactory factory, string method, string overrideMethod, Uri uri, HttpContent content)
        {
            // The body is read once, so every retry sends the same bytes.
            byte[] body = content == null ? null : await content.ReadAsByteArrayAsync().ConfigureAwait(false);
            // A new request is built on each pass because an HttpWebRequest is single-use. With
            // RetryCount 3, a request that never gets an HTTP answer is sent at most 4 times. An
            // HTTP error status is never retried, because its WebException carries a Response.
            for (int attempt = 0; ; attempt++)
            {
                var request = factory.Create(uri, method);
                if (overrideMethod != null)
                {
                    // The device reads the method from this header. The wire method stays POST so
                    // a body can travel with a read.
                    request.Headers["X-HTTP-Method-Override"] = overrideMethod;
                }
                try
                {
                    if (body != null)
                    {
                        // The factory's own content type is kept. The content's header fills it
                        // only when the factory left it blank.
                        if (string.IsNullOrEmpty(request.ContentType))
                        {
                            request.ContentType = content.Headers.ContentType?.ToString();
                        }
                        // The length is set before the stream is opened, since a request's headers
                        // cannot change once writing starts.
                        request.ContentLength = body.Length;
                        using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                        {
                            await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                        }
                    }
                    return new BrHttpResponse((HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false));
                }
                catch (WebException ex) when (ex.Response == null && attempt < factory.RetryCount)
                {
                }
            }
        }
    }

    /// <summary>A control that works inside sessions the device opens for it.</summary>
    public class BrNewSerioControl : BrSerioControlImpl
    {
        public BrNewSerioControl(IBrSerioControlConfig config)
            : base(config)
        {
        }

        protected IBrSerioControlConfig _config => config;

        private BrHttpRequestFactory SessionRequestFactory()
        {
            // A new factory is built per call, so opening and closing share no request state. Each
            // is sent at most 4 times without an HTTP answer, and a redirect is not followed.
            return new BrHttpRequestFactory(new BrHttpRequestFactory.RequestInitializeContext
            {
                RetryCount = 3,
                Accept = "application/json",
                AllowAutoRedirect = false,
                Config = config,
                CertificateValidationCallback = Cert,
            });
        }

        private Uri URL_SESSION()
        {
            return new Uri(string.Format(CultureInfo.InvariantCulture, HTTP_PREFIX + "{0}/phoenix/session", config.getPhoenixNodeName()));
        }

        /// <summary>Opens a session with the configured lock policy; the device answers its id.</summary>
        public async Task<IBrSessionControl> CreateSessionControl()
        {
            // The lock policy travels by its enum name, e.g. "AllFunction". Renaming a member
            // changes what the device receives.
            Uri uri = BrTool.Set(URL_SESSION(), "lock_policy", config.GetSessionLockPolicy().ToString());
            try
            {
                using (BrHttpResponse response = await ExecutePostAsync(SessionRequestFactory(), uri, null).ConfigureAwait(false))
                using (var reader = new StreamReader(response.ResponseStream))
                {
                    var json = JObject.Parse(await reader.ReadToEndAsync().ConfigureAwait(false));
                    int sessionId = (int)json["session_id"];
                    // The close captures this session id. Disposing the control sends DELETE
                    // /phoenix/session naming it, and the answer is disposed unread.
                    return new BrNewSessionControl(config, sessionId, async () =>
                    {
                        using (await ExecuteDelete(SessionRequestFactory(), BrTool.Set(URL_SESSION(), "session_id", sessionId.ToString(CultureInfo.InvariantCulture))).ConfigureAwait(false))
                        {
                        }
                    });
                }
            }
            catch (WebException ex)
            {
                // The status code is appended straight to the message, e.g. "Create session has
                // failed.503". It is also kept as its own value.
                var res = ex.Response as HttpWebResponse;
                throw res != null
                    ? new BrPhoenixIOException("Create session has failed." + (int)res.StatusCode, ex, (int)res.StatusCode)
                    : new BrPhoenixIOException("Create session has failed.", ex);
            }
            catch (Exception ex) when (ex is Newtonsoft.Json.JsonException || ex is ArgumentException || ex is NullReferenceException)
            {
                // A body that is not JSON ends here, reported as a format error rather than an I/O
                // failure.
                throw new BrPhoenixIOException("It could be wrong response format.", ex);
            }
        }
    }
}

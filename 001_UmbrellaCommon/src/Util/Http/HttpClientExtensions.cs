using System.Net;
using System.Net.Http;

namespace Umbrella.Common.Util.Http
{
    /// <summary>
    /// The handler every HttpClient of the update, supply-URL and OAuth requests is built on.
    /// </summary>
    public static class HttpClientExtensions
    {
        /// <summary>
        /// A handler that goes through the given proxy (none given: the system's default proxy).
        /// useDefaultCredentials sends the Windows logon to servers and proxies that ask for it;
        /// the sign-in requests pass false.
        /// </summary>
        public static WebRequestHandler CreateHandler(IWebProxy proxy, bool useDefaultCredentials = true)
        {
            var handler = new WebRequestHandler { UseDefaultCredentials = useDefaultCredentials };
            if (proxy != null)
            {
                handler.Proxy = proxy;
                handler.UseProxy = true;
            }
            return handler;
        }
    }
}

using System.Net;
using System.Net.Http;


namespace AzureConnector.Core.Util
{
    /// <summary>
    /// Normalizes a caller-supplied proxy so that "no proxy" and "the process default proxy" both
    /// reach the transport as null.
    /// </summary>
    public static class AzureUtil
    {
        /// <summary>
        /// DefaultProxy와 입력받은 Proxy가 동일할 경우 Null을 반환한다.
        /// Azure SDK의 경우 WebProxy.GetDefaultProxy()를 기본으로 HttpClientTransport를 생성하기 때문에
        /// Proxy가 None일때 default proxy라는 null이 아닌 기본값이 설정됨.
        /// 따라서 Proxy가 None과 Default proxy가 동일할 경우 null을 return
        /// </summary>
        /// <param name="proxy"></param>
        /// <returns></returns>
        public static IWebProxy CreateWebProxy(IWebProxy proxy)
        {
            IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
            // Sets credentials on the shared default proxy instance, so the change applies to
            // every user of WebRequest.DefaultWebProxy in the process.
            defaultProxy.Credentials = CredentialCache.DefaultNetworkCredentials;

            // Returns null for a null proxy or one equal to the default, and otherwise returns the
            // caller's proxy unchanged.
            if (proxy == null || proxy.Equals(defaultProxy))
                return null;
            else
                return proxy;
        }
    }
}

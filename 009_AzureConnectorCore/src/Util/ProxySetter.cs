using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace AzureConnector.Core.Util
{
    /// <summary>
    /// HttpClientHandler 또는 DefaultProxy(WebRequest.DefaultWebProxy) 의 Proxy 값을 설정하기 위한 핸들러
    /// 
    /// Proxy == null : Proxy 설정 정보 없음 (프록시 사용 X)
    /// Proxy == DefaultProxy(WebRequest.DefaultWebProxy)
    ///     // 개별 설정(재설정) 하지 않은 기본값 (이때도 인테넷 옵션 -> 연결 -> LAN 설정 -> 프록시 설정은 적용된다 : 레지스트
    ///     // DefaultProxy는 http/https 프록시 설정을 모두 갖는 'MultiProxy'이다. HttpClientHandler에 설정할 때 addre
    ///     // 설정 파일 등에서 single address 프록시를 설정할 수 있어야 하므로, new WebProxy()로 새로 생성해서 주입한다.
    /// </summary>
    public class ProxySetter : DelegatingHandler
    {
        private readonly IWebProxy _proxy;

        public ProxySetter(IWebProxy proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// Pushes the configured proxy into the inner handler just before each send, so the handler
        /// carries it from the first request on.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The cast throws if InnerHandler is not an HttpClientHandler, so this handler only
            // works when wrapping one directly.
            var innerHandler = (HttpClientHandler)InnerHandler;
            // A null proxy leaves whatever proxy the inner handler already has in place, and does
            // not clear it.
            if (_proxy != null)
            {
                // This is a reference comparison, so the property is written only when a different
                // instance is currently set.
                if (innerHandler.Proxy != _proxy)
                {
                    innerHandler.Proxy = _proxy;
                }
            }
            return base.SendAsync(request, cancellationToken);
        }
    }

}

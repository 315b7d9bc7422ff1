/*
 * Runs an OAuth authorization-code sign-in through the system browser and a loopback HttpListener.
 * StartAuthorize generates a random state value, opens the listener on the localhost redirect URL,
 * starts a three-minute timeout task and launches the browser at the provider's authorize URL.
 * RedirectListenerCallback handles each incoming redirect: it checks the error, code and state
 * parameters, exchanges the code for tokens, fetches the account name, answers the browser with a
 * result page and raises AuthorizeCompleted. The _attempt counter is advanced by each
 * CloseHttpListener and ties every timeout task to the attempt that started it, while _hasReceived
 * and _isTimeout decide whether the timeout or the callback reports the result.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Log;
using UmbrellaUIModules.Common.Services;

namespace UmbrellaUIModules.ApplicationSettings.Services.OAuth
{
    /// <summary>
    /// One instance can serve repeated attempts, because StartAuthorize first closes any listener
    /// left over from the previous attempt.
    /// </summary>
    public class AuthorizeServices
    {
        /// <summary>
        /// 超时限制 3分钟
        /// </summary>
        private readonly TimeSpan _timeOut = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Raised from a thread-pool thread (the timeout task or the listener callback), not from
        /// the thread that called StartAuthorize.
        /// </summary>
        public event EventHandler<AuthorizeCompletedEventArgs>? AuthorizeCompleted;

        /// <summary>
        /// Null when the authentication type has no capability; StartAuthorize then reports Failed
        /// at once and opens no listener.
        /// </summary>
        private readonly OAuthCapabilityBase? _oAuthCapability;

        /// <summary>
        /// Built from the port with a trailing slash, which an HttpListener prefix requires; the
        /// same string is given to the capability as its redirect URI.
        /// </summary>
        private readonly string _redirectUrl;
        /// <summary>
        /// The three result pages are rendered once in the constructor and reused for every
        /// response.
        /// </summary>
        private readonly string _successRedirectHtml;
        private readonly string _errorRedirectHtml;
        private readonly string _cancelRedirectHtml;

        /// <summary>
        /// A single object reused by every attempt of this instance; a successful token exchange
        /// fills it in place and nothing resets it, so later notifications carry whatever it
        /// already holds.
        /// </summary>
        private readonly OAuthData _oAuthData;

        /// <summary>
        /// 是否收到回调
        /// </summary>
        private bool _hasReceived;

        /// <summary>
        /// 是否超时
        /// </summary>
        private bool _isTimeout;

        /// <summary>
        /// Advanced whenever the listener is closed; a timer only acts for the attempt it was started for.
        /// </summary>
        private int _attempt;

        /// <summary>
        /// Length argument passed to the capability's random generator when the state value is
        /// created.
        /// </summary>
        protected const uint StateLength = 32;

        /// <summary>
        /// Non-null only while an attempt is open; it is created and cleared under lock(this) in
        /// StartAuthorize and CloseHttpListener.
        /// </summary>
        private HttpListener? _httpListener;

        /// <summary>
        /// Random value sent with the authorize URL and compared against the state query parameter
        /// of each redirect.
        /// </summary>
        private string State { get; set; }

        /// <summary>
        /// Only AuthenticationType.OutLook gets a capability; any other type is logged and leaves
        /// _oAuthCapability null.
        /// </summary>
        public AuthorizeServices(AuthenticationType authenticationType, ConfigurationSectionProxy sectionProxy
            , string clientId, string redirectUrlPort = "55850")
        {
            _oAuthData = new OAuthData
            {
                AuthenticationType = authenticationType
            };

            _redirectUrl = "http://localhost:" + redirectUrlPort + "/";
            _successRedirectHtml = OAuthRedirectHtmlService.GetRedirectHtml(OAuthRedirectHtmlService.OAuthSignInResult.Ok);
            _errorRedirectHtml = OAuthRedirectHtmlService.GetRedirectHtml(OAuthRedirectHtmlService.OAuthSignInResult.Error);
            _cancelRedirectHtml = OAuthRedirectHtmlService.GetRedirectHtml(OAuthRedirectHtmlService.OAuthSignInResult.Cancel);

            if (authenticationType == AuthenticationType.OutLook)
            {
                _oAuthCapability = new OutlookOAuthCapability(sectionProxy, clientId, _redirectUrl);
            }
            else
            {
                Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuth,
                    $"Oauth2AuthorizeServices failed: authenticationType - {authenticationType}");
            }
        }

        /// <summary>
        /// 开始授权
        /// </summary>
        public void StartAuthorize()
        {
            // Reset for each attempt so that a previous timeout or a previously received request
            // does not suppress handling for this attempt.
            _hasReceived = false;
            _isTimeout = false;

            //确保先前的侦听器已经被关闭
            CloseHttpListener();

            // Checked after the close, so a leftover listener is still shut down when no
            // capability exists; the Failed event carries a new empty OAuthData.
            if (_oAuthCapability == null)
            {
                NotifyAuthorizationResult(OAuthState.Failed, new OAuthData());
                return;
            }

            // A new state value for each attempt, so redirects that belong to an earlier attempt
            // fail the state comparison.
            State = _oAuthCapability.RandomDataBase64Url(StateLength);
            // Captured after CloseHttpListener has advanced the counter, and any later close
            // increments it again. For example, if the attempt captures 4 and the user then
            // cancels (counter becomes 5), the timer wakes after three minutes, sees the mismatch
            // and does nothing.
            var attempt = _attempt;

            // If the listener cannot start, for example because the port is already in use, the
            // error is logged, Failed is reported and no browser is launched.
            try
            {
                //无法确定该段代码是否会同时执行，因此先添加互斥锁
                lock (this)
                {
                    //创建了一个HttpListener的新对象，_httpListener作为全局变量
                    _httpListener = new HttpListener();
                    //向Http侦听器的前缀集合中添加一个URL
                    _httpListener.Prefixes.Add(_redirectUrl);
                    //开始监听传入的请求
                    _httpListener.Start();
                    //开始异步监听(异步检索传入的请求)
                    _httpListener.BeginGetContext(RedirectListenerCallback, _httpListener);

                }

                //异步处理超时
                Task.Run(async () =>
                {
                    //异步阻塞，等待指定时间
                    await Task.Delay(_timeOut).ConfigureAwait(false);

                    // The timeout fires only if this attempt is still open, no request was taken and
                    // no timeout was reported; the flags are plain fields without locking.
                    if (attempt == _attempt && !_hasReceived && !_isTimeout)
                    {
                        // Set before notifying, so a callback that arrives now returns early
                        // instead of reporting a second result.
                        _isTimeout = true;
                        NotifyAuthorizationResult(OAuthState.TimeOut, _oAuthData);

                        // Closing advances _attempt and stops the listener, so the pending accept
                        // completes and its callback returns without handling a request.
                        CloseHttpListener();
                    }
                });
            }
            catch (Exception ex)
            {
                Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuth, ex.Message ?? "");
                NotifyAuthorizationResult(OAuthState.Failed, new OAuthData());
                CloseHttpListener();
                return;
            }

            //启动默认浏览器
            Process.Start(_oAuthCapability.GetAuthorizeUrl(State));
        }

        /// <summary>
        /// 和OAuth服务端通讯
        /// </summary>
        /// <param name="result"></param>
        private async void RedirectListenerCallback(IAsyncResult result)
        {
            // The outer catch guards the whole callback, because in an async void method an
            // exception would otherwise escape to the thread pool.
            try
            {
                // After a timeout has been reported, late requests are ignored and get no
                // response.
                if (_isTimeout)
                {
                    return;
                }

                //结果中获取异步操作中提供的用户定义的对象
                if (!(result.AsyncState is HttpListener httpListener) || !httpListener.IsListening)
                {
                    // The listener passed as state has been stopped, by CloseHttpListener or by a
                    // newer StartAuthorize, so there is no request to read.
                    return;
                }

                HttpListenerContext context;

                //用户定义的对象(客户端发送过来的数据)
                try
                {
                    //获取传入的客户端数据
                    context = httpListener.EndGetContext(result);
                    // Marks that this attempt has received a request so the timeout task stays
                    // quiet; the branches below that ignore a request set it back to false. The
                    // next accept is queued straight away, so further requests such as a favicon
                    // fetch or a repeated redirect are also handled.
                    _hasReceived = true;

                    //异步检索传入的客户端数据
                    httpListener.BeginGetContext(RedirectListenerCallback, _httpListener);
                }
                catch (Exception ex)
                {
                    Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuth, $"RedirectListenerCallback error: {ex.Message}");
                    // A failed accept leaves the attempt open, so the timeout can still report it.
                    _hasReceived = false;
                    return;
                }

                // Browsers often request a favicon from the same host; that request is answered
                // with 404 and is not treated as the redirect, so the attempt stays open.
                if (context.Request.Url?.AbsoluteUri.Contains("favicon.ico") == true)
                {
                    var response = context.Response;
                    response.StatusCode = 404;
                    response.Close();
                    _hasReceived = false;
                    return;
                }

                // Maps the query to Success, Cancel or Failed, and picks the page to match:
                // Success gives the success page, Cancel the cancel page and anything else the
                // error page.
                var oAuthState = CheckRedirectRequest(context);
                string responseString;
                if (oAuthState == OAuthState.Success)
                {
                    responseString = _successRedirectHtml;
                }
                else if (oAuthState == OAuthState.Cancel)
                {
                    responseString = _cancelRedirectHtml;
                }
                else
                {
                    responseString = _errorRedirectHtml;
                }

                // A redirect whose state does not match gets the error page but is otherwise
                // ignored: the listener stays open and no event is raised, so this attempt's real
                // redirect can still arrive. A redirect with no state parameter is not ignored
                // this way and ends the attempt as Failed.
                if (oAuthState == OAuthState.Failed && IsStateDifferent(context))
                {
                    SendHttpResponse(context, responseString);
                    _hasReceived = false;
                    return;
                }

                //如果上述的oAuthState不等于成功
                if (oAuthState != OAuthState.Success)
                {
                    //向客户端发送信息
                    SendHttpResponse(context, responseString);
                    //等待默认消息时间
                    WaitASec();
                    //关闭HTTP监听器
                    CloseHttpListener();
                    //直接通过该方法通知
                    NotifyAuthorizationResult(oAuthState, _oAuthData);
                    return;
                }

                // Token exchange and account lookup run only when the state matches and a code is
                // present; any exception here gets the error page and is reported as Failed.
                try
                {
                    //获取授权码
                    var code = context.Request.QueryString.Get("code")!;

                    //获取AccessToken(访问令牌)和RefreshToken(刷新令牌)
                    var (result1, refreshToken, accessToken) = await _oAuthCapability!.GetTokensAsync(code).ConfigureAwait(false);

                    // A Success result with a blank account name still ends the attempt as Failed
                    // below, with the tokens already written into _oAuthData.
                    if (result1 == RequestTokensResult.Success)
                    {
                        _oAuthData.RefreshToken = refreshToken;
                        _oAuthData.AccessToken = accessToken;

                        //接收到响应的结果
                        //通过访问令牌(AccessToken)获取账号名称
                        var accountName = await _oAuthCapability.GetAccountNameAsync(_oAuthData.AccessToken).ConfigureAwait(false);

                        if (!string.IsNullOrWhiteSpace(accountName))
                        {
                            _oAuthData.AccountName = accountName;
                            _oAuthData.IsSignIn = true;
                            _oAuthData.IsValid = true;

                            //向客户端发送数据
                            SendHttpResponse(context, _successRedirectHtml);
                            //等待默认消息时间
                            WaitASec();
                            CloseHttpListener();
                            NotifyAuthorizationResult(OAuthState.Success, _oAuthData);
                            return;
                        }
                    }

                    // Reached when the token exchange did not return Success or the account name
                    // was blank.
                    SendHttpResponse(context, _errorRedirectHtml);
                    WaitASec();
                    CloseHttpListener();
                    NotifyAuthorizationResult(OAuthState.Failed, _oAuthData);
                }
                catch (Exception ex)
                {
                    Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuth, $"RedirectListenerCallback error: {ex.Message}");
                    SendHttpResponse(context, _errorRedirectHtml);
                    WaitASec();
                    CloseHttpListener();
                    NotifyAuthorizationResult(OAuthState.Failed, _oAuthData);
                    return;
                }
            }
            catch (Exception ex)
            {
                _hasReceived = false;
                Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuth, $"RedirectListenerCallback error: {ex.Message}");
            }
        }

        /// <summary>
        /// 检查客户端发送过来的数据中是否包含授权码(code)
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private OAuthState CheckRedirectRequest(HttpListenerContext context)
        {
            // An error parameter takes priority over all others: access_denied, the standard OAuth
            // error for a refused grant, maps to Cancel, and any other error value maps to Failed.
            if (context.Request.QueryString.Get("error") != null)
            {
                return context.Request.QueryString.Get("error")!.Equals("access_denied") ? OAuthState.Cancel : OAuthState.Failed;
            }

            // Without both code and state the redirect is Failed; otherwise Success requires the
            // state to equal the value generated for this attempt.
            if (context.Request.QueryString.Get("code") == null
                || context.Request.QueryString.Get("state") == null)
            {
                return OAuthState.Failed;
            }

            return context.Request.QueryString.Get("state")! != State ? OAuthState.Failed : OAuthState.Success;
        }

        /// <summary>
        /// True only when a state parameter is present and differs; a missing state returns false,
        /// which makes the caller end the attempt instead of ignoring the request.
        /// </summary>
        private bool IsStateDifferent(HttpListenerContext context)
        {
            if (context.Request.QueryString.Get("state") == null)
            {
                return false;
            }

            return context.Request.QueryString.Get("state")! != State;
        }

        /// <summary>
        /// 向客户端发送响应消息
        /// </summary>
        /// <param name="context"></param>
        /// <param name="responseString"></param>
        private void SendHttpResponse(HttpListenerContext context, string responseString)
        {
            //HttpListener的属性，我们可以通过HttpListenerResponse类的实例访问响应客户端请求所需的属性和方法。
            var response = context.Response;
            //获取或设置返回到客户端的 HTTP 状态代码(表示服务器成功处理了请求)
            response.StatusCode = 200;
            //获取或设置此响应的内容类型 HTTP 值
            response.ContentType = "text/html; charset=utf-8";
            //Buffer用于存在数据流，要先将字符串转为字节数组
            var buffer = Encoding.UTF8.GetBytes(responseString);
            //控制发回客户端的内容的大小
            response.ContentLength64 = buffer.Length;
            //获取一个Stream对象, 该对象表示向客户端发送的内容正文
            var output = response.OutputStream;
            //将指定字节块复制到该流中
            output.Write(buffer, 0, buffer.Length);
            //获取正在写入的流数据，然终止
            output.Close();
        }

        /// <summary>
        /// 让程序等待影响的时间
        /// </summary>
        private void WaitASec()
        {
            // Blocks the current thread synchronously for 1.5 seconds. Every caller runs it after
            // sending a page and before closing the listener, so both the close and the event are
            // delayed by that amount.
            Task.Delay(1500).Wait();
        }

        /// <summary>
        /// 通知结果
        /// </summary>
        /// <param name="state"></param>
        /// <param name="oAuthData"></param>
        private void NotifyAuthorizationResult(OAuthState state, OAuthData oAuthData)
        {
            // Subscribers run synchronously on whichever thread calls this, that is, inside the
            // callback or the timeout task.
            AuthorizeCompleted?.Invoke(this, new AuthorizeCompletedEventArgs
            {
                State = state,
                OAuthData = oAuthData
            });
        }

        /// <summary>
        /// 取消认证
        /// </summary>
        public void CancelAuthorize()
        {
            // Closing advances _attempt, so the cancelled attempt's timeout never fires, and the
            // pending callback returns early; no AuthorizeCompleted event is raised for a
            // cancellation.
            CloseHttpListener();
        }

        /// <summary>
        /// 停止向调用程序传送请求，
        /// </summary>
        private void CloseHttpListener()
        {
            //获取里块代码的互斥锁
            lock (this)
            {
                // Incremented even when there is no listener, so every close, including the one at
                // the start of StartAuthorize, invalidates earlier timeout tasks.
                _attempt++;
                if (_httpListener == null)
                {
                    return;
                }

                // If Stop or Close throws, Abort is tried, and the field is cleared in either case
                // so the next StartAuthorize creates a new listener.
                try
                {
                    //获取一个值，该值指示 HttpListener 是否正在传送传入的请求
                    if (_httpListener.IsListening)
                    {
                        //正常地停止接收请求并等待接收任何当前进行中的请求对象。
                        _httpListener.Stop();
                    }

                    //关闭阻塞
                    _httpListener.Close();
                }
                catch (Exception ex)
                {
                    //HTTP 请求失败时
                    Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuth, $"CloseHttpListener :{ex.Message}");
                    _httpListener?.Abort();
                }
                finally
                {
                    _httpListener = null;
                }
            }
        }
    }
}

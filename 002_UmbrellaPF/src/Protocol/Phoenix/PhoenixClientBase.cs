namespace Umbrella.PF.Protocol.Phoenix
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    using Umbrella.Common.Data.Log;
    using Umbrella.Common.Data.Result;
    using Umbrella.Common.Log;

    /// <summary>
    /// The base class of Phoenix's client.
    /// </summary>
    public class PhoenixClientBase : IDisposable
    {
        #region Public methods

        /// <summary>
        /// Register a log method injection source.
        /// </summary>
        /// <param name="logger">The log method.</param>
        public void LoggerInjector(Action<string> logger)
        {
            // Only one extra sink is kept; a later call replaces the earlier one, and passing null
            // removes it.
            this._logger = logger;
        }
        #endregion

        #region Local methods
        /// <summary>
        /// Log the specified log message.
        /// </summary>
        /// <param name="logMessage">The log message.</param>
        protected void Log(string logMessage)
        {
            // The shared trace log is always written; the injected sink is optional.
            Logger.Trace(LogCategory.PF, logMessage);
            this._logger?.Invoke(logMessage);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Phoenix HTTP client.
        /// </summary>
        protected HttpClient HttpClient;

        /// <summary>
        /// HttpClientの辞書
        /// Key:Username, Password, OverridingMethodを連結させたもの, 値:HttpClientHolder
        /// </summary>
        protected static Dictionary<string, HttpClientHolder> HttpClientDic = new Dictionary<string, HttpClientHolder>();

        #endregion

        /// <summary>
        /// The log method.
        /// </summary>
        private Action<string> _logger;

        /// <summary>
        /// Setting for the Phoenix HTTP client.
        /// </summary>
        /// <param name="username">The username of the device.</param>
        /// <param name="password">The password of the device.</param>
        /// <param name="overrideMethod">Override method ("POST" or "GET", etc).</param>
        public PhoenixClientBase(string username, string password, string overrideMethod = "POST")
            : this(username, password, overrideMethod, false)
        { }

        /// <summary>
        /// Phoenixクライアントの基底クラス.
        /// </summary>
        /// <param name="username">デバイスのユーザー名.</param>
        /// <param name="password">デバイスのパスワード.</param>
        /// <param name="overrideMethod">付け替えたHTTPメソッド</param>
        /// <param name="skipCertificateValidation">証明書検証をスキップするか</param>
        protected PhoenixClientBase(string username, string password, string overrideMethod, bool skipCertificateValidation)
        {
            // HttpClient辞書のキーを決める.
            string key = username + password + overrideMethod + (skipCertificateValidation ? "_SkipCert" : "");

            // The static dictionary is shared by every subclass, so every lookup and insertion
            // happens under its lock. Instances with the same key share one HttpClient. For
            // example, "Public", "0000", "GET" and skipping give the key "Public0000GET_SkipCert".
            lock (HttpClientDic)
            {
                // スレッドセーフにするため辞書へのアクセスは常にロックしてから辞書検索またはHttpClient生成
                HttpClientHolder holder = null;
                if (!HttpClientDic.TryGetValue(key, out holder))
                {
                    // 辞書に無かったので新規生成
                    HttpClientHandler handler;
                    if (string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password))
                    {
                        // After digest certification, if you send the information to challenge again if it is anonymous, 
                        // will occur endless 401(UnAuthorized).
                        handler = new HttpClientHandler()
                        {
                            AllowAutoRedirect = false
                        };
                    }
                    else
                    {
                        // Automatic redirects are off in both branches, so a 3xx reply reaches the
                        // caller unchanged.
                        handler = new HttpClientHandler()
                        {
                            AllowAutoRedirect = false,
                            Credentials = new NetworkCredential(username, password)
                        };
                    }

                    // 証明書検証のスキップ
                    if (skipCertificateValidation)
                    {
                        #pragma warning disable CA5359
                        handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true;
                        #pragma warning restore CA5359
                    }

                    HttpClient = new HttpClient(handler);
                    // Default headers are set only when the client is first created; a later
                    // instance with the same key reuses them unchanged.
                    HttpClient.DefaultRequestHeaders.Add("X-Frame-Options", "DENY");

                    if (!string.IsNullOrEmpty(overrideMethod))
                    {
                        // An empty override method sends no override header; the verb on the wire
                        // is whichever call the subclass makes, GetAsync or PostAsync.
                        HttpClient.DefaultRequestHeaders.Add("X-HTTP-Method-Override", overrideMethod);
                    }

                    // "Connection: close" asks the device to close the connection after each
                    // response, so every request opens a new connection.
                    HttpClient.DefaultRequestHeaders.Add("Connection", "close");

                    // The holder keeps the handler with the client so both are released together.
                    HttpClientDic.Add(key, new HttpClientHolder(HttpClient, handler));
                }
                else
                {
                    // 辞書に登録されてる以前のHttpClientを使うように設定

                    HttpClient = holder.Client;
                }
            }
        }

        /// <summary>
        /// Releases any resources used by this object.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Convert HttpStatusCode into CallbackResult.
        /// </summary>
        /// <param name="status">HttpStatusCode.</param>
        /// <returns>CallbackResult.</returns>
        public static CallbackResult ConvertResult(HttpStatusCode status)
        {
            // Note:
            // The "status" here was derived from "Phoenix_JobUtil#getHTTPStatusCodeFromHRESULT" function of Administrator Machine Control,
            // which can only get HttpStatusCode.
            CallbackResult rc;
            // Only 200 maps to Success; other 2xx codes such as 204 fall to UnknownResultCode.
            // Subclasses report local exceptions as InternalServerError, which therefore becomes
            // InvalidParam.
            switch (status)
            {
                case HttpStatusCode.OK:
                    rc = CallbackResult.Success;
                    break;
                case HttpStatusCode.Unauthorized:
                    rc = CallbackResult.AccessViolation;
                    break;
                case HttpStatusCode.MethodNotAllowed:
                    rc = CallbackResult.DataNotSupport;
                    break;
                case HttpStatusCode.NotAcceptable:
                    rc = CallbackResult.DataNotSupport;
                    break;
                case HttpStatusCode.Forbidden:
                    rc = CallbackResult.GeneralExcluded;
                    break;
                case HttpStatusCode.InternalServerError:
                    rc = CallbackResult.InvalidParam;
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    rc = CallbackResult.Busy;
                    break;
                default:
                    rc = CallbackResult.UnknownResultCode;
                    break;
            }

            return rc;
        }
    }

    /// <summary>
    /// HttpClient管理クラスのホルダー
    /// </summary>
    public class HttpClientHolder
    {
        private HttpClient _httpClient = null;
        private HttpClientHandler _httpClientHandler = null;

        /// <summary>
        /// HttpClient本体
        /// </summary>
        public HttpClient Client { get { return _httpClient; } }
        
        /// <summary>
        /// HttpClientHandler本体
        /// </summary>
        public HttpClientHandler Handler { get { return _httpClientHandler; } }

        /// <summary>
        /// HttpClientHolderコンストラクタ
        /// </summary>
        /// <param name="httpClient">HttpClient</param>
        /// <param name="httpClientHandler">HttpClientHandler</param>
        public HttpClientHolder(HttpClient httpClient, HttpClientHandler httpClientHandler)
        {
            _httpClient = httpClient;
            _httpClientHandler = httpClientHandler;
        }

        /// <summary>
        /// The static dictionary never removes entries, so this runs only if a holder is no longer
        /// reachable.
        /// </summary>
        ~HttpClientHolder()
        {
            if (_httpClientHandler != null)
            {
                _httpClientHandler.Dispose();
            }

            // The handler is disposed before the client that wraps it.
            HttpClient wkClient = _httpClient;

            if (wkClient != null)
            {
                wkClient.Dispose();
            }
        }
    }
}

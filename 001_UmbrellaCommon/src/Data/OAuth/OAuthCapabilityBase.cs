/*
 * Base for OAuth clients that talk to an authorization server and a mail API over HTTP. A subclass
 * fills the protected URL, client and scope properties and implements the abstract flow methods.
 * Those methods build request bodies and pass them to the protected helpers here, which post them,
 * parse JSON into TokenResponse or UserResponse, and turn failures into logged empty results.
 * ValidateConfiguration runs before the try block in each HTTP helper, so a blank setting reaches
 * the caller as InvalidOperationException rather than as a failed result. Each request creates and
 * disposes its own proxy-aware HttpClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util.Http;

namespace Umbrella.Common.Data.OAuth
{
    /// <summary>
    /// OAuth機能の基本クラス。
    /// </summary>
    public abstract class OAuthCapabilityBase
    {
        /// <summary>
        /// Case-insensitive matching binds response fields whatever their casing. The
        /// JsonPropertyName attributes on TokenResponse and UserResponse supply the snake_case and
        /// lower-case names.
        /// </summary>
        private static readonly JsonSerializerOptions JsonDeserializationOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
        /// <summary>
        /// Used by subclasses to serialize mail requests. Anonymous-type members come out
        /// camelCase, and null members, such as an absent attachment list, are left out of the
        /// JSON. PropertyNamingPolicy does not rename dictionary keys, so keys written into a
        /// dictionary keep their exact spelling.
        /// </summary>
        protected static readonly JsonSerializerOptions EmailJsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// プロキシ設定を取得または設定します。
        /// </summary>
        protected IWebProxy Proxy { get; set; }

        /// <summary>
        /// 認証URLを取得または設定します。
        /// </summary>
        protected string AuthorizeUrl { get; set; }

        /// <summary>
        /// リダイレクトURLを取得または設定します。
        /// </summary>
        protected string RedirectUrl { get; set; }

        /// <summary>
        /// クライアントIDを取得または設定します。
        /// </summary>
        protected string ClientId { get; set; }

        /// <summary>
        /// スコープを取得または設定します。
        /// </summary>
        protected string Scope { get; set; }

        /// <summary>
        /// トークン要求URLを取得または設定します。
        /// </summary>
        protected string TokenRequestUrl { get; set; }

        /// <summary>
        /// アカウント名要求URLを取得または設定します。
        /// </summary>
        protected string AccountNameRequestUrl { get; set; }

        /// <summary>
        /// メール送信要求URLを取得または設定します。
        /// </summary>
        protected string MailRequestUrl { get; set; }

        /// <summary>
        /// 認証URLを取得します。
        /// </summary>
        /// <param name="state">要求情報を識別するための一意な文字列。</param>
        /// <returns>認証URL。</returns>
        public abstract string GetAuthorizeUrl(string state);

        /// <summary>
        /// 認可コードを使用してトークンを取得します。
        /// </summary>
        /// <param name="code">認可コード。</param>
        /// <returns>取得結果。トークンのリフレッシュ状態とアクセストークン。</returns>
        public abstract Task<(RequestTokensResult requestTokensResult, string refreshToken, string accessToken)> GetTokensAsync(string code);

        /// <summary>
        /// リフレッシュトークンを使用してトークンを取得します。
        /// </summary>
        /// <param name="refreshToken">リフレッシュトークン。</param>
        /// <returns>取得結果。新しいリフレッシュトークンとアクセストークン。</returns>
        public abstract Task<(RequestTokensResult requestTokensResult, string refreshToken, string accessToken)> RefreshTokensAsync(string refreshToken);

        /// <summary>
        /// メールを送信します。
        /// </summary>
        /// <param name="accessToken">送信に必要なトークン。</param>
        /// <param name="title">件名。</param>
        /// <param name="messageBody">本文。</param>
        /// <param name="fromAddress">送信者アドレス。</param>
        /// <param name="toAddress">受信者アドレス。</param>
        /// <param name="fileName">添付ファイル名。</param>
        /// <param name="fileContent">添付ファイル。</param>
        /// /// <param name="fileName2">添付ファイル名。</param>
        /// <param name="fileContent2">添付ファイル。</param>
        /// <returns>処理結果、成功の場合のメールのid。</returns>
        public abstract Task<(bool Success, string id)> DoSend(string accessToken, string title, string messageBody, string fromAddress, string toAddress,
                                                                string fileName = "", string fileContent = "", string fileName2 = "", string fileContent2 = "");


        /// <summary>
        /// トークンを取得またはリフレッシュします。
        /// </summary>
        /// <param name="payload">リクエストペイロード。</param>
        /// <returns>トークン取得結果。</returns>
        protected async Task<(RequestTokensResult result, string refreshToken, string accessToken)> GetOrRefreshTokensAsync(Dictionary<string, string> payload)
        {
            // Runs outside the try block, so missing configuration throws
            // InvalidOperationException to the caller instead of returning Failure.
            ValidateConfiguration();
            // The payload becomes the whole form body, so an empty dictionary is refused before
            // any network call.
            if (payload == null || payload.Count == 0)
            {
                Logger.Error(LogCategory.OAuth, "Payload is null or empty");
                return (RequestTokensResult.Failure, string.Empty, string.Empty);
            }


            try
            {
                // A new handler and client are built with the configured proxy for each call, and
                // both are disposed when the request finishes.
                using (var handler = HttpClientExtensions.CreateHandler(Proxy, false))
                using (var httpClient = new HttpClient(handler))
                {
                    // Each dictionary entry becomes one key=value pair of an
                    // application/x-www-form-urlencoded body.
                    var content = new FormUrlEncodedContent(payload);
                    var response = await httpClient.PostAsync(TokenRequestUrl, content).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        var errorResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        Logger.Error(LogCategory.OAuth,
                            $"Token request failed with status {response.StatusCode}: {errorResponse}");

                        // The error body is matched by substring against OAuth error codes. Any of
                        // these five means the grant or client cannot be used until the user signs
                        // in again, so the result is Expired; every other failure status is
                        // Failure. For example, a reply containing invalid_grant for a revoked
                        // refresh token gives Expired, while a server error with an HTML body
                        // gives Failure.
                        if (errorResponse.Contains("invalid_grant") ||          // リフレッシュトークンが不正または期限切れ
                            errorResponse.Contains("unauthorized_client") ||    // クライアントが許可されていない（アプリ設定の問題）
                            errorResponse.Contains("invalid_client") ||         // クライアントの認証情報が間違っている（Client IDやシークレットミス）
                            errorResponse.Contains("invalid_resource") ||       // ⁠指定したリソース（スコープやリソースURL）が不正または未登録
                            errorResponse.Contains("interaction_required"))     // 認証フローでユーザー操作が必要になった（再認可が必要な状態）
                        {
                            return (RequestTokensResult.Expired, string.Empty, string.Empty);
                        }

                        return (RequestTokensResult.Failure, string.Empty, string.Empty);
                    }

                    var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // A success status with an empty body gives Failure rather than Success with
                    // blank tokens.
                    if (string.IsNullOrWhiteSpace(responseString))
                    {
                        Logger.Error(LogCategory.OAuth, "Token response is empty");
                        return (RequestTokensResult.Failure, string.Empty, string.Empty);
                    }

                    var tokenResponse = JsonSerializer.Deserialize<TokenResponse>(responseString, JsonDeserializationOptions);
                    if (tokenResponse == null)
                    {
                        Logger.Error(LogCategory.OAuth, "Failed to deserialize token response");
                        return (RequestTokensResult.Failure, string.Empty, string.Empty);
                    }

                    // Missing fields become empty strings, so Success can carry an empty refresh
                    // token when the response has no refresh_token.
                    return (RequestTokensResult.Success, tokenResponse.RefreshToken ?? string.Empty, tokenResponse.AccessToken ?? string.Empty);
                }
            }
            catch (HttpRequestException ex)
            {
                // Transport failures such as connection or proxy errors are reported as Failure,
                // the same as non-matching error statuses.
                Logger.Error(LogCategory.OAuth, "HTTP request failed: " + ex.GetType().Name + " - " + ex.Message);
                return (RequestTokensResult.Failure, string.Empty, string.Empty);
            }
            catch (JsonException ex)
            {
                // Malformed JSON in a success response is Failure, not Expired.
                Logger.Error(LogCategory.OAuth, "JSON deserialization failed: " + ex.GetType().Name + " - " + ex.Message);
                return (RequestTokensResult.Failure, string.Empty, string.Empty);
            }
            catch (Exception ex)
            {
                // Any other exception, including the TaskCanceledException thrown on an HttpClient
                // timeout, is logged and turned into Failure.
                Logger.Error(LogCategory.OAuth, "GetOrRefreshTokensAsync failed: " + ex.GetType().Name + " - " + ex.Message);
                return (RequestTokensResult.Failure, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// アカウント名を取得します。
        /// </summary>
        /// <param name="accessToken">アカウント情報取得に使用するトークン。</param>
        /// <returns>アカウント名。</returns>
        public async Task<string> GetAccountNameAsync(string accessToken)
        {
            // Same throwing configuration check as the token path. A blank token is logged and
            // gives an empty string.
            ValidateConfiguration();
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                Logger.Error(LogCategory.OAuth, "Access token is null or empty");
                return string.Empty;
            }

            try
            {
                using (var handler = HttpClientExtensions.CreateHandler(Proxy, false))
                using (var httpClient = new HttpClient(handler))
                {
                    // Asks for JSON and sends the token as a Bearer header. The client is new for
                    // each call, so these default headers apply only to this request.
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    // A GET to the account URL; a non-success status gives an empty string.
                    var response = await httpClient.GetAsync(AccountNameRequestUrl).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (string.IsNullOrWhiteSpace(responseString))
                        {
                            Logger.Error(LogCategory.OAuth, "User info response is empty");
                            return string.Empty;
                        }

                        var userResponse = JsonSerializer.Deserialize<UserResponse>(responseString, JsonDeserializationOptions);
                        if (userResponse == null)
                        {
                            Logger.Error(LogCategory.OAuth, "Failed to deserialize user response");
                            return string.Empty;
                        }

                        // Mail is preferred and Email is the fallback. When mail is null or blank,
                        // the email value is returned, or an empty string when both are missing.
                        if (!string.IsNullOrWhiteSpace(userResponse.Mail))
                        {
                            return userResponse.Mail;
                        }
                        else
                        {
                            return userResponse.Email ?? string.Empty;
                        }
                    }
                    else
                    {
                        Logger.Error(LogCategory.OAuth, $"GetAccountName Error, IsSuccessStatusCode: {response.IsSuccessStatusCode}");
                        return string.Empty;

                    }

                }
            }
            catch (HttpRequestException ex)
            {
                // Every failure, whether transport, JSON or other, returns an empty string, the
                // same value as a response with neither address.
                Logger.Error(LogCategory.OAuth, "HTTP request failed: " + ex.GetType().Name + " - " + ex.Message);
                return string.Empty;
            }
            catch (JsonException ex)
            {
                Logger.Error(LogCategory.OAuth, "JSON deserialization failed: " + ex.GetType().Name + " - " + ex.Message);
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.OAuth, "GetAccountNameAsync failed: " + ex.GetType().Name + " - " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// トークンを使用してメールを送信します。
        /// </summary>
        /// <param name="accessToken">送信に必要なトークン。</param>
        /// <param name="requestContent">リクエスト内容。</param>
        /// <returns>処理結果、成功の場合のメールのid。</returns>
        protected async Task<(bool Success, string messageId)> SendMailWithToken(string accessToken, StringContent requestContent)
        {
            // Throws on missing configuration before the try. A blank token or null content is
            // logged and gives (false, empty).
            ValidateConfiguration();
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                Logger.Error(LogCategory.OAuth, "Access token is null or empty");
                return (false, string.Empty);
            }
            if (requestContent == null)
            {
                Logger.Error(LogCategory.OAuth, "Request content is null");
                return (false, string.Empty);
            }
            try
            {
                // プロキシ + ヘッダ付きで送信
                using (var handler = HttpClientExtensions.CreateHandler(Proxy, false))
                using (var httpClient = new HttpClient(handler))
                {
                    // Only the Authorization header is set here; content type and encoding come
                    // from the StringContent built by the caller.
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    var response = await httpClient.PostAsync(MailRequestUrl, requestContent).ConfigureAwait(false);
                    // The body is read before the status check so it can be either returned or
                    // logged.
                    var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        // On success the raw response body, which may be empty, is returned as the
                        // second element without being parsed.
                        return (true, responseString);
                    }
                    Logger.Error(LogCategory.OAuth, $"SendMail failed with status {response.StatusCode}: {responseString}");
                    return (false, string.Empty);
                }
            }
            catch (HttpRequestException ex)
            {
                Logger.Error(LogCategory.OAuth, "HTTP request failed: " + ex.GetType().Name + " - " + ex.Message);
                return (false, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.OAuth, "SendMailWithToken failed: " + ex.GetType().Name + " - " + ex.Message);
                return (false, string.Empty);
            }
        }

        /// <summary>
        /// 指定された長さのBase64 URLエンコードされたランダムデータを生成します。
        /// </summary>
        /// <param name="length">生成するデータの長さ。</param>
        /// <returns>Base64 URLエンコードされたランダムデータ。</returns>
        public string RandomDataBase64Url(uint length)
        {
            // Bytes come from the cryptographic random number generator, so the output is
            // unpredictable. For n bytes the output is 4n/3 characters rounded up, minus padding:
            // 32 bytes give 44 Base64 characters with one '=', so 43 characters. A length of 0
            // gives an empty string.
            using (var rng = RandomNumberGenerator.Create())
            {
                byte[] bytes = new byte[length];
                rng.GetBytes(bytes);
                return Base64UrlEncodeNoPadding(bytes);
            }
        }

        /// <summary>
        /// Base64 URLエンコードを行います（パディングなし）。
        /// </summary>
        /// <param name="buffer">エンコードするバイト配列。</param>
        /// <returns>Base64 URLエンコードされた文字列。</returns>
        private string Base64UrlEncodeNoPadding(byte[] buffer)
        {
            // Standard Base64 is rewritten into the URL-safe alphabet: '+' becomes '-', '/'
            // becomes '_', and '=' padding is dropped. For example, bytes FB FF encode to "+/8="
            // and come out as "-_8".
            string base64 = Convert.ToBase64String(buffer);

            var output = new StringBuilder(base64.Length);
            foreach (var c in base64)
            {
                switch (c)
                {
                    case '=':
                        // パディングは含めない
                        continue;
                    case '+':
                        output.Append('-');
                        break;
                    case '/':
                        output.Append('_');
                        break;
                    default:
                        output.Append(c);
                        break;
                }
            }
            return output.ToString();
        }

        /// <summary>
        /// 文字列をUTF-8バイト配列に変換します。
        /// </summary>
        /// <param name="msg">変換する文字列。</param>
        /// <returns>UTF-8バイト配列。</returns>
        protected byte[] ConvUtf8StringArray(string msg)
        {
            // A null message logs a warning and returns a one-byte array holding zero instead of
            // throwing.
            if (msg == null)
            {
                Logger.Warn(LogCategory.Service, "ConvUtf8StringArray: msg is null");
                return new byte[1];
            }
            // UTF8Encoding(false) is the variant without a byte-order mark, and GetBytes returns
            // only the encoded characters.
            return new UTF8Encoding(false).GetBytes(msg);
        }

        /// <summary>
        /// 必要なURLが設定されているか確認し、未設定の場合は例外をスローします。
        /// </summary>
        protected virtual void ValidateConfiguration()
        {
            // Checked in order, so the exception names the first blank setting. The method is
            // virtual, so a subclass can replace the set of required settings.
            if (string.IsNullOrWhiteSpace(AuthorizeUrl)) { throw new InvalidOperationException("AuthorizeUrl is not configured"); }
            if (string.IsNullOrWhiteSpace(RedirectUrl)) { throw new InvalidOperationException("RedirectUrl is not configured"); }
            if (string.IsNullOrWhiteSpace(ClientId)) { throw new InvalidOperationException("ClientId is not configured"); }
            if (string.IsNullOrWhiteSpace(Scope)) { throw new InvalidOperationException("Scope is not configured"); }
            if (string.IsNullOrWhiteSpace(TokenRequestUrl)) { throw new InvalidOperationException("TokenRequestUrl is not configured"); }
            if (string.IsNullOrWhiteSpace(AccountNameRequestUrl)) { throw new InvalidOperationException("AccountNameRequestUrl is not configured"); }
            if (string.IsNullOrWhiteSpace(MailRequestUrl)) { throw new InvalidOperationException("MailRequestUrl is not configured"); }
        }

        /// <summary>
        /// ファイルの拡張子からContent-Typeを取得します。
        /// </summary>
        /// <param name="fileName">ファイル名。</param>
        /// <returns>Content-Type。</returns>
        protected string GetContentType(string fileName)
        {
            // The extension is lower-cased, so "report.CSV" maps to text/csv. A name with no
            // extension gives an empty extension and a null name gives null; both fall through to
            // application/octet-stream, as does any extension not listed.
            string ext = Path.GetExtension(fileName)?.ToLowerInvariant();
            return ext switch
            {
                ".csv" => "text/csv",
                ".xml" => "application/xml",
                _ => "application/octet-stream",
            };
        }
    }

    /// <summary>
    /// ユーザーレスポンスを表すクラス。
    /// </summary>
    public class UserResponse
    {
        /// <summary>
        /// メールアドレスを取得または設定します。
        /// </summary>
        [JsonPropertyName("mail")]
        public string Mail { get; set; }

        /// <summary>
        /// 代替メールアドレスを取得または設定します。
        /// </summary>
        [JsonPropertyName("email")]
        public string Email { get; set; }
    }

    /// <summary>
    /// トークンレスポンスを表すクラス。
    /// </summary>
    public class TokenResponse
    {
        /// <summary>
        /// リフレッシュトークンを取得または設定します。
        /// </summary>
        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// アクセストークンを取得または設定します。
        /// </summary>
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }
    }
}

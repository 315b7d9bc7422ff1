/*
 * OAuth client for Outlook accounts through the Microsoft identity platform and Microsoft Graph.
 * The constructor fills every setting the base class checks, and app settings can override the
 * sign-in and Graph hosts. GetAuthorizeUrl builds the browser sign-in link, GetTokensAsync
 * exchanges the returned code, and RefreshTokensAsync renews tokens. DoSend builds a Graph
 * sendMail JSON body with up to two text attachments. All of them pass the HTTP work to the
 * base-class helpers and report problems as logged empty or Failure results.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.OAuth
{
    /// <summary>
    /// OutlookのOAuth認証を行うクラス。
    /// </summary>
    public class OutlookOAuthCapability : OAuthCapabilityBase
    {
        /// <summary>
        /// OutlookOAuthCapability のコンストラクタ。
        /// </summary>
        /// <param name="sectionProxy">プロキシ設定。</param>
        /// <param name="clientId">クライアントID。</param>
        /// <param name="redirectUrl">リダイレクトURL。</param>
        public OutlookOAuthCapability(ConfigurationSectionProxy sectionProxy, string clientId, string redirectUrl = "http://localhost:55850/")
        {
            // The proxy built from the configuration section is used by the base class for every
            // request this instance makes.
            Proxy = ProxyHelper.CreateWebProxy(sectionProxy);
            // The sign-in and Graph servers can be pointed elsewhere by app.config.
            var loginUrl = ConfigurationManager.AppSettings["OAuthLoginUrl"] ?? "https://login.microsoftonline.com";
            // Missing app settings fall back to the public cloud hosts; the paths appended below
            // are the same either way.
            var graphUrl = ConfigurationManager.AppSettings["GraphUrl"] ?? "https://graph.microsoft.com";
            // The common tenant path accepts both work or school accounts and personal accounts.
            AuthorizeUrl = loginUrl + "/common/oauth2/v2.0/authorize";
            RedirectUrl = redirectUrl;
            ClientId = clientId;
            // offline_access makes the token endpoint issue a refresh token, User.Read allows the
            // /me lookup for the account name, and Mail.Send allows sendMail. The same scope
            // string is sent in the authorize, code and refresh requests.
            Scope = "offline_access User.Read Mail.Send";
            TokenRequestUrl = loginUrl + "/common/oauth2/v2.0/token";
            AccountNameRequestUrl = graphUrl + "/v1.0/me";
            MailRequestUrl = graphUrl + "/v1.0/me/sendMail";
        }

        /// <summary>
        /// 認証URLを取得します。
        /// </summary>
        /// <param name="state">要求情報を識別するための一意な文字列。</param>
        /// <returns>認証URL。</returns>
        public override string GetAuthorizeUrl(string state)
        {
            try
            {
                // A blank state is refused. The identity platform echoes state back on the
                // redirect, which is what lets the reply be matched to this request.
                if (string.IsNullOrWhiteSpace(state))
                {
                    Logger.Error(LogCategory.OAuth, "Authorization state is null or empty");
                    return string.Empty;
                }
                // prompt=select_account shows the account picker even when a session already
                // exists. response_mode=query returns the code in the redirect's query string.
                var queryParams = new Dictionary<string, string>
                {
                    { "client_id", ClientId },
                    { "response_type", "code" },
                    { "redirect_uri", RedirectUrl },
                    { "response_mode", "query" },
                    { "scope", Scope },
                    { "prompt", "select_account" },
                    { "state", state }
                };

                // Each key and value is percent-encoded separately, so spaces in the scope become
                // %20 and ':' and '/' in the redirect URL become %3A and %2F. A null ClientId or
                // RedirectUrl makes EscapeDataString throw, and the catch below turns that into an
                // empty string. This method does not run the base-class configuration check.
                var sb = new StringBuilder();
                foreach (var kv in queryParams)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(kv.Key));
                    sb.Append('=');
                    sb.Append(Uri.EscapeDataString(kv.Value));
                }

                return $"{AuthorizeUrl}?{sb}";
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.OAuth, "GetAuthorizeUrl failed: " + ex.GetType().Name + " - " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 認可コードを使用してトークンを取得します。
        /// </summary>
        /// <param name="code">認可コード。</param>
        /// <returns>取得結果。トークンのリフレッシュ状態とアクセストークン。</returns>
        public override async Task<(RequestTokensResult requestTokensResult, string refreshToken, string accessToken)> GetTokensAsync(string code)
        {
            // A blank code is refused before any request.
            if (string.IsNullOrWhiteSpace(code))
            {
                Logger.Error(LogCategory.OAuth, "Authorization code is null or empty");
                return (RequestTokensResult.Failure, string.Empty, string.Empty);
            }
            try
            {
                // redirect_uri must equal the value used in the authorize URL, or the token
                // endpoint rejects the code; RedirectUrl supplies both. No client secret is sent.
                var payload = new Dictionary<string, string>
                {
                    ["client_id"] = ClientId,
                    ["code"] = code,
                    ["redirect_uri"] = RedirectUrl,
                    ["grant_type"] = "authorization_code",
                    ["scope"] = Scope,
                };

                // The surrounding try also catches InvalidOperationException from the base-class
                // configuration check, so this method reports Failure instead of throwing.
                return await GetOrRefreshTokensAsync(payload).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.OAuth, "GetTokensAsync failed: " + ex.GetType().Name + " - " + ex.Message);
                return (RequestTokensResult.Failure, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// リフレッシュトークンを使用してトークンを取得します。
        /// </summary>
        /// <param name="refreshToken">リフレッシュトークン。</param>
        /// <returns>取得結果。新しいリフレッシュトークンとアクセストークン。</returns>
        public override async Task<(RequestTokensResult requestTokensResult, string refreshToken, string accessToken)> RefreshTokensAsync(string refreshToken)
        {
            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                Logger.Error(LogCategory.OAuth, "Refresh token is null or empty");
                return (RequestTokensResult.Failure, string.Empty, string.Empty);
            }
            try
            {
                // Uses the refresh_token grant. An invalid_grant reply for a revoked or expired
                // token comes back from the base class as Expired.
                var payload = new Dictionary<string, string>
                {
                    ["client_id"] = ClientId,
                    ["scope"] = Scope,
                    ["refresh_token"] = refreshToken,
                    ["grant_type"] = "refresh_token",
                };

                // As in GetTokensAsync, configuration errors are caught here and returned as
                // Failure.
                return await GetOrRefreshTokensAsync(payload).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.OAuth, "RefreshTokensAsync  failed: " + ex.GetType().Name + " - " + ex.Message);
                return (RequestTokensResult.Failure, string.Empty, string.Empty);
            }
        }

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
        public override async Task<(bool Success, string id)> DoSend(string accessToken, string title, string messageBody, string fromAddress, string toAddress,
                                                                      string fileName = "", string fileContent = "", string fileName2 = "", string fileContent2 = "")
        {
            // Token, subject, sender and recipient are required; the message body is not checked.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                Logger.Error(LogCategory.OAuth, "Access token is required");
                return (false, string.Empty);
            }
            if (string.IsNullOrWhiteSpace(title))
            {
                Logger.Error(LogCategory.OAuth, "Email subject is required");
                return (false, string.Empty);
            }
            if (string.IsNullOrWhiteSpace(fromAddress))
            {
                Logger.Error(LogCategory.OAuth, "Sender address is required");
                return (false, string.Empty);
            }
            if (string.IsNullOrWhiteSpace(toAddress))
            {
                Logger.Error(LogCategory.OAuth, "Recipient address is required");
                return (false, string.Empty);
            }
            try
            {
                // 添付ファイル判定（0 件または両方空ならアタッチしない）
                var hasAttachment = !string.IsNullOrWhiteSpace(fileName) && !string.IsNullOrWhiteSpace(fileContent);
                // A pair counts only when both name and content are non-blank. A half-filled pair
                // is dropped rather than sent with a blank part.
                var hasAttachment2 = !string.IsNullOrWhiteSpace(fileName2) && !string.IsNullOrWhiteSpace(fileContent2);

                // 添付のペア不整合警告（両方揃わない場合）
                if ((!string.IsNullOrWhiteSpace(fileName) && string.IsNullOrWhiteSpace(fileContent)) ||
                    (!string.IsNullOrWhiteSpace(fileName2) && string.IsNullOrWhiteSpace(fileContent2)))
                {
                    // One warning covers both pairs, so two half-filled pairs still log a single
                    // line.
                    Logger.Warn(LogCategory.OAuth, "File name provided but content is empty. Attachment will be skipped.");
                }
                if ((string.IsNullOrWhiteSpace(fileName) && !string.IsNullOrWhiteSpace(fileContent)) ||
                    (string.IsNullOrWhiteSpace(fileName2) && !string.IsNullOrWhiteSpace(fileContent2)))
                {
                    Logger.Warn(LogCategory.OAuth, "File content provided but name is empty. Attachment will be skipped.");
                }

                // Graph の添付は fileAttachment として渡す（contentBytes は Base64）
                var atts = new List<object>();
                // contentBytes is the Base64 of the text's UTF-8 bytes, and the content type comes
                // from the extension, so a name ending in .csv is sent as text/csv.
                if (hasAttachment)
                {
                    atts.Add(new Dictionary<string, object>
                    {
                        ["@odata.type"] = "#microsoft.graph.fileAttachment",
                        ["name"] = fileName,
                        ["contentType"] = GetContentType(fileName),
                        ["contentBytes"] = Convert.ToBase64String(ConvUtf8StringArray(fileContent))
                    });
                }
                if (hasAttachment2)
                {
                    atts.Add(new Dictionary<string, object>
                    {
                        ["@odata.type"] = "#microsoft.graph.fileAttachment",
                        ["name"] = fileName2,
                        ["contentType"] = GetContentType(fileName2),
                        ["contentBytes"] = Convert.ToBase64String(ConvUtf8StringArray(fileContent2))
                    });
                }

                // The message is wrapped in a message object and its body is sent as plain Text.
                // Both the sender name and the sender address are fromAddress. The X-Mailer header
                // joins AppInfo's product name and version with " Ver.". With no attachments the
                // list is null and the null-ignoring options leave it out of the JSON.
                var payload = new
                {
                    message = new
                    {
                        subject = title,
                        body = new { contentType = "Text", content = messageBody },
                        toRecipients = new[] { new { emailAddress = new { address = toAddress } } },
                        from = new { emailAddress = new { name = fromAddress, address = fromAddress } },
                        internetMessageHeaders = new[] { new { name = "X-Mailer", value = AppInfo.GetProductName(AppInfo.Pro4RegistryPath) + " Ver." + AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath) } },
                        attachments = atts.Count > 0 ? atts : null
                    }
                };

                // Encoding を明示
                var requestContent = new System.Net.Http.StringContent(
                    JsonSerializer.Serialize(payload, EmailJsonSerializerOptions),
                    System.Text.Encoding.UTF8,
                    "application/json");

                // The base helper adds the Bearer token and posts to the sendMail URL, and its
                // result is returned unchanged.
                return await SendMailWithToken(accessToken, requestContent).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.OAuth, "DoSend failed: " + ex.GetType().Name + " - " + ex.Message);
                return (false, string.Empty);
            }
        }
    }
}

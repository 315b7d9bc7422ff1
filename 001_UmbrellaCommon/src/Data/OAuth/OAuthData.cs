/*
 * A single persisted record of sign-in state for one OAuth account: authentication type, sign-in
 * and expiry flags, account name, last update time and refresh token. OAuthDataId is always 1, so
 * every instance maps to the same row. The refresh token is held in memory as plain text but
 * persisted only through ProtectedRefreshToken, in DPAPI-protected Base64 form.
 * EncryptRefreshToken must therefore run before saving, and TryDecryptRefreshToken after loading.
 * The access token, validity flag and decrypted token are marked NotMapped.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Data.OAuth
{
    /// <summary>
    /// OAuth認証に関するデータを保持するクラスです。
    /// </summary>
    [Table("OAuth")]
    public class OAuthData
    {
        /// <summary>
        /// OAuth認証情報のID
        /// </summary>
        private const int Id = 1;
        /// <summary>
        /// DPAPIで復号されたリフレッシュトークンを保持するフィールド。
        /// </summary>
        private string _decryptedRefreshToken;

        /// <summary>
        /// OAuth認証情報のID。
        /// 固定された値。
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey)]
        public int OAuthDataId => Id;

        /// <summary>
        /// 認証タイプを取得または設定します。
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public AuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// サインイン状態を示すフラグを取得または設定します。
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool IsSignIn { get; set; }

        /// <summary>
        /// トークンの有効状態を示すフラグを取得または設定します。
        /// </summary>
        [NotMapped]
        public bool IsValid { get; set; }

        /// <summary>
        /// アカウント名を取得または設定します。
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string AccountName { get; set; } = string.Empty;

        /// <summary>
        /// リフレッシュトークンの期限切れ状態を示すフラグを取得または設定します。
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool IsExpired { get; set; }

        /// <summary>
        /// アクセストークンを取得または設定します。
        /// </summary>
        [NotMapped]
        public string AccessToken { get; set; } = string.Empty;

        /// <summary>
        /// リフレッシュトークンを取得または設定します。
        /// </summary>
        [NotMapped]
        public string RefreshToken
        {
            // Never returns null: a null backing field reads as an empty string.
            get { return _decryptedRefreshToken ?? string.Empty; }
            set { _decryptedRefreshToken = value; }
        }

        /// <summary>
        /// DPAPIで保護されたリフレッシュトークンを取得または設定します。
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProtectedRefreshToken { get; set; }

        /// <summary>
        /// 最終更新日時を取得または設定します。
        /// </summary>
        [NotMapped]
        public DateTimeOffset LastUpdateDate { get; set; }

        /// <summary>
        /// 最終更新日時の文字列表現を取得または設定します。
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string LastUpdateDateString
        {
            // Written in the invariant culture with its offset, so it reads back the same under
            // any regional settings.
            get { return LastUpdateDate.ToString(CultureInfo.InvariantCulture); }
            set
            {
                // A null or unparsable stored value becomes DateTimeOffset.MinValue instead of
                // throwing.
                LastUpdateDate = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result)
                                 ? result
                                 : DateTimeOffset.MinValue;
            }
        }

        /// <summary>
        /// リフレッシュトークンを暗号化します。
        /// </summary>
        public void EncryptRefreshToken()
        {
            // An empty token leaves ProtectedRefreshToken unchanged; only a non-empty token
            // replaces it. A new DpapiCapability with the default entropy is used here and in
            // TryDecryptRefreshToken, which is what lets the two match.
            if (!string.IsNullOrEmpty(RefreshToken))
            {
                var dpapiCapability = new DpapiCapability();
                var encryptedBytes = dpapiCapability.ProtectData(RefreshToken);
                // DPAPI output is binary, so it is Base64-encoded to be stored as text.
                ProtectedRefreshToken = Convert.ToBase64String(encryptedBytes);
            }
        }

        /// <summary>
        /// リフレッシュトークンの復号化を試みます。
        /// </summary>
        /// <returns>復号化に成功した場合はtrue、失敗した場合はfalse。</returns>
        public bool TryDecryptRefreshToken()
        {
            try
            {
                // An empty stored value skips decryption and falls through to the failure path
                // below.
                if (!string.IsNullOrEmpty(ProtectedRefreshToken))
                {
                    // Invalid Base64 throws FormatException, which the catch turns into a false
                    // result.
                    var protectedBytes = Convert.FromBase64String(ProtectedRefreshToken);
                    var dpapiCapability = new DpapiCapability();
                    (DpapiCapability.UnprotectResult code, string data) result = dpapiCapability.UnprotectData(protectedBytes);
                    // Any result other than Success, including CryptographicException for a token
                    // protected under another Windows user, falls through to the failure path.
                    if (result.code == DpapiCapability.UnprotectResult.Success)
                    {
                        RefreshToken = result.data;
                        IsValid = true;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Service, "Decrypt error: " + ex.Message);
            }

            // Every failure path clears the in-memory token and marks it invalid, so no value from
            // an earlier call survives.
            RefreshToken = string.Empty;
            IsValid = false;
            return false;
        }
    }
}

/*
 * Encrypts strings to bytes and back with the Windows Data Protection API, tied to the current
 * Windows user and to an entropy string fixed for each instance. ProtectData encodes a string as
 * UTF-8 and encrypts it. UnprotectData reverses this and reports the outcome as a result code
 * instead of throwing. Both sides must use the same entropy and run as the same user, or
 * decryption fails with a cryptographic error.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography;
using System.Text;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Data.OAuth
{
    /// <summary>
    /// DPAPIを使用してデータを暗号化および復号化するクラス。
    /// </summary>
    public class DpapiCapability
    {
        private const string DefaultEntropy = "Umbrella.Common";
        /// <summary>
        /// UTF-8 bytes of the entropy, set once in the constructor and passed to both Protect and
        /// Unprotect. Data protected with one entropy value can only be unprotected with the same
        /// bytes.
        /// </summary>
        private readonly byte[] _entropyBytes;

        /// <summary>
        /// DpapiCapability のコンストラクタ。
        /// </summary>
        public DpapiCapability() : this(DefaultEntropy) { }

        /// <summary>
        /// DpapiCapability のコンストラクタ。
        /// </summary>
        /// <param name="dpapiEntropy">暗号化および復号化に使用するエントロピー文字列。</param>
        /// <exception cref="ArgumentException">エントロピー文字列が空またはnullの場合にスローされます。</exception>
        public DpapiCapability(string dpapiEntropy)
        {
            // Whitespace-only entropy is rejected as well, so every instance carries non-empty
            // entropy.
            if (string.IsNullOrWhiteSpace(dpapiEntropy))
            {
                throw new ArgumentException("エントロピーは空文字列またはnullにできません。", nameof(dpapiEntropy));
            }
            _entropyBytes = Encoding.UTF8.GetBytes(dpapiEntropy);
        }

        /// <summary>
        /// 指定されたデータを暗号化します。
        /// </summary>
        /// <param name="data">暗号化するデータ。</param>
        /// <returns>暗号化されたデータのバイト配列。</returns>
        public byte[] ProtectData(string data)
        {
            try
            {
                // A null input is encrypted as the empty string, so it decrypts back to an empty
                // string, not to null.
                return ProtectedData.Protect(Encoding.UTF8.GetBytes(data ?? string.Empty), _entropyBytes, DataProtectionScope.CurrentUser);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Service, "ProtectData Exception: " + ex.Message);
            }
            // On any failure the error is logged and null is returned instead of an exception.
            return null;
        }

        /// <summary>
        /// 指定された暗号化データを復号化します。
        /// </summary>
        /// <param name="encryptedData">復号化するデータのバイト配列。</param>
        /// <returns>復号化結果とデータのタプル。</returns>
        public (UnprotectResult code, string data) UnprotectData(byte[] encryptedData)
        {
            // Null or empty input is reported as Exception without calling DPAPI.
            if (encryptedData == null || encryptedData.Length == 0)
            {
                return (UnprotectResult.Exception, null);
            }

            try
            {
                var clearBytes = ProtectedData.Unprotect(encryptedData, _entropyBytes, DataProtectionScope.CurrentUser);
                var clearString = Encoding.UTF8.GetString(clearBytes);
                return (UnprotectResult.Success, clearString);
            }
            catch (CryptographicException ex)
            {
                // CryptographicException gets its own code. This lets callers tell bytes that
                // cannot be decrypted, such as data protected by another user or with different
                // entropy, apart from other failures.
                Logger.Error(LogCategory.Service, "UnprotectData CryptographicException: " + ex.Message);
                return (UnprotectResult.CryptographicException, null);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Service, "UnprotectData error: " + ex.Message);
                return (UnprotectResult.Exception, null);
            }
        }

        /// <summary>
        /// データの復号化結果を示す列挙型。
        /// </summary>
        public enum UnprotectResult
        {
            Success,
            CryptographicException,
            Exception
        }
    }
}

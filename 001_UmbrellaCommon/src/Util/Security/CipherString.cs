/*
 * Encrypts and decrypts strings with AES-256 in CBC mode, and keeps the last result in public
 * fields. EncryptString puts four random bytes in front of the UTF-8 text and hashes the password
 * with SHA-256. AES_Encrypt then stretches that hash with PBKDF2 into the key and IV, and
 * DecryptString reverses the steps and strips the four bytes. GetPortableString renders the
 * ciphertext as dash-separated hex, and Load parses that form and decrypts it. So EncryptString,
 * then GetPortableString, then Load with the same password puts the original text into
 * PlainString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Umbrella.Common.Util.Security
{
    public class CipherString
    {
        /// <summary>
        /// Set only by DecryptString, which Load also calls.
        /// </summary>
        public string PlainString;

        /// <summary>
        /// Base64 form of CryptoStringBytes; EncryptString and Load set both together.
        /// </summary>
        public string CryptoString;
        public byte[] CryptoStringBytes;

        /// <summary>
        /// Shared by GetRandomBytes and DecryptString, so changing it breaks decryption of strings
        /// encrypted before the change.
        /// </summary>
        private uint sha256_SaltLen = 4;
        /// <summary>
        /// PBKDF2 salt used for every key derivation in both AES methods; encryption and decryption
        /// must use the identical salt to derive the same key and IV.
        /// </summary>
        private readonly byte[] _saltBytes = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Accepts the text from GetPortableString; each dash-separated pair is parsed as a hex
        /// byte, and a pair that is not hex makes Convert.ToByte throw.
        /// </summary>
        public void Load(string passwordString, string keypassword)
        {
            // key string to byte array
            List<byte> passwordHashBytes =
                passwordString.Split('-')
                    .ToList()
                    .Select(h =>
                        System.Convert.ToByte(h, 16))
                    .ToList();

            CryptoStringBytes = passwordHashBytes.ToArray();
            CryptoString = System.Convert.ToBase64String(CryptoStringBytes);
            // The decrypted text is not returned; it lands in PlainString.
            DecryptString(CryptoString, keypassword);
        }

        public byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
        {
            byte[] encryptedBytes = null;

            RijndaelManaged aes = null;
            CryptoStream cs = null;

            try
            {
                MemoryStream ms = new MemoryStream();

                using (aes = new RijndaelManaged())
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128;

                    // PBKDF2 with 1000 iterations; the first 32 bytes drawn become the key and the
                    // next 16 the IV, so swapping these two lines changes both and makes existing
                    // ciphertext undecryptable.
                    var key = new Rfc2898DeriveBytes(passwordBytes, _saltBytes, 1000);
                    aes.Key = key.GetBytes(aes.KeySize / 8);
                    aes.IV = key.GetBytes(aes.BlockSize / 8);

                    aes.Mode = CipherMode.CBC;

                    // FlushFinalBlock writes the PKCS7-padded last block; e.g. 7 input bytes (4
                    // salt plus "abc") come out as one 16-byte block.
                    using (cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        cs.FlushFinalBlock();
                    }
                }

                encryptedBytes = ms.ToArray();
            }
            finally
            {
                aes?.Dispose();
                cs?.Dispose();
            }

            return encryptedBytes;
        }

        public byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
        {
            byte[] decryptedBytes = null;

            RijndaelManaged aes = null;
            CryptoStream cs = null;

            try
            {
                MemoryStream ms = new MemoryStream();

                using (aes = new RijndaelManaged())
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128;

                    var key = new Rfc2898DeriveBytes(passwordBytes, _saltBytes, 1000);
                    aes.Key = key.GetBytes(aes.KeySize / 8);
                    aes.IV = key.GetBytes(aes.BlockSize / 8);

                    aes.Mode = CipherMode.CBC;

                    // With a wrong password, the padding check in FlushFinalBlock typically throws
                    // CryptographicException instead of returning bytes.
                    using (cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                        cs.FlushFinalBlock();
                    }
                }

                decryptedBytes = ms.ToArray();
            }
            finally
            {
                aes?.Dispose();
                cs?.Dispose();
            }

            return decryptedBytes;
        }

        public string EncryptString(string text, string password)
        {
            // Get the bytes of the string
            // NO random salt
            byte[] bytesPassword = System.Text.Encoding.UTF8.GetBytes(password);

            // Hash the password with SHA256
            using SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
            byte[] bytesKey = sha256.ComputeHash(bytesPassword);

            byte[] bytesToBeEncrypted = System.Text.Encoding.UTF8.GetBytes(text);

            // Random Salt
            byte[] saltBytes = GetRandomBytes();

            // The layout is salt followed by text, so identical text encrypts to different
            // ciphertext on each call.
            byte[] sumBytes = new byte[saltBytes.Length + bytesToBeEncrypted.Length];

            // salt + plain text
            for (int i = 0; i < saltBytes.Length; i++)
            {
                sumBytes[i] = saltBytes[i];
            }

            for (int i = 0; i < bytesToBeEncrypted.Length; i++)
            {
                sumBytes[i + saltBytes.Length] = bytesToBeEncrypted[i];
            }

            // The password is hashed here and stretched again inside AES_Encrypt; DecryptString
            // must repeat exactly these two steps.
            byte[] encryptedBytes = AES_Encrypt(sumBytes, bytesKey);

            CryptoStringBytes = encryptedBytes;
            var crypto = System.Convert.ToBase64String(encryptedBytes);
            CryptoString = crypto;
            return crypto;
        }

        public string DecryptString(string text, string password)
        {
            // Get the bytes of the string
            byte[] bytesPassword = System.Text.Encoding.UTF8.GetBytes(password);

            // Hash the password with SHA256
            using SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
            byte[] bytesKey = sha256.ComputeHash(bytesPassword);

            byte[] bytesToBeDecrypted = System.Convert.FromBase64String(text);
            byte[] encryptedCryptoBytes = AES_Decrypt(bytesToBeDecrypted, bytesKey);

            // [IMPORTANT]
            // decrypted bytes = (Salt + Data)
            // skip the salt (sha256_SaltLen bytes) at the head
            byte[] plainBytes = new byte[encryptedCryptoBytes.Length - sha256_SaltLen];
            // Copies from offset sha256_SaltLen; e.g. 7 decrypted bytes yield 3 plain bytes. A
            // result shorter than the salt already fails at the allocation above, because its size
            // is negative.
            for (int i = 0; i < plainBytes.Length; i++)
            {
                plainBytes[i] = encryptedCryptoBytes[i + sha256_SaltLen];
            }

            var plain = System.Text.Encoding.UTF8.GetString(plainBytes);
            PlainString = plain;
            return plain;
        }

        /// <summary>
        /// Dash-separated uppercase hex of the last ciphertext, e.g. 16 bytes give 47 characters;
        /// Load parses this form. Throws if nothing has been encrypted or loaded yet.
        /// </summary>
        public string GetPortableString()
        {
            return System.BitConverter.ToString(CryptoStringBytes);
        }
        
        private byte[] GetRandomBytes()
        {
            int saltLength = (int)sha256_SaltLen;
            byte[] ba = new byte[saltLength];
            // Fills the prefix from a new cryptographic random generator on each call.
            RNGCryptoServiceProvider.Create().GetBytes(ba);
            return ba;
        }
    }
}

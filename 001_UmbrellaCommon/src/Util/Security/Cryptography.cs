/*
 * A matching pair of static AES-256-CBC helpers with PKCS7 padding turns a string into ciphertext
 * bytes and back, using a key and IV supplied by the caller. Both helpers hash the key with
 * SHA-256, so any non-empty key length yields the 32-byte AES key. Both return an empty result,
 * instead of throwing, when any input is empty.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Umbrella.Common.Util.Security
{
    public static class Cryptography
    {
        public static byte[] AesEncryptStringToBytes256Cbc(string plainText, byte[] key, byte[] iv)
        {
            // https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.aes?view=netframework-4.8
            // https://msdn.microsoft.com/ko-kr/library/system.security.cryptography.aes(v=vs.110).aspx

            if (string.IsNullOrEmpty(plainText) || key.Length is 0 || iv.Length is 0)
            {
                return Array.Empty<byte>();
            }

            using SHA256 sha256 = new SHA256CryptoServiceProvider();
            using AesManaged aesManaged = new AesManaged
            {
                BlockSize = 128,
                KeySize = 256,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                Key = sha256.ComputeHash(key), // Hash Key
                IV = iv, // input the 128bits(16byte) IV
            };

            // The IV must be exactly 16 bytes, the AES block size; any other length makes the IV
            // setter in the initializer above throw.
            var encryptor = aesManaged.CreateEncryptor(aesManaged.Key, aesManaged.IV);

            using var memoryStream = new MemoryStream();
            // StreamWriter encodes as UTF-8 without a byte order mark. When it is disposed at the
            // end of this block, it closes the crypto stream, which writes the final padded block;
            // e.g. "hello" gives 16 bytes, and 16 ASCII characters give 32.
            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                using var streamWriter = new StreamWriter(cryptoStream);
                streamWriter.Write(plainText);
            }

            // ToArray still works after the crypto stream has closed the memory stream.
            return memoryStream.ToArray();
        }

        public static string AesDecryptStringFromBytes256Cbc(byte[] cipherText, byte[] key, byte[] iv)
        {
            if (cipherText.Length is 0 || key.Length is 0 || iv.Length is 0)
            {
                return string.Empty;
            }

            using SHA256 sha256 = new SHA256CryptoServiceProvider();
            using AesManaged aesManaged = new AesManaged
            {
                BlockSize = 128,
                KeySize = 256,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                Key = sha256.ComputeHash(key), // Hash Key
                IV = iv, // input the 128bits(16byte) IV
            };

            var decryptor = aesManaged.CreateDecryptor(aesManaged.Key, aesManaged.IV);

            using var memoryStream = new MemoryStream(cipherText);
            using var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            using var streamReader = new StreamReader(cryptoStream);

            // A wrong key usually surfaces here as a padding CryptographicException.
            return streamReader.ReadToEnd();
        }
    }
}

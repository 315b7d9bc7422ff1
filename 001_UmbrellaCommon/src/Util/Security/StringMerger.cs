/*
 * Produces a short merged string by hashing a random GUID together with two inputs and passing the
 * pieces to a native routine, which fills a nine-character buffer. The src5 value selects the
 * scheme: empty or "FF" uses version 0xFE, and anything else uses version 0 with a fixed string
 * chosen by model prefix. Any exception is logged and yields an empty string.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Util.Security
{
    public static class StringMerger
    {
        /// <summary>
        /// StringMerger
        /// </summary>
        /// <param name="modelType"></param>
        /// <param name="src1"></param>
        /// <param name="src2"></param>
        /// <param name="src3"></param>
        /// <param name="src4"></param>
        /// <param name="src5"></param>
        /// <returns></returns>
        public static string MergeString(ModelType modelType, string src1, string src2, string src3, string src4, string src5 = "")
        {
            var buffer = new StringBuilder(9);
            try
            {
                // For the Label model only the last nine characters are kept; other models pass
                // src2 unchanged.
                src2 = CreateString(src2, modelType);
                byte version;
                if (string.IsNullOrEmpty(src5) || src5.Equals("FF"))
                {
                    version = 0xFE;
                    src1 = Guid.NewGuid().ToString();
                    using (SHA256 sha256Hash = new SHA256CryptoServiceProvider())
                    {
                        // BitConverter gives uppercase hex pairs joined by hyphens, so stripping
                        // them leaves a 64-character digest.
                        src4 = BitConverter.ToString(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(src1 + src3 + src2))).Replace("-", string.Empty);
                    }
                }
                else
                {
                    version = 0x00;  // version:0
                    src3 = ConvertString(src5);
                    // Hyphens are removed here, giving 32 hex characters, and the hash order
                    // differs from the other branch: src3, src2, then src1.
                    src1 = Guid.NewGuid().ToString().Replace("-", string.Empty);

                    using (SHA256 sha256Hash = new SHA256CryptoServiceProvider())
                    {
                        src4 = BitConverter.ToString(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(src3 + src2 + src1))).Replace("-", string.Empty);
                    }
                }

                NativeMethods.StringMerger.MergeString(version, src1, src2, src3, src4, buffer, 9);
            }
            catch (Exception ex)
            {
                // Failures from either branch or from the native call end here, so callers receive
                // an empty string rather than an exception.
                Logger.Error(LogCategory.SecurityUtil, ex.Message);
                return string.Empty;
            }

            return buffer.ToString();
        }

        /// <summary>
        /// src1のLENGTH-9(32-9=23)から取り出して文字列を返す
        /// サポート対象外のモデルの場合は引数をそのまま返します。
        /// </summary>
        /// <param name="src1"></param>
        /// <param name="modelType"></param>
        /// <returns></returns>
        public static string CreateString(string src1, ModelType modelType)
        {
            if (modelType != ModelType.Label)
            {
                return src1;
            }
            // A 32-character input keeps characters 23 to 31; input shorter than nine characters
            // throws, which MergeString catches.
            return src1.Substring(src1.Length - 9, 9);
        }

        /// <summary>
        /// Convert string by model
        /// </summary>
        /// <param name="modelInfo"></param>
        /// <returns></returns>
        private static string ConvertString(string modelInfo)
        {
            byte[] src;
            // Null, or any value without the ODM prefix, falls through to the default string.
            if (modelInfo != null && modelInfo.StartsWith(DeviceData.OdmDevicePrefix))
            {
                src = Encoding.ASCII.GetBytes("<ODM_KEY_PLACEHOLDER>").Select(b => (byte)(b ^ 0xFF)).ToArray();
                return Encoding.ASCII.GetString(src.Select(b => (byte)(b ^ 0xFF)).ToArray());
            }
            Logger.Debug(LogCategory.SecurityUtil, "Convert String: using default value.");
            src = Encoding.ASCII.GetBytes("<DEFAULT_SALT_PLACEHOLDER>").Select(b => (byte)(b ^ 0xFF)).ToArray();
            return Encoding.ASCII.GetString(src.Select(b => (byte)(b ^ 0xFF)).ToArray());
        }
    }
}

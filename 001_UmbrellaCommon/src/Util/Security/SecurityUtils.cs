/*
 * Returns the SHA-1 or MD5 digest of an ASCII-encoded string as uppercase hex, 40 or 32 characters
 * long.
 */
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Umbrella.Common.Util.Security
{
    public static class SecurityUtils
    {
        public static string GetSha1Hexa(string value)
        {
            var sha1 = new SHA1Managed();
            var bytes = Encoding.ASCII.GetBytes(value);
            // Each byte adds two hex digits; the invariant culture keeps the output independent of
            // the current culture.
            return sha1.ComputeHash(bytes).Aggregate(string.Empty, (current, b) => current + b.ToString("X2", CultureInfo.InvariantCulture));
        }

        public static string GetMd5Hexa(string value)
        {
            var md5 = MD5.Create();
            var bytes = Encoding.ASCII.GetBytes(value);
            return md5.ComputeHash(bytes).Aggregate(string.Empty, (current, b) => current + b.ToString("X2", CultureInfo.InvariantCulture));
        }
    }
}

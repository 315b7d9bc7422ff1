using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Umbrella.Common.Data.ConfigurationControl;

namespace Umbrella.Common.Util
{
    /// <summary>
    /// String conversions shared by the programs: hex text from SNMP, wildcard matching, password
    /// rules, output file names and the UI language.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>Hex text ("0A1B..", spaces and "0x" allowed) to bytes.</summary>
        public static byte[] ConvBytes(string hexString)
        {
            var hex = (hexString ?? string.Empty).Replace(" ", string.Empty).Replace("0x", string.Empty).Replace("-", string.Empty);
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>Hex text to the ASCII text it encodes.</summary>
        public static string ConvHexString2AsciiString(string hexString)
        {
            return Encoding.ASCII.GetString(ConvBytes(hexString));
        }

        /// <summary>Hex text to UTF-8 text; text that is not hex is returned as it is.</summary>
        public static string TryConvHexString2Utf8String(string hexString)
        {
            try
            {
                return Encoding.UTF8.GetString(ConvBytes(hexString)).TrimEnd('\0');
            }
            catch (FormatException)
            {
                return hexString;
            }
        }

        /// <summary>A character code (hex, such as "31") to its character ("1").</summary>
        public static string ConvCharCodeToChar(string charCode)
        {
            return int.TryParse(charCode, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var code)
                ? ((char)code).ToString()
                : charCode;
        }

        /// <summary>'*' matches any run of characters, '?' any one character.</summary>
        public static bool IsMatchWithWildcard(this string value, string pattern, bool ignoreCase = false)
        {
            if (value == null || pattern == null)
            {
                return false;
            }
            var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(value, regex, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        /// <summary>A password without letters, numbers and symbols (each at least once) is weak.</summary>
        public static bool IsMatchWithWeakPassword(string password)
        {
            var p = password ?? string.Empty;
            return !(p.Any(char.IsLetter) && p.Any(char.IsDigit) && p.Any(c => !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c)));
        }

        private const string ProhibitedPasswordChars = "%\\+\" ";

        /// <summary>A password may not use %, \, +, " or spaces.</summary>
        public static bool IsProhibitedPassword(string password)
        {
            return (password ?? string.Empty).Any(c => ProhibitedPasswordChars.Contains(c) || char.IsWhiteSpace(c));
        }

        /// <summary>
        /// The output file path with the characters a file name may not hold replaced by '_'; null
        /// when no path is given.
        /// </summary>
        public static string GetOutputFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            var name = Path.GetFileName(path);
            var safeName = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, safeName);
        }

        private static readonly Dictionary<ConfigurationSectionPreferences.UiLanguage, string> Cultures = new Dictionary<ConfigurationSectionPreferences.UiLanguage, string>
        {
            { ConfigurationSectionPreferences.UiLanguage.Danish, "da-DK" },
            { ConfigurationSectionPreferences.UiLanguage.Dutch, "nl-NL" },
            { ConfigurationSectionPreferences.UiLanguage.English, "en-US" },
            { ConfigurationSectionPreferences.UiLanguage.Finnish, "fi-FI" },
            { ConfigurationSectionPreferences.UiLanguage.French, "fr-FR" },
            { ConfigurationSectionPreferences.UiLanguage.Germany, "de-DE" },
            { ConfigurationSectionPreferences.UiLanguage.Italian, "it-IT" },
            { ConfigurationSectionPreferences.UiLanguage.Japanese, "ja-JP" },
            { ConfigurationSectionPreferences.UiLanguage.Norwegian, "nb-NO" },
            { ConfigurationSectionPreferences.UiLanguage.Polish, "pl-PL" },
            { ConfigurationSectionPreferences.UiLanguage.Portuguese, "pt-PT" },
            { ConfigurationSectionPreferences.UiLanguage.Brazilian, "pt-BR" },
            { ConfigurationSectionPreferences.UiLanguage.Russian, "ru-RU" },
            { ConfigurationSectionPreferences.UiLanguage.ChineseSimple, "zh-CN" },
            { ConfigurationSectionPreferences.UiLanguage.Spanish, "es-ES" },
            { ConfigurationSectionPreferences.UiLanguage.Swedish, "sv-SE" },
        };

        /// <summary>Sets the UI culture of this thread and of new threads to the configured language.</summary>
        public static void SetUiLanguage(ConfigurationSectionPreferences.UiLanguage language)
        {
            var culture = new CultureInfo(Cultures.TryGetValue(language, out var name) ? name : "en-US");
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}

/*
 * Shared stateless helpers for device and UI data. They match model names against patterns that
 * may contain "*" and "?" wildcards, and they classify a device into a ModelType from a label
 * flag, two fixed model lists and a marking-technology code. They also map UiLanguage values to
 * and from their names and check the OS version. The model lists are rebuilt on every access.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;

namespace Umbrella.Common.Util
{
    public static class CommonUtil
    {
        public const int SnmpStringLength1 = 1;
        public const int SnmpStringLength16 = 16;
        public const int SnmpStringLength32 = 32;
        public const int SnmpStringLength40 = 40;
        public const int SnmpStringLength255 = 255;

        /// <summary>
        /// Date pattern with slashes between year, month and day and a 24-hour HH clock.
        /// </summary>
        public const string CommonDateFormat = "yyyy/MM/dd HH:mm:ss";

        /// <summary>
        /// Returns false if either name is null or empty. addModel is the pattern. Without "*" or
        /// "?" it is compared to the whole name, culture-invariantly. With wildcards it becomes an
        /// anchored regular expression, where "?" matches one character and "*" matches any run.
        /// </summary>
        public static bool CompareModelName(string deviceModel, string addModel, bool ignoreCase = true)
        {
            if (string.IsNullOrEmpty(deviceModel) || string.IsNullOrEmpty(addModel))
            {
                return false;
            }

            // Filtering(not wildcard)
            if (addModel.IndexOf("*", StringComparison.Ordinal) == -1 &&
                addModel.IndexOf("?", StringComparison.Ordinal) == -1)
            {
                return string.Compare(deviceModel, addModel, ignoreCase, CultureInfo.InvariantCulture) == 0;
            }

            // Filtering(same length, but one wildcard "?") - Improved filtering speed.
            if (addModel.IndexOf("*", StringComparison.Ordinal) == -1 &&
                addModel.IndexOf("?", StringComparison.Ordinal) != -1 &&
                deviceModel.Length != addModel.Length)
            {
                // With only "?" wildcards, each one stands for exactly one character, so names of
                // different length can never match. For example, "AB-1?0" rejects "AB-1200" here
                // without building a regex.
                return false;
            }

            // Filtering(wildcard)
            string pattern = addModel.Replace(".", "[.]")
                .Replace("?", ".")
                .Replace("*", ".*");
            // Dots are rewritten to "[.]" before "?" and "*" become "." and ".*". That order keeps
            // the dots added by the substitution as regex wildcards while a literal dot matches
            // only a dot. "^" and "$" force the whole name to match.
            return Regex.IsMatch(deviceModel, "^" + pattern + "$", ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        /// <summary>
        /// Decides in priority order. The label flag wins first. Next comes exact, case-sensitive
        /// membership in CobraModelNameList, then CdsModelNameList. Only after that is markTech
        /// used: "12" gives Ink, "2" gives Ads, and anything else, null included, gives Laser.
        /// modelName must not be null.
        /// </summary>
        public static ModelType ConvertModelType(string markTech, string modelName, bool label)
        {
            // A fixed maker prefix is removed wherever it occurs, so the bare model name can match
            // the list entries.
            if (modelName.IndexOf("Brother ", StringComparison.Ordinal) >= 0)
            {
                modelName = modelName.Replace("Brother ", string.Empty);
            }

            // Device Label
            if (label)
            {
                return ModelType.Label;
                // Cobra product that uses Ink technology
            }
            else if (CobraModelNameList.Contains(modelName))
            {
                return ModelType.Cobra;
                // Cds product
            }
            else if (CdsModelNameList.Contains(modelName))
            {
                return ModelType.Cds;
            }

            switch (markTech)
            {
                case "12":
                    // Model that Mark technology is Ink
                    return ModelType.Ink;
                case "2":
                    // Ads product
                    return ModelType.Ads;
                default:
                    // other products
                    return ModelType.Laser;
            }
        }

        /// <summary>
        /// Expression-bodied, so each access allocates a new list, and edits to a returned list are
        /// not seen by later callers.
        /// </summary>
        public static List<string> CobraModelNameList => new List<string>
        {
            "HL-S7000DN series",
        };

        /// <summary>
        /// Same per-access rebuild as CobraModelNameList; lookups need the exact spelling and case
        /// of an entry.
        /// </summary>
        public static List<string> CdsModelNameList => new List<string>
        {
            "ADS-1000W",
            "ADS-1100W",
            "ADS-1500W",
            "ADS-1600W",
        };

        /// <summary>
        /// Matches the exact, case-sensitive name; any unrecognized string, including null, falls
        /// back to English. The text "Germany" must match the enum member's spelling.
        /// </summary>
        public static ConfigurationSectionPreferences.UiLanguage ConvertString2UiLanguage(string lang)
        {
            switch (lang)
            {
                case "Danish":
                    return ConfigurationSectionPreferences.UiLanguage.Danish;
                case "Dutch":
                    return ConfigurationSectionPreferences.UiLanguage.Dutch;
                case "English":
                    return ConfigurationSectionPreferences.UiLanguage.English;
                case "Finnish":
                    return ConfigurationSectionPreferences.UiLanguage.Finnish;
                case "French":
                    return ConfigurationSectionPreferences.UiLanguage.French;
                case "Germany":
                    return ConfigurationSectionPreferences.UiLanguage.Germany;
                case "Italian":
                    return ConfigurationSectionPreferences.UiLanguage.Italian;
                case "Japanese":
                    return ConfigurationSectionPreferences.UiLanguage.Japanese;
                case "Norwegian":
                    return ConfigurationSectionPreferences.UiLanguage.Norwegian;
                case "Polish":
                    return ConfigurationSectionPreferences.UiLanguage.Polish;
                case "Portuguese":
                    return ConfigurationSectionPreferences.UiLanguage.Portuguese;
                case "Brazilian":
                    return ConfigurationSectionPreferences.UiLanguage.Brazilian;
                case "Russian":
                    return ConfigurationSectionPreferences.UiLanguage.Russian;
                case "ChineseSimple":
                    return ConfigurationSectionPreferences.UiLanguage.ChineseSimple;
                case "Spanish":
                    return ConfigurationSectionPreferences.UiLanguage.Spanish;
                case "Swedish":
                    return ConfigurationSectionPreferences.UiLanguage.Swedish;
                default:
                    return ConfigurationSectionPreferences.UiLanguage.English;
            }
        }

        /// <summary>
        /// Inverse of ConvertString2UiLanguage. Each listed member returns the text that method
        /// accepts, so values round-trip, and an unlisted value yields "English".
        /// </summary>
        public static string ConvertUiLanguage2String(ConfigurationSectionPreferences.UiLanguage uiLang)
        {
            switch (uiLang)
            {
                case ConfigurationSectionPreferences.UiLanguage.Danish:
                    return "Danish";
                case ConfigurationSectionPreferences.UiLanguage.Dutch:
                    return "Dutch";
                case ConfigurationSectionPreferences.UiLanguage.English:
                    return "English";
                case ConfigurationSectionPreferences.UiLanguage.Finnish:
                    return "Finnish";
                case ConfigurationSectionPreferences.UiLanguage.French:
                    return "French";
                case ConfigurationSectionPreferences.UiLanguage.Germany:
                    return "Germany";
                case ConfigurationSectionPreferences.UiLanguage.Italian:
                    return "Italian";
                case ConfigurationSectionPreferences.UiLanguage.Japanese:
                    return "Japanese";
                case ConfigurationSectionPreferences.UiLanguage.Norwegian:
                    return "Norwegian";
                case ConfigurationSectionPreferences.UiLanguage.Polish:
                    return "Polish";
                case ConfigurationSectionPreferences.UiLanguage.Portuguese:
                    return "Portuguese";
                case ConfigurationSectionPreferences.UiLanguage.Brazilian:
                    return "Brazilian";
                case ConfigurationSectionPreferences.UiLanguage.Russian:
                    return "Russian";
                case ConfigurationSectionPreferences.UiLanguage.ChineseSimple:
                    return "ChineseSimple";
                case ConfigurationSectionPreferences.UiLanguage.Spanish:
                    return "Spanish";
                case ConfigurationSectionPreferences.UiLanguage.Swedish:
                    return "Swedish";
                default:
                    return "English";
            }
        }

        /// <summary>
        /// True when the reported OS version is 6.1 or later. For example, 6.0 gives false and 6.1
        /// gives true; any major version above 6, such as 10.0, passes whatever its minor version.
        /// </summary>
        public static bool IsAppUserModelIdAvailable()
        {
            var os = Environment.OSVersion;
            var ver = os.Version;
            return ver.Major > 6 || (ver.Major == 6 && ver.Minor >= 1);
        }
    }
}

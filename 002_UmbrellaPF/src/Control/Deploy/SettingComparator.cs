using System;
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Compares the settings sent to a device with those read back from it, by JSON path. A path
    /// the caller or the conversion table marks as not verified is left out; each other path whose
    /// value is missing or different gives a ComparisonError.
    /// </summary>
    public static class SettingComparator
    {
        public class ComparisonResult
        {
            public bool AreIdentical { get; set; }

            public List<string> MismatchedPaths { get; } = new List<string>();
        }

        public static ComparisonResult CompareSettings(Dictionary<string, object> expected, Dictionary<string, object> actual,
            List<PjlConversionTableItem> pjlTable, ref List<SettingErrorInfo> errors, List<string> noVerifyPaths)
        {
            errors = errors ?? new List<SettingErrorInfo>();
            var skipped = new HashSet<string>(noVerifyPaths ?? new List<string>());
            foreach (var item in (pjlTable ?? new List<PjlConversionTableItem>()).Where(i => i.NoVerify && i.JsonPath != null))
            {
                skipped.Add(item.JsonPath);
            }
            var result = new ComparisonResult();
            foreach (var pair in expected ?? new Dictionary<string, object>())
            {
                if (skipped.Contains(pair.Key))
                {
                    continue;
                }
                if (actual == null || !actual.TryGetValue(pair.Key, out var value) || !string.Equals(Text(pair.Value), Text(value), StringComparison.Ordinal))
                {
                    result.MismatchedPaths.Add(pair.Key);
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.ComparisonError, pair.Key));
                }
            }
            result.AreIdentical = result.MismatchedPaths.Count == 0;
            return result;
        }

        /// <summary>The paths a device never reads back as sent: its passwords.</summary>
        public static List<string> GetNoVerifyPaths(Dictionary<string, object> settings)
        {
            return (settings ?? new Dictionary<string, object>()).Keys.Where(k => k.EndsWith("password", StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static string Text(object value)
        {
            return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

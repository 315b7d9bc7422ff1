/*
 * Converts the name given for a CSV delimiter into the delimiter character. Any name that does not
 * match exactly falls back to the current culture's list separator.
 */
using System;
using System.Globalization;
using System.Text;

namespace Umbrella.Common.Deployment
{
    public static class CsvDelims
    {
        /// <summary>
        /// Each member's StringValue is the exact text a user must type; the matching is
        /// case-sensitive, so "Tab" does not match.
        /// </summary>
        enum CsvDelim
        {
            [StringValue("colon")]
            Colon,
            [StringValue("comma")]
            Comma,
            [StringValue("equal")]
            Equal,
            [StringValue("space")]
            Space,
            [StringValue("tab")]
            Tab,
            [StringValue("semicolon")]
            SemiColon
        }

        /// <summary>
        /// Null fails the check, because none of the enum's strings is null.
        /// </summary>
        public static bool IsValidCsvDelimiter(string param)
        {
            return ConvertStringToCsvDelim(param) != null;
        }

        public static string ConvertSubOptionValueToCsvDelimiter(string param)
        {
            // For example, "tab" returns a tab character, while null or "TAB" returns the
            // culture's list separator, such as "," under en-US.
            if (param == null)
                return CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            var csvDelim = ConvertStringToCsvDelim(param);
            if (csvDelim == null)
                return CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            switch (csvDelim)
            {
                case CsvDelim.Colon:
                    return ":";
                case CsvDelim.Comma:
                    return ",";
                case CsvDelim.Equal:
                    return "=";
                case CsvDelim.SemiColon:
                    return ";";
                case CsvDelim.Tab:
                    return "\t";
                case CsvDelim.Space:
                    return " ";
            }
            return CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        }

        /// <summary>
        /// Compares the input with each member's StringValue using ordinal string equality and
        /// returns the first match, or null if nothing matches.
        /// </summary>
        private static CsvDelim? ConvertStringToCsvDelim(string param)
        {
            foreach (CsvDelim i in Enum.GetValues(typeof(CsvDelim)))
            {
                if (param == i.GetString())
                {
                    return i;
                }
            }
            return null;
        }
    }
}

/*
 * Converts between a sequence of license codes and one newline-separated string for a two-way
 * binding. Convert joins the codes with Environment.NewLine, and ConvertBack splits the text back
 * into lines and strips each line to digits and hyphens.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace MassDeploymentTool.Views.Converter
{
    /// <summary>
    /// 文字列とリストの相互変換するコンバータです。
    /// </summary>
    public class LicenseCodeToListConverter : IValueConverter
    {
        /// <summary>
        /// List&lt;string&gt;を文字列に変換します。
        /// </summary>
        /// <param name="value">文字列のリスト</param>
        /// <param name="targetType">変換先の型（使用しません）</param>
        /// <param name="parameter">追加情報（使用しません）</param>
        /// <param name="culture">カルチャー情報（使用しません）</param>
        /// <returns>リストを改行で連結した文字列</returns>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not an IEnumerable<string>, including null, converts to null.
            if(!(value is IEnumerable<string> licenseCodes))
            {
                return null;
            }

            return string.Join(System.Environment.NewLine, licenseCodes);
        }

        /// <summary>
        /// 文字列を List&lt;string&gt; に変換します。
        /// </summary>
        /// <param name="value">改行文字で結合された文字列</param>
        /// <param name="targetTypes">変換先の型（使用しません）</param>
        /// <param name="parameter">追加情報（使用しません）</param>
        /// <param name="culture">カルチャー情報（使用しません）</param>
        /// <returns>改行文字で結合された文字列リストを改行で分割して得られる文字列のリスト</returns>
        public object ConvertBack(object value, System.Type targetTypes, object parameter, CultureInfo culture)
        {
            var licenseCodes = value as string;

            if (string.IsNullOrEmpty(licenseCodes))
            {
                // Null or empty text gives an empty list rather than a list with one empty entry.
                return new List<string>();
            }

            // StringSplitOptions.None keeps blank lines as empty strings, e.g. "12-34" + NewLine
            // becomes ["12-34", ""]; only the full Environment.NewLine sequence splits a line.
            var splitted = licenseCodes.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None).ToList();

            // 数字とハイフン以外を削除
            var replaced = new List<string>();

            splitted.ForEach(l =>
            {
                // Example: "AB-12 x3" becomes "-123". In .NET, \d matches any Unicode decimal
                // digit, not only ASCII.
                replaced.Add(Regex.Replace(l, @"[^\d-]", ""));
            });

            return replaced;
        }
    }
}

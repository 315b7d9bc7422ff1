using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace MassDeploymentTool.View.AddDevice.RichTextBlock
{
    public class StringListToInlinesConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects exactly two bound values, the text to show followed by the filter word. It
        /// returns the Inlines of a throwaway TextBlock filled with the runs from GetColoredRun. A
        /// missing, unset or null text yields null, and a filter that is not a string is treated as
        /// empty.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            //2つのバインディング値が取得できていなければ色付けしない
            if (values == null || values.Length != 2) { return null; }

            // UnsetValueが発生してしまった場合はチェンジしない
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return null;
            }
            if (values[0] == null)
            {
                return null;
            }

            // 色づけ文字列保存コレクション
            var tx = new TextBlock();

            //レスポンスとフィルタリング文字列
            var subject_text = values[0] is string ? (string)values[0] : "";
            var filter_word = values[1] is string ? (string)values[1] : "";

            foreach (var part in GetColoredRun(subject_text, filter_word))
            {
                tx.Inlines.Add(part);
            }
            return tx.Inlines;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only the forward conversion exists; converting back always throws.
            throw new NotSupportedException();
        }

        //--- Private Method ---//
        private static List<Run> GetColoredRun(string target, string filter_word)
        {
            // 特殊文字の扱いを修正するため
            filter_word = Regex.Escape(filter_word);

            // Escaping makes characters such as '.' or '(' match literally. The capture group
            // makes Split keep each match as its own piece.
            Regex re = new Regex("(" + filter_word + ")", RegexOptions.IgnoreCase);

            var run_list = new List<Run>();
            if (!string.IsNullOrEmpty(filter_word))
            {
                // Example: the target "Printer-01" with the filter "pri" splits into "", "Pri" and
                // "nter-01". Only "Pri" matches when case is ignored, so it alone is drawn red and
                // bold.
                foreach (var sp in re.Split(target))
                {
                    var run = new Run(sp);
                    // フィルター文字列が大文字・小文字違いも含め、一致する場合も分割
                    // フィルター文字列と一致する場合は色付けを、していない場合はそのまま追加
                    if (Regex.IsMatch(sp, filter_word, RegexOptions.IgnoreCase))
                    {
                        run.Foreground = Brushes.Red;
                        run.FontWeight = FontWeights.Bold;
                    }
                    run_list.Add(run);
                }
            }
            else
            {
                // An empty filter leaves the whole target as one plain run.
                run_list.Add(new Run(target));
            }
            return run_list;
        }
    }
}

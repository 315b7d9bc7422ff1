/*
 * Picks a task status label Style from two values in a MultiBinding: a UIState at index 0 and a
 * ResultType at index 1. The UIState alone decides the style for waiting and processing tasks.
 * Only when the UIState is Finished does the ResultType choose between the complete, attention,
 * error and waiting styles. Styles come from a ResourceDictionary that is loaded once and shared
 * by all instances. ConvertBack always throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using MassDeploymentTool.Models;

namespace MassDeploymentTool.Views.Converter
{
    /// <summary>
    /// ステータスラベルスタイルを作成するコンバータです。
    /// タスクの状態と実行結果からステータスラベルのスタイルを作成します。
    /// </summary>
    public class StatusLabelStyleConverter : IMultiValueConverter
    {
        // 使われているスタイル対応ストア
        private static readonly ResourceDictionary Dictionary = new ResourceDictionary() { Source = new Uri("/UIModules;component/Common/Styles/StatusLabelStyle.xaml", UriKind.RelativeOrAbsolute) };

        /// <summary>
        /// UIStateとResultTypeの列挙型と Style の変換を行います。
        /// </summary>
        /// <param name="values">UIState と ResultType</param>
        /// <param name="targetType">出力となる型</param>
        /// <param name="parameter">使用されません。</param>
        /// <param name="culture">使用されません。</param>
        /// <returns>出力</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // NULLチェック
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // 入力
            UIState uiState = (UIState)values[0];
            // Both values are unboxed by direct cast, so each must be a boxed UIState or
            // ResultType; null, UnsetValue or another type throws an exception instead of falling
            // back.
            ResultType resultType = (ResultType)values[1];

            Style style = new Style();
            // ResultType is ignored unless uiState is Finished; e.g. Processing with Error still
            // gives the working style.
            switch (uiState)
            {
                case UIState.Waiting:
                    style = Dictionary["TaskWaitingStatusLabelStyle"] as Style;
                    break;

                case UIState.Processing:
                    style = Dictionary["TaskWorkingStatusLabelStyle"] as Style;
                    break;

                case UIState.Finished:
                    switch (resultType)
                    {
                        case ResultType.Canceled:
                            // A canceled task looks the same as a waiting one.
                            style = Dictionary["TaskWaitingStatusLabelStyle"] as Style;
                            break;

                        case ResultType.Done:
                            style = Dictionary["TaskCompleteStatusLabelStyle"] as Style;
                            break;

                        case ResultType.DoneWithWarnings:
                            // DoneWithWarnings shares the error style, not the attention style.
                            style = Dictionary["TaskErrorStatusLabelStyle"] as Style;
                            break;

                        case ResultType.DoneWithAttention:
                        case ResultType.AlreadyActivated:
                        case ResultType.SolutionNotSupported:
                        case ResultType.SolutionNotSupportedOrAlreadyActivated:
                        case ResultType.PartiallyComplete:
                            style = Dictionary["TaskAttentionStatusLabelStyle"] as Style;
                            break;

                        case ResultType.Error:
                            style = Dictionary["TaskErrorStatusLabelStyle"] as Style;
                            break;

                        default:
                            // Any other ResultType falls back to the waiting style, as does any
                            // other UIState below.
                            style = Dictionary["TaskWaitingStatusLabelStyle"] as Style;
                            break;
                    }
                    break;

                default:
                    style = Dictionary["TaskWaitingStatusLabelStyle"] as Style;
                    break;
            }

            // A key missing from the dictionary makes this null.
            return style;
        }

        /// <summary>
        /// 使用されません。
        /// </summary>
        /// <param name="value">使用されません。</param>
        /// <param name="targetTypes">使用されません。</param>
        /// <param name="parameter">使用されません。</param>
        /// <param name="culture">使用されません。</param>
        /// <returns>出力</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

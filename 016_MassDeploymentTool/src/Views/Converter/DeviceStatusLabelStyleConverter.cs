/*
 * Picks a WPF Style for a device's status label from a per-mode notification, for use in a
 * MultiBinding. Convert reads the NotificationPerMode at index 0 and the IMode at index 1. It asks
 * the notification for the DeviceNotification of that mode and looks the result up in one
 * ResourceDictionary that all instances share. The theme flag at index 2 only matters for
 * NotSupported. ConvertBack always throws, so the binding must be one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.Models;

namespace MassDeploymentTool.Views.Converter
{
    /// <summary>
    /// 機器が通知するステータスラベルスタイルを作成するコンバータです。
    /// 機器の通知結果をステータスラベルのスタイルに変換します。
    /// </summary>
    public class DeviceStatusLabelStyleConverter : IMultiValueConverter
    {
        // 使われているスタイル対応ストア
        private static readonly ResourceDictionary Dictionary = new ResourceDictionary() { Source = new Uri("/UIModules;component/Common/Styles/StatusLabelStyle.xaml", UriKind.RelativeOrAbsolute) };

        /// <summary>
        /// NotificationPerModeとIModeと Style の変換を行います。
        /// </summary>
        /// <param name="values">NotificationPerMode と IMode と テーマのフラグ</param>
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

            // values must hold at least three items, since indexes 0 to 2 are read without a
            // length check; `as` gives null for a wrong type instead of throwing.
            NotificationPerMode notification = values[0] as NotificationPerMode;
            // The mode check runs first, so a missing IMode gives an empty string even when the
            // notification is null too.
            if (!(values[1] is IMode))
            {
                return ""; // not in group
            }

            if (notification == null)
            {
                // UnsetValue makes the binding use its FallbackValue or the property's default
                // Style.
                return DependencyProperty.UnsetValue;
            }

            IMode mode = values[1] as IMode;
            // A missing or non-bool third value becomes null and counts as not light theme.
            bool? lightTheme = values[2] as bool?;

            Style style = new Style();
            switch (notification.GetDeviceNotification(mode))
            {
                case DeviceNotification.NotFound:
                    style = Dictionary["DeviceAttentionStatusLabelStyle"] as Style;
                    break;

                case DeviceNotification.NotSupported:
                    // Only NotSupported depends on the theme.
                    style = lightTheme == true ? Dictionary["WhiteTextStatusLabelStyle"] as Style : Dictionary["DeviceNotSupportedStatusLabelStyle"] as Style;
                    break;

                case DeviceNotification.Completed:
                    style = Dictionary["DeviceReadyStatusLabelStyle"] as Style;
                    break;

                case DeviceNotification.Canceled:
                    style = Dictionary["DeviceConnectionErrorStatusLabelStyle"] as Style;
                    break;

                case DeviceNotification.Attention:
                case DeviceNotification.AlreadyActivated:
                case DeviceNotification.SolutionNotSupported:
                case DeviceNotification.SolutionNotSupportedOrAlreadyActivated:
                case DeviceNotification.PartiallyComplete:
                    style = Dictionary["TaskAttentionStatusLabelStyle"] as Style;
                    break;

                case DeviceNotification.Error:
                    // Error shares the attention style with NotFound.
                    style = Dictionary["DeviceAttentionStatusLabelStyle"] as Style;
                    break;

                default:
                    // Any other DeviceNotification uses the common style; a key missing from the
                    // dictionary makes the result null.
                    style = Dictionary["CommonStatusLabelStyle"] as Style;
                    break;
            }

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

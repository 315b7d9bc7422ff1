/*
 * Turns a per-mode device notification into the localized text shown for a device in a
 * MultiBinding. Convert reads the NotificationPerMode at index 0 and the IMode at index 1. It
 * resolves the DeviceNotification for that mode and returns the matching string from Resources.
 * ConvertBack always throws, so the binding must be one-way.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.Models;
using MassDeploymentTool.Properties;

namespace MassDeploymentTool.Views.Converter
{
    /// <summary>
    /// 機器が通知する結果表示文字列を作成するコンバータです。
    /// 通知の結果をRESOUCE内の通知文字列に変換します。
    /// </summary>
    public class NotificationPerModeStringConverter : IMultiValueConverter
    {
        /// <summary>
        /// NotificationPerModeとIModeと string の変換を行います。
        /// </summary>
        /// <param name="values">NotificationPerMode と IMode</param>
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

            // values needs at least two items; both are read with `as` or `is`, so a wrong type
            // yields null or false instead of an exception.
            NotificationPerMode notification = values[0] as NotificationPerMode;
            if (!(values[1] is IMode))
            {
                // As in DeviceStatusLabelStyleConverter, the missing-mode check runs before the
                // notification check.
                return ""; // not in group
            }
            if (notification == null)
            {
                // Unlike DeviceStatusLabelStyleConverter, a null notification gives an empty
                // string rather than UnsetValue, so the label shows no text instead of a fallback.
                return "";
            }
            IMode mode = values[1] as IMode;

            // Each case returns directly. A new DeviceNotification value needs a case here and in
            // DeviceStatusLabelStyleConverter, or it shows no text and the common style.
            switch (notification.GetDeviceNotification(mode))
            {
                case DeviceNotification.NotFound:
                    return Resources.MAIN_PROFILE_LIST_NOT_FOUND;
                case DeviceNotification.NotSupported:
                    return Resources.MAIN_PROFILE_LIST_NOT_SUPPORTED;
                case DeviceNotification.Completed:
                    return Resources.MAIN_PROFILE_LIST_COMPLETED;
                case DeviceNotification.Canceled:
                    return Resources.APPLY_SETTING_APPLYING_STATUS_CANCELED;
                case DeviceNotification.Attention:
                    // Attention maps to the already-set error text.
                    return Resources.Common_DeviceResult_Error_AlreadySet;
                case DeviceNotification.AlreadyActivated:
                    return Resources.Common_DeviceResult_Info_Activated;
                case DeviceNotification.SolutionNotSupported:
                    return Resources.Common_DeviceResult_Error_SolutionUnsupported;
                case DeviceNotification.SolutionNotSupportedOrAlreadyActivated:
                    return Resources.Common_DeviceResult_Error_SolutionUnsupportedOrActivated;
                case DeviceNotification.PartiallyComplete:
                    return Resources.Common_DeviceResult_Info_PartiallyComplete;
                case DeviceNotification.Error:
                    return Resources.APPLY_SETTING_APPLYING_STATUS_ERROR;
                default:
                    // Unknown values show no text.
                    return "";
            }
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

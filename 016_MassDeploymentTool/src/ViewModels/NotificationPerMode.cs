/*
 * Turns the recorded outcome of one mode for one setting profile into the notification shown for
 * it. The checks run in order. A missing profile, an invalid device or an unsupported mode is
 * reported before any result, then a missing result, and last the result type itself.
 */
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using MassDeploymentTool.Models;
using System;

namespace MassDeploymentTool.ViewModels
{
    public class NotificationPerMode
    {
        #region フィールド

        private SettingProfileDispObj settingProfileDispObj;

        #endregion

        #region コンストラクター

        public NotificationPerMode(SettingProfileDispObj settingProfileDispObj)
        {
            this.settingProfileDispObj = settingProfileDispObj;
        }

        #endregion

        #region メソッド

        /// <summary>
        /// Example: a profile whose result for the mode is Done yields Completed, and the same
        /// profile with no recorded result for the mode yields Nothing.
        /// </summary>
        public DeviceNotification GetDeviceNotification(IMode mode)
        {
            if (mode == null)
            {
                throw new ArgumentNullException(nameof(mode));
            }

            if (this.settingProfileDispObj.SettingProfile.Profile == null)
            {
                return DeviceNotification.NotFound;
            }
            else if (!this.settingProfileDispObj.SettingProfile.Profile.Device.IsValidForMdt()
                || !mode.IsSupport(this.settingProfileDispObj.SettingProfile))
            {
                return DeviceNotification.NotSupported;
            }

            // Reached only for a supported mode on a device valid for this tool.
            if (!this.settingProfileDispObj.TryGetResultByMode(mode, out var resultType))
            {
                return DeviceNotification.Nothing;
            }

            switch (resultType)
            {
                case ResultType.Canceled:
                    return DeviceNotification.Canceled;
                case ResultType.DoneWithAttention:
                    return DeviceNotification.Attention;
                case ResultType.AlreadyActivated:
                    return DeviceNotification.AlreadyActivated;
                case ResultType.SolutionNotSupported:
                    return DeviceNotification.SolutionNotSupported;
                case ResultType.SolutionNotSupportedOrAlreadyActivated:
                    return DeviceNotification.SolutionNotSupportedOrAlreadyActivated;
                case ResultType.PartiallyComplete:
                    return DeviceNotification.PartiallyComplete;
                case ResultType.Done:
                    return DeviceNotification.Completed;
                // Any result type not listed above maps to Error.
                default:
                    return DeviceNotification.Error;
            }
        }

        #endregion
    }
}

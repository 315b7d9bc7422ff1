/*
 * Password-change mode: validates the new password the user typed, then sends it to the selected
 * devices while a progress dialog runs. Execute passes the device list and the current
 * configuration to PasswordSettingsAsync. That method picks the initial-password change or the
 * normal change according to IsForFactorySetting. On success, the per-profile results go to the
 * callback given to the constructor.
 */
using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using Reactive.Bindings;
using Umbrella.Common.Data;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Password;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MassDeploymentTool.Models
{
    public class ModePasswordSettings : IMode, IDisposable
    {
        public string ModeName => Resources.MODE_NAME_PASSWORD_SETTINGS;
        public string CommandName => Resources.MODE_EXECUTE_BUTTON_APPLY;
        /// <summary>
        /// This mode uses neither a setting file nor a sending file, only the device password.
        /// </summary>
        public bool IsTreatSettingFile => false;
        public bool IsTreatSendingFile => false;
        public bool IsTreatDevicePassword => true;
        public string LogFileNamePrefix => "PasswordSettings";
        /// <summary>
        /// A null profile gives false. SNMP devices are always supported, and HTTP devices only
        /// when their JSON schema version is above zero.
        /// </summary>
        public bool IsSupport(SettingProfile settingProfile)
        {
            switch (settingProfile?.Profile.Device.CommunicationType)
            {
                case CommunicationType.Snmp: return true;
                case CommunicationType.Http: return settingProfile.DeviceInformation.JsonSchemaVersion > 0;
                default: return false;
            }
        }

        /// <summary>
        /// Only checks that both fields are filled; length, strength and matching are left to
        /// PreExecute.
        /// </summary>
        public bool CanExecute => !string.IsNullOrEmpty(NewPassword.Value) && !string.IsNullOrEmpty(NewPasswordConfirmed.Value);

        /// <summary>
        /// Checks run in order and the first failure wins, so "abc" with a different confirmation
        /// reports too short, not mismatch. NewPassword must be non-null, which CanExecute ensures.
        /// </summary>
        public (bool, string) PreExecute(IEnumerable<SettingProfile> settingProfileExs)
        {
            // Length counts UTF-16 characters: seven characters fail this step and eight pass.
            if (NewPassword.Value.Length < 8)
            {
                return (false, Resources.ERROR_PASSWORD_TOO_SHORT);
            }
            if (StringUtil.IsMatchWithWeakPassword(NewPassword.Value))
            {
                return (false, Resources.ERROR_PASSWORD_WEAK);
            }
            if (StringUtil.IsProhibitedPassword(NewPassword.Value))
            {
                return (false, Resources.ERROR_PASSWORD_PROHIBITED);
            }
            if (NewPassword.Value != NewPasswordConfirmed.Value)
            {
                return (false, Resources.ERROR_PASSWORD_MISMATCH);
            }

            return (true, null);
        }

        public (bool, string) Execute(IEnumerable<SettingProfile> profiles)
        {
            // The query is deferred and is evaluated only when the password change enumerates it.
            var deviceData = profiles.Where(p => p.Profile != null).Select(p => p.Profile.Device).Where(d => d.IsValidForMdt());
            var config = ApplicationService.Instance.ConfigurationControl;
            var task = ApplyProgressWindowService.ShowDialog(profiles, (callbackAction, cancellationToken) =>
            {
                // The task is discarded; progress and results reach the dialog only through
                // callbackAction.
                _ = PasswordSettingsAsync(callbackAction, deviceData, config, cancellationToken).ConfigureAwait(true);
            }, ModeName, ProgressMessages.ForSend);

            if (task.IsSuccess)
            {
                OnApplySettingCompleted(task.Value);
            }

            // Returns true whatever the dialog outcome. Results are delivered through
            // OnApplySettingCompleted only on success.
            return (true, null);
        }

        private Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted { get; }

        protected virtual Task PasswordSettingsAsync(Action<UmbrellaCallbackResult> callbackAction, IEnumerable<DeviceData> deviceData,
            Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, CancellationToken cancellationToken)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            // The SNMP section is converted before the task starts, and the node-name switch is
            // read once, so both stay fixed for the whole run.
            config.SectionSnmp.ConvertToSnmpConfig();
            var bUseNodeName = config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename;
            // Passing cancellationToken to Task.Run means an already-cancelled token keeps the
            // work from starting.
            return Task.Run(async () =>
            {
                if (IsForFactorySetting.Value)
                {
                    _ = await PasswordManage.ChangeInitialPasswordAsync(callbackAction, deviceData.ToList(), NewPassword.Value, config, cancellationToken, bUseNodeName).ConfigureAwait(false);
                }
                else
                {
                    _ = await PasswordManage.ChangePasswordAsync(callbackAction, deviceData, NewPassword.Value, config, cancellationToken, bUseNodeName).ConfigureAwait(false);
                }
            }, cancellationToken);
        }

        public ReactiveProperty<bool> IsForFactorySetting { get; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default);

        public ReactiveProperty<string> NewPassword { get; set; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> NewPasswordConfirmed { get; set; } = new ReactiveProperty<string>();

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// The callback is invoked without a null check when a run succeeds, so it must not be
        /// null.
        /// </summary>
        public ModePasswordSettings(Action<IEnumerable<Tuple<SettingProfile, ResultType>>> onApplySettingCompleted)
        {
            OnApplySettingCompleted = onApplySettingCompleted;
        }

        /// <summary>
        /// Only records disposal; nothing else is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// The send-files mode: each selected device gets the file set on its row.
    /// </summary>
    public class ModeSendFiles : IMode
    {
        private readonly Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted;

        public ModeSendFiles(Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted)
        {
            this.OnApplySettingCompleted = OnApplySettingCompleted;
        }

        public string ModeName => Resources.MODE_NAME_SEND_FILES;

        public string CommandName => Resources.MODE_EXECUTE_BUTTON_SEND;

        public bool IsTreatSettingFile => false;

        public bool IsTreatSendingFile => true;

        public bool IsTreatDevicePassword => true;

        public string LogFileNamePrefix => "SendFiles";

        /// <summary>
        /// Always executable: files are set per row, and rows without one are skipped in
        /// SendFilesAsync.
        /// </summary>
        public bool CanExecute => true;

        /// <summary>
        /// Every device can be sent a file; a row without device data is dropped at Execute.
        /// </summary>
        public bool IsSupport(SettingProfile settingProfile)
        {
            if (settingProfile == null)
            {
                throw new ArgumentNullException(nameof(settingProfile));
            }

            return true;
        }

        public (bool, string) PreExecute(IEnumerable<SettingProfile> profiles) => (true, null);

        public (bool, string) Execute(IEnumerable<SettingProfile> profiles)
        {
            var result = ApplyProgressWindowService.ShowDialog(profiles, (callbackAction, cancellationToken) => { this.SendFilesAsync(callbackAction, profiles, cancellationToken).ConfigureAwait(true); }, ModeName, ProgressMessages.ForSend, false, null);
            if (result.IsSuccess)
            {
                OnApplySettingCompleted(result.Value);
            }

            return (true, null);
        }

        /// <summary>
        /// Sends each found, valid device the file on its row, with the row's device password.
        /// </summary>
        protected virtual Task SendFilesAsync(Action<UmbrellaCallbackResult> callbackAction, IEnumerable<SettingProfile> profiles, CancellationToken cancellationToken)
        {
            ConfigurationControl config = ApplicationService.Instance.ConfigurationControl;
            // A row is sent only if it has device data, a valid device and a file path. The other
            // rows get no send and no result from here.
            var deviceAndFileList = profiles
                .Where(p => p.Profile != null && p.Profile.Device.IsValidForMdt() && p.SettingFileData?.FullName != null)
                .Select(p => new KeyValuePair<DeviceData, string>(p.Profile.Device, p.SettingFileData.FullName))
                .ToList();
            // A token cancelled before the task starts skips the body, so no device is sent
            // anything.
            return Task.Run(async () =>
            {
                await new Umbrella.PF.BusinessLogic.Send.Send().SendFile(
                    callbackAction,
                    deviceAndFileList,
                    config.SectionSnmp.ConvertToSnmpConfig(),
                    cancellationToken,
                    config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename).ConfigureAwait(false);
            }, cancellationToken);
        }
    }
}

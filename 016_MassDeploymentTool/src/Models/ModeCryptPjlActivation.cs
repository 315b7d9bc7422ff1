using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.PF.Control.CryptPjl;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using Umbrella.PF.Control.Send;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// The encrypted PJL mode (advanced mode only): the solution file, encrypted for the solution
    /// provider ID of the settings, is re-encrypted for each selected device and sent to it.
    /// </summary>
    public class ModeCryptPjlActivation : IMode
    {
        private readonly Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted;

        public ModeCryptPjlActivation(Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted)
        {
            this.OnApplySettingCompleted = OnApplySettingCompleted;

            // The ID is set in the application settings, so it follows each saved configuration.
            SolutionProviderID = ApplicationService.Instance.ConfigurationControlChangedAsObservable
                .Select(_ => ApplicationService.Instance.ConfigurationControl?.SectionSolution?.SolutionProviderId)
                .ToReadOnlyReactiveProperty(ApplicationService.Instance.ConfigurationControl?.SectionSolution?.SolutionProviderId);
            // Saving there raises ConfigurationControlChangedAsObservable, which refreshes
            // SolutionProviderID and so CanExecute.
            SolutionSettingsCommand.Subscribe(() => new ApplicationSettingsWindowService().ShowDialog(true));
        }

        public ReactiveProperty<string> SolutionFilePath { get; } = new ReactiveProperty<string>();

        public ReadOnlyReactiveProperty<string> SolutionProviderID { get; }

        /// <summary>
        /// Opens the application settings at the solution provider ID.
        /// </summary>
        public ReactiveCommand SolutionSettingsCommand { get; } = new ReactiveCommand();

        public string ModeName => Resources.MODE_NAME_SEND_PJL;

        public string CommandName => Resources.MODE_EXECUTE_BUTTON_SEND;

        public bool IsTreatSettingFile => false;

        public bool IsTreatSendingFile => false;

        public bool IsTreatDevicePassword => true;

        public string LogFileNamePrefix => "CryptPjl";

        /// <summary>
        /// SolutionProviderID is null when the configuration has no solution section, which blocks
        /// execution.
        /// </summary>
        public bool CanExecute => !string.IsNullOrEmpty(SolutionFilePath.Value) && !string.IsNullOrEmpty(SolutionProviderID.Value);

        public bool IsSupport(SettingProfile settingProfile)
        {
            if (settingProfile == null)
            {
                throw new ArgumentNullException(nameof(settingProfile));
            }

            // A row without device data stays offered and is dropped at Execute. A device is
            // offered only if it supports encrypted PJL.
            return settingProfile.Profile == null || settingProfile.Profile.Device.CryptPjlSupport;
        }

        public (bool, string) PreExecute(IEnumerable<SettingProfile> profiles)
        {
            // File.Exists is false for an empty path and for a folder, so both give the file-type
            // input error.
            if (!System.IO.File.Exists(SolutionFilePath.Value))
            {
                return (false, MassDeploymentTool.Views.Helper.InputErrorMessageHelper.GetMessage(Resources.FILE_TYPE_ENCRYPTED_PJL_FILE));
            }

            return (true, null);
        }

        public (bool, string) Execute(IEnumerable<SettingProfile> profiles)
        {
            var deviceData = profiles.Where(p => p.Profile != null).Select(p => p.Profile.Device).Where(d => d.IsValidForMdt()).ToList();
            var config = ApplicationService.Instance.ConfigurationControl;

            var result = ApplyProgressWindowService.ShowDialog(
                profiles,
                (callbackAction, cancellationToken) => CryptPjlActivationAsync(callbackAction, deviceData, config, cancellationToken).ConfigureAwait(true),
                ModeName,
                ProgressMessages.ForSend);
            if (result.IsSuccess)
            {
                OnApplySettingCompleted(result.Value);
            }

            return (true, null);
        }

        /// <summary>
        /// Checks the file against the solution provider ID once, then, device by device (the
        /// check's native handle re-encrypts), re-encrypts it for the device and sends it.
        /// </summary>
        protected virtual Task CryptPjlActivationAsync(Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceData, ConfigurationControl config, CancellationToken cancellationToken)
        {
            // The values are captured here, before Task.Run, so edits during the run do not reach
            // it.
            var filePath = SolutionFilePath.Value;
            var providerId = SolutionProviderID.Value;
            var snmpConfig = config.SectionSnmp.ConvertToSnmpConfig();
            var useNodeName = config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename;
            // A token cancelled before the task starts skips the body, and then no device gets a
            // result.
            return Task.Run(async () =>
            {
                var cryptPjl = new CryptPjl();
                // The file is checked once for all devices. A failed check becomes every device's
                // result without any device being contacted.
                var fileResult = cryptPjl.CheckCryptPjl(filePath, providerId);
                foreach (var device in deviceData)
                {
                    var result = fileResult;
                    // Cancellation is checked before each device. Every device after the cancel
                    // gets Cancelled, so each still gets a final result.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        result = CallbackResult.Cancelled;
                    }
                    else if (result == CallbackResult.Success)
                    {
                        // Start is reported only for a device that will actually be sent to.
                        callbackAction(new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.Start });
                        result = await SendReCryptedPjlAsync(cryptPjl, device, snmpConfig, useNodeName).ConfigureAwait(false);
                    }

                    callbackAction(new UmbrellaCallbackResult { MachineId = device.MachineId, Result = result });
                }
            }, cancellationToken);
        }

        private static async Task<CallbackResult> SendReCryptedPjlAsync(CryptPjl cryptPjl, DeviceData device, SnmpConfig snmpConfig, bool useNodeName)
        {
            // This re-encryption relies on the state CheckCryptPjl left on the same CryptPjl
            // instance, so one instance must serve the check and all devices.
            var (result, pjls) = await cryptPjl.ReCryptPjlDataNet(device, snmpConfig, useNodeName).ConfigureAwait(false);
            var send = new Send();
            foreach (var pjl in pjls)
            {
                // Sending stops at the first failed re-encryption or send, and that failure is the
                // result. With no PJLs, the re-encryption result stands.
                if (result != CallbackResult.Success)
                {
                    break;
                }

                result = await send.SendFileToDevice(device, pjl, DataType.Pjl, snmpConfig, useNodeName, false).ConfigureAwait(false);
            }

            return result;
        }
    }
}

using System;
using System.Net;
using System.Threading.Tasks;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
    /// <summary>
    /// Finalize apply task. When it is executed, verify setting, cancel auth and comfirm result of apply.
    /// </summary>
    /// <remarks>
    /// Perform operations to clear user authentication information before and after data transfer.
    /// Also, operations to confirm whether the data was properly set will be performed.
    /// In addition, this task executes reboot processing as necessary.
    /// </remarks>
    public abstract class FinalizeApplyCommonTask : SettingTask
    {
        /// <summary>
        /// Setting Data
        /// </summary>
        protected readonly SettingData _settingData;

        /// <summary>
        /// Callback function that is called when the state changes
        /// </summary>
        protected readonly Action<ApplyProgress> _stateCallback;

        /// <summary>
        /// Contains the result of the DPK status
        /// </summary>
        protected BrDPKStatus _dpkStatus = null!;

        /// <summary>
        /// Communication port used for sending settings
        /// </summary>
        protected readonly SettingCommunicationPort _communicationPort;

        /// <summary>
        /// Cloned DeviceProfile
        /// </summary>
        protected readonly DeviceProfile _clonedDevice;

        /// <summary>
        /// Final task result
        /// </summary>
        public ApplyResult Result { get; protected set; } = null!;

        /// <summary>
        /// Does the machine need to be restarted?
        /// </summary>
        public bool RebootRequired { get; private set; } = false;

        /// <summary>
        /// Application option
        /// </summary>
        public ApplyOptions ApplyOptions { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">Device profile</param>
        /// <param name="data">Setting data set by user</param>
        /// <param name="port">Communication port to use</param>
        /// <param name="options">Application option</param>
        /// <param name="stateCallback">State change notification callback</param>
        public FinalizeApplyCommonTask(DeviceProfile device, SettingData data, SettingCommunicationPort port, ApplyOptions options, Action<ApplyProgress> stateCallback) : base(device)
        {
            _settingData = data;
            ApplyOptions = options;
            _stateCallback = stateCallback;
            _communicationPort = port;
            // Later steps overwrite DevicePassword and poll status on this copy only, so the
            // device passed in is not read again after construction.
            _clonedDevice = CloneDevice(device);
        }

        /// <summary>
        /// Need to wait for device
        /// </summary>
        /// <returns>True: need to wait for device to be ready, False: otherwise</returns>
        protected virtual bool NeedToWaitForDeviceReady()
        {
#pragma warning disable CS0162
            // Base default is no device wait. Subclasses that must wait override this to return
            // true.
            return false;
#pragma warning restore CS0162
        }

        /// <summary>
        /// Determines if task should be delayed.
        /// </summary>
        /// <returns>true if task should be delayed. Otherwise returns false.</returns>
        /// <remarks>
        /// If executing dpk, we need to wait dpk finished.
        /// </remarks>
        public override async Task<bool> ShouldBeDelayedAsync()
        {
            // If device does not support PhoenixSetting dpk, do nothing
            if (!await PhoenixPortController.IsDPKSettingSupported(_clonedDevice).ConfigureAwait(false))
            {
                // Unsupported devices still pause one second before reporting that no delay is
                // needed.
                await Task.Delay(1000).ConfigureAwait(false);
                return false;
            }

            // Only the Phoenix setting port polls the package status. Other ports skip this block
            // and go on to the bypass check and then the base check.
            if (_communicationPort == SettingCommunicationPort.PhoenixSettingPort)
            {
                try
                {
                    // Check status
                    BrDPKStatus status = null;
                    PhoenixPortController portController;
                    // If the settings change no admin password, the stored password still works,
                    // so a single status query is enough.
                    if (!_settingData.Settings.ContainsKey(SettingData.ADMIN_SETTING))
                    {
                        (portController, _) = await PhoenixPortController.CreatePhoenixPortController(ApplyOptions.ApplyID, _clonedDevice, "admin").ConfigureAwait(false);
                        status = await portController.Controller.ExecuteGetStatus(portController.SessionObject).ConfigureAwait(false);

                        // A true result delays the task so the status is asked for again later.
                        if (status.Status == BrDPKStatusType.Processing)
                        {
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Information, "[FinalizeApplyTask] Phoenix is now processing.").ConfigureAwait(false);
                            return true;
                        }

                        // This status is kept for later steps of the task.
                        _dpkStatus = status;
                        return false;
                    }

                    // The settings carry a new admin password. Once the device has applied it, the
                    // device only accepts the new one.
                    var devicePasswordNew = _settingData.Settings[SettingData.ADMIN_SETTING] as string;
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Verification] SettingData has password. RetriveOptions.RetrivePackagePassword is updated by it.").ConfigureAwait(false);
                    _clonedDevice.DevicePassword = devicePasswordNew;

                    // Wait until Phoenix is ready (~30sec)
                    for (int i = 0; i < 33; i++)
                    {
                        // The first attempt runs at once. The other 32 attempts each wait one
                        // second first, about 32 seconds in all.
                        if (i != 0)
                        {
                            await Task.Delay(1000).ConfigureAwait(false);
                        }

                        (portController, _) = await PhoenixPortController.CreatePhoenixPortController(ApplyOptions.ApplyID, _clonedDevice, "admin").ConfigureAwait(false);

                        // The controller and the session each keep their own config, so both need
                        // the new password.
                        var config = ((BrNewSerioControl)portController.Controller).GetConfig();
                        config.setPassword(devicePasswordNew);

                        config = ((BrNewSessionControl)portController.SessionObject).GetConfig();
                        config.setPassword(devicePasswordNew);

                        try
                        {
                            status = await portController.Controller.ExecuteGetStatus(portController.SessionObject).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            // A 401 on any of the first 30 attempts is retried. After that, a
                            // failure falls through and the status from the previous attempt, or
                            // null, is kept.
                            if ((ex.InnerException as WebException)?.Status == WebExceptionStatus.ProtocolError &&
                                (ex as Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.BrPhoenixIOException)?.getErrorCode() == 401 &&
                                i < 30)
                            {
                                // If error occurred, we will retry
                                continue;
                            }
                        }

                        // If status is done, break loop
                        if (status != null && status?.Status == BrDPKStatusType.Done)
                        {
                            // Done ends the loop early. Any other status keeps polling until all
                            // 33 attempts are used.
                            break;
                        }
                    }

                    // After the loop, status may be null, Done, Processing or another state. Only
                    // Processing delays the task.
                    if (status?.Status == BrDPKStatusType.Processing)
                    {
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Information, "[FinalizeApplyTask] Phoenix is now processing.").ConfigureAwait(false);
                        return true;
                    }

                    _dpkStatus = status;
                    return false;
                }
                catch (Exception ex)
                {
                    // Any failure while polling is logged and treated as ready, so the task goes
                    // ahead without delay.
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Debug, $"[FinalizeApplyTask] Failed to get dpk status. : {ex}").ConfigureAwait(false);
                }

                await WriteDebugLogAsync(SettingLogger.LogLevel.Information, "[FinalizeApplyTask] Phoenix is now ready to proceed.").ConfigureAwait(false);

                return false;
            }

            // In bypass mode, no need to reboot device
            if (_settingData.Converter is SettingBypassConverter)
            {
                // Bypass conversion never delays and skips the base check entirely.
                return false;
            }

            return await base.ShouldBeDelayedAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Resolve delay cause and perform necessary action. (e.g. block TGONE verification while device is in finating process)
        /// </summary>
        /// <returns>Task</returns>
        protected override async Task ResolveDelayCauseAsync()
        {
            // Pre-Test mode, no need to reboot
            if (ApplyOptions.CommunicationMode == SettingCommunicationMode.PreTest)
            {
                // Pre-test runs skip the base resolution step.
                return;
            }

            await base.ResolveDelayCauseAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Writes log
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="log">Log to be written</param>
        /// <returns>Task</returns>
        protected async Task WriteLogAsync(SettingLogger.LogLevel level, string log)
        {
            // The recorder takes precedence over the logger. If neither is set, the line is
            // dropped.
            if (ApplyOptions.Recorder != null) ApplyOptions.Recorder.RecordLine(level, log);
            else if (ApplyOptions.Logger != null) await ApplyOptions.Logger.WriteLineAsync(level, log).ConfigureAwait(false);
        }

        /// <summary>
        /// Clone device.
        /// </summary>
        /// <param name="device">Device profile</param>
        /// <returns>cloned device profile</returns>
        public DeviceProfile CloneDevice(DeviceProfile device)
        {
            return (DeviceProfile)DeepCopyUtil.DeepCopy(device);
        }

    }
}

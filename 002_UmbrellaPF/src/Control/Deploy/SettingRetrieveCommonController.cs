/*
 * Base class for controllers that retrieve settings from one device. Subclasses implement Execute,
 * which reports progress through a callback and takes a cancellation token. The helpers share the
 * device and options fields passed in at construction. Every log line is prefixed with the
 * device's log label.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Umbrella.PF.Control.Deploy
{
    public abstract class SettingRetrieveCommonController
    {
        protected readonly DeviceProfile _targetDevice;
        protected readonly RetrieveOptions _retrieveOptions;

        public abstract Task<RetrieveResult> Execute(Action<RetrieveProgress> stateCallback,
            CancellationToken ct, bool needUserDataProcess = false);

        public SettingRetrieveCommonController(DeviceProfile device, RetrieveOptions options)
        {
            _targetDevice = device;
            _retrieveOptions = options;
        }

        /// <summary>
        /// Recorder takes priority over Logger, and only the Logger path is awaited. If neither is
        /// set, the message is dropped.
        /// </summary>
        protected async Task WriteLog(SettingLogger.LogLevel level, string log)
        {
            if (_retrieveOptions.Recorder != null)
            {
                _retrieveOptions.Recorder.RecordLine(level, _targetDevice.ToDeviceLabelForLog() + log);
            }
            else if (_retrieveOptions.Logger != null)
            {
                await _retrieveOptions.Logger.WriteLineAsync(level, _targetDevice.ToDeviceLabelForLog() + log).ConfigureAwait(false);
            }
        }

        protected async Task WriteDebugLog(SettingLogger.LogLevel level, string log)
        {
            // When no device is set, the debug message is discarded instead of being routed to a
            // per-device debugger entry.
            if (_targetDevice != null)
            {
                await SettingDebugger.Instance[_targetDevice].WriteLineAsync(level,
                    _targetDevice.ToDeviceLabelForLog() + log).ConfigureAwait(false);
            }
        }
    }
}

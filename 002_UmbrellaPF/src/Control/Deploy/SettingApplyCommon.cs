using System;
using System.Collections.Generic;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Options for one apply, the apply-side twin of RetrieveOptions.
    /// </summary>
    public class ApplyOptions
    {
        public bool SkipValidate { get; set; }

        public bool SkipVerify { get; set; }

        public bool NoReboot { get; set; }

        public string SourcePackagePassword { get; set; }

        public SettingCommunicationMode CommunicationMode { get; set; }

        public bool ForceHttps { get; set; }

        /// <summary>
        /// This is never null by default, so callers may set its members without creating it first.
        /// </summary>
        public ConvertOptions ConvertOptions { get; set; } = new ConvertOptions();

        public SettingLogger.SessionRecorder Recorder { get; set; }

        /// <summary>
        /// Identifies the apply; it is also the key of its web API session.
        /// </summary>
        public string ApplyID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 5000 ms, that is 5 seconds.
        /// </summary>
        public long WaitMsec { get; set; } = 5000L;

        /// <summary>
        /// The default logger is the shared one, so the logs of applies that do not set a logger
        /// mix together.
        /// </summary>
        public SettingLogger Logger { get; set; } = SettingLogger.Instance;
    }

    public class ApplyProgress
    {
        public enum ApplyState
        {
            Started,
            Converting,
            Transmitting,
            Applying,
            Comparing,
            Finished
        }

        public ApplyState State { get; }

        public ApplyProgress(ApplyState state)
        {
            State = state;
        }
    }

    public class ApplyResult
    {
        public enum ResultType
        {
            Done,
            Error,
            Canceled
        }

        public ResultType Result { get; }

        public List<SettingErrorInfo> Errors { get; }

        public ApplyOptions RequestedOptions { get; set; }

        public ApplyResult(ResultType result, List<SettingErrorInfo> errors, ApplyOptions options)
        {
            Result = result;
            Errors = errors;
            RequestedOptions = options;
        }
    }
}

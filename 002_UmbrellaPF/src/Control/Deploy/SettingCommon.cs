/*
 * Carries the data of one settings retrieve. RetrieveOptions holds the passwords, file paths,
 * connection choices and logging that go into a run. RetrieveProgress reports which stage the run
 * has reached. RetrieveResult returns the content, parsed settings, outcome and errors, together
 * with the options the run used. Because the result keeps those options, a caller can find the
 * run's ID, recorder and logger when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using Umbrella.PF.BusinessLogic;
using Umbrella.Common.Data.Deploy;
using Newtonsoft.Json.Linq;

#pragma warning disable CS1591

namespace Umbrella.PF.Control.Deploy
{
    public class RetrieveOptions
    {
        public string SourcePackagePassword { get; set; }

        public string QueryFile { get; set; }

        public string OutputFile { get; set; }

        /// <summary>Whether a retrieve writes OutputFile (an apply's verification reads only).</summary>
        public bool NeedOutputFile { get; set; } = true;

        public string RetrievedPackagePassword { get; set; }

        public SettingCommunicationMode CommunicationMode { get; set; }

        public bool ForceHttps { get; set; }

        public ADKCorePCL.src.ADKCore.Shared.DataControl.dpk.BrDPKStatus DPKStatus { get; set; }

        public SettingLogger.SessionRecorder Recorder { get; set; }

        /// <summary>
        /// Returns Https only when HTTPS is forced and the connection is not legacy. For example,
        /// forceHttps true with legacyConnection true still yields Any, so a legacy connection is
        /// never restricted to HTTPS.
        /// </summary>
        public static BusinessLogic.Deploy.DeployOptions.CommunicationPort GetPort(bool forceHttps, bool legacyConnection)
        {
            if (forceHttps && !legacyConnection)
            {
                return BusinessLogic.Deploy.DeployOptions.CommunicationPort.Https;
            }
            return BusinessLogic.Deploy.DeployOptions.CommunicationPort.Any;
        }

        public SchemaDefinition.RevisionNumber SchemaRevision { get; set; } = SchemaDefinition.RevisionNumber.Unchecked;

        public ConvertOptions ConvertOptions { get; set; } = new ConvertOptions();

        /// <summary>
        /// Defaults to a new GUID string for each instance. SettingRetrieveCommander replaces it
        /// with the profile's unique ID, and uses that ID to remove the session when the run
        /// completes.
        /// </summary>
        public string RetrieveID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Defaults to 5000 milliseconds, which is five seconds.
        /// </summary>
        public long WaitMsec { get; set; } = 5000L;

        public SettingLogger Logger { get; set; } = SettingLogger.Instance;
    }

    public class RetrieveProgress
    {
        public enum RetrieveState
        {
            Started,
            Converting,
            Retrieving,
            Finished
        }

        public RetrieveState State { get; }

        public RetrieveProgress(RetrieveProgress.RetrieveState state)
        {
            this.State = state;
        }
    }

    public class RetrieveResult
    {
        public enum ResultType
        {
            Done,
            Error,
            Canceled
        }

        public byte[] Content { get; set; }
        public SettingData Setting;

        public ResultType Result { get; }

        public List<SettingErrorInfo> Errors { get; }

        /// <summary>
        /// Links the result back to the options of its run. The commander reaches the run's
        /// recorder, logger and retrieve ID through this after the task completes.
        /// </summary>
        public RetrieveOptions RequestedOptions { get; set; }
        public RetrieveResult(byte[] content, SettingData setting, RetrieveResult.ResultType result, List<SettingErrorInfo> errors, RetrieveOptions options)
        {
            this.Content = content;
            this.Setting = setting;
            this.Result = result;
            this.Errors = errors;
            this.RequestedOptions = options;
        }
    }
}

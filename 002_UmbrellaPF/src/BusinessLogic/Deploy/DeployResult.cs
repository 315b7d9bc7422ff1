using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Deploy;

namespace Umbrella.PF.BusinessLogic.Deploy
{
    /// <summary>
    /// The result of a deploy to one device, with the engine's errors behind it.
    /// </summary>
    public class DeployResult : UmbrellaCallbackResult
    {
        public List<SettingErrorInfo> Errors { get; }

        public ApplyResult Detail { get; }

        /// <summary>The profile (device and setting file) the result is for.</summary>
        public Profile Profile { get; set; }

        public DeployResult(string machineId, CallbackResult result, List<SettingErrorInfo> errors, ApplyResult detail)
        {
            MachineId = machineId;
            Result = result;
            Errors = errors ?? detail?.Errors ?? new List<SettingErrorInfo>();
            Detail = detail;
        }

        /// <summary>
        /// One line per error: its type and message.
        /// </summary>
        public IEnumerable<string> ToErrorDetails()
        {
            return Errors.Select(e => $"type: {e.Type}, message: {e.Message}");
        }
    }
}

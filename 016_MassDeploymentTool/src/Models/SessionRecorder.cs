/*
 * Holds one device's start time, end time and callback result, and formats them as the indented
 * block that follows the device line in the application log.
 */
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Deploy;
using MassDeploymentTool.Extensions;
using System;
using System.Linq;
using System.Text;

namespace MassDeploymentTool.Models
{
    internal class SessionRecorder
    {
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public UmbrellaCallbackResult CallbackResult { get; set; }

        public override string ToString()
        {
            var unknown = "unknown";
            var builder = new StringBuilder();
            builder.AppendLine();
            // An unset time prints as unknown; a set time uses the current culture's date format.
            builder.AppendLine("  Start Time : " + (StartTime.HasValue ? StartTime.ToString() : unknown));
            builder.AppendLine("  End Time   : " + (EndTime.HasValue ? EndTime.ToString() : unknown));
            var result = CallbackResult?.Result;
            // A null CallbackResult or a null Result gives an empty result text rather than
            // unknown.
            string resultMsg = !result.HasValue ? string.Empty :
                $"{result.GetMessage()} ( {result.Value.GetDeclaredName()} )";
            builder.AppendLine("  Result     : " + resultMsg);
            // Only a DeployResult adds its error details, each indented four spaces below the
            // result line.
            if (CallbackResult is DeployResult)
            {
                (CallbackResult as DeployResult).ToErrorDetails().ToList().ForEach(s => builder.AppendLine("    " + s));
            }

            builder.AppendLine();

            return builder.ToString();
        }
    }
}

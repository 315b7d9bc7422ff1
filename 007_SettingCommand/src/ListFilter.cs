using System;
using System.Text;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Deployment;
using Umbrella.PF.Control.PjlFilter;

namespace SettingCommand
{
    /// <summary>
    /// Entry point of the listfilter command: asks one device for its PJL and PCL filters with the
    /// filter read request (the PJLF "command=read" header with no filter name, the form
    /// ParsePjlfData reads) and prints the header and data of each reply.
    /// </summary>
    internal static class ListFilter
    {
        static readonly string[] FilterTypes = { "PJL", "PCL" };

        internal static int Execute(ListFilterCommandOptions option)
        {
            Program.VerifyOptionsAndExitIfNotEnough((() => option.IsSpecifyingTargetDevice(), "You must specify a target device."));

            var (deviceData, isNodeName) = Program.SearchDeviceAndExitIfFailed(option, Program.configuration);

            var snmpConfig = Program.configuration.SectionSnmp.ConvertToSnmpConfig();
            foreach (var filterType in FilterTypes)
            {
                byte[] request = Encoding.ASCII.GetBytes("begin_header{data=" + filterType + ",name=\"\",command=read}end_header");
                var (result, response) = new Umbrella.PF.BusinessLogic.Send.Send().ReadPjl(deviceData, request, snmpConfig, 3, 3, isNodeName, true).Result;
                if (result != CallbackResult.Success)
                {
                    Program.logger.WriteLine("Result: " + result.GetDeclaredName());
                    return ExitCode.ToExitCode(result);
                }

                var match = ParsePjlfData.ValidatePjlFormat(Encoding.ASCII.GetString(response ?? Array.Empty<byte>()));
                if (!match.Success)
                {
                    Program.logger.WriteLine("Result: " + CallbackResult.FileUnknownFormat.GetDeclaredName());
                    return ExitCode.ToExitCode(CallbackResult.FileUnknownFormat);
                }

                Program.logger.WriteLine(filterType + " filter: " + match.Groups["header"].Value);
                if (match.Groups["body"].Success && match.Groups["body"].Value.Length > 0)
                {
                    Program.logger.WriteLine(match.Groups["body"].Value);
                }
            }

            Program.logger.WriteLine("Result: Done");
            return ExitCode.Success;
        }
    }
}

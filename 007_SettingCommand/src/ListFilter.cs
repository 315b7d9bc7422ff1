using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.Control.PjlFilter;

namespace SettingCommand
{
    /// <summary>
    /// Entry point of the listfilter command: asks one device, or each device of a profile, for its
    /// PJL and PCL filters with the filter read request (the PJLF "command=read" header with no
    /// filter name, the form ParsePjlfData reads) and prints the header and data of each reply.
    /// </summary>
    internal static class ListFilter
    {
        /// <summary>
        /// Requested in this order. A failed PJL read stops before PCL is asked.
        /// </summary>
        static readonly string[] FilterTypes = { "PJL", "PCL" };

        internal static int Execute(ListFilterCommandOptions option)
        {
            if (option.IsSpecifyingProfile())
            {
                return MlistFilter(option);
            }

            Program.VerifyOptionsAndExitIfNotEnough((() => option.IsSpecifyingTargetDevice(), "You must specify a target device or profile."));

            var (deviceData, isNodeName) = Program.SearchDeviceAndExitIfFailed(option, Program.configuration);

            // Lines read before a failure are still printed, followed by the failing result.
            var (result, lines) = ReadFilters(deviceData, isNodeName);
            lines.ForEach(line => Program.logger.WriteLine(line));
            if (result != CallbackResult.Success)
            {
                Program.logger.WriteLine("Result: " + result.GetDeclaredName());
                return ExitCode.ToExitCode(result);
            }

            Program.logger.WriteLine("Result: Done");
            return ExitCode.Success;
        }

        /// <summary>
        /// Reads the device's PJL and PCL filters: the header and data lines of each reply, and
        /// the result of the first request that fails (Success when none does).
        /// </summary>
        static (CallbackResult result, List<string> lines) ReadFilters(DeviceData deviceData, bool isNodeName)
        {
            var lines = new List<string>();
            var snmpConfig = Program.configuration.SectionSnmp.ConvertToSnmpConfig();
            foreach (var filterType in FilterTypes)
            {
                // For PJL the request is: begin_header{data=PJL,name="",command=read}end_header.
                byte[] request = Encoding.ASCII.GetBytes("begin_header{data=" + filterType + ",name=\"\",command=read}end_header");
                var (result, response) = new Umbrella.PF.BusinessLogic.Send.Send().ReadPjl(deviceData, request, snmpConfig, 3, 3, isNodeName, true).Result;
                if (result != CallbackResult.Success)
                {
                    return (result, lines);
                }

                // A null response is read as "", which fails the format check and gives
                // FileUnknownFormat.
                var match = ParsePjlfData.ValidatePjlFormat(Encoding.ASCII.GetString(response ?? Array.Empty<byte>()));
                if (!match.Success)
                {
                    return (CallbackResult.FileUnknownFormat, lines);
                }

                lines.Add(filterType + " filter: " + match.Groups["header"].Value);
                // The body is optional. An empty one adds no line, so a reply may give only its
                // header line.
                if (match.Groups["body"].Success && match.Groups["body"].Value.Length > 0)
                {
                    lines.Add(match.Groups["body"].Value);
                }
            }

            // Success only when every filter type was read and parsed.
            return (CallbackResult.Success, lines);
        }

        /// <summary>
        /// Reads the filters of every device of the profile (no column is required beyond the
        /// device): one result row each, whose detail holds the filter lines.
        /// </summary>
        static int MlistFilter(ListFilterCommandOptions option)
        {
            Program.ExitIfInvalidOption(option);

            MlistActiveFuncProfileManager profileManager;
            try
            {
                profileManager = new MlistActiveFuncProfileManager(option.ProfileFilePath, option.ProfilePassword, CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter));
            }
            catch (Exception)
            {
                return ExitCode.ToExitCode(AppLayerResult.CsvParseError);
            }

            // No option is passed; this command needs no column beyond the device columns.
            var (valid, message) = profileManager.IsValidProfile(null);
            if (!valid)
            {
                Program.logger.WriteLine(message);
                return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
            }

            var (profiles, error) = profileManager.CreateProfiles();
            if (profiles == null)
            {
                Program.logger.WriteLine(error);
                return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
            }

            bool hasError;
            // The result file is prepared before any device is read, and its failure maps to
            // InvalidArgs.
            using (var manager = new MlistFilterManager())
            {
                var (prepared, messages) = manager.PrepareResultFile(option, profileManager.GetProfileHeaders());
                if (!prepared)
                {
                    messages.ForEach(m => Program.logger.WriteLine(m));
                    return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
                }

                // The direct cast throws if the manager built rows of another type.
                manager.Execute(profiles.Select(p => (MlistActiveFuncProfile)p).ToList());
                hasError = manager.HasError;
            }

            Program.logger.WriteLine("Result: " + (hasError ? "Error" : "Done"));
            return ExitCode.ToExitCode(hasError ? AppLayerResult.MapplyCompletedWithExceptions : AppLayerResult.Success);
        }

        class MlistFilterManager : McommonManager
        {
            protected override bool IsSpecifiedOutputDir(IMultiCommonOption opt)
            {
                return false;
            }

            internal void Execute(List<MlistActiveFuncProfile> profiles)
            {
                var pairs = new List<(MlistActiveFuncProfile profile, DeviceData device, bool useNodeName)>();
                profiles.ForEach(profile =>
                {
                    // Rows whose device is not found are left out and get no result.
                    var (found, (device, useNodeName)) = SearchDevice(profile, Program.configuration);
                    if (found)
                    {
                        pairs.Add((profile, device, useNodeName));
                    }
                });
                // Checked before any device is read, so duplicate devices stop the run with
                // nothing read.
                ExitIfDuplicateDevices(pairs.Select(p => p.device).ToList());

                // Devices are read one after another, each with its own PJL then PCL requests.
                pairs.ForEach(pair =>
                {
                    var (result, lines) = ReadFilters(pair.device, pair.useNodeName);
                    // The profile keeps this detail on success (CallbackResult.Result).
                    pair.profile.ResultObject.ResultDetail = string.Join(" ", lines);
                    OnNotify(pair.profile, result == CallbackResult.Success ? CallbackResult.Result : result);
                });
            }
        }
    }
}

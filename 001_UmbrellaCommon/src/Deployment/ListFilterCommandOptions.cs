/*
 * Declares the listfilter verb with only the inherited device and multi-device options.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("listfilter", HelpText = "Lists the filters of the specified devices.")]
    public class ListFilterCommandOptions : DeviceIdentificationAndMultiCommonOptions
    {
    }
}

/*
 * Declares the retrieve verb on DeploySubOptions, adding an output path and a switch that removes
 * device specific settings.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("retrieve", HelpText = "Retrieves the settings of the specified device.")]
    public class RetrieveCommandOptions : DeploySubOptions
    {
        [Option('o', "output", HelpText = "Specifies the path to the setting file retrieved from the device.")]
        public string? OutputFilePath { get; set; }

        /// <summary>
        /// This is a switch: present means true, and absent leaves it false.
        /// </summary>
        [Option("removedevicespecificsettings",  HelpText = "Removes device specific settings with Retrieve command.")]
        public bool RemoveDeviceSpecificSettings { get; set; }
    }
}

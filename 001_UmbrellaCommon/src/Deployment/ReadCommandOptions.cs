/*
 * Declares the read verb, which sends a file and saves the response. It adds an output path and
 * deploy key values to what DeviceIdentificationAndFileOption provides.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("read", HelpText = "Sends a confirmation request to the device and then saves the response.")]
    public class ReadCommandOptions : DeviceIdentificationAndFileOption, IDeployKeyOption
    {
        /// <summary>
        /// The override exists to attach the --file option to the inherited virtual property.
        /// </summary>
        [Option("file", HelpText = "Specifies the path to the file to be sent to the device.")]
        public override string? FilePath { get; set; }

        [Option('o', "output", HelpText = "Specifies the path to the retrieved data location.")]
        public string? OutputFilePath { get; set; }

        public string? DkeyPassword { get; set; }

        public string? DkeyFilePath { get; set; }
    }
}

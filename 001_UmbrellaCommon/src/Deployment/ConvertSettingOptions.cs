/*
 * Declares the convertsetting verb with source, destination, revision and password arguments. It
 * implements INeedEulaAgreed but takes none of the shared device or profile options.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("convertsetting", HelpText =
        "If you fail to apply the configuration file, the firmware version of the printer and the version of the setting file may not be compatible. "
        + "In that case, you can use this command to convert the setting file to the new version.")]
    public class ConvertSettingOptions : INeedEulaAgreed
    {
        [Option("source", HelpText = "Specifies path to the source file.")]
        public string? Source { get; set; }

        [Option("destination", HelpText = "Specifies path to a destination file.")]
        public string? Destination { get; set; }

        /// <summary>
        /// This is a value type, so when --revision is omitted the parser leaves it at 0 rather
        /// than null.
        /// </summary>
        [Option("revision", HelpText = "Specifies revision number of a destination file.")]
        public int Revision { get; set; }

        [Option("password", HelpText = "Specifies the password for an encrypted file.")]
        public string? Password { get; set; }
    }
}

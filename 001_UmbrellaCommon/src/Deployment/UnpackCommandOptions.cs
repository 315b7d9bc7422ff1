/*
 * Declares the unpack verb: the package file to read, the directory to extract into and an
 * optional password for encrypted packages, plus what LogOption supplies.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("unpack", HelpText = "Unpacks the packaged settings file to the specified target directory.")]
    public class UnpackCommandOptions : LogOption, IPasswordOption
    {
        [Option("file", HelpText = "Specifies the path to the settings package file.")]
        public string? FilePath { get; set; }

        [Option("unpackdir", HelpText = "Specifies the path to extract the package contents to.")]
        public string? UnpackTargetDir { get; set; }

        [Option("password", HelpText = "Specifies the password for an encrypted file.")]
        public string? Password { get; set; }
    }
}

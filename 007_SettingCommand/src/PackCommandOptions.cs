namespace SettingCommand
{
    using System.Collections.Generic;

    using CommandLine;

    /// <summary>
    /// Represent command line argumenet of deploy setting package subcommand.
    /// </summary>
    [Verb("pack", HelpText = "Packs specified files into a single packaged settings file.")]
    public class PackCommandOptions : LogOption, IPasswordOption
    {
        /// <summary>
        /// Gets or sets package target file path.
        /// </summary>
        [Option('o', "output", HelpText = "Specifies the path to the output package file. The extension will be automatically changed to .dpk (or .edpk for encrypted file).")]
        public string OutputFilePath { get; set; }

        /// <summary>
        /// Gets or sets package target file path.
        /// </summary>
        [Option("packfiles", HelpText = "Specifies the list of files you want to put in the package (separated with spaces).")]
        public IEnumerable<string> PackTargetFilePath { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        [Option("password", HelpText = "Specifies the password for an encrypted file.")]
        public string Password { get; set; }
    }
}

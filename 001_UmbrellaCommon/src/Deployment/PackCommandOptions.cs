/*
 * Declares the pack verb: the output path, the files to pack and an optional password, plus what
 * LogOption supplies.
 */
using CommandLine;
using System.Collections.Generic;

namespace Umbrella.Common.Deployment
{
    [Verb("pack", HelpText = "Packs specified files into a single packaged settings file.")]
    public class PackCommandOptions : LogOption, IPasswordOption
    {
        /// <summary>
        /// This class only stores the path; the .dpk or .edpk extension described in the help text
        /// is not applied here.
        /// </summary>
        [Option('o', "output", HelpText = "Specifies the path to the output package file. The extension will be automatically changed to .dpk (or .edpk for encrypted file).")]
        public string? OutputFilePath { get; set; }

        /// <summary>
        /// This is a sequence, so several space-separated paths can follow one --packfiles.
        /// </summary>
        [Option("packfiles", HelpText = "Specifies the list of files you want to put in the package (separated with spaces).")]
        public IEnumerable<string>? PackTargetFilePath { get; set; }

        [Option("password", HelpText = "Specifies the password for an encrypted file.")]
        public string? Password { get; set; }
    }
}

namespace SettingCommand
{
    using CommandLine;

    /// <summary>
    /// Represents command line arguments of mergeschema subcommand.
    /// </summary>
    [Verb("mergeschema", HelpText = "(only for internal use)")]
    public class MergeSchemaOptions : INeedEulaAgreed
    {
        /// <summary>
        /// Gets or sets path of the main schema file.
        /// </summary>
        [Option("mainschema", HelpText = "Specifies path to the main schema file.")]
        public string MainSchemaPath { get; set; }

        /// <summary>
        /// Gets or sets path of the sub schema files.
        /// </summary>
        [Option("subschema", HelpText = "Specifies path to the sub schema files (separated with spaces).")]
        public string SubSchemaPath { get; set; }

        /// <summary>
        /// Gets or sets path of the output file.
        /// </summary>
        [Option('o', "output", HelpText = "Specifies path to the output file.")]
        public string OutputFilePath { get; set; }
    }
}

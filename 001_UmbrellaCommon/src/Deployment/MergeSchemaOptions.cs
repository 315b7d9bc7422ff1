/*
 * Declares the mergeschema verb with a main schema path, sub schema paths and an output path.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("mergeschema", HelpText = "(only for internal use)")]
    public class MergeSchemaOptions : INeedEulaAgreed
    {
        [Option("mainschema", HelpText = "Specifies path to the main schema file.")]
        public string? MainSchemaPath { get; set; }

        /// <summary>
        /// This is a single string, not a sequence, so several paths must arrive as one quoted
        /// argument.
        /// </summary>
        [Option("subschema", HelpText = "Specifies path to the sub schema files (separated with spaces).")]
        public string? SubSchemaPath { get; set; }

        [Option('o', "output", HelpText = "Specifies path to the output file.")]
        public string? OutputFilePath { get; set; }
    }
}

/*
 * Adds a --result file path option, in the same ProfileSpecify set as the inherited options.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    public interface IMultiCommonOption : IMultiCommonOptionExceptResultFilePath
    {
        [Option("result", HelpText = "Specifies the path to result file.", SetName = "ProfileSpecify")]
        string ResultFilePath { get; set; }
    }
}

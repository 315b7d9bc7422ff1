/*
 * Adds the result file path, in the ProfileSpecify set, to the profile options.
 */
namespace SettingCommand
{
    using CommandLine;

    public interface IMultiCommonOption : IMultiCommonOptionExceptResultFilePath
    {
        [Option("result", HelpText = "Specifies the path to result file.", SetName = "ProfileSpecify")]
        string ResultFilePath { get; set; }
    }
}

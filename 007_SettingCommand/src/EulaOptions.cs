/*
 * Defines the eula verb, whose agree flag accepts the license agreement automatically.
 */
namespace SettingCommand
{
    using CommandLine;

    [Verb("eula", HelpText = "End-user License Agreement")]
    public class EulaOptions
    {
        [Option("agree", HelpText = "Accepts the End-user License Agreement automatically.")]
        public bool Agree { get; set; }
    }
}

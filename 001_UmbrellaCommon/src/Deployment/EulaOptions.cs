/*
 * Declares the eula verb, where --agree is a switch that defaults to false. The class declares
 * --log itself to satisfy ILogOption instead of deriving from LogOption.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("eula", HelpText = "End-user License Agreement")]
    public class EulaOptions : ILogOption
    {
        [Option("agree", HelpText = "Accepts the End-user License Agreement automatically.")]
        public bool Agree { get; set; }

        [Option("log", HelpText = "Specifies the path to an output log file.")]
        public string? LogPath { get; set; }
    }
}

/*
 * Turns the process command-line arguments into known operation values. Each argument is matched
 * case-insensitively against the string form of every enum member, and anything that matches none
 * is dropped; duplicates are kept in order.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Deployment;

namespace MassDeploymentTool.Models
{
    public static class CommandLineInterface
    {
        public static IEnumerable<CommandLineOperationType> Get()
            => ParseArgs(System.Environment.GetCommandLineArgs());

        private static IEnumerable<CommandLineOperationType> ParseArgs(string[] commandLineArgs)
            => commandLineArgs?.Select(arg => Parse(arg)).Where(v => v.HasValue).Select(v => v.Value) ?? System.Linq.Enumerable.Empty<CommandLineOperationType>();

        private static CommandLineOperationType? Parse(string arg)
            => typeof(CommandLineOperationType).GetEnumValues().OfType<CommandLineOperationType>()
                .Select(v => (CommandLineOperationType?)v)
                .FirstOrDefault(v => v.Value.GetString().ToUpperInvariant() == arg.ToUpperInvariant());
    }
}

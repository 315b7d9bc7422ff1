/*
 * Converts the process arguments into CommandLineOperationType values. Each argument is compared,
 * ignoring case, with the string form of every enum value, and arguments that match nothing are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UmbrellaUIModules.Models;

namespace SettingFileEditor.Models
{
    public static class CommandLineInterface
    {
        public static IEnumerable<CommandLineOperationType> Get()
        {
            return ParseArgs(Environment.GetCommandLineArgs());
        }

        private static IEnumerable<CommandLineOperationType> ParseArgs(string[] commandLineArgs)
        {
            // A null argument array yields an empty sequence instead of null.
            return commandLineArgs?.Select(arg => Parse(arg)).Where(v => v != null).Select(v => v.Value) ?? Array.Empty<CommandLineOperationType>();
        }

        /// <summary>
        /// Returns the first enum value whose string form matches the argument, or null if none
        /// does.
        /// </summary>
        private static CommandLineOperationType? Parse(string arg) =>
            Enum.GetValues(typeof(CommandLineOperationType)).OfType<CommandLineOperationType>()
                .Where(v => v.GetString().ToUpperInvariant() == arg.ToUpperInvariant())
                .Select(v => (CommandLineOperationType?)v).FirstOrDefault();
    }
}

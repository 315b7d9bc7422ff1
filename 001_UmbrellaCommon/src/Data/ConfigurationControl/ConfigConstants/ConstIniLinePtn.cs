namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Constants for parsing INI file lines.
    /// These constants define various regex patterns for identifying different parts of an INI file.
    /// </summary>
    public static class ConstIniLinePtn
    {
        /// <summary>
        /// Pattern for identifying INI Section line
        /// </summary>
        public const string PtnSection = @"^[ \t]*\[.+\]";

        /// <summary>
        /// Pattern for identifying INI Sub-Section line
        /// </summary>
        public const string PtnSubSection = @"^[ \t]*<.+>.*";

        /// <summary>
        /// Pattern for identifying INI blank line
        /// </summary>
        public const string PtnBlankLine = @"^[ \t]*$";

        /// <summary>
        /// Pattern for identifying INI comment line
        /// </summary>
        public const string PtnComment = @"^[ \t]*[;#]";
    }
}

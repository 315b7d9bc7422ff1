/*
 * Declares the profile path, profile password and CSV delimiter options, plus an IsValid check
 * that returns a success flag, a message and an AppLayerResult code. All three options use SetName
 * ProfileSpecify, which the CommandLine library uses to keep them apart from options in other
 * sets.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    public interface IMultiCommonOptionExceptResultFilePath
    {
        #region Command line options
        [Option("profile", HelpText = "Specifies the path to the deployment profile.", SetName = "ProfileSpecify")]
        string ProfileFilePath { get; set; }

        [Option("profilepassword", HelpText = "Specifies the password to the encrypted deployment profile.", SetName = "ProfileSpecify")]
        string ProfilePassword { get; set; }

        [Option("csvdelim", HelpText = "Specifies the delimiter of any csv files.", SetName = "ProfileSpecify")]
        string CsvDelimiter { get; set; }

        #endregion

        /// <summary>
        /// Verifies arguments and options are all valid.
        /// </summary>
        (bool result, string message, AppLayerResult appLayerResult) IsValid();
    }
}

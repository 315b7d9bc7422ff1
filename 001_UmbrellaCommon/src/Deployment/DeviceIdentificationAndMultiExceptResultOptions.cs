/*
 * Validates the profile file and CSV delimiter shared by multi-device commands, without requiring
 * a result file. The instance IsValid passes its own properties to a static checker that
 * MultiCommonOption also calls, so both option hierarchies apply the same rules in the same order.
 */
using System.IO;

namespace Umbrella.Common.Deployment
{
    /// <summary>
    /// Common interface options except MultiCommonOptions Interface.
    /// It's unbelievable to specify ResultFilePath and manage results as one file, especially for settings lock and unlock commands. 
    /// </summary>
    public abstract class DeviceIdentificationAndMultiExceptResultOptions : DeviceIdentificationOption, IMultiCommonOptionExceptResultFilePath
    {
        public string? ProfileFilePath { get; set; }

        public string? ProfilePassword { get; set; }

        public string? CsvDelimiter { get; set; }

        /// <summary>
        /// True for any non-empty path; unlike IsValid, it does not check that the file exists or
        /// what its extension is.
        /// </summary>
        public bool IsSpecifyingProfile() => (ProfileFilePath?.Length ?? 0) > 0;


        /// <summary>
        /// Virtual so that subclasses can run their own checks first, as
        /// DeviceIdentificationAndMultiCommonOptions does for the result file.
        /// </summary>
        public virtual (bool result, string? message, AppLayerResult appLayerResult) IsValid()
        {
            var ret = IsValid(ProfileFilePath, CsvDelimiter);

            return ret;
        }

        /// <summary>
        /// Returns the first failure in this order: missing path, file not found, wrong extension,
        /// invalid delimiter. On success the message is null.
        /// </summary>
        internal static (bool result, string? message, AppLayerResult appLayerResult) IsValid(string? profileFilePath, string? csvDelimiter)
        {
            // file arguments check

            // mandatory
            if (string.IsNullOrEmpty(profileFilePath))
            {
                return (false, "You must specify a profile file by --profile.", AppLayerResult.InvalidParameter);
            }

            // existing confirmation
            if (File.Exists(profileFilePath) == false)
            {
                return (false, "The file you specified for --profile does not exist.", AppLayerResult.InvalidParameter);
            }

            // The comparison ignores case, so data.Csv and DATA.ZIP pass, while data.txt or a name
            // with no extension fails.
            if (Path.GetExtension(profileFilePath).ToUpperInvariant() != ".CSV"
                && Path.GetExtension(profileFilePath).ToUpperInvariant() != ".ZIP")
            {
                return (false, "Specify the file whose extension is .csv or .zip for --profile.", AppLayerResult.InvalidParameter);
            }

            // validity of delimiter
            if (csvDelimiter != null
                && CsvDelims.IsValidCsvDelimiter(csvDelimiter) == false)
            {
                return (false, "The delimiter you specified for --csvdelim is not valid.", AppLayerResult.InvalidDelimiter);
            }

            return (true, null, AppLayerResult.Success);
        }
    }
}

/*
 * Holds the profile, profile password and CSV delimiter options and validates them.
 * MultiCommonOption also calls the static IsValid, so both paths run the same checks in the same
 * order.
 */
namespace SettingCommand
{
    using System;
    using System.IO;
    using Umbrella.PF.Util.Deploy;

    public abstract class DeviceIdentificationAndMultiExceptResultOptions : DeviceIdentificationOption, IMultiCommonOptionExceptResultFilePath
    {
        public string ProfileFilePath { get; set; }

        public string ProfilePassword { get; set; }

        public string CsvDelimiter { get; set; }

        /// <summary>
        /// A null or empty path gives false, because a null length never compares greater than
        /// zero.
        /// </summary>
        public bool IsSpecifyingProfile()
        {
            return this.ProfileFilePath?.Length > 0;
        }

        public virtual (bool isValid, string message, AppLayerResult description) IsValid()
        {
            return DeviceIdentificationAndMultiExceptResultOptions.IsValid(this.ProfileFilePath, this.CsvDelimiter);
        }

        /// <summary>
        /// Returns the first failing check as a tuple. The checks run in this order: path given,
        /// file exists, extension, then delimiter.
        /// </summary>
        internal static (bool isValid, string message, AppLayerResult description) IsValid(string profileFilePath, string csvDelimiter)
        {
            if (string.IsNullOrEmpty(profileFilePath))
            {
                return (false, "You must specify a profile file by --profile.", AppLayerResult.InvalidParameter);
            }

            if (!File.Exists(profileFilePath))
            {
                return (false, "The file you specified for --profile does not exist.", AppLayerResult.InvalidProfile);
            }

            // Upper-casing makes the test case-insensitive, so data.Csv and DATA.zip both pass. A
            // file without an extension yields an empty string and fails.
            var ext = Path.GetExtension(profileFilePath).ToUpperInvariant();
            if (ext != ".CSV" && ext != ".ZIP")
            {
                return (false, "Specify the file whose extension is .csv or .zip for --profile.", AppLayerResult.InvalidParameter);
            }

            // A null delimiter skips this check, but an empty string is still passed to the
            // validator.
            if (csvDelimiter != null && !CsvDelims.IsValidCsvDelimiter(csvDelimiter))
            {
                return (false, "The delimiter you specified for --csvdelim is not valid.", AppLayerResult.InvalidDelimiter);
            }

            return (true, null, AppLayerResult.Success);
        }
    }
}

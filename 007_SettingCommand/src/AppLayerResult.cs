/*
 * Defines the application-level result codes paired with validation results. Zero means success
 * and each failure code falls between 70001 and 70016.
 */
namespace SettingCommand
{
    public enum AppLayerResult : int
    {
        /// <summary>
        /// Zero is the only success value. The IsValid methods pair it with a true flag and a null
        /// message.
        /// </summary>
        Success = 0,

        EulaAgreeRequired = 70001,

        FailedToConvertSettingFile = 70002,

        FailedToCreatePackage = 70003,

        FailedToExtractPackage = 70004,

        FailedToMergeSchemaFiles = 70005,

        FailedToParseSchemaFile = 70006,

        FailedToReadNetworkSettingFile = 70007,

        ForbiddenBySettingsFile = 70008,

        InvalidParameter = 70009,

        FailedPartially = 70010,

        InvalidProfile = 70011,

        InvalidDelimiter = 70012,

        InvalidPasswordLength = 70013,

        InvalidPasswordWeak = 70014,

        FailedToDecryptDkeyFile = 70015,

        FailedToDecryptProfile = 70016,
    }
}

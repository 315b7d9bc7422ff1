/*
 * Lists the result codes of deployment operations: Success is 0, and each distinct failure has a
 * code from 70001 to 70019. Many members after the first block are aliases that reuse an earlier
 * value, so several names compare equal. Because of that, turning a value back into text, as
 * ToString or Enum.GetName do, may return any of the names that share it. A switch also cannot
 * list two aliases of one value as separate cases.
 */
namespace Umbrella.Common.Deployment
{
    public enum AppLayerResult
    {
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
        InvalidPasswordProhibited = 70017,
        // used by 002 (Mcommon: the same device twice in a profile)
        PF_DEVICE_DUPLICATED = 70018,

        // The names 007 (SettingCommand) returns, joined to the codes above that mean the same.
        Ok = Success,
        /// <summary>
        /// Ok and OK differ only by case and both equal Success, so a case-insensitive Enum.Parse
        /// of either text yields 0.
        /// </summary>
        OK = Success,
        InvalidArgs = InvalidParameter,
        ParameterError = InvalidParameter,
        INVALID_PARAMETERS = InvalidParameter,
        ApiExecutionError_InvalidArgument = InvalidParameter,
        InvalidOptionException = InvalidParameter,
        ErrorInvalidOption = InvalidParameter,
        FailedOptionValue = InvalidParameter,
        DeviceSpecificFileError = InvalidParameter,
        FailedToWriteFile = InvalidParameter,
        CsvNoMatchKey = InvalidProfile,
        CsvParseError = InvalidProfile,
        InvalidProfileFile = InvalidProfile,
        FailedToCreateProfiles = InvalidProfile,
        ErrorDpkNotFound = InvalidProfile,
        FileFormatError_DeployProfile = InvalidProfile,
        ProfileParseFailedException = InvalidProfile,
        MapplyCompletedWithExceptions = FailedPartially,
        IncompleteProcess = FailedPartially,
        ProcessingError = FailedPartially,
        ErrorFailed = FailedPartially,
        ExitWithError = FailedPartially,
        FailedToExecuteInternalApp = FailedPartially,
        NoEulaAgreement = EulaAgreeRequired,
        FailedToConvertSetting = FailedToConvertSettingFile,
        FailedToOutputPackage = FailedToCreatePackage,
        MergeSchemaFailed = FailedToMergeSchemaFiles,
        InvalidSchema = FailedToParseSchemaFile,
        InvalidNewPasswordLength = InvalidPasswordLength,
        DetectedWeakPassword = InvalidPasswordWeak,
        DetectedDeprecatedPassword = InvalidPasswordProhibited,
        DecryptProfileFileError = FailedToDecryptProfile,
        ErrorDpkDecrypt = FailedToDecryptProfile,
        /// <summary>
        /// NotSupported needs its explicit value. Left implicit, it would follow ErrorDpkDecrypt,
        /// whose value is 70016, and become 70017, equal to InvalidPasswordProhibited.
        /// </summary>
        NotSupported = 70019,
    }

}

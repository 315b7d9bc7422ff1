/*
 * A single integer result-code set that the program's modules report, starting from Success at 0.
 * An outcome declared once under one name gets more names through alias members set equal to it,
 * so an alias compares equal to the member it names and cannot be told apart from it. Later
 * results sit in runs that start at explicit values such as 200, 300, 400, 600, 700, 800, 1500,
 * 1600 and 3800, and count up by one per member. Because default(CallbackResult) is 0, an unset
 * value reads as Success. The integer each member stores or sends depends on where it sits inside
 * its run.
 */
namespace Umbrella.Common.Data.Result
{
    /// <summary>
    /// コールバック結果の列挙型
    /// </summary>
    public enum CallbackResult
    {
        /// <summary>成功</summary>
        Success,
        /// <summary>開始</summary>
        Start,
        /// <summary>待機中</summary>
        Waiting,
        /// <summary>キャンセルを行った</summary>
        Cancelled,
        /// <summary>機能OFF</summary>
        FunctionOff,
        /// <summary>機器パスワードが正しく無い</summary>
        PasswordIncorrect,
        /// <summary>シリアル番号が異なる</summary>
        SerialNumberMismatch,
        /// <summary>機器がビジー</summary>
        DeviceIsBusy,
        /// <summary>機能がサポートされていない</summary>
        NotSupported,
        /// <summary>機器認証ロック中</summary>
        AdminAccountLocked,
        /// <summary>ファイル書込エラー</summary>
        FileWriteError,
        /// <summary>ファイルが見つからない</summary>
        FileNotFound,
        /// <summary>権限不足</summary>
        PermissionError,
        /// <summary>SNMPエラー</summary>
        SnmpError,
        /// <summary>サーバー接続エラー</summary>
        ServerConnectionError,

        /// <summary>接続エラー</summary>
        ConnectionError,

        /// <summary>SnmpV3Securityエラー</summary>
        SnmpV3SecurityError = 55,

        /// <summary>新しいファームウェアが公開されている</summary>
        NewFirmwareUpdateAvailable = 16,
        /// <summary>ファームウェアは最新</summary>
        FirmwareIsUpToDate,
        /// <summary>ファームウェアのアップデートが無効</summary>
        FirmwareUpdateIsDisabled,
        /// <summary>シリアル番号がデフォルトの機器</summary>
        DefaultSerialNumberError,
        /// <summary>認証されていないアクセスエラー</summary>
        LsUnauthorizedAccessError,
        /// <summary>セッションタイムアウト</summary>
        LsSessionTimeout,
        /// <summary>無効なソリューションライセンスエラー</summary>
        LsLicenseError,
        /// <summary>ソリューションアクティベート済み</summary>
        LsAlreadyActivated,
        /// <summary>部分完了</summary>
        LsPartiallyComplete = 67,
        /// <summary>サポート外ソリューション</summary>
        LsSolutionNotSupported,
        /// <summary>サポート外ソリューション(アクティベート済み)</summary>
        LsSolutionNotSupportedAlreadyActivated,
        /// <summary>無効なプロバイダーIDエラー</summary>
        InvalidSolutionProviderIdError = 24,
        /// <summary>ファイルの有効期限切れ</summary>
        FileExpiredError,
        /// <summary>ファイルフォーマットが無効</summary>
        InvalidFileError,
        /// <summary>書き込みロック中</summary>
        WriteLockError,
        /// <summary>書き込みロックのパスワードが不一致</summary>
        WriteLockPasswordError,
        /// <summary>デプロイ設定の読み込みに失敗</summary>
        InvalidDeploySettingFile,
        /// <summary>PJLへの変換に失敗</summary>
        CannotConvertToPjl,
        /// <summary>設定ファイルへの変換に失敗</summary>
        CannotConvertToSettingFile,
        /// <summary>デプロイ結果が不一致</summary>
        DeployResultsMismatch,
        /// <summary>デプロイにファームウェアの更新が必要</summary>
        DeployFirmwareUpdateRequired,
        /// <summary>デプロイに新しいバージョンのスキーマが必要</summary>
        DeployNewVersionSchemaRequired,
        /// <summary>機器内部でエラーが発生している状態です</summary>
        DeviceInternalError,

        /// <summary>リカバリー変更済み</summary>
        RecoveryModified = 64,
        /// <summary>リカバリー差分なし</summary>
        RecoveryNoChange = 65,
        /// <summary>リカバリー機能の変更に失敗</summary>
        RecoveryFailToModify = 66,

        /// <summary>自動処理インポート、エクスポートのzipファイルパスが存在しない</summary>
        DiscoveryAutomationZipFileNotExist = 36,
        /// <summary>自動処理インポート、エクスポートのプロファイルが存在しない</summary>
        DiscoveryAutomationProfileNotExist = 37,
        /// <summary>自動処理インポート、プロファイルのインポートが失敗</summary>
        DiscoveryAutomationFailedToImportProfile = 38,
        /// <summary>
        /// These members carry explicit values from 39 to 50, one more per line, which continue the
        /// DiscoveryAutomation run at 36 to 38. Writing each number out keeps the values fixed,
        /// although the block sits between members with unrelated values such as 66 and 54.
        /// </summary>
        ExportFailedToSaveZipFile = 39,
        ExportInvalidZipFilePath = 40,
        ExportApplicationDataPathNotExist = 41,
        ImportExportPermissionError = 42,
        ImportApplicationDataZipFileNotExist = 43,
        ImportInvalidApplicationDataPath = 44,
        ImportFailedToRemoveOldBackupDataFolder = 45,
        ImportSameNameToBackupDataFolderFileExist = 46,
        ImportFailedToBackupDataFolder = 47,
        ImportApplicationDataFailedToExtract = 48,
        ImportApplicationDataCannotDeleteBackup = 49,
        ImportApplicationDataRecoveryFailed = 50,

        /// <summary>パスワードは既に変更済み</summary>
        PasswordAlreadyChanged = 54,

        /// <summary>初期パスワードエラー</summary>
        InitialPasswordError = 71,

        /// <summary>
        /// Values 51 to 53 are written out because the member above, InitialPasswordError, is 71.
        /// Left implicit, CommunicationTypeUnknown would be 72 and the next two would be 73 and 74.
        /// </summary>
        CommunicationTypeUnknown = 51,
        InternalError = 52,
        IniFileError = 53,
        /// <summary>登録済み</summary>
        Registered = 56,
        /// <summary>初期化中</summary>
        Initializing = 57,
        /// <summary>未登録</summary>
        Unregistered = 58,
        /// <summary>機器時刻合わせ失敗</summary>
        ClockError = 59,

        /// <summary>ピンコードが無効</summary>
        InvalidPinCode = 60,

        /// <summary>DNSエラー</summary>
        DnsError = 61,

        /// <summary>プロキシの設定が誤っている場合</summary>
        InvalidProxySettings = 62,

        /// <summary>オンラインサービスに接続できない</summary>
        UnableToConnectBrotherOnline = 63,

        /// <summary>
        /// The certificate management results and AppVersionOutdated take 100 to 105, clear of the
        /// 0 to 71 range used above.
        /// </summary>
        ManageCertificateComplete = 100,
        ManageCertificateAttention = 101,
        ManageCertificateNoRequiredCertificate = 102,
        ManageCertificateSummaryError = 103,
        ManageCertificateSummaryAttention = 104,
        AppVersionOutdated = 105,

        // used by 002 (web API, certificates, send)
        AccessDenied = 200,
        /// <summary>
        /// From AccessDenied at 200, each member is one more than the line before, so
        /// AccessViolation is 201 and UserAbort is 255. Inserting or removing a member here
        /// renumbers every later member of this run and changes any integer already stored or sent
        /// for them.
        /// </summary>
        AccessViolation,
        BadHttpResponse,
        Busy,
        CertMaxOver,
        CertOtherError,
        CertSizeError,
        ConnectionFailed,
        DataFileFull,
        DataFileInvalidHeader,
        DataFileInvalidLength,
        DataFileTooManyFiles,
        DataNotSupport,
        DeviceBusy,
        DeviceIdMismatch,
        DeviceSystemError,
        ErrorOccured,
        ErrorUnknown,
        /// <summary>
        /// Failure is 218, and Fail, Faile, Failed and FIRMUPDATE_GENERIC_ERROR below are all set
        /// equal to it.
        /// </summary>
        Failure,
        FileError,
        FileUnauthorizedAccessException,
        FileUnknownFormat,
        FlashMemoryCapacityNotEnough,
        GeneralExcluded,
        IllegalFormatError,
        IncorrentPassword,
        InitPasswordError,
        InsufficientMemory,
        InvalidFlashMemory,
        InvalidParam,
        InvalidPassword,
        InvalidResponse,
        JsonParseError,
        KeyCertMatchingError,
        Locked,
        NoResponse,
        /// <summary>
        /// NotFound (236) and NotFoundError (237) are separate values: DeviceNotFound below aliases
        /// NotFound, while Fail_CertificateNotFound aliases NotFoundError.
        /// </summary>
        NotFound,
        NotFoundError,
        OperationNotPermitted,
        OtherError,
        OutputBufferFull,
        PartialDeviceReport,
        PasswordLock,
        PasswordNotMatched,
        PjlfNotFound,
        PrivateKeyNotFoundError,
        Running,
        Snmpv3Error,
        /// <summary>
        /// Snmpv3SecurityError is 248 and differs only in letter case from SnmpV3SecurityError,
        /// which is 55. C# names are case sensitive, so these are two results that compare unequal.
        /// </summary>
        Snmpv3SecurityError,
        StorageSpaceFull,
        Unknown,
        UnknownResultCode,
        UnsupportedDevice,
        UnsupportedParameter,
        UnsupportedSpecParameter,
        UserAbort,

        // used by 002 (SNMP, device search): the names its callers use for the results above
        Ok = Success,
        /// <summary>
        /// Each alias here is the same constant as the member it names, so UserCanceled ==
        /// Cancelled (3) is true. A switch cannot list both as case labels, because duplicate case
        /// values do not compile, and ToString on a shared value returns one of its names with no
        /// promise which.
        /// </summary>
        UserCanceled = Cancelled,
        AccountLock = AdminAccountLocked,
        /// <summary>
        /// ApiSnmpError, SnmpNg and SnmpErrorNack are three names for SnmpError, 13, so the value
        /// alone does not show which name the reporter used.
        /// </summary>
        ApiSnmpError = SnmpError,
        SnmpNg = SnmpError,
        SnmpErrorNack = SnmpError,
        ApiSnmpv3SecurityError = SnmpV3SecurityError,
        /// <summary>
        /// DeviceConnectionError is ConnectionError, 15, not ConnectionFailed, which is 207.
        /// </summary>
        DeviceConnectionError = ConnectionError,
        DeviceUnsupported = NotSupported,
        SerialNumberMiss = SerialNumberMismatch,
        DeviceSnMissmatch = SerialNumberMismatch,
        // and the results it adds
        CustomUiWritePasswordIncorrect = 300,
        /// <summary>
        /// This run starts at CustomUiWritePasswordIncorrect = 300, so DeviceBusyCheckFailError is
        /// 301 and Port9100Disable ends it at 309.
        /// </summary>
        DeviceBusyCheckFailError,
        DeviceInformationMismatch,
        FileOpenErr,
        InvalidDevice,
        /// <summary>
        /// NG is 305, a result of its own and not an alias of Failure (218).
        /// </summary>
        NG,
        Proceeding,
        TargetNotFound,
        UnexpectedError,
        Port9100Disable,
        // used by 016 (mass deployment): the names its callers use for the results above
        FailToInvalidUserInfo = PasswordIncorrect,
        /// <summary>
        /// WriteFileFailed is FileWriteError, 10, while FileWriteFailed in the 800 run is a
        /// different value, 846.
        /// </summary>
        WriteFileFailed = FileWriteError,
        AlreadyActivatedError = LsAlreadyActivated,
        /// <summary>
        /// PartiallyCompleteError is LsPartiallyComplete, 67. PartiallyComplete in the 800 run is
        /// 877 and PartialSuccess is 628.
        /// </summary>
        PartiallyCompleteError = LsPartiallyComplete,
        SolutionNotSupportedError = LsSolutionNotSupported,
        SolutionNotSupportedOrAlreadyActivatedError = LsSolutionNotSupportedAlreadyActivated,
        // and the results it adds: done, with warnings or with the safety lock to heed
        Warning = 320,
        /// <summary>
        /// Warning = 320 starts the run, so SafetyLockWarning is 321.
        /// </summary>
        SafetyLockWarning,

        // used by 002 (mail, firmware check, Azure tasks)
        NeedToUpdate = 400,
        /// <summary>
        /// UpdatedAlready follows NeedToUpdate at 401, Processing is 402 and SmtpSendFail is 403.
        /// FIRMUPDATE_AVAILABLE and FIRMUPDATE_NOT_AVAILABLE alias 400 and 401.
        /// </summary>
        UpdatedAlready,
        Processing,
        SmtpSendFail,
        // used by 002 (device search over the network)
        NetworkConnectFailed,
        /// <summary>
        /// The network results carry no values of their own, so they continue the 400 run:
        /// NetworkConnectFailed is 404 and SystemError is 405.
        /// </summary>
        SystemError,
        // used by 002 (USB layer: firmware check, send, PML)
        ComlinkError = 700,
        /// <summary>
        /// From ComlinkError = 700, the results count on without gaps past the next comment lines:
        /// UsbWriteError is 709, AbortSetFailed is 710 and CrptErrChallenge is 711.
        /// </summary>
        UsbSendFail,
        CallerError,
        PrintMediaNotFound,
        PermissionErrorFileOpen,
        NotDeviceError,
        DeviceInformationGetNGNoDevice,
        FailedToJudgeFirmwareUpdateDisabled,
        FirmwareUpdateUsbPortAccessError,
        UsbWriteError,
        // used by 002 (firmware update setup over USB)
        AbortSetFailed,
        // used by 002 (CryptPJL: the device gave no challenge key)
        CrptErrChallenge,
        // the names 002's and 004's callers use for results above
        Error_InvalidParameter = InvalidParam, InvalidParameter = InvalidParam, PARAMETER_NOT_SET = InvalidParam,
        /// <summary>
        /// These aliases map upper-case and variant spellings onto existing members:
        /// FIRMUPDATE_AVAILABLE is NeedToUpdate (400) and FIRMUPDATE_GENERIC_ERROR is Failure
        /// (218).
        /// </summary>
        FIRMUPDATE_AVAILABLE = NeedToUpdate, FIRMUPDATE_GENERIC_ERROR = Failure,
        FIRMUPDATE_NOT_AVAILABLE = UpdatedAlready, FIRMUPDATE_UNEXPECTED_ERROR = UnexpectedError, Fail = Failure,
        /// <summary>
        /// Fail_Busy is DeviceBusy, 213, not DeviceIsBusy, 7, so a check against one of these does
        /// not match the other.
        /// </summary>
        Faile = Failure, Fail_Busy = DeviceBusy, Fail_CertificateNotFound = NotFoundError,
        /// <summary>
        /// INPROGRESS and InProgress both equal Proceeding, 306, and so compare equal to each
        /// other.
        /// </summary>
        Fail_PasswordInconsistency = PasswordNotMatched, INPROGRESS = Proceeding, InProgress = Proceeding,
        NoResponseError = NoResponse, NoSupport_OperationNotPermitted = OperationNotPermitted,
        /// <summary>
        /// PACKAGE_EXTRACTION_FAILED is the general FileError (219), not FailedToExtractZip (839)
        /// in the 800 run.
        /// </summary>
        PACKAGE_EXTRACTION_FAILED = FileError, UNSUPPORTED_MODEL = UnsupportedDevice,

        // the installer's (012) import results
        NoError = Success,
        /// <summary>
        /// The installer's results restart at an explicit 500 after the NoError alias, so
        /// ErrorImportProfile is 501 and ExistNoDistributionProfile is 502. Without the 500 they
        /// would count on from NoError's 0 and take Start's 1.
        /// </summary>
        ErrorNoImportZipFile = 500,
        ErrorImportProfile,
        ExistNoDistributionProfile,
            // used by 010 (the service): results it reports, then its other names for results above
        AlreadyExist = 600, BadParameter, CloudLink, ConnectMaxLessThan70, ConnectServerFail, Cyclic, DeleteFileIsNotDelete,
        DeletionOfFilesIneligibleExists, DeviceSettingsAreTheSame, DeviceSettingsFailed, DeviceSettingsSuccess, DirectoryWriteError,
        EmptyData, ErrorFailedToApply, ErrorLoginProfileNot, ErrorNotificationProfileNot, ErrorStaticGroupNot, Fail_FileAclNotAccept,
        Fail_FileDisabled, Ignored, InstantInitial, ManageCertificateCancel, NoMatchingData, NoProfileFoundInJson,
        NoResult, Normal0, NotSupportedModel, NumberOfConfigurationIssue, PartialSuccess, ReadFileFailed, RebootFailedWithSetting,
        ScenarioNotFound, ServiceIsNotRunningOnTheMachine, SomethingError, SpecifiedFileCannotBeRead, SpecifiedFileDoesNotExist,
        SpecifiedFileIsInvalid, StandardSettingIpV4Unsupported, StandardSettingIpV6Unsupported, SucceededFromCopyIdCardUnsupportedModel,
        SucceededFromDownloadUnsupportedModel, SucceededFromEraseUnsupportedModel, SucceededFromInstallUnsupportedModel,
        SuccessfulMasterUpdate, TaskFinished, TeeSecuredExternalApplication, TransferInProcessOtherUsers, UmbrellaAbort,
        /// <summary>
        /// WebBadRequest through WebVariantAlsoNegotiates are 648 to 659, positions in this run
        /// rather than HTTP status numbers.
        /// </summary>
        WebBadRequest, WebConflict, WebDestinationNotFound, WebFailedDependency, WebGone, WebNotExtended, WebPreconditionFailed,
        WebServerError, WebTemporaryRedirect, WebTooEarly, WebUnsupportedMediaType, WebVariantAlsoNegotiates,
        /// <summary>
        /// Succeeded and RESULT_SUCCESS are Success, 0, and Cancel, Canceled and
        /// ERR_OPERATION_IS_CANCELED are Cancelled, 3.
        /// </summary>
        Succeeded = Success, RESULT_SUCCESS = Success, Cancel = Cancelled, Canceled = Cancelled, ERR_OPERATION_IS_CANCELED = Cancelled,
        /// <summary>
        /// UnknownError maps to ErrorUnknown (217) and DeviceNotFound to NotFound (236), while
        /// Fail_FileNotFound is the low FileNotFound, 11.
        /// </summary>
        Failed = Failure, UnknownError = ErrorUnknown, DeviceNotFound = NotFound, Fail_FileNotFound = FileNotFound,
        InvalidSettingFile = InvalidDeploySettingFile, Modified = RecoveryModified, NoChange = RecoveryNoChange,
        /// <summary>
        /// The WAR_FIRMWARE names map onto the firmware check results at 16 and 17.
        /// NoNewFirmwareIsAvailable is also 17, apart from NewFirm (868) and NoNewFirm (871) below.
        /// </summary>
        FailToModify = RecoveryFailToModify, WAR_FIRMWARE_IS_UPDATE_EXIST = NewFirmwareUpdateAvailable,
        WAR_FIRMWARE_IS_UPDATE_NOT_EXIST = FirmwareIsUpToDate, NoNewFirmwareIsAvailable = FirmwareIsUpToDate,
        // used by 014
        AccLocked = 800,
        /// <summary>
        /// The 800 run counts up from AccLocked, so Activated is 801 and
        /// DoNotSetPasswordDueToALowProvisioningPolicy, the last member before Done, is 823.
        /// </summary>
        Activated,
        AlreadySet,
        ApplicationDataPathNotExist,
        AuthenticationError,
        AutoConfigurationBlobAccessError,
        AutoConfigurationDiscoverTimeoutError,
        AutoConfigurationTimeoutErrorNoResponse,
        AutoConfigurationTimeoutErrorNoTaskResult,
        AutoProvisioning_InvalidFile,
        AutoconfigurationNotStarted,
        ConvertFromPjlFailed,
        ConvertToPjlFailed,
        DecryptFailed,
        DefaultSerial,
        DeployComparisonFailed,
        DeviceInternalProcesssingError,
        DeviceIsNotRegistered,
        DeviceIsRegistered,
        DeviceTimeNotSetError,
        DoNotAutoApplyFilterAllowDueToALowProvisioningPolicy,
        DoNotInstallPackageDueToALowProvisioningPolicy,
        DoNotManageCertificateDueToALowProvisioningPolicy,
        DoNotSetPasswordDueToALowProvisioningPolicy,
        /// <summary>
        /// Done is an alias of Success, 0, placed inside the run, and it does not take the next
        /// number.
        /// </summary>
        Done = Success,
        /// <summary>
        /// The explicit 825 is needed because a member after an alias counts on from the alias's
        /// value. Left implicit, EncryptFailed would be Done's 0 plus 1, the value of Start. The
        /// run resumes at 825, so 824 is skipped and ErrorDueToAlwaysConnect is 826.
        /// </summary>
        EncryptFailed = 825,
        ErrorDueToAlwaysConnect,
        ErrorDueToNotAllowedAccess,
        ErrorDueToNotMatchIp,
        ErrorDueToSmartconnectGlobalServerIpAddress,
        ErrorDueToSmartconnectGlobalServerPort,
        ErrorDueToSmartconnectLocalIpAddress,
        ErrorDueToSmartconnectLocalPort,
        ErrorDueToSmartconnectProxyServerIpAddress,
        ErrorDueToSmartconnectProxyServerPort,
        ErrorDueToSmartconnectShortCode,
        /// <summary>
        /// Export_Failed is 836 and Import_Failed is 849, separate from ExportFailedToSaveZipFile
        /// (39) and the other Export and Import codes in the 36 to 50 block.
        /// </summary>
        Export_Failed,
        Export_Success_NoProfile,
        FailedToCreateApplicationDataFolder,
        FailedToExtractZip,
        FailedToRemoveDataFolder,
        FailedToRemoveOldDataFolder,
        FailedToRenameDataFolder,
        FailedToRenameOldDataFolder,
        FailedToSaveZip,
        FileExpired,
        FileWriteFailed,
        File_Not_Exist,
        FirmwareUpdateDisable,
        Import_Failed,
        Import_Success_NoProfile,
        InitialDeviceInformationNotificationTransmitError,
        InitialDevicePasswordScoreFailed,
        InternalProcesssingError,
        InvalidApplicationDataPath,
        InvalidDataFormat,
        InvalidDeployFile,
        InvalidFile,
        InvalidSolutionId,
        InvalidSubDataPath,
        LicenseFailed,
        ManageCertificateSaveNewCertificate,
        ManageCertificateSuccess,
        ManageCertificateSuccessRestartRequired,
        ManageCertificateSummaryPasswordError,
        MismatchSerialNumber,
        ModifyDeviceSettingsSucceeded,
        NameResolutionFailed,
        NewFirm,
        NewerOrSameFirmware,
        NewerOrSameSchema,
        NoNewFirm,
        NoProfile,
        NoRepairRequired,
        /// <summary>
        /// None here is 874, not 0, so a default or zero-initialised CallbackResult reads as
        /// Success and its aliases, never as None.
        /// </summary>
        None,
        NotRunYet,
        PackagePassword,
        PartiallyComplete,
        PasswordError,
        Permission,
        PjlfBodyError,
        PjlfBodyRuleError,
        PjlfDetectDataError,
        PjlfDeviceMemoryFull,
        PjlfFileAccessError,
        PjlfHeaderError,
        PjlfInvalidDataReceived,
        PjlfNoFilterApplied,
        ProfileInactive,
        ProvisioningPolicyWarningForceChangeDhcpSettingToRecommendedSettingIsOff,
        ProvisioningPolicyWarningMinimumActiveSecurityDurationIsShort,
        ProvisioningPolicyWarningMinimumRebootDurationIsShort,
        ProvisioningPolicyWarningMinimumWaitDurationAfterResendInitialDeviceInformationNotificationIsShort,
        ProvisioningPolicyWarningNotifyInitialDeviceInformationUntilCertificateIsInstalledIsOFF,
        ProvisioningPolicyWarningProvisioningPolicyModified,
        ServerProcesssingError,
        SetPasswordToUnconfiguredDeviceAutoconfigurationErrorDueToInvalidInitialPassword,
        SetPasswordToUnconfiguredDeviceAutoconfigurationStatus,
        SetPasswordToUnconfiguredDeviceErrorDueToNoAuthenticationMethodsSupported,
        SnmpProcessingError,
        SnmpV3Only,
        SocketError,
        SslConnectionFailed,
        TimeoutError,
        UnknownCommType,
        Unsupported,
        UnsupportedSolution,
        UnsupportedSolutionOrActivated,
        Working,
        WriteLock,
        WriteLockPassword,
        ZipFileNotExist,
        // used by 002 (Mapply: the device is not in administrator mode; no profile gives the device a password)
        Fail_NotAdminMode = 900,
        NoPasswordSet,
        // The names 007 (SettingCommand) reads and returns: the first ones are the results above
        // under another name, the others its own, from 500 on.
        OK = Success,
        /// <summary>
        /// OK and Ok differ only in case and are both Success, 0. This group maps other names onto
        /// results declared earlier, such as STARTED, Info and UnderSetting, which are all Start,
        /// 1.
        /// </summary>
        Result = Success,
        STARTED = Start,
        Info = Start,
        UnderSetting = Start,
        WaitResponse = Waiting,
        PathNotFound = FileNotFound,
        ErrorFileWrite = FileWriteError,
        SettingWriteFileError = FileWriteError,
        AccountLocked = AdminAccountLocked,
        /// <summary>
        /// DeviceCommunicationError is ConnectionError, 15, and DeviceError on the next line is
        /// DeviceInternalError, 35.
        /// </summary>
        DeviceCommunicationError = ConnectionError,
        DeviceError = DeviceInternalError,
        InvalidSettingData = InvalidDeploySettingFile,
        NotRegistered = Unregistered,
        /// <summary>
        /// AuthenticationFailed and PasswordNotAcceptable are PasswordIncorrect, 5. AuthError and
        /// AuthenticationRequired further down are 1506 and 1507, and AuthenticationError in the
        /// 800 run is 804.
        /// </summary>
        AuthenticationFailed = PasswordIncorrect,
        PasswordNotAcceptable = PasswordIncorrect,
        /// <summary>
        /// The names from here have their own values starting at 1500 with Error, so
        /// UNEXPECTED_ERROR is 1501 and WebPageUnavailable is 1525. The three CustomUiDeploy
        /// results after it continue at 1526 to 1528.
        /// </summary>
        Error = 1500,
        UNEXPECTED_ERROR,
        /// <summary>
        /// ErrorUnexpected (1502) and UNEXPECTED_ERROR (1501) are separate values. Both differ from
        /// UnexpectedError (308), which FIRMUPDATE_UNEXPECTED_ERROR aliases.
        /// </summary>
        ErrorUnexpected,
        DeviceAccessError,
        PrinterNotFound,
        ModelReadOnlyErr,
        AuthError,
        AuthenticationRequired,
        CapabilitySkip,
        DeployKeyFileDataMismatch,
        ErrorInvalidOption,
        ErrorResponseInvalidFormat,
        ExternalCertificateTimeout,
        FoundNoneEncKey,
        GETPARAM_FAILURE,
        InvalidServerOutput,
        LongError,
        NG_FILE_OPERATION,
        NG_MAIL_CONNECTION,
        NowProcessing_CertJob,
        OsNotAcceptable,
        SettingUmbrellaCertFailed,
        StatusModemCouldNotBeFound,
        UmbrellaCertificateRequired,
        UmbrellaRequestFailed,
        WebPageUnavailable,
        // used by 002 (CustomUiDeploy: no custom UI support, write-lock SNMP failure, device offline)
        UiFailureFirmware, WriteLockFailure, NetworkErrorOffline,
        // used by 002 (MupRegisterController, MicrosoftUniversalPrint: registration of a device with the
        // print service, called by 007's applymup)
        MupRegister_SourceFilePathError = 1600, MupRegister_SourceFileEnctyptError, MupRegister_NcpUsOpenPortError,
        /// <summary>
        /// The registration results start at 1600 on the line above, so NcpUsApproveError is 1603
        /// and MupRegister_Failed, the last of them, is 1610, which REGISTER_FAILED aliases.
        /// </summary>
        MupRegister_NcpUsApproveError, MupRegister_NcpUsErrorAlreadyExist, MupRegister_NcpUsErrorAlreadyExistDiffAppId,
        MupRegister_NcpUsErrorAlreadyExistAppIdNotSpecified, MupRegister_NcpUsErrorAlreadyExistDiffProvision,
        MupRegister_NcpUsErrorAlreadyExistOther, MupRegister_DeviceAuthError, MupRegister_Failed,
        /// <summary>
        /// ERROR_DEPLOY_COMPARISON is DeployComparisonFailed, 815.
        /// </summary>
        ERROR_DEPLOY_COMPARISON = DeployComparisonFailed,
        // used by 014's result converters: a client's results (UWF: its write filter)
        Waitting = Waiting, DeviceNotSupported = NotSupported,
        /// <summary>
        /// The client results take 3800 to 3805, from AlreadyApplied to DeviceShutdown. The aliases
        /// Waitting (Waiting, 2) and DeviceNotSupported (NotSupported, 8) before them do not shift
        /// these values.
        /// </summary>
        AlreadyApplied = 3800, RestartNeed, UwfAlreadyChangedError, UwfRebootRequired, UwfNotSupported, DeviceShutdown,
        // the names 002's callers use for results declared above them here
        DEVICE_NOT_FOUND = DeviceNotFound, ErrNotFndMachine = DeviceNotFound,
        /// <summary>
        /// Deploy_ResultMismatch is DeployComparisonFailed (815), not DeployResultsMismatch (32),
        /// and DownloadedPatchError is ServerProcesssingError (895).
        /// </summary>
        Deploy_ResultMismatch = DeployComparisonFailed, DownloadedPatchError = ServerProcesssingError,
        /// <summary>
        /// The LOG_ names map onto the Pjlf results 880 to 887 in a different order; for example,
        /// LOG_ITEM_COUNT_ERROR is PjlfBodyRuleError, 881.
        /// </summary>
        InvalidDeploymentProfileFileValue = InvalidDeployFile, LOG_BODY_DATA_READ_ERROR = PjlfBodyError,
        LOG_DETECTION_DATA_NOT_FOUND = PjlfDetectDataError, LOG_DEVICE_MEMORY_FULL_ERROR = PjlfDeviceMemoryFull,
        LOG_FILE_ACCESS_ERROR = PjlfFileAccessError, LOG_HEADER_DATA_READ_ERROR = PjlfHeaderError,
        LOG_INVALID_DATA_RECEIVED = PjlfInvalidDataReceived, LOG_ITEM_COUNT_ERROR = PjlfBodyRuleError,
        /// <summary>
        /// NoPermission is Permission (879), not PermissionError (12), and OtherModel is
        /// NotSupportedModel (626).
        /// </summary>
        LOG_NOT_SET = PjlfNoFilterApplied, NoPermission = Permission, OtherModel = NotSupportedModel,
        /// <summary>
        /// WriteLocked is WriteLock (909), not WriteLockError (27).
        /// </summary>
        REGISTER_FAILED = MupRegister_Failed, WriteLocked = WriteLock,
    }
}

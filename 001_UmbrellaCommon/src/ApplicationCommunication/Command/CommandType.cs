namespace Umbrella.Common.ApplicationCommunication.Command
{
    /// <summary>
    /// The kind of an <see cref="UmbrellaCommand"/> passed over "UmbrellaPipe".
    /// </summary>
    public enum CommandType
    {
        // Requests from the programs to the service.
        InitService,
        /// <summary>
        /// Members are numbered by position from 0, so InitService is 0 and UpdateScenario is 1.
        /// Inserting or moving a member renumbers every member after it, so the programs and the
        /// service must be built from the same list.
        /// </summary>
        UpdateScenario,
        UpdateConfig,
        CancelScenario,
        GetInstantTaskInterimResults,
        UpdateTaskStatus,
        ExtensiblePermissionCheck,
        ExtensibleReadPermissionCheck,
        FilePathPermissionCheck,
        RemoveOldFlowFromAutoConfigProfile,
        ValidateDeploymentProfile,
        UpdateScheduledTaskScenario,
        UpdateDeviceListScenario,
        UpdateAutoConfigProfile,
        UpdateDeviceMasterSettingsProfile,
        UpdateManageCertificateProfile,
        ConvertDiscoveryAutomationDataToAutoConfigurationProfile,
        /// <summary>
        /// PlatformAccess sends AzureCheckAccess for blob access and AzureCheckAccessForUserSetting
        /// for table access.
        /// </summary>
        AzureCheckAccess,
        AzureCheckAccessForUserSetting,
        AzureGetTableSettingsAsync,
        AzureUpdateTableSettingsAsync,
        AzureUpdateTableClientAsync,
        AzureUpdateTableDeviceDataAsync,
        AzureUpdateTableDeviceProgressAsync,
        AzureUpdateTableDeviceImageAsync,
        AzureDeleteTableDataBatchAsync,
        TaskLogListExport,

        // Kinds the service receives and leaves alone.
        UpdateScenarioList,
        ScenarioHasBeenStarted,
        ScenarioHasBeenFinished,
        ResponseInstantTaskInterimResults,
        UpdateConfigFinished,
        ExtensiblePermissionCheckResult,
        ServiceStatus,
        ClientConnected,
        ClientDisconnected,

        // Notices from the service to the programs.
        UpdateConfigComplete,
        UpdateTableClientComplete,
        DeviceDiscoveryProgressUpdate,
        DataUpdateNotice,
        TaskStatusUpdateNotice,
        TaskDetailUpdateNotice,
        TaskDetailUpdateListNotice,
        CloudConnectionResult,
        TaskScenarioListUpdateNotice,
        TaskScenarioListReloadNotice,
        CallbackNotice,
        ActionStart,
        ActionFinish,
        ActionReadStart,
        ActionReadFinish,
        AzureTableAccessCheck,
        AzureBlobAccessCheck,
        GetTableAzureSettings,
        CloseSettingWindow,
        CloseClientWindow,
        GetDeviceImage,
        RegisterBradminList,
        BradminListProgressSend,
        DeleteAzureTableProfileData,
        ValidateProfile,
        TaskLogExportNotice,
        IsRemoveOldFlowFromAutoConfigProfile,

        // Kinds the programs use among themselves.
        NotificationWarning,
        ResponseCommand,
        /// <summary>
        /// This is the last member. A kind added after it keeps every earlier value unchanged.
        /// </summary>
        TaskLogExport,
    }
}

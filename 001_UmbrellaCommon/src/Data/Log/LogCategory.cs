namespace Umbrella.Common.Data.Log
{
    /// <summary>
    /// Members take implicit values from declaration order, starting at 0. Inserting or reordering
    /// a member changes the number of every member after it, so new categories are safest added
    /// just before Other.
    /// </summary>
    public enum LogCategory
    {
        // the installer (012) logs its start failure under it
        None = -1,
        BasicInfo,
        Config,
        CryptPjl,
        CustomUiDeploy,
        Deploy,
        Recovery,
        LightSolution,
        LoadFirmware,
        Mail,
        Notification,
        DeviceLog,
        Send,
        SnmpFunction,
        Test,
        Update,
        Install,
        Gui,
        Service,
        ConnectionErrorDevice,
        Discover,
        Refresh,
        DataBase,
        DiscoveryAutomation,
        SaveAnalysisData,
        DeviceListExport,
        UsbControl,
        DirectoryUtil,
        ImportApplicationData,
        ExportApplicationData,
        ServerCommunicate,
        Json,
        CmdSetting,
        PermissionCheck,
        IpUtil,
        FileWrite,
        FileCopy,
        SettingIni,
        SecurityUtil,
        FileUtil,
        BrotherOnlineRegistration,
        AutoConfiguration,
        DeviceMasterSettings,
        Azure,
        Dashboard,
        SupplyUrl,
        Application,
        System,
        Main,
        BFirstSendManager,
        Other,
        OAuth,
        TransferredFilesExport,

        // added for 002 issue 5 (web API, certificates, send)
        CertJob,
        Certificate,
        Debug,
        PF,
        Printer,
        UserOperation,

        // 008
        UIModules_OAuth,
        UIModules_OAuthSettings,

        // added for 002 issue 4 (SNMP, device search)
        Snmp,
        NetWork,
        Unknown,
        Default,
        Discovery,
        ConnectionTest,
        Firmware,
        Control,
        LibraryPrivate,
        General,
        AzureControl,

        // added for 002 issue 5 (deploy engine)
        SETTING,
        ToolApp,
        RecoveryCommand,
        RecoveryOperation,
        PortControl,
        // added for 002 issue 6 (notifications, logs, exports, Azure, USB)
        ActionSchedule,
        AzurePostLog,
        AzureUtil,
        Device,
        Line,
        PfControl,
        Syslog,
        PjlUsbUtil,
        Usb,
        Threads,
        FILE,
        Server,
        BrotherOnline,

        // added for 002 issue 5 (deploy engine)
        NetCommon,
            // used by 010 (the service)
        ApplicationLog, AutoProvisioning, AzureContainerService, AzureDiscovery, AzureSystem, BackgroundService, BackgroundServiceLog,
        Backup, CertificateAutoProvisioning, CertificateManagement, ClientRefreshDeviceSetting, Communication, ConnectingAzure, Core,
        DISCOVERYAUTOMATION, Data, Database, DeviceAction, DeviceActionScenario, DiscoverProcessing, JsonRPCPipe, Reserve, Run,
        Schedule, ServiceDoActionScenario, Setting, UserRequest,

        // added for 002 issue 6 (USB layer)
        Pml,
        Pjl,
        Ads,
        Print,
        DiscoverUsb,
        FirmwareUpdate,
        UsbPortFirm,
        // used by 016 (mass deployment): its developer log
        Internal,
    }
}

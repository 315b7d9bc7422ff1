/*
 * Kinds of task that can be created or opened. ShowTaskPageObservable takes one to choose the task
 * page, and the detail page's addTask callback passes one back.
 */
namespace Bralenix.Services
{
    public enum CreateTaskType
    {
        /// <summary>
        /// Values are implicit, counted from zero in declaration order, so inserting a member
        /// shifts every later value.
        /// </summary>
        Discovery,
        AddDevice,
        Refresh,
        SendFiles,
        EditDeviceSettings,
        BackupDeviceSetting,
        ResetNetworkSettings,
        RebootDevice,
        FirmwareUpdate,
        ManageSolutions,
        OpenEws,
        AddToGroups,
        RemoveFromThisGroup,
        Export,
        TransferredFilesExport,
        ConnectionErrorDevice,
        SendDeviceLog,
        SendDeviceStatus,
        SendDeviceList,
        SendTestMailStart,
        SendTestMailSucceed,
        DeleteDevice,
        DeleteDeviceFromAzure,
        RestoreDeletedAzureDevice,
        PasswordSettings,
        Unknow,
        UpdateSpecificDevice,
        DeviceMasterSettings,
        RunDeviceMasterSettings,
        Autoconfiguration,
        RequestToDiscover,
        SettingsUpload,
        UpdateSasKey,
        ChangeSettingLockPassword,
        DeleteClientFromAzure,
        EditSettingsWithEditor,
        SendfileWithEditor,
        RemotePanel,
        ManageCertificate,
        RunManageCertificate,
        TaskLogExport,
    }
}

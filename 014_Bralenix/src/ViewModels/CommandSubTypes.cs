using Umbrella.Common.Data.DeviceActionScenario;

namespace Bralenix.ViewModels
{
    /// <summary>Sub ids of the device settings tasks (SNMP actions), as their response notices carry them.</summary>
    public enum SettingsCommandType
    {
        Reboot = DeviceActionScenarioData.SnmpActionSubType.Reboot,
        EditDeviceSettings = DeviceActionScenarioData.SnmpActionSubType.ChangeSetting,
        AutoConfiguration = DeviceActionScenarioData.SnmpActionSubType.SetDeviceUnconfigured,
        NetworkReset = DeviceActionScenarioData.SnmpActionSubType.Reset,
        DevicePassword = DeviceActionScenarioData.SnmpActionSubType.AccessPassword,
        DevicePasswordReset = DeviceActionScenarioData.SnmpActionSubType.ChangeAdminPassword,
    }

    /// <summary>Sub ids of the client (Azure) settings commands.</summary>
    public enum LaundrySettingsCommandType
    {
        SettingsUpload = 1,
        RequestToDiscover,
        UpdateSasKey,
        ChangeSettingLockPassword,
    }

    /// <summary>Sub ids of the test-mail tasks: the log test is the log management's test.</summary>
    public enum TestMailType
    {
        Log = DeviceActionScenarioData.ActionTypeSubLogManagement.LogTest,
    }

    /// <summary>Sub ids of the edited-settings apply: read through the web API, upload of a file, apply of it.</summary>
    public enum ExecuteType
    {
        ApiSetting = 1,
        FileUpload,
        Apply,
    }
}

/*
 * The values start at 1, so HardwareRepair is 7, None is 8, and the remaining names run from
 * EvaluateService at 9 to ValidateService at 16.
 */
namespace Umbrella.Common.Data.CustomerProfileData
{
    public enum ReasonForUsing
    {
        SettingsConfiguration = 1,
        SuppliesManagement,
        SuppliesDistribution,
        VolumeConfirmation,
        StatusMonitoring,
        Troubleshooting,
        HardwareRepair,
        None,
        // used by 014
        EvaluateService,
        ManageMultipleCompaniesUsers,
        ManageMultipurposeSmallDevices,
        MonitorTemporarily,
        Other,
        PartialDeployment,
        Test,
        ValidateService
    }
}

namespace Bralenix.Models
{
    /// <summary>
    /// The result of updating devices in Azure; PartialSucceed means only some of them were
    /// updated.
    /// </summary>
    public enum UpdateAzureDeviceResult
    {
        Succeed,
        PartialSucceed,
        Failed,
        // What the Azure device list update returns when only some of the devices were updated.
        PartiallyFailed
    }
}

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
        // used by 014
        PartiallyFailed
    }
}

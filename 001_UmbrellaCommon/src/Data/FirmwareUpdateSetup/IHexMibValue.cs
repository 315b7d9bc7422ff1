namespace Umbrella.Common.Data.FirmwareUpdateSetup
{
    /// <summary>
    /// Implementation for convert to mib hex
    /// </summary>
    internal interface IHexMibValue
    {
        string ToHexMibValue();
    }
}

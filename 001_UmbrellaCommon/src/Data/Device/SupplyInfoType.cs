namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// The supply type a device reports (DeviceData.BrInfoSupplyType): 0 means its toner/ink levels
    /// are in the TonerInkLife values, any other value that they are in the CartridgeLife values.
    /// </summary>
    public enum SupplyInfoType
    {
        TonerInk = 0,
    }
}

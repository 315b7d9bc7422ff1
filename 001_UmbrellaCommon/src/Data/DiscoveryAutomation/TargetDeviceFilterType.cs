/*
 * Device filter criteria: ModelName to MacAddress take 1–5 and SmartFilterID takes 11, so 0 and
 * 6–10 are unnamed; the other members are aliases of these.
 */
namespace Umbrella.Common.Data.DiscoveryAutomation
{
    public enum TargetDeviceFilterType
    {
        ModelName = 1,
        IpAddress = 2,
        NodeName = 3,
        SerialNumber = 4,
        MacAddress = 5,
        SmartFilterID = 11,
        // used by 010 (the service)
        Product = ModelName, SmartFilter = SmartFilterID,
        // used by 014
        Model = ModelName,
        PrinterFunction = SmartFilterID,
        SerialNo = SerialNumber,
    }
}

/*
 * Limits discovery automation entries to 255.
 */
namespace Umbrella.Common.Data.DiscoveryAutomation
{
    public static class DiscoveryAutomationConstants
    {
        public const int MaxNumOfDiscoveryAutomationData = 255;
    }
}

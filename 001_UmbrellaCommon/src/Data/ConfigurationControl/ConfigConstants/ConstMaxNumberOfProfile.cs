/*
 * Sets an upper limit of 255 each for device log profiles, device status profiles, static groups
 * and smart filters.
 */
namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    public static class ConstMaxNumberOfProfile
    {
        public const int MaxNumOfDeviceLogProfile = 255;
        public const int MaxNumOfDeviceStatusProfile = 255;
        public const int MaxNumOfStaticGroup = 255;
        public const int MaxNumOfSmartFilter = 255;
    }
}

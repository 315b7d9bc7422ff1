/*
 * Holds one fixed configuration key string for force-activated functions.
 */
namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    public static class ConfigConstantsActivateSolutions
    {
        public const string GetForceActivatedFunctions = "get_force_activated_functions";
    }
}

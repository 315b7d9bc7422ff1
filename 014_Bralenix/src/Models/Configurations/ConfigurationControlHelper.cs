/*
 * Reports advanced mode as on only when the operation-mode section marks "advanced_mode.enable" as
 * assigned and AdvancedModeEnable is set; a missing key gives false.
 */
using System.Windows;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.Models.Configurations
{
    public static class ConfigurationControlHelper
    {
        public static bool IsAdvanceMode(this ConfigurationControl configuration)
        {
            if (configuration.SectionOperationMode.KeyAssignedInfo.TryGetValue("advanced_mode.enable", out var assigned) &&
                assigned && configuration.SectionOperationMode.AdvancedModeEnable)
            {
                return true;
            }

            return false;
        }
    }
}

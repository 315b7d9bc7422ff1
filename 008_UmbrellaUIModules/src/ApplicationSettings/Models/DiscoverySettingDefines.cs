/*
 * Exposes one shared limit, 255, as a static read-only property.
 */
namespace UmbrellaUIModules.ApplicationSettings.Models
{
    public static class DiscoverySettingDefines
    { 
        public static int MaxItemCount => 255;
    }
}

/*
 * Exposes a settable error flag and a read-only error message for one configuration value.
 */
namespace UmbrellaUIModules.ApplicationSettings.Models;

public interface IReactivePropertyForConfiguration
{
    bool ConfigurationHasError { get; set; }

    string ErrorMessage { get; }
}

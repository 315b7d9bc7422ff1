using Umbrella.Common.Data.ConfigurationControl;

namespace MassDeploymentTool.Models
{
    internal interface IConfigurationControlLoader
    {
        ConfigurationControl Load();
    }

    /// <summary>
    /// A loader whose configuration can also be written back.
    /// </summary>
    internal interface IConfigurationControlSaveAndLoader : IConfigurationControlLoader
    {
        void Save(ConfigurationControl configurationControl);
    }
}

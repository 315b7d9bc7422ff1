/*
 * Adds saving to the loader. Settings are written to setting.ini in the tool's folder, and that
 * folder is created first when needed.
 */
using MassDeploymentTool.Properties;
using System.IO;
using Umbrella.Common.Data.ConfigurationControl;

namespace MassDeploymentTool.Models
{
    internal class ConfigurationControlSaveAndLoader : ConfigurationControlLoader, IConfigurationControlSaveAndLoader
    {
        public void Save(ConfigurationControl configurationControl)
        {
            // When IsNowBRAdminDependency is on, settings are read from the shared file and Save
            // writes nothing.
            if (Settings.Default.IsNowBRAdminDependency)
            {
                return;
            }

            if (!Directory.Exists(IniFileFolderPath))
            {
                Directory.CreateDirectory(IniFileFolderPath);
            }
            configurationControl.SetFile(IniFilePathPath);
        }
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Result;
using Umbrella.BackgroundService.DiscoveryAutomation;
using Umbrella.Common.Util;
using System.IO;

namespace Umbrella.BackgroundService.DeviceActionScenario.DiscoveryAutomationData
{
    /// <summary>
    /// Restore Backup Discovery Automation Data
    /// </summary>
    public static class ImportScenario
    {
        /// <summary>
        /// Restore Backup Discovery Automation Data from Zip file
        /// </summary>
        /// <param name="config">Configs</param>
        /// <param name="zipFileFullPathName">Full path name of zip folder after backup Discovery Automation Data</param>
        /// <param name="dbPath">Full path name of database for import.</param>
        /// <param name="dbPassword">Password of database for import.</param>
        /// <returns>Result of restore backup</returns>
        public static async Task<(bool result, CallbackResult callbackResult, List<string> deviceDataMachineIdListTarget)> ImportAsync(
            ConfigurationControl config,
            string zipFileFullPathName,
            string dbPath,
            string dbPassword = null)
        {
            return await Task.Run(() =>
            {
                // The import works in the "user" settings folder beside the settings ini;
                // Path.Combine with one argument returns that path as is.
                var subDir = Path.Combine(AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, "\\user"));
                // Returns the machine IDs the import targeted, so the caller can act on just those
                // devices.
                return ImportDiscoveryAutomationData.Import(config, zipFileFullPathName, subDir, dbPath, dbPassword);
            }).ConfigureAwait(false);
        }
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Result;
using Umbrella.BackgroundService.DiscoveryAutomation;

namespace Umbrella.BackgroundService.DeviceActionScenario.DiscoveryAutomationData
{
    /// <summary>
    /// Backup Restore Discovery Automation Data
    /// </summary>
    public static class ExportScenario
    {
        /// <summary>
        /// Backup Discovery Automation Data to zip file
        /// </summary>
        /// <param name="config">Configs</param>
        /// <param name="discoveryAutomationDataList">List of Discovery Automation Data for backup</param>
        /// <param name="zipFileFullPathName">Full path name of zip folder after backup</param>
        /// <returns>Result of backup</returns>
        public static async Task<(bool result, CallbackResult callbackResult)> ExportAsync(
            ConfigurationControl config,
            List<Common.Data.DiscoveryAutomation.DiscoveryAutomationData> discoveryAutomationDataList,
            string zipFileFullPathName)
        {
            // Runs the synchronous export on a pool thread so the caller's thread is not blocked
            // while the zip is written.
            return await Task.Run(() =>
            {
                // The export's own result and callback are returned unchanged; this wrapper adds
                // no error handling.
                return ExportDiscoveryAutomationData.Export(config, discoveryAutomationDataList, zipFileFullPathName);
            }).ConfigureAwait(false);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.BrotherOnlineRegistration;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.DataService.DeviceManager;

namespace Umbrella.BackgroundService.DeviceActionScenario.BrotherOnlineRegistration
{
    /// <summary>
    /// Registers devices with the maker's online service and saves only those whose registration
    /// status changed.
    /// </summary>
    public class BrotherOnlineRegistrationScenario
    {
        /// <summary>
        /// Register devices with the Brother Online Service
        /// </summary>
        /// <param name="devList">Target device data list</param>
        /// <param name="devicePassword">Device administrator password</param>
        /// <param name="pinCode">PIN code</param>
        /// <param name="config">SNMP configuration data</param>
        /// <param name="dbPath">Local database file path</param>
        /// <param name="results">Execution result list</param>
        /// <param name="cancelToken">Cancellation token to stop execution</param>
        /// <param name="pipe">IPC server</param>
        /// <param name="scenarioId">Scenario ID</param>
        /// <param name="proxy">Proxy setting</param>
        /// <param name="bUseNodeName">Flag to use node name</param>
        /// <param name="connectionMax">Specify the maximum number of devices to perform model identification process at the same time</param>
        /// <returns>Device registration result for Brother Online Service</returns>
        public async Task<List<UmbrellaCallbackResult>> RegisterDeviceWithBrotherOnlineAsync(List<DeviceData> devList, string devicePassword, string pinCode
            , SnmpConfig config, string dbPath, List<UmbrellaCallbackResult> results
            , CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId, ProxySettings proxy = null, bool bUseNodeName = true, int connectionMax = 1000)
        {
            object resultListLock = new object();
            // The business logic returns both the per device results and device data carrying the
            // new registration status.
            var (brotherOnlineCallbackResults, updatedDevList) = await Umbrella.PF.BusinessLogic.BrotherOnlineRegistration.BrotherOnlineRegistration.RegisterDeviceWithBrotherOnline((UmbrellaCallbackResult umbrellaCallbackResult) =>
            {
                lock (resultListLock)
                { results.Add(umbrellaCallbackResult); }
                pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult).ToJson());
            }, devList, devicePassword, pinCode, config, cancelToken, proxy, bUseNodeName, connectionMax).ConfigureAwait(false); ;
            using (DeviceManager deviceManager = new DeviceManager(dbPath))
            {
                // Fresh rows are read from the database by MachineId to compare against the
                // returned data.
                List<DeviceData> oldDevList = deviceManager.GetDeviceList(devList.Select(x => x.MachineId).ToList());
                List<DeviceData> updatedCheckDevList = GetUpdatedDeviceList(oldDevList, updatedDevList);
                // The database is written only when at least one status changed, keeping the other
                // stored fields untouched otherwise.
                if (updatedCheckDevList.Any() == true)
                {
                    deviceManager.UpdateDevice(updatedCheckDevList, new List<string> { "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString", "DeviceMasterSettingsProfileId", "ManageCertificateProfileId" }, true);
                }
            }
            // Every result that is neither Success nor NotSupportedModel is counted as Error.
            Logger.Debug(LogCategory.BrotherOnlineRegistration, $"Total : {brotherOnlineCallbackResults.Count}, Registered : {brotherOnlineCallbackResults.Count(x => x.Result == CallbackResult.Success)}" +
                $", Not Supported : {brotherOnlineCallbackResults.Count(x => x.Result == CallbackResult.NotSupportedModel)}" +
                $", Error : {brotherOnlineCallbackResults.Count(x => x.Result != CallbackResult.Success && x.Result != CallbackResult.NotSupportedModel)}");
            return brotherOnlineCallbackResults;
        }

        /// <summary>
        /// Get the list of updated device
        /// </summary>
        /// <param name="oldDevList">Device data list before update</param>
        /// <param name="newDevList">Updated device data list</param>
        private List<DeviceData> GetUpdatedDeviceList(List<DeviceData> oldDevList, List<DeviceData> newDevList)
        {
            // A device is included when its status differs from the stored one. A device missing
            // from oldDevList is compared against the default status value, so it is included
            // unless its status is that default.
            return newDevList.Where(x => x.BrotherOnlineRegistrationStatus != oldDevList.Where(y => y.MachineId == x.MachineId).Select(y => y.BrotherOnlineRegistrationStatus).FirstOrDefault()).ToList();
        }
    }
}

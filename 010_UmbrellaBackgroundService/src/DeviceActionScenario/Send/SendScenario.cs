using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.PF.BusinessLogic.Send;

namespace Umbrella.BackgroundService.DeviceActionScenario.Send
{
    /// <summary>
    /// Sends a firmware or configuration file to devices and reports each result as it arrives.
    /// </summary>
    public class SendScenario
    {
        /// <summary>
        /// Perform firmware update or configuration file update
        /// </summary>
        /// <param name="deviceDataList">Target device data list</param>
        /// <param name="sendFilePath">File path to send</param>
        /// <param name="devicePassword">Device administrator password</param>
        /// <param name="dbPath">Local database file path</param>
        /// <param name="resultList">Result list for successful and incomplete devices</param>
        /// <param name="config">Configuration data</param>
        /// <param name="cancelToken">Cancellation token to stop execution</param>
        /// <param name="pipe">IPC server</param>
        /// <param name="scenarioId">Scenario ID</param>
        /// <param name="bUseNodeName">Flag to use node name</param>
        /// <param name="connectionMax">Specify the maximum number of devices to perform model identification process at the same time</param>
        /// <returns>Update result of each device</returns>
        public async Task<List<UmbrellaCallbackResult>> SendAsync(List<DeviceData> deviceDataList, string sendFilePath, string devicePassword,
            string dbPath, List<UmbrellaCallbackResult> resultList, ConfigurationControl config, CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId,
            bool bUseNodeName = true, int connectionMax = 1000)
        {
            SnmpConfig snmpConfig = config.SectionSnmp.ConvertToSnmpConfig();
            object resultListLock = new object();
            Logger.Debug(LogCategory.Core, "Start SendFile");
            UmbrellaCallbackResult[] sendResults = await new Umbrella.PF.BusinessLogic.Send.Send().SendFile((UmbrellaCallbackResult umbrellaCallbackResult) =>
            {
                lock (resultListLock)
                { resultList.Add(umbrellaCallbackResult); }
                pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult).ToJson());
            }, deviceDataList, sendFilePath, devicePassword, snmpConfig,
            cancelToken, bUseNodeName, connectionMax).ConfigureAwait(false); ;
            // Every result other than Success is counted as a failure, including cancelled or
            // unsupported ones.
            var successModelCount = sendResults.Count(item => item.Result == CallbackResult.Success);
            Logger.Inform(LogCategory.Core, $"Result Total : {sendResults.Length} Success : {successModelCount}" +
                $" Failure : {sendResults.Length - successModelCount}");
            Logger.Debug(LogCategory.Core, "End SendFile");
            // The extension check ignores case. For .djf, .blf or .bin files, the next firmware
            // update check is moved to ten minutes from now.
            if ((Path.GetExtension(sendFilePath).ToLower() == ".djf")
                || (Path.GetExtension(sendFilePath).ToLower() == ".blf")
                || (Path.GetExtension(sendFilePath).ToLower() == ".bin"))
            {
                using (PlatformDataManager platformDataMng = new PlatformDataManager(dbPath))
                {
                    PlatformData platformData = new PlatformData();
                    // The stored record is kept when present so only the next check time changes;
                    // otherwise a new record is saved.
                    platformData = platformDataMng.GetPlatformData() ?? platformData;
                    platformData.FirmwareUpdateCheckNextDateTime = System.DateTimeOffset.Now + new System.TimeSpan(0, 0, 10, 0);
                    platformDataMng.AddPlatformData(platformData);
                }
            }
            return sendResults.ToList();
        }
    }
}

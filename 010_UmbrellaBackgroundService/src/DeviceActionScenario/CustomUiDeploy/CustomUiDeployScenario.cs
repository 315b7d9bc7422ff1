/*
 * Pushes custom UI data, or switches the custom UI write lock, on a list of devices through the
 * business-logic layer, and reports each device's outcome as it arrives. Each per-device callback
 * adds its result to the caller's resultList and writes a "scenario is running" command for
 * scenarioId to the named pipe. Each call creates its own lock object, which serializes concurrent
 * callbacks within that call only. The pipe write happens outside the lock. The returned list is
 * the business call's final result set, not resultList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;

namespace Umbrella.BackgroundService.DeviceActionScenario.CustomUiDeploy
{
    internal class CustomUiDeployScenario
    {
        /// <summary>
        /// Passed to both business calls as the reboot wait value; the callee decides its unit.
        /// </summary>
        const int CustomUiRebootWaitTime = 30;

        public static async Task<List<UmbrellaCallbackResult>> SetCustomUiDataAsync(List<DeviceData> deviceDataList, string remixUiDataPath, string devicePassword, string writeLockPassword, SnmpConfig config, List<UmbrellaCallbackResult> resultList, CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId, bool bUseNodeName = true,  int connectionMax = 1000)
        {
            // This lock is local, so it orders additions from this call's callbacks only; two
            // calls sharing one resultList do not share a lock.
            object resultListLock = new object();
            return (await Umbrella.PF.BusinessLogic.CustomUiDeploy.CustomUiDeploy.SetCustomUiData(umbrellaCallbackResult =>
            {
                lock (resultListLock)
                {
                    resultList.Add(umbrellaCallbackResult);
                }
                pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult).ToJson());
            }, deviceDataList, remixUiDataPath, devicePassword, writeLockPassword, true, CustomUiRebootWaitTime, config, cancelToken, bUseNodeName, connectionMax)).ToList();
        }

        public static async Task<List<UmbrellaCallbackResult>> SetCustomUiDataWriteLockAsync(List<DeviceData> deviceDataList, bool bWriteLockOn, string devicePassword, string writeLockPassword , SnmpConfig config, List<UmbrellaCallbackResult> resultList, CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId, bool bUseNodeName = true, int connectionMax = 1000)
        {
            // Overwrites DevicePassword on the caller's own DeviceData objects, because the
            // write-lock call takes no device password argument and reads it from each device.
            foreach (var deviceData in deviceDataList)
            {
                deviceData.DevicePassword = devicePassword;
            }
            object resultListLock = new object();
            return (await Umbrella.PF.BusinessLogic.CustomUiDeploy.CustomUiDeploy.SetCustomUiDataWriteLock(umbrellaCallbackResult =>
            {
                lock (resultListLock)
                {
                    resultList.Add(umbrellaCallbackResult);
                }

                pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult).ToJson());
            }, deviceDataList, bWriteLockOn, writeLockPassword, true, config, cancelToken, bUseNodeName, CustomUiRebootWaitTime, connectionMax)).ToList();
        }
    }
}

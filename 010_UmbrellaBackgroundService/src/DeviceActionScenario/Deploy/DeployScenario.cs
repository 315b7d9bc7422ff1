/*
 * Runs four device operations through the business layer: deploying a settings file, retrieving
 * settings into a directory, and applying Mapply profiles given either as objects or as a
 * deployment file. Every method passes a per-device callback that copies the outcome into the
 * caller's resultList, under a lock created for that call, and writes a "scenario is running"
 * command to the pipe. The returned list is built separately from the operation's final results,
 * and a total/success/failure line is logged. Awaits use ConfigureAwait(false), so the code after
 * them may run on a thread-pool thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace Umbrella.BackgroundService.DeviceActionScenario.Deploy
{
    internal class DeployScenario
    {
        public async Task<List<UmbrellaCallbackResult>> DeployAsync(List<DeviceData> deviceDataList, string sendFilePath, string devicePassword, string edpkPassword, List<UmbrellaCallbackResult> resultList, ConfigurationControl config, CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId, bool bUseNodeName = true, Umbrella.PF.BusinessLogic.Deploy.Deploy.DeviceSpecificSettings deviceSpecificSettings = null)
        {
            Logger.Inform(LogCategory.Deploy, "Start Deploy");
            var deploy = new Umbrella.PF.BusinessLogic.Deploy.Deploy();
            object resultListLock = new object();
            // The file is wrapped as a SettingFileData whose two other constructor values are
            // null.
            var deployFileInfo = new SettingFileData(new FileInfo(sendFilePath), null, null);
            var operationResult = (await deploy.DeployAsync((deployResult) =>
                {
                    // Only MachineId and Result are copied from the progress result; any other
                    // data it carries is not kept.
                    var e = new UmbrellaCallbackResult() { MachineId = deployResult.MachineId, Result = deployResult.Result };
                    lock (resultListLock)
                    {
                        resultList.Add(e);
                    }
                    pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, e).ToJson());
                }, deviceDataList, devicePassword, deployFileInfo, config, cancelToken, bUseNodeName, edpkPassword, null,
                deviceSpecificSettings).ConfigureAwait(false)).Select(x => new UmbrellaCallbackResult
                {
                    MachineId = x.MachineId,
                    Result = x.Result
                }).ToList();
            // Failure is computed as total minus Success, so any status other than Success counts
            // as a failure. For example, 10 results with 7 Success log "Total : 10 Success : 7
            // Failure : 3".
            var countTrue = operationResult.Count(item => item.Result == CallbackResult.Success);
            Logger.Inform(LogCategory.Deploy, $"Result Total : {operationResult.Count} Success : {countTrue} Failure : {operationResult.Count - countTrue}");

            Logger.Inform(LogCategory.Deploy, "End Deploy");
            return operationResult.ToList();
        }

        /// <summary>
        /// Returns the results collected by its own callback and discards the value returned by the
        /// retrieve call. Each callback receives a pair: Item1 is the device result, and Item2 is
        /// the retrieved data, which may be null.
        /// </summary>
        public async Task<List<UmbrellaCallbackResult>> RetrieveAsync(List<DeviceData> deviceDataList, string outputFilePath, string devicePassword, List<DeployData.RetrieveItem> items, List<UmbrellaCallbackResult> resultList, ConfigurationControl config, CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId, bool bUseNodeName = true, Umbrella.PF.BusinessLogic.Deploy.Deploy.DeviceSpecificSettings deviceSpecificSettings = null, bool needOutputFile = true)
        {
            Logger.Inform(LogCategory.Deploy, "Start Retrieve");
            var deploy = new Umbrella.PF.BusinessLogic.Deploy.Deploy();
            object resultListLock = new object();
            List<UmbrellaCallbackResult> results = new List<UmbrellaCallbackResult>();
            await deploy.RetrieveAsync(umbrellaCallbackResult =>
                {
                    byte[] output = null;
                    // Content is attached only when there is retrieved data and its request asked
                    // for no output file; otherwise Content stays null.
                    if (umbrellaCallbackResult.Item2 != null && !umbrellaCallbackResult.Item2.RequestedOptions.NeedOutputFile)
                    {
                        output = umbrellaCallbackResult.Item2.Content;
                    }

                    // Failure results stay out of the returned list but still go to resultList and
                    // the pipe. With 3 Success and 2 Failure, the log at the end shows "Total : 3
                    // Success : 3 Failure : 0".
                    if (umbrellaCallbackResult.Item1.Result != CallbackResult.Failure)
                    {
                        lock (resultListLock)
                        {
                            // The same lock guards both lists. OutputFileName is null when Item2
                            // is null.
                            results.Add(new ClientResult() { MachineId = umbrellaCallbackResult.Item1.MachineId, Result = umbrellaCallbackResult.Item1.Result, Content = output, OutputFileName = umbrellaCallbackResult.Item2?.RequestedOptions.OutputFile });
                        }
                    }
                    lock (resultListLock)
                    {
                        resultList.Add(umbrellaCallbackResult.Item1);
                    }
                    pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult.Item1).ToJson());
                }, deviceDataList, Umbrella.PF.BusinessLogic.Deploy.DeviceRetrieveProfile.OutputFileInfo.DestinationType.DirectoryPath, outputFilePath, config, cancelToken, bUseNodeName, items,
                devicePassword, false, null, deviceSpecificSettings, needOutputFile).ConfigureAwait(false);

            var countTrue = results.Count(item => item.Result == CallbackResult.Success);
            Logger.Inform(LogCategory.Deploy, $"Result Total : {results.Count} Success : {countTrue} Failure : {results.Count - countTrue}");

            Logger.Inform(LogCategory.Deploy, "End Retrieve");
            return results;
        }

        /// <summary>
        /// Applies the supplied Mapply profiles to the devices and returns one result per device.
        /// </summary>
        public async Task<List<UmbrellaCallbackResult>> MapplyClientAsync(List<DeviceData> deviceDataList, List<MapplyProfile> mapplyProfiles, List<UmbrellaCallbackResult> resultList, ConfigurationControl config, CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId, bool bUseNodeName = true)
        {
            Logger.Inform(LogCategory.Deploy, "Start Mapply");
            object resultListLock = new object();
            // The configured CSV delimiter setting is turned into its string form for the Mapply
            // manager.
            var csvDelimiter = CsvUtil.DelimiterToString(config.SectionPreferences.CsvDelimiter);
            var operationResult = (await MapplyManager.ExecuteByMapplyProfilesAsync(deviceDataList, mapplyProfiles, config, bUseNodeName, deployResult =>
            {
                var e = new UmbrellaCallbackResult() { MachineId = deployResult.MachineId, Result = deployResult.Result };
                lock (resultListLock)
                {
                    resultList.Add(e);
                }
                pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, e).ToJson());
            }, csvDelimiter, cancelToken).ConfigureAwait(false)).Select(x => new UmbrellaCallbackResult
            {
                MachineId = x.MachineId,
                Result = x.Result
            }).ToList();

            var countTrue = operationResult.Count(item => item.Result == CallbackResult.Success);
            Logger.Inform(LogCategory.Deploy, $"Result Total : {operationResult.Count} Success : {countTrue} Failure : {operationResult.Count - countTrue}");
            Logger.Inform(LogCategory.Deploy, "End Mapply");
            return operationResult.ToList();
        }

        /// <summary>
        /// Like MapplyClientAsync, but the manager reads the profiles from the deployment file at
        /// deploymentProfilePath, using zipPassword.
        /// </summary>
        public async Task<List<UmbrellaCallbackResult>> MapplylocalAsync(List<DeviceData> deviceDataList, string deploymentProfilePath, string zipPassword, List<UmbrellaCallbackResult> resultList, ConfigurationControl config, CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId, bool bUseNodeName = true)
        {
            Logger.Inform(LogCategory.Deploy, "Start Mapply");
            object resultListLock = new object();
            var csvDelimiter = CsvUtil.DelimiterToString(config.SectionPreferences.CsvDelimiter);
            var operationResult = (await MapplyManager.ExecuteByDeploymentFilePathAsync(deviceDataList, deploymentProfilePath, zipPassword, config, bUseNodeName, deployResult =>
            {
                var e = new UmbrellaCallbackResult() { MachineId = deployResult.MachineId, Result = deployResult.Result };
                lock (resultListLock)
                {
                    resultList.Add(e);
                }
                pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, e).ToJson());
            }, csvDelimiter, cancelToken).ConfigureAwait(false)).Select(x => new UmbrellaCallbackResult
            {
                MachineId = x.MachineId,
                Result = x.Result
            }).ToList();

            var countTrue = operationResult.Count(item => item.Result == CallbackResult.Success);
            Logger.Inform(LogCategory.Deploy, $"Result Total : {operationResult.Count} Success : {countTrue} Failure : {operationResult.Count - countTrue}");
            Logger.Inform(LogCategory.Deploy, "End Mapply");
            return operationResult.ToList();
        }
    }
}

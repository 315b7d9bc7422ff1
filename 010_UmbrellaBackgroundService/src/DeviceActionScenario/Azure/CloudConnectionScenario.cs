using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.PF.BusinessLogic.Azure;

namespace Umbrella.BackgroundService.DeviceActionScenario
{
    /// <summary>
    /// Runs one scenario on devices that reach the service through their cloud connection: the scenario
    /// goes to each device's Azure profile table as an instant task, and the devices' results are read back.
    /// </summary>
    public static class CloudConnectionScenario
    {
        /// <summary>
        /// A null scenario or an empty device list returns an empty list without calling the
        /// callback. Otherwise every device gets exactly one result.
        /// </summary>
        public static async Task<List<UmbrellaCallbackResult>> DoSingleTaskAsync(Action<UmbrellaCallbackResult> callback, List<DeviceData> devList,
            DeviceActionScenarioData scenario, ConfigurationControl config, CancellationToken cancelToken)
        {
            var results = new List<UmbrellaCallbackResult>();
            var profiles = new List<ConfigurationSectionAzureProfile>();
            var deviceIds = new Dictionary<string, List<string>>();
            var transIds = new Dictionary<string, List<string>>();
            if (scenario == null || !devList.Any())
            {
                return results;
            }

            // A device joins the first profile matching its AzureProfile or any of its
            // AzureProfiles. Devices matching none fall in the null-key group, which fails as a
            // whole.
            foreach (var group in devList.GroupBy(dev => config.SectionAzureProfile.FirstOrDefault(p => p.ProfileId == dev.AzureProfile || dev.AzureProfiles.Contains(p.ProfileId))))
            {
                var ids = group.Select(dev => dev.MachineId).ToList();
                // Each group is built from its own copy, so the caller's scenario is not the one
                // given to the task.
                var task = AzureScenarioUtil.CreateAzureScenarioCommon((DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario), ids);
                var entities = group.Key == null ? null : AzureScenarioUtil.CreateScenarioEntities(task, config.SectionAzureMaster, ids, group.Key.ModeClientId);
                if (entities == null || !await AzureCommonBase.UploadTableAsync(group.Key, config.SectionProxy, entities).ConfigureAwait(false))
                {
                    Logger.Error(LogCategory.Azure, $"Cloud connection task not sent (profile {group.Key?.ProfileId}, {ids.Count} devices)");
                    // One failed upload fails every device of the group.
                    results.AddRange(ids.Select(id => new UmbrellaCallbackResult { MachineId = id, Result = CallbackResult.ConnectServerFail }));
                    continue;
                }
                profiles.Add(group.Key);
                deviceIds[group.Key.ProfileId] = ids;
                // The uploaded rows' keys are the transaction ids handed, per profile, to the
                // result read.
                transIds[group.Key.ProfileId] = entities.Select(e => e.RowKey).ToList();
            }

            if (profiles.Any())
            {
                // One read covers every profile whose task was sent.
                var (resultList, _) = await AzureScenarioUtil.GetInstantTaskResultFromAzureAsync(profiles, config, deviceIds, transIds, cancelToken).ConfigureAwait(false);
                // A device that never answered keeps no row in the table's results.
                resultList.AddRange(deviceIds.Values.SelectMany(x => x).Where(id => !resultList.Any(r => r.MachineId == id))
                    .Select(id => new UmbrellaCallbackResult { MachineId = id, Result = CallbackResult.NoResponse }));
                results.AddRange(resultList);
            }
            // The callback runs only after all results are in, including upload failures and
            // no-response entries.
            results.ForEach(r => callback?.Invoke(r));
            return results;
        }

        /// <summary>
        /// Runs a client PC task the same way: each client's task goes to its Azure profile's table
        /// under its client id, and its result is read back and given the client's primary id.
        /// </summary>
        public static async Task<List<UmbrellaCallbackResult>> DoClientTaskAsync(List<ClientData> clients, DeviceActionScenarioData scenario, ConfigurationControl config, CancellationToken cancelToken)
        {
            var results = new List<UmbrellaCallbackResult>();
            foreach (var client in clients)
            {
                // Clients run one after another: each result is read before the next task is sent.
                // An unknown profile gives ConnectServerFail.
                var profile = config.SectionAzureProfile.FirstOrDefault(p => p.ProfileId == client.ProfileId);
                var ids = new List<string> { client.ClientId };
                var entities = profile == null ? null : AzureScenarioUtil.CreateScenarioEntities(AzureScenarioUtil.CreateAzureScenarioCommon((DeviceActionScenarioData)DeepCopyUtil.DeepCopy(scenario), ids), config.SectionAzureMaster, ids, client.ClientId);
                if (entities == null || !await AzureCommonBase.UploadTableAsync(profile, config.SectionProxy, entities).ConfigureAwait(false))
                {
                    results.Add(new UmbrellaCallbackResult { ClientId = client.ClientPrimaryId, Result = CallbackResult.ConnectServerFail });
                    continue;
                }

                var (resultList, _) = await AzureScenarioUtil.GetInstantTaskResultFromAzureAsync(new List<ConfigurationSectionAzureProfile> { profile }, config,
                    new Dictionary<string, List<string>> { [profile.ProfileId] = ids }, new Dictionary<string, List<string>> { [profile.ProfileId] = entities.Select(e => e.RowKey).ToList() }, cancelToken).ConfigureAwait(false);
                // Only the first result row counts, and no row means NoResponse. The result is
                // keyed by ClientPrimaryId, not by the ClientId used in the table.
                results.Add(new UmbrellaCallbackResult { ClientId = client.ClientPrimaryId, Result = resultList.FirstOrDefault()?.Result ?? CallbackResult.NoResponse });
            }
            return results;
        }
    }
}

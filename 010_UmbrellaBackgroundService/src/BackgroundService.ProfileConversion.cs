/*
 * Turns stored provisioning profiles into scheduled device-action scenario records, and holds
 * small helpers used by the background service. The device master settings and certificate
 * converters load the device list from the database once, keep only profiles some device
 * references, and reuse each profile's own schedule. The auto configuration converter makes one
 * daily scenario per profile, taking its start time from the profile, from a matching existing
 * scenario, or from one minute after now. Every scenario stores its action as a JSON string with
 * an empty device id list and status Created. The remaining methods read profile lists, check a
 * start-time string, cancel a scenario's token and answer named-pipe RPC requests.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceProcess;
using System.Collections.Generic;

using Newtonsoft.Json;
using System.Linq;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.AutoProvisioning;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : ServiceBase
    {
        /// <summary>
        /// DeviceMasterSettingsProfile convert to DeviceMasterSettingsScenario
        /// </summary>
        /// <param name="deviceMasterSettingsProfileList">execute DeviceMasterSettings [List]</param>
        /// <returns>DeviceMasterSettingsScenario</returns>
        private List<DeviceActionScenarioData> ConvertDeviceMasterSettingsProfileToDeviceActionScenarioData(List<DeviceMasterSettingsProfile> deviceMasterSettingsProfileList)
        {
            var deviceMasterSettingsScenarioList = new List<DeviceActionScenarioData>();
            var deviceDataList = new List<DeviceData>();

            // The device list is read once per call, and the manager is disposed before the loop,
            // so every profile is matched against the same snapshot.
            using (var dm = new DataService.DeviceManager.DeviceManager(_dataBasePath))
            {
                deviceDataList = dm.GetDeviceList();
            }
            deviceMasterSettingsProfileList.ForEach(x =>
            {
                // A profile is converted only when at least one device's
                // DeviceMasterSettingsProfileId equals its ProfileId. For example, if devices
                // reference ids 3 and 5 and the profiles are 3 and 4, only profile 3 yields a
                // scenario. The id projection is rebuilt for each profile, so the cost grows with
                // profiles times devices.
                if (deviceDataList.Select(device => device.DeviceMasterSettingsProfileId).Contains(x.ProfileId))
                {
                    // The action names only the profile id, and DeviceId is left as an empty list.
                    var actionParameter = new ActionParameter
                    {
                        DeviceId = new List<string> { },
                        InstantTask = new InstantTask
                        {
                            DeviceActionCommon = new DeviceActionCommon
                            {
                                DeviceMasterSettings = new DeviceMasterSettings
                                {
                                    DeviceMasterSettingsProfile = x.ProfileId
                                }
                            }
                        }
                    };
                    // The profile's own schedule object becomes the single entry of the scenario's
                    // schedule list.
                    var scheduleParameter = x.ScheduleParameter;
                    var deviceMasterSettings = new DeviceActionScenarioData
                    {
                        ActionTypeMainId = DeviceActionScenarioData.ActionType.DeviceMasterSettings,
                        ActionTypeSubId = 1,
                        ScheduleParameterList = new List<ScheduleParameter> { scheduleParameter },
                        ActionParameter = Common.Util.JsonUtil.Serialize(actionParameter),
                        Status = DeviceActionScenarioData.TaskStatus.Created
                    };
                    deviceMasterSettingsScenarioList.Add(deviceMasterSettings);
                }
            });

            return deviceMasterSettingsScenarioList;
        }

        /// <summary>
        /// ManageCertificateProfile convert to ManageCertificateScenario
        /// </summary>
        /// <param name="manageCertificateProfileList">execute ManageCertificate [List]</param>
        /// <returns>ManageCertificateScenario</returns>
        private List<DeviceActionScenarioData> ConvertManageCertificateProfileToDeviceActionScenarioData(List<ManageCertificateProfile> manageCertificateProfileList)
        {
            var manageCertificateScenarioList = new List<DeviceActionScenarioData>();
            var deviceDataList = new List<DeviceData>();

            using (var dm = new DataService.DeviceManager.DeviceManager(_dataBasePath))
            {
                deviceDataList = dm.GetDeviceList();
            }
            manageCertificateProfileList.ForEach(x =>
            {
                // The filter is the same as for master settings, but it matches on each device's
                // ManageCertificateProfileId.
                if (deviceDataList.Select(device => device.ManageCertificateProfileId).Contains(x.ProfileId))
                {
                    var actionParameter = new ActionParameter
                    {
                        DeviceId = new List<string> { },
                        InstantTask = new InstantTask
                        {
                            DeviceActionCommon = new DeviceActionCommon
                            {
                                ManageCertificate = new ManageCertificate
                                {
                                    ManageCertificateProfile = x.ProfileId
                                }
                            }
                        }
                    };
                    // The certificate profile's schedule is reused unchanged, as it is for master
                    // settings.
                    var scheduleParameter = x.ScheduleParameter;
                    var manageCertificate = new DeviceActionScenarioData
                    {
                        ActionTypeMainId = DeviceActionScenarioData.ActionType.ManageCertificate,
                        ActionTypeSubId = 1,
                        ScheduleParameterList = new List<ScheduleParameter> { scheduleParameter },
                        ActionParameter = Common.Util.JsonUtil.Serialize(actionParameter),
                        Status = DeviceActionScenarioData.TaskStatus.Created
                    };
                    manageCertificateScenarioList.Add(manageCertificate);
                }
            });

            return manageCertificateScenarioList;
        }

        /// <summary>
        /// ConvertAutoConfigurationProfile ScheduledAutoConfigurationScenario
        /// </summary>
        /// <param name="scheduledProfileList">execute AutoConfiguration [List]</param>
        /// <returns>ScheduledAutoConfigurationScenario</returns>
        private List<DeviceActionScenarioData> ConvertAutoConfigurationProfileToScheduledAutoConfigurationScenario(List<AutoConfigurationProfile> scheduledProfileList, List<DeviceActionScenarioData> scenarioList)
        {
            var scheduledScenarioList = new List<DeviceActionScenarioData>();
            // No device filter applies here, so each auto configuration profile yields exactly one
            // scenario.
            scheduledProfileList.ForEach(x =>
            {
                var actionParameter = new ActionParameter
                {
                    DeviceId = new List<string> { },
                    InstantTask = new InstantTask
                    {
                        DeviceActionCommon = new DeviceActionCommon
                        {
                            AutoConfiguration = new Common.Data.DeviceActionScenario.AutoConfiguration
                            {
                                AutoConfigurationProfile = x.ProfileId
                            }
                        }
                    }
                };
                var startTime = new DateTimeOffset();
                // A start time still in the future is used unchanged. A past or current one falls
                // back to an existing scenario's time or to now plus one minute. For example, at
                // 10:00 a profile starting at 09:00 gets 10:01, unless a matching scenario holds a
                // start time such as 08:30, which then wins.
                if (x.StartDateTime > DateTimeOffset.Now) {
                    startTime = x.StartDateTime;
                }
                else
                {
                    startTime = DateTimeOffset.Now + new TimeSpan(0, 0, 1, 0);
                    // The whole existing list is scanned without stopping. If several scenarios
                    // match the profile, the last match with a schedule sets the start time.
                    scenarioList.ForEach(y =>
                    {
                        // Only scenarios with the AutoConfiguration main type and sub id 1 are
                        // compared, which is the pair this method itself produces.
                        if (y.ActionTypeMainId == DeviceActionScenarioData.ActionType.AutoConfiguration && y.ActionTypeSubId == 1)
                        {
                            var existActionParameter = Common.Util.JsonUtil.Deserialize<ActionParameter>(y.ActionParameter);
                            // The null-conditional skips scenarios whose action has no
                            // AutoConfiguration block. InstantTask and DeviceActionCommon are
                            // dereferenced directly.
                            var existAutoConfigurationProfile = existActionParameter.InstantTask.DeviceActionCommon.AutoConfiguration?.AutoConfigurationProfile;
                            if (existAutoConfigurationProfile != null && existAutoConfigurationProfile == x.ProfileId)
                            {
                                // Only the first schedule entry is consulted. An empty schedule
                                // list leaves the one-minute default in place.
                                var scheduleParameter = y.ScheduleParameterList.FirstOrDefault();
                                if(scheduleParameter != null)
                                {
                                    startTime = scheduleParameter.StartTime;
                                }
                            }
                        }
                    });
                }
                var scheduleParameterList = new List<ScheduleParameter>
                {
                    new ScheduleParameter
                    {
                        // Each auto configuration scenario repeats daily with interval 1, starting
                        // at the chosen time.
                        Frequency = FrequencyType.Daily,
                        Interval = 1,
                        StartTime = startTime.DateTime
                    }
                };

                var autoConfigurationScenario = new DeviceActionScenarioData
                {
                    ActionTypeMainId = DeviceActionScenarioData.ActionType.AutoConfiguration,
                    ActionTypeSubId = 1,
                    ScheduleParameterList = scheduleParameterList,
                    ActionParameter = Common.Util.JsonUtil.Serialize(actionParameter),
                    Status = DeviceActionScenarioData.TaskStatus.Created
                };
                scheduledScenarioList.Add(autoConfigurationScenario);
            });

            return scheduledScenarioList;
        }


        /// <summary>
        /// Get scheduled AutoDeviceMasterSettingsProfiles  list to DB
        /// </summary>
        /// <returns>AutoDeviceMasterSettingsProfiles list</returns>
        private List<DeviceMasterSettingsProfile> GetDeviceMasterSettingsProfiles()
        {
            // The manager is created and disposed around this single read, and the list is
            // returned after disposal.
            using (var db = new DataService.AutoProvisioningManager.DeviceMasterSettingsManager(_dataBasePath))
            {
                return db.GetDeviceMasterSettingsProfileList();
            }
        }

        /// <summary>
        /// Get scheduled ManageCertificateProfiles  list to DB
        /// </summary>
        /// <returns>ManageCertificateProfiles list</returns>
        private List <ManageCertificateProfile> GetManageCertificateProfiles()
        {
            // Each call opens and disposes its own certificate manager, as the master settings
            // reader does.
            using (var db = new DataService.AutoProvisioningManager.ManageCertificateManager(_dataBasePath))
            {
                return db.GetManageCertificateProfileList();
            }
        }

        /// <summary>
        /// Get scheduled AutoConfigurationProfile profile to DB
        /// </summary>
        /// <returns>scheduled AutoConfigurationProfile profile</returns>
        private List<AutoConfigurationProfile> GetAutoConfigurationProfile()
        {
            // The auto configuration manager is opened and disposed around this single read.
            using (var db = new DataService.AutoProvisioningManager.AutoConfigurationManager(_dataBasePath))
            {
                return db.GetAutoConfigurationProfileList();
            }
        }

        /// <summary>
        /// Start time check
        /// </summary>
        /// <returns>true : valid DateTime false : otherwise</returns>
        private bool StartTimeCheck(string startTime)
        {
            DateTime dateTime;
            // The result only reports whether the string parses as a date and time under the
            // current culture. The parsed value is discarded.
            return DateTime.TryParse(startTime, out dateTime);
        }

        /// <summary>
        /// Cancel processing of running script
        /// </summary>
        private void taskCancel(DeviceActionScenarioData scenario)
        {
            // Cancel only signals the token. Running work stops only if it observes that token.
            // The scenario must already carry a CancellationTokenSource, or this call throws.
            scenario.CancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Receive RPC interface requests and send responses and process mapped methods
        /// </summary>
        /// <param name="revBuf">Receive messages</param>
        /// <param name="pipe">Pipe oper</param>
        /// <returns>Task</returns>
        private async Task RcvRpcAsync(string revBuf, NamedPipeServerRpc pipe)
        {
            // An ordinal, case-sensitive substring test sends any message that contains "rpc"
            // anywhere to the RPC responder. Other messages are ignored without a reply.
            if (revBuf.IndexOf("rpc", StringComparison.Ordinal) != -1)       // First judge whether it is RPC
            {
                // A new JSON-RPC API instance is created for each request, so no handler state
                // carries over between requests.
                await pipe.ResponseToRpcRequestsAsync(new PipeJsonRPCData.PipeJsonRpcApi()).ConfigureAwait(false);
            }
        }
    }
}

/*
 * Exposes editor-related calls over the JSON-RPC pipe, built on the shared DbAccessApi. Unedited
 * device data is handed out from DevInfoWithEditor.EditBefore. Edited data from the caller is
 * queued on EditAfter and turned into a one-device DeviceMaster scenario that applies a generated
 * setting file and is added to the database. Every method catches its exceptions, logs them at
 * debug level, and returns a neutral value instead of throwing.
 */
using System;

using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.DbAccess;
using Umbrella.PF.BusinessLogic.Deploy;

namespace Umbrella.BackgroundService.PipeJsonRPCData
{
    public class PipeJsonRpcApi : DbAccessApi
    {
        /// <summary>
        /// Get of editor data(before edit)
        /// </summary>
        public EditorDevInfo GetFileDataWithEditor()
        {
            try
            {
                // Waits up to one second for an item; if none arrives, the out variable keeps its
                // default and the caller gets null.
                DevInfoWithEditor.EditBefore.TryTake(out EditorDevInfo editorDevInfo, TimeSpan.FromSeconds(1));
                return editorDevInfo;
            }
            catch (Exception e)
            {
                Logger.Debug(LogCategory.JsonRPCPipe, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Editor Data(After edit) Register
        /// </summary>
        public bool SetFileDataWithEditor(EditorDevInfo editorDevInfo)
        {
            try
            {
                // Add runs first, so the edited data stays queued even if registering the scenario
                // below fails.
                DevInfoWithEditor.EditAfter.Add(editorDevInfo);

                var instantTask = new ScheduleParameter()
                {
                    Frequency = FrequencyType.OnStartup,
                    Day = 1,
                    Week = DayOfWeek.Sunday,
                    StartTime = DateTime.Now
                };

                var devices = new System.Collections.Generic.List<string>()
                {
                    editorDevInfo.DeviceId
                };

                var actionParameter = new ActionParameter()
                {
                    DeviceId = devices,
                    InstantTask = new InstantTask
                    {
                        DeviceActionCommon = new DeviceActionCommon
                        {
                            ApplyDeviceSettingFile = new ApplyDeviceSettingFile
                            {
                                SettingFile = "write_" + editorDevInfo.ModelName + "_" + editorDevInfo.Serial + ".edpk",
                                EdpkPassword = editorDevInfo.DevicePassword
                            }
                        },
                        DevicePassword = editorDevInfo.DevicePassword
                    }
                };

                // Scenario creation
                var _ = new System.Collections.Generic.List<DeviceActionScenarioData>
                {
                    new DeviceActionScenarioData
                    {
                        // One DeviceMaster scenario with sub-type 1, scheduled once by the
                        // OnStartup entry and carrying the action parameters serialized as JSON.
                        ActionTypeMainId = DeviceActionScenarioData.ActionType.DeviceMaster,
                        ActionTypeSubId = 1,
                        ScheduleParameterList = new System.Collections.Generic.List<ScheduleParameter>()
                        {
                            instantTask
                        },
                        ActionParameter = JsonUtil.Serialize(actionParameter)
                    }
                };
                // AddScenario signals failure with -1, so any other return counts as success; the
                // database path joins folder and file name with no separator added.
                return !(AddScenario(_, AppInfo.GetDataBaseFolder() + AppInfo.DbFileName) == -1);
            }
            catch (Exception e)
            {
                Logger.Debug(LogCategory.JsonRPCPipe, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Editor Data(Before edit) Delete
        /// </summary>
        public void DeleteEditBeforeData()
        {
            try
            {
                // Discards one pending item without waiting; nothing happens when the collection
                // is empty.
                DevInfoWithEditor.EditBefore.TryTake(out EditorDevInfo _);
            }
            catch (Exception e)
            {
                Logger.Debug(LogCategory.JsonRPCPipe, e.Message);
            }
        }
    }
}

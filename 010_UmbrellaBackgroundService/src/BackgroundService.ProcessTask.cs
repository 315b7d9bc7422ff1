/*
 * Runs the service's non-scenario maintenance work by draining a blocking queue of NonScenarioTask
 * values and sending each one to its handler. Each handler is awaited before the next item is
 * taken, so queued tasks run one at a time in arrival order. The loop ends only when the queue is
 * marked complete. Whatever fills _nonScenarioTaskQueue decides which work runs and how often.
 * Each task is logged at start and end, and an exception from one task is logged without stopping
 * later tasks.
 */
using System;
using System.Threading.Tasks;
using System.ServiceProcess;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Umbrella.Common.Data;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.Log;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Log;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.Common.Data.DeviceActionScenario;

using Umbrella.DataService.DbAccess;

using Umbrella.PF.BusinessLogic;
using Umbrella.PF.BusinessLogic.Contents;

using Umbrella.BackgroundService.Signature;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : ServiceBase
    {
        /// <summary>
        /// Kinds of periodic work that are placed on _nonScenarioTaskQueue and matched to a handler
        /// in ProcessTask; a value with no matching case is logged as started and ended but does
        /// nothing.
        /// </summary>
        private enum NonScenarioTask
        {
            FirmwareUpdateCheck,                    // Firmware Update Check
            ClientAzureCheck,                       // Client Connection Status Check
            ClientInfoUpload,                       // Client Connection Management
            AzureSettingUpload,                     // Network Traffic Transmission Management
            ClientDeviceLog,                        // Print Logs Transmission Management
            ClientNotificationNet,                  // Network Usage Notification
            ClientNotificationUsb,                  // Usb Usage Notification
            DbMaintenance,                          // One-time daily database health check
            AzureInstantTaskMaintenance,            // Execute instant tasks sent from Azure
            CyclicSendBFirstLog,                    // Cyclic task
        }

        private enum ScheduleTask
        {
            /// <summary> Get log from device </summary>
            DeviceLog,
            /// <summary> I / F network side notification </summary>
            NetworkNotification,
            /// <summary> I / F notification of USB side </summary>
            UsbNotification,
            /// <summary> Latest device information acquisition(I/F Network Only) </summary>
            NetworkRefresh,
            /// <summary> Latest device information acquisition(I/F Usb Only) </summary>
            UsbRefresh,
            /// <summary> I / F both sides using latest device information </summary>
            AllRefresh,
            /// <summary> Device List Export </summary>
            ExportDeviceList,
            /// <summary> Scenario other functions(SettingFile Apply,...) </summary>
            DeviceMasterSettings,
            /// <summary> Client Refresh </summary>
            ClientRefresh,
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions; the per-item
        /// try/catch is what keeps a failing task from ending the loop.
        /// </summary>
        private async void ProcessTask()
        {
            // GetConsumingEnumerable blocks while the queue is empty and removes each item as it
            // is yielded; the loop exits only after CompleteAdding is called and the remaining
            // items are drained.
            foreach (var task in _nonScenarioTaskQueue.GetConsumingEnumerable())
            {
                try
                {
                    Logger.Inform(LogCategory.Backup, $"Start {task}");

                    switch (task)
                    {
                        case NonScenarioTask.ClientAzureCheck:
                            await PollingAzureTable();
                            break;
                        case NonScenarioTask.ClientInfoUpload:
                            await AzureCommon.UpdateTableClientAsync(_config.DeepCopyTo());
                            break;
                        case NonScenarioTask.AzureSettingUpload:
                            // Select is lazy, so no upload starts until ToArray enumerates it
                            // below. A null _config leaves uploadTasks null, and the whole step is
                            // skipped.
                            var uploadTasks = _config?.SectionAzureProfile.Select(
                                        async p =>
                                        {
                                            await AzureCommon.UpdateTableTemplateAsync(p, _config.SectionProxy);
                                            // Reads the settings row stored for this profile; the
                                            // upload at the end is skipped only when the row
                                            // exists, parses, and matches the profile.
                                            var (_, exist, setting) = await AzureCommon.GetTableAzureSettingAsync(p, _config.SectionProxy, "BraleNix");
                                            if (setting != null && exist)
                                            {
                                                var azureSetting = JsonUtil.Deserialize<AzureSettings>(setting.NotifyParameter);
                                                if (azureSetting == null)
                                                {
                                                    // A row that fails to parse is logged and then falls
                                                    // through to the upload at the end of the lambda.
                                                    Logger.Error(LogCategory.Reserve, "AzureSettings : Deserialize Failed. Table名 : "
                                                        + AzureUtil.GetContainerName(p.TableUri)
                                                        + " , TableId : "
                                                        + setting.PartitionKey);
                                                }
                                                else
                                                {
                                                    // The table keeps the polling interval in seconds
                                                    // and the profile keeps it in minutes, so a profile
                                                    // value of 5 matches a stored 300; the other three
                                                    // intervals are compared without conversion.
                                                    if (azureSetting.ClientNetworkInterval == p.ClientNetworkInterval
                                                        && azureSetting.ClientUsbInterval == p.ClientUsbInterval
                                                        && azureSetting.ConnectionPollingInterval == p.ConnectionPollingInterval * 60 // minTo sec
                                                        && azureSetting.ConnectionLogInterval == p.ConnectionLogInterval)
                                                    {
                                                        // Returning here completes this profile's task
                                                        // without rewriting a setting that has not changed.
                                                        return;
                                                    }
                                                }
                                            }

                                            await AzureCommon.UpdateTableAzureSettingsAsync(p, _config.SectionProxy);
                                        });
                            if (uploadTasks != null)
                            {
                                // Task.Delay(-1) never completes, so this waits until every
                                // profile's task has finished; WhenAny returns the finished
                                // WhenAll task without awaiting it, so an upload exception is not
                                // rethrown into the catch below.
                                await Task.WhenAny(Task.WhenAll(uploadTasks.ToArray()), Task.Delay(-1)).ConfigureAwait(false);
                            }
                            break;
                        case NonScenarioTask.FirmwareUpdateCheck:
                            await DoFirmwareUpdateCheck();
                            break;
                        case NonScenarioTask.ClientDeviceLog:
                            await DoAzureClientDeviceLogAsync();
                            break;
                        case NonScenarioTask.ClientNotificationNet:
                            await DoAzureClientNotificationAsync(CommunicationTarget.Network);
                            break;
                        case NonScenarioTask.ClientNotificationUsb:
                            await DoAzureClientNotificationAsync(CommunicationTarget.Usb);
                            break;
                        case NonScenarioTask.DbMaintenance:
                            await DoDbMaintenance();
                            break;
                        case NonScenarioTask.AzureInstantTaskMaintenance:
                            await DoAzureInstantTaskMaintenance();
                            break;
                        case NonScenarioTask.CyclicSendBFirstLog:
                            await DoCyclicSendBFirstLog();
                            break;
                    }

                    Logger.Inform(LogCategory.Backup, $"End {task}");

                }
                catch (Exception e)
                {
                    // The task name and full exception text are logged, and the loop moves on to
                    // the next queued item.
                    Logger.Error(LogCategory.Backup, $"{task} : {e}");
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.BackgroundService.DeviceActionScenario.Discovery;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskStatus;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.DataService.TaskStatusManager;
using static Umbrella.Common.ApplicationCommunication.Command.UmbrellaCommand;
using AzureSettings = Umbrella.Common.Data.Azure.AzureSettings;
using Path = System.IO.Path;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : ServiceBase
    {
        /// <summary>
        /// Consumes the non-scenario queue on one worker thread. Each item is dispatched by
        /// ActionType and ActionSubType, and combinations not listed do nothing.
        /// </summary>
        private async void backgroundWorkerCyclicNonScenarioTask_DoWork(object sender, DoWorkEventArgs e)
        {
            foreach (var tmpScenario in _nonScenarioTaskQueue.GetConsumingEnumerable())
            {
                var sw = new Stopwatch();
                sw.Start();
                NonScenarioTask task = (NonScenarioTask)tmpScenario;

                var isSpooler = task.ActionType == 
                    DeviceActionScenarioData.ActionType.NotificationSetting && 
                    task.ActionSubType == DeviceActionScenarioData.ActionTypeSubNotificationSetting.UsbSetting;
                // USB notification tasks wait for a running import to end, polling once per
                // second, so they are not lost. All other tasks are dropped while an import runs.
                if (isSpooler)
                {
                    while (_importProcessing)
                    {
                        await Task.Delay(1000);
                    }
                }
                else
                {
                    if (_importProcessing)
                    {
                        // A dropped task skips the try block, so Standby is not called for it.
                        continue;
                    }
                }

                try
                {
                    switch (task.ActionType)
                    {
                        case DeviceActionScenarioData.ActionType.ProductRegistration:
                            switch (task.ActionSubType)
                            {
                                case DeviceActionScenarioData.ActionTypeSubProductRegistration.AutoProductRegistration:
                                    await DoAutoAddDeviceAsync();
                                    break;
                            }

                            break;
                        case DeviceActionScenarioData.ActionType.NotificationSetting:
                            switch (task.ActionSubType)
                            {
                                case DeviceActionScenarioData.ActionTypeSubNotificationSetting.NetworkSetting:
                                    await DoNotificationNetworkAsync();
                                    break;
                                case DeviceActionScenarioData.ActionTypeSubNotificationSetting.UsbSetting:
                                    await DoNotificationUsbAsync();
                                    break;
                            }
                            break;
                        case DeviceActionScenarioData.ActionType.ClientSettingManagement:
                            switch (task.ActionSubType)
                            {
                                case DeviceActionScenarioData.ActionTypeSubClientSettingManagement.RefreshTask:
                                    // The dequeued item is cast to the concrete refresh type. An
                                    // item of another type raises InvalidCastException, which the
                                    // general catch logs.
                                    var refreshTask = (RefreshTask)tmpScenario;
                                    switch (task.NonScenarioTaskType)
                                    {
                                        case NonScenarioTask.TaskType.NetworkConfig:
                                            // Only a Scheduled task runs. It is marked Running
                                            // before the await, so a second queued reference to
                                            // the same task is skipped.
                                            if (refreshTask.Status == NonScenarioTask.TaskStatus.Scheduled)
                                            {
                                                refreshTask.Status = NonScenarioTask.TaskStatus.Running;
                                                await DoClientConfigNetwork(refreshTask);
                                            }
                                            break;
                                        case NonScenarioTask.TaskType.UsbConfig:
                                            if (refreshTask.Status == NonScenarioTask.TaskStatus.Scheduled)
                                            {
                                                refreshTask.Status = NonScenarioTask.TaskStatus.Running;
                                                await DoClientConfigUsb(refreshTask);
                                            }
                                            break;
                                    }
                                    break;
                                case DeviceActionScenarioData.ActionTypeSubClientSettingManagement.UiLangRefreshTask:
                                    var uiLangRefreshTask = (UiLangRefreshTask)tmpScenario;
                                    switch (task.NonScenarioTaskType)
                                    {
                                        case NonScenarioTask.TaskType.UiLang:
                                            if (uiLangRefreshTask.Status == NonScenarioTask.TaskStatus.Scheduled)
                                            {
                                                uiLangRefreshTask.Status = NonScenarioTask.TaskStatus.Running;
                                                await DoUiLangRefreshAsync(uiLangRefreshTask);
                                            }
                                            break;
                                    }
                                    break;
                            }
                            break;
                        case DeviceActionScenarioData.ActionType.AutoConfigure:
                            await DoAutoDeviceConfigureAndCheckAsync(task);
                            break;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is logged at Inform level, not as an error. The finally block
                    // still runs before continue takes effect.
                    Logger.Inform(LogCategory.DiscoverProcessing,
                        $"Non Scenario : Cancel {tmpScenario.ActionType}({tmpScenario.ActionSubType})");
                    continue;
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.DiscoverProcessing,
                        $"Non Scenario Task Error {tmpScenario.ActionType}({tmpScenario.ActionSubType}):{ex.Message}" +
                        $"\r\n{ex.StackTrace}");
                    continue;
                }
                finally
                {
                    // Standby runs for every task that entered the try block, whether it
                    // succeeded, was cancelled or failed.
                    await Standby(tmpScenario);
                    sw.Stop();
                }

                // This end log is written only on success, because both catch blocks continue past
                // it.
                Logger.Debug(LogCategory.DiscoverProcessing,
                    $"End {tmpScenario.ActionType}({tmpScenario.ActionSubType})");
            }
        }
    }
}

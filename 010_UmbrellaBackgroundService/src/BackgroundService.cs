/*
 * Runs as a Windows service that, on start, sets up logging, checks the signatures of the files in
 * its folder, opens two named-pipe servers, starts three background workers and then prepares the
 * database and the in-memory profile and scenario lists. SetScheduleDataAndMore is the reload
 * path: it re-reads the user settings ini, rebuilds _scenarioList from the database, resets timer
 * intervals and regenerates the scheduled-task scenarios through UpdateScheduledTaskScenario. Each
 * shared list has its own lock object, and OnStart holds _scenarioListLock for the whole reload
 * and scenario update sequence. _config is only set by a successful SetScheduleDataAndMore, so the
 * steps after it in OnStart depend on that call having run first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Umbrella.BackgroundService.AutoConfiguration;
using Umbrella.BackgroundService.Signature;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Log;
using Umbrella.Common.Message;
using Umbrella.Common.ServiceSetting;
using Umbrella.Common.Util;
using Umbrella.Common.Util.DeviceActionScenarioData;
using Umbrella.Common.Util.Http;
using Umbrella.DataService.DbManager;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.DeviceLogManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.DiscoveryAutomationManager;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.DataService.TaskLogManager;

#pragma warning disable CS1591

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : ServiceBase
    {
        private IContainer components;
        /// <summary>
        /// Disabled at the start of SetScheduleDataAndMore and enabled again only on its success
        /// path, so a failed settings load leaves scheduling stopped; OnStop also disables it.
        /// </summary>
        private System.Timers.Timer schedule_timer;
        private System.Timers.Timer oauth_refresh_timer;
        private System.Timers.Timer notification_network_timer;
        private System.Timers.Timer notification_usb_timer;
        private System.Timers.Timer refresh_network_timer;
        private System.Timers.Timer refresh_usb_timer;
        private BackgroundWorker backgroundWorkerScheduleTask;
        private BackgroundWorker backgroundWorkerDiscovery;
        private BackgroundWorker backgroundWorkerInstantTask;
        private BackgroundWorker backgroundWorkerCyclicNonScenarioTask;
        /// <summary>
        /// SetScheduleDataAndMore refills this list in place with Clear and AddRange, and the
        /// Update methods in OnStart reassign it, all while _scenarioListLock is held there.
        /// </summary>
        private List<DeviceActionScenarioData> _scenarioList = new List<DeviceActionScenarioData>();
        private List<DeviceMasterSettingsProfile> _deviceMasterSettingsProfileList = new List<DeviceMasterSettingsProfile>();
        private List<ManageCertificateProfile> _manageCertificateProfileList = new List<ManageCertificateProfile>();
        /// <summary>
        /// Producer/consumer queues: BlockingCollection lets a worker block on an empty queue until
        /// an item is added; schedule items carry a task id alongside the task.
        /// </summary>
        private readonly BlockingCollection<(ScheduleTask scheduleTask, string taskId)> _scheduleTaskQueue = new BlockingCollection<(ScheduleTask scheduleTask, string taskId)>();
        private readonly BlockingCollection<DeviceActionScenarioData> _instantTaskQueue = new BlockingCollection<DeviceActionScenarioData>();
        private readonly BlockingCollection<NonScenarioTask> _nonScenarioTaskQueue = new BlockingCollection<NonScenarioTask>();
        /// <summary>
        /// Null until the first successful settings load; replaced on every reload.
        /// </summary>
        private ConfigurationControl _config;
        /// <summary>
        /// Holds the settings that were current before the latest reload, so
        /// UpdateCyclicScheduleTaskBaseDateTime can compare old and new values; null after the
        /// first load.
        /// </summary>
        private ConfigurationControl _preConfig;
        private string _dataBasePath;
        private NamedPipeServerManager _servers;
        private NamedPipeServerRpcManager _serversRpc;
        private string _commandBuffer;
        private bool _shouldExecuteOnce = true;
        private bool _importProcessing;
        private const int ImportWaitCount = 40;
        private const int ImportWaitSpan = 30 * 1000;
        private const int CyclicSendBFirstLogSpan = 15;
        private bool _scheduleTaskProcessing;
        private bool _onStartCheck;
        private bool _isDiscoverBusy;
        private bool _isRefreshBusy;
        private bool _isClientRefreshBusy;
        private bool _isClientPollingBusy;
        private bool _isRemoveOldFlowFromAutoConfigProfile;
        /// <summary>
        /// Starts at service start time; OnStart replaces it with the stored
        /// ScheduleCheckLastUpdate when the platform data has one.
        /// </summary>
        private DateTime _scheduleTaskLastCheckedDateTime = DateTime.Now;
        private List<AutoConfigurationProfile> _autoConfigurationProfileList = new List<AutoConfigurationProfile>();
        /// <summary>
        /// Each profile list and the scenario list has its own lock, so loading one list does not
        /// block readers of another.
        /// </summary>
        private readonly object _scenarioListLock = new object();
        private readonly object _dmsProfileListLock = new object();
        private readonly object _mcProfileListLock = new object();
        private readonly object _acProfileListLock = new object();

        public BackgroundService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Startup runs in a fixed order and returns early at each failure: a signature, pipe or
        /// customer-uuid failure calls OnStop first, while a folder or database failure only logs
        /// and returns.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // The four text appenders all write to the database folder; the first pair goes to
            // Logger.Init as the service appenders and the second pair as the client appenders.
            var textLogSetting = new TextAppenderSettings
            {
                AppenderName = "textLog",
                FolderPath = AppInfo.GetDataBaseFolder(),
            };

            var traceLogSetting = new TextAppenderSettings
            {
                AppenderName = "traceLog",
                FolderPath = AppInfo.GetDataBaseFolder(),
            };

            var textLogClientSetting = new TextAppenderSettings
            {
                AppenderName = "textLogClient",
                FolderPath = AppInfo.GetDataBaseFolder(),
            };

            var traceLogClientSetting = new TextAppenderSettings
            {
                AppenderName = "traceLogClient",
                FolderPath = AppInfo.GetDataBaseFolder(),
            };

            // HTML application log under the user folder's applilog directory, recording from
            // Debug level up.
            var htmlSetting = new HtmlLogSettings
            {
                LogFolderPath = AppInfo.UserFolder + @"\applilog\",
                LogFolderPathSub = null,
                Level = LogLevel.Debug
            };

            var textAppenderSettingsList = new List<TextAppenderSettings>
            {
                textLogSetting,
                traceLogSetting
            };

            var textAppenderSettingsListClient = new List<TextAppenderSettings>
            {
                textLogClientSetting,
                traceLogClientSetting
            };

            // Logger.Init has to come before every Logger call below, including the
            // signature-check error path.
            Umbrella.Common.Log.Logger.Init("BRAdmin", "BRAdminLogSemaphore", "Service", htmlSetting, textAppenderSettingsList, textAppenderSettingsListClient);
            Umbrella.Common.Log.Logger.LogBasicInfo(AppInfo.Pro4RegistryPath);

            #region Check Signature
            try
            {
                // Any exception from the signature check logs the message, stops the service and
                // returns before pipes, workers or the database are touched.
                WinVerifyTrustClass.VerifySignatureCurrentFolderAndSubFolder();
            }
            catch (Exception e)
            {
                Common.Log.Logger.Error(LogCategory.General, "Internal error. " + e.Message);
                OnStop();
                return;
            }
            #endregion

            // Services start with the system's default working directory, so this points relative
            // paths at the application's install folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.SetupInformation.ApplicationBase);

            _dataBasePath = AppInfo.GetDataBaseFolder() + AppInfo.DbFileName;
            try
            {
                // CreateDirectory does nothing when the folder already exists; if it throws,
                // startup ends here without opening pipes or starting workers.
                Directory.CreateDirectory(AppInfo.GetDataBaseFolder());
            }
            catch (Exception e)
            {
                Common.Log.Logger.Fatal(LogCategory.Service, e.Message);
                return;
            }

            Common.Log.Logger.Debug(LogCategory.General, "DB Path:" + _dataBasePath);

            try
            {
                // Plain messages go to Rcv and RPC requests to RcvRpcAsync; if either constructor
                // throws, the service is stopped before any worker starts.
                _servers = new NamedPipeServerManager(3, Rcv);
                _serversRpc = new NamedPipeServerRpcManager(3, RcvRpcAsync);
            }
            catch (Exception e)
            {
                Common.Log.Logger.Fatal(LogCategory.Service, e.Message);
                OnStop();
                return;
            }

            // A missing or empty customer uuid in the registry stops the service before the
            // workers start.
            if (string.IsNullOrEmpty(AppInfo.GetCustomerRegistryUuid(AppInfo.Pro4RegistryPath)))
            {
                Common.Log.Logger.Error(LogCategory.Service, "Not found Customer Registry Uuid");
                OnStop();
                return;
            }

            // The workers start before the database is prepared, so the lists they may touch are
            // filled later under their locks.
            backgroundWorkerScheduleTask.RunWorkerAsync();
            backgroundWorkerInstantTask.RunWorkerAsync();
            backgroundWorkerCyclicNonScenarioTask.RunWorkerAsync();

            #region Prepare DB
            _onStartCheck = true;

            try
            {
                using (var dbManager = new DbManager(_dataBasePath))
                {
                    // If the database does not accept the expected password it is changed to it;
                    // any exception here logs at debug level and ends startup, leaving the lists
                    // and settings unloaded.
                    if (!dbManager.CheckPassword(_dataBasePath, AppInfo.GetDbName()))
                    {
                        dbManager.ChangePassword(_dataBasePath, AppInfo.GetDbName());
                        Common.Log.Logger.Debug(LogCategory.Service, "DB Name Changed");
                    }
                }
            }
            catch (Exception)
            {
                Common.Log.Logger.Debug(LogCategory.Service, "DB Error");
                return;
            }

            // This manager is only used to trim device logs to the latest entry, but its using
            // block encloses the rest of startup.
            using (var mng = new DeviceLogManager(_dataBasePath))
            {
                mng.RemoveDeviceLogExceptForLatestOne();

                // Each profile list is loaded under its own lock before the scenario section,
                // because the Update methods below read these lists.
                lock (_acProfileListLock)
                {
                    _autoConfigurationProfileList = GetAutoConfigurationProfile();
                }

                using (var taskMng = new TaskLogManager(_dataBasePath))
                {
                    taskMng.RemoveAutoConfigTaskLogExceptForLatestOne();
                    taskMng.MigrateSomeDetailToTaskLogData();

                    lock (_dmsProfileListLock)
                    {
                        _deviceMasterSettingsProfileList = GetDeviceMasterSettingsProfiles();
                    }

                    lock (_mcProfileListLock)
                    {
                        _manageCertificateProfileList = GetManageCertificateProfiles();
                    }

                    lock (_scenarioListLock)
                    {
                        #region Scheduled Task
                        // With firstStart true, stored firmware download and IP address
                        // confirmation tasks are deleted; a non-zero result means the settings ini
                        // failed to load, which is logged while startup goes on without _config.
                        if (SetScheduleDataAndMore(true) != 0)
                        {
                            Common.Log.Logger.Fatal(LogCategory.Service, "SetScheduleDataAndMore Error");
                        }

                        // Each Update returns a list that is assigned back, so device master
                        // settings, certificate and auto-configuration scenarios are merged in
                        // this order onto the reloaded list.
                        _scenarioList = UpdateDeviceMasterSettingsScenario(_scenarioList, _deviceMasterSettingsProfileList);

                        _scenarioList = UpdateManageCertificateScenario(_scenarioList, _manageCertificateProfileList);

                        _scenarioList = UpdateScheduledAutoConfigurationScenario(_scenarioList, _autoConfigurationProfileList);
                        #endregion
                    }

                    // This conversion and the profile-name update read _config, which is only
                    // available once SetScheduleDataAndMore has succeeded above.
                    AutoConfigurationHelper.ConvertDiscoveryAutomationDataToAutoConfigurationProfile(_dataBasePath, _config);

                    _isRemoveOldFlowFromAutoConfigProfile = AutoConfigurationHelper.RemoveOldFlowFromAutoConfigProfile(_dataBasePath);

                    DiscoveryAutomationManager.UpdateDiscoveryAutomationProfilesName(_config, _dataBasePath);

                    // The null check covers a first settings load that failed and left _config
                    // unset.
                    _config?.OutputIniFileToLog();

                    ExecuteFirmwareUpdateCheckNowIfNeed(_dataBasePath);

                    ProtocolSetup.SetTlsVersion();

                    PlatformData platformData;

                    using (var mng2 = new PlatformDataManager(_dataBasePath))
                    {
                        platformData = mng2.GetPlatformData();
                    }

                    // With no platform data stored, startup ends here and the last-checked time
                    // keeps its start-time value.
                    if (platformData == null)
                    {
                        return;
                    }

                    // MinValue is read as "never recorded", so only a real stored time replaces
                    // the default.
                    if (platformData.ScheduleCheckLastUpdate != DateTimeOffset.MinValue)
                    {
                        _scheduleTaskLastCheckedDateTime = platformData.ScheduleCheckLastUpdate.DateTime;
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Stops only the schedule timer and the two pipe servers; the null checks let the early
        /// failure paths in OnStart call this before the pipes exist.
        /// </summary>
        protected override void OnStop()
        {
            schedule_timer.Enabled = false;
            _servers?.Close();
            _serversRpc?.Close();
            Common.Log.Logger.Inform(LogCategory.Service, "Service stop.");
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds without DEBUG;
        /// Debugger.Launch asks for a debugger to attach.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebuggerLaunch()
        {
            Debugger.Launch();
        }

        /// <summary>
        /// Returns 0 after reloading settings, timers and scheduled scenarios, or -1 when the
        /// settings ini cannot be parsed for any reason other than a missing file; on -1, _config,
        /// _preConfig and _scenarioList keep their earlier values, and the scenario list has
        /// already been reloaded.
        /// </summary>
        private int SetScheduleDataAndMore(bool firstStart = false)
        {
            Common.Log.Logger.Debug(LogCategory.Service, "run SetScheduleDataAndMore.");
            schedule_timer.Enabled = false;

            using (var mng = new DeviceActionScenarioManager(_dataBasePath))
            {
                //DBのScheduledTaskはすべて取得
                var dbListAll = mng.GetDeviceActionScenario(DeviceActionScenarioManager.DeviceActionScenarioAllGet);

                // Each stored scenario is replaced by the in-memory object with the same id when
                // one exists, so state held on those objects survives a reload; in-memory
                // scenarios with no stored row are dropped.
                var addList = new List<DeviceActionScenarioData>();
                dbListAll.ForEach(scenario =>
                {
                    //起動直後
                    if (firstStart)
                    {
                        // On first start these two task types are deleted from the database (when
                        // they have an id) and never added; the return skips to the next scenario
                        // in ForEach.
                        if (scenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.FirmwareDownload || scenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.DeviceIPAddressConfirmation)
                        {
                            Common.Log.Logger.Warn(LogCategory.Service, $"start remove task : {scenario.ActionTypeMainId}");
                            if (scenario.DeviceActionScenarioId != null)
                            {
                                mng.RemoveDeviceActionScenario((long)scenario.DeviceActionScenarioId);
                                Common.Log.Logger.Warn(LogCategory.Service, $"remove task : {scenario.ActionTypeMainId}");
                            }
                            return;
                        }
                    }

                    var tmp = _scenarioList?.FirstOrDefault(x => x.DeviceActionScenarioId == scenario.DeviceActionScenarioId);
                    addList.Add(tmp ?? scenario);
                });

                // Refilling in place keeps the same list instance rather than assigning a new one.
                _scenarioList.Clear();
                _scenarioList.AddRange(addList);

                // A load that normalised values (NormalModified; default SNMPv3 settings give it on every load) is read as a success, as the import does.
                (ConfigurationControlBase.ParseIniFileError parseIniFileError, List<string> errorKeyList, ConfigurationControl configurationControl) confSet = ServiceSettingManager.GetSettingData(AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, @"\user"));
                if (confSet.parseIniFileError != ConfigurationControlBase.ParseIniFileError.ParseSuccess && confSet.parseIniFileError != ConfigurationControlBase.ParseIniFileError.NormalModified)
                {
                    // A missing ini is written out from the returned configuration, and that
                    // configuration is then used as the loaded settings.
                    if (confSet.parseIniFileError == ConfigurationControlBase.ParseIniFileError.FileNotFound)
                    {
                        _ = ServiceSettingManager.SetSettingData(confSet.configurationControl, AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, @"\user"));
                    }
                    else
                    {
                        Common.Log.Logger.Error(LogCategory.Setting, ConfigurationMessage.MakeMessage(confSet.parseIniFileError, confSet.errorKeyList).Replace(Environment.NewLine, string.Empty));
                        // For any other parse error the four status timers are stopped too, and
                        // with schedule_timer already off only the OAuth timer keeps running.
                        notification_network_timer.Enabled = false;
                        notification_usb_timer.Enabled = false;
                        refresh_network_timer.Enabled = false;
                        refresh_usb_timer.Enabled = false;
                        return -1;
                    }
                }

                _preConfig = _config;

                _config = confSet.configurationControl;

                // Example: 30 days gives 30 × 86,400,000 = 2,592,000,000 ms, which is capped at
                // Int32.MaxValue, the largest interval the timer accepts.
                double OAuthRefreshIntervalMiliSecond = Math.Min(TimeSpan.FromDays(_config.SectionEmailServerSettings.OAuthRefreshIntervalDay).TotalMilliseconds, int.MaxValue);

                // Disabling and re-enabling restarts the countdown, so the timer is touched only
                // when the interval actually changed.
                if (Math.Abs(oauth_refresh_timer.Interval - OAuthRefreshIntervalMiliSecond) > 0.001)//doubleの誤差を考慮して比較する
                {
                    oauth_refresh_timer.Enabled = false;
                    oauth_refresh_timer.Interval = OAuthRefreshIntervalMiliSecond;
                    oauth_refresh_timer.Enabled = true;
                }

                schedule_timer.Enabled = true;
                notification_network_timer.Enabled = false;
                // The configured period is in minutes, times 60,000 ms; for example 15 gives
                // 900,000 ms. Disabling before setting the interval makes each reload restart the
                // countdown from a full period.
                notification_network_timer.Interval = _config.SectionDeviceStatus.NetworkPeriod * 1000 * 60;
                notification_network_timer.Enabled = true;

                notification_usb_timer.Enabled = false;
                notification_usb_timer.Interval = _config.SectionDeviceStatus.UsbPeriod * 1000 * 60;
                notification_usb_timer.Enabled = true;

                // The refresh timers run only when status refresh is enabled; otherwise both stay
                // off whatever their intervals.
                if (_config.SectionPreferences.StatusRefreshEnable)
                {
                    refresh_network_timer.Enabled = false;
                    refresh_usb_timer.Enabled = false;

                    refresh_network_timer.Interval = _config.SectionPreferences.StatusRefreshNetworkInterval * 1000 * 60;
                    refresh_usb_timer.Interval = _config.SectionPreferences.StatusRefreshUsbInterval * 1000 * 60;

                    refresh_network_timer.Enabled = true;
                    refresh_usb_timer.Enabled = true;
                }
                else
                {
                    refresh_network_timer.Enabled = false;
                    refresh_usb_timer.Enabled = false;
                }

                // The cyclic base times are updated from the old and new settings before the
                // scheduled-task scenarios are regenerated from the new ones.
                UpdateCyclicScheduleTaskBaseDateTime(_config, _preConfig, _dataBasePath);

                UpdateCyclicNoScenarioTaskBaseDateTime();

                SetCyclicNoScenarioTaskNextDateTime();

                _scenarioList = UpdateScheduledTaskScenario(mng, _scenarioList, _config);

                UpdateClientProgressDataEndTime();
            }

            Common.Log.Logger.Inform(LogCategory.Service, "Reload Settings");
            return 0;
        }

        /// <summary>
        /// Rebuilds every scheduled-task scenario from config: collects the new tasks from four
        /// sources, removes all schedule-task scenarios from the list and the database, stores the
        /// new ones and reads them back. The same list is changed and returned.
        /// </summary>
        private List<DeviceActionScenarioData> UpdateScheduledTaskScenario(DeviceActionScenarioManager mng, List<DeviceActionScenarioData> scenarioList, ConfigurationControl config)
        {
            var scheduleList = ConvertDeviceLogConfig2ScheduleTask(config, mng);
            scheduleList.AddRange(ConvertDeviceStatusToScheduleTask(config, mng));
            scheduleList.AddRange(ConvertDeviceListProfileToScheduleTask(config, mng));
            var scheduleTask = ConvertDiscoveryConfig2ScheduleTask(config);
            if (scheduleTask != null)
            {
                scheduleList.Add(scheduleTask);
            }

            var removeList = SearchScheduledTaskScenario(scenarioList);
            removeList.ForEach(x =>
            {
                _ = scenarioList.Remove(x);
            });

            RemoveScheduledTaskFromDb(mng, removeList);
            // A non-zero result from the insert makes the pipe server tell connected clients to
            // update their scenario list.
            if (mng.AddDeviceActionScenario(scheduleList) != 0)
            {
                _servers?.Write(UmbrellaCommand.CreateUpdateScenarioListCommand(false).ToJson());
            }
            // The new tasks are read back from the database, not taken from scheduleList, so the
            // list holds the stored objects with their assigned ids.
            IEnumerable<DeviceActionScenarioData> addList = mng.GetDeviceActionScenario(DeviceActionScenarioManager.DeviceActionScenarioAllGet).Where(DeviceActionScenarioDataUtil.JudgeScheduleTask);
            scenarioList.AddRange(addList);
            return scenarioList;
        }

        private static List<DeviceActionScenarioData> SearchScheduledTaskScenario(List<DeviceActionScenarioData> scenarioList)
        {
            return scenarioList.Where(DeviceActionScenarioDataUtil.JudgeScheduleTask).ToList();
        }

        private static void RemoveScheduledTaskFromDb(DeviceActionScenarioManager mng, List<DeviceActionScenarioData> scheduleTaskScenarioList)
        {
            // Scenarios with no id were never stored and are skipped; the rest are deleted in a
            // single call.
            var deleteIdList = scheduleTaskScenarioList.Where(x => x.DeviceActionScenarioId is not null).Select(y => Convert.ToInt64(y.DeviceActionScenarioId)).ToList();
            mng.RemoveDeviceActionScenario(deleteIdList);
        }

        /// <summary>
        /// Removes deleted profile ids from each device's log-collection or notification profile
        /// list and saves only the devices that changed, updating just the matching property. Other
        /// action types and an empty delList change nothing. Example: a device with log profiles
        /// [a, b] and delList [b] ends with [a] and is saved.
        /// </summary>
        private void CheckExistingProfile(DeviceManager mng, List<DeviceData> deviceList, List<string> delList, DeviceActionScenarioData.ActionType type)
        {
            string targetProperty;
            if (type == DeviceActionScenarioData.ActionType.DeviceLogCollection)
            {
                targetProperty = "DeviceLogProfilesString";
            }
            else if (type == DeviceActionScenarioData.ActionType.Notification)
            {
                targetProperty = "NotificationProfilesString";
            }
            else
            {
                return;
            }

            if (delList.Any())
            {
                var updateDeviceList = new List<DeviceData>();
                deviceList.ForEach(x =>
                {
                    var change = false;
                    delList.ForEach(delId =>
                    {
                        if (type == DeviceActionScenarioData.ActionType.DeviceLogCollection)
                        {
                            if (x.DeviceLogProfiles.Contains(delId))
                            {
                                _ = x.DeviceLogProfiles.Remove(delId);
                                change = true;
                            }
                        }
                        else if (type == DeviceActionScenarioData.ActionType.Notification)
                        {
                            if (x.NotificationProfiles.Contains(delId))
                            {
                                _ = x.NotificationProfiles.Remove(delId);
                                change = true;
                            }
                        }
                    });

                    if (change)
                    {
                        updateDeviceList.Add(x);
                    }
                });
                if (updateDeviceList.Any())
                {
                    _ = mng.UpdateDeviceIncludeName(updateDeviceList, new List<string> { targetProperty });
                }
            }
        }

        /// <summary>
        /// Returns one Discover scenario holding a schedule parameter for each target schedule
        /// entry, or null when there are none, which UpdateScheduledTaskScenario skips.
        /// </summary>
        private DeviceActionScenarioData ConvertDiscoveryConfig2ScheduleTask(ConfigurationControl config)
        {
            var res = config.SectionDeviceTargetSchedule.Select(schedule => MakeScheduleParameter(schedule, DeviceActionScenarioData.ActionType.Discover)).ToList();
            return !res.Any()
                ? null
                : new DeviceActionScenarioData
                {
                    ActionTypeMainId = DeviceActionScenarioData.ActionType.Discover,
                    ScheduleParameterList = res,
                    ActionParameter = string.Empty,
                    Status = DeviceActionScenarioData.TaskStatus.enable
                };
        }
    }
}

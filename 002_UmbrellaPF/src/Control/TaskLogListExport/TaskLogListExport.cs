/*
 * Turns a list of task log records into CSV rows and writes them to a file. TaskLogListExportToCsv
 * runs the work on a thread-pool task and switches the UI culture to en-GB while it runs. It calls
 * ConvertTaskLogDataToTaskLogDataResult, passes the rows to CsvUtil.MakeTaskLogDataCsv and writes
 * the text only when that call succeeds. The conversion keeps finished tasks only, orders them by
 * finish time and expands each task into one row per device detail from GetDeviceDetails. The
 * file-path and sub-name columns come from the JSON stored in each task's CommentText, parsed by
 * GetAppliedFilePathAndSubName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Log;
using Umbrella.Common.Message;
using Umbrella.Common.ServiceSetting;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;
using Umbrella.Common.Util.TaskLogData;
using static Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;
using TaskStatus = Umbrella.Common.Data.TaskLog.TaskStatus;

namespace Umbrella.PF.Control.TaskLogListExport
{
    /// <summary>
    /// Task log list csv export
    /// </summary>
    public static class TaskLogListExport
    {
        private const string DateFormatString = "ddd MMM dd HH:mm:ss yyyy";

        /// <summary>
        /// Export task log list to csv file
        /// </summary>
        public static async Task<(bool, string)> TaskLogListExportToCsv(
            ConfigurationSectionPreferences preferences, List<TaskLogData> taskLogList, string filePath)
        {
            // The caller gets a (success, message) tuple instead of an exception, because every
            // failure inside the lambda is caught and turned into false plus the exception
            // message.
            return await Task.Run(() =>
            {
                var isResult = false;
                var resultMessage = string.Empty;
                // The caller's UI culture is captured here so it can be put back after the
                // try/catch, whichever path was taken.
                var cultureInfo = CultureInfo.CurrentUICulture;
                try
                {
                    // Any culture-sensitive work in the conversion and CSV building that reads the
                    // UI culture sees en-GB while this block runs, so the output does not depend
                    // on the user's UI language setting.
                    CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
                    // The delimiter comes from the preferences and is turned into its string form
                    // before CSV building. The row list comes from the conversion below, which
                    // returns an empty list rather than throwing.
                    var (success, message, csv) =
                        CsvUtil.MakeTaskLogDataCsv(ConvertTaskLogDataToTaskLogDataResult(taskLogList, preferences),
                            CsvUtil.DelimiterToString(preferences.CsvDelimiter));
                    if (success)
                    {
                        // The true argument makes the encoder emit a UTF-8 byte order mark at the
                        // start of the file.
                        FileUtil.WriteAllText(filePath, csv, new UTF8Encoding(true));
                    }

                    // When CsvUtil reports failure, no file is written and its message is passed
                    // back unchanged.
                    isResult = success;
                    resultMessage = message;
                }
                catch (PathTooLongException ex)
                {
                    // A path that is too long gets its own log text so it can be told apart from
                    // other errors, but the returned result is the same as in the general catch.
                    Logger.Error(LogCategory.PfControl, "TaskLogList write error. : " + ex.Message);

                    isResult = false;
                    resultMessage = ex.Message;
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.PfControl, ex.Message);

                    isResult = false;
                    resultMessage = ex.Message;
                }

                Logger.Debug(LogCategory.PfControl, "Finished creating Column Information List");
                // Restored before returning, so the thread goes back to the culture it had before
                // this export.
                CultureInfo.CurrentUICulture = cultureInfo;

                return (isResult, resultMessage);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Task Log Data から csv の内容を作成するためのデータに変換する
        /// </summary>
        /// <returns>各行のデータ</returns>
        public static List<TaskLogDataResult> ConvertTaskLogDataToTaskLogDataResult(List<TaskLogData> taskLogDataList,
            ConfigurationSectionPreferences preferences)
        {
            var result = new List<TaskLogDataResult>();
            try
            {
                var filterCommon = ServiceSettingManager.GetSettingData(
                    AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, "\\user"));
                // Only tasks whose status passes IsFinishedStatus are kept, ordered ascending by
                // FinishedTime. OrderBy is stable, so tasks with equal finish times keep their
                // input order. A null input list throws here and ends in the catch below, which
                // returns an empty list.
                var showList = taskLogDataList.Where(x => IsFinishedStatus(x.Status)).OrderBy(p => p.FinishedTime).ToList();

                // This writes a static on DeviceDataUtil from the thread's CurrentCulture, not the
                // UI culture switched by the caller. For example, an en-US CurrentCulture gives
                // "M/d/yyyy h:mm tt". The value stays set for any later user of DeviceDataUtil.
                DeviceDataUtil.DateTimeFormatStringOs = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;

                // English is the fallback. The loop compares each LanguageId name with the text of
                // preferences.Lang, so a value with no matching name leaves English in place.
                var lang = MessageConstants.LanguageId.English;
                Enum.GetValues(typeof(MessageConstants.LanguageId)).OfType<MessageConstants.LanguageId>().ToList().ForEach(n =>
                {
                    if (n.ToString() == preferences.Lang.ToString())
                    {
                        lang = n;
                    }
                });

                // Each task adds as many rows as GetDeviceDetails returns for it, which can be
                // zero.
                foreach (var taskLogData in showList)
                {
                    var startTime = DeviceDataUtil.ConvertDateFormat(taskLogData.StartedTime, preferences.DateFormat);
                    // ProfileName stays the task-type column only for remote interlock, auto
                    // configuration and certificate tasks. All other action types replace it with
                    // the localized action-type text in the else branch below.
                    var taskType = taskLogData.ProfileName;

                    // The task-level status text is used in a row only for RemoteInterlockTask.
                    // For every other branch a flag is set, and the per-device result is used
                    // instead.
                    var taskStatus = Message2Str.GetTaskStatus2String(taskLogData.Status, lang);
                    var finishTime = DeviceDataUtil.ConvertDateFormat(taskLogData.FinishedTime, preferences.DateFormat);
                    // Both values are worked out once per task and copied into each of its device
                    // rows.
                    var (appliedFilePath, subName) = GetAppliedFilePathAndSubName(taskLogData, lang);
                    var diviceDetail = new List<(string modelName, string serialNo, string taskDetail, string result)>(
                        GetDeviceDetails(taskLogData, lang));

                    var isAutoConfiguration = false;
                    var isManageCertificate = false;
                    var isInstantTask = false;

                    // The finish time is blanked for these three action types and kept for instant
                    // tasks.
                    if (taskLogData.ActionTypeMainId == ActionType.RemoteInterlockTask)
                    {
                        finishTime = "";
                    }
                    else if (taskLogData.ActionTypeMainId == ActionType.AutoConfiguration)
                    {
                        finishTime = "";
                        isAutoConfiguration = true;
                    }
                    else if (taskLogData.ActionTypeMainId == ActionType.ManageCertificate)
                    {
                        finishTime = "";
                        isManageCertificate = true;
                    }
                    else
                    {
                        isInstantTask = true;

                        taskType = Message2Str.GetActionType2String(
                            taskLogData.ActionTypeMainId,
                            taskLogData.ActionTypeSubId,
                            lang);
                    }

                    // Each device tuple becomes one row that shares the task's type, times and
                    // file path. For example, a certificate task with two devices gives two rows,
                    // each with that device's certificate type as SubTaskType and its own result
                    // as TaskStatus. A remote interlock task instead puts subName and the overall
                    // task status on every row.
                    result.AddRange(diviceDetail.Select(item => new TaskLogDataResult
                    {
                        TaskType = taskType,
                        SubTaskType = isManageCertificate || isAutoConfiguration ? item.taskDetail : subName,
                        TaskStatus = isManageCertificate || isInstantTask || isAutoConfiguration
                                                 ? item.result
                                                 : taskStatus,
                        StartTime = startTime,
                        FinishTime = finishTime,
                        AppliedFilePath = appliedFilePath,
                        ModelName = item.modelName,
                        SerialNumber = item.serialNo
                    }));
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any exception discards every row built so far, including rows from earlier
                // tasks, and an empty list is returned, so the caller still builds a CSV from no
                // data.
                Logger.Error(LogCategory.PfControl, ex.Message);
                Logger.Error(LogCategory.PfControl, "convert task log error");
                return new List<TaskLogDataResult>();
            }
        }

        /// <summary>
        /// Status が [終了, 停止, エラー終了, 中断中] の タスク取得フィルター
        /// </summary>
        internal static bool IsFinishedStatus(TaskStatus status)
        {
            // Completed, Stop, Failed and Offsetting count as finished. Every other status is left
            // out of the export.
            return status == TaskStatus.Completed ||
                   status == TaskStatus.Stop ||
                   status == TaskStatus.Failed ||
                   status == TaskStatus.Offsetting;
        }

        internal static bool IsRemoteTask(TaskLogData taskDataLogData)
        {
            return taskDataLogData.IsRemoteTask;
        }

        /// <summary>
        /// Builds the per-device tuples (model, serial, detail, result) in display order for one
        /// task. Auto configuration reads its devices from the per-filter match results, not from
        /// DeviceResults. A device there that is marked Ignored appears twice: once in the
        /// per-device rows and again in the ignored rows added at the end.
        /// </summary>
        private static IEnumerable<(string modelName, string serialNo, string taskDetail, string result)> GetDeviceDetails(
            TaskLogData taskLogData, MessageConstants.LanguageId lang)
        {
            var list = new List<(string modelName, string serialNo, string taskDetail, string result)>();

            // DeviceResults is turned into a list up front even though the auto configuration
            // branch does not use it. A null value here throws into the caller's catch.
            var deviceResults = taskLogData.DeviceResults.ToList();

            // AutoConfiguration は最初にフィルタを作成する
            if (taskLogData.ActionTypeMainId == ActionType.AutoConfiguration)
            {
                // Item2 of each filter entry holds the devices that filter matched. filterCounts
                // keeps one such collection per filter, in filter order.
                var filterCounts = taskLogData.AutoConfigurationTaskLogResult
                                              .AutoConfigurationFilterAndMatchDeviceResults
                                              .Select(item => item.Item2).ToList();

                // フィルタ結果が 0 件である場合
                if (filterCounts.All(item => item.Count == 0))
                {
                    // One "not discovered" row is added per filter, with empty model, serial and
                    // detail. With no filters at all, All is true on the empty list and nothing is
                    // added, so the task yields no rows.
                    list.AddRange(taskLogData.AutoConfigurationTaskLogResult.AutoConfigurationFilterAndMatchDeviceResults
                                             .Select(item => ("",
                                                              "",
                                                              "",
                                                              Message2Str.GetNotDiscoveredString(lang))));
                }
                else
                {
                    var filters = taskLogData.AutoConfigurationTaskLogResult
                                             .AutoConfigurationFilterAndMatchDeviceResults
                                             .Select(item => item.Item1)
                                             .ToList();

                    // All matched devices across all filters are joined into one list, in filter
                    // order. A device matched by two filters appears twice.
                    var deviceResultList = filterCounts
                                           .SelectMany(resultList => resultList).ToList();

                    // AutoConfiguration の各機の情報
                    list.AddRange(deviceResultList.Select(item => (item.MachineInfo.ModelName,
                                                                   item.MachineInfo.SerialNo,
                                                                   Message2Str.GetManageCertTypeString(
                                                                       CertificateType.AutoConfiguration,
                                                                       lang),
                                                                   Message2Str.GetDetailStatus2String(item.Result,
                                                                       lang))));

                    // Summary rows are added only when every filter matched more than one device,
                    // one row per filter. Each row shows the same number: the completed devices
                    // across all filters, not per filter. For example, filters matching 2 and 3
                    // devices with 4 complete give two rows that both show 4. A filter with
                    // exactly one match suppresses all summary rows.
                    if (filterCounts.All(item => item.Count > 1))
                    {
                        // ユーザーが作成した条件に一致して、OSで取得した件数
                        list.AddRange(taskLogData.AutoConfigurationTaskLogResult
                                                 .AutoConfigurationFilterAndMatchDeviceResults
                                                 .Select(item => ("",
                                                                  "",
                                                                  "",
                                                                  string.Format(
                                                                      Message2Str.GetDiscoveredNumString(lang),
                                                                      deviceResultList.Count(d =>
                                                                          AutoConfigurationUtil.IsComplete(d.Result))))));
                    }

                    // 無視リストにチェックがある機体の情報
                    list.AddRange(deviceResultList.Where(item => item.Ignored).Select(item =>
                                                                                          (item.MachineInfo.ModelName,
                                                                                           item.MachineInfo.SerialNo,
                                                                                           "",
                                                                                           Message2Str.GetIgnoredString(
                                                                                               lang))));
                }
            }
            else if (taskLogData.ActionTypeMainId == ActionType.ManageCertificate)
            {
                // Certificate tasks take both the detail and the result from each device's
                // ManageCertResultInfo, not from the device's own Result.
                list.AddRange(deviceResults.Select(item => (item.MachineInfo.ModelName,
                                                            item.MachineInfo.SerialNo,
                                                            Message2Str.GetManageCertTypeString(
                                                                item.MachineInfo.ManageCertResultInfo.Type, lang),
                                                            Message2Str.GetDetailStatus2String(
                                                                item.MachineInfo.ManageCertResultInfo.Result, lang))));
            }
            else
            {
                // MachineInfo から取得する
                list.AddRange(deviceResults.Select(item => (item.MachineInfo.ModelName,
                                                            item.MachineInfo.SerialNo,
                                                            Message2Str.GetManageCertTypeString(
                                                                CertificateType.AutoConfiguration, lang),
                                                            Message2Str.GetDetailStatus2String(item.Result, lang))));
            }

            // The order of the list is the order of the CSV rows for this task.
            return list;
        }

        /// <summary>
        /// csv の列「ファイル名」を返す
        /// </summary>
        internal static (string appliedFilePath, string subName) GetAppliedFilePathAndSubName(TaskLogData taskLogData,
            MessageConstants.LanguageId lang,
            CertificateType type = CertificateType.CaCertificate)
        {
            var actionType = taskLogData.ActionTypeMainId;
            var actionTypeSub = taskLogData.ActionTypeSubId;
            var appliedFilePath = "";
            var subName = "";

            // Every action type first needs CommentText to parse as an ActionParameter. When it
            // does not, both columns stay empty, even for the types below that read a different
            // profile type from the same text.
            var parameter = JsonUtil.Deserialize<ActionParameter>(taskLogData.CommentText);

            if (parameter == null)
            {
                return (appliedFilePath, subName);
            }

            switch (actionType)
            {
                // 機器設定の適用 or 保守
                case ActionType.ApplyDeviceSetting:
                {
                    // The sub-type picks which path is read: the maintenance deployment profile or
                    // the device setting file. Any other sub-type gives an empty string. A missing
                    // link in the ?. chain gives null.
                    appliedFilePath = actionTypeSub == (int)ApplyDeviceSettingType.MaintenanceFile
                                          ? parameter.InstantTask?.DeviceActionCommon?.Mapply?.DeploymentProfilePath
                                          : actionTypeSub == (int)ApplyDeviceSettingType.DeviceSettingFile
                                              ? parameter.InstantTask?.DeviceActionCommon?.ApplyDeviceSettingFile
                                                         ?.SettingFile
                                              : string.Empty;

                    // Remote tasks show only the file name, so "C:\\work\\setting.json" becomes
                    // "setting.json". Local tasks keep the full path.
                    if (IsRemoteTask(taskLogData) && !string.IsNullOrEmpty(appliedFilePath))
                    {
                        appliedFilePath = Path.GetFileName(appliedFilePath);
                    }

                    break;
                }
                // CryptPJLコマンド送信
                case ActionType.SendCommand:
                {
                    // Same full-path versus file-name rule as above, applied to the CryptPJL
                    // command file.
                    appliedFilePath = parameter.InstantTask?.DeviceActionCommon?.Send?.SendCryptPjl?.File;
                    if (IsRemoteTask(taskLogData) && !string.IsNullOrEmpty(appliedFilePath))
                    {
                        appliedFilePath = Path.GetFileName(appliedFilePath);
                    }

                    break;
                }
                // Fileの送信
                case ActionType.SendFile:
                {
                    // Same rule again, applied to the file chosen for sending.
                    appliedFilePath = parameter.InstantTask?.DeviceActionCommon?.Send?.SendFile?.File;
                    if (IsRemoteTask(taskLogData) && !string.IsNullOrEmpty(appliedFilePath))
                    {
                        appliedFilePath = Path.GetFileName(appliedFilePath);
                    }

                    break;
                }
                // ファームウェアアップデートチェック
                case ActionType.AutoCheckFirmwareUpdate:
                {
                    // AutoCheck is nullable. When it is absent, subName stays empty. When it is
                    // present, its true or false value picks the localized text.
                    var autoCheck =
                        parameter.InstantTask?.DeviceActionCommon?.AutoCheckFirmwareUpdate?.AutoCheck;

                    if (autoCheck != null)
                    {
                        subName = Message2Str.GetAutoCheckFirmwareUpdateString((bool)autoCheck, lang);
                    }

                    break;
                }
                // ライトソリューション登録
                case ActionType.ActivateLightSolution:
                {
                    // File path and sub-name are set together, and only when a license file is
                    // recorded. Otherwise both columns stay empty.
                    var licenseFile =
                        parameter.InstantTask?.DeviceActionCommon?.ManageSolution?.ActivateLightSolution
                                 ?.LicenseFile;
                    if (licenseFile != null)
                    {
                        appliedFilePath = IsRemoteTask(taskLogData) ? Path.GetFileName(licenseFile) : licenseFile;
                        subName = Message2Str.GetLightSolutionString(lang);
                    }
                    break;
                }
                // カスタムUIファイル書込み
                case ActionType.DeployCustomUi:
                {
                    // A recorded custom UI file means a deploy, so its path is shown and true is
                    // passed. Without a file, a present WriteLockCustomUi passes false and leaves
                    // the path empty. With neither, both columns stay empty.
                    var customUiFile = parameter.InstantTask?.DeviceActionCommon?.ManageSolution?.DeployCustomUi
                                                ?.CustomUiFile;
                    if (customUiFile != null)
                    {
                        appliedFilePath = IsRemoteTask(taskLogData) ? Path.GetFileName(customUiFile) : customUiFile;
                        subName = Message2Str.GetCustomUiDeployString(true, lang);
                    }
                    else if (parameter.InstantTask?.DeviceActionCommon?.ManageSolution?.WriteLockCustomUi != null)
                    {
                        subName = Message2Str.GetCustomUiDeployString(false, lang);
                    }

                    break;
                }
                // ブラザーダイレクト サービス登録
                case ActionType.BrotherOnlineRegistration:
                {
                    // This type has no file, so only the fixed localized sub-name is set.
                    subName = Message2Str.GetBrotherOnlineRegistrationString(lang);
                    break;
                }
                // SNMP設定
                case ActionType.PasswordSnmp:
                {
                    // The sub id is cast straight to SnmpActionSubType. The two listed setting
                    // sub-types and any value not listed leave subName empty. The other three
                    // produce their matching password or community text.
                    switch ((SnmpActionSubType)actionTypeSub)
                    {
                        case SnmpActionSubType.SetTwoSnmpParameter:
                        case SnmpActionSubType.SetDisableSnmpVersion1:
                            break;

                        case SnmpActionSubType.ChangeAdminPassword:
                            subName = Message2Str.GetDevicePasswordString(SnmpActionSubType.ChangeAdminPassword,
                                                                          lang);
                            break;

                        case SnmpActionSubType.SetSnmpGetCommunityString:
                            subName = Message2Str.GetDevicePasswordString(
                                SnmpActionSubType.SetSnmpGetCommunityString, lang);
                            break;
                        case SnmpActionSubType.SetSnmpSetCommunityString:
                            subName = Message2Str.GetDevicePasswordString(
                                SnmpActionSubType.SetSnmpSetCommunityString, lang);
                            break;
                    }

                    break;
                }
                // DeviceMasterSettingsProfile
                case ActionType.RemoteInterlockTask:
                {
                    // CommentText is read a second time as a DeviceMasterSettingsProfile. If that
                    // parse or SettingsFile is null, the exception travels up to the catch in the
                    // conversion, which then returns an empty list.
                    appliedFilePath = JsonUtil.Deserialize<DeviceMasterSettingsProfile>(taskLogData.CommentText)
                                              .SettingsFile.SettingFile;
                    break;
                }
                // 証明書・鍵設定
                case ActionType.ManageCertificate:
                {
                    // The certificate profile is read again from CommentText. The type parameter
                    // defaults to CaCertificate, and the conversion above passes no type, so
                    // exported rows show the CA certificate file.
                    var profile = JsonUtil.Deserialize<ManageCertificateProfile>(taskLogData.CommentText);

                    if (type == CertificateType.CaCertificate)
                    {
                        appliedFilePath = profile.CaCertificateFile;
                    }
                    else if (type == CertificateType.DeviceCertificate)
                    {
                        appliedFilePath = profile.DeviceCertificateFile;
                    }
                    else
                    {
                        appliedFilePath = "";
                    }

                    break;
                }
                // Any action type not handled above leaves both the file path and the sub-name
                // empty.
                default:
                    break;
            }

            // appliedFilePath can be null here when a ?. chain above stopped early. subName is
            // never null.
            return (appliedFilePath, subName);
        }
    }
}

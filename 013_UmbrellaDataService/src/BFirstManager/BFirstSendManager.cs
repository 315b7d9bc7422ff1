/*
 * Gathers usage and task statistics from the local database and the user settings file, flattens
 * them into string key/value pairs, and hands them to the platform logging library to write for
 * upload. SendUsageApplicationDataToBFirst reads the customer profile and the device list.
 * SendTaskLogDataToBFirst reads task logs, devices, settings and the profile managers. Both public
 * methods end in SendLogDataToBFirst, which sets up the logger again on each call. Values are
 * packed with '.', '_' and '/' as separators, so model names have '.' and ',' replaced before
 * joining. Missing or empty input makes a method return without sending anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BfLogger;
using BfPlatformLib;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.CustomerProfileData;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.ServiceSetting;
using Umbrella.Common.Util;
using Umbrella.DataService.AutoProvisioningManager;
using Umbrella.DataService.CustomerProfileDataManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.TaskLogManager;

namespace Umbrella.DataService.BFirstManager
{
    public class BFirstSendManager
    {
        #region Constructor

        /// <summary>
        /// The class has only static methods, and the private constructor stops it from being
        /// instantiated.
        /// </summary>
        private BFirstSendManager()
        {
        }
        #endregion
        #region Secure Method

        /// <summary>
        /// Nothing is sent when dbPath is null, the profile is missing, or there are no devices.
        /// The customer profile manager stays open until the device list has been read.
        /// </summary>
        public static void SendUsageApplicationDataToBFirst(string dbPath)
        {
            if (dbPath == null)
                return;
            using (var customerProfileDataManager = new CustomerProfileDataManager.CustomerProfileDataManager(dbPath))
            {
                var customerProfile = customerProfileDataManager.GetCustomerProfileData();
                if (customerProfile == null)
                    return;

                using (var deviceManager = new DeviceManager.DeviceManager(dbPath))
                {
                    var list = deviceManager.GetDeviceList();
                    if (list == null || list.Count <= 0)
                        return;

                    // Every value is a string. Counts come from the same device list, so for
                    // example 10 devices with 2 of them offline give "10" and "2".
                    var logs = new Dictionary<string, string>
                    {
                        { "userinfo.industry", ((int)customerProfile.SelectedIndustryType).ToString() },
                        { "userinfo.companysize", ((int)customerProfile.SelectedCompanySize).ToString() },
                        { "userinfo.reason", string.Join(".",customerProfile.SelectedReasonForUsing.Select(x=>((int)x).ToString()))},
                        { "usage.devices.total", list.Count.ToString() },
                        { "usage.devices.disconnected", list.Count(d=>d.Connected == false).ToString() },
                        { "usage.devices.error", list.Count(d=>d.DeviceStatusColor == DeviceStatusColor.ErrorColor).ToString() },
                        { "usage.devices.warning", list.Count(d=>d.DeviceStatusColor == DeviceStatusColor.WarningColor).ToString() },
                        { "usage.devices.if.network", list.Count(d=>d.ConnectionType == ConnectionType.Network).ToString() },
                        { "usage.devices.if.usb", list.Count(d=>d.ConnectionType == ConnectionType.Usb).ToString() },
                        { "usage.devices.if.cloudConnection", list.Count(d=>d.ConnectionType == ConnectionType.CloudConnection).ToString() },
                        { "usage.devices.if.client", list.Count(d=>d.ConnectionType == ConnectionType.EdgeClient).ToString() },
                        { "usage.models", GetModelNameList(list.Select(d=>d.ModelName))}
                    };

                    SendLogDataToBFirst(logs);
                }
            }
        }
        /// <summary>
        /// Names are normalized first and duplicates are removed after normalization, so two
        /// Lexmark models that differ only in their third word count once. When the joined text is
        /// over 3000 characters, it is cut at 3000 and then back to the last '.', which drops a
        /// partly cut name. If no '.' appears in the first 3000 characters, the raw cut is
        /// returned.
        /// </summary>
        private static string GetModelNameList(IEnumerable<string> names)
        {
            var orgNname = string.Join(".", names.Select(GetModelName).Distinct());
            if (orgNname.Length <= 3000)
                return orgNname;

            var sub = orgNname.Substring(0, 3000);
            var index = sub.LastIndexOf('.');
            if (index < 0)
                return sub;

            return sub.Substring(0, index);
        }
        /// <summary>
        /// For the two prefixed vendors, only the first two space-separated words are kept, so
        /// "Lexmark MX521 Series" becomes "Lexmark MX521". Other names keep all their words, but
        /// '.' and ',' become spaces so they cannot be confused with the list separator.
        /// </summary>
        private static string GetModelName(string name)
        {
            if (name.StartsWith("Lexmark"))
            {
                var devs = name.Split(' ');
                if (devs.Length < 2)
                    return name;

                return devs[0] + " " + devs[1];
            }
            if (name.StartsWith("TOSHIBA"))
            {
                var devs = name.Split(' ');
                if (devs.Length < 2)
                    return name;

                return devs[0] + " " + devs[1];
            }
            return name.Replace(".", " ").Replace(",", " ");
        }

        /// <summary>
        /// spanDay sets the window for instant tasks. With spanDay 7, a task started eight days ago
        /// fails the StartedTime + 7 &gt; now test and is skipped.
        /// </summary>
        public static void SendTaskLogDataToBFirst(string dbPath, int spanDay)
        {
            if (dbPath == null)
                return;

            using (var taskLogManager = new TaskLogManager.TaskLogManager(dbPath))
            {
                var taskLogs = taskLogManager.GetTaskLog();
                if (taskLogs == null || taskLogs.Count <= 0)
                    return;

                using (var deviceManager = new DeviceManager.DeviceManager(dbPath))
                {
                    var deviceDataList = deviceManager.GetDeviceList();
                    if (deviceDataList == null || deviceDataList.Count <= 0)
                        return;

                    (ConfigurationControlBase.ParseIniFileError err, List<string> errorLogs, ConfigurationControl data) = ServiceSettingManager.GetSettingData(AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, @"\user"));
                    // A profile-section parse error is tolerated and the remaining data is still
                    // used. Any other parse error stops the send.
                    if (err != ConfigurationControlBase.ParseIniFileError.Normal && err != ConfigurationControlBase.ParseIniFileError.ErrProfileSectionNotProper)
                        return;

                    var logs = new Dictionary<string, string>();

                    var targetLog_1 = taskLogs.Where(t => t.TaskType == TaskType.InstantTask).Where(l => l.StartedTime.AddDays(spanDay) > DateTimeOffset.Now).ToList();
                    // Each action type becomes "type.details", and the types are joined with '/'.
                    // For example, one type 2-1 with two logs of 3 and 1 device results and no
                    // errors gives "2-1.2.3_1".
                    logs.Add("tasks.instant", string.Join("/", GetInstantTaskLogDetails(targetLog_1).Select(l => l.Item1 + "." + l.Item2)));

                    // Each entry is a numeric code, the count, and optionally per-profile device
                    // counts. The entries are joined with '/' into "tasks.scheduled", which is an
                    // empty string when no entry applies.
                    var arr = new List<string>();
                    var sspCnt = data.SectionDeviceStatusProfile.Count(p => p.Active);
                    if (sspCnt > 0)
                    {
                        // The count covers only active profiles, but the per-profile device counts
                        // cover all profiles in order. With 3 profiles, 2 of them active, linked
                        // to 5, 0 and 1 devices, the entry is "4.2.5_0_1".
                        arr.Add("4." + sspCnt.ToString() + "." + string.Join("_", data.SectionDeviceStatusProfile.Select(p => p.Id).Select(id => deviceDataList.Count(d => d.NotificationProfiles.Any(did => did == id)))));
                    }
                    var slpCnt = data.SectionDeviceLogProfile.Count(p => p.Active);
                    if (slpCnt > 0)
                    {
                        arr.Add("3." + slpCnt.ToString() + "." + string.Join("_", data.SectionDeviceLogProfile.Select(p => p.Id).Select(id => deviceDataList.Count(d => d.DeviceLogProfiles.Any(did => did == id)))));
                    }
                    // List profiles count only when they are active and output to email or to a
                    // file.
                    var sldpCnt = data.SectionDeviceListProfile.Where(p => p.Active).Count(p => p.OutputEmail || p.OutputFile);
                    if (sldpCnt > 0)
                    {
                        arr.Add("11." + sldpCnt.ToString());
                    }
                    // This value is 1 when at least one recipient is configured, and otherwise 0,
                    // in which case no entry is added.
                    var cedCnt = data.SectionConnectionErrorDevice.EmailTo.Count > 0 ? 1 : 0;
                    if (cedCnt > 0)
                    {
                        arr.Add("15." + cedCnt.ToString());
                    }

                    using (var dmspManager = new DeviceMasterSettingsManager(dbPath))
                    {
                        var dmspCnt = dmspManager.GetDeviceMasterSettingsProfileList().Count;
                        if (dmspCnt > 0)
                        {
                            // Each master settings profile is matched against every device's
                            // profile id, which gives one device count per profile in list order.
                            var dmspLink = dmspManager.GetDeviceMasterSettingsProfileList().Select(p => p.ProfileId).Select(id => deviceDataList.Count(d => id == d.DeviceMasterSettingsProfileId)).ToList();
                            arr.Add("24." + dmspCnt.ToString() + "." + string.Join("_", dmspLink));
                        }

                        using (var acpManager = new AutoConfigurationManager(dbPath))
                        {
                            var acpCnt = acpManager.GetAutoConfigurationProfileList().Count;
                            if (acpCnt > 0)
                            {
                                arr.Add("22." + acpCnt.ToString());
                            }
                        }
                    }
                    logs.Add("tasks.scheduled", string.Join("/", arr));

                    SendLogDataToBFirst(logs);
                }
            }
        }

        /// <summary>
        /// Action types are taken in the order they first appear. For each type, the result is the
        /// log count, then each log's device-result count joined by '_', then any error details.
        /// </summary>
        private static List<(string, string)> GetInstantTaskLogDetails(List<TaskLogData> logs)
        {
            var types = logs.Select(GetActionType).Distinct().ToList();

            var list = new List<(string, string)>();
            types.ForEach(type =>
            {
                var targetLog = logs.Where(log => GetActionType(log) == type).ToList();
                var actionDetails = targetLog.Count.ToString() + "." + string.Join("_", targetLog.Select(log => log.DeviceResults.Count)) + ErrorDetailString(targetLog);
                list.Add((type, actionDetails));
            });
            return list;
        }

        private static string GetActionType(TaskLogData log)
        {
            // The main id is written as its integer value and the sub id as its own ToString,
            // separated by '-'.
            return ((int)log.ActionTypeMainId).ToString() + "-" + log.ActionTypeSubId.ToString();
        }

        /// <summary>
        /// Each distinct non-success device result becomes "code-UDP-SNMP-cloud-HTTP". The protocol
        /// counts come from device results with that code, and the cloud count comes from client
        /// results with the same code. With no errors an empty string is returned, so no trailing
        /// '.' is added to the details.
        /// </summary>
        private static string ErrorDetailString(List<TaskLogData> targetLog)
        {
            var errs = targetLog.SelectMany(log => log.DeviceResults).Where(r => r.Result != CallbackResult.Success).Select(r => r.Result).Distinct().ToList();
            if (errs.Count <= 0)
                return "";

            var errDetails = new List<string>();
            foreach (var err in errs)
            {
                var method = targetLog.SelectMany(log => log.DeviceResults.Where(r => r.Result == err).Select(r => r.MachineInfo.CommunicationType)).ToList();
                var cloudErr = targetLog.SelectMany(log => log.ClientResults.Where(r => r.Result == err)).Count();
                errDetails.Add(((int)err).ToString() + "-" + method.Count(d => d == CommunicationType.UDP).ToString() + "-" + method.Count(d => d == CommunicationType.SNMP).ToString() + "-" + cloudErr.ToString() + "-" + method.Count(d => d == CommunicationType.HTTP).ToString());
            }
            return "." + string.Join("_", errDetails);
        }

        /// <summary>
        /// The implementation is registered with BDI before it is resolved on each call. When the
        /// data folder cannot be found, the method returns before any logger setup.
        /// </summary>
        private static void SendLogDataToBFirst(Dictionary<string, string> logs)
        {
            BDI.RegisterType<IBfPlatformLib, BfPlatformLibrary>();
            var customerRegistryUuid = AppInfo.GetCustomerRegistryUuid(AppInfo.Pro4RegistryPath);
            var versionString = AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath);

            var logFolderPath = AppInfo.GetDataFolder(AppInfo.Pro4RegistrySubPath);
            if (logFolderPath == null)
                return;
            // Log files go to the user\temp subfolder of the product data folder.
            logFolderPath = System.IO.Path.Combine(logFolderPath, "user", "temp");

            var serverBase = "";
            // Only the exact app setting value "FOR_QA" selects the QA server. A missing or
            // different value selects the release server.
            var isQA = System.Configuration.ConfigurationManager.AppSettings["BFirstServerBase"] == "FOR_QA";
            if (isQA)
                serverBase = BfConstParam.BFIRST_SERVER_BASE_URL_FOR_QA;
            else
                serverBase = BfConstParam.BFIRST_SERVER_BASE_URL_FOR_RELEASE;

            var logger = BDI.Resolve<IBfPlatformLib>();
            logger.Initialize(customerRegistryUuid, 1, 72, "BraleNixPro4", versionString, BfConstParam.BFIRST_LOG_VERSION_100, serverBase, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            // Permission is granted right before writing, so the dictionary passed in is written
            // on each call.
            logger.SetPermission(true);
            logger.WriteLog(logs, logFolderPath);
        }

        #endregion
    }
}

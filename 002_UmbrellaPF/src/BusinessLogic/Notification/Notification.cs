using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Data.OtherDeviceDefinitionData;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util.OAuth;
using Umbrella.PF.BusinessLogic.Contents;
using Umbrella.PF.Control.EmailControl;
using Umbrella.PF.Control.Notification;
using Umbrella.PF.Protocol.Smtp;
using Profile = Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionDeviceStatusProfile;

namespace Umbrella.PF.BusinessLogic.Notification
{
    /// <summary>
    /// Status notification: reads the status of each device, and mails each change of a status
    /// that a status profile follows to the profile's addresses (and its end once resolved).
    /// </summary>
    public static class Notification
    {
        /// <summary>
        /// The statuses followed: key in the scenario result, NotificationData/NotificationLog
        /// property, title in the mail, whether a profile wants a given status, and the
        /// NotificationData dates of the near-end, end and stop mails.
        /// </summary>
        private static readonly List<(string Key, string Prop, string Title, Func<Profile, string, bool> Wanted, string NearDate, string EndDate, string StopDate)> Items =
            new List<(string, string, string, Func<Profile, string, bool>, string, string, string)>
            {
                ("inktoner_bk_devicestatus", "TonerInkBkStatus", "Toner/Ink Black", Toner, "InkTonerLowBkMailSendDate", "InkTonerEmptyBkMailSendDate", null),
                ("inktoner_c_devicestatus", "TonerInkCStatus", "Toner/Ink Cyan", Toner, "InkTonerLowCMailSendDate", "InkTonerEmptyCMailSendDate", null),
                ("inktoner_m_devicestatus", "TonerInkMStatus", "Toner/Ink Magenta", Toner, "InkTonerLowMMailSendDate", "InkTonerEmptyMMailSendDate", null),
                ("inktoner_y_devicestatus", "TonerInkYStatus", "Toner/Ink Yellow", Toner, "InkTonerLowYMailSendDate", "InkTonerEmptyYMailSendDate", null),
                ("drum_devicestatus", "DrumStatus", "Drum", Drum, null, "DrumEndMailSendDate", "DrumStopMailSendDate"),
                ("drum_bk_devicestatus", "DrumBkStatus", "Drum Black", Drum, null, "DrumEndBkMailSendDate", "DrumStopBkMailSendDate"),
                ("drum_c_devicestatus", "DrumCStatus", "Drum Cyan", Drum, null, "DrumEndCMailSendDate", "DrumStopCMailSendDate"),
                ("drum_m_devicestatus", "DrumMStatus", "Drum Magenta", Drum, null, "DrumEndMMailSendDate", "DrumStopMMailSendDate"),
                ("drum_y_devicestatus", "DrumYStatus", "Drum Yellow", Drum, null, "DrumEndYMailSendDate", "DrumStopYMailSendDate"),
                ("belt_devicestatus", "BeltStatus", "Belt", (p, s) => s == AppStatusConst.NearEnded ? p.StatusBeltNearEnd : p.StatusReplaceBelt, "BeltNearEndMailSendDate", "BeltEndMailSendDate", null),
                ("wastebox_devicestatus", "WasteBoxStatus", "Waste Toner Box", (p, s) => s == AppStatusConst.NearEnded ? p.StatusWasteboxNearEnd : p.StatusreplaceWastebox, "WasteBoxNearEndMailSendDate", "WasteBoxEndMailSendDate", null),
                ("fuser_devicestatus", "FuserStatus", "Fuser Unit", (p, s) => p.StatusReplaceFuser, null, "FuserEndMailSendDate", null),
                ("laser_devicestatus", "LaserStatus", "Laser Unit", (p, s) => p.StatusReplaceLaser, null, "LaserEndMailSendDate", null),
                ("pfkit1_devicestatus", "PfKit1Status", "PF Kit 1", PfKit, null, "PfKit1EndMailSendDate", null),
                ("pfkit2_devicestatus", "PfKit2Status", "PF Kit 2", PfKit, null, "PfKit2EndMailSendDate", null),
                ("pfkit3_devicestatus", "PfKit3Status", "PF Kit 3", PfKit, null, "PfKit3EndMailSendDate", null),
                ("pfkit4_devicestatus", "PfKit4Status", "PF Kit 4", PfKit, null, "PfKit4EndMailSendDate", null),
                ("pfkit5_devicestatus", "PfKit5Status", "PF Kit 5", PfKit, null, "PfKit5EndMailSendDate", null),
                ("pfkitmp_devicestatus", "PfKitMpStatus", "PF Kit MP", PfKit, null, "PfKitMpEndMailSendDate", null),
                ("developer_devicestatus", "DeveloperStatus", "Developer", (p, s) => p.StatusDeveloperNearEnd, "DeveloperNearEndMailSendDate", "DeveloperNearEndMailSendDate", null),
                ("consumable_warning_user_repairable_appstatus", "ConsumableWarningUserRepairableStatus", "Consumable Warning (User Repairable)", (p, s) => p.StatusConsumableWarningsUserRepairable, null, "ConsumableWarningUserRepairableMailSendDate", null),
                ("consumable_error_user_repairable_appstatus", "ConsumableErrorUserRepairableStatus", "Consumable Error (User Repairable)", (p, s) => p.StatusConsumableErrorsUserRepairable, null, "ConsumableErrorUserRepairableMailSendDate", null),
                ("consumable_warning_requires_service_engineer_appstatus", "ConsumableWarningRequiresServiceEngineerStatus", "Consumable Warning (Requires Service Engineer)", (p, s) => p.StatusConsumableWarningsRequiresServiceEngineer, null, "ConsumableWarningRequiresServiceEngineerMailSendDate", null),
                ("consumable_error_requires_service_engineer_appstatus", "ConsumableErrorRequiresServiceEngineerStatus", "Consumable Error (Requires Service Engineer)", (p, s) => p.StatusConsumableErrorsRequiresServiceEngineer, null, "ConsumableErrorRequiresServiceEngineerMailSendDate", null),
                ("cover_open_appstatus", "CoverOpenStatus", "Cover Open", (p, s) => p.StatusCoverOpen, null, "CoverOpenMailSendDate", null),
                ("paper_jams_appstatus", "PaperJamsStatus", "Paper Jam", (p, s) => p.StatusPaperJam, null, "PaperJamsMailSendDate", null),
                ("memory_errors_appstatus", "MemoryErrorsStatus", "Memory Error", (p, s) => p.StatusMemoryErrors, null, "MemoryErrorsMailSendDate", null),
                ("paper_input_errors_appstatus", "PaperInputErrorsStatus", "Paper Input Error", (p, s) => p.StatusPaperInputErrors, null, "PaperInputErrorsMailSendDate", null),
                ("paper_output_errors_appstatus", "PaperOutputErrorsStatus", "Paper Output Error", (p, s) => p.StatusPaperOutputErrors, null, "PaperOutputErrorsMailSendDate", null),
                ("installation_errors_appstatus", "InstallationErrorsStatus", "Installation Error", (p, s) => p.StatusInstallationErrors, null, "InstallationErrorsMailSendDate", null),
                ("hardware_mechanical_errors_appstatus", "HardwareMechanicalErrorsStatus", "Hardware/Mechanical Error", (p, s) => p.StatusHardwareErrors, null, "HardwareMechanicalErrorsMailSendDate", null),
                ("miscellaneous_errors_appstatus", "MiscellaneousErrorsStatus", "Miscellaneous Error", (p, s) => p.StatusMiscErrors, null, "MiscellaneousErrorsMailSendDate", null),
            };

        /// <summary>
        /// Called with the base status: near end asks the low setting, any other alert asks the
        /// replace setting.
        /// </summary>
        private static bool Toner(Profile p, string status) => status == AppStatusConst.NearEnded ? p.StatusTonerInkLow : p.StatusReplaceTonerInk;

        /// <summary>
        /// Stop asks the stop setting. End and the other alerts ask the replace setting.
        /// </summary>
        private static bool Drum(Profile p, string status) => status == AppStatusConst.Stopped ? p.StatusStopDrum : p.StatusReplaceDrum;

        /// <summary>
        /// One setting covers all PF kits and every status.
        /// </summary>
        private static bool PfKit(Profile p, string status) => p.StatusReplacePfkit;

        /// <summary>
        /// Reads the status of the given devices of the target (network, USB or both). The client
        /// mode hands the same results to the table instead of the mail.
        /// </summary>
        public static async Task<(DeviceStatusMainResult, List<DeviceStatusScenarioResult>)> DeviceNotificationScenario(
            List<DeviceData> devs, ConfigurationControl config, CommunicationTarget target, bool isClientMode)
        {
            Logger.Debug(LogCategory.Notification, $"Status collection of {devs.Count} devices (target {target}, client mode {isClientMode}).");
            // Both takes every device, Usb only USB devices, and any other target only non-USB
            // devices.
            return await Collect(devs.Where(d => target == CommunicationTarget.Both || (target == CommunicationTarget.Usb) == (d.CommunicationType == CommunicationType.Usb)).ToList(), config).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the status of the given devices for the test mail of a profile.
        /// </summary>
        public static async Task<(DeviceStatusMainResult, List<DeviceStatusScenarioResult>)> DeviceNotificationTestScenario(
            List<DeviceData> devs, ConfigurationControl config, string profileId)
        {
            Logger.Debug(LogCategory.Notification, $"Test status collection for profile {profileId}.");
            // The profile id is only logged. Every given device is read.
            return await Collect(devs, config).ConfigureAwait(false);
        }

        /// <summary>
        /// Mails the status changes of each active profile's devices to its addresses, and returns
        /// the result with its log, and the notification history with the new statuses.
        /// </summary>
        public static async Task<(DeviceStatusMainResult, List<NotificationData>)> DeviceNotificationSendMail(
            List<DeviceData> devs, List<NotificationData> ntfDevs, ConfigurationControl config, DeviceStatusMainResult result,
            List<DeviceStatusScenarioResult> statusResults, OAuthUtil oauthUtil)
        {
            var history = new List<NotificationData>();
            try
            {
                foreach (var profile in config.SectionDeviceStatusProfile.Where(p => p.Active))
                {
                    // A profile with thresholds off gets an empty threshold list.
                    var threshold = new StatusThreshold(profile.ThresholdEnable ? config.SectionDeviceStatusThreshold : new List<ConfigurationSectionDeviceStatusThreshold>());
                    foreach (var dev in devs.Where(d => d.NotificationProfiles.Contains(profile.Id)))
                    {
                        // Devices without a successful read get no mail and drop out of the
                        // returned history.
                        var status = statusResults.FirstOrDefault(r => r.DeviceId == dev.MachineId && r.Status == DeviceStatusScenarioStatus.Success);
                        if (status == null)
                        {
                            continue;
                        }

                        var response = threshold.ConvertDeviceStatus(dev.Serial, dev.ModelName, dev.NodeName, status.Response);
                        foreach (var address in profile.EmailTo)
                        {
                            var data = new NotificationData(profile.Id, address, dev.MachineId);
                            // The stored entry for this profile, address and device is reused so
                            // the last statuses carry over. A new entry has no statuses, so every
                            // wanted alert on the first read mails.
                            data = ntfDevs.FirstOrDefault(n => n.NotificationDataId == data.NotificationDataId) ?? data;
                            await Notify(config, oauthUtil, profile, address, dev, response, data, result).ConfigureAwait(false);
                            history.Add(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole run and returns no history. Mails already sent stay
                // in result.
                Logger.Error(LogCategory.Notification, "Notification mail failed: " + ex);
                result.OtherResult = DeviceStatusOtherResult.InternalError;
                return (result, null);
            }

            return (result, history);
        }

        /// <summary>
        /// Mails the current statuses of each read device to the given address in the profile's
        /// language and form.
        /// </summary>
        public static async Task<DeviceStatusMainResult> DeviceNotificationTestScenarioMail(
            List<DeviceData> devs, ConfigurationControl config, string profileId, string emailTo,
            List<DeviceStatusScenarioResult> statusResults, OAuthUtil oauthUtil)
        {
            var result = new DeviceStatusMainResult();
            var profile = config.SectionDeviceStatusProfile.FirstOrDefault(p => p.Id == profileId);
            if (profile == null)
            {
                result.OtherResult = DeviceStatusOtherResult.InternalError;
                return result;
            }

            // One test mail per successfully read device. Failed reads get no mail and no
            // CollectionResult entry.
            foreach (var status in statusResults.Where(r => r.Status == DeviceStatusScenarioStatus.Success))
            {
                var dev = devs.FirstOrDefault(d => d.MachineId == status.DeviceId);
                if (dev == null)
                {
                    continue;
                }

                result.CollectionResult[dev.MachineId] = status.Status;
                var lines = Items.Where(i => status.Response.TryGetValue(i.Key, out var s) && IsAlert(s)).Select(i => $"{i.Title}: {Short(status.Response[i.Key])}").ToList();
                // With no alert the status part is the shortened Stable status.
                var subject = Subject(profile.Subject, "Test", lines.Any() ? string.Join(", ", lines) : Short(AppStatusConst.Stable));
                var sent = await Send(config, oauthUtil, subject, Body(dev, status.Response, lines), profile.EmailFrom, emailTo, profile.Lang).ConfigureAwait(false);
                result.SmtpResult[$"Profile: {profile.Name}, Email: {emailTo}, Device: {dev.MachineId}, Test"] = sent;
            }

            return result;
        }

        private static async Task<(DeviceStatusMainResult, List<DeviceStatusScenarioResult>)> Collect(List<DeviceData> devs, ConfigurationControl config)
        {
            var result = new DeviceStatusMainResult();
            var snmp = config.SectionSnmp.ConvertToSnmpConfig();
            var useNodeName = config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename;

            // Only network devices are read; USB devices get no result.
            var network = devs.Where(d => d.CommunicationType != CommunicationType.Usb).ToList();
            // WhenAll keeps the order of the tasks, so read[i] belongs to network[i].
            var read = await Task.WhenAll(network.Select(d => Read(d, snmp, useNodeName))).ConfigureAwait(false);

            var list = new List<DeviceStatusScenarioResult>();
            for (var i = 0; i < network.Count; i++)
            {
                // A null scenario result counts as InternalErrorUnknown.
                var status = read[i] ?? new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.InternalErrorUnknown);
                status.DeviceId = network[i].MachineId;
                result.CollectionResult[status.DeviceId] = status.Status;
                list.Add(status);
            }

            return (result, list);
        }

        private static async Task<DeviceStatusScenarioResult> Read(DeviceData dev, SnmpConfig snmp, bool useNodeName)
        {
            // The node name is used as given, not resolved, and the IP address when the name is
            // off or empty.
            var address = useNodeName && !string.IsNullOrEmpty(dev.NodeName) ? dev.NodeName : dev.Ip;
            try
            {
                if (dev.DeviceMaker == DeviceMaker.Brother)
                {
                    return await NotificationNetwork.ScenarioNetBroGeneral(address, dev.ModelName, dev.Serial, dev.CharsetRfc, snmp).ConfigureAwait(false);
                }

                // Other makers need a definition for the model. Without one the device is not
                // contacted.
                var definition = OtherDeviceDefinitionDataManager.GetData(dev.ModelName, dev.DeviceMaker);
                return definition == null
                    ? new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.NoComponentsOrReadOnly)
                    : await DeviceStatusScenarioNetOtherGeneral.ScenarioNetOtherGeneral(address, dev.ModelName, dev.Serial, dev.CharsetRfc, snmp, definition).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Every exception becomes ConnectionError, so one device cannot fail the whole
                // WhenAll.
                Logger.Error(LogCategory.Notification, $"Status of {address} not read: {ex}");
                return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.ConnectionError);
            }
        }

        /// <summary>
        /// Compares each followed status with the history of this profile, address and device,
        /// mails each new alert (and each resolved one when the profile asks for it), logs each
        /// mail, and keeps the new statuses and mail dates in the history.
        /// </summary>
        private static async Task Notify(ConfigurationControl config, OAuthUtil oauthUtil, Profile profile, string address, DeviceData dev,
            Dictionary<string, string> response, NotificationData data, DeviceStatusMainResult result)
        {
            data.ModelName = dev.ModelName;
            data.SerialNumber = dev.Serial;
            data.IpAddress = dev.Ip;
            // Values from this read take precedence. Missing or empty ones fall back to the
            // device's stored values.
            data.NodeName = Value(response, NotificationConstants.DeviceStatusConstants.SysName) ?? dev.NodeName;
            data.Location = Value(response, NotificationConstants.DeviceStatusConstants.SysLocation) ?? dev.Location;
            data.Contact = Value(response, NotificationConstants.DeviceStatusConstants.SysContact) ?? dev.Contact;
            data.PanelString = Value(response, NotificationConstants.DeviceStatusConstants.PanelStatusString) ?? dev.PanelString;
            // A page count that does not parse keeps the device's count.
            data.TotalPageCount = int.TryParse(Value(response, NotificationConstants.DeviceStatusConstants.TotalPageCount), out var pages) ? pages : dev.TotalPageCount;

            foreach (var item in Items)
            {
                // Prop must name a string property of NotificationData. Otherwise GetProperty
                // gives null and the next line throws.
                var prop = typeof(NotificationData).GetProperty(item.Prop);
                var old = (string)prop.GetValue(data);
                var next = Next(old, Value(response, item.Key));
                // The new status is stored before the mail is sent, so a failed mail is not sent
                // again for the same status on later runs.
                prop.SetValue(data, next);
                // An alert needs a change of base status. NearEnded to EndedThroughNearEnded (base
                // Ended) alerts, while Stopped to StoppedThroughEnded does not.
                bool alert = Base(next) != Base(old) && IsAlert(next) && item.Wanted(profile, Base(next));
                // An unread status keeps the old one, so only an actual Stable read resolves. A
                // change from an alert to another non-alert status mails nothing.
                bool resolved = IsAlert(old) && Base(next) == AppStatusConst.Stable && profile.SettingSendMailResolved && item.Wanted(profile, Base(old));
                if (!alert && !resolved)
                {
                    continue;
                }

                // An alert shows the new status, a resolved mail the old one.
                var shown = alert ? next : old;
                var subject = Subject(alert ? profile.Subject : profile.SubjectResolved, item.Title, Short(shown));
                var sent = await Send(config, oauthUtil, subject, Body(dev, response, new List<string> { $"{item.Title}: {Short(shown)}{(alert ? string.Empty : " (resolved)")}" }),
                    profile.EmailFrom, address, profile.Lang).ConfigureAwait(false);
                result.SmtpResult[$"Profile: {profile.Name}, Email: {address}, Device: {dev.MachineId}, Status: {item.Key}"] = sent;
                // Mail dates are set only for alerts that were sent.
                if (alert && sent == SmtpWrapperResult.Success)
                {
                    // Near end takes the near date, stop the stop date, anything else the end
                    // date. A missing name falls back to EndDate.
                    var date = Base(next) == AppStatusConst.NearEnded ? item.NearDate : Base(next) == AppStatusConst.Stopped ? item.StopDate ?? item.EndDate : item.EndDate;
                    typeof(NotificationData).GetProperty(date ?? item.EndDate).SetValue(data, DateTimeOffset.Now);
                }

                // One log entry per mail attempt, failed or not. The error holds the send result.
                result.LogResult.Add(Log(data, profile, dev, item.Prop, shown, resolved, sent));
            }
        }

        private static NotificationLog Log(NotificationData data, Profile profile, DeviceData dev, string prop, string status, bool resolved, SmtpWrapperResult sent)
        {
            var log = new NotificationLog
            {
                NotificationDataId = data.NotificationDataId,
                ProfileId = profile.Id,
                ProfileName = profile.Name,
                EmailAddress = data.EmailAddress,
                Error = sent == SmtpWrapperResult.Success ? string.Empty : sent.ToString(),
                Resolved = resolved,
                DeviceId = dev.MachineId,
                ModelName = data.ModelName,
                SerialNumber = data.SerialNumber,
                IpAddress = data.IpAddress,
                NodeName = data.NodeName,
                TotalPageCount = data.TotalPageCount,
                PanelString = data.PanelString,
            };
            // Matched ignoring case. When no property matches, the status is left unset.
            typeof(NotificationLog).GetProperty(prop, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.SetValue(log, status);
            return log;
        }

        /// <summary>
        /// Sends with the OAuth account when the mail server setting says so, else over SMTP.
        /// </summary>
        private static async Task<SmtpWrapperResult> Send(ConfigurationControl config, OAuthUtil oauthUtil, string subject, string body, string from, string to, DeviceStatusLanguage lang)
        {
            if (config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth)
            {
                // A missing, invalid or expired token fails without trying to send.
                if (oauthUtil?.OAuthCapability == null || oauthUtil.OAuthData == null || !oauthUtil.OAuthData.IsValid || oauthUtil.OAuthData.IsExpired)
                {
                    return SmtpWrapperResult.ErrorFailure;
                }

                var (success, _) = await oauthUtil.OAuthCapability.DoSend(oauthUtil.OAuthData.AccessToken, subject, body, from, to).ConfigureAwait(false);
                return success ? SmtpWrapperResult.Success : SmtpWrapperResult.ErrorFailure;
            }

            // EmailUtil.DoSend is a blocking call, so it runs on the thread pool.
            return await Task.Run(() => EmailUtil.DoSend(subject, body, from, to, lang, config.SectionSmtpSettings).Item1).ConfigureAwait(false);
        }

        private static string Subject(string form, string title, string status) =>
            form.Replace("%STATUS_TITLE%", title).Replace("%STATUS%", status);

        private static string Body(DeviceData dev, Dictionary<string, string> response, List<string> statuses)
        {
            var body = new StringBuilder();
            body.AppendLine("Model: " + dev.ModelName);
            body.AppendLine("Serial No.: " + dev.Serial);
            body.AppendLine("IP Address: " + dev.Ip);
            body.AppendLine("Node Name: " + (Value(response, NotificationConstants.DeviceStatusConstants.SysName) ?? dev.NodeName));
            body.AppendLine("Location: " + (Value(response, NotificationConstants.DeviceStatusConstants.SysLocation) ?? dev.Location));
            body.AppendLine("Contact: " + (Value(response, NotificationConstants.DeviceStatusConstants.SysContact) ?? dev.Contact));
            body.AppendLine("Page Count: " + Value(response, NotificationConstants.DeviceStatusConstants.TotalPageCount));
            body.AppendLine("Panel: " + Value(response, NotificationConstants.DeviceStatusConstants.PanelStatusString));
            body.AppendLine();
            statuses.ForEach(s => body.AppendLine(s));
            return body.ToString();
        }

        /// <summary>
        /// Empty text counts as missing, so callers fall back to stored values.
        /// </summary>
        private static string Value(Dictionary<string, string> response, string key) =>
            response != null && response.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value) ? value : null;

        /// <summary>
        /// The status kept: an unread or unknown status keeps the last one; an end after a near
        /// end, and a stop after an end, keep that they came through it (the drum and belt resets
        /// look for these).
        /// </summary>
        private static string Next(string old, string now)
        {
            // An unread or Unknown status keeps the last one, so Unknown never resolves an alert.
            if (now == null || now == AppStatusConst.Unknown)
            {
                return old;
            }

            if (now == AppStatusConst.Ended && (old == AppStatusConst.NearEnded || old == AppStatusConst.EndedThroughNearEnded))
            {
                return AppStatusConst.EndedThroughNearEnded;
            }

            // Base(old) covers both Ended and EndedThroughNearEnded, so Ended followed by Stopped
            // keeps StoppedThroughEnded.
            if (now == AppStatusConst.Stopped && (Base(old) == AppStatusConst.Ended || old == AppStatusConst.StoppedThroughEnded))
            {
                return AppStatusConst.StoppedThroughEnded;
            }

            return now;
        }

        private static string Base(string status) =>
            status == AppStatusConst.EndedThroughNearEnded ? AppStatusConst.Ended :
            status == AppStatusConst.StoppedThroughEnded ? AppStatusConst.Stopped : status;

        /// <summary>
        /// The through statuses count as their base. Stable, Unknown and null are no alert.
        /// </summary>
        private static bool IsAlert(string status)
        {
            switch (Base(status))
            {
                case AppStatusConst.NearEnded:
                case AppStatusConst.Ended:
                case AppStatusConst.Stopped:
                case AppStatusConst.Error:
                case AppStatusConst.EmptyWarning:
                case AppStatusConst.RemainingLifeErrorWarning:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Through statuses print as their base without the "AppStatus." part. Null stays null.
        /// </summary>
        private static string Short(string status) => Base(status)?.Replace("AppStatus.", string.Empty);
    }
}

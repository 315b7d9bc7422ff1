using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceLog;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Log;
using Umbrella.Common.Util.OAuth;
using Umbrella.PF.Control.DeviceLog;
using Umbrella.PF.Control.EmailControl;
using Umbrella.PF.Protocol.Smtp;

namespace Umbrella.PF.BusinessLogic.DeviceLog
{
    /// <summary>
    /// The device log job: collects the log of each device of a log profile, and writes it out as
    /// the profile says (a CSV file in its folder, a mail with the CSV to its addresses).
    /// </summary>
    public static class DeviceLogMain
    {
        /// <summary>
        /// Collects the log of each device; a device that does not answer gets its last log again,
        /// marked with the connection error.
        /// </summary>
        public static async Task<(DeviceLogMainResult, List<DeviceLogData>)> DeviceLogMainScenario(
            List<DeviceData> devs, List<DeviceLogData> previous, ConfigurationControl config, string profileId)
        {
            var result = new DeviceLogMainResult();
            var snmp = config.SectionSnmp.ConvertToSnmpConfig();
            var useNodeName = config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename;

            // Only network devices are read; USB devices get no result.
            var network = devs.Where(d => d.CommunicationType != CommunicationType.Usb).ToList();
            // Task.WhenAll gives results in the order of its input, so read[i] belongs to
            // network[i] in the loop below. Each device is read at the same time as the others.
            // The catch inside keeps one failing device from faulting the whole WhenAll.
            var read = await Task.WhenAll(network.Select(async d =>
            {
                try
                {
                    // The node name is used only when the setting is on and the device has one.
                    // Otherwise the IP is used.
                    return await DeviceLogNetwork.ScenarioNetBroGeneral(useNodeName && !string.IsNullOrEmpty(d.NodeName) ? d.NodeName : d.Ip,
                        d.ModelName, d.Serial, d.CharsetRfc, snmp).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.DeviceLog, $"Log of {d.Ip} not read: {ex}");
                    // An exception is treated as a connection error, so the device still gets a
                    // status and a repeated log.
                    return new DeviceLogScenarioResult(DeviceLogScenarioStatus.ConnectionError);
                }
            })).ConfigureAwait(false);

            var logs = new List<DeviceLogData>();
            var errors = new Dictionary<string, DeviceLogScenarioStatus>();
            for (var i = 0; i < network.Count; i++)
            {
                // If machine ids are duplicated, the later device's status overwrites the earlier
                // one.
                result.CollectionResult[network[i].MachineId] = read[i].Status;
                if (read[i].Status == DeviceLogScenarioStatus.Success)
                {
                    logs.Add(ConvertDeviceLogDic2DeviceLogData(read[i].Response, network[i].MachineId, profileId, network[i].ModelType));
                }
                else
                {
                    errors[network[i].MachineId] = read[i].Status;
                }
            }

            // Repeated logs come after the ones that were read, in the order of the devices.
            logs.AddRange(GetConnectionErrorDeviceLog(errors, previous, network, profileId));
            return (result, logs);
        }

        /// <summary>
        /// The logs of the devices that were not read: each device's last log (or an empty one with
        /// its identity) marked with the connection error.
        /// </summary>
        public static List<DeviceLogData> GetConnectionErrorDeviceLog(Dictionary<string, DeviceLogScenarioStatus> errors,
            List<DeviceLogData> previous, List<DeviceData> devs, string profileId)
        {
            return devs.Where(d => errors.ContainsKey(d.MachineId)).Select(d =>
            {
                // A null previous counts as having no earlier logs. With duplicate machine ids,
                // the first match is used.
                var last = previous?.FirstOrDefault(p => p.MachineId == d.MachineId);
                var log = last == null
                    ? new DeviceLogData(d.MachineId, profileId, d.ModelType) { Name = d.NodeName, DeviceType = d.ModelName, IpAddress = d.Ip, SerialNumber = d.Serial, Location = d.Location, Contact = d.Contact }
                    : (DeviceLogData)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(last, null);
                // The copy must not keep the id of the log it was copied from.
                log.Id = null;
                log.ProfileId = profileId;
                log.ModelType = d.ModelType;
                log.Date = DateTimeOffset.Now;
                log.ConnectionError = true;
                return log;
            }).ToList();
        }

        /// <summary>
        /// Log values (keyed by their CSV column names) into a device log of the device.
        /// </summary>
        public static DeviceLogData ConvertDeviceLogDic2DeviceLogData(Dictionary<string, string> values, string machineId, string profileId, ModelType modelType)
        {
            var log = new DeviceLogData(machineId, profileId, modelType);
            foreach (var prop in typeof(DeviceLogData).GetProperties().Where(p => p.CanWrite))
            {
                // Only the first name of the Name attribute is looked up. Properties without the
                // attribute are skipped.
                var name = prop.GetCustomAttribute<NameAttribute>()?.Names[0];
                if (name == null || !values.TryGetValue(name, out var text))
                {
                    continue;
                }

                var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                if (type == typeof(string))
                {
                    prop.SetValue(log, text ?? string.Empty);
                }
                else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                {
                    prop.SetValue(log, number);
                }
                else if (type == typeof(bool))
                {
                    // Empty text, "0" and "false" in any case give false. Any other text, such as
                    // "1", gives true.
                    prop.SetValue(log, !string.IsNullOrEmpty(text) && text != "0" && !text.Equals("false", StringComparison.OrdinalIgnoreCase));
                }
                else if (type == typeof(DateTimeOffset) && DateTimeOffset.TryParse(text, new CultureInfo("en-US"), DateTimeStyles.None, out var date))
                {
                    prop.SetValue(log, date);
                }
            }

            return log;
        }

        /// <summary>
        /// Writes the logs out as the profile says: the CSV file into its folder, and the CSV by
        /// mail to its addresses (to the test address alone when one is given). Gives the file
        /// written, the other error, the mail results and the state of the OAuth account.
        /// </summary>
        public static async Task<(string, DeviceLogOtherError, Dictionary<string, SmtpWrapperResult>, RequestTokensResult)> DeviceLogExportScenario(
            List<DeviceData> devs, List<DeviceLogData> logs, ConfigurationControl config, string profileId, OAuthUtil oauthUtil, string testEmailTo = null)
        {
            var smtp = new Dictionary<string, SmtpWrapperResult>();
            var profile = config.SectionDeviceLogProfile.FirstOrDefault(p => p.Id == profileId);
            if (profile == null)
            {
                // When the profile is missing, nothing is written or sent.
                return (null, DeviceLogOtherError.ProfileNotFound, smtp, RequestTokensResult.Success);
            }

            // Connection-error logs are dropped only when the profile asks for it. The mail body
            // counts only the rows kept.
            var rows = logs.Where(l => !(l.ConnectionError && profile.DisableConnectionErrorDevice)).ToList();
            string csv;
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            using (var csvWriter = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                // Every DateTimeOffset column is written in the profile's date format.
                csvWriter.Configuration.TypeConverterOptionsCache.GetOptions<DateTimeOffset>().Formats = new[] { profile.DateFormat };
                csvWriter.WriteRecords(rows);
                csv = writer.ToString();
            }

            var fileName = profile.Logfilename + ".csv";
            string path = null;
            // A test send never writes the file. A failed save returns before any mail is sent.
            if (profile.OutputFile && testEmailTo == null)
            {
                try
                {
                    path = Path.Combine(profile.LogFolder, fileName);
                    File.WriteAllText(path, csv);
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.DeviceLog, "Device log not saved: " + ex.Message);
                    return (null, DeviceLogOtherError.FileSaveError, smtp, RequestTokensResult.Success);
                }
            }

            // This stays Success when no OAuth mail is attempted.
            var oauth = RequestTokensResult.Success;
            if (profile.OutputEmail || testEmailTo != null)
            {
                var subject = string.IsNullOrEmpty(profile.EmailSubject) ? profile.Logfilename : profile.EmailSubject;
                var body = $"Device log of {rows.Count} devices.";
                // A test address replaces the profile's address list.
                foreach (var to in testEmailTo != null ? new List<string> { testEmailTo } : profile.EmailTo)
                {
                    if (config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth)
                    {
                        // An unusable OAuth account marks each address as failed, and the loop
                        // goes on. The result is Expired only when the data says so; otherwise it
                        // is Failure.
                        if (oauthUtil?.OAuthCapability == null || oauthUtil.OAuthData == null || !oauthUtil.OAuthData.IsValid || oauthUtil.OAuthData.IsExpired)
                        {
                            oauth = oauthUtil?.OAuthData?.IsExpired == true ? RequestTokensResult.Expired : RequestTokensResult.Failure;
                            smtp[to] = SmtpWrapperResult.ErrorFailure;
                            continue;
                        }

                        var (sent, _) = await oauthUtil.OAuthCapability.DoSend(oauthUtil.OAuthData.AccessToken, subject, body, profile.EmailFrom, to, fileName, csv).ConfigureAwait(false);
                        smtp[to] = sent ? SmtpWrapperResult.Success : SmtpWrapperResult.ErrorFailure;
                    }
                    else
                    {
                        // Task.Run keeps the synchronous send off the calling thread. Only the
                        // first item of its result is kept.
                        smtp[to] = await Task.Run(() => EmailUtil.DoSend(subject, body, profile.EmailFrom, to, SmtpWrapper.BrSmtpEncoding.UsAscii, config.SectionSmtpSettings, fileName, csv).Item1).ConfigureAwait(false);
                    }
                }
            }

            return (path, DeviceLogOtherError.Success, smtp, oauth);
        }
    }
}

/*
 * Turns a list of device records into a CSV device list and delivers it by email, by copying it to
 * a folder, or both, as the export profile selects. DeviceListExportControl and
 * DeviceListExportTestEmail each run on the thread pool: they convert the records with
 * ConvertDeviceDataToDeviceDataUi, build the CSV through CsvUtil, write it to a file under the
 * temp folder, and then send or copy it. SendEmail issues one message per recipient, and
 * GetProfileName turns stored profile ids into names during conversion. For the cases checked
 * here, outcomes are reported as DeviceListExportStatus values rather than as exceptions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Message;
using Umbrella.Common.ServiceSetting;
using Umbrella.Common.Util;
using Umbrella.Common.Util.OAuth;

namespace Umbrella.PF.Control.DeviceListExport
{
    /// <summary>
    /// Output DeviceList control
    /// </summary>
    public static class DeviceListExport
    {
        #region Public Methods

        private const string DateFormatString = "ddd MMM dd HH:mm:ss yyyy";

        /// <summary>
        ///  Output DeviceList control
        /// </summary>
        /// <param name="deviceListProfileConfig">DeviceList export profile config</param>
        /// <param name="smtpConfig">Smtp Setting config</param>
        /// <param name="columnConfig">Column config</param>
        /// <param name="preferences">Preferences</param>
        /// <param name="deviceDataList">Device data list</param>
        /// <returns>Control result.</returns>
        public static async Task<DeviceListExportResult> DeviceListExportControl(
            ConfigurationSectionDeviceListProfile deviceListProfileConfig,
            ConfigurationSectionSmtpSettings smtpConfig,
            ConfigurationSectionDeviceListColumn columnConfig,
            ConfigurationSectionPreferences preferences, 
            List<DeviceData> deviceDataList,
            bool useOAuth = false, OAuthUtil oauthUtil = null)
        {

            // The whole export runs inside Task.Run so that file writes and SMTP sends stay off
            // the caller's thread; the result object starts with both channels at Initial.
            var exportResult = await Task.Run(() => { 
                var result = new DeviceListExportResult();
                // These flags only gate the email send and the folder copy; each stays true unless
                // its own validation below fails.
                var validEmailTo = true;
                var validFolder = true;
                // With neither output selected, nothing is built or written and both statuses come
                // back as Initial.
                if (!deviceListProfileConfig.OutputFile && !deviceListProfileConfig.OutputEmail)
                {
                    return result;
                }

                // A missing file name fails every selected channel up front, while a channel that
                // was not selected keeps Initial; for example, with email only, EmailResult
                // becomes Failure and FileSaveResult stays Initial.
                if (string.IsNullOrEmpty(deviceListProfileConfig.FileName))
                {
                    Logger.Error(LogCategory.ActionSchedule, "No file name error");
                    if (deviceListProfileConfig.OutputEmail)
                    {
                        result.EmailResult.Item1 = DeviceListExportStatus.Failure;
                    }

                    if (deviceListProfileConfig.OutputFile)
                    {
                        result.FileSaveResult = DeviceListExportStatus.Failure;
                    }

                    return result;
                }

                var columnInfoList = columnConfig.Items.ToList();
                Logger.Debug(LogCategory.ActionSchedule, "Finished creating Column Information List");
                // The CSV is first written under the temp folder; this copy supplies the
                // attachment name and is the source of the later folder copy.
                var makeFilePath = Path.Combine(AppInfo.TempFolder, deviceListProfileConfig.FileName);
                // GetOutputFileName may yield null, which is checked here and again before
                // writing; with null, no temp file is written but the CSV content is still built.
                makeFilePath = StringUtil.GetOutputFileName(makeFilePath);
                // A name with no extension gets .csv, so "devices" becomes "devices.csv", while
                // "devices.txt" is kept as is.
                if (makeFilePath != null && Path.GetExtension(makeFilePath).Length == 0)
                {
                    makeFilePath = Path.ChangeExtension(makeFilePath, "csv");
                }

                // The CSV is built before its header result is checked, so the temp file is
                // written either way; the middle tuple value is not used.
                var (headerResult, _, content) =  CsvUtil.MakeDeviceListCsv(ConvertDeviceDataToDeviceDataUi(deviceDataList, preferences), columnInfoList);
                // Write errors are only logged, so the method goes on to the header check and the
                // delivery steps even when the temp file could not be written.
                try
                {
                    if (makeFilePath != null)
                    {
                        // UTF8Encoding(true) writes a byte order mark at the start of the file.
                        File.WriteAllText(makeFilePath, content, new UTF8Encoding(true));
                    }
                }
                catch (PathTooLongException exception)
                {
                    Logger.Error(LogCategory.ActionSchedule, "devicelist write error. : " + exception.Message);
                }
                catch(System.Exception exception)
                {
                    Logger.Error(LogCategory.ActionSchedule, exception.Message);
                }

                // A failed header marks every selected channel Failure, the same way as a missing
                // file name, but only after the temp file has been written.
                if (!headerResult)
                {
                    if (deviceListProfileConfig.OutputEmail)
                    {
                        result.EmailResult.Item1 = DeviceListExportStatus.Failure;
                    }

                    if (deviceListProfileConfig.OutputFile)
                    {
                        result.FileSaveResult = DeviceListExportStatus.Failure;
                    }

                    return result;
                }

                Logger.Debug(LogCategory.ActionSchedule, "Finished saving CSV File for analysis");

                if (deviceListProfileConfig.OutputEmail)
                {
                    // Both address checks run; when the sender and the recipients are both
                    // missing, the later EmailToIsEmpty status overwrites EmailFromIsEmpty.
                    if (deviceListProfileConfig.EmailFrom.Length == 0)
                    {
                        validEmailTo = false;
                        Logger.Error(LogCategory.ActionSchedule, "No source address error");
                        result.EmailResult.Item1 = DeviceListExportStatus.EmailFromIsEmpty;
                    }

                    if (!deviceListProfileConfig.EmailTo.Any())
                    {
                        validEmailTo = false;
                        Logger.Error(LogCategory.ActionSchedule, "No destination address error");
                        result.EmailResult.Item1 = DeviceListExportStatus.EmailToIsEmpty;
                    }

                    if (validEmailTo)
                    {
                        var fileName = Path.GetFileName(makeFilePath);
                        // Only the file name, not the temp path, is passed on, together with the
                        // CSV text held in memory as the attachment content.
                        result.EmailResult.Item2 = SendEmail(smtpConfig, deviceListProfileConfig, fileName, content, useOAuth, oauthUtil);

                        // The overall email status is Failure if any recipient's result casts to a
                        // non-zero value; with three recipients and one non-zero result, the
                        // channel is Failure although two sends went through.
                        result.EmailResult.Item1 = result.EmailResult.Item2.Any(x => (int)x.Value != 0 ) ? DeviceListExportStatus.Failure : DeviceListExportStatus.Success;

                        foreach (KeyValuePair<string, Umbrella.PF.Protocol.Smtp.SmtpWrapperResult> item in result.EmailResult.Item2)
                        {
                            Logger.Debug(LogCategory.ActionSchedule, $"Destination Address : {item.Key} Result : {item.Value}");
                        }

                        Logger.Debug(LogCategory.ActionSchedule, "Finished sending Email");
                    }
                }

                // The folder copy is attempted however the email step ended; the two channels are
                // judged independently.
                if (deviceListProfileConfig.OutputFile)
                {
                    // An empty folder sets FolderIsEmpty and skips the copy.
                    if (deviceListProfileConfig.Folder.Length == 0)
                    {
                        validFolder = false;
                        Logger.Error(LogCategory.ActionSchedule, "No destination folder error");
                        result.FileSaveResult = DeviceListExportStatus.FolderIsEmpty;
                    }

                    if (validFolder)
                    {
                        // The destination name follows the same rules as the temp name: the
                        // output-name lookup first, then .csv when no extension is given.
                        var saveFilePath = Path.Combine(deviceListProfileConfig.Folder, deviceListProfileConfig.FileName);
                        saveFilePath = StringUtil.GetOutputFileName(saveFilePath);
                        if (saveFilePath != null && Path.GetExtension(saveFilePath).Length == 0)
                        {
                            saveFilePath = Path.ChangeExtension(saveFilePath, "csv");
                        }

                        // The temp file is copied with overwrite enabled; any result other than
                        // Success counts as Failure.
                        var fileCopyResult = FileUtil.FileCopy(makeFilePath, saveFilePath, true);
                        if (fileCopyResult == FileUtil.FileState.Success)
                        {
                            result.FileSaveResult = DeviceListExportStatus.Success;
                            Logger.Debug(LogCategory.ActionSchedule, "Finished saving CSV File to destination folder");
                        }
                        else
                        {
                            Logger.Error(LogCategory.ActionSchedule, "Failed to save CSV File to destination folder");
                            result.FileSaveResult = DeviceListExportStatus.Failure;
                        }
                    }
                }

                return result;
            }).ConfigureAwait(false);
            return exportResult;
        }

        /// <summary>
        ///  Send DeviceList sample mail control
        /// </summary>
        /// <param name="deviceListProfileConfig">DeviceList export profile config</param>
        /// <param name="smtpConfig">Smtp Setting config</param>
        /// <param name="columnConfig">Column config</param>
        /// <param name="preferences">Preferences</param>
        /// <param name="deviceDataList">Device data list</param>
        /// <param name="emailTo">Destination email address</param>
        /// <returns>Control result.</returns>
        public static async Task<DeviceListExportStatus> DeviceListExportTestEmail(
            ConfigurationSectionDeviceListProfile deviceListProfileConfig,
            ConfigurationSectionSmtpSettings smtpConfig,
            ConfigurationSectionDeviceListColumn columnConfig,
            ConfigurationSectionPreferences preferences,
            List<DeviceData> deviceDataList, string emailTo,
            bool useOAuth = false, OAuthUtil oauthUtil = null)
        {
            // Unlike the main export, this path checks neither the output flags, the file name nor
            // the CSV header result, and it sends only to the given address.
            var result = await Task.Run(() => {

                var columnInfoList = columnConfig.Items.ToList();
                var makeFilePath = Path.Combine(AppInfo.TempFolder, deviceListProfileConfig.FileName);
                makeFilePath = StringUtil.GetOutputFileName(makeFilePath);
                if (makeFilePath != null && Path.GetExtension(makeFilePath).Length == 0)
                {
                    makeFilePath = Path.ChangeExtension(makeFilePath, "csv");
                }

                var (_, _, content) = CsvUtil.MakeDeviceListCsv(ConvertDeviceDataToDeviceDataUi(deviceDataList, preferences), columnInfoList);
                try
                {
                    if (makeFilePath != null)
                    {
                        File.WriteAllText(makeFilePath, content, new UTF8Encoding(true));
                    }
                }
                catch (PathTooLongException exception)
                {
                    Logger.Error(LogCategory.ActionSchedule, "devicelist write error. : " + exception.Message);
                }
                catch (System.Exception exception)
                {
                    Logger.Error(LogCategory.ActionSchedule, exception.Message);
                }

                Logger.Debug(LogCategory.ActionSchedule, "Finished creating Column Information List");

                // Only the sender is validated here; emailTo is passed to DoSend as given.
                if (deviceListProfileConfig.EmailFrom.Length == 0)
                {
                    Logger.Error(LogCategory.ActionSchedule, "No source address error");
                    return DeviceListExportStatus.EmailFromIsEmpty;
                }

                // mail send.
                var subject = deviceListProfileConfig.EmailSubject;
                var emailFrom = deviceListProfileConfig.EmailFrom;
                var fileName = Path.GetFileName(makeFilePath);
                // Sends one message with an empty body and English status language, carrying the
                // CSV under the temp file's name.
                var sendResult = PF.Control.EmailControl.EmailUtil.DoSend(useOAuth, oauthUtil, subject, string.Empty, emailFrom, emailTo, DeviceStatusLanguage.English, smtpConfig, fileName, content);
                if (sendResult.Item1 == Protocol.Smtp.SmtpWrapperResult.Success)
                {
                    Logger.Inform(LogCategory.ActionSchedule, $"Send mail succeeded.  To Address : {emailTo} Result : {sendResult.Item1}");
                }
                else
                {
                    Logger.Error(LogCategory.ActionSchedule, $"Send mail failed. To Address : {emailTo} Result : {sendResult.Item1}{(string.IsNullOrEmpty(sendResult.Item2) ? string.Empty : " (" + sendResult.Item2 + ")")}");
                }

                // Any SMTP result other than Success maps to a plain Failure; the detail appears
                // only in the log entry above.
                if (sendResult.Item1 != Protocol.Smtp.SmtpWrapperResult.Success)
                {
                    return DeviceListExportStatus.Failure;
                }

                return DeviceListExportStatus.Success;
            }).ConfigureAwait(false);
            return result;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Selects which profile section of the configuration GetProfileName searches.
        /// </summary>
        private enum ScheduleTask
        {
            DeviceLog,
            Notification,
        }

        /// <summary>
        /// Sends to each address in EmailTo in turn, one message per address, and records the SMTP
        /// result keyed by address. A failed send does not stop the loop. Because Dictionary.Add is
        /// used, an address listed twice throws ArgumentException after its second send.
        /// </summary>
        private static Dictionary<string, Protocol.Smtp.SmtpWrapperResult> SendEmail(ConfigurationSectionSmtpSettings smtpConfig, ConfigurationSectionDeviceListProfile deviceListProfileConfig, string fileName, string fileContent, bool useOAuth, OAuthUtil oauthUtil)
        {
            var result = new Dictionary<string, Protocol.Smtp.SmtpWrapperResult>();
            var subject = deviceListProfileConfig.EmailSubject;
            var emailFrom = deviceListProfileConfig.EmailFrom;
            foreach (var to in deviceListProfileConfig.EmailTo)
            {
                var sendResult = PF.Control.EmailControl.EmailUtil.DoSend(useOAuth, oauthUtil, subject, string.Empty, emailFrom, to,
                                                DeviceStatusLanguage.English, smtpConfig, fileName, fileContent);
                if (sendResult.Item1 == Protocol.Smtp.SmtpWrapperResult.Success)
                {
                    Logger.Inform(LogCategory.ActionSchedule, $"Send mail succeeded.  To Address : {to} Result : {sendResult.Item1}");
                }
                else
                {
                    Logger.Error(LogCategory.ActionSchedule, $"Send mail failed. To Address : {to} Result : {sendResult.Item1}{(string.IsNullOrEmpty(sendResult.Item2) ? string.Empty : " (" + sendResult.Item2 + ")")}");
                }

                result.Add(to, sendResult.Item1);
            }
            return result;
        }

        /// <summary>
        /// Maps each DeviceData to a DeviceDataUi row of display strings, keeping the input order.
        /// It also sets the static DeviceDataUtil.DateTimeFormatStringOs from the current thread's
        /// culture, so anything else reading that value sees the change; under en-US it becomes
        /// "M/d/yyyy h:mm tt".
        /// </summary>
        public static List<DeviceDataUi> ConvertDeviceDataToDeviceDataUi(List<DeviceData> deviceDataList,
            ConfigurationSectionPreferences preferences)
        {
            var deviceDataUiList = new List<DeviceDataUi>();
            DeviceDataUtil.DateTimeFormatStringOs = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;
            // The user settings file supplies the configuration whose profile lists are searched
            // for names; if the third tuple item is null, GetProfileName yields null names.
            var settingData = ServiceSettingManager.GetSettingData(AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, "\\user"));
            var config = settingData.Item3;

            // English is the fallback, and the loop replaces it with the LanguageId member whose
            // name matches preferences.Lang. The return inside the lambda ends only that
            // iteration, so the scan still visits every member.
            MessageConstants.LanguageId lang = MessageConstants.LanguageId.English;

           MessageConstants.LanguageId
                            .GetValues(typeof(MessageConstants.LanguageId))
                            .OfType<MessageConstants.LanguageId>()
                            .ToList()
                            .ForEach(n =>
                            {
                                if (n.ToString() == preferences.Lang.ToString())
                                {
                                    lang = n;
                                    return;
                                }
                            })
                            ;




            foreach (var deviceData in deviceDataList)
            {
                // Profile ids are stored joined by '=' and shown joined by ','. For example,
                // "p1=p2" with only p1 known gives "Name1,", because the unknown id resolves to
                // null, which string.Join writes as empty.
                var ids = deviceData.DeviceLogProfilesString.Split('=');
                var stDeviceLogProfiles = string.Join(",", ids.Select(id => GetProfileName(config, id, ScheduleTask.DeviceLog)));

                ids = deviceData.NotificationProfilesString.Split('=');
                var stNotificationProfiles = string.Join(",", ids.Select(id => GetProfileName(config, id, ScheduleTask.Notification)));
                // Supply levels come from toner/ink life when BrInfoSupplyType equals TonerInk and
                // from cartridge life otherwise. Dates are reformatted with
                // preferences.DateFormat, and the online status text is filled only when online
                // support is true.
                deviceDataUiList.Add(new DeviceDataUi
                {
                    StatusString = Err2Str.GetStatusString(deviceData.UstatusCode, lang, deviceData.ModelType, deviceData.BrInfoMaintenanceHexString),

                    ModelName = deviceData.ModelName,
                    TonerInkLevelC = (deviceData.BrInfoSupplyType != null && deviceData.BrInfoSupplyType == (int)SupplyInfoType.TonerInk) ? deviceData.TonerInkLifeC.ToString() : deviceData.CartridgeLifeC.ToString(),
                    TonerInkLevelM = (deviceData.BrInfoSupplyType != null && deviceData.BrInfoSupplyType == (int)SupplyInfoType.TonerInk) ? deviceData.TonerInkLifeM.ToString() : deviceData.CartridgeLifeM.ToString(),
                    TonerInkLevelY = (deviceData.BrInfoSupplyType != null && deviceData.BrInfoSupplyType == (int)SupplyInfoType.TonerInk) ? deviceData.TonerInkLifeY.ToString() : deviceData.CartridgeLifeY.ToString(),
                    TonerInkLevelK = (deviceData.BrInfoSupplyType != null && deviceData.BrInfoSupplyType == (int)SupplyInfoType.TonerInk) ? deviceData.TonerInkLifeK.ToString() : deviceData.CartridgeLifeK.ToString(),
                    SubTankLevelC = deviceData.SubTankLifeC.ToString(),
                    SubTankLevelM = deviceData.SubTankLifeM.ToString(),
                    SubTankLevelY = deviceData.SubTankLifeY.ToString(),
                    SubTankLevelK = deviceData.SubTankLifeK.ToString(),
                    NodeName = deviceData.NodeName,
                    IpAddress = deviceData.Ip,
                    SerialNumber = deviceData.Serial,
                    MacAddress = deviceData.MacAddress,
                    Location = deviceData.Location,
                    Contact = deviceData.Contact,
                    TotalPageCount = deviceData.TotalPageCount.ToString(),
                    ColorPageCount = deviceData.ColorPageCount.ToString(),
                    MonochromePageCount = deviceData.MonochromePageCount.ToString(),
                    FirmVersionMain = deviceData.MainFirmwareVersion,
                    FirmVersionSub = deviceData.SubFirmwareVersion,
                    UpdateDate = DeviceDataUtil.ConvertDateFormat(deviceData.LastUpdateDate, preferences.DateFormat),
                    DiscoverDate = DeviceDataUtil.ConvertDateFormat(deviceData.InitialDiscoveryDate, preferences.DateFormat),
                    DeviceLogProfiles = stDeviceLogProfiles,
                    DeviceNotificationProfiles = stNotificationProfiles,
                    DeviceMasterSettingsProfile = deviceData.DeviceMasterSettingsProfileString,
                    ActivatedFunctions = deviceData.ActivatedFunctions,
                    CustomUiVersion = deviceData.CustomUiVersion,
                    CustomUiWriteLock = deviceData.CustomUiLockState.ToString(),
                    BrotherOnlineStatus = deviceData.BrotherOnlineSupport == true ?
                    Message2Str.GetBrotherOnlineStatusString(deviceData.BrotherOnlineRegistrationStatus.ToString(), lang)
                        : string.Empty,
                });
            }

            return deviceDataUiList;
        }

        /// <summary>
        /// Looks up a profile name by id in the section chosen by type; a null configuration or an
        /// unknown id gives null, and any other type gives an empty string.
        /// </summary>
        private static string GetProfileName(ConfigurationControl config,  string id, ScheduleTask type)
        {
            switch (type)
            {
                case ScheduleTask.DeviceLog:
                    return config?.SectionDeviceLogProfile.Find(x => x.Id == id)?.Name;
                case ScheduleTask.Notification:
                    return config?.SectionDeviceStatusProfile.Find(x => x.Id == id)?.Name;
                default:
                    return string.Empty;
            }
        }

        #endregion
    }
}

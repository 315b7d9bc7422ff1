/*
 * Finds disconnected devices whose last update is at least a configured number of days old, writes
 * them to a CSV file, and delivers that file by copying it to a folder, emailing it to each
 * recipient, or both. ConnectionErrorDeviceControl checks the settings and calls
 * CreateConnectionErrorDeviceList. It then builds the CSV in a temp folder through the row and
 * header helpers, and copies and mails it. The CSV text is built once and used both for the
 * written file and as the mail attachment content. Included devices are flagged
 * SendConnectionError, so a later run can tell whether any new device exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Umbrella.Common;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.ConnectionErrorDevice;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.OAuth;
using Umbrella.PF.Control.EmailControl;
using Umbrella.PF.Protocol.Smtp;

namespace Umbrella.PF.Control.ConnectionErrorDevice
{
    public class ConnectionErrorDevice
    {
        /// <summary>
        /// Pattern for both date columns: abbreviated weekday and month, two-digit day, 24-hour
        /// time and four-digit year.
        /// </summary>
        private const string DateFormatString = "ddd MMM dd HH:mm:ss yyyy";
        /// <summary>
        /// Subfolder of AppInfo.UserFolder where the CSV is staged before it is copied or mailed.
        /// </summary>
        private const string TempDirectory = "temp";

        /// <summary>
        /// Runs on a thread-pool task and returns a tuple: the result, the input device list as the
        /// same reference, and the matched devices. The third item is null when the run is
        /// cancelled or a setting is invalid, and is the matched list on later failures or on
        /// success.
        /// </summary>
        public async Task<(ConnectionErrorDeviceResult result, List<DeviceData> deviceDataList, List<DeviceData> connectionErrorDeviceList)> ConnectionErrorDeviceControl(ConfigurationControl config, List<DeviceData> deviceDataList, OAuthUtil oauthUtil = null)
        {
            return await Task.Run(() =>
            {
                ConnectionErrorDeviceResult connectionErrorDeviceResult = new ConnectionErrorDeviceResult();
                // Cancelled rather than an error when neither email nor file output is enabled,
                // and nothing is logged in that case.
                if (!config.SectionConnectionErrorDevice.OutputEmail && !config.SectionConnectionErrorDevice.OutputFile)
                {
                    connectionErrorDeviceResult.Result = CallbackResult.Cancelled;
                    return (connectionErrorDeviceResult, deviceDataList, null);
                }

                Logger.Inform(LogCategory.ConnectionErrorDevice, "Start ConnectionErrorDevice");

                // Verify ConnectionErrorDevice settings.
                if (string.IsNullOrEmpty(config.SectionConnectionErrorDevice.FileName))
                {
                    connectionErrorDeviceResult.Result = CallbackResult.Error_InvalidParameter;
                    Logger.Error(LogCategory.ConnectionErrorDevice, "No file name error");
                    return (connectionErrorDeviceResult, deviceDataList, null);
                }

                if (config.SectionConnectionErrorDevice.OutputEmail)
                {
                    if (config.SectionConnectionErrorDevice.EmailFrom.Length == 0)
                    {
                        connectionErrorDeviceResult.Result = CallbackResult.Error_InvalidParameter;
                        Logger.Error(LogCategory.ConnectionErrorDevice, "No source address error");
                        return (connectionErrorDeviceResult, deviceDataList, null);
                    }
                    if (!config.SectionConnectionErrorDevice.EmailTo.Any())
                    {
                        connectionErrorDeviceResult.Result = CallbackResult.Error_InvalidParameter;
                        Logger.Error(LogCategory.ConnectionErrorDevice, "No destination address error");
                        return (connectionErrorDeviceResult, deviceDataList, null);
                    }
                }

                // Only an empty Folder is rejected here; whether the folder exists is tested
                // later, after the temp CSV has already been written.
                if ((config.SectionConnectionErrorDevice.OutputFile) && (config.SectionConnectionErrorDevice.Folder.Length == 0))
                {
                    connectionErrorDeviceResult.Result = CallbackResult.Error_InvalidParameter;
                    Logger.Error(LogCategory.ConnectionErrorDevice, "CSVFile Folder is invalid");
                    return (connectionErrorDeviceResult, deviceDataList, null);
                }

                // Get New Connection Error Device.
                var connectionErrorDeviceList = CreateConnectionErrorDeviceList(config.SectionConnectionErrorDevice.ConnectionErrorDurationDay, deviceDataList);
                // The run goes on when at least one matched device has not been reported yet, and
                // the CSV then lists every matched device, including ones flagged earlier. If no
                // device is new, the else branch returns Cancelled.
                if (connectionErrorDeviceList.Count > 0 && connectionErrorDeviceList.Any(device => device.SendConnectionError == false))
                {
                    // The CSV is always staged here, even for email-only output, because the email
                    // step takes its attachment name from this path.
                    string tempDirectoryPath = Path.Combine(AppInfo.UserFolder, TempDirectory);
                    if (!DirectoryUtil.SafeCreateDirectory(tempDirectoryPath))
                    {
                        connectionErrorDeviceResult.Result = CallbackResult.FileWriteError;
                        Logger.Error(LogCategory.ConnectionErrorDevice, "Failed to create directory to save CSV File");
                        return (connectionErrorDeviceResult, deviceDataList, connectionErrorDeviceList);
                    }

                    string connectionErrorDeviceTempFilePath = Path.Combine(tempDirectoryPath, config.SectionConnectionErrorDevice.FileName);
                    connectionErrorDeviceTempFilePath = StringUtil.GetOutputFileName(connectionErrorDeviceTempFilePath);
                    // GetOutputFileName may yield null, so the extension is added only to a
                    // non-null path that has none: a configured name report becomes report.csv,
                    // while report.txt is kept.
                    if ((connectionErrorDeviceTempFilePath != null) && (Path.GetExtension(connectionErrorDeviceTempFilePath).Length == 0))
                    {
                        connectionErrorDeviceTempFilePath = Path.ChangeExtension(connectionErrorDeviceTempFilePath, "csv");
                    }

                    // Writes the file and returns the same text for the email; any state other
                    // than Normal stops the run before the copy or the mail.
                    var (state, connectionErrorListData) = CreateConnectionErrorDeviceCsvFile(connectionErrorDeviceTempFilePath, connectionErrorDeviceList);
                    if (state != FileUtil.FileState.Normal)
                    {
                        connectionErrorDeviceResult.Result = CallbackResult.FileWriteError;
                        Logger.Error(LogCategory.ConnectionErrorDevice, "Failed to save CSV File");
                        return (connectionErrorDeviceResult, deviceDataList, connectionErrorDeviceList);
                    }

                    if (config.SectionConnectionErrorDevice.OutputFile)
                    {
                        if (!Directory.Exists(config.SectionConnectionErrorDevice.Folder))
                        {
                            connectionErrorDeviceResult.Result = CallbackResult.FileWriteError;
                            Logger.Error(LogCategory.ConnectionErrorDevice, "No destination folder error");
                            return (connectionErrorDeviceResult, deviceDataList, connectionErrorDeviceList);
                        }

                        // The output name is derived from the configured FileName in the same way
                        // as the temp name, and the copy below overwrites an existing file of that
                        // name.
                        string connectionErrorDeviceOutputFilePath = Path.Combine(config.SectionConnectionErrorDevice.Folder, config.SectionConnectionErrorDevice.FileName);
                        connectionErrorDeviceOutputFilePath = StringUtil.GetOutputFileName(connectionErrorDeviceOutputFilePath);
                        if ((connectionErrorDeviceOutputFilePath != null) && (Path.GetExtension(connectionErrorDeviceOutputFilePath).Length == 0))
                        {
                            connectionErrorDeviceOutputFilePath = Path.ChangeExtension(connectionErrorDeviceOutputFilePath, "csv");
                        }

                        if (FileUtil.FileCopy(connectionErrorDeviceTempFilePath, connectionErrorDeviceOutputFilePath, true) != FileUtil.FileState.Normal)
                        {
                            connectionErrorDeviceResult.Result = CallbackResult.FileWriteError;
                            Logger.Error(LogCategory.ConnectionErrorDevice, "Failed to save CSV File to destination folder");
                            return (connectionErrorDeviceResult, deviceDataList, connectionErrorDeviceList);
                        }
                    }

                    if (config.SectionConnectionErrorDevice.OutputEmail)
                    {
                        // The attachment takes the temp file's final name, while its content is
                        // the in-memory text, which ends with an extra CRLF that the file lacks.
                        string fileName = Path.GetFileName(connectionErrorDeviceTempFilePath);
                        connectionErrorDeviceResult.SmtpResult = SendEmail(config, fileName, connectionErrorListData, oauthUtil);

                        // Each failed recipient sets InternalError and is logged, but the loop and
                        // the run continue, so the other recipients are still reported and the
                        // devices below are still flagged.
                        foreach (var result in connectionErrorDeviceResult.SmtpResult)
                        {
                            if (result.Value != SmtpWrapperResult.Success)
                            {
                                connectionErrorDeviceResult.Result = CallbackResult.InternalError;
                                Logger.Error(LogCategory.ConnectionErrorDevice, "Failed to send email : " + result.Key);
                            }
                        }
                    }
                    // Flagging happens only after the file and email steps; an earlier return on a
                    // file error leaves the flags unset, so those devices are offered again on the
                    // next run.
                    connectionErrorDeviceList.ForEach(device =>
                    {
                        device.SendConnectionError = true;
                    });
                }
                else
                {
                   connectionErrorDeviceResult.Result = CallbackResult.Cancelled;
                   Logger.Inform(LogCategory.ConnectionErrorDevice, "No new Connection Error Device exists");
                   return (connectionErrorDeviceResult, deviceDataList, null);
                }

                // Complete
                if (connectionErrorDeviceResult.Result == CallbackResult.Success)
                {
                    Logger.Inform(LogCategory.ConnectionErrorDevice, $"Success ({connectionErrorDeviceList.Count} Connection Error Devices)");
                    Logger.Inform(LogCategory.ConnectionErrorDevice, "End ConnectionErrorDevice");

                    return (connectionErrorDeviceResult, deviceDataList, connectionErrorDeviceList);
                }
                else
                {
                    return (connectionErrorDeviceResult, deviceDataList, connectionErrorDeviceList);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Keeps devices with Connected false whose whole elapsed days since LastUpdateDate reach
        /// durationDay. With durationDay 3, an age of 2.9 days floors to 2 and is skipped, while
        /// 3.0 is kept. A durationDay of 0 keeps every disconnected device last updated in the
        /// past, and the input order is preserved.
        /// </summary>
        public static List<DeviceData> CreateConnectionErrorDeviceList(int durationDay, List<DeviceData> deviceList)
        {
            List<DeviceData> connectionErrorDeviceList = new List<DeviceData>();
            foreach (var device in deviceList)
            {
                if (device.Connected == false)
                {
                    var lastFindDate = DateTimeOffset.Now - device.LastUpdateDate.DateTime;

                    if (Math.Floor(lastFindDate.TotalDays) >= durationDay)
                    {
                        connectionErrorDeviceList.Add(device);
                    }
                }
            }
            return connectionErrorDeviceList;
        }
        /// <summary>
        /// Joins the header and one line per device with LF, writes that text with
        /// Encoding.Default, then appends CRLF to the returned copy only. For example, two devices
        /// give three lines in the file: the header, row one and row two.
        /// </summary>
        private static (FileUtil.FileState state, string fileContent) CreateConnectionErrorDeviceCsvFile(string filePath, List<DeviceData> deviceList)
        {
            List<string> csvData = new List<string>();
            foreach (var deviceData in deviceList)
            {
                csvData.Add(GetDeviceDataForCsv(deviceData));
            }

            var fileContent = GetCsvColumnHeader() + '\n' + string.Join("\n", csvData);
            var state = FileUtil.FileWrite(filePath, fileContent, Encoding.Default);

            fileContent += "\r\n";
            return (state, fileContent);
        }

        /// <summary>
        /// Produces one CSV row of nine fields in a fixed order that must match the header columns;
        /// CsvDoubleQuotesIfNeed is applied to each field, and both dates use DateFormatString.
        /// </summary>
        private static string GetDeviceDataForCsv(DeviceData deviceData)
        {
            var util = new DeviceDataUtil();

            var deviceDataList = new List<string>
            {
                deviceData.Ip,
                deviceData.ModelName,
                deviceData.NodeName,
                deviceData.Serial,
                deviceData.MacAddress,
                deviceData.Location,
                deviceData.Contact,
                util.ChangeDateFormat(deviceData.LastUpdateDate, DateFormatString),
                util.ChangeDateFormat(deviceData.InitialDiscoveryDate, DateFormatString),
            };
            return string.Join(",", deviceDataList.Select(CsvUtil.CsvDoubleQuotesIfNeed));
        }

        /// <summary>
        /// Makes one column per FileColumnErrorDevice member, named by its description.
        /// Enum.GetValues returns the members sorted by value, so the enum values must follow the
        /// row's field order.
        /// </summary>
        private static string GetCsvColumnHeader()
        {
            var attributeDatas = new List<string>();
            foreach (FileColumnErrorDevice val in Enum.GetValues(typeof(FileColumnErrorDevice)))
            {
                attributeDatas.Add(EnumUtil.GetDescription(val, false));
            }

            return string.Join(",", attributeDatas);
        }

        /// <summary>
        /// Sends one message per recipient with an empty body (with the OAuth account when the mail
        /// server's authentication is OAuth), and returns each recipient's result keyed by address. An address listed twice in EmailTo makes Add throw.
        /// </summary>
        private static Dictionary<string, SmtpWrapperResult> SendEmail(ConfigurationControl config,string fileName, string fileContent, OAuthUtil oauthUtil)
        {
            // Keyed by recipient address; the caller scans it and marks the run failed for any
            // entry other than Success.
            var ret = new Dictionary<string, SmtpWrapperResult>();

            var subject = config.SectionConnectionErrorDevice.EmailSubject;
            var body = string.Empty;
            var fromAddress = config.SectionConnectionErrorDevice.EmailFrom;

            foreach (var toAddress in config.SectionConnectionErrorDevice.EmailTo)
            {
                // The first argument selects OAuth sending when the email server uses OAuth
                // authentication. ret1 is the send result, and ret2 is optional detail text shown
                // in parentheses in the failure log.
                var (ret1, ret2) = EmailUtil.DoSend(config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth, oauthUtil, subject, body, fromAddress, toAddress, DeviceStatusLanguage.English, config.SectionSmtpSettings, fileName, fileContent);
                if (ret1 == SmtpWrapperResult.Success)
                {
                    Logger.Inform(LogCategory.ConnectionErrorDevice, $"Send mail succeeded.  To Address : {toAddress} Result : {ret1}");
                }
                else
                {
                    Logger.Error(LogCategory.ConnectionErrorDevice, $"Send mail failed. To Address : {toAddress} Result : {ret1}{(string.IsNullOrEmpty(ret2) ? string.Empty : " (" + ret2 + ")")}");
                }

                ret.Add(toAddress, ret1);
            }
            return ret;
        }
    }
}

// The programs' configuration files (<log4net> section) give the text log appenders that Init points at the data folder.
[assembly: log4net.Config.XmlConfigurator]

namespace Umbrella.Common.Log
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using Umbrella.Common.Data.Log;
    using log4net;
    using Umbrella.Common.Util;
    using System.IO;
    using System.Globalization;

    /// <summary>
    /// Writes message to Html format log and pure text log.
    /// </summary>
    public static class Logger
    {

        /// <summary>
        /// This is the outcome of checking a log folder. Only Success lets a folder be used.
        /// </summary>
        private enum IsAvailableResult
        {
            Success,
            AccessError,
            NullOrEmptyError,
            Error,
        }

        // Html log setting
        private static HtmlLogSettings _htmlLogSetting;

        // This is a log base for html(pure html) file name and will be changed accroding to the setting.
        private static string _htmlLogFileBase = "ApplicationLog";

        // Title in log file. This value is used as a TITLE in HTML.
        private static string _htmlTitle = "ApplicationLog";

        // Rotate every 30days
        private const int RotationDay = 30;

        // for Log Rotation
        private static long _rotateDt = 0;

        // Log file.
        private static StreamWriter _log;

        private static readonly ILog Log4NetLogger =
        LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog Log4NetEdgeClientLogger = LogManager.GetLogger("edgeClient");

        // for log file name for Html and pure text.
        private static string _htmlLogFileName;

        // File name and folder will be fixed when it's initialized.
        private static string _applicationLogSemaphoreName;
        private static string _htmlLogSemaphoreName;

        private const string PreClientName = "-EdgeClient";
        private static string _callerName;
        /// <summary>
        /// Initialize this logger.
        /// This function should be called first to use this logger.
        /// </summary>
        /// <param name="appliName">The appliName value.</param>
        /// <param name="semaphoreName">The semaphoreName value.</param>
        /// <param name="callerName">The callerName value.</param>
        /// <param name="htmlLogSetting">The htmlLogSetting value.</param>
        /// <param name="textAppenders">The textAppenders value.</param>
        /// <param name="textEdgeClientAppenders">The textEdgeClientAppenders value.</param>
        /// <returns>True(success)/false(failed).</returns>
        public static bool Init(string appliName, string semaphoreName, string callerName, HtmlLogSettings htmlLogSetting = null, List<TextAppenderSettings> textAppenders = null, List<TextAppenderSettings> textEdgeClientAppenders = null)
        {
            // All three names are required. Validation happens before any shared state is touched,
            // so a rejected call leaves the logger unchanged.
            if (string.IsNullOrEmpty(appliName) || string.IsNullOrEmpty(semaphoreName) || string.IsNullOrEmpty(callerName))
            {
                return false;
            }

            // Invalid HTML settings reject the whole Init, including the text appender setup
            // below.
            if (htmlLogSetting != null && !CheckHtmlLogInf(htmlLogSetting))
            {
                return false;
            }

            if (textAppenders != null)
            {
                textAppenders.ForEach(SetTextLogFilePath);
            }

            if (textEdgeClientAppenders != null)
            {
                textEdgeClientAppenders.ForEach(SetEdgeClientTextLogFilePath);
            }

            // The "Global\\" prefix puts the semaphore in the machine-wide kernel namespace, so
            // processes in different sessions share it. The name is set before BaseDecorator,
            // which locks on it.
            _applicationLogSemaphoreName = "Global\\" + semaphoreName + ".ApplicationLogger";

            return BaseDecorator(() =>
            {
                _callerName = callerName;

                if (htmlLogSetting != null)
                {
                    _htmlLogSetting = htmlLogSetting;
                    // Setting the HTML semaphore and file name here switches LogDecorator from
                    // text-only mode to HTML mode for every later call.
                    _htmlLogSemaphoreName = "Global\\" + semaphoreName + ".ApplicationLogger.html";
                    _htmlLogFileName = htmlLogSetting.LogFileName + ".html";
                    _htmlLogFileBase = htmlLogSetting.LogFileName;

                    // First time for Log rotation.
                    _rotateDt = GetEarliestDateTime();

                    // For HTML title
                    _htmlTitle = appliName + ":ApplicationLog";
                }
            }, "Init");
        }

        /// <summary>
        /// Checks the html log inf.
        /// </summary>
        /// <param name="logInf">The logInf value.</param>
        /// <returns>Function result of type bool.</returns>
        private static bool CheckHtmlLogInf(HtmlLogSettings logInf)
        {
            if (string.IsNullOrEmpty(logInf?.LogFolderPath))
            {
                return false;
            }

            if (string.IsNullOrEmpty(logInf.LogFileName))
            {
                return false;
            }

            // invalid level is not allowd.
            if (logInf.Level == LogLevel.Debug || logInf.Level == LogLevel.Unknown)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Obtains Log Semaphore Name for html file.
        /// </summary>
        /// <returns>Function result of type string.</returns>
        public static string GetHtmlLogSemaphoreName()
        {
            return _htmlLogSemaphoreName;
        }

        /// <summary>
        /// Standard starter for logging.
        /// This includes the below information.
        /// *Error News is included also.
        /// 1. date
        /// 2. version
        /// 3. os, user name
        /// </summary>
        /// <param name="regPath">The regPath value.</param>
        /// <returns>Function result of type bool.</returns>
        public static bool LogBasicInfo(string regPath)
        {
            return LogDecorator(() =>
            {
                // The timestamp uses invariant culture, so the line looks the same whatever the
                // machine's locale.
                WriteBasicInfoLine(DateTimeOffset.Now.ToString(CultureInfo.InvariantCulture));
                LogOsVersion();
                WriteBasicInfoLine(".Net: " + AppInfo.GetDotNetVer());
                WriteBasicInfoLine("User: " + Environment.UserName);
                LogNetworkInfo();
                WriteBasicInfoLine("App: " + AppInfo.GetProductName(regPath) + " Version " + AppInfo.GetProductVersion(regPath));
                // An unknown installation folder is logged as "(Unknown)" rather than being left
                // blank.
                WriteBasicInfoLine(AppInfo.GetInstallationFolder(regPath) != null ? "App Path: " + AppInfo.GetInstallationFolder(regPath) : "App Path: (Unknown)");
            }, "LogBasicInfo");
        }

        /// <summary>
        /// Writes string to log file.
        /// </summary>
        /// <param name="logLevel">The logLevel value.</param>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        /// <returns>Function result of type bool.</returns>
        public static bool LogMsg(LogLevel logLevel, string logCategory, string logMessage)
        {
            return LogDecorator(() =>
            {
                WriteLine(logLevel, logCategory, logMessage);
            }, "LogMsg");
        }

        public static bool LogMsg(LogLevel logLevel, string logCategory, List<string> logMessages)
        {
            return LogDecorator(() =>
            {

                logMessages.ForEach(s => WriteLine(logLevel, logCategory, s));

            }, "LogMsg");
        }

        public static bool LogMsg(List<string> logMessage)
        {
            return LogDecorator(() =>
            {
                logMessage.ForEach(WriteLine);
            }, "LogMsg");
        }

        /// <summary>
        /// Writes string to log file.
        /// </summary>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        public static void Debug(LogCategory logCategory, string logMessage)
        {
            LogMsg(LogLevel.Debug, logCategory.GetDeclaredName(), logMessage);
        }

        /// <summary>
        /// Writes string to log file.
        /// </summary>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        public static void Inform(LogCategory logCategory, string logMessage)
        {
            LogMsg(LogLevel.Inform, logCategory.GetDeclaredName(), logMessage);
        }

        /// <summary>
        /// Inform the specified logCategory.
        /// </summary>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="formats">The format value.</param>
        public static void Inform(LogCategory logCategory, List<string> formats)
        {
            LogMsg(LogLevel.Inform, logCategory.GetDeclaredName(), formats);
        }

        /// <summary>
        /// Writes string to log file.
        /// </summary>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        public static void Error(LogCategory logCategory, string logMessage)
        {
            LogMsg(LogLevel.Error, logCategory.GetDeclaredName(), logMessage);
        }

        /// <summary>
        /// Writes string to log file.
        /// </summary>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        public static void Warn(LogCategory logCategory, string logMessage)
        {
            LogMsg(LogLevel.Warning, logCategory.GetDeclaredName(), logMessage);
        }

        /// <summary>
        /// Writes string to log file.
        /// </summary>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        public static void Fatal(LogCategory logCategory, string logMessage)
        {
            LogMsg(LogLevel.Fatal, logCategory.GetDeclaredName(), logMessage);
        }

        /// <summary>
        /// Writes string to log file.
        /// </summary>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        public static void Trace(LogCategory logCategory, string logMessage)
        {
            LogMsg(LogLevel.Trace, logCategory.GetDeclaredName(), logMessage);
        }

        /// <summary>
        /// Trace the specified log and logMessage.
        /// </summary>
        /// <param name="log">The log value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        /// <param name="exception">The exception value.</param>
        public static void Trace(this ILog log, string logMessage, Exception exception)
        {
            log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, log4net.Core.Level.Trace, logMessage, exception);
        }

        /// <summary>
        /// Trace the specified log and logMessage.
        /// </summary>
        /// <param name="log">The log value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        public static void Trace(this ILog log, string logMessage)
        {
            log.Trace(logMessage, null);
        }

        /// <summary>
        /// Changes folder.
        /// </summary>
        /// <param name="logFolderPath1St">The logFolderPath1St value.</param>
        /// <param name="logFolderPath2Nd">The logFolderPath2Nd value.</param>
        /// <returns>Function result of type bool.</returns>
        public static bool ChangeFolder(string logFolderPath1St, string logFolderPath2Nd)
        {
            return BaseDecorator(() =>
            {
                string logFileFolderPath = CheckAvailableLogFile(logFolderPath1St, logFolderPath2Nd, true);
                string oldLogFileFolderPath = CheckAvailableLogFile(_htmlLogSetting?.LogFolderPath, _htmlLogSetting?.LogFolderPathSub, true);

                if (logFileFolderPath != null && File.Exists(MakeHtmlLogPath(logFileFolderPath)))
                {
                    if (oldLogFileFolderPath != null && oldLogFileFolderPath != logFileFolderPath)
                    {
                        AppendDeleteFile(MakeHtmlLogPath(logFileFolderPath), MakeHtmlLogPath(oldLogFileFolderPath));
                    }
                }
            }, "ChangeFolder");
        }

        /// <summary>
        /// Edges the client log.
        /// </summary>
        /// <param name="logMessage"> The logMessage value.</param>
        /// <param name="clientName">The Client Name.</param>
        public static void EdgeClientLog(List<string> logMessage, string clientName)
        {
            List<string> replacedLogList = new List<string>();
            // The tab-delimited bracket tag is captured greedily. Example: "x\t[Net]\tmsg" with
            // client "A" becomes "x\t[Net-EdgeClient(A)]\tmsg".
            string ptn = String.Format("\t\\[(.*)\\]\t");
            logMessage.ForEach((x) =>
            {
                Match tags = Regex.Match(x, ptn);
                // When the pattern does not match, Replace leaves the line unchanged, and the line
                // is still logged.
                replacedLogList.Add(Regex.Replace(x,ptn, String.Format("\t[{0}{1}({2})]\t",tags.Groups[1], PreClientName, clientName)));
            });
            LogMsg(replacedLogList);
        }

        /// <summary>
        /// Obtains Folder path.
        /// </summary>
        /// <returns>Function result of type string.</returns>
        public static string GetFolderPath()
        {
            using (var appLoggerSemaphore = new ApplicationLoggerSemaphore(_htmlLogSemaphoreName))
            {
                appLoggerSemaphore.Lock();

                try
                {
                    return CheckAvailableLogFile(_htmlLogSetting.LogFolderPath, _htmlLogSetting.LogFolderPathSub, true);
                }
                catch (Exception)
                {
                    // Any failure, including the HTML log not being configured, yields the text
                    // "(Unknown)" instead of an exception.
                    return "(Unknown)";
                }
            }
        }

        /// <summary>
        /// Obtains the currently used log file path on HTML.
        /// </summary>
        /// <returns>Path of HTML file, the format is folderpath + _htmlLogFileName.</returns>
        public static string GetHtmlFilePath()
        {
            using (var appLoggerSemaphore = new ApplicationLoggerSemaphore(_htmlLogSemaphoreName))
            {
                appLoggerSemaphore.Lock();

                try
                {
                    string logFileFolderPath = CheckAvailableLogFile(_htmlLogSetting.LogFolderPath, _htmlLogSetting.LogFolderPathSub, true);
                    // A trailing backslash is added only when missing, so configured paths with or
                    // without one both give a single separator.
                    if (logFileFolderPath.Last() != '\\')
                    {
                        logFileFolderPath += "\\";
                    }

                    return logFileFolderPath + _htmlLogFileName;
                }
                catch (Exception)
                {
                    return "(Unknown)";
                }
            }
        }

        /// <summary>
        /// Decorator for log file creation.
        /// </summary>
        /// <param name="action">The action value.</param>
        /// <param name="callerMethod">The callerMethod value.</param>
        /// <returns>True, if successful. False, if not.</returns>
        public static bool BaseDecorator(Action action, [CallerMemberName] string callerMethod = "Unknown")
        {
            // This lock uses the application semaphore, not the HTML one. Exceptions from the
            // action are swallowed and turned into false.
            using (var appLoggerSemaphore = new ApplicationLoggerSemaphore(_applicationLogSemaphoreName))
            {
                appLoggerSemaphore.Lock();

                try
                {
                    action();

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Decorator for html log file creation.
        /// </summary>
        /// <param name="action">The action value.</param>
        /// <param name="callerMethod">The callerMethod value.</param>
        /// <returns>Function result of type bool.</returns>
        public static bool LogDecorator(Action action, [CallerMemberName] string callerMethod = "Unknown")
        {
            // With no HTML settings, the action runs unlocked and outside any try. Only the
            // log4net text output happens, and exceptions reach the caller.
            if (_htmlLogSetting == null)
            {
                // write to only text log.
                action();

                return true;
            }

            // The named semaphore serializes HTML log access across processes, not only across
            // threads. _log is a single static writer shared by every write path.
            using (var appLoggerSemaphore = new ApplicationLoggerSemaphore(_htmlLogSemaphoreName))
            {
                appLoggerSemaphore.Lock();
                try
                {
                    string logFileFolderPath1St = CheckAvailableLogFile(_htmlLogSetting.LogFolderPath, _htmlLogSetting.LogFolderPathSub, true);
                    if (logFileFolderPath1St == null)
                    {
                        return false;
                    }

                    // The action must run while _log is open. WriteLineHtml writes through _log
                    // and has no writer of its own.
                    using (_log = new StreamWriter(MakeHtmlLogPath(logFileFolderPath1St), true))
                    {
                        action();
                    }

                    // if tring to delete(move) log files.
                    RotateIfNeeded(logFileFolderPath1St);

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Logs the os version.
        /// </summary>
        private static void LogOsVersion()
        {
            string os = "Unknown OS";
            string arc = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
            string ver = Environment.OSVersion.VersionString;
            // WMI is a Windows host service: Mono's System.Management has none (it throws), so
            // under Mono the OS line is written from Environment alone.
            if (Type.GetType("Mono.Runtime") != null)
            {
                WriteBasicInfoLine("OS: " + os + " " + arc + " (" + ver + ")");
                return;
            }
            using (ManagementClass mc = new ManagementClass("Win32_OperatingSystem"))
            {
                using (ManagementObjectCollection moc = mc.GetInstances())
                {
                    // WMI's Win32_OperatingSystem is read from its first instance. Missing
                    // properties fall back to "Unknown OS" or the .NET version string.
                    var captionObject =
                        moc.Cast<ManagementObject>().Select(mo => mo).First().Properties
                            .Cast<PropertyData>().Where(prop => prop.Name == "Caption").FirstOrDefault();
                    var versionObject =
                        moc.Cast<ManagementObject>().Select(mo => mo).First().Properties
                            .Cast<PropertyData>().Where(prop => prop.Name == "Version").FirstOrDefault();
                    if (captionObject != null)
                    {
                        os = captionObject.Value.ToString();
                    }

                    if (versionObject != null)
                    {
                        ver = versionObject.Value.ToString();
                    }

                    WriteBasicInfoLine("OS: " + os + " " + arc + " (" + ver + ")");

                    var localeObject =
                        moc.Cast<ManagementObject>().Select(mo => mo).First().Properties
                            .Cast<PropertyData>().Where(prop => prop.Name == "Locale").FirstOrDefault();
                    if (localeObject != null)
                    {
                        WriteBasicInfoLine(string.Format("Locale:{0}", localeObject.Value));
                    }

                    var langObject =
                        moc.Cast<ManagementObject>().Select(mo => mo).First().Properties
                            .Cast<PropertyData>().Where(prop => prop.Name == "OS Language").FirstOrDefault();
                    if (langObject != null)
                    {
                        WriteBasicInfoLine(string.Format("OS Language:{0}", langObject.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Logs the network info.
        /// </summary>
        private static void LogNetworkInfo()
        {
            WriteBasicInfoLine("=== Network Information ===");

            // Get hostname first.
            WriteBasicInfoLine("Hostname: " + Dns.GetHostName());

            // Create new NetworkInterface array.
            NetworkInterface[] nic = NetworkInterface.GetAllNetworkInterfaces();

            int idx = 1;

            // Iterate through nic.
            foreach (NetworkInterface network1 in nic)
            {
                // Some NICs are not concrened such as loop-back.
                if (network1.NetworkInterfaceType == NetworkInterfaceType.Loopback || network1.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }

                // NIC Name
                WriteBasicInfoLine(string.Format("#{0}: Name: {1}", idx, network1.Name));

                // Description is essential.
                WriteBasicInfoLine(string.Format("#{0}: Description: {1}", idx, network1.Description));

                // Type
                WriteBasicInfoLine(string.Format("#{0}: Type: {1}", idx, network1.NetworkInterfaceType));

                // Mac address
                WriteBasicInfoLine(string.Format("#{0}: MAC address:{1}", idx, network1.GetPhysicalAddress()));

                // Get IPInterfaceProperties
                IPInterfaceProperties ipproperties = network1.GetIPProperties();

                if (ipproperties != null)
                {
                    // DnsSuffix
                    WriteBasicInfoLine(string.Format("#{0}: DnsSuffix:{1}", idx, ipproperties.DnsSuffix));

                    // IPv4 properties are read for DHCP status. Each unicast address is paired
                    // with its IPv4 mask.
                    IPv4InterfaceProperties properties = ipproperties.GetIPv4Properties();

                    // DHCP enabled or not?
                    WriteBasicInfoLine(string.Format("#{0}: DHCP enabled:{1}", idx, properties.IsDhcpEnabled));

                    // Unicast Address
                    foreach (UnicastIPAddressInformation ip in ipproperties.UnicastAddresses)
                    {
                        WriteBasicInfoLine(string.Format("#{0}: Unicast address: {1}", idx, ip.Address));
                        WriteBasicInfoLine(string.Format("#{0}: IPv4Mask: {1}", idx, ip.IPv4Mask));
                    }

                    // DNS. If any...
                    foreach (IPAddress ip in ipproperties.DnsAddresses)
                    {
                        WriteBasicInfoLine(string.Format("#{0}: DNS:{1}", idx, ip));
                    }

                    // DHCP. If any...
                    foreach (IPAddress ip in ipproperties.DhcpServerAddresses)
                    {
                        WriteBasicInfoLine(string.Format("#{0}: DHCP:{1}", idx, ip));
                    }

                    // Gateway. If any...
                    foreach (GatewayIPAddressInformation ip in ipproperties.GatewayAddresses)
                    {
                        WriteBasicInfoLine(string.Format("#{0}: Gateway:{1}", idx, ip.Address));
                    }

                    // WINS. If any...
                    foreach (IPAddress ip in ipproperties.WinsServersAddresses)
                    {
                        WriteBasicInfoLine(string.Format("#{0}: WINS:{1}", idx, ip));
                    }
                }

                idx++;
            }
        }

        /// <summary>
        /// Rotates if needed.
        /// </summary>
        /// <param name="folderPath">The folderPath value.</param>
        private static void RotateIfNeeded(string folderPath)
        {
            // Everything below compares against this one reading of the clock, so a row and the
            // rotation stamp are judged by the same instant.
            long now = GetNow();

            // Obtained post 24 hours?
            if (now - _rotateDt >= 86400)
            {
                #region --- Extract log lines and make list.

                // The whole HTML log is read into memory and split on CRLF, which is the line
                // ending WriteLineTail writes.
                string[] lines;

                using (StreamReader sr = new StreamReader(MakeHtmlLogPath(folderPath)))
                {
                    lines = sr.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                }

                // for Log-rolling
                Regex reg = new Regex("<tr datetime=\"(?<timestamp>\\d+?)\" ");

                // 現地点から30日以内のものが入っている。
                Dictionary<string, List<string>> monthYearLogList = new Dictionary<string, List<string>>();
                List<string> currentLogList = new List<string>();

                lines.ToList().ForEach(l =>
                {
                    Match match = reg.Match(l);

                    if (match.Success)
                    {
                        // 86400L * 30 = 2,592,000 seconds. The L suffix keeps the product in long
                        // arithmetic.
                        if ((now - (long.Parse(match.Groups["timestamp"].Value, CultureInfo.InvariantCulture))) < (86400L * RotationDay))
                        {
                            currentLogList.Add(l);
                        }
                        else
                        {
                            DateTime tmpdt = GetDataTime(long.Parse(match.Groups["timestamp"].Value, CultureInfo.InvariantCulture));
                            if (!monthYearLogList.ContainsKey(tmpdt.ToString("yyyyMM", CultureInfo.InvariantCulture)))
                            {
                                monthYearLogList.Add(tmpdt.ToString("yyyyMM", CultureInfo.InvariantCulture), new List<string>());
                            }

                            monthYearLogList[tmpdt.ToString("yyyyMM", CultureInfo.InvariantCulture)].Add(l);
                        }
                    }
                });

                #endregion --- Extract log lines and make list.

                #region --- Write log lines into part of current log file and different log files.

                // The current log is overwritten (append = false) with a fresh header and only the
                // recent rows. Any older row that was not collected above is gone after this.
                using (_log = new StreamWriter(MakeHtmlLogPath(folderPath), false))
                {
                    WriteHtmlHeader();
                    currentLogList.ToList().ForEach(l => { _log.WriteLine("{0}", l); });
                }

                // Archives are opened for append, so rows from several rotations accumulate in the
                // same month file. The header is written only when the file is new.
                foreach (var kvp in monthYearLogList)
                {
                    bool alreadyFile = File.Exists(MakePastLogPath(folderPath, kvp.Key));

                    using (_log = new StreamWriter(MakePastLogPath(folderPath, kvp.Key), true))
                    {
                        if (!alreadyFile)
                        {
                            WriteHtmlHeader();
                        }

                        kvp.Value.ForEach(l => { _log.WriteLine("{0}", l); });
                    }
                }

                #endregion --- Write log lines into part of current log file and different log files.

                #region --- Delete privious year/month log files

                // Archives are found by the pattern "<base>.*.html". The current log is
                // "<base>.html" and has no second dot, so it does not match.
                Directory.GetFiles(folderPath, _htmlLogFileBase + ".*.html").Where(x => CanbeDeleted(Path.GetFileName(x), DateTime.Now)).ToList().ForEach(File.Delete);

                #endregion --- Delete privious year/month log files

                // Reset rotate datetime.
                _rotateDt = now;
            }
        }

        /// <summary>
        /// Determines whether the specified target file name is been deleted.
        /// </summary>
        /// <param name="targetFileName">The targetFileName value.</param>
        /// <param name="now">The now value.</param>
        /// <returns>True if can be deleted, false if the specified target file name is not.</returns>
        private static bool CanbeDeleted(string targetFileName, DateTime now)
        {
            int year = 0;
            int month = 0;

            // The year is the 4 characters right after "<base>." and the month is the next 2. If
            // TryParse fails, the value stays 0, and the file then counts as older than any limit.
            // A name shorter than that throws instead, which ends the rotation through the
            // caller's catch.
            int.TryParse(targetFileName.Substring(_htmlLogFileBase.Length + 1, 4), out year);
            int.TryParse(targetFileName.Substring(_htmlLogFileBase.Length + 1 + 4, 2), out month);

            // Both dates are turned into a month count so years compare correctly. Example: base
            // "ApplicationLog", file "ApplicationLog.202401.html" gives 2024*12+1 = 24289. In June
            // 2024 with RotationMonth 3, the limit is 24294-3 = 24291. Since 24289 < 24291, the
            // file is deleted.
            if (((year * 12) + month) < ((now.Year * 12) + now.Month) - _htmlLogSetting.RotationMonth)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the available log file.
        /// </summary>
        /// <param name="path1St">The path1St value.</param>
        /// <param name="path2Nd">The path2Nd value.</param>
        /// <param name="htmlFile">The htmlFile value.</param>
        /// <returns>Function result of type string.</returns>
        private static string CheckAvailableLogFile(string path1St, string path2Nd, bool htmlFile)
        {
            // The primary folder wins whenever it is usable. If the secondary folder also holds an
            // HTML log, its rows are merged into the primary one and the secondary file is
            // deleted.
            var result = IsAvailable(path1St, htmlFile);
            if (result == IsAvailableResult.Success)
            {
                if (File.Exists(path2Nd != null ? MakeHtmlLogPath(path2Nd) : null))
                {
                    AppendDeleteFile(MakeHtmlLogPath(path1St), MakeHtmlLogPath(path2Nd));
                }

                return path1St;
            }
            else if ((IsAvailable(path1St, htmlFile) != IsAvailableResult.Success) && IsAvailable(path2Nd, htmlFile) == IsAvailableResult.Success)
            {
                // The secondary folder is used only when the primary is unusable for any reason,
                // including a read-only log, a null path or an IO error.
                return path2Nd;
            }

            // Null means neither folder can take the HTML log. LogDecorator then returns false
            // without writing anything.
            return null;
        }

        /// <summary>
        /// Determines whether the specified folder path is available.
        /// </summary>
        /// <param name="folderPath">The folderPath value.</param>
        /// <param name="htmlFile">The htmlFile value.</param>
        /// <returns>The availability of the folder.</returns>
        private static IsAvailableResult IsAvailable(string folderPath, bool htmlFile = true)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return IsAvailableResult.NullOrEmptyError;
            }

            try
            {
                /* If not found the file, creates file with header. */
                if (!File.Exists(MakeHtmlLogPath(folderPath)))
                {
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    if (htmlFile)
                    {
                        using (_log = new StreamWriter(MakeHtmlLogPath(folderPath), false))
                        {
                            WriteHtmlHeader();
                        }
                    }
                }
                else
                {
                    // A log that already exists but is read-only is reported as AccessError rather
                    // than Success, which steers CheckAvailableLogFile to the secondary folder.
                    if ((File.GetAttributes(folderPath + "\\" + _htmlLogFileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        return IsAvailableResult.AccessError;
                    }
                }

                return IsAvailableResult.Success;
            }
            catch (Exception)
            {
                return IsAvailableResult.Error;
            }
        }

        /// <summary>
        /// Extracts the log line.
        /// </summary>
        /// <param name="filePath">The filePath value.</param>
        /// <returns>Function result of type List of string.</returns>
        private static List<string> ExtractLogLine(string filePath)
        {
            using (StreamReader sr = new StreamReader(filePath))
            {
                Regex reg = new Regex("<tr datetime=\"(?<datetime>\\d+?)\" ");

                return sr.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Where(l =>
                {
                    Match match = reg.Match(l);
                    return match.Success;
                }).ToList();
            }
        }

        /// <summary>
        /// Gets the dt.
        /// </summary>
        /// <param name="l">The l value.</param>
        /// <returns>Function result of type long.</returns>
        private static long GetDt(string l)
        {
            Regex reg = new Regex("<tr datetime=\"(?<datetime>\\d+?)\" ");
            Match match = reg.Match(l);
            if (!match.Success)
            {
                return 0;
            }

            long dt = 0;
            long.TryParse(match.Groups["datetime"].Value, out dt);

            return dt;
        }

        /// <summary>
        /// Appends the delete file.
        /// </summary>
        /// <param name="dstFile">The dstFile value.</param>
        /// <param name="srcFile">The srcFile value.</param>
        private static void AppendDeleteFile(string dstFile, string srcFile)
        {
            // This is a two-way merge by timestamp. Both inputs hold only timestamped rows in file
            // order, and the output is a single file rewritten with one header.
            List<DatedLine<long, string>> srcLogList = ExtractLogLine(srcFile).Select(l => new DatedLine<long, string>(GetDt(l), l)).ToList();
            List<DatedLine<long, string>> dstLogList = ExtractLogLine(dstFile).Select(l => new DatedLine<long, string>(GetDt(l), l)).ToList();

            var enSrc = srcLogList.GetEnumerator();
            var enDst = dstLogList.GetEnumerator();

            using (_log = new StreamWriter(dstFile, false))
            {
                WriteHtmlHeader();

                bool validsrc = srcLogList.Any() && enSrc.MoveNext();
                bool validdst = dstLogList.Any() && enDst.MoveNext();
                while (validsrc && validdst)
                {
                    if (enSrc.Current == null || enDst.Current == null)
                    {
                        break;
                    }

                    // When timestamps are equal, the destination row goes first, since only a
                    // strictly older source row wins.
                    if (enSrc.Current.dt < enDst.Current.dt)
                    {
                        _log.Write(enSrc.Current.line + "\r\n");
                        validsrc = enSrc.MoveNext();
                    }
                    else
                    {
                        _log.Write(enDst.Current.line + "\r\n");
                        validdst = enDst.MoveNext();
                    }
                }

                // Once one side runs out, the remaining rows of the other side are copied
                // unchanged. Its Current is still unwritten at this point, so it is written before
                // advancing.
                if (validsrc)
                {
                    _log.Write(enSrc.Current?.line + "\r\n");
                    while (enSrc.MoveNext())
                    {
                        _log.Write(enSrc.Current?.line + "\r\n");
                    }
                }

                if (validdst)
                {
                    _log.Write(enDst.Current?.line + "\r\n");
                    while (enDst.MoveNext())
                    {
                        _log.Write(enDst.Current?.line + "\r\n");
                    }
                }
            }

            enSrc.Dispose();
            enDst.Dispose();

            // The source file is removed only after the merged file is closed. A read-only source
            // is left in place, so its rows may be merged again on a later call.
            if ((File.GetAttributes(srcFile) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
            {
                File.Delete(srcFile);
            }
        }

        /// <summary>
        /// Writes the HTML header.
        /// </summary>
        private static void WriteHtmlHeader()
        {
            _log.Write(@"<html>
<head>
    <title>" + _htmlTitle + @"</title>
    <meta http-equiv=""Content-Type""content=""text/html; charset=UTF-8"">
    <style type=""text/css"">
    <!--
        tr         {color: black;}
        tr#debug   {color: black;}
        tr#inform  {color: black;}
        tr#warning {color: blue;}
        tr#error   {color: red;}
        tr#fatal   {color: red;}
        tr#other   {color: red;}
    ---></style >
    </head>
    <body>
        <table>
");
        }

        /// <summary>
        /// Writes the line head.
        /// </summary>
        /// <param name="log">The log value.</param>
        /// <param name="now">The now value.</param>
        /// <param name="id">The id value.</param>
        private static void WriteLineHead(StreamWriter log, long now, string id)
        {
            // The exact form `<tr datetime="N" ` is what the rotation, merge and earliest-date
            // regexes search for. Changing the attribute order or quoting breaks them.
            log.Write("<tr datetime=\"{0}\" id=\"{1}\"><td>", now, id);
        }

        /// <summary>
        /// Writes the line tail.
        /// </summary>
        /// <param name="log">The log value.</param>
        private static void WriteLineTail(StreamWriter log)
        {
            log.Write("</td></tr>\r\n");
        }

        /// <summary>
        /// Writes the line.
        /// </summary>
        /// <param name="logLevel">The logLevel value.</param>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        private static void WriteLine(LogLevel logLevel, string logCategory, string logMessage)
        {
            // A null category or message is skipped for both the HTML and text logs, and no error
            // is raised.
            if (logCategory == null || logMessage == null)
            {
                return;
            }

            // Html
            if (_htmlLogSetting != null)
            {
                WriteLineHtml(logLevel, logCategory, logMessage);
            }

            WriteLineTextLog(logLevel, logCategory, logMessage);
        }

        /// <summary>
        /// Writes the line.
        /// </summary>
        /// <param name="logMessage">The logMessage value.</param>
        private static void WriteLine(string logMessage)
        {
            // Html
            if (_htmlLogSetting != null && LogUtil.CheckErrorLog(logMessage))
            {
                WriteLineHtml(logMessage);
            }

            // Edge-client lines always go to the separate "edgeClient" log4net logger at Debug
            // level, whether or not they reached the HTML log.
            WriteLineTextLog(logMessage);
        }

        /// <summary>
        /// Writes the line HTML.
        /// </summary>
        /// <param name="logLevel">The logLevel value.</param>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        private static void WriteLineHtml(LogLevel logLevel, string logCategory, string logMessage)
        {
            // This comparison relies on the declared order of LogLevel: anything less than the
            // configured level is dropped.
            if (logLevel < _htmlLogSetting.Level || logLevel == LogLevel.Debug || logLevel == LogLevel.Unknown)
            {
                // ignore log if it is debug.
                return;
            }

            WriteLineHead(_log, GetNow(), logLevel.ToString("G"));

            // The visible text uses local DateTime.Now, while the datetime attribute written by
            // WriteLineHead holds GetNow seconds, which rotation reads.
            _log.Write(string.Format("{0} [{1:G}] [{2}] {3}: {4}", DateTime.Now, logLevel, _callerName, logCategory, logMessage));

            WriteLineTail(_log);
        }

        /// <summary>
        /// Writes the line HTML.
        /// </summary>
        /// <param name="logMessage">The logMessage value.</param>
        private static void WriteLineHtml(string logMessage)
        {
            WriteLineHead(_log, GetNow(), LogLevel.Error.ToString("G"));

            _log.Write(logMessage ?? "");

            WriteLineTail(_log);
        }

        /// <summary>
        /// Writes the line text log.
        /// </summary>
        /// <param name="logLevel">The logLevel value.</param>
        /// <param name="logCategory">The logCategory value.</param>
        /// <param name="logMessage">The logMessage value.</param>
        private static void WriteLineTextLog(LogLevel logLevel, string logCategory, string logMessage)
        {
            var log = logCategory + "\t" + logMessage;
            switch (logLevel)
            {
                case LogLevel.Fatal:
                    Log4NetLogger.Fatal(log);
                    break;
                case LogLevel.Error:
                    Log4NetLogger.Error(log);
                    break;
                case LogLevel.Warning:
                    Log4NetLogger.Warn(log);
                    break;
                case LogLevel.Inform:
                    Log4NetLogger.Info(log);
                    break;
                case LogLevel.Debug:
                    Log4NetLogger.Debug(log);
                    break;
                case LogLevel.Trace:
                    Log4NetLogger.Trace(log);
                    break;
                // Levels not listed, such as Unknown, produce no text log line.
                default:
                    return;
            }
        }

        /// <summary>
        /// Writes the line text log.
        /// </summary>
        /// <param name="logMessage">The logMessage value.</param>
        private static void WriteLineTextLog(string logMessage)
        {
            Log4NetEdgeClientLogger.Debug(logMessage);
        }

        /// <summary>
        /// Writes the basic info line.
        /// </summary>
        /// <param name="logMessage">The logMessage value.</param>
        private static void WriteBasicInfoLine(string logMessage)
        {
            WriteLine(LogLevel.Inform, string.Format("{0:G}", LogCategory.BasicInfo), logMessage);
        }

        /// <summary>
        /// Obtains Now.
        /// </summary>
        /// <returns>Function result of type long.</returns>
        private static long GetNow()
        {
            // Seconds elapsed since 0001-01-01 in local time, not Unix time. The tick count is
            // divided by 10,000,000, so 2024-01-01 00:00 gives about 63,839,664,000. Every
            // "datetime" attribute and _rotateDt use this scale, and GetDataTime reverses it.
            TimeSpan span = new TimeSpan(DateTime.Now.Ticks);
            return (long)span.TotalSeconds;
        }

        /// <summary>
        /// Obtains Earliest date time.
        /// </summary>
        /// <returns>Function result of type long.</returns>
        private static long GetEarliestDateTime()
        {
            try
            {
                using (StreamReader reader = new StreamReader(new FileStream(GetHtmlFilePath(), FileMode.Open, FileAccess.Read)))
                {
                    string line;

                    // The loop skips header lines until the first one containing "datetime=". It
                    // stops at end of file when ReadLine returns null.
                    do
                    {
                        line = reader.ReadLine();
                    }
                    while (line?.IndexOf("datetime=", StringComparison.Ordinal) == -1);

                    // An empty log, a header-only log or a read error all fall back to the current
                    // time, so the first rotation comes a day later.
                    if (line == null)
                    {
                        TimeSpan defaultspan = new TimeSpan(DateTime.Now.Ticks);
                        return (long)defaultspan.TotalSeconds;
                    }

                    // Splitting `<tr datetime="123" id=...` on '"' puts the timestamp at index 1.
                    string[] words = line.Split('"');
                    if (words.Length > 1)
                    {
                        return long.Parse(words[1], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        TimeSpan defaultspan = new TimeSpan(DateTime.Now.Ticks);
                        return (long)defaultspan.TotalSeconds;
                    }
                }
            }
            catch (Exception)
            {
                TimeSpan defaultspan = new TimeSpan(DateTime.Now.Ticks);
                return (long)defaultspan.TotalSeconds;
            }
        }

        /// <summary>
        /// Gets the data time.
        /// </summary>
        /// <param name="timestamp">The timestamp value.</param>
        /// <returns>Function result of type DateTime.</returns>
        private static DateTime GetDataTime(long timestamp)
        {
            // This reverses GetNow: adding the stored seconds to 0001-01-01 gives back the local
            // date and time the row was written.
            DateTime lastdt = new DateTime(1, 1, 1, 0, 0, 0);
            lastdt = lastdt.AddSeconds(timestamp);

            return lastdt;
        }

        /// <summary>
        /// Sets the rotate dt.
        /// </summary>
        /// <param name="hour">The hour value.</param>
        public static void SetRotateDt(int hour)
        {
            // This backdates the last rotation by exactly one day, so the next HTML write through
            // LogDecorator rotates.
            _rotateDt = GetNow() - 86400;
        }

        /// <summary>
        /// Makes the html log path.
        /// </summary>
        /// <param name="folderPath">The folderPath value.</param>
        /// <returns>Function result of type string.</returns>
        public static string MakeHtmlLogPath(this string folderPath)
        {
            return Path.Combine(folderPath, _htmlLogFileName);
        }

        /// <summary>
        /// Makes the past log path.
        /// </summary>
        /// <param name="folderPath">The folderPath value.</param>
        /// <param name="monthYear">The monthYear value.</param>
        /// <returns>Function result of type string.</returns>
        private static string MakePastLogPath(this string folderPath, string monthYear)
        {
            // Archive names are "<folder>\\<base>.<yyyyMM>.html". CanbeDeleted reads the date back
            // from exactly these positions.
            return folderPath + "\\" + _htmlLogFileBase + "." + monthYear + ".html";
        }

        /// <summary>
        /// Sets the path of the text log file.
        /// </summary>
        /// <param name="setting">The setting value.</param>
        public static void SetTextLogFilePath(TextAppenderSettings setting)
        {
            try
            {
                // Set the Log Directory.
                if (((Logger.Log4NetLogger.Logger.Repository as log4net.Repository.Hierarchy.Hierarchy)?.Root.GetAppender(setting.AppenderName) is log4net.Appender.FileAppender fileAppender) && fileAppender.File != null)
                {
                    fileAppender.File = Path.Combine(setting.FolderPath, Path.GetFileName(fileAppender.File));
                    fileAppender.ActivateOptions();
                }
            }
            catch (Exception)
            {
                // 書き込めないファイルがあっても、処理を継続させる
            }
        }

        /// <summary>
        /// Sets the path of the edge client text log file.
        /// </summary>
        /// <param name="setting">The setting value.</param>
        public static void SetEdgeClientTextLogFilePath(TextAppenderSettings setting)
        {
            try
            {
                // Edge-client appenders are looked up by name across the whole repository, not
                // only on the root.
                var logger = Logger.Log4NetEdgeClientLogger.Logger.Repository.GetAppenders();
                foreach (var tmp in logger)
                {
                    if (tmp.Name == setting.AppenderName)
                    {
                        // Set the Log Directory.
                        if ((tmp) is log4net.Appender.FileAppender fileAppender && fileAppender.File != null)
                        {
                            fileAppender.File = Path.Combine(setting.FolderPath, Path.GetFileName(fileAppender.File));
                            fileAppender.ActivateOptions();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Obtains the log file path of the text log.
        /// </summary>
        /// <returns> The file paths list value.</returns>
        public static List<string> GetTextLogFilePath()
        {
            var textLogFilePaths = new List<string>();

            try
            {
                // Only root file appenders are listed. On any error, the paths collected so far
                // are returned.
                foreach (var appender in (Logger.Log4NetLogger.Logger.Repository as log4net.Repository.Hierarchy.Hierarchy)?.Root.Appenders)
                {
                    if ((appender) is log4net.Appender.FileAppender fileAppender && fileAppender.File != null)
                    {
                        textLogFilePaths.Add(fileAppender.File);
                    }
                }

                return textLogFilePaths;
            }
            catch (Exception)
            {
            }

            return textLogFilePaths;
        }

        /// <summary>
        /// log.write is not allowed to write \r\n, \n, and \r so need conversion.
        /// </summary>
        /// <param name="str">the string for conversion.</param>
        /// <returns>converted string for log.</returns>
        public static string ConvForLoggerString(this string str)
        {
            try
            {
                // CRLF has to be replaced before the lone CR and LF. Otherwise "\r\n" would come
                // out as "<CR><LF>" instead of "<CRLF>".
                return str.Replace(Environment.NewLine, "<CRLF>")
                     .Replace('\r'.ToString(), "<CR>")
                     .Replace('\n'.ToString(), "<LF>")
                     .Replace('\f'.ToString(), "<EOF>")
                     .Replace('\x1B'.ToString(), "<ESC>")
                     .Replace('\0'.ToString(), "<0x00>");
            }
            catch (Exception)
            {
                return str;
            }
        }
    }
}

/*
 * Formats deployment-setting diagnostics and sends them either to the console or to the shared
 * Logger under a LogCategory, dropping lines below a minimum LogLevel. A process-wide singleton
 * uses default options. Partial loggers built through CreatePartialLogger carry their own
 * LogOption and can forward every line they emit to the singleton, which then applies its own
 * level filter. The snapshot classes gather machine, user and application facts in their
 * constructors and record each failure in an ErrorList instead of throwing. SessionRecorder
 * buffers leveled lines to be flushed later with a device label. WriteObjectAsync picks a
 * formatter by the runtime type of the object it is given, and the WriteLineAsync and
 * WriteObjectAsync methods catch exceptions and report only their message through Logger.Error.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Instances exist only through Instance or CreatePartialLogger, because the constructor is
    /// private.
    /// </summary>
    public class SettingLogger
    {
        #region Static

        private static SettingLogger _instance;
        public static SettingLogger Instance
        {
            get
            {
                // Created on the first read of Instance with console output at Information level.
                // Any read of Instance creates it if it does not exist yet, including the
                // forwarding checks in the write methods.
                _instance = _instance ?? new SettingLogger();
                return _instance;
            }
        }

        /// <summary>
        /// A null option gives a fresh LogOption with category SETTING. When shareLogWithSingleton
        /// is true, every line this logger writes is also passed to Instance, which filters again
        /// by its own Option.Level. For example, with this logger at Debug and the singleton at
        /// Information, both write a Warning line, but only this logger writes a Debug line.
        /// </summary>
        public static SettingLogger CreatePartialLogger(SettingLogger.LogOption option, bool shareLogWithSingleton = false)
        {
            return new SettingLogger(option, shareLogWithSingleton);
        }

        #endregion

        #region Enums

        /// <summary>
        /// Levels are compared numerically, Debug lowest and Error highest, so a threshold admits
        /// its own level and every level declared after it.
        /// </summary>
        public enum LogLevel
        {
            Debug,
            Trace,
            Information,
            Warning,
            Error,
        }

        /// <summary>
        /// Only CONSOLE is tested. Any other target, FILE included, sends lines to Logger according
        /// to their level.
        /// </summary>
        public enum OutputTarget
        {
            FILE,
            CONSOLE,
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read on every write, so replacing it or changing its members affects level filtering and
        /// destination for all later calls.
        /// </summary>
        public LogOption Option { get; set; }

        #endregion

        #region Classes

        /// <summary>
        /// The defaults give console output, an Information threshold and WithDateTime true. The
        /// category passed in only reaches the LogOutput created here.
        /// </summary>
        public class LogOption
        {
            public LogOutput Output { get; set; }

            public LogLevel Level { get; set; } = LogLevel.Information;

            /// <summary>
            /// Passed as the withDate argument for plain message writes, while object writes pass
            /// false instead.
            /// </summary>
            public bool WithDateTime { get; set; } = true;

            public LogOption(LogCategory logCategory = LogCategory.SETTING) { Output = new LogOutput(logCategory); }
        }

        public class LogOutput
        {
            public LogCategory Category { get; set; }

            public OutputTarget Target { get; set; } = OutputTarget.CONSOLE;

            /// <summary>
            /// Per-output lock taken only by the list overload, so single-line writes to the same
            /// output do not go through it.
            /// </summary>
            private readonly AsyncLock _lockObj = new AsyncLock();

            public LogOutput(LogCategory logCategory = LogCategory.SETTING) { Category = logCategory; }

            /// <summary>
            /// Console output ignores level and finishes synchronously. Otherwise the level picks
            /// the Logger method on a thread-pool task: Debug and Trace both go to Logger.Debug,
            /// and a value outside the five named levels matches no case and writes nothing.
            /// </summary>
            internal async Task WriteLineAsync(string line, LogLevel level, bool withDate = false)
            {
                string writeLine = withDate ? string.Empty + line : line;
                if (this.Target == OutputTarget.CONSOLE)
                {
                    // Console に出力
                    Console.WriteLine(writeLine);
                    return;
                }
                // Task.Run moves the Logger call off the caller's thread. Awaiting it still makes
                // the caller wait for completion and lets a Logger exception reach the caller.
                await Task.Run(() =>
                {
                    switch (level)
                    {
                        case LogLevel.Debug:
                        case LogLevel.Trace:
                            Logger.Debug(Category, writeLine);
                            break;
                        case LogLevel.Error:
                            Logger.Error(Category, writeLine);
                            break;
                        case LogLevel.Warning:
                            Logger.Warn(Category, writeLine);
                            break;
                        case LogLevel.Information:
                            Logger.Inform(Category, writeLine);
                            break;
                    }
                }).ConfigureAwait(false);
            }

            /// <summary>
            /// Unlike the single-line overload, this one calls Logger directly inside the lock
            /// rather than through Task.Run, and every line in the list uses the same level.
            /// </summary>
            internal async Task WriteLineAsync(List<string> lines, LogLevel level)
            {
                if (this.Target == OutputTarget.CONSOLE)
                {
                    foreach (string writeLine in lines)
                    {
                        // Console に出力
                        Console.WriteLine(writeLine);
                    }
                    return;
                }

                // The lock is held across the whole loop, so all lines of one call are written
                // under a single acquisition. The using block releases it when the loop ends, even
                // on an exception.
                using (await _lockObj.LockAsync().ConfigureAwait(false))
                {
                    foreach (string writeLine in lines)
                    {
                        switch (level)
                        {
                            case LogLevel.Debug:
                            case LogLevel.Trace:
                                Logger.Debug(Category, writeLine);
                                break;
                            case LogLevel.Error:
                                Logger.Error(Category, writeLine);
                                break;
                            case LogLevel.Warning:
                                Logger.Warn(Category, writeLine);
                                break;
                            case LogLevel.Information:
                                Logger.Inform(Category, writeLine);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Buffers lines with their levels from construction until an output method is called.
        /// Recording itself writes nothing.
        /// </summary>
        public class SessionRecorder
        {
            public LogLevel OutputLevel { get; set; } = LogLevel.Information;

            /// <summary>
            /// Captured at construction. The end time is not stored but read from DateTime.Now each
            /// time output is built, so two calls report different end times.
            /// </summary>
            private readonly DateTime _startTime;
            /// <summary>
            /// Kept in recording order and never cleared, so repeated output calls repeat earlier
            /// lines.
            /// </summary>
            private readonly List<Tuple<LogLevel, string>> _recordedLines;

            public SessionRecorder()
            {
                _startTime = DateTime.Now;
                _recordedLines = new List<Tuple<LogLevel, string>>();
            }

            /// <summary>
            /// No level check here: filtering against OutputLevel happens only when output is
            /// built, so raising OutputLevel later also hides lines already recorded.
            /// </summary>
            public void RecordLine(LogLevel level, string line) { _recordedLines.Add(new Tuple<LogLevel, string>(level, line)); }

            /// <summary>
            /// Builds an indented block: a blank line, start and end times in invariant culture,
            /// another blank line, then each recorded line whose level is at least OutputLevel. For
            /// example, with OutputLevel Information, records (Debug,"a") and (Error,"b") yield
            /// only "  b" after the header.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine("  Start Time : " + _startTime.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("  End Time   : " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine();
                foreach (Tuple<LogLevel, string> line in _recordedLines)
                {
                    if (line.Item1 >= OutputLevel)
                    {
                        sb.AppendLine("  " + line.Item2);
                    }
                }
                return sb.ToString();
            }

            /// <summary>
            /// Returns null, not an empty list, when profile is null, and WriteObjectAsync avoids
            /// calling it in that case. Every line starts with the profile's device label and
            /// "[Result] ", and the two time lines come first.
            /// </summary>
            public List<string> ToList(DeviceProfile profile = null)
            {
                if (profile == null)
                {
                    return null;
                }
                List<string> lines = new List<string>()
                {
                    profile.ToDeviceLabelForLog() + "[Result] Start Time : " + _startTime.ToString(CultureInfo.InvariantCulture),
                    profile.ToDeviceLabelForLog() + "[Result] End Time   : " + DateTime.Now.ToString(CultureInfo.InvariantCulture),
                };
                foreach (Tuple<LogLevel, string> line in _recordedLines)
                {
                    if (line.Item1 >= OutputLevel)
                    {
                        lines.Add(profile.ToDeviceLabelForLog() + "[Result] " + line.Item2);
                    }
                }
                return lines;
            }

            /// <summary>
            /// Produces the same lines as the other ToList overload, but paired with levels. The
            /// two time lines take logLevel and the recorded lines keep their own recorded level,
            /// so a caller can write each at its own level.
            /// </summary>
            public List<(LogLevel level, string)> ToList(LogLevel logLevel, DeviceProfile profile = null)
            {
                if (profile != null)
                {
                    List<(LogLevel level, string)> lines = new List<(LogLevel level, string)>();
                    lines.Add((logLevel, profile.ToDeviceLabelForLog() + "[Result] Start Time : " + _startTime.ToString(CultureInfo.InvariantCulture)));
                    lines.Add((logLevel, profile.ToDeviceLabelForLog() + "[Result] End Time   : " + DateTime.Now.ToString(CultureInfo.InvariantCulture)));
                    foreach (Tuple<LogLevel, string> line in _recordedLines)
                    {
                        if (line.Item1 >= OutputLevel)
                        {
                            lines.Add((line.Item1, profile.ToDeviceLabelForLog() + "[Result] " + line.Item2));
                        }
                    }
                    return lines;
                }
                return null;
            }
        }

        /// <summary>
        /// Collects host facts once, in the constructor. Each property is read in its own try, so
        /// one failure leaves only that property at its default (empty string, false or empty list)
        /// and adds the exception message to ErrorList.
        /// </summary>
        public class SystemInformation
        {
            public string PlatformName { get; } = string.Empty;
            public bool Is64BitOperationSystem { get; }
            public string CPUName { get; } = string.Empty;
            public string MemorySize { get; } = string.Empty;
            public List<IPAddress> IPAddresses { get; } = new List<IPAddress>();
            public string MachineName { get; } = string.Empty;
            public List<string> ErrorList { get; } = new List<string>();

            public SystemInformation()
            {
                try { PlatformName = WMI("Win32_OperatingSystem", "Caption"); }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                try { MemorySize = WMI("Win32_OperatingSystem", "TotalVisibleMemorySize"); }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                try { CPUName = WMI("Win32_Processor", "Name"); }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                // If any qualifying adapter lacks a non-loopback IPv4 address, GetIPAddresses
                // throws and IPAddresses keeps its empty initial list.
                try { IPAddresses = GetIPAddresses(); }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                try { Is64BitOperationSystem = Environment.Is64BitOperatingSystem; }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                try { MachineName = Environment.MachineName; }
                catch (Exception ex) { ErrorList.Add(ex.Message); }
            }

            /// <summary>
            /// Errors are appended after the fields, one line each. IP addresses are joined with a
            /// comma and space, leaving the value blank when none were found.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine("  Platform Name : " + PlatformName);
                sb.AppendLine("  64 bit        : " + Is64BitOperationSystem.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("  CPU Name      : " + CPUName);
                sb.AppendLine("  Memory Size   : " + MemorySize);
                sb.AppendLine("  Machine Name  : " + MachineName);
                sb.AppendLine("  IP Addresses  : " + string.Join(", ", IPAddresses.Select(ip => ip.ToString())));
                foreach (string error in ErrorList)
                {
                    sb.AppendLine("  Error         : " + error);
                }
                return sb.ToString();
            }

            /// <summary>
            /// Reads one property from the first instance of a WMI class; a property name with no
            /// exact, case-sensitive match returns null. First throws when the class has no
            /// instances, and the constructors catch that. Both using blocks dispose the collection
            /// and the class whether or not the lookup throws.
            /// </summary>
            private static string WMI(string managementPath, string propertyName)
            {
                using (ManagementClass managementClass = new ManagementClass(managementPath))
                { 
                    using (ManagementObjectCollection instances = managementClass.GetInstances())
                    {
                        PropertyData propertyMatches = instances
                            .Cast<ManagementObject>()
                            .Select((ManagementObject mo) => mo)
                            .First()
                            .Properties
                            .Cast<PropertyData>()
                            .Where((PropertyData prop) => prop.Name == propertyName)
                            .FirstOrDefault();
                        string retVal = null;
                        if (propertyMatches != null)
                        {
                            // return only the first object
                            retVal = propertyMatches.Value.ToString();
                        }
                        return retVal;
                    }
                }
            }

            /// <summary>
            /// Keeps only adapters that are up, neither loopback nor tunnel, and report at least
            /// one DHCP server, so statically configured adapters contribute nothing. From each
            /// kept adapter it takes the first non-loopback IPv4 unicast address. First throws if
            /// an adapter has none, which fails the whole call.
            /// </summary>
            private static List<IPAddress> GetIPAddresses()
            {
                return new List<IPAddress>(NetworkInterface
                        .GetAllNetworkInterfaces()
                        .Where((NetworkInterface adapter) =>
                            adapter.OperationalStatus == OperationalStatus.Up &&
                            adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                            adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                        .Select((NetworkInterface adapter) => adapter.GetIPProperties())
                        .Where((IPInterfaceProperties ipIntf) => ipIntf?.DhcpServerAddresses != null && ipIntf.DhcpServerAddresses.Count > 0)
                        .Select((IPInterfaceProperties ipIntf) => ipIntf
                            .UnicastAddresses
                            .Select((UnicastIPAddressInformation uni) => uni.Address)
                            .Where((IPAddress ip) =>
                                ip != null && ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                            .First()));
            }
        }

        /// <summary>
        /// Uses the same per-property try pattern as SystemInformation: a failing read leaves its
        /// default and records the message.
        /// </summary>
        public class UserInformation
        {
            public bool IsAdministrator { get; }
            public string UserName { get; } = string.Empty;
            public string Locale { get; } = string.Empty;
            public string Language { get; } = string.Empty;
            public List<string> ErrorList { get; } = new List<string>();

            public UserInformation()
            {
                try { IsAdministrator = IsAdmin(); }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                try { UserName = Environment.UserName; }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                // Locale comes from the UI culture and Language from the formatting culture, each
                // as its culture name string.
                try { Locale = CultureInfo.CurrentUICulture.ToString(); }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                try { Language = CultureInfo.CurrentCulture.ToString(); }
                catch (Exception ex) { ErrorList.Add(ex.Message); }
            }

            /// <summary>
            /// Checks whether the current Windows identity is in the built-in Administrators role.
            /// Exceptions from the identity lookup are caught by the constructor.
            /// </summary>
            private static bool IsAdmin()
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine("  User Name     : " + UserName);
                sb.AppendLine("  Administrator : " + IsAdministrator.ToString());
                sb.AppendLine("  Locale        : " + Locale);
                sb.AppendLine("  Language      : " + Language);
                foreach (string error in ErrorList)
                {
                    sb.AppendLine("  Error         : " + error);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Reads the version and the path from the entry assembly in separate try blocks, so a
        /// failure in one still lets the other be tried.
        /// </summary>
        public class ApplicationInformation
        {
            public string ApplicationPath { get; } = string.Empty;
            public string ExecutingPath { get; } = string.Empty;
            public string ApplicationVersion { get; } = string.Empty;
            public List<string> ErrorList { get; } = new List<string>();

            public ApplicationInformation(string jsonSchemaPath = null)
            {
                #region Application Path

                try
                {
                    // GetEntryAssembly can return null when the process was not started from a
                    // managed executable. The dereference then throws and the message goes to
                    // ErrorList.
                    Version version = Assembly.GetEntryAssembly().GetName().Version;
                    ApplicationVersion = version.ToString();
                }
                catch (Exception ex)
                {
                    ErrorList.Add(ex.Message);
                }

                try
                {
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    ApplicationPath = entryAssembly.Location;
                }
                catch (Exception ex)
                {
                    ErrorList.Add(ex.Message);
                }

                // The working directory at construction time, which can differ from the folder
                // holding ApplicationPath.
                try { ExecutingPath = Environment.CurrentDirectory; }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                #endregion
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine("  Application Path    : " + ApplicationPath);
                sb.AppendLine("  Executing Path      : " + ExecutingPath);
                sb.AppendLine("  Application Version : " + ApplicationVersion);
                foreach (string error in ErrorList)
                {
                    sb.AppendLine("  Error         : " + error);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// A smaller snapshot holding platform name, admin status and culture, which ToList emits
        /// as separate labeled lines rather than one block.
        /// </summary>
        public class BaseInformation
        {
            public string PlatformName { get; } = string.Empty;
            public bool IsAdministrator { get; }
            public string Language { get; } = string.Empty;
            public List<string> ErrorList { get; } = new List<string>();

            public BaseInformation()
            {
                try { PlatformName = WMI("Win32_OperatingSystem", "Caption"); }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                try { IsAdministrator = IsAdmin(); }
                catch (Exception ex) { ErrorList.Add(ex.Message); }

                try { Language = CultureInfo.CurrentCulture.ToString(); }
                catch (Exception ex) { ErrorList.Add(ex.Message); }
            }

            private static bool IsAdmin()
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }

            /// <summary>
            /// Returns three labeled lines, then one line per error. WriteObjectAsync writes these
            /// through the list overload, so they share one level and one lock acquisition.
            /// </summary>
            public List<string> ToList()
            {
                List<string> lines = new List<string>()
                {
                    "[System Information] Platform Name : " + PlatformName
                    , "[User Information] Administrator : " + IsAdministrator.ToString()
                    , "[User Information] Language : " + Language
                };
                foreach (string error in ErrorList)
                {
                    lines.Add("  Error         : " + error);
                }
                return lines;
            }

            /// <summary>
            /// The same lookup as SystemInformation.WMI: first instance of the class, exact
            /// property match, and null when the property is absent.
            /// </summary>
            private static string WMI(string managementPath, string propertyName)
            {
                using (ManagementClass managementClass = new ManagementClass(managementPath))
                {
                    using (ManagementObjectCollection instances = managementClass.GetInstances())
                    {
                        PropertyData propertyMatches = instances
                            .Cast<ManagementObject>()
                            .Select((ManagementObject mo) => mo)
                            .First()
                            .Properties
                            .Cast<PropertyData>()
                            .Where((PropertyData prop) => prop.Name == propertyName)
                            .FirstOrDefault();
                        string retVal = null;
                        if (propertyMatches != null)
                        {
                            // return only the first object
                            retVal = propertyMatches.Value.ToString();
                        }
                        return retVal;
                    }
                }
            }

            /// <summary>
            /// The same adapter filter and address choice as SystemInformation.GetIPAddresses.
            /// </summary>
            private static List<IPAddress> GetIPAddresses()
            {
                return new List<IPAddress>(NetworkInterface
                        .GetAllNetworkInterfaces()
                        .Where((NetworkInterface adapter) =>
                            adapter.OperationalStatus == OperationalStatus.Up &&
                            adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                            adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                        .Select((NetworkInterface adapter) => adapter.GetIPProperties())
                        .Where((IPInterfaceProperties ipIntf) => ipIntf?.DhcpServerAddresses != null && ipIntf.DhcpServerAddresses.Count > 0)
                        .Select((IPInterfaceProperties ipIntf) => ipIntf
                            .UnicastAddresses
                            .Select((UnicastIPAddressInformation uni) => uni.Address)
                            .Where((IPAddress ip) =>
                                ip != null && ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                            .First()));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Set once at construction. When true, each write is also sent to Instance unless this
        /// logger is Instance itself.
        /// </summary>
        private readonly bool _shareLogWithSingleton;

        /// <summary>
        /// logCategory matters only when option is null. Instance is built with every default, so
        /// it never forwards.
        /// </summary>
        private SettingLogger(LogOption option = null, bool shareLog = false, LogCategory logCategory = LogCategory.SETTING)
        {
            _shareLogWithSingleton = shareLog;
            Option = option ?? new LogOption(logCategory: logCategory);
        }

        #endregion

        #region WriteLine : void

        /// <summary>
        /// Drops the message when its level is below Option.Level. For example, with Option.Level
        /// Information (2), Debug (0) returns immediately and Warning (3) is written. A kept
        /// message goes through Option.Output, and a sharing partial logger then repeats the call
        /// on Instance, which applies its own threshold.
        /// </summary>
        public async Task WriteLineAsync(LogLevel level, string message)
        {
            if (this.Option.Level > level)
            {
                return;
            }

            try
            {
                await this.Option.Output.WriteLineAsync(message, level, this.Option.WithDateTime).ConfigureAwait(false);
                // The reference check keeps a logger from forwarding a line to itself.
                if (_shareLogWithSingleton && this != Instance)
                {
                    await Instance.WriteLineAsync(level, message).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged by message only and not rethrown, so callers awaiting this
                // never see an exception. A failure during forwarding happens after the local
                // write has already completed.
                Logger.Error(this.Option.Output.Category, ex.Message);
            }
        }

        /// <summary>
        /// The threshold is checked once for the whole list. Messages are written and forwarded one
        /// at a time, so an exception stops the remaining messages while those already written stay
        /// written.
        /// </summary>
        public async Task WriteLineAsync(LogLevel level, List<string> messages)
        {
            if (this.Option.Level > level)
            {
                return;
            }

            try
            {
                foreach (string message in messages)
                {
                    await this.Option.Output.WriteLineAsync(message, level, this.Option.WithDateTime).ConfigureAwait(false);
                    if (_shareLogWithSingleton && this != Instance)
                    {
                        await Instance.WriteLineAsync(level, message).ConfigureAwait(false);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                Logger.Error(this.Option.Output.Category, ex.Message);
            }
        }

        /// <summary>
        /// Checks the threshold first, then picks the case by the runtime type of obj, with the
        /// first match winning. A null obj matches no type pattern and falls to default. Object
        /// text is written with withDate false.
        /// </summary>
        public async Task WriteObjectAsync(LogLevel level, object obj, DeviceProfile profile = null)
        {
            if (this.Option.Level > level)
            {
                return;
            }
            try
            {
                switch (obj)
                {
                    case SessionRecorder recorder:
                        {
                            // Without a profile, an empty list is written instead of calling
                            // ToList, which would return null.
                            List<string> lines = profile != null ? recorder.ToList(profile) : new List<string>();
                            await this.Option.Output.WriteLineAsync(lines, level).ConfigureAwait(false);
                            if (_shareLogWithSingleton && this != Instance)
                            {
                                // The singleton receives the whole list in one call, so its
                                // threshold is applied once to all lines.
                                await Instance.WriteLineAsync(level, lines).ConfigureAwait(false);
                            }
                        }
                        break;
                    // Builds one multi-line string. Network IPv4 devices add IP address, MAC and
                    // node name, USB devices add vendor and product IDs, and any other connection
                    // type gets only the first five lines.
                    case DeviceProfile profileCopy:
                        {
                            // Create Message
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine("  Model Name    : " + profileCopy.ModelName);
                            sb.AppendLine("  Manufacturer  : " + profileCopy.Manufacturer);
                            sb.AppendLine("  Serial Number : " + profileCopy.SerialNumber);
                            sb.AppendLine("  Location      : " + profileCopy.Location);
                            sb.AppendLine("  Firmware      : " + profileCopy.FirmwareInformation);
                            if (profileCopy.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
                            {
                                sb.AppendLine("  Interface     : Network IPv4");
                                sb.AppendLine("  IP Address    : " + profileCopy.Interface.IPAddress);
                                sb.AppendLine("  MAC Address   : " + profileCopy.Interface.MACAddress);
                                sb.AppendLine("  Node Name     : " + profileCopy.Interface.NodeName);
                            }
                            else if (profileCopy.Interface.Connection == DeviceInterface.ConnectionType.USB)
                            {
                                sb.AppendLine("  Interface     : USB");
                                sb.AppendLine("  Vendor ID     : " + (profileCopy.Interface.VendorID).ToString(CultureInfo.InvariantCulture));
                                sb.AppendLine("  Product ID    : " + (profileCopy.Interface.ProductID).ToString(CultureInfo.InvariantCulture));
                            }
                            string objStr = sb.ToString();

                            // 出力
                            await this.Option.Output.WriteLineAsync(objStr, level, false).ConfigureAwait(false);
                            if (_shareLogWithSingleton && this != Instance)
                            {
                                await Instance.WriteLineAsync(level, objStr).ConfigureAwait(false);
                            }
                        }
                        break;
                    case SettingData dataCopy:
                        {
                            // Indents ToJson's output by two spaces, like the other object dumps.
                            string objStr = "  " + dataCopy.ToJson();

                            // 出力
                            await this.Option.Output.WriteLineAsync(objStr, level, false).ConfigureAwait(false);
                            if (_shareLogWithSingleton && this != Instance)
                            {
                                await Instance.WriteLineAsync(level, objStr).ConfigureAwait(false);
                            }
                        }
                        break;
                    // SystemInformation, UserInformation and ApplicationInformation are each
                    // written as their ToString block: one entry that includes any recorded
                    // errors.
                    case SystemInformation info:
                        {
                            // 出力
                            string objStr = info.ToString();
                            await this.Option.Output.WriteLineAsync(objStr, level, false).ConfigureAwait(false);
                            if (_shareLogWithSingleton && this != Instance)
                            {
                                await Instance.WriteLineAsync(level, objStr).ConfigureAwait(false);
                            }
                        }
                        break;
                    case UserInformation info:
                        {
                            // 出力
                            string objStr = info.ToString();
                            await this.Option.Output.WriteLineAsync(objStr, level, false).ConfigureAwait(false);
                            if (_shareLogWithSingleton && this != Instance)
                            {
                                await Instance.WriteLineAsync(level, objStr).ConfigureAwait(false);
                            }
                        }
                        break;
                    case ApplicationInformation info:
                        {
                            // 出力
                            string objStr = info.ToString();
                            await this.Option.Output.WriteLineAsync(objStr, level, false).ConfigureAwait(false);
                            if (_shareLogWithSingleton && this != Instance)
                            {
                                await Instance.WriteLineAsync(level, objStr).ConfigureAwait(false);
                            }
                        }
                        break;
                    // Unlike the other snapshot classes, BaseInformation is written line by line
                    // through the list overload.
                    case BaseInformation info:
                        {
                            var objList = info.ToList();
                            await this.Option.Output.WriteLineAsync(objList, level).ConfigureAwait(false);
                            if (_shareLogWithSingleton && this != Instance)
                            {
                                await Instance.WriteLineAsync(level, objList).ConfigureAwait(false);
                            }
                        }
                        break;
                    default:
                        // Json
                        {
                            // Formatting.None keeps the JSON on a single line.
                            string objStr = "  " + JsonConvert.SerializeObject(obj, Formatting.None);
                            await this.Option.Output.WriteLineAsync(objStr, level, false).ConfigureAwait(false);
                            if (_shareLogWithSingleton && this != Instance)
                            {
                                await Instance.WriteLineAsync(level, objStr).ConfigureAwait(false);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(this.Option.Output.Category, ex.Message);
            }
        }

        /// <summary>
        /// With a SessionRecorder and a profile, each line is written at the level paired with it:
        /// logLevel for the start and end lines, and the recorded level for the others. Any object
        /// other than a SessionRecorder matches no case and writes nothing.
        /// </summary>
        public async Task WriteObjectAsync(object obj, LogLevel logLevel, DeviceProfile profile = null)
        {
            try
            {
                switch (obj)
                {
                    case SessionRecorder recorder:
                        {
                            List<(LogLevel level, string message)> lines = profile != null ? recorder.ToList(logLevel, profile) : new List<(LogLevel level, string message)>();
                            foreach ((LogLevel level, string message) line in lines)
                            {
                                LogLevel lineLevel = line.level;
                                string message = line.message;

                                // withDate is left at its false default here.
                                await Option.Output.WriteLineAsync(message, lineLevel).ConfigureAwait(false);
                            }

                            // The singleton gets plain strings from the other ToList overload and
                            // writes them all at logLevel, so per-line levels are not carried
                            // over. ToList runs again here, so the forwarded copy shows a later
                            // end time.
                            if (_shareLogWithSingleton && this != Instance)
                            {
                                List<string> instLines = profile != null ? recorder.ToList(profile) : new List<string>();
                                await Instance.WriteLineAsync(logLevel, instLines).ConfigureAwait(false);
                            }
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(this.Option.Output.Category, ex.Message);
            }
        }

        /// <summary>
        /// Builds a fresh BaseInformation on each call, so the WMI and identity lookups run every
        /// time. It is written at Information, so nothing is written when Option.Level is Warning
        /// or Error.
        /// </summary>
        public async Task WriteBaseInformationAsync()
        {
            await WriteObjectAsync(LogLevel.Information, new BaseInformation()).ConfigureAwait(false);
        }

        #endregion
    }
}

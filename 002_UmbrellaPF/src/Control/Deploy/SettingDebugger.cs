/*
 * Sends debug logging and raw-data dumps for setting operations either to one shared debugger or
 * to per-device debuggers. Setup stores a debug option and log category and clears the shared
 * instance, so the next Instance read builds a new one from them. RegisterDebuggerForDevice then
 * adds device-specific debuggers, which the indexer hands back. A debugger built with an option
 * writes through its own file logger and, when raw dumping is on, writes files under
 * output/device-info/timestamp. Without an option a debugger has no logger and dumps nothing, so
 * its writes do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Umbrella.Common.Data.Log;

namespace Umbrella.PF.Control.Deploy
{
    public class SettingDebugger
    {
        public static readonly int MAX_CONVERSION_ERROR_COUNT = 50;

        private readonly SettingLogger _logger;

        private readonly string _outputPath;
        private readonly bool _dumpRawData;

        /// <summary>
        /// Per-device debuggers held by the instance RegisterDebuggerForDevice is called on; the
        /// indexer looks only in this same instance's dictionary.
        /// </summary>
        private readonly Dictionary<DeviceProfile, SettingDebugger> _debuggers = new Dictionary<DeviceProfile, SettingDebugger>();

        private static SettingDebugger _instance;

        private static DebugOption? _option;

        private static LogCategory _category;

        /// <summary>
        /// The verbs of the command-line program (SettingCommand), one of which is running.
        /// </summary>
        public enum CommandVerbs
        {
            None, ScMergeSchema, ScConvertSetting, ScExportProfile, ScApply, ScApplyMup, ScConfirmMup, ScRetrieve,
            ScActivate, ScListActiveFunc, ScListFilter, ScManageCertificate, ScSetPassword, ScPack, ScUnpack,
            ScDkeyCreate, ScSendCommand, ScRead, ScCpSend, ScCUILock, ScReboot, ScEula, ScLicense, ScHelp, ScVersion
        }

        /// <summary>
        /// The verb of this run, and when the run started.
        /// </summary>
        public static CommandVerbs Verb { get; set; } = CommandVerbs.None;

        public static DateTime StartTime { get; set; } = DateTime.Now;

        /// <summary>
        /// The folder of this run's own log (its log option); a relative debug output folder is
        /// taken under it.
        /// </summary>
        public static string IndividualDebugLogBaseDir { get; set; }

        /// <summary>
        /// Sets the size limit and backup count of every rolling log file.
        /// </summary>
        public static void ApplyLogRotationSettings(LogRotationSettings settings)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Umbrella.Common.Log.Logger).Assembly);
            foreach (var appender in hierarchy.GetAppenders())
            {
                if (appender is RollingFileAppender rolling)
                {
                    // Converts megabytes to bytes, e.g. 10 gives 10 * 1024 * 1024 = 10485760; the
                    // long literals keep the product from overflowing int.
                    rolling.MaxFileSize = settings.MaximumFileSizeMB * 1024L * 1024L;
                    rolling.MaxSizeRollBackups = settings.MaxBackupCount;
                }
            }
        }

        public static SettingDebugger Instance
        {
            get
            {
                // Built lazily from the option and category last given to Setup, with no device,
                // so its dump folder uses "AppLog". If Setup was never called, the option is null
                // and the instance neither logs nor dumps.
                if (_instance == null)
                {
                    _instance = new SettingDebugger(_option, null, _category);
                }
                return _instance;
            }
        }

        public SettingDebugger this[DeviceProfile? device]
        {
            get
            {
                // Without an option, with a null device, or for a device never registered, it
                // falls back to the shared instance as currently stored in the static field.
                if (_option != null && device != null && _debuggers.ContainsKey(device))
                {
                    return _debuggers[device];
                }
                return _instance!;
            }
        }

        private SettingDebugger(DebugOption? debugOption, DeviceProfile? device = null, LogCategory logCategory = LogCategory.ToolApp)
        {
            // With no option every field keeps its default: null logger, null output path and raw
            // dumping off.
            if (debugOption != null)
            {
                // The model name becomes part of the folder name, so missing device details are
                // fetched first, blocking until the update ends; for a null device nothing is
                // called.
                if (string.IsNullOrEmpty(device?.ModelName))
                {
                    device?.UpdateAsync().Wait();
                }
                // For the shared instance device is null here; MakeOutputPath checks for that and
                // uses "AppLog".
                _outputPath = MakeOutputPath(debugOption, device!);

                // The file output takes the caller's category, while the option itself is built
                // with ToolApp; lines get timestamps and the level comes from the integer in the
                // option.
                SettingLogger.LogOption option = new SettingLogger.LogOption(LogCategory.ToolApp)
                {
                    WithDateTime = true,
                    Level = ConvertToLogLevel(debugOption.LogLevel),
                    Output = new SettingLogger.LogOutput(LogCategory.ToolApp)
                    {
                        Target = SettingLogger.OutputTarget.FILE,
                        Category = logCategory
                    }
                };
                _logger = SettingLogger.CreatePartialLogger(option, false);
                _dumpRawData = debugOption.DumpRawData;
            }
        }

        /// <summary>
        /// Takes the debug option from app_settings.json beside the program (the mass deployment
        /// tool's form); the task answers whether the file was read.
        /// </summary>
        public static async Task<bool> Setup()
        {
            var appSettingsManager = new AppSettingsManager();
            var loaded = await appSettingsManager.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_settings.json")).ConfigureAwait(false);
            Setup(appSettingsManager.AppSettings.Debug, LogCategory.ToolApp);
            return loaded;
        }

        public static void Setup(DebugOption option, LogCategory logCategory)
        {
            _option = option;
            // Clearing the instance makes the next Instance read use the new option; device
            // debuggers registered on the old instance go with it.
            _instance = null;
            _category = logCategory;
        }

        public void RegisterDebuggerForDevice(DeviceProfile device)
        {
            if (_option == null)
            {
                return;
            }
            // Registering a device again replaces its debugger, which also computes a new
            // timestamped output folder.
            if (_debuggers.ContainsKey(device))
            {
                _debuggers.Remove(device);
            }
            _debuggers.Add(device, new SettingDebugger(_option, device, _category));
        }

        private static SettingLogger.LogLevel ConvertToLogLevel(int level)
        {
            // Scans every LogLevel value for one whose integer equals level; if none matches, e.g.
            // 99, the result stays Information.
            System.Collections.IEnumerator enumerator = Enum.GetValues(typeof(SettingLogger.LogLevel)).GetEnumerator();
            SettingLogger.LogLevel result = SettingLogger.LogLevel.Information;
            while (enumerator.MoveNext())
            {
                SettingLogger.LogLevel l = (SettingLogger.LogLevel)enumerator.Current;
                if ((int)l == level)
                {
                    result = l;
                }
            }

            return result;
        }

        private static string MakeOutputPath(DebugOption debugOption, DeviceProfile device)
        {
            // Output defaults to "debug". Path.Combine returns its second argument when that is
            // rooted, so an absolute Output ignores the base folder.
            string outputDir = debugOption.Output ?? "debug";
            if (!string.IsNullOrEmpty(IndividualDebugLogBaseDir))
            {
                outputDir = Path.Combine(IndividualDebugLogBaseDir, outputDir);
            }
            string devInfoPath;
            if (device != null)
            {
                // make device info path
                StringBuilder devInfo = new StringBuilder();
                if (!string.IsNullOrEmpty(device.ModelName))
                {
                    devInfo.Append(MakeModelNameWithoutVendorName(device));
                    devInfo.Append("_");
                }
                devInfo.Append(GetInterfaceInfo(device));
                if (!string.IsNullOrEmpty(device.SerialNumber))
                {
                    devInfo.Append("_");
                    devInfo.Append(device.SerialNumber);
                }
                devInfoPath = devInfo.ToString();

                // make sure that does not have invalid file name
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    devInfoPath = devInfoPath.Replace(c, '_');
                }
            }
            else
            {
                devInfoPath = "AppLog";
            }
            // make operation date-time path
            // yyyymmdd_hhmmss
            DateTime now = DateTime.Now;
            StringBuilder dayDirBuilder = new StringBuilder();
            // The timestamp has only second precision, so two debuggers created for the same
            // device within one second share a folder.
            dayDirBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}{5:D2}",
                    now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            string dayDir = dayDirBuilder.ToString();

            return Path.Combine(outputDir, devInfoPath, dayDir);
        }

        private static string GetInterfaceInfo(DeviceProfile devProf)
        {
            string result;
            // USB connections always give "USB". Otherwise the first non-empty value among node
            // name, IP address and MAC address is used, and "Network" if all are empty.
            if (devProf.Interface.Connection == DeviceInterface.ConnectionType.USB)
            {
                result = "USB";
            }
            else
            {
                if (!string.IsNullOrEmpty(devProf.Interface.NodeName))
                {
                    result = devProf.Interface.NodeName;
                }
                else if (!string.IsNullOrEmpty(devProf.Interface.IPAddress))
                {
                    result = devProf.Interface.IPAddress;
                }
                else if (!string.IsNullOrEmpty(devProf.Interface.MACAddress))
                {
                    // Colons are dropped from the MAC address, e.g. "00:11:22:33:44:55" becomes
                    // "001122334455".
                    result = string.Join(string.Empty,
                        devProf.Interface.MACAddress.Split(':'));
                }
                else
                {
                    result = "Network";
                }
            }

            return result;
        }

        private static string MakeModelNameWithoutVendorName(DeviceProfile device)
        {
            string modelName = device.ModelName!;
            string vendorName = device.Manufacturer?.ToLower();

            if (!string.IsNullOrEmpty(vendorName))
            {
                // remove vendor name
                int i = modelName.ToLower().IndexOf(vendorName, StringComparison.Ordinal);
                if (i >= 0)
                {
                    modelName = modelName.Remove(i, vendorName.Length);
                }
            }

            return modelName.Trim();
        }

        public async Task WriteLineAsync(SettingLogger.LogLevel level, string message)
        {
            // Debuggers built without an option have no logger, so the call completes without
            // writing.
            if (_logger != null)
            {
                await _logger.WriteLineAsync(level, message).ConfigureAwait(false);
            }
        }

        public void DumpBytesArray(string fileName, byte[]? data)
        {
            if (!_dumpRawData)
            {
                return;
            }

            // Null or empty data is replaced by a marker text, so a file is still written and
            // shows that nothing came in.
            if (data == null || data.Length <= 0)
            {
                data = Encoding.UTF8.GetBytes("### null data ###");
            }
            // The output folder is created when missing because WriteAllBytes does not create it. A
            // file with the same name is overwritten.
            Directory.CreateDirectory(_outputPath);
            File.WriteAllBytes(Path.Combine(_outputPath, fileName), data);
        }

        public void DumpString(string fileName, string data)
        {
            if (!_dumpRawData)
            {
                return;
            }

            if (string.IsNullOrEmpty(data))
            {
                data = "### empty string ###";
            }
            // As with byte dumps, the folder is created when missing and an existing file with the
            // same name is overwritten.
            Directory.CreateDirectory(_outputPath);
            File.WriteAllText(Path.Combine(_outputPath, fileName), data);
        }
    }
}

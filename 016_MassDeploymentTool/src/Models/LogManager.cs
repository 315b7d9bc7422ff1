/*
 * Keeps one process-wide logger that gathers per-device start times, end times and results during
 * a run and writes them, after system, user and application details, into a timestamped file under
 * a Log folder beside the executing assembly. The expected order is StartAppLog, then
 * RecordStartTime and RecordEndTimeAndResult for each device, then StopAppLog. StartAppLog clears
 * the previous run's records, and the two Record methods share the dictionary under a lock on this
 * instance so they can be called from several threads. WriteDevPFLog forwards messages to Logger
 * only in developer mode.
 */
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.Control;
using Umbrella.PF.Control.Deploy;
using MassDeploymentTool.Extensions;
using MassDeploymentTool.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// アプリケーションログを管理する。
    /// シングルトン
    /// </summary>
    public class LogManager
    {
        /// <summary>ログファイルを保存するサブディレクトリ名</summary>
        private const string logDirectoryName = "Log";

        private static LogManager instance;
        private string modeName;
        /// <summary>
        /// One entry per device, keyed by DeviceProfile's own equality; filled by the Record
        /// methods and read by StopAppLog.
        /// </summary>
        private Dictionary<DeviceProfile, SessionRecorder> deviceToSessionRecords = new Dictionary<DeviceProfile, SessionRecorder>();
        private string appLogFilename;

        public static LogManager Instance
        {
            get
            {
                // Created on first access; construction also creates the log folder and
                // initialises Logger as a side effect.
                var inst = instance ?? new LogManager();
                instance = inst;
                return inst;
            }
        }

        /// <summary>
        /// ログ出力ディレクトリのパスを取得する。
        /// </summary>
        public string OutputDirectoryPath { get; }

        private LogManager()
        {
            // The log folder sits next to the assembly file, not in the current directory.
            var executingPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            OutputDirectoryPath = System.IO.Path.Combine(executingPath, logDirectoryName);
            if (!System.IO.Directory.Exists(OutputDirectoryPath))
            {
                System.IO.Directory.CreateDirectory(OutputDirectoryPath);
            }

            Logger.Init(Properties.Resources.APP_WINDOW_TITLE, System.Reflection.Assembly.GetEntryAssembly().ManifestModule.Name,
                System.Reflection.Assembly.GetEntryAssembly().ManifestModule.Name);
        }

        /// <summary>
        /// app.log の記録開始をする。
        /// </summary>
        /// <param name="filenamePrefix"></param>
        public void StartAppLog(String modeName, string filenamePrefix)
        {
            deviceToSessionRecords.Clear();
            this.modeName = modeName;
            // StopAppLog needs this path; calling it before StartAppLog leaves the path null, and
            // the FileInfo constructor then throws.
            this.appLogFilename = GetLogFilePath(filenamePrefix);
        }

        /// <summary>
        /// 各デバイスの処理の開始時間を記録する。
        /// </summary>
        /// <param name="device"></param>
        public void RecordStartTime(DeviceProfile device)
        {
            lock (this)
            {
                try
                {
                    // Add throws when the device already has a record, and the catch swallows it,
                    // so a repeated start keeps the first start time.
                    deviceToSessionRecords.Add(device, new SessionRecorder() { StartTime = DateTime.Now });
                }
                catch
                {
                    //何もしない
                }
            }
        }

        /// <summary>
        /// 各デバイスの処理の終了時間および結果を記録する。
        /// </summary>
        /// <param name="device"></param>
        /// <param name="result"></param>
        public void RecordEndTimeAndResult(DeviceProfile device, UmbrellaCallbackResult result)
        {
            lock (this)
            {
                // A device with no recorded start still gets an entry, whose start time then
                // prints as unknown.
                if (!deviceToSessionRecords.TryGetValue(device, out var record))
                {
                    record = new SessionRecorder();
                }

                record.EndTime = DateTime.Now;
                record.CallbackResult = result;
                // Indexer assignment adds or replaces, unlike Add, so a second result for the same
                // device overwrites the first.
                deviceToSessionRecords[device] = record;
            }
        }

        /// <summary>
        /// app.log の記録終了をする。
        /// </summary>
        public void StopAppLog()
        {
            //UMB-10840 ログファイルへの書き込みに例外発生時にファイル名を変更して対処する
            var outputLogFile = new FileInfo(this.appLogFilename);
            // If an existing file cannot be written, retries with " (1).log", " (2).log" and so on;
            // a failure on a name not yet in use ends the loop without a log.
            var num = 1;
            while (true)
            {
                // Captured before Open, because opening with FileMode.Create makes the file exist;
                // the catch uses it to choose between retrying under a new name and giving up.
                var existed = outputLogFile.Exists;
                try
                {
                    using (FileStream fs2 = outputLogFile.Open(FileMode.Create, FileAccess.Write))
                    using (StreamWriter sw2 = new StreamWriter(fs2))
                    {
                        sw2.WriteLine(new SystemInformation());
                        sw2.WriteLine(new UserInformation());
                        sw2.WriteLine(new ApplicationInformation());
                        sw2.WriteLine("mode : " + modeName);
                        sw2.WriteLine();
                        // ToList takes a copy before writing, and each device line is followed by
                        // its SessionRecorder block.
                        deviceToSessionRecords.ToList().ForEach(pair =>
                        {
                            sw2.WriteLine(pair.Key.ToString());
                            sw2.WriteLine(pair.Value);
                        });
                    }

                    break;
                }
                catch (Exception)
                {
                    if (!existed)
                    {
                        break;
                    }
                    outputLogFile = new FileInfo(Regex.Replace(this.appLogFilename, ".log$", " (" + num + ").log"));
                }

                num += 1;
            }
        }
        /// <summary>
        /// アプリケーションログのパスを返す。
        /// </summary>
        /// <returns>パス</returns>
        private string GetLogFilePath(string prefix = null)
        {
            // The invariant-culture yyyyMMddHHmmss stamp makes prefix Deploy give Deploy_ followed
            // by 14 digits and .log, while an empty prefix leaves only the digits; two starts
            // within the same second get the same path.
            string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            string name = string.IsNullOrEmpty(prefix) ? timeStamp : prefix + "_" + timeStamp;
            name += ".log";

            return Path.Combine(OutputDirectoryPath, name);
        }

        public static void StartPFLog(string filenamePrefix)
        {
            string nameaddinc = string.Format(CultureInfo.InvariantCulture, "{0}_{1:yyyyMMddhhmm}", filenamePrefix, DateTime.Now);
        }

        public static void StopPFLog()
        {
        }

        public static void WriteDevPFLog(string msg)
        {
            // Messages are dropped unless ApplicationService reports developer mode.
            if (ApplicationService.Instance.IsForDeveloper) Logger.Inform(LogCategory.Internal, msg);
        }
    }
}

/*
 * Serves as the base for deploy commands over a list of profiles. It opens a CSV result file,
 * finds the device named by each profile, and reports each outcome. OnNotify is the central path:
 * it updates the profile's result, echoes it for the command-line tool, sets HasError on failure
 * and appends a result row. PrepareResultFile must run first to create ResultFileWriter. Without
 * it OnNotify writes no rows, and WriteResultAction needs the writer to be set. Dispose releases
 * the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    public abstract class McommonManager : IDisposable
    {
        /// <summary>
        /// Makes Dispose run its release step only once.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Derived commands decide this from their options; the answer is passed to the
        /// ResultFileWriter constructor.
        /// </summary>
        protected abstract bool IsSpecifiedOutputDir(IMultiCommonOption opt);
        protected ResultFileWriter ResultFileWriter { get; set; }

        /// <summary>
        /// Only ever set to true in this class, so it stays true once any failure has been
        /// reported.
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// Returns (true, null) on success. On failure the list holds a hint first and then the
        /// exception text. The parent directory of the result path is created when it is missing.
        /// </summary>
        public (bool IsSuccess, List<string> ErrorMessages) PrepareResultFile(IMultiCommonOption option, string[] profileHeaders)
        {
            if (option == null) { throw new ArgumentNullException(nameof(option)); }
            var hintOfPathSpecification = "Make sure you specified correct file path.";
            var hintOfAccessDenied = "Access denied." + " " + hintOfPathSpecification;
            var hintOfFailToCreateResultFile = "Fail to create result file." + " " + hintOfPathSpecification;

            try
            {
                // GetFullPath resolves a relative path against the current directory. Invalid
                // paths throw and end in the general catch below. A root such as "C:\" has no
                // directory name and so fails.
                var directory = Path.GetDirectoryName(Path.GetFullPath(option.ResultFilePath));
                if (directory is null) { return (false, new List<string> { hintOfFailToCreateResultFile }); }
                if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }

                ResultFileWriter = new ResultFileWriter(
                    option.ResultFilePath,
                    IsSpecifiedOutputDir(option),
                    CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter),
                    profileHeaders);
            }
            catch (Exception ex) when (ex is System.Security.SecurityException || ex is UnauthorizedAccessException)
            {
                // Security and access exceptions get the access-denied hint; any other exception
                // gets the generic creation hint.
                return (false, new List<string> { hintOfAccessDenied, ex.Message });
            }
            catch (Exception ex)
            {
                return (false, new List<string> { hintOfFailToCreateResultFile, ex.Message });
            }

            return (true, null);
        }

        /// <summary>
        /// Tries the profile's identification options in order and stops at the first acceptable
        /// device. If none is accepted, the result of the last search is kept and still goes
        /// through the checks below. A profile with neither node name nor IP runs no search and
        /// reports DEVICE_NOT_FOUND.
        /// </summary>
        protected (bool IsTargetDeviceFound, (DeviceData DeviceData, bool IsSuccessAll)) SearchDevice(McommonProfile profile, ConfigurationControl config)
        {
            if (profile == null) { throw new ArgumentNullException(nameof(profile)); }
            var targetParam = (deviceData: null as DeviceData, isSuccess: false);
            foreach (var profileIndex in profile.CreateDeviceIdentificationOption())
            {
                // Blocks on the asynchronous search until it completes.
                targetParam = new DeviceDataCreator().SearchDeviceAsync(profileIndex, config).Result;
                // IPAddress.Parse compares the addresses as values rather than as text. It throws
                // FormatException if either string is not a valid address.
                if (targetParam.Item1 != null &&
                    (
                      string.IsNullOrEmpty(profileIndex.NodeName) ||
                      targetParam.Item1.BootMethod != Umbrella.Common.Data.Device.BootMethod.Static ||
                      string.IsNullOrEmpty(profile.IpAddress) ||
                      Equals(System.Net.IPAddress.Parse(targetParam.Item1.Ip), System.Net.IPAddress.Parse(profile.IpAddress))))
                {
                    break;
                }
            }
            if (targetParam.Item1 is null)
            {
                OnNotify(profile, CallbackResult.DEVICE_NOT_FOUND, false);
                return (false, targetParam);
            }
            // Serial numbers are checked only when the profile gives one; the comparison is exact.
            if (!string.IsNullOrEmpty(profile.SerialNumber) &&
                profile.SerialNumber != targetParam.Item1.Serial)
            {
                OnNotify(profile, CallbackResult.SerialNumberMismatch, false);
                return (false, targetParam);
            }
            // Devices that report IsSupportOdmTypeDeployment are rejected as not supported.
            if (targetParam.Item1.IsSupportOdmTypeDeployment)
            {
                OnNotify(profile, CallbackResult.NoSupport_OperationNotPermitted, false);
                return (false, targetParam);
            }
            return (true, targetParam);
        }

        /// <summary>
        /// Updates the profile, echoes the state for the command-line tool, and writes a result row
        /// for every outcome except Start and Proceeding (the start notices).
        /// </summary>
        protected void OnNotify(McommonProfile profile, CallbackResult result, bool isRecordTime = true, string logPath = null)
        {
            if (profile == null) { throw new ArgumentNullException(nameof(profile)); }

            // The state line is printed only when the entry assembly is named settingcmd.
            if (Assembly.GetEntryAssembly()?.GetName().Name == "settingcmd")
            {
                WriteLine($"State: {McommonProfile.ConvertResultToMessage(result)} - {profile}", logPath);
            }
            profile.OnNotify(result, isRecordTime);
            switch (result)
            {
                case CallbackResult.Start:
                case CallbackResult.Proceeding: return;
                case CallbackResult.Success:
                case CallbackResult.FirmwareIsUpToDate:
                    break;
                default:
                    HasError = true;
                    break;
            }
            // Null-conditional, so rows are skipped silently when PrepareResultFile has not
            // created a writer.
            ResultFileWriter?.WriteResult(profile);
        }

        /// <summary>
        /// Records a failure with free-text detail, bypassing OnNotify. No times are stamped and
        /// nothing is echoed.
        /// </summary>
        protected void WriteResultAction(McommonProfile profile, string errorDetail)
        {
            if (profile == null) { throw new ArgumentNullException(nameof(profile)); }
            profile.ResultObject.Result = "Error";
            profile.ResultObject.ResultDetail = errorDetail;
            ResultFileWriter.WriteResult(profile);
            HasError = true;
        }

        /// <summary>
        /// Groups devices by MachineId. If any id appears twice, the whole process ends with the
        /// PF_DEVICE_DUPLICATED exit code.
        /// </summary>
        protected static void ExitIfDuplicateDevices(IEnumerable<DeviceData> devices, string logPath = null)
        {
            if (devices.GroupBy(d => d.MachineId).Any(d => d.Count() > 1))
            {
                if (Assembly.GetEntryAssembly()?.GetName().Name == "settingcmd")
                {
                    WriteLine("The devices in profile must be unique.", logPath);
                }
                Environment.Exit(ExitCode.ToExitCode(AppLayerResult.PF_DEVICE_DUPLICATED));
            }
        }

        /// <summary>
        /// Serialises appends to the log file between threads of this process.
        /// </summary>
        private static readonly object LockObj = new object();
        /// <summary>
        /// Always writes to the debug log and the console. It also appends to logPath when one is
        /// given, creating the folder first.
        /// </summary>
        private static void WriteLine(string msg, string logPath)
        {
            Logger.Debug(LogCategory.Test, msg);
            Console.WriteLine(msg);
            if (logPath == null) { return; }
            var file = new FileInfo(logPath);
            if (file.Directory != null && !file.Directory.Exists) { file.Directory.Create(); }
            lock (LockObj)
            {
                Stream sr = null;
                try
                {
                    sr = file.Open(System.IO.FileMode.Append, System.IO.FileAccess.Write);
                    using (var sw = new System.IO.StreamWriter(sr))
                    {
                        // Once the StreamWriter owns the stream, clearing sr stops the finally
                        // block from disposing it again. If the StreamWriter constructor throws,
                        // the finally block closes the stream instead.
                        sr = null;
                        sw.WriteLine(msg);
                    }
                }
                finally
                {
                    sr?.Dispose();
                }
            }
        }

        #region IDisposable Support
        /// <summary>
        /// With disposing false nothing is released; the object is only marked as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (ResultFileWriter != null) { ResultFileWriter.Dispose(); }
                }
                disposedValue = true;
            }
        }


        /// <summary>
        /// Releases the result writer; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

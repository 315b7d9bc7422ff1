/*
 * Finds the devices named in profiles, reports each profile's state and records outcomes in a
 * delimited result file, as a base for setting commands. PrepareResultFile must run first to
 * create the directory and the ResultFileWriter. OnNotify and WriteResultAction then append rows
 * through that writer and set HasError on failures. SearchDevice resolves a profile to one device,
 * and ExitIfDuplicateDevices ends the process when two devices share a machine ID. Dispose closes
 * the writer.
 */
using BrptError;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using static BrMultiCommon.UpdateFirmware;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Algorithm;
using Umbrella.Common.Util;
using Umbrella.Common.Exceptions;

namespace SettingCommand
{
    public abstract class McommonManager : IDisposable
    {
        private bool disposedValue;

        /// <summary>
        /// Each derived command answers from its options, and the answer is passed to
        /// ResultFileWriter as withOutput, which selects the profile's header and data columns.
        /// </summary>
        protected abstract bool IsSpecifiedOutputDir(IMultiCommonOption opt);

        protected ResultFileWriter ResultFileWriter { get; set; }
        /// <summary>
        /// Set by OnNotify for any outcome other than Success or Processing, and by
        /// WriteResultAction; this class never resets it.
        /// </summary>
        internal bool HasError { get; set; }

        /// <summary>
        /// Returns (true, null) on success, or false with a fixed hint followed by the exception
        /// text. Every caught exception becomes such a list; only a null option throws.
        /// </summary>
        public (bool, List<string>) PrepareResultFile(IMultiCommonOption option, string[] profileHeaders)
        {
            if (option == null)
                throw new ArgumentNullException(nameof(option));

            string sAdviceToCaller = "Make sure you specified correct file path.";
            string sSpace = " ";
            string sErrAcceseDenied = "Access denied." + sSpace + sAdviceToCaller;
            string sErrCreateResultFile = "Fail to create result file." + sSpace + sAdviceToCaller;

            try
            {
                #region Create directory for result file
                // GetFullPath resolves a relative path against the current directory, and
                // GetDirectoryName gives null for a root path, which is reported as a creation
                // failure.
                string dirPath = Path.GetDirectoryName(Path.GetFullPath(option.ResultFilePath));
                if (dirPath == null)
                    return (false, new List<string>() { sErrCreateResultFile });
                if (!Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);
                #endregion

                ResultFileWriter = new ResultFileWriter(option.ResultFilePath, IsSpecifiedOutputDir(option)
                    , CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter)
                    , profileHeaders);
            }
            catch (SecurityException securityEx)
            {
                return (false, new List<string>() { sErrAcceseDenied, securityEx.Message });
            }
            catch (UnauthorizedAccessException unAuthEx)
            {
                return (false, new List<string>() { sErrAcceseDenied, unAuthEx.Message });
            }
            catch (Exception ex)
            {
                return (false, new List<string>() { sErrCreateResultFile, ex.Message });
            }
            return (true, null);
        }

        /// <summary>
        /// Returns whether the profile resolved to an acceptable device, together with the search
        /// result. Each failure is passed to OnNotify with isRecordTime false before false is
        /// returned.
        /// </summary>
        protected (bool, (DeviceData, bool)) SearchDevice(McommonProfile profile)
        {
            if (profile == null)
                throw new ArgumentNullException(nameof(profile));

            (DeviceData, bool) searchResult = (null, false);
            foreach (var d in profile.CreateDeviceIdentificationOption())
            {
                // Blocks on the async search with .Result, so identification options are tried one
                // at a time, in order.
                searchResult = new DeviceDataCreator().SearchDeviceAsync(d, Program.configuration).Result;
                // A found device is accepted unless all of these hold: the option has a node name,
                // the device boots by LanUsbGadget, and the profile's IP is set but differs. If no
                // option is accepted, the last search result is kept.
                if (searchResult.Item1 != null && (string.IsNullOrEmpty(d.NodeName) ||
                    searchResult.Item1.BootMethod != BootMethod.LanUsbGadget ||
                    string.IsNullOrEmpty(profile.IpAddress) ||
                    searchResult.Item1.Ip == profile.IpAddress)
                )
                    break;
            }
            if (searchResult.Item1 == null)
            {
                OnNotify(profile, CallbackResult.NotFound, false);
                return (false, searchResult);
            }
            if (!string.IsNullOrEmpty(profile.SerialNumber)
                && profile.SerialNumber != searchResult.Item1.Serial)
            {
                OnNotify(profile, CallbackResult.UnMatchSerial, false);
                return (false, searchResult);
            }
            // A null or false value passes; only true is rejected, with ProdIdUnMatch.
            if (searchResult.Item1.IsSupportOdmTypeDeployment is true)
            {
                OnNotify(profile, CallbackResult.ProdIdUnMatch, false);
                return (false, searchResult);
            }
            return (true, searchResult);
        }

        /// <summary>
        /// Logs the state and forwards it to the profile. Processing returns before a row is
        /// written and does not set HasError, while Success and every failure are written. No row
        /// is written if PrepareResultFile has not created a writer.
        /// </summary>
        protected void OnNotify(McommonProfile profile, CallbackResult result, bool isRecordTime = true)
        {
            if (profile == null)
                throw new ArgumentNullException(nameof(profile));

            Program.logger.WriteLine($"State: {result} - {profile.ToString()}", true);
            profile.OnNotify(result, isRecordTime);
            if (result != CallbackResult.Success)
            {
                if (result == CallbackResult.Processing)
                    return;
                HasError = true;
            }
            
            ResultFileWriter?.WriteResult(profile);
        }
        /// <summary>
        /// Marks the profile as Error with the given detail, writes it and sets HasError. It needs
        /// the writer created by PrepareResultFile, because ResultFileWriter is used here without a
        /// null check.
        /// </summary>
        protected void WriteResultAction(McommonProfile profile, string errorDetail)
        {
            if (profile == null)
                throw new ArgumentNullException(nameof(profile));

            profile.ResultObject.Result = "Error";
            profile.ResultObject.ResultDetail = errorDetail;
            ResultFileWriter.WriteResult(profile);
            HasError = true;
        }
        /// <summary>
        /// Groups devices by MachineId and ends the whole process with the InvalidProfile exit code
        /// if any group has more than one entry. For example, IDs A, B, A give an A group of two,
        /// so the process exits.
        /// </summary>
        protected static void ExitIfDuplicateDevices(IEnumerable<DeviceData> devices)
        {
            bool HasDuplicates = devices.GroupBy(d => d.MachineId)
                .Any(d => d.Count() > 1);
            if (HasDuplicates)
            {
                Program.logger.WriteLine("The devices in profile must be unique.", true);
                Environment.Exit(ExitCode.ToExitCode(AppLayerResult.InvalidProfile));
            }
        }

        /// <summary>
        /// disposedValue makes repeated calls do nothing, and the writer is disposed only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && ResultFileWriter != null)
                {
                    ResultFileWriter.Dispose();
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}

/*
 * Exports device certificates for a list of profiles: each profile's device is searched and
 * checked for the export capability, then its selected certificate entries are read one by one and
 * each is written to its own file in the output directory. ExecuteAsync splits the devices it
 * finds into a node-name list and an IP-address list and exports both lists at the same time.
 * ExportForDevicesAsync runs every device of a list in parallel and turns exceptions into error
 * results. Every outcome goes through OnNotify, which fills the profile's result detail, sets
 * HasError on errors and writes the result row. Output file names are chosen under a lock from a
 * name set shared by all devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.Control.CertJob;

namespace SettingCommand
{
    /// <summary>
    /// Exports the entry:index contents of the registered device certificate(s) of
    /// each device and saves each entry one per file.
    /// </summary>
    internal class ExportDevCertManager : McommonManager
    {
        private readonly string _outputDir;
        /// <summary>
        /// Names handed out for output files in this run, shared by every concurrent device export;
        /// the ordinal ignore-case comparer makes names that differ only in case count as one
        /// entry.
        /// </summary>
        private readonly HashSet<string> _usedFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards _usedFileNames, because both device lists and every device in them run at the
        /// same time and HashSet is not thread-safe.
        /// </summary>
        private readonly object _fileNameLock = new object();

        internal ExportDevCertManager(string outputDir)
        {
            _outputDir = outputDir;
        }

        /// <summary>
        /// ExportDevCert writes cert files to the output directory given to this
        /// manager, so it never reports a specified output directory.
        /// </summary>
        /// <param name="opt">Target option</param>
        /// <returns>False (always)</returns>
        protected override bool IsSpecifiedOutputDir(Umbrella.Common.Deployment.IMultiCommonOption opt)
        {
            return false;
        }

        /// <summary>
        /// Read specified profiles, search devices, export certificates, and notify results
        /// </summary>
        /// <param name="profiles">The profile list</param>
        /// <param name="useIpv6">Whether to prefer IPv6 addresses in the device search</param>
        /// <returns>Task</returns>
        internal async Task ExecuteAsync(List<ExportDevCertProfile> profiles, bool useIpv6 = false)
        {
            if (profiles == null)
            {
                throw new ArgumentNullException(nameof(profiles));
            }

            var list4NodeName = new List<(ExportDevCertProfile profile, Umbrella.Common.Data.Device.DeviceData device)>();
            var list4IpAddress = new List<(ExportDevCertProfile profile, Umbrella.Common.Data.Device.DeviceData device)>();
            var devices = new List<Umbrella.Common.Data.Device.DeviceData>();

            // Searches the profiles one after another, in list order; a profile that fails the
            // search or lacks the capability gets its result here and is left out of both lists,
            // so it is never exported.
            profiles.ForEach(profile =>
            {
                // Marks the profile as waiting before the search; OnNotify returns early for
                // WaitResponse, so no result row is written and HasError is left unchanged.
                OnNotify(profile, CallbackResult.WaitResponse);

                (bool blnIsSearchSucceed, (Umbrella.Common.Data.Device.DeviceData device, bool blnIsSpecifiedNodeName) searchResult) = SearchDevice(profile, Program.configuration);
                var (device, blnIsSpecifiedNodeName) = searchResult;
                if (!blnIsSearchSucceed)
                {
                    // SearchDevice already notified the search error.
                    return;
                }

                // Skip when the device is not capable of exporting device certificates.
                if (device.PhoenixCapability.ExportDevCert != Umbrella.Common.Data.Phoenix.PhoenixCapability.CapabilityStatus.Yes)
                {
                    OnNotify(profile, CallbackResult.CapabilitySkip);
                    return;
                }

                // Only devices that passed both checks are collected for the duplicate check
                // below.
                devices.Add(device);
                // The profile's password is stored on the device so the later index and content
                // calls use it; the pair then goes to the node-name list or the IP list, depending
                // on how the device was specified.
                device.DevicePassword = profile.Password;

                (blnIsSpecifiedNodeName ? list4NodeName : list4IpAddress).Add((profile, device));
            });

            // Runs once, after every search has finished and before any export begins, over the
            // collected devices of both lists.
            ExitIfDuplicateDevices(devices);

            var tasks = new List<Task>();
            // An empty list adds no task; when both lists are empty, WhenAll over no tasks
            // completes at once and nothing is exported.
            if (list4NodeName.Any())
            {
                tasks.Add(Task.Run(async () => await ExportForDevicesAsync(list4NodeName).ConfigureAwait(false)));
            }
            if (list4IpAddress.Any())
            {
                tasks.Add(Task.Run(async () => await ExportForDevicesAsync(list4IpAddress).ConfigureAwait(false)));
            }

            try
            {
                // Waits for both lists; a cancellation that surfaces here is logged and marks the
                // run as failed, while per-device failures were already turned into results inside
                // ExportForDevicesAsync.
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Program.logger.WriteLine("Operation was canceled.", true);
                HasError = true;
            }
        }

        private async Task ExportForDevicesAsync(List<(
            ExportDevCertProfile profile,
            Umbrella.Common.Data.Device.DeviceData device)> deviceList)
        {
            // Lets at most 1000 devices of this list export at once; each list gets its own
            // semaphore, so the two lists together can go above that.
            using (var semaphore = new SemaphoreSlim(1000, 1000))
            {
                // Starts one async export per device and waits for all of them; each device's
                // exception is caught inside its own lambda, so one failure does not stop the
                // others.
                await Task.WhenAll(deviceList.Select(async pair =>
                {
                    (ExportDevCertProfile profile, Umbrella.Common.Data.Device.DeviceData device) = pair;
                    try
                    {
                        await semaphore.WaitAsync().ConfigureAwait(false);

                        await ExportForOneDeviceAsync(
                            profile,
                            device).ConfigureAwait(false);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // UnauthorizedAccessException is not an IOException, so it needs its own
                        // catch; like the next two catches, it reports ErrorFileWrite.
                        Program.logger.WriteLine($"Permission denied writing cert files for device {device.Ip}: {ex.Message}", true);
                        OnNotify(profile, CallbackResult.ErrorFileWrite);
                    }
                    catch (System.IO.PathTooLongException ex)
                    {
                        // PathTooLongException derives from IOException, so this catch must stay
                        // before the IOException one to keep its own log text.
                        Program.logger.WriteLine($"Output path too long for device {device.Ip}: {ex.Message}", true);
                        OnNotify(profile, CallbackResult.ErrorFileWrite);
                    }
                    catch (System.IO.IOException ex)
                    {
                        Program.logger.WriteLine($"I/O error exporting cert for device {device.Ip}: {ex.GetType().Name}: {ex.Message}", true);
                        OnNotify(profile, CallbackResult.ErrorFileWrite);
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is reported as ErrorUnexpected rather than as a
                        // file-write error.
                        Program.logger.WriteLine($"Unexpected error exporting cert for device {device.Ip}: {ex.GetType().Name}: {ex.Message}", true);
                        OnNotify(profile, CallbackResult.ErrorUnexpected);
                    }
                    finally
                    {
                        // Returns the slot taken by WaitAsync so the next waiting device can
                        // start.
                        semaphore.Release();
                    }
                })).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Resolve entry indices of one device, export each entry, save the certificate
        /// one per file, and notify the result
        /// </summary>
        /// <param name="profile">Target profile</param>
        /// <param name="device">Target device</param>
        /// <returns>Task</returns>
        private async Task ExportForOneDeviceAsync(
            ExportDevCertProfile profile,
            Umbrella.Common.Data.Device.DeviceData device)
        {
            // Checks the entryidx syntax before contacting the device; a null or empty value skips
            // this check and is passed on unchanged to ResolveEntryIndicesAsync.
            if (!string.IsNullOrEmpty(profile.EntryIdx) &&
                ExportDevCert.ParseEntryIdxOption(profile.EntryIdx, false) == null)
            {
                profile.ResultObject.ResultDetail = "Invalid entryidx column value.";
                OnNotify(profile, CallbackResult.ErrorInvalidOption);
                return;
            }

            (List<int> entryIdxList, CallbackResult resolveResult) = await ExportDevCert.ResolveEntryIndicesAsync(
                device.Ip,
                device.DevicePassword,
                profile.EntryIdx).ConfigureAwait(false);

            // Any non-success result from resolving the indices is reported unchanged as the
            // profile's result.
            if (resolveResult != CallbackResult.Success)
            {
                OnNotify(profile, resolveResult);
                return;
            }

            // An empty index list is reported as NotRegistered, and no file is written.
            if (entryIdxList.Count == 0)
            {
                profile.ResultObject.ResultDetail = "No certificate entries are registered on the device.";
                OnNotify(profile, CallbackResult.NotRegistered);
                return;
            }

            var savedPaths = new List<string>();
            // Entries are read and written in the resolved order, and the first failure ends the
            // loop. Files written for earlier entries stay on disk and their names are listed in
            // the result; for example, with indices 1, 2 and 3 and a read failure on entry 2, only
            // entry 1's file exists.
            foreach (int entryIndex in entryIdxList)
            {
                (string content, CallbackResult exportResult) = await ExportDevCertTask.GetDevCertContentAsync(
                    device.Ip,
                    device.DevicePassword,
                    entryIndex).ConfigureAwait(false);

                if (exportResult != CallbackResult.Success)
                {
                    OnNotify(profile, exportResult, savedFiles: savedPaths);
                    return;
                }

                // Re-check after each read.
                if (ExportDevCert.ContainsPrivateKey(content))
                {
                    // Content holding a private key marker is never written; files already saved
                    // for earlier entries stay and are listed.
                    Program.logger.WriteLine(
                        $"Certificate response for entry {entryIndex} (device {device.Ip}) unexpectedly contains a private key marker. Aborting write.", true);
                    OnNotify(profile, CallbackResult.ErrorResponseInvalidFormat, savedFiles: savedPaths);
                    return;
                }

                string outputPath;
                // Only the name choice is locked; the write happens outside the lock, so other
                // devices can pick names while this one writes.
                lock (_fileNameLock)
                {
                    outputPath = ExportDevCert.BuildOutputPath(
                        _outputDir,
                        profile.DeviceIdentifier,
                        entryIndex,
                        _usedFileNames);
                }

                try
                {
                    System.IO.File.WriteAllText(outputPath, content);
                    // Only the file name, not the full path, is kept for the result detail.
                    savedPaths.Add(System.IO.Path.GetFileName(outputPath));
                }
                catch (Exception ex)
                {
                    Program.logger.WriteLine($"Failed to write certificate file {outputPath}: {ex.GetType().Name}: {ex.Message}", true);
                    OnNotify(profile, CallbackResult.ErrorFileWrite, savedFiles: savedPaths);
                    return;
                }
            }

            // Reached only when every resolved entry was read, checked and written.
            OnNotify(profile, CallbackResult.Success, savedFiles: savedPaths);
        }

        /// <summary>
        /// Notify result
        /// </summary>
        /// <param name="profile">Target profile</param>
        /// <param name="result">Result object</param>
        /// <param name="isRecordTime">Whether to record time</param>
        /// <param name="savedFiles">File names already written in this run</param>
        private void OnNotify(
            McommonProfile profile,
            CallbackResult result,
            bool isRecordTime = true,
            List<string> savedFiles = null)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            // Read before profile.OnNotify is called so that the detail set by the caller can be
            // written back after that call.
            var reason = profile.ResultObject.ResultDetail;
            bool hasSavedFiles = savedFiles != null && savedFiles.Count > 0;

            switch (result)
            {
                case CallbackResult.Success:
                    Program.logger.WriteLine($"State: {result.GetDeclaredName()} - {profile}", true);
                    profile.OnNotify(result, isRecordTime);
                    // On success the saved names replace any reason: files x and y give "x;y".
                    if (hasSavedFiles)
                    {
                        // Success carries the file name(s) in the result detail.
                        profile.ResultObject.ResultDetail = string.Join(";", savedFiles);
                    }
                    else if (!string.IsNullOrEmpty(reason))
                    {
                        profile.ResultObject.ResultDetail = reason;
                    }
                    break;
                case CallbackResult.WaitResponse:
                    Program.logger.WriteLine($"State: {result.GetDeclaredName()} - {profile}", true);
                    profile.OnNotify(result, isRecordTime);
                    // WaitResponse returns here, so HasError is not set and no result row is
                    // written.
                    return;
                default:
                    // Error: WriteLine for error log.
                    Program.logger.WriteLine($"State: {result.GetDeclaredName()} - {profile}", true);
                    profile.OnNotify(result, isRecordTime);
                    if (!string.IsNullOrEmpty(reason))
                    {
                        profile.ResultObject.ResultDetail = reason;
                    }
                    // For example, reason "Invalid" with files x and y already saved gives
                    // "Invalid (saved before failure: x;y)".
                    if (hasSavedFiles)
                    {
                        // Partial failure: record what was already written.
                        profile.ResultObject.ResultDetail += " (saved before failure: " + string.Join(";", savedFiles) + ")";
                    }
                    // Every result other than Success and WaitResponse marks the whole run as
                    // failed.
                    HasError = true;
                    break;
            }

            // Written once for each final result; nothing is written while ResultFileWriter is
            // null.
            ResultFileWriter?.WriteResult(profile);
        }
    }
}

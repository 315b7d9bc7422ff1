using CsvDelims = Umbrella.Common.Deployment.CsvDelims;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.Control.CertificationInfo;
using Umbrella.PF.Control.CertJob;

namespace SettingCommand
{
    /// <summary>
    /// Exports device certificates as PEM files, one file per certificate entry. Targets come
    /// either from the CLI options for a single device or from every row of a profile.
    /// </summary>
    class ExportDevCert
    {
        /// <summary>
        /// USB is rejected before anything else runs. A profile selects the multi-device path;
        /// otherwise the CLI target options are used.
        /// </summary>
        internal static int Execute(ExportDevCertCommandOptions option)
        {
            if (option.Usb)
            {
                Program.logger.WriteLine("USB connection is not supported for this command.", true);

                var validationResult = AppLayerResult.ParameterError;
                return ExitCode.ToExitCode(validationResult);
            }

            return option.IsSpecifyingProfile()
                ? ExecuteMultiDevice(option)
                : ExecuteSingleDevice(option);
        }

        /// <summary>
        /// Steps run in order: options are checked and the device is found before the output
        /// directory is created, and entries are resolved before any file is written. The first
        /// failing entry stops the loop, and files already written for earlier entries are kept.
        /// </summary>
        static int ExecuteSingleDevice(ExportDevCertCommandOptions option)
        {
            Program.logger.WriteLine(CommonLangConst.StartStateMessage, true);

            Program.ExitIfOptionValueMissing(option.Password, nameof(option.Password));

            // --dkeyfile support: an encrypted dkey file takes precedence over the plain
            // --password input. Only the device password is consumed here; flags embedded
            // in a dkey file are intentionally ignored by export-devcert.
            var deployKey = DeployKey.Open(option);
            var password = deployKey?.DevicePassword ?? option.Password;

            // Each predicate is checked in the order listed, with its message. EntryIdx is
            // optional, but when it is given it must parse, so the later parse in
            // ResolveEntryIndicesAsync cannot return null on this path.
            new (Func<bool> Predicate, string ErrorMessage)[]
                {
                    (option.IsSpecifyingTargetDevice, CommonLangConst.RequireDevice),
                    (() => !string.IsNullOrEmpty(password), CommonLangConst.RequireDevicePassword),
                    (() => !string.IsNullOrEmpty(option.OutputDirPath), CommonLangConst.RequireOutputDirectory),
                    (
                        () => string.IsNullOrEmpty(option.EntryIdx) || ParseEntryIdxOption(option.EntryIdx) != null,
                        CommonLangConst.ExportDevCert_InvalidEntryIdxMessage
                    )
                }
                .ToList().ForEach(Program.VerifyOptionsAndExitIfNotEnough);

            var deviceData = Program.SearchDeviceAndExitIfFailed(option, Program.configuration).matchedDevice;

            // A device that does not report the export capability is reported as failed before any
            // directory or network work is done.
            if (deviceData.PhoenixCapability.ExportDevCert != Umbrella.Common.Data.Phoenix.PhoenixCapability.CapabilityStatus.DEVICE_FUNC_YES)
            {
                Program.PostProcess(new UmbrellaCallbackResult
                {
                    ClientId = deviceData.ClientId,
                    MachineId = deviceData.MachineId,
                    Result = CallbackResult.UmbrellaRequestFailed
                }, null);
                return ExitCode.ToExitCode(CallbackResult.UmbrellaRequestFailed);
            }

            // Validate the output directory exists (or can be created) before fetching certificates.
            try
            {
                Directory.CreateDirectory(option.OutputDirPath);
            }
            catch (Exception ex)
            {
                Program.logger.WriteLine("Failed to create output directory: " + ex.GetType().Name + ": " + ex.Message, true);
                Program.PostProcess(new UmbrellaCallbackResult
                {
                    ClientId = deviceData.ClientId,
                    MachineId = deviceData.MachineId,
                    Result = CallbackResult.InvalidServerOutput
                }, null);
                return ExitCode.ToExitCode(AppLayerResult.ParameterError);
            }

            // An explicit --entryidx skips the device query. Otherwise the registered entry ids
            // are read from the device itself.
            var (resolvedEntries, resolveError) = ResolveEntryIndicesAsync(deviceData.Ip, password, option.EntryIdx).GetAwaiter().GetResult();
            if (resolveError != CallbackResult.Ok)
            {
                Program.PostProcess(new UmbrellaCallbackResult
                {
                    ClientId = deviceData.ClientId,
                    MachineId = deviceData.MachineId,
                    Result = resolveError
                }, null);
                return ExitCode.ToExitCode(resolveError);
            }

            // An empty inventory is reported as a failure, not as success with no files. This
            // covers entry_num == 0, an empty cert_info array, and a cert_info array whose items
            // were all skipped.
            if (resolvedEntries.Count == 0)
            {
                Program.logger.WriteLine(CommonLangConst.ExportDevCert_NoEntries, true);
                Program.PostProcess(new UmbrellaCallbackResult
                {
                    ClientId = deviceData.ClientId,
                    MachineId = deviceData.MachineId,
                    Result = CallbackResult.SettingUmbrellaCertFailed
                }, null);
                return ExitCode.ToExitCode(CallbackResult.SettingUmbrellaCertFailed);
            }

            var deviceIdentifier = GetDeviceIdentifier(option);
            // Holds the names handed out in this run, compared case-insensitively, so
            // BuildOutputPath never returns the same file name twice.
            var usedFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var entryIdx in resolvedEntries)
            {
                var (pem, exportResult) = ExportDevCertTask.GetDevCertContentAsync(deviceData.Ip, password, entryIdx).GetAwaiter().GetResult();
                if (exportResult != CallbackResult.Ok)
                {
                    Program.logger.WriteLine(
                        string.Format("Failed to export certificate entry {0}: {1}", entryIdx, McommonProfile.ConvertResultToMessage(exportResult)),
                        true);
                    Program.PostProcess(new UmbrellaCallbackResult
                    {
                        ClientId = deviceData.ClientId,
                        MachineId = deviceData.MachineId,
                        Result = exportResult
                    }, null);
                    return ExitCode.ToExitCode(exportResult);
                }

                // The export must contain only a certificate. Any "PRIVATE KEY" text, in any case,
                // stops the whole run before this entry's file is written.
                if (ContainsPrivateKey(pem))
                {
                    Program.logger.WriteLine(
                        string.Format("Certificate response for entry {0} unexpectedly contains a private key marker. Aborting write to avoid leaking secret material.", entryIdx),
                        true);
                    Program.PostProcess(new UmbrellaCallbackResult
                    {
                        ClientId = deviceData.ClientId,
                        MachineId = deviceData.MachineId,
                        Result = CallbackResult.FoundNoneEncKey
                    }, null);
                    return ExitCode.ToExitCode(CallbackResult.FoundNoneEncKey);
                }

                var outputPath = BuildOutputPath(option.OutputDirPath, deviceIdentifier, entryIdx, usedFileNames);
                try
                {
                    // WriteAllText replaces any existing file with the same name, such as one left
                    // by an earlier run.
                    File.WriteAllText(outputPath, pem);
                }
                catch (Exception ex)
                {
                    Program.logger.WriteLine("Failed to write certificate file " + outputPath + ": " + ex.GetType().Name + ": " + ex.Message, true);
                    Program.PostProcess(new UmbrellaCallbackResult
                    {
                        ClientId = deviceData.ClientId,
                        MachineId = deviceData.MachineId,
                        Result = CallbackResult.SettingWriteFileError
                    }, null);
                    return ExitCode.ToExitCode(CallbackResult.SettingWriteFileError);
                }
            }

            Program.logger.WriteLine(CommonLangConst.DoneStateMessage, true);
            Program.PostProcess(new UmbrellaCallbackResult
            {
                ClientId = deviceData.ClientId,
                MachineId = deviceData.MachineId,
                Result = CallbackResult.Ok
            }, null);

            return ExitCode.ToExitCode(CallbackResult.Ok);
        }

        /// <summary>
        /// Profile path: each row's outcome goes to a result file through ExportDevCertManager. The
        /// exit code only reflects whether any row failed.
        /// </summary>
        static int ExecuteMultiDevice(ExportDevCertCommandOptions option)
        {
            Program.ExitIfInvalidOption(option);

            if (string.IsNullOrEmpty(option.OutputDirPath))
            {
                Program.logger.WriteLine("You must specify an output directory by --outputdir.", true);
                return ExitCode.ToExitCode(AppLayerResult.ParameterError);
            }

            try
            {
                Directory.CreateDirectory(option.OutputDirPath);
            }
            catch (Exception ex)
            {
                Program.logger.WriteLine("Failed to create output directory: " + ex.GetType().Name + ": " + ex.Message, true);
                return ExitCode.ToExitCode(AppLayerResult.ParameterError);
            }

            ExportDevCertProfileManager manager;
            try
            {
                manager = new ExportDevCertProfileManager(
                    option,
                    CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter));
            }
            catch (System.Security.Cryptography.CryptographicException cryptEx)
            {
                Program.logger.WriteLine("Failed to decrypt profile: " + cryptEx.Message, true);
                return ExitCode.ToExitCode(AppLayerResult.DecryptProfileFileError);
            }
            catch (Exception ex)
            {
                Program.logger.WriteLine("Failed to load profile: " + ex.GetType().Name + ": " + ex.Message, true);
                return ExitCode.ToExitCode(AppLayerResult.InvalidProfileFile);
            }

            var valid = manager.IsValidProfile(option);
            if (!valid.IsValid)
            {
                Program.logger.WriteLine(valid.ErrorMessage, true);
                return ExitCode.ToExitCode(AppLayerResult.InvalidProfileFile);
            }

            var (profiles, profilesError) = manager.CreateProfiles(false);
            // A null list means loading failed, and profilesError then holds the message to show.
            if (profiles == null)
            {
                Program.logger.WriteLine(profilesError, true);
                return ExitCode.ToExitCode(AppLayerResult.InvalidProfileFile);
            }

            var exportDevCertProfiles = profiles
                .Select(p => p as ExportDevCertProfile)
                .ToList();

            bool hasError;
            using (var exportDevCertManager = new ExportDevCertManager(option.OutputDirPath))
            {
                var (ok, errors) = exportDevCertManager.PrepareResultFile(option, manager.GetProfileHeaders());
                if (!ok)
                {
                    errors.ForEach(m => Program.logger.WriteLine(m, true));
                    return ExitCode.ToExitCode(AppLayerResult.ParameterError);
                }

                exportDevCertManager.ExecuteAsync(exportDevCertProfiles, option.UseIpv6).GetAwaiter().GetResult();

                // HasError is read inside the using block, before the manager is disposed.
                hasError = exportDevCertManager.HasError;
            }

            Program.logger.WriteLine("Result: " + (hasError ? "Error" : "Done"), true);

            return ExitCode.ToExitCode(hasError ? AppLayerResult.ExitWithError : AppLayerResult.Ok);
        }

        /// <summary>
        /// Turns a GetCertInfo setting error into a callback result. Any error type not listed here
        /// becomes UmbrellaRequestFailed.
        /// </summary>
        internal static CallbackResult MapSettingErrorToCallbackResult(Umbrella.PF.Control.Deploy.SettingErrorInfo.ErrorType errorType)
        {
            switch (errorType)
            {
                case Umbrella.PF.Control.Deploy.SettingErrorInfo.ErrorType.OpenExternalCertificate:
                    return CallbackResult.UmbrellaCertificateRequired;
                case Umbrella.PF.Control.Deploy.SettingErrorInfo.ErrorType.TimeoutExternalCertificate:
                    return CallbackResult.ExternalCertificateTimeout;
                case Umbrella.PF.Control.Deploy.SettingErrorInfo.ErrorType.ResponseInvalidLogin:
                    return CallbackResult.AuthenticationFailed;
                case Umbrella.PF.Control.Deploy.SettingErrorInfo.ErrorType.WrongPassword:
                    return CallbackResult.PasswordNotAcceptable;
                case Umbrella.PF.Control.Deploy.SettingErrorInfo.ErrorType.AccountLocked:
                    return CallbackResult.AccountLocked;
                case Umbrella.PF.Control.Deploy.SettingErrorInfo.ErrorType.OsNotAcceptable:
                    return CallbackResult.OsNotAcceptable;
                default:
                    return CallbackResult.UmbrellaRequestFailed;
            }
        }

        internal static async Task<(List<int> Entries, CallbackResult Error)> ResolveEntryIndicesAsync(string ip, string password, string entryIdxOption)
        {
            if (!string.IsNullOrEmpty(entryIdxOption))
            {
                // Duplicate indices are logged and processed once. An unparsable option gives an
                // empty list with Ok, which the caller then handles as "no entries".
                return (ParseEntryIdxOption(entryIdxOption, logDuplicates: true) ?? new List<int>(), CallbackResult.Ok);
            }

            var (rawResponse, settingErrors) = await CertificationInfoTask
                .GetCertInfoAsync(ip, password, CertificateType.MACHINE)
                .ConfigureAwait(false);

            // Null elements are ignored. Every non-null error is logged, but only the first one
            // decides the result.
            if (settingErrors != null && settingErrors.Any(error => error != null))
            {
                foreach (var error in settingErrors.Where(error => error != null))
                {
                    Program.logger?.WriteLine(
                        string.Format("GetCertInfo error during entry resolution: {0}", error.Type),
                        true);
                }
                return (new List<int>(), MapSettingErrorToCallbackResult(settingErrors.First(error => error != null).Type));
            }

            var resolved = ExtractRegisteredEntryIdsFromCertInfo(rawResponse);
            if (resolved == null)
            {
                return (new List<int>(), CallbackResult.InvalidServerOutput);
            }

            return (resolved, CallbackResult.Ok);
        }

        /// <summary>
        /// Parses the raw GetCertInfo response JSON and returns the explicit list of registered
        /// entry ids in device order.
        /// </summary>
        /// <remarks>
        /// Returns <c>null</c> when the response shape does not include either a parseable
        /// <c>cert_info</c> array or an explicit <c>entry_num == 0</c>.
        /// </remarks>
        internal static List<int> ExtractRegisteredEntryIdsFromCertInfo(string json)
        {
            // An empty body is a server response error rather than a valid empty inventory.
            if (string.IsNullOrEmpty(json))
            {
                Program.logger?.WriteLine("Cert info response body is empty; treating it as a server response error.", true);
                return null;
            }

            try
            {
                var root = JObject.Parse(json);
                var certInfo = root["cert_info"] as JArray;
                // A cert_info array takes precedence over entry_num, even when the array is empty
                // or every item is skipped.
                if (certInfo != null)
                {
                    var result = new List<int>();
                    foreach (var item in certInfo)
                    {
                        var idToken = item?["id"];
                        // Items with a missing, non-numeric or non-positive id are skipped rather
                        // than failing the call. For example, ids "1", "x", "0", "3" give [1, 3].
                        if (idToken != null && int.TryParse(idToken.ToString(), out var id) && id >= 1)
                        {
                            result.Add(id);
                        }
                        else
                        {
                            Program.logger?.WriteLine("Skipping cert_info entry with missing or invalid 'id': " + item?.ToString(Newtonsoft.Json.Formatting.None), true);
                        }
                    }
                    return result;
                }

                var entryNumToken = root["entry_num"];
                if (entryNumToken != null && int.TryParse(entryNumToken.ToString(), out var entryNumValue) && entryNumValue == 0)
                {
                    // Only accept entry_num=0 as the canonical "no registered entries" indicator.
                    return new List<int>();
                }

                Program.logger?.WriteLine("Cert info response has neither 'cert_info' array nor entry_num==0; treating it as a server response error.", true);
                return null;
            }
            catch (Newtonsoft.Json.JsonReaderException jex)
            {
                Program.logger?.WriteLine("Failed to parse cert info JSON: " + jex.Message, true);
                return null;
            }
        }

        /// <summary>
        /// Fixed precedence for the file-name prefix: IP, then node name, then MAC, then serial
        /// number. "device" is used when none is set.
        /// </summary>
        internal static string GetDeviceIdentifier(ExportDevCertCommandOptions option)
        {
            if (!string.IsNullOrEmpty(option.IpAddress))
            {
                return SanitizeIdentifier(option.IpAddress);
            }
            if (!string.IsNullOrEmpty(option.NodeName))
            {
                return SanitizeIdentifier(option.NodeName);
            }
            if (!string.IsNullOrEmpty(option.MacAddress))
            {
                return SanitizeIdentifier(option.MacAddress);
            }
            if (!string.IsNullOrEmpty(option.SerialNumber))
            {
                return SanitizeIdentifier(option.SerialNumber);
            }
            return "device";
        }

        internal static string SanitizeIdentifier(string raw)
        {
            if (string.IsNullOrEmpty(raw))
            {
                // Null and empty input are returned unchanged.
                return raw;
            }
            // Examples: "fe80::1" becomes "fe80--1", and "a/../b" becomes "a-..-b" and then
            // "a---b".
            var sanitized = raw.Replace(':', '-');
            foreach (var invalid in new[] { '\\', '/', '*', '?', '"', '<', '>', '|', '\0' })
            {
                sanitized = sanitized.Replace(invalid, '-');
            }
            // Reject path traversal sequences left over after the character-level substitutions
            // above (for example ".." remains because '.' is legal on Windows).
            sanitized = sanitized.Replace("..", "-");
            return sanitized;
        }

        internal static string BuildOutputPath(string outputDir, string identifier, int entryIdx, HashSet<string> usedFileNames)
        {
            var baseName = string.Format("{0}_devcert_{1}", identifier, entryIdx);
            var fileName = baseName + ".pem";
            var counter = 2;
            while (!usedFileNames.Add(fileName))
            {
                fileName = string.Format("{0}({1}).pem", baseName, counter);
                counter++;
            }
            return Path.Combine(outputDir, fileName);
        }

        internal static bool ContainsPrivateKey(string pem)
        {
            if (string.IsNullOrEmpty(pem))
            {
                return false;
            }
            // This is a plain substring test, so any PEM label ending in "PRIVATE KEY" matches, as
            // does the phrase anywhere else in the text. Null or empty input counts as no key.
            return pem.IndexOf("PRIVATE KEY", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Parses the raw content of a <c>--entryidx</c> CLI option or a CSV <c>EntryIdx</c>
        /// column into the ordered list of unique positive entry indices, dropping empty and
        /// whitespace tokens, rejecting non-integer or out-of-range tokens, and optionally
        /// logging duplicates that were removed in first-occurrence order.
        /// </summary>
        /// <returns>
        /// The unique entry indices in first-occurrence order when every non-empty token is
        /// a positive integer; <c>null</c> when any token is invalid.
        /// </returns>
        internal static List<int> ParseEntryIdxOption(string entryIdxOption, bool logDuplicates = false)
        {
            // Empty tokens are skipped, so ",3,,1," gives [3, 1]. Input made only of commas or
            // spaces gives an empty list, not null. "1,0" and "1,a" give null, and "2,2,1" gives
            // [2, 1].
            var result = new List<int>();
            foreach (var token in entryIdxOption.Split(','))
            {
                var trimmed = token.Trim();
                if (string.IsNullOrEmpty(trimmed))
                {
                    continue;
                }
                if (!int.TryParse(trimmed, out var value) || value < 1)
                {
                    return null;
                }
                if (result.Contains(value))
                {
                    if (logDuplicates)
                    {
                        Program.logger?.WriteLine(
                            string.Format("Duplicate entry index {0} was specified and will be processed only once.", value),
                            true);
                    }
                    continue;
                }
                result.Add(value);
            }
            return result;
        }
    }
}

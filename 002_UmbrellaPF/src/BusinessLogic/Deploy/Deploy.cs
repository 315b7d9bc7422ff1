using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Deployment;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Deploy;
using Umbrella.PF.BusinessLogic.CertificationInfo;
using Umbrella.PF.Control.CertJob;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using Umbrella.PF.Control.Deploy.SettingTask;

namespace Umbrella.PF.BusinessLogic.Deploy
{
    /// <summary>
    /// What the programs call to deploy a setting file to devices, retrieve their settings into
    /// files, recover devices to a master file, and read or write setting profile lists. It turns
    /// DeviceData into the engine's DeviceProfile and runs the Control.Deploy tasks and commanders,
    /// reporting each device's result through the callback as it ends.
    /// </summary>
    public class Deploy
    {
        /// <summary>
        /// The least wait in milliseconds before finalizing; a longer WaitMsec of any applied
        /// device raises it.
        /// </summary>
        private static readonly int WaitTimeBase = 5000;

        /// <summary>
        /// The settings that belong to one device only (its addresses, names, place): left out of
        /// what is deployed, retrieved or compared when asked. Read from a text file of JSON paths,
        /// one a line ('#' starts a comment); without a file (null or missing) a built-in list.
        /// </summary>
        public class DeviceSpecificSettings
        {
            public enum Type
            {
                Unknown,
                Default,
                File,
            }

            private static readonly string[] DefaultPaths =
            {
                "$.settings.network.wired_network.node_name",
                "$.settings.network.wired_network.tcp_ip.ip_address",
                "$.settings.network.wired_network.tcp_ip.subnet_mask",
                "$.settings.network.wired_network.tcp_ip.gateway",
                "$.settings.network.wlan_network.node_name",
                "$.settings.network.wlan_network.tcp_ip.ip_address",
                "$.settings.network.wlan_network.tcp_ip.subnet_mask",
                "$.settings.network.wlan_network.tcp_ip.gateway",
                "$.settings.general.contact_and_location.location",
                "$.settings.general.contact_and_location.contact",
            };

            private readonly string _filePath;
            private readonly Type _type;
            private readonly string _error;

            public List<string> Paths { get; } = new List<string>();

            public DeviceSpecificSettings(string filePath)
            {
                _filePath = filePath;
                if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                {
                    Paths.AddRange(DefaultPaths);
                    _type = Type.Default;
                    return;
                }
                try
                {
                    // Lines are trimmed first, so a '#' after leading spaces still starts a
                    // comment; blank lines are skipped.
                    foreach (var line in System.IO.File.ReadAllLines(filePath).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                    {
                        if (!line.StartsWith("$."))
                        {
                            // One bad line rejects the whole file: the catch clears Paths, so
                            // nothing is removed, and the type is Unknown with the message kept
                            // for GetLogText. Read errors end the same way.
                            throw new FormatException($"\"{line}\" is not a JSON path.");
                        }
                        Paths.Add(line);
                    }
                    _type = Type.File;
                }
                catch (Exception ex)
                {
                    Paths.Clear();
                    _error = ex.Message;
                    _type = Type.Unknown;
                }
            }

            public Type GetRemoveType() => _type;

            public string GetLogText()
            {
                switch (_type)
                {
                    case Type.File:
                        return $"Device specific settings: {Paths.Count} items from {_filePath}";
                    case Type.Default:
                        return $"Device specific settings: {Paths.Count} default items";
                    default:
                        return $"Device specific settings can't be read from {_filePath}: {_error}";
                }
            }

            /// <summary>The JSON text without these settings.</summary>
            internal string RemoveFrom(string json)
            {
                var root = JObject.Parse(json);
                foreach (var path in Paths)
                {
                    // ToList takes every match before any is removed, since removing tokens while
                    // SelectTokens walks the tree would change what it walks. A matched value goes
                    // with its property, so the key goes too; an array element has no JProperty
                    // parent and goes alone. A path matching nothing leaves the JSON as it is.
                    foreach (var token in root.SelectTokens(path).ToList())
                    {
                        (token.Parent as JProperty ?? token).Remove();
                    }
                }
                return root.ToString(Formatting.None);
            }

            /// <summary>A setting file's bytes (json, dpk, or edpk with password) without these settings.</summary>
            internal byte[] RemoveFrom(byte[] content, DeployData.DataType type, string password)
            {
                if (type == DeployData.DataType.PlainJson)
                {
                    return Encoding.UTF8.GetBytes(RemoveFrom(Encoding.UTF8.GetString(content)));
                }
                // Only an encrypted package gets a password, null counting as empty; the same info
                // repacks it, so the result is encrypted as the input was.
                var eInfo = type == DeployData.DataType.EncryptedPackage ? new FilePackager.EncryptInfo { Password = password ?? string.Empty } : null;
                var files = FilePackager.ExtractDpkData(content, eInfo);
                // A package that can't be extracted comes back unchanged, with nothing removed.
                if (files == null)
                {
                    return content;
                }
                // Only entries ending in the json extension, in any case, are stripped; the other
                // entries are repacked as read.
                foreach (var file in files.Where(f => f.Name.EndsWith(DeployData.EXT_JSON, StringComparison.OrdinalIgnoreCase)))
                {
                    file.SetStringData(RemoveFrom(file.ReadAllText()));
                }
                return FilePackager.ArchiveToDpkData(files, eInfo);
            }
        }

        /// <summary>
        /// The setting json's text; with removeDeviceSpecificSettings, without the device specific
        /// settings (the built-in list when deviceSpecificSettings is null).
        /// </summary>
        public static string ModifyJsonString(DeviceSpecificSettings deviceSpecificSettings, bool removeDeviceSpecificSettings, SettingFileData settingJson)
        {
            var json = settingJson.ReadAllText();
            return removeDeviceSpecificSettings ? (deviceSpecificSettings ?? new DeviceSpecificSettings(null)).RemoveFrom(json) : json;
        }

        /// <summary>Whether the device takes setting files over its web API and the file is one (json, dpk, edpk).</summary>
        public static bool IsDeploySupported(DeviceData device, string filename)
        {
            // A null SchemaVersion counts as 0, so such a device isn't supported.
            return DeployData.GetDataType(filename) != DeployData.DataType.Other
                && device.CommunicationType != CommunicationType.Usb
                && (device.SchemaVersion ?? 0) > 0;
        }

        public static Task<List<SettingProfile>> ImportSettingProfiles(string filePath, ConfigurationSectionOperationMode operationMode, string password = null)
        {
            return SettingProfilesManager.ImportSettingProfiles(filePath, password);
        }

        public static Task ExportSettingProfiles(List<SettingProfile> settingProfiles, string filePath, ConfigurationSectionOperationMode operationMode, string password = null)
        {
            return SettingProfilesManager.ExportSettingProfiles(settingProfiles, filePath, password);
        }

        /// <summary>
        /// The columns of a new deployment profile, as the profile reader (MapplyProfileManager)
        /// finds them; dynamic-keyword columns follow them.
        /// </summary>
        public static IEnumerable<string> GetProfileHeaderNames()
        {
            return new[] { "IP Address", "Node Name", "Serial Number", "Password", "File Path", "Package Password" };
        }

        /// <summary>Deploys one setting file to the devices, with one device password.</summary>
        public Task<List<DeployResult>> DeployAsync(Action<DeployResult> callback, List<DeviceData> devices, string devicePassword, SettingFileData settingFile,
            ConfigurationControl config, CancellationToken cancelToken, bool bUseNodeName = true, string edpkPassword = null, DeployOptions options = null,
            DeviceSpecificSettings deviceSpecificSettings = null)
        {
            var profiles = devices.Select(d =>
            {
                // A null devicePassword keeps each device's own; otherwise it overwrites the
                // password on the caller's DeviceData.
                d.DevicePassword = devicePassword ?? d.DevicePassword;
                return new DeviceSettingProfile(d, settingFile, edpkPassword);
            }).ToList();
            return DeployAsync(callback, profiles, config, cancelToken, bUseNodeName, options, deviceSpecificSettings);
        }

        /// <summary>
        /// Deploys each profile's setting file to its device: applies it, waits for the devices,
        /// reads the settings back to compare and reboots (FinalizeApplyTask). Results come in the
        /// order of the profiles.
        /// </summary>
        public async Task<List<DeployResult>> DeployAsync(Action<DeployResult> callback, List<DeviceSettingProfile> profiles, ConfigurationControl config,
            CancellationToken cancelToken, bool bUseNodeName = true, DeployOptions options = null, DeviceSpecificSettings deviceSpecificSettings = null)
        {
            Prepare(config);
            options = options ?? new DeployOptions();
            var executor = new ParallelTaskExecutor();
            // Filled from the tasks' PostFuncs running in parallel, so writes are locked; the
            // callback is called outside the lock.
            var results = new Dictionary<Profile, DeployResult>();
            void Complete(Profile profile, CallbackResult result, ApplyResult detail)
            {
                var deployResult = new DeployResult(profile.Device.MachineId, result, null, detail) { Profile = profile };
                lock (results)
                {
                    results[profile] = deployResult;
                }
                callback?.Invoke(deployResult);
            }

            var applyTasks = new Queue<ApplySettingTask>();
            var taskProfiles = new Dictionary<ApplySettingTask, Profile>();
            foreach (var profile in profiles)
            {
                var device = ToDeviceProfile(profile.Device, bUseNodeName, options.UseIpv6);
                var settingFile = profile.SettingFileData;
                // A null or missing setting file is passed on as it is; the stripped copy keeps
                // the full name so its type is still found from the extension.
                if (deviceSpecificSettings != null && settingFile?.Exists == true)
                {
                    var type = DeployData.GetDataType(settingFile.FullName);
                    settingFile = new SettingFileData(settingFile.FullName, deviceSpecificSettings.RemoveFrom(settingFile.Contents, type, profile.EdpkPassword));
                }
                var applyOptions = options.ToApplyOptions();
                applyOptions.SourcePackagePassword = profile.EdpkPassword;
                applyOptions.Recorder = new SettingLogger.SessionRecorder();
                SettingDebugger.Instance.RegisterDebuggerForDevice(device);
                var task = new ApplySettingTask(device, settingFile, applyOptions, p => applyOptions.Recorder.RecordLine(SettingLogger.LogLevel.Trace, $"State: {p.State}"));
                task.PostFunc = t =>
                {
                    // Only failures end here; a device whose apply is Done keeps its session for
                    // the finalize step and is reported when that ends.
                    if (task.Result.Result != ApplyResult.ResultType.Done)
                    {
                        PhoenixSessionManager.Instance.RemoveSessionObject(applyOptions.ApplyID);
                        Complete(profile, ToCallbackResult(task.Result), task.Result);
                    }
                };
                taskProfiles[task] = profile;
                applyTasks.Enqueue(task);
            }

            var stopwatch = Stopwatch.StartNew();
            var applied = await executor.RunTasksInParallel(applyTasks, cancelToken, LogCategory.Deploy).ConfigureAwait(false);
            var finalizeTasks = new Queue<FinalizeApplyTask>();
            int sendDataLength = 0, waitMsec = WaitTimeBase;
            var needWaitTime = false;
            // Only devices whose apply is Done are finalized. The wait is sized by the largest
            // data sent and the largest WaitMsec among them, never below WaitTimeBase.
            foreach (var task in applied.Where(t => t.Result.Result == ApplyResult.ResultType.Done))
            {
                sendDataLength = Math.Max(sendDataLength, task.SendDataLength);
                waitMsec = Math.Max(waitMsec, (int)task.ApplyOptions.WaitMsec);
                needWaitTime |= task.NeedWaitTime;
                var profile = taskProfiles[task];
                var finalize = task.CreateFinalizeApplyTask(false);
                finalize.PostFunc = t =>
                {
                    PhoenixSessionManager.Instance.RemoveSessionObject(task.ApplyOptions.ApplyID);
                    Complete(profile, ToCallbackResult(finalize.Result), finalize.Result);
                };
                finalizeTasks.Enqueue(finalize);
            }
            var waitTime = SettingUtils.CalculateWaitTimeForDeviceReady(sendDataLength, waitMsec);
            // The wait counts from the start of the apply step, so only what remains is spent, and
            // only when some device asked for it. E.g. a wait of 30000 ms after 12000 ms of
            // applying sleeps 18000 ms.
            if (needWaitTime && stopwatch.ElapsedMilliseconds < waitTime)
            {
                // Cancelling during this wait throws out of the method; the finalize tasks then
                // don't run.
                await Task.Delay(waitTime - (int)stopwatch.ElapsedMilliseconds, cancelToken).ConfigureAwait(false);
            }
            // Applied devices are always finalized: cancellation is not passed on here.
            await executor.RunTasksInParallel(finalizeTasks, CancellationToken.None, LogCategory.Deploy).ConfigureAwait(false);

            // A profile with no recorded result, such as one never run, is reported as Failure.
            return profiles.Select(p => results.TryGetValue(p, out var r) ? r : new DeployResult(p.Device.MachineId, CallbackResult.Failure, null, null) { Profile = p }).ToList();
        }

        /// <summary>
        /// Retrieves from each device the settings its profile's setting file names into its output
        /// file (all settings with fullRetrieveEnabled and no file).
        /// </summary>
        public async Task<List<UmbrellaCallbackResult>> RetrieveAsync(Action<(UmbrellaCallbackResult, RetrieveResult)> callback, List<DeviceRetrieveProfile> profiles,
            ConfigurationControl config, CancellationToken cancelToken, bool bUseNodeName = true, bool fullRetrieveEnabled = false, DeployOptions options = null,
            DeviceSpecificSettings deviceSpecificSettings = null, bool needOutputFile = true)
        {
            Prepare(config);
            var results = new Dictionary<Guid, UmbrellaCallbackResult>();
            var retrieveProfiles = new List<SettingRetrieveProfile>();
            foreach (var profile in profiles)
            {
                var device = ToDeviceProfile(profile.Device, bUseNodeName, options?.UseIpv6 ?? false);
                // The profile's own file wins; without one, fullRetrieveEnabled retrieves
                // everything, and otherwise the query is null.
                var query = profile.SettingFileData ?? (fullRetrieveEnabled ? CreateRetrieveQuery(null) : null);
                retrieveProfiles.Add(new SettingRetrieveProfile
                {
                    DeviceInformation = device,
                    SettingFileData = query,
                    SettingPassword = profile.EdpkPassword,
                    OutputFile = new FileInfo(profile.OutputFile.GetOutputFilePath(device)),
                    Profile = profile,
                });
            }

            var commander = new SettingRetrieveCommander(options);
            commander.RetrieveProcessed += (sender, e) =>
            {
                var profile = (SettingRetrieveProfile)e.Profile;
                var detail = e.Detail;
                if (detail != null)
                {
                    detail.RequestedOptions.NeedOutputFile = needOutputFile;
                }
                // A missing detail counts as Failure, so the Success blocks below always have a
                // detail.
                var result = detail == null ? CallbackResult.Failure : ToCallbackResult(detail.Result, detail.Errors);
                // Device specific settings are removed before Content is read for needOutputFile
                // false, so Content holds the stripped bytes; the file is then deleted, leaving
                // them only in Content.
                if (result == CallbackResult.Success && deviceSpecificSettings != null && profile.OutputFile.Exists)
                {
                    var bytes = deviceSpecificSettings.RemoveFrom(File.ReadAllBytes(profile.OutputFile.FullName), DeployData.GetDataType(profile.OutputFile.FullName), profile.DeviceInformation.DevicePassword);
                    File.WriteAllBytes(profile.OutputFile.FullName, bytes);
                    detail.Content = bytes;
                }
                if (result == CallbackResult.Success && !needOutputFile && profile.OutputFile.Exists)
                {
                    detail.Content = File.ReadAllBytes(profile.OutputFile.FullName);
                    profile.OutputFile.Delete();
                }
                var callbackResult = new UmbrellaCallbackResult { MachineId = profile.Profile.Device.MachineId, Result = result };
                lock (results)
                {
                    results[profile.UniqueID] = callbackResult;
                }
                callback?.Invoke((callbackResult, detail));
            };
            await commander.Execute(retrieveProfiles, cancelToken, null).ConfigureAwait(false);
            // As in DeployAsync, a profile with no result is reported as Failure.
            return retrieveProfiles.Select(p => results.TryGetValue(p.UniqueID, out var r) ? r : new UmbrellaCallbackResult { MachineId = p.Profile.Device.MachineId, Result = CallbackResult.Failure }).ToList();
        }

        /// <summary>
        /// Retrieves the named items (all when items is null) from each device into a file at
        /// destination (a file, or a folder holding one file per device).
        /// </summary>
        public Task<List<UmbrellaCallbackResult>> RetrieveAsync(Action<(UmbrellaCallbackResult, RetrieveResult)> callback, List<DeviceData> devices,
            DeviceRetrieveProfile.OutputFileInfo.DestinationType destinationType, string destination, ConfigurationControl config, CancellationToken cancelToken,
            bool bUseNodeName = true, List<DeployData.RetrieveItem> items = null, string devicePassword = null, bool addWriteToOutput = false,
            DeployOptions options = null, DeviceSpecificSettings deviceSpecificSettings = null, bool needOutputFile = true)
        {
            // A FilePath destination is used as given; otherwise each device's file gets the edpk
            // extension, given without its dot.
            var extension = destinationType == DeviceRetrieveProfile.OutputFileInfo.DestinationType.FilePath ? string.Empty : DeployData.EXT_EDPK.TrimStart('.');
            var output = new DeviceRetrieveProfile.OutputFileInfo(destinationType, destination, extension, addWriteToOutput);
            var profiles = devices.Select(d =>
            {
                d.DevicePassword = devicePassword ?? d.DevicePassword;
                return new DeviceRetrieveProfile(d, CreateRetrieveQuery(items), output, devicePassword);
            }).ToList();
            // fullRetrieveEnabled is false because every profile already has a query.
            return RetrieveAsync(callback, profiles, config, cancelToken, bUseNodeName, false, options, deviceSpecificSettings, needOutputFile);
        }

        /// <summary>
        /// Brings each device back to the master setting file: its settings are read and compared,
        /// and only a device that differs is applied to (SettingRecoveryCommander).
        /// </summary>
        public async Task<List<UmbrellaCallbackResult>> RecoveryAsync(Action<UmbrellaCallbackResult> callback, List<DeviceData> devices, string devicePassword,
            FileInfo settingFile, ConfigurationControl config, CancellationToken cancelToken, bool bUseNodeName = true, string edpkPassword = null,
            DeviceSpecificSettings deviceSpecificSettings = null)
        {
            Prepare(config);
            var results = new Dictionary<Guid, UmbrellaCallbackResult>();
            var fileData = new SettingFileData(settingFile);
            // The master file is stripped once and that copy is shared by every device.
            if (deviceSpecificSettings != null && fileData.Exists)
            {
                fileData = new SettingFileData(settingFile.FullName, deviceSpecificSettings.RemoveFrom(fileData.Contents, DeployData.GetDataType(settingFile.FullName), edpkPassword));
            }
            var profiles = devices.Select(d =>
            {
                d.DevicePassword = devicePassword ?? d.DevicePassword;
                return new SettingProfile
                {
                    DeviceInformation = ToDeviceProfile(d, bUseNodeName, false),
                    SettingFileData = fileData,
                    SettingPassword = edpkPassword ?? string.Empty,
                    Profile = new DeviceSettingProfile(d, fileData, edpkPassword),
                };
            }).ToList();

            var commander = new SettingRecoveryCommander();
            commander.SettingRecoveryProcessed += (sender, e) =>
            {
                CallbackResult result;
                switch (e.Detail.Result)
                {
                    case SettingRecoveryCommander.RecoveryResult.ResultType.NoChange:
                        result = CallbackResult.DeviceSettingsAreTheSame;
                        break;
                    case SettingRecoveryCommander.RecoveryResult.ResultType.Modified:
                        result = CallbackResult.DeviceSettingsSuccess;
                        break;
                    case SettingRecoveryCommander.RecoveryResult.ResultType.Canceled:
                        result = CallbackResult.Canceled;
                        break;
                    default:
                        // Any comparison error makes the outcome DeviceSettingsFailed; otherwise
                        // the first error's kind decides.
                        result = e.Detail.Errors.Any(er => er.Type == SettingErrorInfo.ErrorType.ComparisonError)
                            ? CallbackResult.DeviceSettingsFailed : ToCallbackResult(ApplyResult.ResultType.Error, e.Detail.Errors);
                        break;
                }
                var callbackResult = new UmbrellaCallbackResult { MachineId = e.Profile.Profile.Device.MachineId, Result = result };
                lock (results)
                {
                    results[e.Profile.UniqueID] = callbackResult;
                }
                callback?.Invoke(callbackResult);
            };
            await commander.Execute(profiles, cancelToken, Path.Combine(Path.GetTempPath(), "recovery.log")).ConfigureAwait(false);
            return profiles.Select(p => results.TryGetValue(p.UniqueID, out var r) ? r : new UmbrellaCallbackResult { MachineId = p.Profile.Device.MachineId, Result = CallbackResult.Failure }).ToList();
        }

        /// <summary>
        /// Renews device certificates: each certificate file (PEM) in options.InputDir whose common
        /// name is that of a device certificate due for renewal (expired, or within options.Period
        /// days) and that expires later is installed through CertJob; with AddNewCertificate every
        /// file is installed. listedResults holds the devices' certificate lists
        /// (ListCertInfoManager); when it is empty the devices are listed first. Each device's list
        /// comes back with the new expiry dates and what is still to be done.
        /// </summary>
        public async Task<List<ManageCertCallbackResult>> ManageCertificateAsync(Action<ManageCertCallbackResult> callback, List<DeviceData> devices,
            ManageCertificateCommandOptions options, ConfigurationControl config, List<ManageCertCallbackResult> listedResults, CancellationToken cancelToken,
            CertificateType certificateType = CertificateType.Client)
        {
            // Given entries are used as they are and changed in place; an empty list makes the
            // devices be listed first, with options.Period.
            var listed = listedResults.Count != 0 ? listedResults
                : await ListCertInfoManager.ListCertInfoAsync(config, devices, options.Password, options.Period, certificateType).ConfigureAwait(false);
            var files = ReadCertificateFiles(options.InputDir);
            var snmpConfig = config.SectionSnmp.ConvertToSnmpConfig();
            var results = new List<ManageCertCallbackResult>();
            foreach (var entry in listed)
            {
                // An entry that isn't Success is passed on to the callback unchanged.
                if (entry.Result == CallbackResult.Success)
                {
                    var device = entry.DeviceData;
                    device.DevicePassword = options.Password ?? device.DevicePassword;
                    var certs = entry.CertInfoToDeployList ?? new List<CertificationInfoToDeploy>();
                    // A file is installed when AddNewCertificate is set, or when a certificate
                    // with its common name (any case) isn't Ok and expires before the file does.
                    // Each file makes its own CertJob call for this one device, hence [0].
                    foreach (var file in files.Where(f => options.AddNewCertificate || certs.Any(c => c.ExpireDateStatus != ExpireDateStatus.Ok
                        && string.Equals(c.CommonName, f.CommonName, StringComparison.OrdinalIgnoreCase) && f.ExpireDate > c.ExpireDate)))
                    {
                        var (jobResult, _) = (await new CertJob().CertJobAsync(null, new[] { new KeyValuePair<DeviceData, string>(device, file.FilePath) },
                            snmpConfig, cancelToken, CertJobType.InstallCert, config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename).ConfigureAwait(false))[0];
                        // Every certificate with that common name takes the new date and job
                        // result, Ok ones too. A name matching none, possible only with
                        // AddNewCertificate, gets a new entry.
                        var renewed = certs.Where(c => string.Equals(c.CommonName, file.CommonName, StringComparison.OrdinalIgnoreCase)).ToList();
                        if (renewed.Count == 0)
                        {
                            renewed.Add(new CertificationInfoToDeploy { IpAddress = device.Ip, NodeName = device.NodeName, CommonName = file.CommonName });
                            certs.Add(renewed[0]);
                        }
                        renewed.ForEach(c =>
                        {
                            c.NewExpireDate = file.ExpireDate;
                            c.WillUpdateBy = file.FilePath;
                            c.Result = jobResult.Result;
                        });
                        // The first failing job's result stays the entry's result; later jobs
                        // still run but don't replace it.
                        entry.Result = entry.Result == CallbackResult.Success ? jobResult.Result : entry.Result;
                    }
                    certs.ForEach(c => c.CheckExpireDateStatus(options.Period, true));
                    entry.CertInfoToDeployList = certs;
                }
                results.Add(entry);
                callback?.Invoke(entry);
            }
            return results;
        }

        /// <summary>The certificates (PEM) in a folder, with their common names and expiry dates; other files are passed over.</summary>
        private static List<CertificationInfoForFile> ReadCertificateFiles(string folder)
        {
            const string begin = "-----BEGIN CERTIFICATE-----", end = "-----END CERTIFICATE-----";
            var files = new List<CertificationInfoForFile>();
            // An empty or missing folder gives an empty list. A file that can't be read throws out
            // of the method.
            foreach (var path in string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? new string[0] : Directory.GetFiles(folder))
            {
                var text = File.ReadAllText(path);
                var start = text.IndexOf(begin, StringComparison.Ordinal);
                // Only the first certificate block of a file is read; a file without both markers
                // is skipped without a log.
                var stop = start < 0 ? -1 : text.IndexOf(end, start, StringComparison.Ordinal);
                if (stop < 0)
                {
                    continue;
                }
                try
                {
                    // Convert.FromBase64String ignores the line breaks inside the block. A body
                    // that isn't base64 or a certificate is logged and skipped.
                    var cert = new X509Certificate2(Convert.FromBase64String(text.Substring(start + begin.Length, stop - start - begin.Length)));
                    // NotAfter is local time, so ExpireDate carries the local offset;
                    // DateTimeOffset comparisons go by instant.
                    files.Add(new CertificationInfoForFile
                    {
                        FilePath = path,
                        CommonName = cert.GetNameInfo(X509NameType.SimpleName, false),
                        ExpireDate = new DateTimeOffset(cert.NotAfter),
                        PasswordError = false,
                    });
                }
                catch (Exception ex) when (ex is FormatException || ex is System.Security.Cryptography.CryptographicException)
                {
                    Logger.Error(LogCategory.CertJob, "Not a certificate: " + path);
                }
            }
            return files;
        }

        /// <summary>The engine reads SNMP and device search settings from these statics.</summary>
        private static void Prepare(ConfigurationControl config)
        {
            // These are process-wide statics, so the last call's settings are the ones left in
            // place. A null config gives the defaults.
            SnmpApplicationSettings.UpdateSnmpConfig(config?.SectionSnmp.ConvertToSnmpConfig() ?? new Common.Data.Snmp.SnmpConfig());
            DeviceSearchSettings.UpdateDeviceTarget(config ?? new ConfigurationControl());
        }

        /// <summary>A setting json naming the items to retrieve (all when items is null).</summary>
        private static SettingFileData CreateRetrieveQuery(List<DeployData.RetrieveItem> items)
        {
            // With no items list every RetrieveItem is named. AddressBook becomes address_book,
            // the rest their lower-case enum names; Distinct drops repeats. E.g. [AddressBook,
            // AddressBook] gives {"settings":{"address_book":{}}}.
            var names = (items ?? Enum.GetValues(typeof(DeployData.RetrieveItem)).Cast<DeployData.RetrieveItem>().ToList())
                .Select(i => i == DeployData.RetrieveItem.AddressBook ? "address_book" : i.ToString().ToLowerInvariant());
            var settings = new JObject(names.Distinct().Select(n => new JProperty(n, new JObject())));
            return new SettingFileData("retrieve" + DeployData.EXT_JSON, Encoding.UTF8.GetBytes(new JObject(new JProperty("settings", settings)).ToString(Formatting.None)));
        }

        private static DeviceProfile ToDeviceProfile(DeviceData device, bool useNodeName, bool useIpv6)
        {
            var profile = device.ToDeviceProfile();
            // Node names are resolved only off USB and when one is set; an empty answer keeps the
            // address from the device data.
            if (useNodeName && !string.IsNullOrEmpty(device.NodeName) && profile.Interface.Connection != DeviceInterface.ConnectionType.USB)
            {
                var ip = IpUtil.GetIpAddressByHost(device.NodeName, useIpv6);
                profile.Interface.IPAddress = string.IsNullOrEmpty(ip) ? profile.Interface.IPAddress : ip;
            }
            return profile;
        }

        private static CallbackResult ToCallbackResult(ApplyResult result)
        {
            return result == null ? CallbackResult.Failure : ToCallbackResult(result.Result, result.Errors);
        }

        private static CallbackResult ToCallbackResult(RetrieveResult.ResultType result, List<SettingErrorInfo> errors)
        {
            // Any retrieve outcome other than Done or Canceled is treated as an error.
            return ToCallbackResult(result == RetrieveResult.ResultType.Done ? ApplyResult.ResultType.Done
                : result == RetrieveResult.ResultType.Canceled ? ApplyResult.ResultType.Canceled : ApplyResult.ResultType.Error, errors);
        }

        /// <summary>A task's outcome as the programs report it; an error by the first error's kind.</summary>
        private static CallbackResult ToCallbackResult(ApplyResult.ResultType result, List<SettingErrorInfo> errors)
        {
            if (result == ApplyResult.ResultType.Done)
            {
                return CallbackResult.Success;
            }
            if (result == ApplyResult.ResultType.Canceled)
            {
                return CallbackResult.Cancelled;
            }
            // Only the first error's kind counts; no errors, or a kind not listed, gives Failure.
            switch (errors?.FirstOrDefault()?.Type)
            {
                case SettingErrorInfo.ErrorType.AuthenticationError:
                case SettingErrorInfo.ErrorType.InvalidPassword:
                case SettingErrorInfo.ErrorType.WrongPassword:
                case SettingErrorInfo.ErrorType.ERR_AUTHENTICATE_FAILED:
                    return CallbackResult.InvalidPassword;
                case SettingErrorInfo.ErrorType.PasswordLock:
                case SettingErrorInfo.ErrorType.AccountLocked:
                    return CallbackResult.PasswordLock;
                case SettingErrorInfo.ErrorType.InvalidSettingFile:
                    return CallbackResult.InvalidDeploySettingFile;
                case SettingErrorInfo.ErrorType.FileNotFound:
                    return CallbackResult.FileNotFound;
                case SettingErrorInfo.ErrorType.InvalidDevice:
                    return CallbackResult.UnsupportedDevice;
                case SettingErrorInfo.ErrorType.MismatchSerialNumber:
                    return CallbackResult.SerialNumberMismatch;
                case SettingErrorInfo.ErrorType.DeviceBusy:
                    return CallbackResult.DeviceBusy;
                case SettingErrorInfo.ErrorType.ERR_DEVICE_NETWORK_UNREACHABLE:
                case SettingErrorInfo.ErrorType.TransferError:
                    return CallbackResult.NetworkConnectFailed;
                case SettingErrorInfo.ErrorType.UserCanceled:
                    return CallbackResult.Cancelled;
                default:
                    return CallbackResult.Failure;
            }
        }
    }
}

/*
 * Reads a deployment profile file, possibly a password-protected zip, checks every setting-file
 * path and package password it names, and then either deploys each row's setting file to its
 * device through Deploy.DeployAsync or writes a per-device file to an output directory.
 * CreateMapplyProfiles chains ReadDeploymentProfile and ValidateDeploymentProfileFormat, and it
 * returns profiles only with a Valid status. ExecuteByDeploymentFilePathAsync builds the profiles
 * and hands them to ExecuteByMapplyProfilesAsync, which matches devices to profiles and merges the
 * per-device outcomes. On the instance path, RemoveInValidProfiles is the step that fills
 * SettingFileData, and CopyUniqueFileToOutputDir skips any profile that lacks it.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Deploy;

namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    public class MapplyManager : McommonManager
    {
        private const string Comma = ",";

        /// <summary>
        /// The base option check runs first, and its tuple is returned unchanged when it fails.
        /// Only then is --createfileonly checked, which requires an output directory.
        /// </summary>
        public static (bool success, string failureMessage, AppLayerResult appLayerResult) IsValidSubOptions(MapplyCommandOptions mapplyCommandOptions)
        {
            if (mapplyCommandOptions == null)
            {
                throw new ArgumentNullException(nameof(mapplyCommandOptions));
            }

            var optionsCheck = ((MultiCommonOption)mapplyCommandOptions).IsValid();
            if (!optionsCheck.result)
            {
                return optionsCheck;
            }

            if (mapplyCommandOptions.CreateFileOnly && mapplyCommandOptions.OutputDirPath == null)
            {
                return (false, $"You must specify an output path by --outputdir in the case you use --createfileonly.", 
                    AppLayerResult.InvalidParameter);
            }

            // The literal 0 converts implicitly to AppLayerResult and marks success.
            return (true, null, 0);
        }

        /// <summary>
        /// A profile whose unique file cannot be built is reported through WriteResultAction, and
        /// the loop goes on to the next one. Only an exception returns false, for example a null
        /// list (thrown inside the try), a failed directory creation or a failed write. In that
        /// case the list holds the exception message.
        /// </summary>
        public  (bool success, List<string> failureNodeNames) CopyUniqueFileToOutputDir(
            List<MapplyProfile> mapplyProfiles, string outputDir)
        {
            try
            {
                if (mapplyProfiles == null)
                {
                    throw new ArgumentNullException(nameof(mapplyProfiles));
                }

                var outputDirInfo = new DirectoryInfo(outputDir);
                if (!outputDirInfo.Exists)
                {
                    outputDirInfo.Create();
                }

                for (var i = 0; i < mapplyProfiles.Count; i++)
                {
                    var mapplyProfile = mapplyProfiles[i];
                    if (mapplyProfile.SettingFileData == null)
                    {
                        continue;
                    }

                    // The number comes from the list position, so it is 1-based and skipped
                    // profiles leave gaps. For example, the third profile gets the prefix
                    // "00003_".
                    var outputFileName = Path.Combine(outputDir, CreateOutputFileName(mapplyProfile, i + 1));
                    (bool success, string failureMessage) = UniqueFileCreator.CreateUniqueFile(mapplyProfile);
                    if (!success)
                    {
                        WriteResultAction(mapplyProfile, failureMessage);
                    }
                    else
                    {
                        FileUtil.WriteAllBytes(outputFileName, mapplyProfile.SettingFileData.Contents);
                        mapplyProfile.ResultOutputFilePath = Path.GetFullPath(outputFileName);
                    }
                }
                return (true, null);
            }
            catch (Exception e)
            {
                return (false, new List<string> { e.Message });
            }
        }
        
        /// <summary>
        /// Devices are found per profile, and profiles whose search fails are dropped silently.
        /// Each device takes its password from its own profile. The devices are then split by
        /// whether they were found by node name or by IP address. Duplicates are checked before any
        /// deployment starts. The two groups are deployed one after the other, each waited on
        /// synchronously, inside one secure-connection session that ends when both have finished.
        /// </summary>
        public void Execute(List<MapplyProfile> mapplyProfiles, DeployOptions options,
            Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config)
        {
            if (mapplyProfiles == null)
            {
                throw new ArgumentNullException(nameof(mapplyProfiles));
            }

            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            var profiles4NodeName = new List<DeviceSettingProfile>();
            var profiles4IpAddress = new List<DeviceSettingProfile>();
            var devices = new List<DeviceData>();

            mapplyProfiles.ForEach(mapplyProfile =>
            {
                var searchResult = SearchDevice(mapplyProfile, config);
                // SearchDevice returns a nested tuple, (success, (device, foundByNodeName)), which
                // is flattened here.
                var (success, device, searchByNodeName) = (searchResult.Item1, searchResult.Item2.Item1,
                    searchResult.Item2.Item2);
                if (!success)
                {
                    return;
                }

                devices.Add(device);
                device.DevicePassword = mapplyProfile.DevicePassword;
                (searchByNodeName ? profiles4NodeName : profiles4IpAddress).Add(new DeviceSettingProfile(device,
                    mapplyProfile.SettingFileData, mapplyProfile.PackagePassword));
            });

            ExitIfDuplicateDevices(devices);

            var settingCommunicationMode = Control.Deploy.SettingCommunicationMode.SecureConnection;

            using (var tokenSource = new CancellationTokenSource())
            using (new Control.Deploy.PhoenixSessionManager.PhoenixSessionManagerMaintainer(settingCommunicationMode))
            {
                new Umbrella.PF.BusinessLogic.Deploy.Deploy().DeployAsync(result =>
                {
                    // The result is mapped back to the first profile with the same node name. If
                    // two profiles share a name, the earlier one receives the notification, and if
                    // none matches, First throws.
                    OnNotify(mapplyProfiles.First(m => m.NodeName == result.Profile.Device.NodeName), result.Result);
                }, profiles4NodeName, config, tokenSource.Token, true, options).Wait();

                new Umbrella.PF.BusinessLogic.Deploy.Deploy().DeployAsync(result =>
                {
                    // Both addresses are parsed before they are compared, so different textual
                    // forms of the same address still match, for example "::1" and
                    // "0:0:0:0:0:0:0:1".
                    OnNotify(mapplyProfiles.First(m => IPAddress.Parse(m.IpAddress).Equals(IPAddress.Parse(result.Profile.Device.Ip))), result.Result);
                }, profiles4IpAddress, config, tokenSource.Token, false, options).Wait();
            }
        }
                
        /// <summary>
        /// If the profile file fails any check, the failure is logged and every device gets
        /// InvalidDeploymentProfileFileValue. In that case callbackAction is never invoked and no
        /// deployment runs.
        /// </summary>
        public static async Task<List<UmbrellaCallbackResult>> ExecuteByDeploymentFilePathAsync(List<DeviceData> deviceDataList,
            string deploymentProfilePath, string zipPassword, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config,
            bool bUseNodeName, Action<DeployResult> callbackAction, string delimiter, CancellationToken cancelToken)
        {
            ValidateDeploymentProfileResult readResult;
            List<MapplyProfile> profiles;
            (readResult, profiles) = CreateMapplyProfiles(deploymentProfilePath, zipPassword, delimiter);
            if (readResult != 0)
            {
                Logger.Error(LogCategory.Application, "Can't read Deployment Profile(file = " + deploymentProfilePath + "), error = " + Enum.GetName(typeof(ValidateDeploymentProfileResult), readResult) + ")");
                return deviceDataList.Select(device => new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.InvalidDeploymentProfileFileValue }).ToList();
            }

            return await ExecuteByMapplyProfilesAsync(deviceDataList, profiles, config, bUseNodeName, callbackAction, delimiter, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Every profile first gets a SettingFileData built from its OriginalFilePath, with
        /// UniqueValues as the replacement map. After that, each device is settled in one of three
        /// ways: it is reported as OtherModel, it is queued for deployment, or it is reported as
        /// NoPasswordSet. Devices settled without deployment are reported through callbackAction
        /// and are also recorded in the returned list.
        /// </summary>
        public static async Task<List<UmbrellaCallbackResult>> ExecuteByMapplyProfilesAsync(List<DeviceData> deviceDataList, List<MapplyProfile> mapplyProfiles, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config,
            bool bUseNodeName, Action<DeployResult> callbackAction, string delimiter, CancellationToken cancelToken)
        {
            foreach (var mapplyProfile in mapplyProfiles)
            {
                Dictionary<string, string> replacementInfo = new Dictionary<string, string>();
                // Dictionary.Add throws on a repeated key, so one profile with a duplicate
                // unique-value key aborts the whole call.
                mapplyProfile.UniqueValues.ForEach(keyValue => replacementInfo.Add(keyValue.key, keyValue.value));
                mapplyProfile.SettingFileData = new SettingFileData(new FileInfo(mapplyProfile.OriginalFilePath), null, replacementInfo);
            }

            var settings = new List<DeviceSettingProfile>();
            var notFoundResults = new List<UmbrellaCallbackResult>();

            foreach (var device in deviceDataList)
            {
                // When several profiles match a device, the earliest one in the list is used.
                MapplyProfile profile = mapplyProfiles.FirstOrDefault(profile => profile.IsMatch(device));
                // The support check runs before the null check. When no profile matches, the file
                // name is null and the device can still be reported as NotSupportedModel rather than
                // NoPasswordSet.
                if (!IsMapplySupported(device, profile?.SettingFileData.FullName))
                {
                    callbackAction.Invoke(new DeployResult(device.MachineId, CallbackResult.OtherModel, null, null));
                    notFoundResults.Add(new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.OtherModel });
                    continue;
                }

                if (profile != null)
                {
                    device.DevicePassword = profile.DevicePassword;
                    settings.Add(new DeviceSettingProfile(device, profile.SettingFileData, profile.PackagePassword));
                    continue;
                }

                callbackAction.Invoke(new DeployResult(device.MachineId, CallbackResult.NoPasswordSet, null, null));
                notFoundResults.Add(new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.NoPasswordSet });
            }

            // Deployment uses default DeployOptions plus the device-specific settings file from
            // AppInfo. The same callbackAction also receives the results of the deployed devices.
            var deployResults = await new Umbrella.PF.BusinessLogic.Deploy.Deploy().DeployAsync(callbackAction, settings, config, cancelToken
                , bUseNodeName, new Umbrella.PF.BusinessLogic.Deploy.DeployOptions(), new Umbrella.PF.BusinessLogic.Deploy.Deploy.DeviceSpecificSettings(AppInfo.DeviceSpecificSettingsFilePath)
                ).ConfigureAwait(false);

            // The unsupported and unmatched devices come first, followed by the deploy results, so
            // the list does not follow the order of deviceDataList.
            var results = notFoundResults.Concat(deployResults.Select(deployResult => new UmbrellaCallbackResult { MachineId = deployResult.MachineId, Result = deployResult.Result })).ToList();
            return results;
        }

        private static bool IsMapplySupported(DeviceData device, string filename)
        {
            // A device qualifies only if it is on the network, passes the deploy check
            // for this file, and is not of the ODM deployment type.
            return device.CommunicationType == CommunicationType.Network && Umbrella.PF.BusinessLogic.Deploy.Deploy.IsDeploySupported(device, filename) && !device.IsSupportOdmTypeDeployment;
        }

        /// <summary>
        /// Profiles that fail the path or password check are reported and left out. The valid ones
        /// get their SettingFileData attached, the same way as in ExecuteByMapplyProfilesAsync. The
        /// input objects are mutated, and a new list is returned.
        /// </summary>
        public List<MapplyProfile> RemoveInValidProfiles(IEnumerable<MapplyProfile> mapplyProfiles)
        {
            if (mapplyProfiles == null)
            {
                throw new ArgumentNullException(nameof(mapplyProfiles));
            }

            var validMapplyProfiles = new List<MapplyProfile>();
            foreach (var mapplyProfile in mapplyProfiles)
            {
                if (!IsValidFilePathValue(mapplyProfile))
                {
                    WriteResultAction(mapplyProfile, "This file and/or this package password are not right.");
                    continue;
                }

                Dictionary<string, string> replacementInfo = new Dictionary<string, string>();
                mapplyProfile.UniqueValues.ForEach(keyValue => replacementInfo.Add(keyValue.key, keyValue.value));
                mapplyProfile.SettingFileData = new SettingFileData(new FileInfo(mapplyProfile.OriginalFilePath), null, replacementInfo);
                validMapplyProfiles.Add(mapplyProfile);
            }
            return validMapplyProfiles;
        }

        /// <summary>
        /// Reading and validation are two stages, and the first non-Valid status from either one is
        /// returned, with null profiles.
        /// </summary>
        public static (ValidateDeploymentProfileResult result, List<MapplyProfile> profiles) CreateMapplyProfiles(string filePath, string password = "", string delimiter = Comma)
        {
            (ValidateDeploymentProfileResult result, MapplyProfileManager mapplyProfileManager) = ReadDeploymentProfile(filePath, password, delimiter);
            if (result != ValidateDeploymentProfileResult.Valid)
            {
                return (result, null);
            }

            return ValidateDeploymentProfileFormat(mapplyProfileManager);
        }

        /// <summary>
        /// The file's existence and readability are checked before it is parsed, so those failures
        /// get their own statuses instead of InvalidFormat.
        /// </summary>
        private static (ValidateDeploymentProfileResult result, MapplyProfileManager mapplyProfileManager) ReadDeploymentProfile(string filePath, string password, string delimiter)
        {
            if (!File.Exists(filePath))
            {
                return (ValidateDeploymentProfileResult.NotExist, null);
            }

            if (!IsFileAccesible(filePath))
            {
                return (ValidateDeploymentProfileResult.CanNotAccess, null);
            }

            MapplyProfileManager mapplyProfileManager;
            try
            {
                MapplyCommandOptions commandOptions = new MapplyCommandOptions
                {
                    ProfileFilePath = filePath,
                    ProfilePassword = password,
                };
                mapplyProfileManager = new MapplyProfileManager(commandOptions, delimiter);
            }
            catch (ZipException)
            {
                // This handler comes before the general catch, so every zip error is reported as a
                // wrong zip password, and any other parse failure becomes InvalidFormat.
                return (ValidateDeploymentProfileResult.InvalidZipPassword, null);
            }
            catch (Exception)
            {
                return (ValidateDeploymentProfileResult.InvalidFormat, null);
            }
            return (ValidateDeploymentProfileResult.Valid, mapplyProfileManager);
        }

        /// <summary>
        /// The rows are deduplicated by (path, password), so each file and password pair is checked
        /// only once. For example, 100 rows that name the same .edpk with the same password cause a
        /// single password check. The checks run in order: path value, then readability, then .edpk
        /// password, and the first category that fails sets the status.
        /// </summary>
        private static (ValidateDeploymentProfileResult result, List<MapplyProfile> profiles) ValidateDeploymentProfileFormat(MapplyProfileManager mapplyProfileManager)
        {
            if (!mapplyProfileManager.IsValidProfile())
            {
                return (ValidateDeploymentProfileResult.InvalidFormat, null);
            }

            (List<McommonProfile> profiles, string errorMessage) = mapplyProfileManager.CreateProfiles(true);
            if (profiles == null)
            {
                Logger.Error(LogCategory.Application, errorMessage);
                return (ValidateDeploymentProfileResult.InvalidFormat, null);
            }

            var mapplyProfiles = profiles.Select(p => p as MapplyProfile).ToList();
            var distinctMapplyProfiles = mapplyProfiles.GroupBy(profile => (profile?.OriginalFilePath, profile?.PackagePassword))
                .Select(s => s.First()).ToList();

            if (distinctMapplyProfiles.Any(profile => !IsValidFilePathValue(profile)))
            {
                return (ValidateDeploymentProfileResult.ContainsInvalidEdpkPath, null);
            }
            if (distinctMapplyProfiles.Any(profile => !IsFileAccesible(profile.OriginalFilePath)))
            {
                return (ValidateDeploymentProfileResult.ContainsNotAccesibleEdpkPath, null);
            }
            // Only .edpk packages have their password verified here. For .eldpk,
            // IsValidFilePathValue only requires the password to be non-empty.
            if (distinctMapplyProfiles.Any(profile => Path.GetExtension(profile.OriginalFilePath).ToLower() == ".edpk" && !FilePackager.CheckEdpkPassword(profile.OriginalFilePath, profile.PackagePassword)))
            {
                return (ValidateDeploymentProfileResult.ContainsInvalidEdpkPassword, null);
            }

            // All profiles are returned, duplicates included, not the deduplicated list.
            return (ValidateDeploymentProfileResult.Valid, mapplyProfiles);
        }

        /// <summary>
        /// A path is rejected if Path.GetFullPath throws, if its lower-cased extension is not on
        /// the list, if it is a .edpk or .eldpk without a package password, or if the file does not
        /// exist. For example, "x.EDPK" with an empty password fails.
        /// </summary>
        private static bool IsValidFilePathValue(MapplyProfile mapplyProfile)
        {
            bool IsValidSettingFileExtension(string ext)
            {
                return ext == ".edpk" || ext == ".dpk" || ext == ".json" || ext == ".eldpk" || ext == ".ldpk";
            }
            try
            {
                Path.GetFullPath(mapplyProfile.OriginalFilePath);
            }
            catch
            {
                return false;
            }
            if (!IsValidSettingFileExtension(Path.GetExtension(mapplyProfile.OriginalFilePath).ToLower()))
            {
                return false;
            }
            if (Path.GetExtension(mapplyProfile.OriginalFilePath).ToLower() == ".edpk" || Path.GetExtension(mapplyProfile.OriginalFilePath).ToLower() == ".eldpk")
            {
                if (string.IsNullOrEmpty(mapplyProfile.PackagePassword))
                {
                    return false;
                }
            }
            if (!File.Exists(mapplyProfile.OriginalFilePath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// FileShare.ReadWrite lets a file that another process holds open for writing still count
        /// as readable. Any exception counts as not readable.
        /// </summary>
        private static bool IsFileAccesible(string filePath)
        {
            try
            {
                using (File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { }
                return true;
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// The name is the node name, or the IP address if there is no node name, or an empty
        /// string if there is neither. Characters that are invalid in file names become '_'. The
        /// index is zero-padded to five digits using the invariant culture, and the extension comes
        /// from SettingFileData. For example, index 12 and node "a/b" give "00012_a_b" followed by
        /// the extension. PadLeft never truncates, so index 123456 keeps all six digits.
        /// </summary>
        private static string CreateOutputFileName(MapplyProfile mapplyProfile, int index)
        {
            var name = !string.IsNullOrEmpty(mapplyProfile.NodeName) ? mapplyProfile.NodeName : mapplyProfile.IpAddress;
            name ??= "";
            var title = name;
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                title = title.Replace(invalidChar, '_');
            }
            
            return $"{index.ToString(CultureInfo.InvariantCulture).PadLeft(5, '0')}_{title}{mapplyProfile.SettingFileData.Extension}";
        }

        protected override bool IsSpecifiedOutputDir(IMultiCommonOption option)
        {
            if (option == null)
            {
                throw new ArgumentNullException(nameof(option));
            }
            // The output directory counts as specified whenever OutputDirPath is non-null, even
            // when it is an empty string.
            return (option as MapplyCommandOptions).OutputDirPath != null;
        }
    }
}

/*
 * Imports discovery automation entries and the profiles and smart filters they depend on from a
 * zip archive into the service. The zip is extracted to a random temporary folder. Setting.json
 * supplies profiles and filters, and DiscoveryAutomationData.Json supplies the entries. Each
 * referenced profile or filter is merged into the in-memory configuration, replacing one with the
 * same id and renaming on a name clash. Then the configuration is written to the ini file before
 * the entries are added to the database through DiscoveryAutomationManager. The private helpers do
 * the per-type id lookup, name lookup, name numbering and count limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.ServiceSetting;
using Umbrella.Common.Util;
using Umbrella.DataService.DiscoveryAutomationManager;

namespace Umbrella.BackgroundService.DiscoveryAutomation
{
    /// <summary>
    /// Stateless helper; all state lives in the passed configuration object, the database manager
    /// and the temporary folder created per call.
    /// </summary>
    public static class ImportDiscoveryAutomationData
    {
        #region Entry point

        /// <summary>
        /// Returns a success flag, a result code and the final names of the imported entries; the
        /// name list is returned on every path, so on failure it holds whatever was collected
        /// before the failing step.
        /// </summary>
        public static (bool,CallbackResult,List<string>) Import(ConfigurationControl config, string zipFileFullPathName, string iniFileFullPathName, string dbPath,
            string dbPassword = null)
        {
            Logger.Inform(LogCategory.Service, "Start Import DiscoveryAutomationData");
            var newDiscoveryAutomationDataName = new List<string>();

            // This check runs before the temporary folder and the manager exist, so this return
            // skips the cleanup and the end log in the finally block.
            if (!File.Exists(zipFileFullPathName))
            {
                Logger.Error(LogCategory.Service, "ZipFile does not exist");
                return (false,CallbackResult.ErrorNoImportZipFile,newDiscoveryAutomationDataName);
            }

            // GetRandomFileName gives a fresh folder name, so extracted files never mix with an
            // earlier import's files.
            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // The manager is disposed when the using block ends, which is after the finally block
            // has deleted the temporary folder.
            using (var manager = new DiscoveryAutomationManager(dbPath, dbPassword))
            {
                // The existing entries are read once, before any change, and are used later for
                // the 255 limit and for the name clash check.
                var discoveryAutomationDataList = manager.GetDiscoveryAutomationDataList(null);
                try
                {
                    //Failed to create folder
                    if (!DirectoryUtil.SafeCreateDirectory(tempPath))
                    {
                        Logger.Error(LogCategory.Service, "Failed to create Temporary Folder");
                        return (false, CallbackResult.Failed, newDiscoveryAutomationDataName);
                    }
                    ZipFile.ExtractToDirectory(zipFileFullPathName, tempPath);

                    //Deserialize Setting
                    var configProfiles =
                        JsonUtil.Deserialize<ConfigProfiles>(File.ReadAllText(Path.Combine(tempPath, "Setting.json")));
                    
                    //Failed to deserialize
                    if (configProfiles == null)
                    {
                        Logger.Error(LogCategory.Service, "Setting.json Error");
                        return (false,CallbackResult.ReadFileFailed,newDiscoveryAutomationDataName);
                    }
                    
                    //Check Number Of Profiles
                    if (!ValidateNumberOfProfile(config, configProfiles))
                    {
                        return (false,CallbackResult.NumberOfConfigurationIssue, newDiscoveryAutomationDataName);
                    }
                    
                    // Only the smart filter list gets an explicit null check later; a null list
                    // here makes the FirstOrDefault lookup throw, which the general catch turns
                    // into Failed.
                    var importDeviceLogProfiles = configProfiles.DeviceLogProfiles;
                    var importDeviceStatusProfiles = configProfiles.DeviceStatusProfiles;
                    var importStaticGroups = configProfiles.StaticGroups;
                    var importSmartFilter = configProfiles.SmartFilters;

                    //Deserialize DiscoveryAutomationData
                    var importDACollection = JsonUtil.Deserialize<List<DiscoveryAutomationData>>(
                        File.ReadAllText(Path.Combine(tempPath, "DiscoveryAutomationData.Json")));

                    //Failed to deserialize
                    if (importDACollection == null)
                    {
                        Logger.Error(LogCategory.Service, "DiscoveryAutomationData.Json Error");
                        return (false, CallbackResult.ReadFileFailed, newDiscoveryAutomationDataName);
                    }

                    //Number of DiscoveryAutomationData greater than 255
                    if (discoveryAutomationDataList.Count + importDACollection.Count > 255)
                    {
                        Logger.Error(LogCategory.Service, "Can not have more than 255 DiscoveryAutomationData");
                        return (false, CallbackResult.NumberOfConfigurationIssue, newDiscoveryAutomationDataName);
                    }

                    //No DiscoveryAutomationData
                    if (!importDACollection.Any())
                    {
                        Logger.Debug(LogCategory.Service, "No DiscoveryAutomationData in DiscoveryAutomationData.json");
                        return (false,CallbackResult.Succeeded,newDiscoveryAutomationDataName);
                    }

                    // From here on the SectionDeviceLogProfile, SectionDeviceStatusProfile,
                    // SectionStaticGroup and SectionSmartFilter lists of config are changed in
                    // place, so a return inside this loop leaves the changes made up to that point
                    // in the caller's object without writing them to the ini file.
                    foreach (var data in importDACollection)
                    {
                        //Reset DiscoveryAutomationID
                        data.DiscoveryAutomationId = null;

                        #region Import Profiles and Filters

                        // Every apply action must point by ProfileId at a profile of its kind in
                        // Setting.json; a single missing one aborts the whole import.
                        foreach (var applyAction in data.ApplyActions)
                        {
                            switch (applyAction.ProfileType)
                            {
                                case ProfileType.DeviceLogProfile:
                                    //Check whether deserialized profile exists
                                    var deviceLogProfile =
                                        importDeviceLogProfiles.FirstOrDefault(x =>
                                            x.Id == applyAction.ProfileId);
                                    
                                    //Profile does not exist
                                    if (deviceLogProfile == null)
                                    {
                                        Logger.Error(LogCategory.Service, 
                                            $"Profile does not exist (ProfileType : {applyAction.ProfileType}, ProfileId : {applyAction.ProfileId}, ProfileName : {applyAction.ProfileName})");
                                        return (false, CallbackResult.NoProfileFoundInJson, newDiscoveryAutomationDataName);
                                    }
                                    
                                    //Remove if Duplicate Profile Id
                                    if (CheckDuplicateProfileId(config, applyAction.ProfileId, applyAction.ProfileType))
                                    {
                                        var duplicateProfile =
                                            config.SectionDeviceLogProfile.FirstOrDefault(x =>
                                                x.Id == applyAction.ProfileId);
                                        config.SectionDeviceLogProfile.Remove(duplicateProfile);
                                    }
                                    //Add index
                                    if (CheckDuplicateProfileName(config, deviceLogProfile.Name, applyAction.ProfileType))
                                    {
                                        var newName = AddIndexToProfileName(config,deviceLogProfile.Name,applyAction.ProfileType);
                                        deviceLogProfile.CheckAndSet(x=>x.Name,newName);
                                    }
                                    
                                    //Add Profile
                                    config.SectionDeviceLogProfile.Add(deviceLogProfile);
                                    break;
                                
                                case ProfileType.DeviceStatusProfile:
                                    //Check whether deserialized profile exists
                                    var deviceStatusProfile =
                                        importDeviceStatusProfiles.FirstOrDefault(x =>
                                            x.Id == applyAction.ProfileId);
                                    
                                    //Profile does not exist
                                    if (deviceStatusProfile == null)
                                    {
                                        Logger.Error(LogCategory.Service,
                                            $"Profile does not exist (ProfileType : {applyAction.ProfileType}, ProfileId : {applyAction.ProfileId}, ProfileName : {applyAction.ProfileName})");
                                        return (false,CallbackResult.NoProfileFoundInJson, newDiscoveryAutomationDataName);
                                    }
                                    
                                    //Remove if Duplicate Profile Id
                                    if (CheckDuplicateProfileId(config, applyAction.ProfileId, applyAction.ProfileType))
                                    {
                                        var duplicateProfile =
                                            config.SectionDeviceStatusProfile.FirstOrDefault(x =>
                                                x.Id == applyAction.ProfileId);
                                        config.SectionDeviceStatusProfile.Remove(duplicateProfile);
                                    }
                                    //Add index
                                    if (CheckDuplicateProfileName(config, deviceStatusProfile.Name,
                                        applyAction.ProfileType))
                                    {
                                        var newName =
                                            AddIndexToProfileName(config, deviceStatusProfile.Name, applyAction.ProfileType);
                                        deviceStatusProfile.CheckAndSet(x => x.Name, newName);
                                    }
                                    
                                    //Add Profile
                                    config.SectionDeviceStatusProfile.Add(deviceStatusProfile);
                                    break;
                                
                                // Static groups follow the same replace, rename and add steps as
                                // the profiles above, but their name is held in GroupName instead
                                // of Name.
                                case ProfileType.StaticGroup:
                                    //Check whether deserialized profile exists
                                    var staticGroup =
                                        importStaticGroups.FirstOrDefault(x =>
                                            x.Id == applyAction.ProfileId);

                                    // Profile does not exist
                                    if (staticGroup == null)
                                    {
                                        Logger.Error(LogCategory.Service,
                                            string.Format(
                                                "Profile does not exist (ProfileType : {0}, ProfileId : {1}, ProfileName : {2})",
                                                applyAction.ProfileType, applyAction.ProfileId,
                                                applyAction.ProfileName));
                                        return (false, CallbackResult.NoProfileFoundInJson, newDiscoveryAutomationDataName);
                                    }
                                    
                                    //Remove if Duplicate Profile Id
                                    if (CheckDuplicateProfileId(config, applyAction.ProfileId, applyAction.ProfileType))
                                    {
                                        var duplicateProfile =
                                            config.SectionStaticGroup.FirstOrDefault(x =>
                                                x.Id == applyAction.ProfileId);
                                        config.SectionStaticGroup.Remove(duplicateProfile);
                                    }
                                    //Add index
                                    if (CheckDuplicateProfileName(config, staticGroup.GroupName,
                                        applyAction.ProfileType))
                                    {
                                        var newName =
                                            AddIndexToProfileName(config, staticGroup.GroupName, applyAction.ProfileType);
                                        staticGroup.CheckAndSet(x => x.GroupName, newName);
                                    }
                                    
                                    //Add Profile
                                    config.SectionStaticGroup.Add(staticGroup);
                                    break;
                                // Any other profile kind stops the import with Failed, even if
                                // earlier actions were already merged.
                                default:
                                    return (false, CallbackResult.Failed,newDiscoveryAutomationDataName);
                            }
                            
                        }
                        
                        // Import Smart Filter for target
                        foreach (var filter in data.TargetDeviceFilters)
                        {
                            // Only SmartFilter targets refer to objects carried in Setting.json;
                            // other filter types are kept as they are.
                            if (filter.Type != TargetDeviceFilterType.SmartFilter)
                                continue;
                            
                            //Failed to deserialize
                            if (importSmartFilter == null)
                            {
                                Logger.Error(LogCategory.Service,$"Failed to Deserialize SmartFilter (SmartFilter Id : {filter.Filter}, SmartFilter Name : {filter.SmartFilterName})");
                                return (false,CallbackResult.NoProfileFoundInJson,newDiscoveryAutomationDataName);
                            }

                            //No smart filter
                            var targetFilter = importSmartFilter.FirstOrDefault(x => x.Id == filter.Filter);
                            if (targetFilter == null)
                            {
                                Logger.Error(LogCategory.Service,$"SmartFilter does not exist (SmartFilter Id : {filter.Filter}, SmartFilter Name : {filter.SmartFilterName})");
                                return (false,CallbackResult.NoProfileFoundInJson,newDiscoveryAutomationDataName);
                            }

                            //Remove if Duplicate Profile Id
                            if (config.SectionSmartFilter.Any(x => x.Id == targetFilter.Id))
                            {
                                var duplicateFilter =
                                    config.SectionSmartFilter.FirstOrDefault(x =>x.Id == targetFilter.Id);
                                config.SectionSmartFilter.Remove(duplicateFilter);
                            }

                            //Add index to filter name
                            var originalName = targetFilter.GroupName;
                            var i = 1;
                            // The suffix is always built from the original name and is not added
                            // to the current name; for example, with F and F(1) already present
                            // the name becomes F(1), then F(2), and the loop stops at F(2).
                            while (config.SectionSmartFilter.Any(x => x.GroupName == targetFilter.GroupName))
                            {
                                //add index
                                targetFilter.CheckAndSet(x => x.GroupName, originalName + $"({i})");
                                i++;
                            }
                            
                            //Add Filter
                            config.SectionSmartFilter.Add(targetFilter);
                        }
                        
                        #endregion

                        #region Rename Discovery Automation Data

                        var j = 1;
                        var originalDataName = data.Name;
                        // Names are compared only with entries already in the database, so two
                        // imported entries that share a name are not checked against each other
                        // and can end up with the same name.
                        while (discoveryAutomationDataList.FirstOrDefault(x => x.Name == data.Name) != null)
                        {
                            //Add index
                            data.Name = originalDataName +$"({j})";
                            j++;
                        }

                        // The recorded name is the one after numbering; for example, an imported
                        // Scan with Scan already stored becomes Scan(1).
                        newDiscoveryAutomationDataName.Add(data.Name);
                        #endregion
                    }
                    
                    // Save Setting into ini
                    if ((CallbackResult)ServiceSettingManager.SetSettingData(config, iniFileFullPathName).Item1 !=
                        CallbackResult.Succeeded)
                    {
                        Logger.Error(LogCategory.Service, "Failed to import Profiles into setting.ini");
                        return (false, CallbackResult.NumberOfConfigurationIssue, newDiscoveryAutomationDataName);
                    }

                    //Change profile name into new name and Add new Profiles to DiscoveryAutomationData/DiscoveryAutomationTarget
                    foreach (var data in importDACollection)
                    {
                        data.UpdateProfilesName(config);
                    }
                    
                    //Add Discovery Automation Data to Service
                    manager.AddDiscoveryAutomationData(importDACollection);
                    return (true, CallbackResult.Succeeded, newDiscoveryAutomationDataName);
                }
                catch (IOException e)
                {
                    Logger.Error(LogCategory.Service, e.Message ?? "");
                    return (false,CallbackResult.ReadFileFailed, newDiscoveryAutomationDataName);
                }
                catch (Exception e)
                {
                    Logger.Error(LogCategory.Service, e.Message ?? "");
                    return (false, CallbackResult.Failed, newDiscoveryAutomationDataName);
                }
                finally
                {
                    // The finally block runs on every return inside the try, including the early
                    // validation returns, so the extracted files are removed in all those cases.
                    if (Directory.Exists(tempPath))
                    {
                        Directory.Delete(tempPath, true);
                    }

                    Logger.Inform(LogCategory.Service, "End Import DiscoveryAutomationData");
                }
            }
        }
        #endregion

        #region Profile Filter ID & Name

        /// <summary>
        /// Check Duplicate Id In Service
        /// </summary>
        /// <param name="config"></param>
        /// <param name="profileId"></param>
        /// <param name="profileType"></param>
        /// <returns></returns>
        private static bool CheckDuplicateProfileId(ConfigurationControl config, string profileId, ProfileType profileType)
        {
            // Looks up the profile id in the section that matches the kind; any kind other than
            // the three handled falls through and reports no duplicate.
            switch (profileType)
            {
                case ProfileType.DeviceLogProfile:
                    if (config.SectionDeviceLogProfile.Any(x => x.Id == profileId))
                    {
                        return true;
                    }
                    break;
                case ProfileType.DeviceStatusProfile:
                    if (config.SectionDeviceStatusProfile.Any(x => x.Id == profileId))
                    {
                        return true;
                    }
                    break;
                case ProfileType.StaticGroup:
                    if (config.SectionStaticGroup.Any(x => x.Id == profileId))
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }
        
        /// <summary>
        /// Check Duplicate Name In Service
        /// </summary>
        /// <param name="config"></param>
        /// <param name="profileName"></param>
        /// <param name="profileType"></param>
        /// <returns></returns>
        private static bool CheckDuplicateProfileName(ConfigurationControl config, string profileName, ProfileType profileType)
        {
            // Compares against Name for log and status profiles and against GroupName for static
            // groups, in the current state of config, which already holds earlier imports.
            switch (profileType)
            {
                case ProfileType.DeviceLogProfile:
                    if (config.SectionDeviceLogProfile.Any(x => x.Name == profileName))
                    {
                        return true;
                    }
                    break;
                case ProfileType.DeviceStatusProfile:
                    if (config.SectionDeviceStatusProfile.Any(x => x.Name == profileName))
                    {
                        return true;
                    }
                    break;
                case ProfileType.StaticGroup:
                    if (config.SectionStaticGroup.Any(x => x.GroupName == profileName))
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }
        
        /// <summary>
        /// Add Index To Profile Name
        /// </summary>
        /// <param name="config"></param>
        /// <param name="profileName"></param>
        /// <param name="profileType"></param>
        /// <returns></returns>
        private static string AddIndexToProfileName(ConfigurationControl config, string profileName, ProfileType profileType)
        {
            // Numbering starts at 1 and is always built from the given base name; for example,
            // base X with X(1) and X(2) taken returns X(3), and an unhandled kind returns X(1)
            // without any lookup.
            var num = 1;
            var newName = profileName + $"({num})";
            switch (profileType)
            {
                case ProfileType.DeviceLogProfile:
                    while (config.SectionDeviceLogProfile.FirstOrDefault(x => x.Name == newName) != null)
                    {
                        num++;
                        newName = profileName + $"({num})";
                    }
                    break;
                case ProfileType.DeviceStatusProfile:
                    while (config.SectionDeviceStatusProfile.FirstOrDefault(x => x.Name == newName) != null)
                    {
                        num++;
                        newName = profileName + $"({num})";
                    }
                    break;
                case ProfileType.StaticGroup:
                    while (config.SectionStaticGroup.FirstOrDefault(x => x.GroupName == newName) != null)
                    {
                        num++;
                        newName = profileName + $"({num})";
                    }
                    break;
            }
            
            return newName;
        }
        
        /// <summary>
        /// Check Number Of Profile In Service Is Greater Than 255
        /// </summary>
        /// <param name="config"></param>
        /// <param name="configProfiles"></param>
        /// <returns></returns>
        private static bool ValidateNumberOfProfile(ConfigurationControl config, ConfigProfiles configProfiles)
        {
            // Each limit is checked only when the imported list is present; the sum of existing
            // and imported items is tested, so for example 200 stored plus 56 imported static
            // groups gives 256 and is rejected.
            if (configProfiles.StaticGroups != null && config.SectionStaticGroup.Count + configProfiles.StaticGroups.Count > 255)
            {
                Logger.Error(LogCategory.Service,$"Can not have more than {255} {"StaticGroup"}");
                return false;
            }

            if (configProfiles.DeviceLogProfiles != null && config.SectionDeviceLogProfile.Count + configProfiles.DeviceLogProfiles.Count > 255)
            {
                Logger.Error(LogCategory.Service,$"Can not have more than {255} {"DeviceLog.Profile"}");
                return false;
            }

            if (configProfiles.DeviceStatusProfiles != null && config.SectionDeviceStatusProfile.Count + configProfiles.DeviceStatusProfiles.Count > 255)
            {
                Logger.Error(LogCategory.Service,$"Can not have more than {255} {"DeviceStatus.Profile"}");
                return false;
            }

            // The smart filter limit comes from ConstMaxNumberOfProfile.MaxNumOfSmartFilter, while
            // the other three use 255 written directly.
            if (configProfiles.SmartFilters != null && config.SectionSmartFilter.Count + configProfiles.SmartFilters.Count > ConstMaxNumberOfProfile.MaxNumOfSmartFilter)
            {
                Logger.Error(LogCategory.Service,$"Can not have more than {255} {"SmartFilter"}");
                return false;
            }
            
            return true;
        }
        #endregion
    }
}

/*
 * Packages discovery automation entries, and the configuration sections they reference, into a zip
 * archive. Export walks each entry's apply actions and smart-filter target filters, looks up the
 * matching device log profiles, device status profiles, static groups and smart filters in the
 * configuration, and gathers them into a ConfigProfiles object. Before that object is serialized,
 * CreateExcludePropertyFilter parses the raw ini lines through ExtractNecessaryIniKeys to learn
 * which keys each profile actually sets, and the SetOutputHiddenItemFlag overloads adjust that
 * list and set flags on the profiles. RemoveUnnecessaryItem then strips the unset properties from
 * the JSON, and the result is written with the entry list into a temporary folder that is zipped
 * and then deleted.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Umbrella.BackgroundService.DiscoveryAutomation
{
    /// <summary>
    /// Stateless helper: all work goes through Export, and nothing is kept between calls apart from
    /// the flags set on profile objects taken from the configuration.
    /// </summary>
    public static class ExportDiscoveryAutomationData
    {
        /// <summary>
        /// Returns true with Success only when the zip file was written; every other outcome
        /// returns false with a result code, and (false, Success) means the entry list was empty.
        /// config must hold every profile and smart filter the entries reference, plus the ini
        /// lines those profiles came from.
        /// </summary>
        public static (bool, CallbackResult) Export(
           ConfigurationControl config,
           List<DiscoveryAutomationData> discoveryAutomationDataList,
           string zipFileFullPathName)
        {
            Logger.Inform(LogCategory.DISCOVERYAUTOMATION, "Start Export DiscoveryAutomationData");

            // The random name is only a path at this point; the folder is created below and
            // removed in the finally block on every return path, including the early ones.
            var tmpFolderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // Profiles are appended in reference order without de-duplication, so a profile
            // referenced by two entries appears twice in Setting.json.
            var profileList = new List<ConfigurationSectionDeviceLogProfile>();
            var profileList1 = new List<ConfigurationSectionDeviceStatusProfile>();
            var staticGroupList = new List<ConfigurationSectionStaticGroup>();
            var smartFilterList = new List<ConfigurationSectionSmartFilter>();
            try
            {
                //一時ファイルフォルダ格納フォルダを作成する
                if (!DirectoryUtil.SafeCreateDirectory(tmpFolderPath))
                {
                    Logger.Error(LogCategory.DISCOVERYAUTOMATION, "Failed to create Temporary Folder");
                    return (false, CallbackResult.UnknownError);
                }

                // Checked after the folder is created, so an empty list still creates and then
                // deletes the temporary folder; nothing is written and no zip is produced.
                if (!discoveryAutomationDataList.Any())
                {
                    Logger.Debug(LogCategory.DISCOVERYAUTOMATION, "No DiscoveryAutomationData");
                    return (false, CallbackResult.Success);
                }
                //リストからデータを取り出す
                foreach (var data in discoveryAutomationDataList)
                {
                    //ApplyAction
                    foreach (ApplyAction applyAction in data.ApplyActions)
                    {
                        // Each apply action names one profile by type and id; a reference missing
                        // from the configuration aborts the whole export with EmptyData rather
                        // than skipping the entry.
                        switch (applyAction.ProfileType)
                        {
                            case ProfileType.DeviceLog:

                                var deviceLogProfile = config.SectionDeviceLogProfile.FirstOrDefault(
                                    x => x.Id == applyAction.ProfileId);
                                if (deviceLogProfile == null)
                                {
                                    Logger.Error(LogCategory.DISCOVERYAUTOMATION,
                                        $"Profile does not exist (ProfileType : {applyAction.ProfileType}, ProfileId : {applyAction.ProfileId}, ProfileName : {applyAction.ProfileName})");
                                    return (false, CallbackResult.EmptyData);
                                }
                                profileList.Add(deviceLogProfile);
                                break;
                            case ProfileType.DeviceStatus:
                                var deviceStatusProfile = config.SectionDeviceStatusProfile.FirstOrDefault(
                                    x => x.Id == applyAction.ProfileId);
                                if (deviceStatusProfile == null)
                                {
                                    Logger.Error(LogCategory.DISCOVERYAUTOMATION,
                                        $"Profile does not exist (ProfileType : {applyAction.ProfileType}, ProfileId : {applyAction.ProfileId}, ProfileName : {applyAction.ProfileName})");
                                    return (false, CallbackResult.EmptyData);

                                }
                                profileList1.Add(deviceStatusProfile);
                                break;

                            case ProfileType.StaticGroup:
                                var staticGroup = config.SectionStaticGroup.FirstOrDefault(
                                    x => x.Id == applyAction.ProfileId);

                                if (staticGroup == null)
                                {
                                    Logger.Error(LogCategory.DISCOVERYAUTOMATION,
                                        $"Profile does not exist (ProfileType : {applyAction.ProfileType}, ProfileId : {applyAction.ProfileId}, ProfileName : {applyAction.ProfileName})");
                                    return (false, CallbackResult.EmptyData);
                                }
                                staticGroupList.Add(staticGroup);
                                break;
                            // Any ProfileType other than the three handled values aborts the
                            // export with UnknownError.
                            default:
                                return (false, CallbackResult.UnknownError);
                        }
                    }

                    //TargetDeviceFilter
                    foreach (TargetDeviceFilter filter in data.TargetDeviceFilters)
                    {
                        // Only SmartFilter-type target filters refer to a configuration section,
                        // with Filter holding the smart filter id; other filter types are exported
                        // only as part of the entry data.
                        if (filter.Type == TargetDeviceFilterType.SmartFilter)
                        {
                            var smartFilter = config.SectionSmartFilter.FirstOrDefault(
                                x => x.Id == filter.Filter);

                            if (smartFilter == null)
                            {
                                Logger.Error(LogCategory.DISCOVERYAUTOMATION,
                                    $"SmartFilter does not exist (SmartFilter Id : {filter.Filter}, SmartFilter Name : {filter.SmartFilterName})");
                                return (false, CallbackResult.EmptyData);
                            }
                            smartFilterList.Add(smartFilter);
                        }
                    }
                }

                //Jsonデータを作成する
                var configProfiles = new ConfigProfiles
                {
                    DeviceLogProfiles = profileList,
                    DeviceStatusProfiles = profileList1,
                    StaticGroups = staticGroupList,
                    SmartFilters = smartFilterList
                };

                // Must run before serialization: besides building the per-profile list of
                // properties to drop, it sets IsOutput flags on the device log and device status
                // profiles. Those are the same objects held in config, so the flags appear in the
                // JSON below and stay set on the configuration afterwards.
                var excludePropertyFilter =
                    CreateExcludePropertyFilter(configProfiles, config.IniFileLines);

                // null covers both a profile with no matching id block in the ini lines and any
                // exception while mapping ini keys to properties.
                if (excludePropertyFilter == null)
                {
                    Logger.Error(LogCategory.DISCOVERYAUTOMATION, "Failed to get unnecessary Ini keys");
                    return (false, CallbackResult.UnknownError);
                }

                var serializeSettings = new JsonSerializerSettings()
                {
                    ContractResolver = new EveryThingButBaseContractResolver(),
                };

                var jsonString = JsonUtil.Serialize(configProfiles, serializeSettings);

                // Drops from each serialized profile the properties whose keys were not set in
                // that profile's ini block, and drops top-level lists that are empty.
                var newJsonString = RemoveUnnecessaryItem(excludePropertyFilter, jsonString);

                if (newJsonString == null)
                {
                    Logger.Error(LogCategory.DISCOVERYAUTOMATION, "Failed to remove unnecessary Ini keys from JsonData");
                    return (false, CallbackResult.UnknownError);
                }

                // Setting.json holds the filtered profiles; the fresh temporary folder contains
                // only the two files written here when it is compressed.
                if (FileUtil.FileWrite(
                       Path.Combine(tmpFolderPath, "Setting.json"), newJsonString, Encoding.UTF8) !=
                   FileUtil.FileState.Success)
                {
                    Logger.Error(LogCategory.DISCOVERYAUTOMATION, "Failed to create Setting.json");
                    return (false, CallbackResult.UnknownError);
                }

                // The entry list itself is serialized unfiltered, with the default JsonUtil
                // settings.
                var discoveryAutomationJson = JsonUtil.Serialize(discoveryAutomationDataList);

                if (FileUtil.FileWrite(
                        Path.Combine(tmpFolderPath, "DiscoveryAutomationData.json"), discoveryAutomationJson, Encoding.UTF8) !=
                    FileUtil.FileState.Success)
                {
                    Logger.Error(LogCategory.DISCOVERYAUTOMATION, "Failed to create DiscoveryAutomationData.json");
                    return (false, CallbackResult.UnknownError);
                }

                //指定フォルダをZipフォルダに圧縮する
                var result = CompressUtil.Compress(tmpFolderPath, zipFileFullPathName).Item1;
                if (result != CompressUtil.CompressResult.Success)
                {
                    Logger.Error(LogCategory.DISCOVERYAUTOMATION, "Failed to compress into Zip file ");
                    return (false, CallbackResult.DirectoryWriteError);
                }

                return (true, CallbackResult.Success);
            }
            catch (Exception exception)
            {
                // Any exception from lookup, serialization, file writing or compression ends here
                // and is reported as UnknownError.
                Logger.Error(LogCategory.DISCOVERYAUTOMATION, exception.Message ?? "");
                return (false, CallbackResult.UnknownError);
            }
            finally
            {
                //一時フォルダを破棄する
                if (Directory.Exists(tmpFolderPath)) { Directory.Delete(tmpFolderPath, true); }
                Logger.Inform(LogCategory.DISCOVERYAUTOMATION, "End Export DiscoveryAutomationData");
            }
        }

        /// <summary>
        /// Collects the key/value pairs of every block whose header line is exactly
        /// [targetSectionName], one dictionary per block in file order. For DeviceLog.Profile it
        /// also collects the ids of blocks that end at a circuit definition line starting with
        /// &lt;...&gt;. A block ends at the next section header or circuit definition line.
        /// Example: the lines [StaticGroup], id=5, name=A, [StaticGroup], id=6 give {id:5, name:A}
        /// and then {id:6}, the second added by the check after the loop.
        /// </summary>
        private static (List<Dictionary<string, string>>, List<string>) ExtractNecessaryIniKeys(string[] iniFileLines, string targetSectionName)
        {
            var keyValues = new Dictionary<string, string>();
            var keyValueList = new List<Dictionary<string, string>>();
            var sectionName = string.Empty;
            // Holds the id of the current block, read from its id= line, so it can be recorded
            // when a circuit definition closes the block.
            var profileId = string.Empty;
            var profileIdList = new List<string>();
            const string sectionLineRegExp = "^[ \\t]*\\[.+\\]";
            const string circuitDefineLineRegExp = "^[ \\t]*<.+>.*";
            const string allSpaceLineRegExp = @"^[ \t]*$";
            const string commentLineRegExp = @"^[ \t]*[;#]";

            bool targetSectionExists = false;
            bool extract = false;

            var sectionRegex = new Regex(sectionLineRegExp);
            var circuitDefineRegex = new Regex(circuitDefineLineRegExp);
            var allSpaceRegex = new Regex(allSpaceLineRegExp);
            var commentRegex = new Regex(commentLineRegExp);

            foreach (var line in iniFileLines)
            {
                // sectionName tracks the most recent header of any section, trimmed and without
                // brackets; it is used only after the loop, to tell whether the file ended inside
                // a target block.
                Match sectionMatched = sectionRegex.Match(line);
                if (sectionMatched.Success)
                {
                    sectionName = sectionMatched.Value.Replace("[", string.Empty).Replace("]", string.Empty);
                    sectionName = sectionName.Trim();
                }
                // A target block starts only when the line equals [targetSectionName] exactly,
                // with no surrounding spaces, while the section regex above also accepts indented
                // headers.
                if (!extract && line == "[" + targetSectionName + "]")
                {
                    targetSectionExists = true;
                }
                // The header line itself is consumed here: a fresh dictionary is started and the
                // following lines are read into it.
                if (targetSectionExists)
                {
                    keyValues = new Dictionary<string, string>();
                    targetSectionExists = false;
                    extract = true;
                }
                else if (extract)
                {
                    // A new section or a circuit definition closes the current block, and the
                    // dictionary is stored even if it has no keys.
                    if (sectionRegex.Match(line).Success ||
                        circuitDefineRegex.Match(line).Success)
                    {
                        if (targetSectionName == "DeviceLog.Profile" &&
                            circuitDefineRegex.Match(line).Success)
                        {
                            //回路定義に値が入っている場合はプロファイルの出力対象となる
                            profileIdList.Add(profileId);
                        }

                        keyValueList.Add(keyValues);
                        extract = false;
                        // Consecutive target headers start the next block at once, because the
                        // branch at the top of the loop is skipped for this line while extract is
                        // still set.
                        if (line == "[" + targetSectionName + "]")
                        {
                            keyValues = new Dictionary<string, string>();
                            extract = true;
                        }
                    }
                    else if (!allSpaceRegex.Match(line).Success && !commentRegex.Match(line).Success)
                    {
                        // Blank lines and comment lines (starting with ; or # after optional
                        // spaces) are skipped. The key is the text before the first '=' and the
                        // value is the text after it, up to any second '='. Keys are compared as
                        // written, without trimming, and only the first occurrence of a key in a
                        // block is kept.
                        var keyValueLines = line.Split('=');
                        if (keyValueLines[0] == "id")
                        {
                            profileId = keyValueLines[1];
                        }

                        if (!keyValues.ContainsKey(keyValueLines[0]))
                        {
                            keyValues.Add(keyValueLines[0], keyValueLines[1]);
                        }
                    }
                }
            }

            // A block still open at the end of the file has not been stored yet; it is added when
            // the last section header seen was the target section.
            if (sectionName == targetSectionName)
            {
                keyValueList.Add(keyValues);
            }

            return (keyValueList, profileIdList);
        }

        /// <summary>
        /// Builds the properties to remove from each profile's JSON, keyed first by the list's JSON
        /// property name and then by profile id. These are the public properties of the profile
        /// whose ini key does not appear in the profile's ini block. Returns null when a referenced
        /// profile has no block with a matching id, or when a lookup throws.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<PropertyInfo>>> CreateExcludePropertyFilter(ConfigProfiles configProfiles, string[] iniFileLines)
        {
            var result = new Dictionary<string, Dictionary<string, List<PropertyInfo>>>();
            var dictionary = new Dictionary<string, string>();

            // Maps ConfigProfiles property names to their JSON names so the result keys match the
            // top-level keys of the serialized object. Every public property needs a
            // JsonPropertyAttribute, and this loop runs outside the try, so a failure here reaches
            // the catch in Export.
            foreach (var property in configProfiles.GetType().GetProperties())
            {
                var jsonPropertyInfo = (JsonPropertyAttribute)Attribute.GetCustomAttribute(property, typeof(JsonPropertyAttribute));
                dictionary.Add(property.Name, jsonPropertyInfo.PropertyName);
            }

            try
            {
                // Ini blocks are parsed only for lists that hold profiles, and empty lists get no
                // entry in the result; RemoveUnnecessaryItem drops those lists before it would
                // look them up.
                if (configProfiles.DeviceLogProfiles.Any())
                {
                    var eachDeviceLogProfile = new Dictionary<string, List<PropertyInfo>>();
                    var extractResultDeviceLogProfile = ExtractNecessaryIniKeys(iniFileLines, "DeviceLog.Profile");

                    foreach (var profile in configProfiles.DeviceLogProfiles)
                    {
                        var notOverriddenList = new List<PropertyInfo>();
                        // A block without an id key makes the indexer throw, which the catch below
                        // turns into null; KeyPropertyTable must likewise hold every key found in
                        // the block.
                        var iniFileKeyValues = extractResultDeviceLogProfile.Item1.FirstOrDefault(x => x["id"] == profile.Id);
                        if (iniFileKeyValues == null)
                        {
                            return null;
                        }
                        var iniFileKeys = iniFileKeyValues.Keys;
                        var iniFilePropertyInfos = iniFileKeys.Select(x => profile.KeyPropertyTable[x]).ToList();
                        var propInfo = profile.GetType().GetProperties();
                        // When the profile's block was closed by a circuit definition,
                        // SectionDeviceLogSchedule is kept in the output even though it has no ini
                        // key; otherwise it is dropped with the other unset properties.
                        notOverriddenList.AddRange(
                            extractResultDeviceLogProfile.Item2.Contains(profile.Id) ?
                            propInfo
                                .Where(x => !iniFilePropertyInfos.Contains(x) && x.Name != "SectionDeviceLogSchedule")
                                .Select(x => x).ToList() :
                            propInfo
                                .Where(x => !iniFilePropertyInfos.Contains(x))
                                .Select(x => x).ToList());

                        // Device log and device status profiles pass through
                        // SetOutputHiddenItemFlag, which may take IsOutput properties off the
                        // list; static groups and smart filters use the list as is.
                        eachDeviceLogProfile[profile.Id] = SetOutputHiddenItemFlag(profile, notOverriddenList);
                    }
                    result.Add(dictionary["DeviceLogProfiles"], eachDeviceLogProfile);
                }

                if (configProfiles.DeviceStatusProfiles.Any())
                {
                    var eachDeviceStatusProfile = new Dictionary<string, List<PropertyInfo>>();
                    var extractResultDeviceStatusProfile = ExtractNecessaryIniKeys(iniFileLines, "DeviceStatus.Profile");

                    foreach (var profile in configProfiles.DeviceStatusProfiles)
                    {
                        var notOverriddenList1 = new List<PropertyInfo>();
                        var iniFileKeyValues = extractResultDeviceStatusProfile.Item1.FirstOrDefault(x => x["id"] == profile.Id);
                        if (iniFileKeyValues == null)
                        {
                            return null;
                        }
                        var iniFileKeys = iniFileKeyValues.Keys;
                        var iniFilePropertyInfos = iniFileKeys.Select(x => profile.KeyPropertyTable[x]).ToList();
                        var propInfo = profile.GetType().GetProperties();
                        notOverriddenList1.AddRange(
                            propInfo
                                .Where(x => !iniFilePropertyInfos.Contains(x))
                                .Select(x => x).ToList());

                        eachDeviceStatusProfile[profile.Id] = SetOutputHiddenItemFlag(profile, notOverriddenList1);
                    }
                    result.Add(dictionary["DeviceStatusProfiles"], eachDeviceStatusProfile);
                }

                if (configProfiles.StaticGroups.Any())
                {
                    var eachStaticGroup = new Dictionary<string, List<PropertyInfo>>();
                    var extractResultStaticGroup = ExtractNecessaryIniKeys(iniFileLines, "StaticGroup");

                    foreach (var profile in configProfiles.StaticGroups)
                    {
                        var notOverriddenList2 = new List<PropertyInfo>();
                        var iniFileKeyValues = extractResultStaticGroup.Item1.FirstOrDefault(x => x["id"] == profile.Id);
                        if (iniFileKeyValues == null)
                        {
                            return null;
                        }
                        var iniFileKeys = iniFileKeyValues.Keys;
                        var iniFilePropertyInfos = iniFileKeys.Select(x => profile.KeyPropertyTable[x]).ToList();
                        var propInfo = profile.GetType().GetProperties();
                        notOverriddenList2.AddRange(
                            propInfo
                                .Where(x => !iniFilePropertyInfos.Contains(x))
                                .Select(x => x).ToList());

                        eachStaticGroup[profile.Id] = notOverriddenList2;
                    }
                    result.Add(dictionary["StaticGroups"], eachStaticGroup);
                }

                if (configProfiles.SmartFilters.Any())
                {
                    var eachSmartFilter = new Dictionary<string, List<PropertyInfo>>();
                    var extractResultSmartFilter = ExtractNecessaryIniKeys(iniFileLines, "SmartFilter");

                    foreach (var profile in configProfiles.SmartFilters)
                    {
                        var notOverriddenList3 = new List<PropertyInfo>();
                        var iniFileKeyValues = extractResultSmartFilter.Item1.FirstOrDefault(x => x["id"] == profile.Id);
                        if (iniFileKeyValues == null)
                        {
                            return null;
                        }
                        var iniFileKeys = iniFileKeyValues.Keys;
                        var iniFilePropertyInfos = iniFileKeys.Select(x => profile.KeyPropertyTable[x]).ToList();
                        var propInfo = profile.GetType().GetProperties();
                        notOverriddenList3.AddRange(
                            propInfo
                                .Where(x => !iniFilePropertyInfos.Contains(x))
                                .Select(x => x).ToList());

                        eachSmartFilter[profile.Id] = notOverriddenList3;
                    }
                    result.Add(dictionary["SmartFilters"], eachSmartFilter);
                }
                return result;
            }
            catch (Exception exception)
            {
                Logger.Error(LogCategory.DISCOVERYAUTOMATION, exception.Message ?? "");
                return null;
            }
        }

        /// <summary>
        /// Parses the JSON produced from ConfigProfiles. For each top-level list, it removes from
        /// every element the properties listed for that element's id, using each PropertyInfo's
        /// JsonPropertyAttribute name. Returns the edited JSON as indented text, or null on any
        /// exception, such as an element without id or an excluded property without the attribute.
        /// </summary>
        private static string RemoveUnnecessaryItem(Dictionary<string, Dictionary<string, List<PropertyInfo>>> excludePropertyFilter,
          string jsonString)
        {
            try
            {
                var serializeJObj = JObject.Parse(jsonString);

                var removeList = new List<string>();

                foreach (var keyValue in serializeJObj)
                {
                    var key = keyValue.Key;
                    var content = keyValue.Value;
                    // Empty lists are only recorded here and removed after the loop, because
                    // removing a property from the JObject while enumerating it would throw.
                    if (!content.Any())
                    {
                        removeList.Add(key);
                        continue;
                    }

                    foreach (var contents in content)
                    {
                        var targetProfileId = contents["id"].ToString();
                        // Non-empty lists always have an entry in the filter, because
                        // CreateExcludePropertyFilter adds one for each; a profile id without an
                        // entry is left untouched.
                        if (excludePropertyFilter[key].ContainsKey(targetProfileId))
                        {
                            foreach (var propertyInfo in excludePropertyFilter[key][targetProfileId].Select(x =>
                                ((JsonPropertyAttribute)Attribute.GetCustomAttribute(x, typeof(JsonPropertyAttribute)))
                                .PropertyName).ToList())
                            {
                                // Indexing a JObject by a missing name yields null, so properties
                                // absent from the element are skipped; Parent is the JProperty,
                                // and removing it deletes both name and value.
                                if (contents[propertyInfo] != null)
                                {
                                    contents[propertyInfo].Parent.Remove();
                                }
                            }
                        }
                    }
                }

                foreach (var key in removeList)
                {
                    // Every key here was found while enumerating the same object, so the lookup
                    // cannot miss.
                    serializeJObj[key].Parent.Remove();
                }

                return serializeJObj.ToString();
            }
            catch (Exception exception)
            {
                Logger.Error(LogCategory.DISCOVERYAUTOMATION, exception.Message ?? "");
                return null;
            }
        }

        /// <summary>
        /// Keeps IsOutputThresholdEnable or IsOutputSettingSendReplaceDrumByStock in the output,
        /// set to true, when the companion setting is set in the ini block. Example: if
        /// ThresholdEnable is not on the list, IsOutputThresholdEnable becomes true and is taken
        /// off the list, so it is serialized. Otherwise the flag keeps its value and stays excluded
        /// if listed. When the flag is not listed, Remove receives null and changes nothing.
        /// </summary>
        private static List<PropertyInfo> SetOutputHiddenItemFlag(ConfigurationSectionDeviceStatusProfile profile, List<PropertyInfo> propertyInfoList)
        {
            if (propertyInfoList.All(x => x.Name != "ThresholdEnable"))
            {
                profile.IsOutputThresholdEnable = true;
                propertyInfoList.Remove(propertyInfoList.FirstOrDefault(x => x.Name == "IsOutputThresholdEnable"));
            }
            if (propertyInfoList.All(x => x.Name != "SettingSendReplaceDrumByStock"))
            {
                profile.IsOutputSettingSendReplaceDrumByStock = true;
                propertyInfoList.Remove(propertyInfoList.FirstOrDefault(x => x.Name == "IsOutputSettingSendReplaceDrumByStock"));
            }
            return propertyInfoList;
        }

        /// <summary>
        /// Same rule for device log profiles: IsOutputLogItemInkTonerRemainingLife,
        /// IsOutputLogItemCoverage and IsOutputChecksum are set true and kept whenever
        /// LogItemInkTonerRemainingLife, LogItemCoverage or Checksum respectively is not excluded.
        /// The list is changed in place and returned.
        /// </summary>
        private static List<PropertyInfo> SetOutputHiddenItemFlag(ConfigurationSectionDeviceLogProfile profile, List<PropertyInfo> propertyInfoList)
        {
            if (propertyInfoList.All(x => x.Name != "LogItemInkTonerRemainingLife"))
            {
                profile.IsOutputLogItemInkTonerRemainingLife = true;
                propertyInfoList.Remove(propertyInfoList.FirstOrDefault(x => x.Name == "IsOutputLogItemInkTonerRemainingLife"));
            }
            if (propertyInfoList.All(x => x.Name != "LogItemCoverage"))
            {
                profile.IsOutputLogItemCoverage = true;
                propertyInfoList.Remove(propertyInfoList.FirstOrDefault(x => x.Name == "IsOutputLogItemCoverage"));
            }
            if (propertyInfoList.All(x => x.Name != "Checksum"))
            {
                profile.IsOutputChecksum = true;
                propertyInfoList.Remove(propertyInfoList.FirstOrDefault(x => x.Name == "IsOutputChecksum"));
            }
            return propertyInfoList;
        }
    }
}

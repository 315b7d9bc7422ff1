/*
 * Holds every section of a parsed settings file as a property tagged with its section name, loads
 * it through the base class, and then checks and adjusts what was read. A normal load rejects list
 * sections that hold equal entries, and rejects repeated profile or group names and ids and
 * repeated threshold filters. It then runs the Modify methods, which fill in missing columns, ids
 * and defaults and report whether they changed anything. GetFile turns that report into 0, while
 * GetFileWithModifiedSection passes it on. The MDT path runs the same Modify methods with no
 * duplicate checks and returns 0 after any successful base load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Logger = Umbrella.Common.Log.Logger;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    /// Settings model whose loading, validation and post-load adjustment run through
    /// GetFileInternal or GetFileForMdt; the Modify methods need the sections read from the file
    /// first, since they read Azure mode and operation-mode keys.
    /// </summary>
    [Serializable]
    public class ConfigurationControl : ConfigurationControlBase
    {
        /// <summary>
        /// Marker that GetFileInternal returns when a Modify method changed the loaded data;
        /// GetFile maps it back to 0, and GetFileWithModifiedSection hands it to the caller, so the
        /// caller can tell that memory now differs from the file.
        /// </summary>
        private const int SectionModifiedResult = 11;

        [SectionName("Installation")]
        public ConfigurationSectionInstallation SectionInstallation { get; set; } = new ConfigurationSectionInstallation();

        [SectionName("DeviceTarget")]
        public ConfigurationSectionDeviceTarget SectionDeviceTarget { get; set; } = new ConfigurationSectionDeviceTarget();

        [SectionName("DeviceLog")]
        public ConfigurationSectionDeviceLog SectionDeviceLog { get; set; } = new ConfigurationSectionDeviceLog();

        /// <summary>
        /// List sections hold repeated sections; GetFileInternal rejects a file in which two
        /// entries of a list section are equal, and CheckDuplicatedSectionItem also rejects
        /// repeated names and ids in this list.
        /// </summary>
        [SectionName("DeviceLog.Profile")]
        public List<ConfigurationSectionDeviceLogProfile> SectionDeviceLogProfile { get; set; } = new List<ConfigurationSectionDeviceLogProfile>();

        [SectionName("DeviceStatus")]
        public ConfigurationSectionDeviceStatus SectionDeviceStatus { get; set; } = new ConfigurationSectionDeviceStatus();

        [SectionName("SMTPSettings")]
        public ConfigurationSectionSmtpSettings SectionSmtpSettings { get; set; } = new ConfigurationSectionSmtpSettings();

        [SectionName("ConnectionErrorDevice", true)]
        public ConfigurationSectionConnectionErrorDevice SectionConnectionErrorDevice { get; set; } = new ConfigurationSectionConnectionErrorDevice();

        [SectionName("Etc")]
        public ConfigurationSectionEtc SectionEtc { get; set; } = new ConfigurationSectionEtc();

        [SectionName("SNMP")]
        public ConfigurationSectionSNMP SectionSnmp { get; set; } = new ConfigurationSectionSNMP();

        [SectionName("DeviceTarget.IPRange")]
        public List<ConfigurationTargetIpRange> SectionDeviceTargetIpRanges { get; set; } = new List<ConfigurationTargetIpRange>();

        [SectionName("DeviceTarget.Schedule")]
        public List<ConfigurationSchedule> SectionDeviceTargetSchedule { get; set; } = new List<ConfigurationSchedule>();

        [SectionName("DeviceStatus.Profile")]
        public List<ConfigurationSectionDeviceStatusProfile> SectionDeviceStatusProfile { get; set; } = new List<ConfigurationSectionDeviceStatusProfile>();

        /// <summary>
        /// Each filter string may appear once across all thresholds together, and at most one
        /// threshold may have filter type None.
        /// </summary>
        [SectionName("DeviceStatus.Threshold")]
        public List<ConfigurationSectionDeviceStatusThreshold> SectionDeviceStatusThreshold { get; set; } = new List<ConfigurationSectionDeviceStatusThreshold>();

        [SectionName("Preferences")]
        public ConfigurationSectionPreferences SectionPreferences { get; set; } = new ConfigurationSectionPreferences();

        [SectionName("Security")]
        public ConfigurationSectionSecurity SectionSecurity { get; set; } = new ConfigurationSectionSecurity();

        /// <summary>
        /// Its advanced_mode.enable, crypt_pjl and custom_ui keys decide the Solution enable flag
        /// and which custom UI columns the device list gets.
        /// </summary>
        [SectionName("OperationMode", true)]
        public ConfigurationSectionOperationMode SectionOperationMode { get; set; } = new ConfigurationSectionOperationMode();

        /// <summary>
        /// Its enable flag is recomputed by ModifySectionSolution on every load path, so the value
        /// set here follows the OperationMode keys.
        /// </summary>
        [SectionName("Solution", true)]
        public ConfigurationSectionSolution SectionSolution { get; set; } = new ConfigurationSectionSolution();

        [SectionName("Proxy")]
        public ConfigurationSectionProxy SectionProxy { get; set; } = new ConfigurationSectionProxy();

        [SectionName("DeviceList.Profile")]
        public List<ConfigurationSectionDeviceListProfile> SectionDeviceListProfile { get; set; } = new List<ConfigurationSectionDeviceListProfile>();

        /// <summary>
        /// Columns are added, moved or removed after loading by ModifySectionDeviceListColumn,
        /// depending on Azure mode and operation mode.
        /// </summary>
        [SectionName("DeviceListColumn", false, true)]
        public ConfigurationSectionDeviceListColumn SectionDeviceListColumn { get; set; } = new ConfigurationSectionDeviceListColumn();

        [SectionName("SmartFilter")]
        public List<ConfigurationSectionSmartFilter> SectionSmartFilter { get; set; } = new List<ConfigurationSectionSmartFilter>();

        [SectionName("StaticGroup")]
        public List<ConfigurationSectionStaticGroup> SectionStaticGroup { get; set; } = new List<ConfigurationSectionStaticGroup>();

        /// <summary>The second and third levels of the static group tree; each names its parent group.</summary>
        [SectionName("StaticGroup.Sub")]
        public List<ConfigurationSectionStaticGroup> SectionStaticGroupSub { get; set; } = new List<ConfigurationSectionStaticGroup>();

        [SectionName("StaticGroup.SubSub")]
        public List<ConfigurationSectionStaticGroup> SectionStaticGroupSubSub { get; set; } = new List<ConfigurationSectionStaticGroup>();

        /// <summary>
        /// Mode, with its "mode" key assignment, drives ModifySectionAzureProfile; a Master mode
        /// also adds the edge_client and azure_profile device list columns.
        /// </summary>
        [SectionName("Azure", true)]
        public ConfigurationSectionAzureConnect SectionAzureConnect { get; set; } = new ConfigurationSectionAzureConnect();

        /// <summary>
        /// Only the first entry is read or filled by ModifySectionAzureProfile and UpdateClientId.
        /// </summary>
        [SectionName("Azure.Profile")]
        public List<ConfigurationSectionAzureProfile> SectionAzureProfile { get; set; } = new List<ConfigurationSectionAzureProfile>();

        [SectionName("DashBoard")]
        public ConfigurationSectionDashBoard SectionDashBoard { get; set; } = new ConfigurationSectionDashBoard();

        /// <summary>
        /// ModeMasterId is generated when empty in any non-Client mode, and IsMaster is recomputed
        /// from the Azure mode.
        /// </summary>
        [SectionName("Azure.Master", true)]
        public ConfigurationSectionAzureMaster SectionAzureMaster { get; set; } = new ConfigurationSectionAzureMaster();

        [SectionName("DBMaintenance")]
        public ConfigurationSectionDbMaintenance SectionDbMaintenance { get; set; } = new ConfigurationSectionDbMaintenance();

        [SectionName("EmailServerSettings")]
        public ConfigurationSectionEmailServerSettings SectionEmailServerSettings { get; set; } = new ConfigurationSectionEmailServerSettings();

        [SectionName("TransferredFilesExport")]
        public ConfigurationSectionTransferredFilesExport SectionTransferredFilesExport { get; set; } = new ConfigurationSectionTransferredFilesExport();

        /// <summary>
        /// Returns the base result unchanged when it is non-zero, -1 with FileLastError and
        /// FileLastErrorItem set on a duplicate, SectionModifiedResult when any reporting Modify
        /// method changed data, and otherwise the base result, which is 0.
        /// </summary>
        private int GetFileInternal(string pathAndFileName = null)
        {
            int ret;
            // The file is parsed first; a parse error stops here before any section is checked or
            // modified.
            if ((ret = base.GetFile(pathAndFileName)) != 0)
            {
                return ret;
            }

            // Walks every public property by reflection; properties without a SectionName
            // attribute, or whose name is not a list section, are skipped.
            foreach (var property in GetType().GetProperties())
            {
                var attValue = (SectionNameAttribute)Attribute.GetCustomAttribute(property, typeof(SectionNameAttribute));
                if (attValue == null || !IsSectionList(attValue.Name))
                {
                    continue;
                }

                // Grouping by hash code is a quick filter: only groups with more than one entry
                // can hold equal entries, and Equals below confirms them, since entries that
                // differ can still share a hash. The cast works because IEnumerable<T> is
                // covariant for reference types.
                foreach (var sameSections in ((IEnumerable<ConfigurationSectionBase>)GetType().GetProperty(property.Name)
                             ?.GetValue(this, null))
                             .GroupBy(s => s.GetHashCode()).Where(sg => sg.Count() > 1))
                {
                    // For each entry, counts the entries in its group that equal it; the entry
                    // matches itself, so a count of 2 means another equal entry exists. Example:
                    // group [A, B, A2] with A equal to A2 reaches 2 at A2; if A and B only share a
                    // hash, every count stays 1.
                    foreach (var sameSection in sameSections)
                    {
                        var count = 0;

                        foreach (var section in sameSections)
                        {
                            if (!sameSection.Equals(section))
                            {
                                continue;
                            }

                            count++;
                            if (count < 2)
                            {
                                continue;
                            }

                            // Reports the section name of the first list found with equal entries
                            // and stops at once.
                            FileLastErrorItem = attValue.Name;
                            FileLastError = ParseIniFileError.SameContentOfSection;
                            return -1;
                        }
                    }
                }
            }

            // CheckDuplicatedSectionItem sets the error fields itself, so only -1 is returned
            // here.
            if (CheckDuplicatedSectionItem())
            {
                return -1;
            }

            // All Modify methods run even after an earlier one reports a change, so ret only moves
            // from 0 to the marker and never back.
            if (ModifySectionDeviceListColumn())
            {
                ret = SectionModifiedResult;
            }

            // Returns nothing, so a change to the Solution flag alone never produces
            // SectionModifiedResult.
            ModifySectionSolution();

            if (ModifySectionSnmp())
            {
                ret = SectionModifiedResult;
            }

            if (ModifySectionAzureProfile())
            {
                ret = SectionModifiedResult;
            }

            return ret;
        }

        /// <summary>
        /// Callers that do not care whether the data was adjusted after loading see 0 for a good
        /// load and the error code otherwise.
        /// </summary>
        public override int GetFile(string pathAndFileName)
        {
            var ret = GetFileInternal(pathAndFileName);

            return ret == SectionModifiedResult ? 0 : ret;
        }

        /// <summary>
        /// With forMdt set, the load goes through GetFileForMdt, which returns 0 even when a Modify
        /// method changed something, so SectionModifiedResult never reaches the caller on that
        /// path.
        /// </summary>
        public override int GetFileWithModifiedSection(string pathAndFileName, bool forMdt = false)
        {
            if (!forMdt)
            {
                return GetFileInternal(pathAndFileName);
            }

            return GetFileForMdt(pathAndFileName);
        }

        /// <summary>
        /// Loads without the duplicate checks and ignores whether the Modify methods changed
        /// anything; only a base load error is returned.
        /// </summary>
        public override int GetFileForMdt(string pathAndFileName = null)
        {
            var ret = base.GetFileForMdt(pathAndFileName);
            if (ret != 0)
            {
                return ret;
            }

            ModifySectionDeviceListColumn();
            ModifySectionSolution();
            ModifySectionSnmp();
            ModifySectionAzureProfile();

            return 0;
        }

        /// <summary>
        /// Puts back the client and master ids of an earlier setting.ini, so that a reinstall
        /// keeps this PC's identity in the Azure tables (the installer, 012).
        /// </summary>
        public void UpdateClientId(ConfigurationControl previous)
        {
            // Yields null when previous is null or has no Azure profile; only the first profile of
            // each object is used, and nothing is restored when this object has no profile.
            var previousClientId = previous?.SectionAzureProfile.FirstOrDefault()?.ModeClientId;
            if (!string.IsNullOrEmpty(previousClientId) && SectionAzureProfile.Any())
            {
                SectionAzureProfile.First().CheckAndSet(x => x.ModeClientId, previousClientId);
            }

            // A non-empty master id from previous replaces the current one, even one that
            // ModifySectionAzureProfile just generated.
            if (!string.IsNullOrEmpty(previous?.SectionAzureMaster.ModeMasterId))
            {
                SectionAzureMaster.CheckAndSet(x => x.ModeMasterId, previous.SectionAzureMaster.ModeMasterId);
            }
        }

        /// <summary>
        /// Acts only when the "mode" key was assigned true and the mode is not None. Client mode
        /// makes sure a first profile exists and fills its empty name and client id. Any other mode
        /// fills an empty master id. Returns true when anything was added or filled.
        /// </summary>
        public bool ModifySectionAzureProfile()
        {
            var hasModified = false;

            if (SectionAzureConnect.KeyAssignedInfo.TryGetValue("mode", out var isAssigned) && isAssigned &&
                SectionAzureConnect.Mode != ModeFilter.None)
            {
                if (SectionAzureConnect.Mode == ModeFilter.Client)
                {
                    if (!SectionAzureProfile.Any())
                    {
                        SectionAzureProfile.Add(new ConfigurationSectionAzureProfile());
                        hasModified = true;
                    }

                    var profile = SectionAzureProfile.First();
                    if (string.IsNullOrEmpty(profile.ModeClientName))
                    {
                        // The client name falls back to this machine's name.
                        profile.CheckAndSet(x => x.ModeClientName, Environment.MachineName);

                        hasModified = true;
                    }

                    if (string.IsNullOrEmpty(profile.ModeClientId))
                    {
                        // Guid.ToString() gives the 36-character hyphenated form; removing the
                        // hyphens leaves 32 hex digits as the id.
                        profile.CheckAndSet(x => x.ModeClientId, Guid.NewGuid().ToString().Replace("-", string.Empty));

                        hasModified = true;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(SectionAzureMaster.ModeMasterId))
                    {
                        SectionAzureMaster.CheckAndSet(x => x.ModeMasterId,
                            Guid.NewGuid().ToString().Replace("-", string.Empty));

                        hasModified = true;
                    }
                }

                // Recomputed on every qualifying call but not counted as a modification, so it
                // alone never makes the method return true.
                SectionAzureMaster.IsMaster = SectionAzureConnect.Mode == ModeFilter.Master;
            }

            return hasModified;
        }

        /// <summary>
        /// advanced_mode.enable wins whenever it is assigned: if it is assigned and false,
        /// crypt_pjl is not consulted and Solution is disabled. Example: advanced mode false with
        /// crypt_pjl true gives disabled; crypt_pjl is read only when the advanced key is
        /// unassigned.
        /// </summary>
        public void ModifySectionSolution()
        {
            if (SectionOperationMode.KeyAssignedInfo.TryGetValue("advanced_mode.enable", out var isAssigned) && isAssigned)
            {
                if (SectionOperationMode.AdvancedModeEnable)
                {
                    SectionSolution.SetEnable(true);
                    return;
                }
            }
            else if (SectionOperationMode.KeyAssignedInfo.TryGetValue("crypt_pjl", out isAssigned) && isAssigned)
            {
                if (SectionOperationMode.CryptPjl)
                {
                    SectionSolution.SetEnable(true);
                    return;
                }
            }

            // Reached in every case not enabled above, so the flag is always set one way or the
            // other.
            SectionSolution.SetEnable(false);
        }

        /// <summary>
        /// Ensures the device list column set matches the current modes and returns true when any
        /// column was added, moved or removed. Each InsertColumn names as its third argument a
        /// column that an earlier step in this method has already ensured, so the order of these
        /// steps matters.
        /// </summary>
        public bool ModifySectionDeviceListColumn()
        {
            var hasModified = false;
            // The page count columns are built as a chain: total first, then color after total,
            // then monochrome after color.
            if (!SectionDeviceListColumn.IsKeyExists("total_page_count"))
            {
                hasModified = true;
                SectionDeviceListColumn.RemoveAndAddColumn("total_page_count", true);
            }

            if (!SectionDeviceListColumn.IsKeyExists("color_page_count"))
            {
                hasModified = true;
                SectionDeviceListColumn.InsertColumn("color_page_count", true, "total_page_count");
            }

            if (!SectionDeviceListColumn.IsKeyExists("monochrome_page_count"))
            {
                hasModified = true;
                SectionDeviceListColumn.InsertColumn("monochrome_page_count", true, "color_page_count");
            }

            // firm_version_sub is ensured before connection_type, which is placed relative to it.
            if (!SectionDeviceListColumn.IsKeyExists("firm_version_sub"))
            {
                hasModified = true;
                SectionDeviceListColumn.RemoveAndAddColumn("firm_version_sub", true);
            }

            if (!SectionDeviceListColumn.IsKeyExists("connection_type"))
            {
                hasModified = true;
                SectionDeviceListColumn.InsertColumn("connection_type", true, "firm_version_sub");
            }

            // discovered_date is the anchor for the Azure and profile columns below, so it has to
            // exist first.
            if (!SectionDeviceListColumn.IsKeyExists("discovered_date"))
            {
                hasModified = true;
                SectionDeviceListColumn.RemoveAndAddColumn("discovered_date", true);
            }

            // Only Master mode shows the Azure columns; any other mode removes them, so switching
            // modes on a later load also changes the columns.
            if (SectionAzureConnect.Mode == ModeFilter.Master)
            {
                if (!SectionDeviceListColumn.IsKeyExists("edge_client"))
                {
                    hasModified = true;
                    SectionDeviceListColumn.InsertColumn("edge_client", true, "discovered_date");
                }

                if (!SectionDeviceListColumn.IsKeyExists("azure_profile"))
                {
                    hasModified = true;
                    SectionDeviceListColumn.InsertColumn("azure_profile", true, "discovered_date");
                }
            }
            else
            {
                if (SectionDeviceListColumn.IsKeyExists("azure_profile"))
                {
                    hasModified = true;
                    SectionDeviceListColumn.RemoveColumn("azure_profile");
                }

                if (SectionDeviceListColumn.IsKeyExists("edge_client"))
                {
                    hasModified = true;
                    SectionDeviceListColumn.RemoveColumn("edge_client");
                }
            }

            //device_master_settings_profiles
            if (!SectionDeviceListColumn.IsKeyExists("device_master_settings_profiles"))
            {
                hasModified = true;
                SectionDeviceListColumn.InsertColumn("device_master_settings_profiles", false, "discovered_date");
            }

            //device_notification_profiles
            if (!SectionDeviceListColumn.IsKeyExists("device_notification_profiles"))
            {
                hasModified = true;
                SectionDeviceListColumn.InsertColumn("device_notification_profiles", false, "discovered_date");
            }

            //device_log_profiles
            if (!SectionDeviceListColumn.IsKeyExists("device_log_profiles"))
            {
                hasModified = true;
                SectionDeviceListColumn.InsertColumn("device_log_profiles", false, "discovered_date");
            }

            // When the advanced_mode.enable key exists, custom_ui is never consulted. If that key
            // is false, control falls through to the reset block at the end.
            if (SectionOperationMode.IsKeyExists("advanced_mode.enable"))
            {
                if (SectionOperationMode.AdvancedModeEnable)
                {
                    // Both custom UI columns are added together and only when both are missing; if
                    // one of them exists, neither is touched.
                    if (!SectionDeviceListColumn.IsKeyExists("customui_version") &&
                        !SectionDeviceListColumn.IsKeyExists("customui_writelock"))
                    {
                        SectionDeviceListColumn.RemoveAndAddColumn("customui_version", true);
                        SectionDeviceListColumn.RemoveAndAddColumn("customui_writelock", true);
                        hasModified = true;
                    }

                    if (!SectionDeviceListColumn.IsKeyExists("brother_online_status"))
                    {
                        hasModified = true;
                        SectionDeviceListColumn.RemoveAndAddColumn("brother_online_status", true);
                    }

                    // Returns early, so the reset block at the end cannot undo the columns just
                    // ensured.
                    return hasModified;
                }
            }
            else if (SectionOperationMode.IsKeyExists("custom_ui") && SectionOperationMode.CustomUi)
            {
                if (!SectionDeviceListColumn.IsKeyExists("customui_version") &&
                    !SectionDeviceListColumn.IsKeyExists("customui_writelock"))
                {
                    SectionDeviceListColumn.RemoveAndAddColumn("customui_version", true);
                    SectionDeviceListColumn.RemoveAndAddColumn("customui_writelock", true);
                    hasModified = true;
                }

                return hasModified;
            }

            // Reached when no mode calls for custom UI; when both custom UI columns exist and both
            // flags are true, both are rewritten with false.
            if (SectionDeviceListColumn.IsKeyExists("customui_version") && SectionDeviceListColumn.CustomUiVersion &&
                SectionDeviceListColumn.IsKeyExists("customui_writelock") && SectionDeviceListColumn.CustomWriteLock)
            {
                SectionDeviceListColumn.RemoveAndAddColumn("customui_version", false);
                SectionDeviceListColumn.RemoveAndAddColumn("customui_writelock", false);
                hasModified = true;
            }

            return hasModified;
        }

        /// <summary>
        /// Sets SNMPv3 defaults and replaces the unsupported binary key type; returns true when
        /// either rule fired.
        /// </summary>
        private bool ModifySectionSnmp()
        {
            var hasModified = false;

            // With SNMPv3 off and no user name, the hash and privacy protocol are reset to SHA-256
            // and AES-128 on every load, and this counts as a change even when they already held
            // these values.
            if (!SectionSnmp.Snmpv3Enable && SectionSnmp.Snmpv3UserName == string.Empty)
            {
                SectionSnmp.Snmpv3Hash = ConfigurationSectionSNMP.Snmpv3HashType.Sha256;

                SectionSnmp.Snmpv3PriProtocol = ConfigurationSectionSNMP.Snmpv3PriProtocolType.Aes128;

                hasModified = true;
            }

            // A binary key is switched to password type with the same defaults, SNMPv3 is turned
            // off and SNMPv1 on, and a warning is logged.
            if (SectionSnmp.Snmpv3Keytype == ConfigurationSectionSNMP.Snmpv3KeyType.BinaryKey)
            {
                SectionSnmp.Snmpv3Keytype = ConfigurationSectionSNMP.Snmpv3KeyType.Password;

                SectionSnmp.Snmpv3Hash = ConfigurationSectionSNMP.Snmpv3HashType.Sha256;

                SectionSnmp.Snmpv3PriProtocol = ConfigurationSectionSNMP.Snmpv3PriProtocolType.Aes128;

                SectionSnmp.Snmpv3Enable = false;
                SectionSnmp.Snmpv1Enable = true;

                Logger.Warn(LogCategory.Service,
                    "snmpv3.keytype binary_key is not supported, so changed to password.");
                hasModified = true;
            }

            return hasModified;
        }

        /// <summary>
        /// Returns true and sets FileLastError and FileLastErrorItem, given as "Section|key", at
        /// the first repeated value; names are checked before ids, which decides which item is
        /// reported when both repeat.
        /// </summary>
        private bool CheckDuplicatedSectionItem()
        {
            //device_status_profile:name
            if (SectionDeviceStatusProfile.GroupBy(s => s.Name).Count() != SectionDeviceStatusProfile.Count)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "DeviceStatus.Profile|name";
                return true;
            }

            //device_log_profile:name
            if (SectionDeviceLogProfile.GroupBy(s => s.Name).Count() !=
                SectionDeviceLogProfile.Count)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "DeviceLog.Profile|name";
                return true;
            }

            //static_group:group_name
            if (SectionStaticGroup.GroupBy(s => s.GroupName).Count() !=
                SectionStaticGroup.Count)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "StaticGroup|group_name";
                return true;
            }

            //smart_filter:group_name
            if (SectionSmartFilter.GroupBy(s => s.GroupName).Count() !=
                SectionSmartFilter.Count)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "SmartFilter|group_name";
                return true;
            }

            //device_list_profile:name
            if (SectionDeviceListProfile.GroupBy(s => s.Name).Count() != SectionDeviceListProfile.Count)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "DeviceList.Profile|name";
                return true;
            }

            //device_status_profile:id
            if (SectionDeviceStatusProfile.GroupBy(s => s.Id).Count() != SectionDeviceStatusProfile.Count)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "DeviceStatus.Profile|id";
                return true;
            }

            //device_log_profile:id
            if (SectionDeviceLogProfile.GroupBy(s => s.Id).Count() != SectionDeviceLogProfile.Count)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "DeviceLog.Profile|id";
                return true;
            }

            //static_group:id
            if (SectionStaticGroup.GroupBy(s => s.Id).Count() != SectionStaticGroup.Count)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "StaticGroup|id";
                return true;
            }

            //smart_filter:id
            if (SectionSmartFilter.GroupBy(s => s.Id).Count() != SectionSmartFilter.Count)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "SmartFilter|id";
                return true;
            }

            //device_list_profile:id
            if (SectionDeviceListProfile.GroupBy(s => s.Id).Count() != SectionDeviceListProfile.Count)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "DeviceList.Profile|id";
                return true;
            }

            //device_status_threshold: filter_string
            var set = new HashSet<string>();
            foreach (var filter in SectionDeviceStatusThreshold.SelectMany(threshold => threshold.FilterString))
            {
                if (!set.Add(filter))
                {
                    FileLastError = ParseIniFileError.SameContentOfSection;
                    FileLastErrorItem = "DeviceStatus.Threshold|filter_string=" + filter;
                    return true;
                }
            }

            //device_status_threshold : filter_type=None
            if (SectionDeviceStatusThreshold.Count(s => s.FilterType == ConfigurationSectionDeviceStatusThreshold.ThresholdFilterType.None) > 1)
            {
                FileLastError = ParseIniFileError.SameContentOfSection;
                FileLastErrorItem = "DeviceStatus.Threshold|filter_type=None";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds each DBMaintenance key an older setting.ini lacks, with the section's default value;
        /// keys already present keep theirs.
        /// </summary>
        /// <summary>The sections a client PC takes from the master (as UpdateTableClientAsync uploads them).</summary>
        public ClientSetting ToClientSetting()
        {
            // Bundles the preferences, SNMP, proxy, device target and device target schedule
            // sections of this object into a ClientSetting.
            return new ClientSetting
            {
                SectionPreference = SectionPreferences,
                SectionSnmp = SectionSnmp,
                SectionProxy = SectionProxy,
                SectionDeviceTarget = SectionDeviceTarget,
                SectionDeviceTargetSchedule = SectionDeviceTargetSchedule
            };
        }

        /// <summary>
        /// A fresh section supplies the default values; only keys missing from the loaded section
        /// are inserted, and the result reports whether any were. The load paths here never call
        /// it, so callers run it themselves.
        /// </summary>
        public bool ModifySectionDbMaintenance()
        {
            var defaults = new ConfigurationSectionDbMaintenance();
            var hasModified = false;
            foreach (var key in defaults.KeyPropertyTable.Keys.Where(k => !SectionDbMaintenance.IsKeyExists(k)))
            {
                SectionDbMaintenance.InsertNewKey(key, defaults.KeyPropertyTable[key].GetValue(defaults));
                hasModified = true;
            }

            return hasModified;
        }
    }
}

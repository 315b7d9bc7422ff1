/*
 * Stores DeviceData rows in a table that the constructor creates, and exposes queries and updates
 * over them by device id. Reads go through DbManager helpers or declarative-sql Select calls on an
 * open connection. Writes are built as SQL strings ("replace into", "update … where MachineId",
 * "delete") and handed to _db.Execute as one batch. Most Set and Add methods first load the
 * devices and change fields in memory, then persist them through UpdateDeviceIncludeName, which
 * updates rows that exist and inserts rows that are missing. The log-profile methods also read and
 * write the PlatformData row, so that each new DeviceLogId can be taken from its MaxDeviceLogId
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DeclarativeSql.Dapper;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;
using Umbrella.DataService.PlatformDataManager;

namespace Umbrella.DataService.DeviceManager
{
    /// <summary>
    ///     SCALE-X device management tool
    ///     DB access on device
    /// </summary>
    public class DeviceManager : IDisposable
    {
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;
        private readonly string _dataSourcePath;
        private readonly string _password;

        /// <summary>
        /// A null or empty dataSourcePath falls back to AppInfo.DbFileName. The resolved path and
        /// the password are kept so UpdateDeviceLogProfile can open a PlatformDataManager on the
        /// same database file. CreateTable runs on every construction.
        /// </summary>
        public DeviceManager(string dataSourcePath = null, string password = null)
        {
            var dbFileName = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath))
                dbFileName = dataSourcePath;

            _db = new DbManager.DbManager(dbFileName, password);
            _db.CreateTable<DeviceData>();
            _tableName = DbAttribute.GetTableName<DeviceData>();
            _dataSourcePath = dbFileName;
            _password = password;
        }

        ~DeviceManager()
        {
            Dispose(false);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose releases _db; the finalizer passes false and leaves managed
        /// objects alone.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing) _db?.Dispose();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '…' SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null value stays null and is concatenated by callers as empty text,
        /// giving ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// A null list returns every row. Otherwise each id is queried on its own and only the
        /// first match is kept, so ids with no row are dropped and the result can be shorter than
        /// the input. A duplicated id yields a duplicate entry.
        /// </summary>
        public List<DeviceData> GetDeviceList(List<string> deviceIds = null)
        {
            if (deviceIds == null)
                return _db.GetAll<DeviceData>().ToList();

            // The semaphore wait and release are paired in try/finally so the release runs even if
            // opening the connection or the query throws.
            try
            {
                DbManager.DbManager.DbSemaphoreWait();
                using (var con = _db.GetOpenConnection())
                {
                    var list = new List<DeviceData>();
                    foreach (var deviceId in deviceIds)
                    {
                        var result = con.Select<DeviceData>(x => x.MachineId == deviceId);

                        if (result != null && result.Any()) list.Add(result[0]);
                    }

                    return list;
                }
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }

        /// <summary>
        /// Loads every row and filters in memory, so one query serves any number of ids.
        /// ToDictionary throws if two rows share a MachineId or a MachineId is null.
        /// </summary>
        public Dictionary<string, DeviceData> GetDeviceWithoutLoop(List<string> devIds)
        {
            var devList = _db.GetAll<DeviceData>().ToList();

            if (devIds != null)
                return devList
                    .Where(x => devIds.Contains(x.MachineId))
                    .ToList()
                    .ToDictionary(d => d.MachineId, d => d);
            return devList
                .ToDictionary(d => d.MachineId, d => d);
        }

        /// <summary>
        /// Returns null for a null id or when the lookup returns anything other than exactly one
        /// row. Each call runs its own GetDeviceList, so calling it in a loop costs one query per
        /// device.
        /// </summary>
        public DeviceData GetDevice(string deviceId)
        {
            if (deviceId == null) return null;

            var deviceIds = new List<string>
            {
                deviceId
            };

            var result = GetDeviceList(deviceIds);
            if (result.Count != 1)
                return null;

            return result[0];
        }

        public void AddDevice(IEnumerable<DeviceData> machineList)
        {
            // DB add using declarative-sql does not use operator[index] for the INSERT value
            // so, use sql statement directly
            var sqliteSql = machineList
                .Select(machine =>
                    DbAttribute.MakeInsertDataFromAttribute(typeof(DeviceData).GetProperties(), machine))
                .Select(items => "replace into " + _tableName + items).ToList();

            _db.Execute(sqliteSql);
        }

        /// <summary>
        /// excludeName is validated before any SQL is built. The method returns false without
        /// writing if a name is not a DeviceData property or if MachineId is excluded. A device
        /// with no row gets a full-row replace only when addNewDevice is true; otherwise it is
        /// skipped. An existing row gets an update of every non-excluded column, e.g. excludeName
        /// ["Location"] leaves the stored Location unchanged. Returns true once the batch is
        /// executed, including for an empty machineList.
        /// </summary>
        public bool UpdateDevice(IEnumerable<DeviceData> machineList, List<string> excludeName,
            bool addNewDevice = true)
        {
            var properties = typeof(DeviceData).GetProperties();
            var propNames = properties.Select(x => x.Name).ToList();
            // check each name is in the DeviceList Property name
            if (excludeName.Any(x => propNames.Contains(x) == false)) return false;

            // MachineId must not be excluded here
            if (excludeName.Contains("MachineId")) return false;

            var filteredProperties = properties.Where(x => excludeName.Contains(x.Name) == false).ToList();

            var sqliteSql = new List<string>();
            // GetDevice is called per machine, so this loop issues one lookup query per device
            // before the batch is executed.
            foreach (var machine in machineList)
                if (GetDevice(machine.MachineId) == null)
                {
                    // New record adding
                    if (addNewDevice)
                    {
                        var items = DbAttribute.MakeInsertDataFromAttribute(properties, machine);
                        sqliteSql.Add("replace into " + _tableName + items);
                    }
                }
                else
                {
                    // Existing record update
                    var items = DbAttribute.MakeInsertDataFromAttributeUpdate(filteredProperties, machine);
                    sqliteSql.Add("update " + _tableName + " set " + items + " where MachineId = '" +
                                  EscapeSqlValue(machine.MachineId) +
                                  "' ;");
                }

            _db.Execute(sqliteSql);

            return true;
        }

        /// <summary>
        /// Works like UpdateDevice but with an allow-list: only the named properties are written,
        /// and devices without a row are skipped rather than inserted. An unknown name or MachineId
        /// makes it return false before any write.
        /// </summary>
        public bool UpdateSpecifiedDeviceProperties(List<DeviceData> deviceList, List<string> propertyList)
        {
            var allProperties = typeof(DeviceData).GetProperties();
            if (propertyList.Any(p => allProperties.Select(x => x.Name).Contains(p) == false)) return false;

            // PropertyList must not include MachineId
            if (propertyList.Contains("MachineId")) return false;

            var sqlList = new List<string>();
            // This is a deferred LINQ query, so it is re-evaluated each time an update string is
            // built.
            var updateProperties = allProperties.Where(p => propertyList.Contains(p.Name));
            deviceList.ForEach(d =>
            {
                // Existing record update
                if (GetDevice(d.MachineId) != null)
                    sqlList.Add("update " + _tableName + " set " +
                                DbAttribute.MakeInsertDataFromAttributeUpdate(updateProperties, d) +
                                " where MachineId = '" + EscapeSqlValue(d.MachineId) + "' ;");
            });

            _db.Execute(sqlList);

            return true;
        }

        /// <summary>
        /// Each tuple is (MachineId, AzureProfilesString, AzureProfile). Both columns are written
        /// as quoted strings, and only for devices that already have a row; ids without a row are
        /// ignored.
        /// </summary>
        public void UpdateSpecifiedDevicePropertiesAzureProfile(List<(string, string, string)> deviceList)
        {
            var sqlList = new List<string>();
            foreach (var d in deviceList)
            {
                var machineId = d.Item1;
                var azureProfilesString = d.Item2;
                var azureProfile = d.Item3;

                // Existing record update
                if (GetDevice(machineId) != null)
                    sqlList.Add("update " + _tableName + " set "
                                + "AzureProfilesString" + " = '" + EscapeSqlValue(azureProfilesString) + "', "
                                + "AzureProfile" + " = '" + EscapeSqlValue(azureProfile) + "' "
                                + " where MachineId = '" + EscapeSqlValue(machineId) + "' ;");
            }

            _db.Execute(sqlList);
        }

        /// <summary>
        /// Returns false if any name is not a DeviceData property. Existing rows are fetched in one
        /// query through GetDeviceWithoutLoop. Found rows get an update limited to the included
        /// columns, and ids not found get a full-row replace built from all properties.
        /// </summary>
        public bool UpdateDeviceIncludeName(IEnumerable<DeviceData> machineList, List<string> includeName)
        {
            var properties = typeof(DeviceData).GetProperties();
            var propNames = properties.Select(x => x.Name).ToList();
            // check each name is in the DeviceList Property name
            if (includeName.Any(x => propNames.Contains(x) == false)) return false;

            if (includeName.Contains("MachineId")) includeName.Add("MachineId");

            var filteredProperties = properties.Where(x => includeName.Contains(x.Name)).ToList();

            var sqliteSql = new List<string>();
            // Keyed by MachineId, so a duplicate MachineId in machineList throws ArgumentException
            // before any SQL runs.
            var deviceMap = machineList.ToDictionary(x => x.MachineId, x => x);

            var dbDeviceMap = GetDeviceWithoutLoop(deviceMap.Keys.ToList());

            foreach (var dev in deviceMap)
                if (dbDeviceMap.TryGetValue(dev.Key, out var device))
                {
                    // Existing record update
                    var items = DbAttribute.MakeInsertDataFromAttributeUpdate(filteredProperties, dev.Value);
                    sqliteSql.Add("update " + _tableName + " set " + items + " where MachineId = '" +
                                  EscapeSqlValue(dev.Key) +
                                  "' ;");
                }
                else
                {
                    // New record adding
                    var items = DbAttribute.MakeInsertDataFromAttribute(properties, dev.Value);
                    sqliteSql.Add("replace into " + _tableName + items);
                }

            _db.Execute(sqliteSql);

            return true;
        }

        public void AddDevice(DeviceData device)
        {
            var machineList = new List<DeviceData>
            {
                device
            };
            AddDevice(machineList);
        }

        public ulong GetDeviceCount()
        {
            return _db.Count<DeviceData>();
        }

        /// <summary>
        /// A null list deletes every row through DeleteAll and returns early. An empty list builds
        /// no statements and calls Execute with an empty batch.
        /// </summary>
        public void RemoveDeviceList(List<string> machineList)
        {
            var sqliteSql = new List<string>();

            if (machineList != null)
                foreach (var machine in machineList)
                {
                    var items = "delete from " + _tableName + " where MachineId = '" + EscapeSqlValue(machine) + "'";
                    sqliteSql.Add(items);
                }
            else
            {
                _db.DeleteAll<DeviceData>();
                return;
            }

            _db.Execute(sqliteSql);
        }

        /// <summary>
        /// A null id returns before anything is executed.
        /// </summary>
        public void RemoveDevice(string machineId)
        {
            var sqliteSql = new List<string>();
            if (machineId == null) return;

            var items = "delete from " + _tableName + " where MachineId = '" + EscapeSqlValue(machineId) + "'";
            sqliteSql.Add(items);

            _db.Execute(sqliteSql);
        }

        /// <summary>
        /// Returns only rows whose CommunicationType is Usb, or an empty list when none match. The
        /// semaphore is released in finally.
        /// </summary>
        public List<DeviceData> GetUsbDeviceList()
        {
            try
            {
                DbManager.DbManager.DbSemaphoreWait();
                using (var con = _db.GetOpenConnection())
                {
                    var list = new List<DeviceData>();

                    var result = con.Select<DeviceData>(x => x.CommunicationType == CommunicationType.Usb);
                    if (result != null && result.Any()) list.AddRange(result);
                    return list;
                }
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }

        /// <summary>
        /// Only USB devices among the requested ids are changed, and a null machineList means all
        /// devices. The method returns false without writing when no USB device is found. Location
        /// and Contact are set in memory and then persisted as the only included columns.
        /// </summary>
        public bool SetUsbDeviceLocationContact(List<string> machineList, string location,
            string contact)
        {
            var deviceList = GetDeviceList(machineList).Where(x => x.CommunicationType == CommunicationType.Usb)
                .ToList();
            if (deviceList.Any() == false) return false;

            deviceList.ForEach(x =>
            {
                x.Contact = contact;
                x.Location = location;
            });

            var includeName = new List<string>
            {
                "Location",
                "Contact"
            };

            return UpdateDeviceIncludeName(deviceList, includeName);
        }

        /// <summary>
        /// Every found device gets the same list instance as its NotificationProfiles. Only the
        /// NotificationProfilesString column is written back. Returns false when no requested
        /// device exists.
        /// </summary>
        public bool SetNotificationProfile(List<string> machineList,
            List<string> profileId)
        {
            var deviceList = GetDeviceList(machineList).ToList();
            if (deviceList.Any() == false) return false;

            deviceList.ForEach(x => { x.NotificationProfiles = profileId; });

            var includeName = new List<string>
            {
                "NotificationProfilesString"
            };

            return UpdateDeviceIncludeName(deviceList, includeName);
        }

        /// <summary>
        /// Calls the overwrite path, which replaces each device's profile list and assigns or
        /// clears DeviceLogId.
        /// </summary>
        public bool SetDeviceLogProfile(List<string> machineList,
            List<string> profileId)
        {
            return UpdateDeviceLogProfile(machineList, profileId, true);
        }

        /// <summary>
        /// Sets the same DeviceMasterSettingsProfileId on every found device, writing that single
        /// column. Returns false when none is found.
        /// </summary>
        public bool SetDeviceMasterSettingsProfile(List<string> machineIdList,
            string profileId)
        {
            var deviceList = GetDeviceList(machineIdList).ToList();
            if (deviceList.Any() == false) return false;

            deviceList.ForEach(x => { x.DeviceMasterSettingsProfileId = profileId; });

            var includeName = new List<string>
            {
                "DeviceMasterSettingsProfileId"
            };

            return UpdateDeviceIncludeName(deviceList, includeName);
        }

        /// <summary>
        ///     Update the device log profile that device has.
        ///     If the device has a deviceLogId and the valid profile in the profileIdList,
        ///     keep the current deviceLogId and update the profile only.
        ///     If the device has a valid deviceLogId and NO profile in the profileIdList,
        ///     set deviceLogId to 0 so that no logging is done for the device.
        ///     If the device has NO any deviceLogId and HAS the valid profile in the profileIdList,
        ///     generate new deviceLogId and link the device and deviceLogid
        ///     If the device has NO any deviceLogId and NO profile in the profileIdList,
        ///     Keep NO deviceLogId.
        /// </summary>
        /// <param name="deviceData"></param>
        /// <param name="profileIdList"></param>
        /// <param name="pfData"></param>
        /// <param name="pfDataManager"></param>
        /// <returns></returns>
        public (bool, DeviceData dev, PlatformData plat) SetDeviceLogProfileAndDeviceLogId(
            DeviceData deviceData, List<string> profileIdList, PlatformData pfData,
            PlatformDataManager.PlatformDataManager pfDataManager)
        {
            // Writes nothing to the database. The caller gets the changed device and PlatformData
            // back and must store both itself. pfDataManager is passed along but not used by the
            // callee.
            return UpdateDeviceLogProfileAndDeviceLogId(deviceData, profileIdList, pfData, pfDataManager);
        }

        /// <summary>
        /// Appends profileId only to devices that lack it, so repeated calls do not duplicate it.
        /// The whole NotificationProfilesString column is then rewritten.
        /// </summary>
        public bool AddNotificationProfile(List<string> machineList,
            string profileId)
        {
            var deviceList = GetDeviceList(machineList).ToList();
            if (deviceList.Any() == false) return false;

            deviceList.ForEach(x =>
            {
                if (x.NotificationProfiles.Contains(profileId) == false)
                    x.NotificationProfiles.Add(profileId);
            });

            var includeName = new List<string>
            {
                "NotificationProfilesString"
            };

            return UpdateDeviceIncludeName(deviceList, includeName);
        }

        /// <summary>
        /// Calls the append path, which adds the profile where missing and never clears an existing
        /// DeviceLogId.
        /// </summary>
        public bool AddDeviceLogProfile(List<string> machineList,
            string profileId)
        {
            var profileIds = new List<string>
            {
                profileId
            };

            return UpdateDeviceLogProfile(machineList, profileIds);
        }

        /// <summary>
        /// Reads the platform row, or starts from MaxDeviceLogId 0 when there is none, and
        /// allocates ids from it. It saves that row before writing DeviceLogProfilesString and
        /// DeviceLogId to the devices. Example: with MaxDeviceLogId 5 and two devices at
        /// DeviceLogId 0 gaining a profile, they get 6 and 7 and 7 is saved. A device with a
        /// non-zero id keeps it.
        /// </summary>
        private bool UpdateDeviceLogProfile(List<string> machineList,
            List<string> profileIds, bool overWrite = false)
        {
            var deviceList = GetDeviceList(machineList).ToList();
            if (deviceList.Any() == false) return false;

            PlatformData deviceLogSetting;
            using (var pDb = new PlatformDataManager.PlatformDataManager(_dataSourcePath, _password))
            {
                deviceLogSetting = pDb.GetPlatformData();
                if (deviceLogSetting == null)
                {
                    deviceLogSetting = new PlatformData();
                    deviceLogSetting.MaxDeviceLogId = 0;
                }

                deviceList.ForEach(x =>
                {
                    // Overwriting replaces the profiles, assigns a DeviceLogId when there is none
                    // and profiles are given, and clears it when no profile is given.
                    if (overWrite)
                    {
                        x.DeviceLogProfiles = profileIds;
                        if (profileIds?.Any() == true)
                        {
                            if (x.DeviceLogId == 0)
                                x.DeviceLogId = ++deviceLogSetting.MaxDeviceLogId;
                        }
                        else
                        {
                            x.DeviceLogId = 0;
                        }
                    }
                    else
                    {
                        // In append mode an id is allocated only when a profile not already
                        // present is added to a device whose DeviceLogId is 0. DeviceLogId is
                        // never reset here.
                        profileIds.ForEach(profile =>
                        {
                            if (!x.DeviceLogProfiles.Contains(profile))
                            {
                                x.DeviceLogProfiles.Add(profile); 

                                if (x.DeviceLogId == 0)
                                {
                                    x.DeviceLogId = ++deviceLogSetting.MaxDeviceLogId;
                                }
                            }     
                        }
                        );
                    }  
                });

                // Saved whether or not an id was allocated, so a missing platform row gets created
                // here.
                pDb.AddPlatformData(deviceLogSetting);
            }

            var includeName = new List<string>
            {
                "DeviceLogProfilesString", "DeviceLogId"
            };


            return UpdateDeviceIncludeName(deviceList, includeName);
        }

        /// <summary>
        /// Example: with DeviceLogId 0, MaxDeviceLogId 9 and profiles ["a"], the device gets 10 and
        /// pfData.MaxDeviceLogId becomes 10. An empty list sets DeviceLogId to 0. Any exception,
        /// such as null profileIds, returns false, but changes made before the throw stay on the
        /// passed objects.
        /// </summary>
        private (bool, DeviceData, PlatformData) UpdateDeviceLogProfileAndDeviceLogId(
            DeviceData deviceData, List<string> profileIds, PlatformData pfData,
            PlatformDataManager.PlatformDataManager pfDataManager)
        {
            try
            {
                deviceData.DeviceLogProfiles = profileIds;

                if (profileIds.Any())
                {
                    if (deviceData.DeviceLogId == 0)
                        //Set device ID as next number of max device ID 
                        deviceData.DeviceLogId = ++pfData.MaxDeviceLogId;
                    return (true, deviceData, pfData);
                }

                // No any valid device log profile, set deviceLogId as 0
                // No logging will be done for this device
                deviceData.DeviceLogId = 0;
                return (true, deviceData, pfData);
            }
            catch (Exception)
            {
                return (false, deviceData, pfData);
            }
        }
    }
}

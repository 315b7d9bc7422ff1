/*
 * Turns rows of a shared Azure table, opened through TableHelper as "BRAdmin", into edge-client
 * settings, model pictures and DeviceData lists, with each kind of row kept in its own partition.
 * SearchDeviceFromTable reads the registration partition and RefreshDeviceFromTable reads the
 * status partition; apart from that they run the same loop. In that loop, each row's Source
 * decides whether its NotifyParameter JSON is an OID-to-value map, which ParseDeviceData turns
 * into a device, or a DeviceData serialized whole. When the caller passes the previous device
 * list, GetConnectionDataAsync first loads the settings and per-client progress rows, and
 * AzureConnectionError uses them to set Connected on each device. The static searches log and
 * swallow every error; the instance searches return code 3 for a missing or malformed table URI
 * and 0 otherwise.
 */
using AzureConnector.Core.Azure.Storage.Table;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Message;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.Common.Data.Proxy;
using Umbrella.PF.Control.LightSolution;

namespace Umbrella.PF.Control.Discovery
{
    /// <summary>
    /// Has no fields, so every call stands on its own; only the two device searches need an
    /// instance, because they call ParseDeviceData.
    /// </summary>
    public class DiscoverAzure
    {

        /// <summary>
        /// The edge clients that wrote their settings into the profile's table (client partition): per
        /// client id, its settings, name and the time of the row; null when the table can't be read.
        /// </summary>
        public static async Task<Dictionary<string, (string SettingString, string ClientName, DateTimeOffset ClientDate)>> SearchClientFromTable(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy)
        {
            try
            {
                // A new TableHelper, with a proxy built from the proxy settings, is made on each
                // call, and every row of the client partition is read.
                var entities = await new TableHelper(new Uri(profile.TableUri), ProxyHelper.CreateWebProxy(proxy), "BRAdmin").GetEntityAsync<BradminTableEntity>(AzureUtil.PartitionKeyClient).ConfigureAwait(false);
                // The row key is the client id. If several rows share one key, only the first is
                // kept. A row with no Timestamp gets DateTimeOffset.MinValue, so it sorts as the
                // oldest.
                return entities.GroupBy(e => e.RowKey).ToDictionary(g => g.Key, g => (g.First().NotifyParameter, g.First().Source, g.First().Timestamp ?? DateTimeOffset.MinValue));
            }
            catch (Exception e)
            {
                // Any failure lands here, including an empty or malformed TableUri thrown by the
                // Uri constructor.
                Logger.Error(LogCategory.AzureControl, "SearchClientFromTable: " + e.Message);
                // Callers must check for null here, unlike the image search below, which returns
                // an empty dictionary on failure.
                return null;
            }
        }

        /// <summary>
        /// The pictures of the given models that a client uploaded to the profile's table, per model name.
        /// </summary>
        public static async Task<Dictionary<string, byte[]>> SearchDeviceImageFromTable(List<string> modelNames, ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy)
        {
            try
            {
                // This reads the whole device-image partition; the filtering by model happens in
                // memory afterwards.
                var entities = await new TableHelper(new Uri(profile.TableUri), ProxyHelper.CreateWebProxy(proxy), "BRAdmin").GetEntityAsync<BradminTableEntity>(AzureUtil.PartitionKeyDeviceImage).ConfigureAwait(false);
                // Only rows whose key is one of the requested model names and whose payload is
                // non-empty are kept, and the first row per model wins. One payload that is not
                // valid base64 throws inside ToDictionary, so the catch returns no pictures at
                // all.
                return entities.Where(e => modelNames.Contains(e.RowKey) && !string.IsNullOrEmpty(e.NotifyParameter))
                    .GroupBy(e => e.RowKey).ToDictionary(g => g.Key, g => Convert.FromBase64String(g.First().NotifyParameter));
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.AzureControl, "SearchDeviceImageFromTable: " + e.Message);
                // An empty dictionary lets callers look up models without a null check.
                return new Dictionary<string, byte[]>();
            }
        }

        /// <summary>Search devices from azure table</summary>
        public async Task<Tuple<int, List<DeviceData>>> SearchDeviceFromTable(ConfigurationSectionAzureProfile profile, System.Net.IWebProxy proxy, CancellationToken token, List<DeviceData> oldAzureDevice = null)
        {
            // Nothing in this method changes ret, so a search that gets past the URI checks always
            // returns 0.
            int ret = 0;
            var devlist = new List<DeviceData>();

            // Code 3 with an empty list means no table is set for this profile.
            if (string.IsNullOrEmpty(profile.TableUri))
            {
                // profile empty, return empty list.
                return new Tuple<int, List<DeviceData>>(3, devlist);
            }

            Uri uri;
            try
            {
                // A malformed URI is treated like a missing one and also returns code 3.
                uri = new Uri(profile.TableUri);
            }
            catch
            {
                return new Tuple<int, List<DeviceData>>(3, devlist);
            }

            var tableHelper = new TableHelper(uri, proxy, "BRAdmin");
            // Errors from this read are not caught in this method, so they reach the caller.
            var entities = await tableHelper.GetEntityAsync<BradminTableEntity>(AzureUtil.PartitionKeyRegistration);
            // The connection data is fetched only when a previous device list is passed. Otherwise
            // both values are null, and Connected keeps what ParseDeviceData or the JSON gave it.
            var (azureSettings, progresses) = oldAzureDevice == null ? (null, null) : await GetConnectionDataAsync(tableHelper).ConfigureAwait(false);

            foreach (var entity in entities)
            {
                // The template row shares the partition with the devices but describes no device.
                if (entity.RowKey == AzureUtil.DeviceIdTemplate)
                    continue;

                try
                {
                    // A Source other than "device" or "client" leaves this blank DeviceData, which
                    // still gets the date and profile id and is added to the list.
                    var device = new DeviceData();
                    switch (entity.Source)
                    {
                        case "device":
                            // For devices that report directly, NotifyParameter is a JSON object
                            // that maps each OID string to its value.
                            var oids = JsonUtil.Deserialize<Dictionary<string, string>>(entity.NotifyParameter);
                            device = this.ParseDeviceData(oids, ConnectionType.Azure);
                            break;
                        case "client":
                            device = JsonUtil.Deserialize<DeviceData>(entity.NotifyParameter);
                            // The JSON may carry any connection type, so it is overwritten to mark
                            // the device as reached through an edge client.
                            device.ConnectionType = ConnectionType.AzureClient;
                            break;
                    }

                    // The table row's timestamp replaces the parsed discovery date when it is
                    // present.
                    device.InitialDiscoveryDate = entity.Timestamp ?? device.InitialDiscoveryDate;
                    // Each device is tagged with the id of the profile it was read from.
                    device.AzureMasterId = profile.ProfileId;
                    if (azureSettings != null)
                    {
                        // When settings are present, progresses is always a dictionary as well. A
                        // null EdgeClientId is looked up as an empty key, and a client with no
                        // progress row passes null.
                        device.Connected = AzureConnectionError.IsOnlineDevice(device, azureSettings, DateTimeOffset.Now,
                            progresses.TryGetValue(device.EdgeClientId ?? string.Empty, out var progress) ? progress : null, entity, oldAzureDevice);
                    }

                    devlist.Add(device);

                }
                catch (Exception e)
                {
                    // A bad row is logged by its key and skipped; the other rows are still parsed.
                    Logger.Error(LogCategory.AzureControl, entity.RowKey + ": " + e.Message);
                }
            }

            // Cancellation is checked only once, after every row has been parsed, because the
            // token is not passed to the table read.
            token.ThrowIfCancellationRequested();

            return new Tuple<int, List<DeviceData>>(ret, devlist);
        }

        /// <summary>Refresh azure devices from azure table</summary>
        public async Task<Tuple<int, List<DeviceData>>> RefreshDeviceFromTable(ConfigurationSectionAzureProfile profile, System.Net.IWebProxy proxy, CancellationToken token = default, List<DeviceData> oldAzureDevice = null)
        {
            // Same steps and return codes as SearchDeviceFromTable. The token defaults to none, so
            // by default the call cannot be cancelled.
            int ret = 0;
            var devlist = new List<DeviceData>();

            if (string.IsNullOrEmpty(profile.TableUri))
            {
                // profile empty, return empty list.
                return new Tuple<int, List<DeviceData>>(3, devlist);
            }

            Uri uri;

            try
            {
                uri = new Uri(profile.TableUri);
            }
            catch
            {
                return new Tuple<int, List<DeviceData>>(3, devlist);
            }

            var tableHelper = new TableHelper(uri, proxy, "BRAdmin");
            // Refresh reads the status partition, where rows hold the current state, instead of
            // the registration partition.
            var entities = await tableHelper.GetEntityAsync<BradminTableEntity>(AzureUtil.PartitionKeyStatus);
            var (azureSettings, progresses) = oldAzureDevice == null ? (null, null) : await GetConnectionDataAsync(tableHelper).ConfigureAwait(false);

            foreach (var entity in entities)
            {
                if (entity.RowKey == AzureUtil.DeviceIdTemplate)
                    continue;

                try
                {
                    // Rows with an unknown Source are still added as blank devices here too.
                    var device = new DeviceData();
                    switch (entity.Source)
                    {
                        case "device":
                            var oids = JsonUtil.Deserialize<Dictionary<string, string>>(entity.NotifyParameter);
                            device = this.ParseDeviceData(oids, ConnectionType.Azure);
                            break;
                        case "client":
                            // As in the search path, client-sourced entries are marked AzureClient.
                            device = JsonUtil.Deserialize<DeviceData>(entity.NotifyParameter);
                            device.ConnectionType = ConnectionType.AzureClient;
                            break;
                    }

                    // The table timestamp overrides the parse-time date, as in the search path.
                    device.InitialDiscoveryDate = entity.Timestamp ?? device.InitialDiscoveryDate;
                    device.AzureMasterId = profile.ProfileId;
                    if (azureSettings != null)
                    {
                        // The online check gets the same inputs as in the search: settings, the
                        // current time, the client's progress, the row and the previous list.
                        device.Connected = AzureConnectionError.IsOnlineDevice(device, azureSettings, DateTimeOffset.Now,
                            progresses.TryGetValue(device.EdgeClientId ?? string.Empty, out var progress) ? progress : null, entity, oldAzureDevice);
                    }

                    devlist.Add(device);

                }
                catch (Exception e)
                {
                    // A failure in one row does not stop the refresh of the others.
                    Logger.Error(LogCategory.AzureControl,entity.RowKey + ": " + e.Message);
                }
            }

            // Cancellation takes effect only after all rows are handled.
            token.ThrowIfCancellationRequested();

            return new Tuple<int, List<DeviceData>>(ret, devlist);
        }

        /// <summary>
        /// The table's Azure settings and each edge client's progress (by client id), from which
        /// AzureConnectionError tells whether a device is still online; no settings when the row is missing.
        /// </summary>
        private static async Task<(AzureSettings, Dictionary<string, ClientProgressData>)> GetConnectionDataAsync(TableHelper tableHelper)
        {
            // Only the row keyed RowKeyAzure in the settings partition is used. The
            // null-conditional handles a read that returns null.
            var settings = (await tableHelper.GetEntityAsync<BradminTableEntity>(AzureUtil.PartitionKeySettings).ConfigureAwait(false))?.FirstOrDefault(x => x.RowKey == AzureUtil.RowKeyAzure);
            // A null result from the progress partition is treated as no rows, so the dictionary
            // below is always built.
            var progresses = await tableHelper.GetEntityAsync<BradminTableEntity>(AzureUtil.PartitionKeyClientProgress).ConfigureAwait(false) ?? Enumerable.Empty<BradminTableEntity>();
            // Settings become null when the row or its payload is missing, and callers take that
            // as the signal to skip the online check. Progress rows with no Progress value are
            // left out.
            return (settings?.NotifyParameter == null ? null : JsonUtil.Deserialize<AzureSettings>(settings.NotifyParameter),
                progresses.Where(x => x.Progress != null).ToDictionary(x => x.RowKey, x => JsonUtil.Deserialize<ClientProgressData>(x.Progress)));
        }

        /// <summary>Parse device data from oid values</summary>
        /// <param name="oids">oid to mib value Dictionary.</param>
        public DeviceData ParseDeviceData(Dictionary<string, string> oids, ConnectionType connectionType, bool refresh = false)
        {
            // The values set here are the defaults for anything the OIDs don't supply. Because
            // DeviceMaker is always Brother, the Brother-only checks further down always run.
            var device = new DeviceData()
            {
                Connected = true, DeviceMaker = DeviceMaker.Brother, AddDeviceDate = DateTime.Now, InitialDiscoveryDate = DateTime.Now, LastUpdateDate = DateTime.Now, CommunicationType = CommunicationType.Tcp, ConnectionType = connectionType,
            };

            // One try covers all parsing, so an exception stops the parse at that point and the
            // device filled so far is still returned.
            try
            {
                string value;
                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.Ip4Address), out value))
                {
                    device.Ip = value;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.MacAddress), out value))
                {
                    var mac = value;
                    // Starting at 2 and stepping 3 accounts for each colon just inserted. For
                    // example, "0080927AB1C2" becomes "00:80:92:7A:B1:C2": the last insert is at
                    // index 14, and the loop stops at 17.
                    for (var i = 2; i < mac.Length; i += 3)
                    {
                        mac = mac.Insert(i, ":");
                    }
                    device.MacAddress = mac;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.NodeName), out value))
                {
                    device.NodeName = value;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.ModelName), out value))
                {
                    device.ModelName = value;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.Serial), out value))
                {
                    device.Serial = value;
                }

                oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.NetUserName), out var netUserName);
                oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.NetModelName), out var netModelName);
                // The model type is derived from the network model name, the model name, and
                // whether a network user name was reported.
                device.ModelType = CommonUtil.ConvertModelType(netModelName, device.ModelName, !string.IsNullOrEmpty(netUserName));

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PanelString), out value))
                {
                    device.PanelString = value;
                    // The hex form is taken from the bytes of Encoding.Default with the dashes
                    // removed, so "OK" gives "4F4B". It is used by the charset conversion below.
                    device.PanelStringHex = BitConverter.ToString(Encoding.Default.GetBytes(value)).Replace("-", string.Empty);
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.UstatusCode), out value))
                {
                    device.UstatusCode = value;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.CurrentLocalization), out value))
                {
                    device.CurrentLocalization = value;
                }

                int tempRes;
                // A numeric localization picks the matching row of the supported-localizations
                // table. For example, "3" looks up the SupportedLocalizations OID followed by
                // ".3".
                if (int.TryParse(device.CurrentLocalization, out tempRes))
                {
                    var rfc_mib_id = MibUtil.ConvertMibId2Oid(MibUtil.MibId.SupportedLocalizations) + ($".{tempRes}");
                    string rfc_mib_value;
                    if (oids.TryGetValue(rfc_mib_id, out rfc_mib_value))
                    {
                        device.CharsetRfc = MibUtil.GetCharCode(rfc_mib_value);
                    }
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.Location), out value))
                {
                    device.Location = value;

                    var locationByte = Encoding.ASCII.GetBytes(value);
                    // Encoding.ASCII turns each non-ASCII character into '?' (3F), so the hex
                    // string can lose characters that Location still has.
                    device.LocationHex = BitConverter.ToString(locationByte).Replace("-", string.Empty);

                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.Contact), out value))
                {
                    device.Contact = value;

                    var contactByte = Encoding.ASCII.GetBytes(value);
                    device.ContactHex = BitConverter.ToString(contactByte).Replace("-", string.Empty);
                }

                // Localization character to charset
                device.PanelString = MibUtil.ConvLocalizationCharsetString(device.PanelString, device.PanelStringHex, device.CharsetRfc);

                // brother online registration
                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.BrotherOnlineSupportInfo), out value))
                {
                    // Convert.ToInt32 throws on non-numeric text, which jumps to the catch and
                    // leaves every later field unset.
                    device.BrotherOnlineSupport = Convert.ToInt32(value) != 0;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.BrotherOnlineRequestStatus), out value))
                {
                    device.BrotherOnlineRegistrationStatus = (BrotherOnlineRegistrationStatus)Convert.ToInt32(value);
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.BrInfoMaintenance), out value))
                {
                    device.BrInfoMaintenanceHexString = value;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.BrInfoMaintenance2), out value))
                {
                    device.BrInfoMaintenance2HexString = value;
                }

                if (device.DeviceMaker == DeviceMaker.Brother)
                {
                    // A model name or serial reported as an empty string stops parsing. The blank
                    // DeviceData returned in that case is still added to the list by the search
                    // methods.
                    if (device.ModelName == string.Empty)
                    {
                        Logger.Error(LogCategory.AzureControl, "Can not add/refresh this device because of empty model name.(Address:" + device.Ip + ")");
                        return new DeviceData();
                    }
                    if (device.Serial == string.Empty)
                    {
                        Logger.Error(LogCategory.AzureControl, "Can not add/refresh this device because of empty serial number.(Address:" + device.Ip + ")");
                        return new DeviceData();
                    }

                    // The status text is always built in English, from the status code, the model
                    // type and the maintenance hex.
                    device.StatusString = Err2Str.GetStatusString(device.UstatusCode, MessageConstants.LanguageId.EN, device.ModelType, device.BrInfoMaintenanceHexString);
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.FirmwareInformation), out value))
                {
                    device.MainFirmwareVersion = value;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.SubFirmwareInformation), out value))
                {
                    device.SubFirmwareVersion = value;
                }

                int tonlevel;
                // A non-numeric print counter leaves TotalPageCount at its default.
                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PrintCounter), out value) && int.TryParse(value, out tonlevel))
                {
                    device.TotalPageCount = tonlevel;
                }

                // Schema Version
                int schemaVersion;
                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.SchemaVersion), out value) && int.TryParse(value, out schemaVersion))
                {
                    device.SchemaVersion = schemaVersion;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.NetSubnetMask), out value))
                {
                    device.SubnetMask = value;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.NetGateway), out value))
                {
                    device.Gateway = value;
                }

                int bInt;
                // The parsed number is cast straight to BootMethod without a range check.
                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.BootMethod), out value) && int.TryParse(value, out bInt))
                {
                    device.BootMethod = (BootMethod)bInt;
                }

                var cryptPjlEnable = false;
                if (!refresh && oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.CryptoPjlIndex), out value))
                {
                    // If the object id doesn't exist, value = null, so cryptPjlSupport = false.
                    cryptPjlEnable = !string.IsNullOrEmpty(value);
                }
                device.CryptPjlSupport = cryptPjlEnable;

                oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.CustomUiSupportInformation), out value);
                // Only the exact string "1" counts as support; a missing OID gives false.
                device.CustomUiSupport = value == "1";

                // custom ui information
                var customUiVersion = string.Empty;
                int? customUilockState = null;

                // The lock state and version are read only for devices with custom UI support.
                // Otherwise the version is an empty string and the lock state is null.
                if (device.CustomUiSupport)
                {

                    int tempUilock;
                    oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.CustomUiLockState), out value);
                    if (value != null && int.TryParse(value, out tempUilock))
                    {
                        customUilockState = tempUilock;
                    }
                    oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.CustomUiVersion), out value);
                    customUiVersion = value;
                }

                device.CustomUiVersion = customUiVersion;
                device.CustomUiLockState = customUilockState;

                // This is set to true for every device parsed here, whatever the OIDs say.
                device.IsPasswordLock = true;

                int resultInt;
                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PasswordPolicyMininumLength), out value))
                {
                    // A value that is present but not numeric becomes 0; a missing OID leaves the
                    // default in place.
                    device.PasswordMinLength = int.TryParse(value, out resultInt) ? resultInt : 0;
                }

                // The value read here is used by the branch below, so no other lookup may be
                // placed between them.
                oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.BrInfoSupplyType), out value);

                // Only Laser, A3 and Postscript models get a number: the parsed value, or 0 when
                // it is missing or not numeric. All other types get null.
                if (device.ModelType == ModelType.Laser || device.ModelType == ModelType.A3 || device.ModelType == ModelType.Postscript)
                {
                    if (value != null && int.TryParse(value, out resultInt))
                    {
                        device.BrInfoSupplyType = resultInt;
                    }
                    else
                    {
                        device.BrInfoSupplyType = 0;
                    }
                }
                else
                {
                    device.BrInfoSupplyType = null;
                }

                // light solution
                int solutionEnabled;
                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.LightSolutionVersion), out value))
                {
                    if (value != null && int.TryParse(value, out solutionEnabled))
                    {
                        // Support requires the value 1 and a serial that is not
                        // SearchLsDevice.DefaultSerialNumber.
                        device.LightSolutionSupport = solutionEnabled == 1 && device.Serial != SearchLsDevice.DefaultSerialNumber;
                    }
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.Preference), out value))
                {
                    device.SolutionSwitchHexString = value;
                }

                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PhoenixCapability), out value))
                {
                    device.PhoenixCapabilityString = value;
                }

                int ews443Enabled;
                if (oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.Ews443Enabled), out value))
                {
                    if (value != null && int.TryParse(value, out ews443Enabled))
                    {
                        // The port flags are stored as the raw integers the device reports, not as
                        // booleans.
                        device.BrEwsSslPortEnable = ews443Enabled;
                    }
                }

                int ews80Enabled;
                oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.Ews80Enabled), out value);
                if (value != null && int.TryParse(value, out ews80Enabled))
                {
                    device.BrEwsRegularPortEnable = ews80Enabled;
                }

                int ews8080Enabled;
                oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.Ews8080Enabled), out value);
                if (value != null && int.TryParse(value, out ews8080Enabled))
                {
                    device.PsPortHttpExtensions = ews8080Enabled;
                }

                // Both maintenance hex strings are parsed into lookup tables by index; a missing
                // string is passed through as null.
                var maintenanceInfoDictionary = LogMibParser.ConvLikeInfoCounter(device.BrInfoMaintenanceHexString);
                var maintenance2InfoDictionary = LogMibParser.ConvLikeInfoCounter(device.BrInfoMaintenance2HexString);
                // The tuple comes back in K, C, M, Y order, which is why it is assigned field by
                // field.
                var (k, c, m, y) = LogMibParser.GetTonerInkLife(maintenanceInfoDictionary);
                device.TonerInkLifeC = c;
                device.TonerInkLifeM = m;
                device.TonerInkLifeY = y;
                device.TonerInkLifeK = k;


                // In the second maintenance table, indices 165 to 168 map to cartridge K, C, M, Y,
                // and indices 169 to 172 map to sub-tank K, C, M, Y.
                device.CartridgeLifeC = LogMibParser.GetIndexValue(maintenance2InfoDictionary, 166);
                device.CartridgeLifeM = LogMibParser.GetIndexValue(maintenance2InfoDictionary, 167);
                device.CartridgeLifeY = LogMibParser.GetIndexValue(maintenance2InfoDictionary, 168);
                device.CartridgeLifeK = LogMibParser.GetIndexValue(maintenance2InfoDictionary, 165);

                device.SubTankLifeC = LogMibParser.GetIndexValue(maintenance2InfoDictionary, 170);
                device.SubTankLifeM = LogMibParser.GetIndexValue(maintenance2InfoDictionary, 171);
                device.SubTankLifeY = LogMibParser.GetIndexValue(maintenance2InfoDictionary, 172);
                device.SubTankLifeK = LogMibParser.GetIndexValue(maintenance2InfoDictionary, 169);

                // device status color
                oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.DeviceStatusColorTheme), out var themeCode);
                oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.EventType), out var eventType);
                oids.TryGetValue(MibUtil.ConvertMibId2Oid(MibUtil.MibId.EventCode), out var eventCode);
                // Any of the three OIDs that is missing is passed as null to the colour lookup.
                device.DeviceStatusColor = DeviceDataUtil.GetDeviceStatusColor(device.DeviceMaker, themeCode, eventType, eventCode);
            }
            catch (Exception e)
            {
                // The error is only logged, and the partly filled device is still returned.
                Logger.Error(LogCategory.AzureControl, "message:" + e.Message);
            }
            // This end marker is skipped only by the two early returns for an empty model name or
            // serial.
            Logger.Debug(LogCategory.AzureControl, "GetDeviceInfo() end");

            return device;
        }

    }
}

/*
 * Finds printers over IPv4 SNMP and over USB, turns each one into a DeviceProfile (or a DeviceData
 * in SearchUsb2) and hands it to a callback from the caller. A network search first turns each
 * search key into an address: it uses the key directly, or it matches a broadcast SNMP reply
 * against a MAC or serial key. CreateNetworkDevice then checks the password and reads the identity
 * OIDs, either in one multi-get or one get at a time, depending on the configured priority. A USB
 * search enumerates attached devices and filters them by vendor ID and model name. It fills in
 * details either through the WinUSB ADS path or through PML queries wrapped in PJL, which
 * MakeGetPmlString builds and PmlGetValuesAsync parses back into a map from OID to value. The
 * static Check helpers read single values for an existing profile over the connection it records,
 * and the WriteDebugLog overloads prefix every trace line with a device label or an address.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Umbrella.SymeFen;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Control.Discovery;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Control.Deploy.Extensions;
using Umbrella.PF.Protocol.Snmp;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Has no instance fields, and its only fields are static and read-only, so the instance
    /// methods need this only to reach SnmpGet and the instance WriteDebugLog overloads.
    /// </summary>
    public class DeviceSearcher
    {
        /// <summary>
        /// Tells how the key of a search entry is read. SearchNetwork acts on IpAddress, NodeName,
        /// MacAddress and SerialNumber and stops at any other type. SearchUsb can match only
        /// SerialNumber and ModelName.
        /// </summary>
        public enum SearchTargetType
        {
            BroadcastAddress,
            IpAddress,
            NodeName,
            MacAddress,
            SerialNumber,
            ModelName
        }

        /// <summary>
        /// Terminates each PML request line built by MakeGetPmlString and splits PJL responses,
        /// where items end with this sequence followed by a form feed.
        /// </summary>
        private static readonly string EndLine = "\r\n";
        /// <summary>
        /// A PJL ECHO request framed by escape sequences; CheckPjlResponseAsync sends it as ASCII
        /// and only checks that some bytes came back.
        /// </summary>
        private const string PjlEcho = "\u001B%-12345X@PJL\r\n@PJL ECHO\r\n\u001B%-12345X";

        // Network (IPv4, SNMP v1,v2) ###############################################################################################################################

        public async Task SearchNetwork(Action<DeviceProfile> deviceFoundCallback, CancellationToken cancelToken, List<KeyValuePair<string, SearchTargetType>> searchAddresses
            , bool checkPassword = true)
        {
            // Processes the entries in list order and reports each found device through
            // deviceFoundCallback as soon as it is built. An entry that can't be resolved, or
            // whose type isn't handled, returns from the whole method, so later entries are
            // skipped. A null list only logs start and end. The list overload of WriteDebugLog
            // takes its label from the first entry only.
            await WriteDebugLog(searchAddresses, SettingLogger.LogLevel.Information, "[DeviceSearcher] SearchNetwork is called.").ConfigureAwait(false);

            // The finally block logs completion on every exit, including the early returns inside
            // the loop and any exception thrown by SNMP or by the callback.
            try
            {
                if (searchAddresses != null)
                {
                    foreach (var search in searchAddresses)
                    {
                        // Each handled branch sets this before the shared CreateNetworkDevice call
                        // below; the unhandled branch returns first, so the variable is definitely
                        // assigned where it is used.
                        string ipAddress;
                        DeviceProfile dp;

                        if (search.Value == SearchTargetType.IpAddress || search.Value == SearchTargetType.NodeName)
                        {
                            // for SearchTargetType.IpAddress and SearchTargetType.NodeName :
                            // - this search key value is IP address, so use the search key value as ip address.
                            ipAddress = search.Key;
                        }
                        else if (search.Value == SearchTargetType.MacAddress)
                        {
                            // for SearchTargetType.MacAddress :
                            // - the search key value is MacAddress, so Get IPAddress of the Device with broadcast snmp.
                            if (!SnmpApplicationSettings.SnmpConfig.Snmpv1Enable)
                            {
                                // The MAC lookup needs a broadcast SNMPv1 get, so with v1 disabled
                                // the whole search ends here rather than skipping just this entry.
                                await WriteDebugLog(searchAddresses, SettingLogger.LogLevel.Error, $"[DeviceSearcher] No SNMPv1 Support:{search.Value}").ConfigureAwait(false);
                                return;
                            }

                            using (var client = new SnmpManagerWrapper(SnmpApplicationSettings.SnmpConfig))
                            {
                                // Asks every device that answers on the limited broadcast address
                                // for one OID and collects each reply with its sender address. A
                                // null retInfos becomes a null targetInfo through the
                                // null-conditional below.
                                var retInfos = client.BroadcastGet("255.255.255.255", new List<string> { "1.3.6.1.2.1.2.2.1.6.1" });
                                var targetInfo = retInfos?.FirstOrDefault(x =>
                                {
                                    // Rebuilds the octet string as uppercase two-digit hex pairs
                                    // joined by colons, so bytes 0x0A, 0xB1 become "0A:B1". The
                                    // result is compared with the key by exact string equality, so
                                    // the key must use the same case and the same separator.
                                    var oidData = new StringBuilder();
                                    for (int i = 0; i < x.GetValue(0).OstringByte.Length; i++)
                                    {
                                        if (i != 0)
                                        {
                                            oidData.Append(":");
                                        }
                                        oidData.Append($"{x.GetValue(0).OstringByte[i]:X2}");
                                    }
                                    return oidData.ToString() == search.Key;
                                });
                                // No reply matched the key, and the search stops instead of moving
                                // on to the next entry.
                                if (targetInfo == null)
                                {
                                    await WriteDebugLog(searchAddresses, SettingLogger.LogLevel.Error, $"[DeviceSearcher] No Device {search.Key}:{search.Value}").ConfigureAwait(false);
                                    return;
                                }

                                // The sender address of the matching reply becomes the address for
                                // the full profile read.
                                ipAddress = targetInfo.Address;
                            }
                        }
                        else if (search.Value == SearchTargetType.SerialNumber)
                        {
                            // for SearchTargetType.SerialNumber :
                            // - the search key value is Serial, so Get IPAddress of the Device with broadcast snmp.
                            using (var client = new SnmpManagerWrapper(SnmpApplicationSettings.SnmpConfig))
                            {
                                // Unlike the MAC branch, this branch checks SNMPv1 after the SNMP
                                // client is created; the using block disposes the client on this
                                // return.
                                if (!SnmpApplicationSettings.SnmpConfig.Snmpv1Enable)
                                {
                                    await WriteDebugLog(searchAddresses, SettingLogger.LogLevel.Error, $"[DeviceSearcher] No SNMPv1 Support:{search.Value}").ConfigureAwait(false);
                                    return;
                                }

                                // Same broadcast lookup as for MAC, but here the reply's octet
                                // string is compared with the key as text, with case-sensitive
                                // equality.
                                var retInfos2 = client.BroadcastGet("255.255.255.255", new List<string> { "1.3.6.1.2.1.43.5.1.1.17.1" });
                                var targetInfo2 = retInfos2?.FirstOrDefault(x =>
                                {
                                    return x.GetValue(0).Ostring == search.Key;
                                });
                                if (targetInfo2 == null)
                                {
                                    await WriteDebugLog(searchAddresses, SettingLogger.LogLevel.Error, $"[DeviceSearcher] No Device {search.Key}:{search.Value}").ConfigureAwait(false);
                                    return;
                                }

                                ipAddress = targetInfo2.Address;
                            }
                        }
                        else
                        {
                            // When designation method isn't specified (ModelName, etc.) :
                            // - Unless other logic, return. It means no search.
                            return;
                        }

                        // search network printer with ip address.
                        dp = await CreateNetworkDevice(ipAddress, checkPassword).ConfigureAwait(false);
                        // CreateNetworkDevice returns null on any password, connection or read
                        // failure; such a device is skipped without a callback, and the loop
                        // carries on.
                        if (dp != null)
                        {
                            // The callback runs inline in this loop, so a slow callback delays the
                            // remaining entries and a throwing one ends the search.
                            deviceFoundCallback(dp);
                        }
                    }
                }
            }
            finally
            {
                await WriteDebugLog(searchAddresses, SettingLogger.LogLevel.Information, "[DeviceSearcher] SearchNetwork is completed.").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds a network DeviceProfile. It first checks SNMP access with or without a password,
        /// then reads identity and capability OIDs from the address. Any failed mandatory step
        /// returns null rather than throwing on SNMP errors. On success the profile has Connection
        /// set to Network_IPv4, and the finally block logs completion on both paths.
        /// </summary>
        public async Task<DeviceProfile> CreateNetworkDevice(string address, bool checkPassword = true)
        {
            await WriteDebugLog(address, SettingLogger.LogLevel.Information, "[DeviceSearcher] CreateNetworkDevice is called.").ConfigureAwait(false);

            // Interface is created up front because both read branches below write straight into
            // dp.Interface.
            var dp = new DeviceProfile()
            {
                Interface = new DeviceInterface()
            };

            try
            {
                // Password check :
                // - Need password for setting?
                if (checkPassword)
                {
                    // When password is set :
                    // - Try connection by using the password.
                    (bool pswdResult, CallbackResult snmpResult) = await Umbrella.PF.BusinessLogic.SnmpFunction.SnmpFunction.UmbrellaValidatePasswordAsync(
                        address: address,
                        password: dp.DevicePassword,
                        config: SnmpApplicationSettings.SnmpConfig).ConfigureAwait(false);

                    // Connection failure(User error) :
                    // - Error log and return.
                    if (!pswdResult)
                    {
                        // With password checking on, any failed validation counts as a user error
                        // and no profile is produced, whatever CallbackResult was returned.
                        await WriteDebugLog(address, SettingLogger.LogLevel.Error, "[DeviceSearcher] Invalid Password").ConfigureAwait(false);
                        return null;
                    }

                    // Here PasswordProtected only reflects whether the profile carries a password,
                    // not what the device reported.
                    dp.PasswordProtected = !string.IsNullOrEmpty(dp.DevicePassword);
                }
                // When password is not set :
                // - Try connection by not using the password.
                else
                {
                    (bool pswdResult, CallbackResult snmpResult) = await Umbrella.PF.BusinessLogic.SnmpFunction.SnmpFunction.UmbrellaValidatePasswordAsync(
                        address: address,
                        password: string.Empty,
                        config: SnmpApplicationSettings.SnmpConfig);

                    // Connection failure(User error) :
                    // - When CallbackResult is NetworkConnectFailed :
                    // - Not PasswordCheck error.
                    // - Connection by snmp failed.
                    if (snmpResult == CallbackResult.NetworkConnectFailed)
                    {
                        // With checking off, a wrong password is not an error; only a network
                        // failure or a system error ends the read.
                        await WriteDebugLog(address, SettingLogger.LogLevel.Error, "[DeviceSearcher] Connection Error").ConfigureAwait(false);
                        return null;
                    }

                    // Connection failure(System error) :
                    // - When CallbackResult is SystemError :
                    // - Error at packet encoding or decode.
                    if (snmpResult == CallbackResult.SystemError)
                    {
                        await WriteDebugLog(address, SettingLogger.LogLevel.Error, $"[DeviceSearcher] SNMP Error :{snmpResult}").ConfigureAwait(false);
                        return null;
                    }

                    // If validation with an empty password fails, the device needs a password, so
                    // the flag is the negation of the result.
                    dp.PasswordProtected = !pswdResult;
                }

                // Get Device Data by snmp.
                using (var client = new SnmpManagerWrapper(SnmpApplicationSettings.SnmpConfig))
                {
                    // When connection setting has the priority for snmpv1 :
                    // - Connection with snmpv1 must be as primary connection.
                    // - Try connection with get multi data.
                    if (SnmpApplicationSettings.SnmpConfig.V1v2priority == SnmpConfig.V1v2Priority.V1)
                    {
                        // OID list for get multi data.
                        var oidList = new List<string>();
                        // The order of this list is the contract for the index reads below. Index
                        // 0 feeds IPAddress, 1 NodeName, 2 MACAddress, 3 SerialNumber, 4
                        // FirmwareInformation, 5 Location, 6 ModelName, 7 Manufacturer, 8
                        // JsonSchemaVersion, 9 data-control support and 10 RTC. Adding or
                        // reordering an OID means changing those indices as well.
                        oidList.Add("1.3.6.1.4.1.1240.2.3.4.5.2.3.0");
                        oidList.Add("1.3.6.1.2.1.1.5.0");
                        oidList.Add("1.3.6.1.2.1.2.2.1.6.1");
                        oidList.Add("1.3.6.1.2.1.43.5.1.1.17.1");
                        oidList.Add("1.3.6.1.4.1.1240.2.3.4.6.5.0");
                        oidList.Add("1.3.6.1.2.1.1.6.0");
                        oidList.Add("1.3.6.1.2.1.25.3.2.1.3.1");
                        oidList.Add("1.3.6.1.2.1.1.1.0");
                        oidList.Add("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3.0");
                        oidList.Add("1.3.6.1.4.1.2435.2.4.3.2435.5.39.1.0");
                        oidList.Add("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.7.0");

                        // get multi data by snmp connection :
                        // - Sending oid list to device.
                        var (snmpResult, oidDatas) = await client.GetV2V3(address, oidList);

                        // false :
                        // - Error. return null.
                        if (snmpResult != 0)
                        {
                            // Any nonzero overall result from the multi-get drops the device
                            // without a log line, unlike the per-OID branch, where SnmpGet logs
                            // the error.
                            return null;
                        }

                        // eque :
                        // - All oid must return with data from device.
                        // - Responded OID lengths must equal to OID's list lengths.
                        // - All oid Status must be NoError.
                        if (!(oidDatas.Count == oidList.Count &&
                              oidDatas[0].Status == 0 &&
                              oidDatas[1].Status == 0 &&
                              oidDatas[2].Status == 0 &&
                              oidDatas[3].Status == 0 &&
                              oidDatas[4].Status == 0 &&
                              oidDatas[5].Status == 0 &&
                              oidDatas[6].Status == 0 &&
                              oidDatas[7].Status == 0))

                        {
                            // The first eight values are mandatory: a short reply, or a nonzero
                            // status on any of them, drops the device. Indices 8 to 10 are
                            // optional and are checked one by one below; indexing them is in range
                            // because the count check guarantees eleven entries.
                            return null;
                        }

                        dp.Interface.IPAddress = oidDatas[0].Ostring;
                        dp.Interface.NodeName = oidDatas[1].Ostring;
                        // The MAC address is taken in its hex form rather than as octet text.
                        dp.Interface.MACAddress = oidDatas[2].HexValue;
                        dp.SerialNumber = oidDatas[3].Ostring;
                        dp.FirmwareInformation = oidDatas[4].Ostring;
                        dp.Location = oidDatas[5].Ostring;
                        dp.ModelName = oidDatas[6].Ostring;
                        dp.Manufacturer = oidDatas[7].Ostring;

                        // A missing or non-integer schema version falls back to
                        // JsonSchemaVersionNotChecked, and the PhoenixAvailable test below
                        // compares the stored version with 1.
                        if (oidDatas[8].Status == 0 && oidDatas[8].IntValue is int jsonSchemaVersion)
                        {
                            dp.JsonSchemaVersion = jsonSchemaVersion;
                        }
                        else
                        {
                            dp.JsonSchemaVersion = DeviceProfile.JsonSchemaVersionNotChecked;
                        }

                        // Checking PHOENIX Support.
                        if (oidDatas[9].Status == 0 && oidDatas[9].IntValue is int phoenixSupport)
                        {
                            // Only a value of exactly 1 means support; 0, 2 or a failed read all
                            // leave it false.
                            dp.Interface.DataControlSupport = phoenixSupport == 1;
                        }
                        else
                        {
                            dp.Interface.DataControlSupport = false;
                        }
                        // PhoenixAvailable needs a schema version of at least 1, data-control
                        // support and a positive IsDPKSettingSupported answer. The && chain
                        // short-circuits, so the async device query runs only when the first two
                        // hold. For example, version 2 with support 1 queries the device, while
                        // version 0 does not.
                        dp.Interface.PhoenixAvailable = dp.JsonSchemaVersion >= 1 && dp.Interface.DataControlSupport && await PhoenixPortController.IsDPKSettingSupported(dp).ConfigureAwait(false);
                        // The communication port follows directly from PhoenixAvailable, so the
                        // Phoenix port is chosen only when all three conditions passed.
                        dp.Interface.CommunicationPort = dp.Interface.PhoenixAvailable ? SettingCommunicationPort.Phoenix : SettingCommunicationPort.Standard;

                        // Checking RTC Support.
                        if (oidDatas[10].Status == 0 && oidDatas[10]?.IntValue is int hasRtc)
                        {
                            dp.HasRtc = hasRtc == 1;
                        }
                        else
                        {
                            dp.HasRtc = DeviceProfile.HasRtcDefault;
                        }
                    }
                    // When connection setting has the priority for snmpv2 :
                    // - Connection with snmpv2 must be as primary connection.
                    // - Try connection with get data.
                    else
                    {
                        // IPAddress
                        var (error, oidData) = await SnmpGet(client, address, "1.3.6.1.4.1.1240.2.3.4.5.2.3.0");
                        if (error != 0)
                        {
                            return null;
                        }
                        dp.Interface.IPAddress = oidData.Ostring;

                        // NodeName
                        (error, oidData) = await SnmpGet(client, address, "1.3.6.1.2.1.1.5.0");
                        if (error != 0)
                        {
                            return null;
                        }
                        dp.Interface.NodeName = oidData.Ostring;

                        // MACAddress
                        (error, oidData) = await SnmpGet(client, address, "1.3.6.1.2.1.2.2.1.6.1");
                        if (error != 0)
                        {
                            return null;
                        }
                        dp.Interface.MACAddress = oidData.HexValue;

                        // SerialNumber
                        (error, oidData) = await SnmpGet(client, address, "1.3.6.1.2.1.43.5.1.1.17.1");
                        if (error != 0)
                        {
                            return null;
                        }
                        dp.SerialNumber = oidData.Ostring;

                        // JsonSchemaVersion
                        (error, oidData) = await SnmpGet(client, address, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3.0");
                        // SnmpGet returns null data with every nonzero error, so the
                        // null-conditional matters only when a read succeeded but carried no
                        // value.
                        if (error == 0 && oidData?.IntValue is int jsonSchemaVersion)
                        {
                            dp.JsonSchemaVersion = jsonSchemaVersion;
                        }
                        else
                        {
                            dp.JsonSchemaVersion = DeviceProfile.JsonSchemaVersionNotChecked;
                        }

                        // Checking PHOENIX
                        (error, oidData) = await SnmpGet(client, address, "1.3.6.1.4.1.2435.2.4.3.2435.5.39.1.0");
                        if (error == 0 && oidData?.IntValue is int phoenixSupport)
                        {
                            dp.Interface.DataControlSupport = phoenixSupport == 1;
                        }
                        else
                        {
                            dp.Interface.DataControlSupport = false;
                        }
                        // In this branch IsDPKSettingSupported receives dp before
                        // FirmwareInformation, Location, ModelName and Manufacturer are read,
                        // whereas the multi-get branch fills those first.
                        dp.Interface.PhoenixAvailable = dp.JsonSchemaVersion >= 1 && dp.Interface.DataControlSupport && await PhoenixPortController.IsDPKSettingSupported(dp).ConfigureAwait(false);
                        dp.Interface.CommunicationPort = dp.Interface.PhoenixAvailable ? SettingCommunicationPort.Phoenix : SettingCommunicationPort.Standard;

                        // Checking RTC Support.
                        (error, oidData) = await SnmpGet(client, address, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.7.0");
                        if (error == 0 && oidData?.IntValue is int hasRtc)
                        {
                            dp.HasRtc = hasRtc == 1;
                        }
                        else
                        {
                            dp.HasRtc = DeviceProfile.HasRtcDefault;
                        }

                        // FirmwareInfomation
                        (error, oidData) = await SnmpGet(client, address, "1.3.6.1.4.1.1240.2.3.4.6.5.0");
                        // Firmware, location, model and manufacturer are mandatory even though
                        // they are read after the optional values, so a failure here discards the
                        // RTC and Phoenix results already gathered.
                        if (error != 0)
                        {
                            return null;
                        }
                        dp.FirmwareInformation = oidData.Ostring;

                        // Location
                        (error, oidData) = await SnmpGet(client, address, "1.3.6.1.2.1.1.6.0");
                        if (error != 0)
                        {
                            return null;
                        }
                        dp.Location = oidData.Ostring;

                        // ModelName
                        (error, oidData) = await SnmpGet(client, address, "1.3.6.1.2.1.25.3.2.1.3.1");
                        if (error != 0)
                        {
                            return null;
                        }
                        dp.ModelName = oidData.Ostring;

                        // Manufacturer
                        (error, oidData) = await SnmpGet(client, address, "1.3.6.1.2.1.1.1.0");
                        if (error != 0)
                        {
                            return null;
                        }
                        dp.Manufacturer = oidData.Ostring;
                    }
                }

                // For device that it's connecting, set connection type to network.
                dp.Interface.Connection = DeviceInterface.ConnectionType.Network_IPv4;

                // Output trace logs.
                await WriteDebugLog(address, SettingLogger.LogLevel.Debug, "[DeviceSearcher] DeviceProfile.ModelName : " + dp.ModelName).ConfigureAwait(false);
                await WriteDebugLog(address, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.JsonSchemaVersion : {dp.JsonSchemaVersion}").ConfigureAwait(false);
                await WriteDebugLog(address, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.FirmwareInformation : {dp.FirmwareInformation}").ConfigureAwait(false);
                await WriteDebugLog(address, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.PasswordProtected : {dp.PasswordProtected}").ConfigureAwait(false);
                await WriteDebugLog(address, SettingLogger.LogLevel.Debug, "[DeviceSearcher] DeviceProfile.Interface.IPAddress : " + dp.Interface.IPAddress).ConfigureAwait(false);
                await WriteDebugLog(address, SettingLogger.LogLevel.Debug, "[DeviceSearcher] DeviceProfile.Interface.NodeName : " + dp.Interface.NodeName).ConfigureAwait(false);
            }
            finally
            {
                await WriteDebugLog(address, SettingLogger.LogLevel.Information, "[DeviceSearcher] CreateNetworkDevice is completed.").ConfigureAwait(false);
            }

            // Reached only when every mandatory read succeeded; the early returns inside try skip
            // this line but still run the finally log.
            return dp;
        }

        // USB #########################################################################################################################################################

        public async Task SearchUsb(Action<DeviceProfile> deviceFoundCallback, CancellationToken cancelToken, List<KeyValuePair<string, SearchTargetType>> searchInfos = null)
        {
            // Runs the whole enumeration on a thread-pool task. The token given to Task.Run only
            // stops a task that has not yet started; inside the loop the token is checked once
            // after each compatible device. Exceptions raised inside, including the
            // ArgumentNullException for a missing callback, surface when t is awaited below.
            Task t = Task.Run(async () =>
            {
                await WriteDebugLog(searchInfos, SettingLogger.LogLevel.Information, "[DeviceSearcher] SearchUSB is called.").ConfigureAwait(false);

                if (deviceFoundCallback == null)
                {
                    throw new ArgumentNullException(string.Empty);
                }

                // Assigning the captured parameter here also changes what the outer finally logs,
                // because the lambda and the method share the same variable.
                searchInfos = searchInfos ?? new List<KeyValuePair<string, SearchTargetType>>();

                // USB vendor misc device
                var vendors = new List<UsbDeviceVendor>();
                // Only the Misc vendor class is enumerated; filtering by vendor ID happens per
                // device below.
                vendors.Add(UsbDeviceVendor.Misc);

                // USB vendor search condition dispatch
                var dispatchedTargets = DispatchTarget(searchInfos, DeviceInterface.ConnectionType.USB);

                // Log output
                if (dispatchedTargets.Count > 0)
                {
                    // For USB, DispatchTarget copies every entry unchanged, so this count equals
                    // the count of the caller's list.
                    await WriteDebugLog(searchInfos, SettingLogger.LogLevel.Information, "[DeviceSearcher] Search condition is specified.").ConfigureAwait(false);
                    foreach (var target in dispatchedTargets)
                    {
                        await WriteDebugLog(searchInfos, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] SearchAddress : key = {target.Key}, type = {target.Value}").ConfigureAwait(false);
                    }
                }

                // Searching USB
                var devList = new BrUsb().EnumerateDevices(vendors.ToArray());
                foreach (UsbDeviceInfo devInfo in devList)
                {
                    // Devices that support neither printing nor scanning are skipped without a log
                    // line.
                    if (devInfo.PrintSupport || devInfo.ScanSupport)
                    {
                        if (IsCompatibleDeviceMaker(devInfo) == false)
                        {
                            continue;
                        }
                        // The base profile comes from enumeration data, with ModelName prefixed by
                        // the vendor name. The driverless path uses it as it is, and the WinUSB
                        // path replaces it.
                        var prof = CreateDeviceProfile(devInfo);

                        // Matches the WinUSB print-socket interface to this device by product ID
                        // alone and takes the first hit, so two attached devices with the same
                        // product ID resolve to the same WinUSB entry.
                        var winUsbDevInfo = USBDevice.GetDevices(BrWinUsbPrintSocket.Guid).FirstOrDefault(usbDeviceInfo => usbDeviceInfo.PID == devInfo.ProductID);
                        if (winUsbDevInfo != null)
                        {
                            using (USBDevice dev = new USBDevice(winUsbDevInfo))
                            {
                                // The vendor-specific interface goes to the ADS PML query. When
                                // that query yields no data, the device is skipped entirely rather
                                // than falling back to the driverless path.
                                var intf = dev.Interfaces.Find(USBBaseClass.VendorSpecific);
                                var (isDeviceData, devData) = DiscoverAdsUsb.GetAdsUsbDeviceWithPml(winUsbDevInfo, dev, intf);
                                if (isDeviceData && devData != null)
                                {
                                    // Replaces the whole profile, so the serial, manufacturer and
                                    // model used for matching below come from the device data, not
                                    // from enumeration.
                                    prof = devData.ToDeviceProfile();
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }   // no driver install, BrWinUsbPrintSocket not found
                        else
                        {
                            // Driverless path: only model names containing one of the accepted
                            // family substrings go on to the PML and PJL probes.
                            if (!IsCompatibleUsbModelName(prof.ModelName))
                            {
                                continue;
                            }

                            // PmlGetValuesAsync here sees the default ModelType of a new profile,
                            // because GetUsbTypePjlAsync sets ModelType only afterwards.
                            await ValidateUsbDeviceProfileAsync(prof, cancelToken).ConfigureAwait(false);
                            prof.ModelType = await GetUsbTypePjlAsync(prof, cancelToken);
                        }



                        // Collects the keys this device matched. Only SerialNumber and ModelName
                        // entries can match, so a list holding only other types reports nothing.
                        List<string> searchedDevice = new List<string>();
                        foreach (var searchInfo in dispatchedTargets)
                        {
                            if (searchInfo.Value == SearchTargetType.SerialNumber)
                            {
                                // The serial comparison ignores case, so the key "ab12" matches
                                // the serial "AB12".
                                if (searchInfo.Key.Equals(prof.SerialNumber, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    searchedDevice.Add(searchInfo.Key);
                                }
                            }
                            else if (searchInfo.Value == SearchTargetType.ModelName)
                            {
                                // Model keys of two characters or fewer are ignored and can never
                                // match.
                                if (searchInfo.Key.Length > 2)
                                {
                                    string vendor = prof.Manufacturer;
                                    // Both sides drop the manufacturer prefix and are lowercased,
                                    // and containment in either direction counts as a match.
                                    // Example: with manufacturer "Acme", key "Acme HL-100" and
                                    // model "Acme HL-100DW" become "hl-100" and "hl-100dw", and
                                    // the second contains the first.
                                    string modelSearchInfo = RemoveManufacturerFromModelName(searchInfo.Key, vendor).ToLowerInvariant();
                                    string modelProps = RemoveManufacturerFromModelName(prof.ModelName, vendor).ToLowerInvariant();
                                    if (modelSearchInfo.Contains(modelProps) ||
                                        modelProps.Contains(modelSearchInfo))
                                    {
                                        searchedDevice.Add(searchInfo.Key);
                                    }
                                }
                            }
                        }

                        // An empty condition list reports every compatible device; otherwise at
                        // least one key must have matched.
                        if (searchedDevice.Count > 0 || dispatchedTargets.Count == 0)
                        {
                            // Runs inside the background task, so the callback is invoked on a
                            // thread-pool thread.
                            deviceFoundCallback(prof);
                        }

                        await WriteDebugLog(searchInfos, SettingLogger.LogLevel.Debug, "[DeviceSearcher] DeviceProfile.ModelName : " + prof.ModelName).ConfigureAwait(false);
                        await WriteDebugLog(searchInfos, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.JsonSchemaVersion : {prof.JsonSchemaVersion}").ConfigureAwait(false);
                        await WriteDebugLog(searchInfos, SettingLogger.LogLevel.Debug, "[DeviceSearcher] [DeviceSearcher] DeviceProfile.FirmwareInformation : " + prof.FirmwareInformation).ConfigureAwait(false);
                        await WriteDebugLog(searchInfos, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.PasswordProtected : {prof.PasswordProtected}").ConfigureAwait(false);
                        await WriteDebugLog(searchInfos, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.Interface.VendorID : {prof.Interface.VendorID}").ConfigureAwait(false);
                        await WriteDebugLog(searchInfos, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.Interface.ProductID : {prof.Interface.ProductID}").ConfigureAwait(false);

                        // Cancellation is seen only here, after a device has been processed;
                        // devices skipped by continue never reach this check.
                        if (cancelToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
            }, cancelToken);

            // The finally block logs completion even when the task threw or was cancelled; the
            // exception itself still reaches the caller.
            try
            {
                await t.ConfigureAwait(false);
            }
            finally
            {
                await WriteDebugLog(searchInfos, SettingLogger.LogLevel.Information, "[DeviceSearcher] SearchUSB is completed.").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A variant that produces DeviceData. Devices with an open printer handle are read through
        /// the driver, and the rest through the driverless validator. It takes no token and catches
        /// every exception from the task, logging it. The result is therefore always 0, and a
        /// failure part-way stops the loop after the devices already reported.
        /// </summary>
        public async Task<int> SearchUsb2(Action<DeviceData> deviceFoundCallback)
        {
            Task t = Task.Run(async () =>
            {
                // USB vendor misc device
                var vendors = new List<UsbDeviceVendor>();
                vendors.Add(UsbDeviceVendor.Misc);

                // Searching USB
                var devInfos = new BrUsb().EnumerateDevices(vendors.ToArray());

                foreach (UsbDeviceInfo devInfo in devInfos)
                {
                    // Print support is required here, unlike SearchUsb, which also accepts
                    // scan-only devices.
                    if (devInfo.PrintSupport == false || IsCompatibleDeviceMaker(devInfo) == false)
                    {
                        continue;
                    }

                    var dev = CreateDeviceData(devInfo);
                    // The wrapper is keyed by the enumerated model name and serial;
                    // IsOpenPrinterHandler tells whether a driver handle was opened for that pair.
                    var driverController = new PjlUsbWrapper(dev.ModelName, dev.Serial);
                    if (driverController.IsOpenPrinterHandler())
                    {
                        // with drivers
                        dev = DiscoverUsb.GetDeviceInfo(driverController.PrinterHandler, driverController.DriverName);
                        // After the device info is read, a PJL status request is written through
                        // the same handle, and its error code is not examined.
                        Brlm03aCaller.WriteToPrinter(driverController.DriverName, driverController.PrinterHandler, PjlSendData.PjlStatus, out int errorCode);
                    }
                    else
                    {
                        if (!IsCompatibleUsbModelName(dev.ModelName))
                        {
                            continue;
                        }

                        // without drivers
                        dev = await DiscoverUsbDeviceWoDriver.ValidateUsbDeviceProfileAsync2(dev).ConfigureAwait(false);
                    }

                    // A null result from either path means no callback for this device.
                    if (dev != null)
                    {
                        deviceFoundCallback(dev);
                    }
                }
            });

            try
            {
                await t.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The exception is logged at debug level under the NetCommon category and does not
                // reach the caller.
                Umbrella.Common.Log.Logger.Debug(Umbrella.Common.Data.Log.LogCategory.NetCommon, e.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Accepts one fixed USB vendor ID only; both USB searches skip every other vendor.
        /// </summary>
        private static bool IsCompatibleDeviceMaker(UsbDeviceInfo usbDeviceInfo)
        {
            // Works just as a device without drivers
            return (usbDeviceInfo.VendorID == 0x04F9);
        }

        /// <summary>
        /// The substring test is case-sensitive and matches anywhere in the name, which includes
        /// the vendor prefix added by CreateDeviceProfile; a null name is rejected.
        /// </summary>
        private static bool IsCompatibleUsbModelName(string modelName)
        {
            // Works just as a device without drivers
            // MFC and HL and DCP
            return modelName != null && (modelName.Contains("MFC") ||
                modelName.Contains("HL") ||
                modelName.Contains("DCP"));
        }

        /// <summary>
        /// Reads RTC support, schema version and firmware text over PML, giving each its value type
        /// so that the ASCII-hex path can convert it. A field changes only when its OID is a key in
        /// the result. PmlGetValuesAsync adds null entries for missing OIDs, so such fields get
        /// their defaults. When an ADS device can't be opened the map is empty, and the profile
        /// keeps its earlier values.
        /// </summary>
        private static async Task ValidateUsbDeviceProfileAsync(DeviceProfile devProf, CancellationToken cancelToken)
        {
            string oidJsonSchemaVersion = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3.0"; // DevMgmtInfoSchema::DataSchemaVersion.0
            string oidRtcSupport = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.7.0";  // DevMgmtDevconfig::DevconfigInternalClockDevice.0
            string oidFirmwareVersion = "1.3.6.1.4.1.1240.2.3.4.6.5.0";    // DevMgmtEnv::EnvFirmVersionText.0

            var oids = new List<string>() { oidRtcSupport, oidJsonSchemaVersion, oidFirmwareVersion };
            var typesByOid = new Dictionary<string, string>
            {
                { oidRtcSupport, PjlConversionTableItem.TYPE_BOOL },
                { oidJsonSchemaVersion, PjlConversionTableItem.TYPE_INTSTRING },
                { oidFirmwareVersion, PjlConversionTableItem.TYPE_CHARSTRING }
            };
            var usbDevicesData = await PmlGetValuesAsync(devProf, oids, typesByOid, cancelToken);

            // A null or non-bool value means the read gave nothing usable, and HasRtcDefault is
            // stored instead.
            if (usbDevicesData.ContainsKey(oidRtcSupport))
            {
                if (usbDevicesData[oidRtcSupport] is bool value)
                {
                    devProf.HasRtc = value;
                }
                else
                {
                    // 2.1.2 - assuming it's true
                    devProf.HasRtc = DeviceProfile.HasRtcDefault;
                }
            }


            if (usbDevicesData.ContainsKey(oidJsonSchemaVersion))
            {
                if (usbDevicesData[oidJsonSchemaVersion] is int value)
                {
                    devProf.JsonSchemaVersion = value;
                }
                else
                {
                    // 2.2.1 - not checked error
                    devProf.JsonSchemaVersion = DeviceProfile.JsonSchemaVersionNotChecked;
                }
            }

            // A failed firmware read stores an empty string rather than null.
            if (usbDevicesData.ContainsKey(oidFirmwareVersion))
            {
                if (usbDevicesData[oidFirmwareVersion] is string value)
                {
                    devProf.FirmwareInformation = value;
                }
                else
                {
                    // 2.3 - data not confirmed as it was not received properly
                    devProf.FirmwareInformation = string.Empty;
                }
            }

            // Runs after the three reads, so it receives the profile with their values applied.
            devProf.Interface.CommunicationPort = await SettingUtils.CheckCommunicationPort(devProf);
        }

        /// <summary>
        /// Returns RTC support as true or false, or null when the device can't be confirmed or
        /// read. Network profiles first verify the serial at the address, then read the OID by
        /// SNMP. USB profiles read it over PML, where a present but non-bool value counts as true.
        /// Any other connection type, or an ADS device that can't be opened, gives null.
        /// </summary>
        private static async Task<bool?> CheckRtcAsync(
            DeviceProfile devProf,
            CancellationToken? cancelToken = null)
        {
            if (devProf == null)
            {
                throw new ArgumentNullException();
            }

            if (devProf.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
            {
                // Network
                if (!(await ValidateDeviceConnection(devProf.Interface.IPAddress, devProf.SerialNumber)).result)
                {
                    // The serial check failed or could not be made, so nothing is read from this
                    // address.
                    return null;
                }

                using (var client = new SnmpManagerWrapper(SnmpApplicationSettings.SnmpConfig))
                {
                    var oid = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.7.0";   // DevMgmtDevconfig::DevconfigInternalClockDevice.0
                    (var error, var oidData) = await client.Get(devProf.Interface.IPAddress, oid, 0).ConfigureAwait(false);
                    // Only -1 or a null value count as failure here; with any other error code and
                    // a value present, the value is still read below.
                    if (error == -1 || oidData == null)
                    {
                        // 2.1.1 - snmp oid not found
                        return null;
                    }

                    // Raw value (0: false, 1: true)
                    return (int)oidData.IntValue == 1;
                }
            }
            else if (devProf.Interface.Connection == DeviceInterface.ConnectionType.USB)
            {
                // USB
                var oid = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.7.0";   // DevMgmtDevconfig::DevconfigInternalClockDevice.0
                var oids = new List<string>() { oid };

                // udentified as BTPDLG
                var typesByOid = new Dictionary<string, string>
                {
                    // STATE_BOOL
                    { oid, PjlConversionTableItem.TYPE_BOOL}
                };

                // The local source supplies a token only when the caller passed none, and it is
                // never cancelled here.
                using (var canceltoken = new CancellationTokenSource())
                {
                    var usbDeviceData = await PmlGetValuesAsync(devProf, oids, typesByOid, cancelToken ?? canceltoken.Token);
                    if (usbDeviceData.ContainsKey(oid))
                    {
                        if (usbDeviceData[oid] is bool value)
                        {
                            //  Raw value (0: false, 1: true)
                            return value;
                        }
                        else
                        {
                            // 2.1.2 - assuming it's true - (if oidData == null)
                            return true;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sends the PJL echo request through a SettingCommunicator constructed with 5000 and
        /// treats any non-empty reply as proof that the device answers PJL. The cancelToken
        /// argument is not passed on.
        /// </summary>
        public static async Task<bool> CheckPjlResponseAsync(
            DeviceProfile devProf,
            CancellationToken? cancelToken = null)
        {
            await WriteDebugLog(devProf, SettingLogger.LogLevel.Debug, "[DeviceSearcher] CheckPjlResponseAsync is called.").ConfigureAwait(false);

            byte[] pjlSendData = Encoding.ASCII.GetBytes(PjlEcho).ToArray();

            var ret = await new SettingCommunicator(5000).Read(devProf, pjlSendData, null);

            await WriteDebugLog(devProf, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] CheckPjlResponseAsync : ret?.Bytes?.Length = {ret?.Bytes?.Length}").ConfigureAwait(false);

            return (ret?.Bytes != null && ret.Bytes.Length > 0);
        }

        /// <summary>
        /// Sends the PJL model-info request over USB with 30 as the read argument and the
        /// converter's end-of-data check, then classifies the reply with PjlUtil.GetModelType. A
        /// failed or null read returns ModelType.NONE. Without a token, the token of a fresh source
        /// that is never cancelled is used.
        /// </summary>
        public static async Task<ModelType> GetUsbTypePjlAsync(DeviceProfile devProf, CancellationToken? cancelToken = null)
        {
            ModelType modelType = ModelType.NONE;

            (CallbackResult result, byte[] data) = await new UsbSwitcher(devProf.ToDeviceData(), cancelToken ?? new CancellationTokenSource().Token).Read(
                    PjlSendData.PjlModelInfo, 30, new SettingPjlConverter(new ConvertOptions()).ReadDataEndCheckFunc());

            if (result != CallbackResult.Success || data == null)
            {
                //Timeout, decision of NonPJL
                return modelType;
            }

            modelType = PjlUtil.GetModelType(data);

            return modelType;
        }

        /// <summary>
        /// Returns the device's schema version, or JsonSchemaVersionNotChecked when the serial
        /// check fails, the read fails, the value isn't an integer or the connection type is
        /// neither network nor USB. The null argument check runs before the log line, which needs
        /// the profile for its label.
        /// </summary>
        public static async Task<int> CheckJsonSchemaVersionAsync(
            DeviceProfile devProf,
            CancellationToken? cancelToken = null)
        {
            if (devProf == null)
            {
                throw new ArgumentNullException();
            }

            await WriteDebugLog(devProf, SettingLogger.LogLevel.Information, "[DeviceSearcher] CheckJsonSchemaVersion is called.").ConfigureAwait(false);

            if (devProf.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
            {
                // Network
                if (!(await ValidateDeviceConnection(devProf.Interface.IPAddress, devProf.SerialNumber)).result)
                {
                    return DeviceProfile.JsonSchemaVersionNotChecked;
                }
                using (var client = new SnmpManagerWrapper(SnmpApplicationSettings.SnmpConfig))
                {
                    // DevMgmtInfoSchema::DataSchemaVersion.0
                    (var error, var oidData) = await client.Get(devProf.Interface.IPAddress, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3.0", 0).ConfigureAwait(false);
                    if (error == -1 || oidData == null)
                    {
                        // 2.2.1 - not checked error
                        return DeviceProfile.JsonSchemaVersionNotChecked;
                    }

                    // oidData is non-null here, so the pattern only guards against a non-integer
                    // value.
                    return oidData?.IntValue is int version ? version : DeviceProfile.JsonSchemaVersionNotChecked;
                }
            }
            else if (devProf.Interface.Connection == DeviceInterface.ConnectionType.USB)
            {
                // USB
                var oid = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3.0";   // DevMgmtInfoSchema::DataSchemaVersion.0
                var oids = new List<string>() { oid };

                // udentified as BTPDLG
                var typesByOid = new Dictionary<string, string>
                {
                    // Type of return
                    { oid, PjlConversionTableItem.TYPE_INTSTRING }
                };

                using (var canceltoken = new CancellationTokenSource())
                {
                    var usbDeviceData = await PmlGetValuesAsync(devProf, oids, typesByOid, cancelToken ?? canceltoken.Token);
                    // The key is absent only when an ADS device couldn't be opened, because both
                    // paths of PmlGetValuesAsync otherwise add every requested OID; control then
                    // falls to the final NotChecked return.
                    if (usbDeviceData.ContainsKey(oid))
                    {
                        if (usbDeviceData[oid] is int value)
                        {
                            return value;
                        }

                        // 2.2.1 - not checked error - (if oidData == null)
                        return DeviceProfile.JsonSchemaVersionNotChecked;
                    }
                }
            }

            // 2.2.1 - not checked error - (if it's neither Network nor USB)
            return DeviceProfile.JsonSchemaVersionNotChecked;
        }

        /// <summary>
        /// Returns the firmware text. Null means the serial check failed, the connection type is
        /// neither network nor USB, or an ADS device couldn't be opened. An empty string means the
        /// device was reached but gave no usable value. Callers can therefore tell "not reached"
        /// from "not read".
        /// </summary>
        public static async Task<string> CheckFirmwareInformationAsync(
            DeviceProfile devProf,
            CancellationToken? cancelToken = null)
        {
            if (devProf == null)
            {
                throw new ArgumentNullException();
            }

            await WriteDebugLog(devProf, SettingLogger.LogLevel.Information, "[DeviceSearcher] CheckFirmwareInformation is called.").ConfigureAwait(false);

            if (devProf.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
            {
                // Network
                if (!(await ValidateDeviceConnection(devProf.Interface.IPAddress, devProf.SerialNumber)).result)
                {
                    return null;
                }

                using (var client = new SnmpManagerWrapper(SnmpApplicationSettings.SnmpConfig))
                {
                    var oid = "1.3.6.1.4.1.1240.2.3.4.6.5.0";   // DevMgmtEnv::EnvFirmVersionText.0
                    (var error, var oidData) = await client.Get(devProf.Interface.IPAddress, oid, 0).ConfigureAwait(false);
                    if (error == -1 || oidData == null)
                    {
                        // 2.3 - data not confirmed as it was not received properly
                        return string.Empty;
                    }

                    return oidData.Ostring;
                }

            }
            else if (devProf.Interface.Connection == DeviceInterface.ConnectionType.USB)
            {
                // USB
                var oid = "1.3.6.1.4.1.1240.2.3.4.6.5.0";   // DevMgmtEnv::EnvFirmVersionText.0
                var oids = new List<string>() { oid };

                // udentified as BTPDLG
                var typesByOid = new Dictionary<string, string>
                {
                    // Type of return
                    { oid, PjlConversionTableItem.TYPE_CHARSTRING }
                };

                using (var cancelTokenSource = new CancellationTokenSource())
                {
                    var usbDeviceData = await PmlGetValuesAsync(devProf, oids, typesByOid, cancelToken ?? cancelTokenSource.Token);
                    if (usbDeviceData.ContainsKey(oid))
                    {
                        if (usbDeviceData[oid] is string value)
                        {
                            return value;
                        }

                        // 2.3 - data not confirmed as it was not received properly - (if oidData == null)
                        return string.Empty;
                    }
                }
            }

            // 2.3 - data not confirmed as it was not received properly
            return null;
        }

        /// <summary>
        /// Sends a PML get for a single OID, wrapped by MakeGetPmlString, and returns true for any
        /// non-empty reply without parsing its content. The debug log line runs before the null
        /// check.
        /// </summary>
        public static async Task<bool> CheckPmlResponseAsync(
            DeviceProfile devProf,
            CancellationToken? cancelToken = null)
        {
            await WriteDebugLog(devProf, SettingLogger.LogLevel.Debug, "[DeviceSearcher] CheckPMLResponse is called.").ConfigureAwait(false);

            if (devProf == null)
            {
                throw new ArgumentNullException();
            }

            // Send PML query, OID=1.3.6.1.2.1.1.5.0
            // PML communication is done in the usual way in both cases where there is engine support and unsupported.
            var ret = await new SettingCommunicator(5000).Read(devProf, MakeGetPmlString(new List<string> { "1.3.6.1.2.1.1.5.0" }), null);
            return ret?.Bytes != null && ret.Bytes.Length > 0;
        }

        /// <summary>
        /// Returns a map from requested OID to converted value, with null where no value came back.
        /// dic maps OIDs to value-type names. The path is chosen by ModelType: ADS USB devices are
        /// queried directly over WinUSB and only OIDs listed in dic are converted. Every other
        /// device gets a PJL-wrapped PML request, and its text response is parsed, with dic guiding
        /// the ASCII-hex decoding.
        /// </summary>
        public static async Task<Dictionary<string, object>> PmlGetValuesAsync(DeviceProfile devProf, List<string> oids, Dictionary<string, string> dic, CancellationToken cancelToken)
        {
            await WriteDebugLog(devProf, SettingLogger.LogLevel.Information, "[DeviceSearcher] PMLGetValues is called.").ConfigureAwait(false);

            Dictionary<string, object> results = new Dictionary<string, object>();
            await WriteDebugLog(devProf, SettingLogger.LogLevel.Debug, "[DeviceSearcher] Target OIDs : " + string.Join(", ", oids)).ConfigureAwait(false);

            // When the device approach method is ADSUSB :
            if (devProf.ModelType == ModelType.ADSUSB)
            {
                // The device is looked up by model name and serial, and the out result isn't used.
                // A null device returns the empty map, without null entries for the requested
                // OIDs.
                using (USBDevice usbDev = AdsPjl.GetAdsDevice(devProf.ModelName, devProf.SerialNumber, out CallbackResult result))
                {
                    if (usbDev == null)
                    {
                        return results;
                    }

                    // Request the confirmed value.
                    var oidsWithData = ConnectAdsUsb.GetPmlDataAdsUsb(usbDev, oids);

                    // Iterates the type map, so a requested OID with no entry in dic is never
                    // converted and ends up null below; an empty string also counts as no value.
                    foreach (var value in dic)
                    {
                        if (oidsWithData.ContainsKey(value.Key) &&
                            !string.IsNullOrEmpty(oidsWithData[value.Key]))
                        {
                            results.Add(value.Key, DmInfoParam.GetTypeConverter(value.Value).ConvertBackward(oidsWithData[value.Key]));
                            await WriteDebugLog(devProf, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] Found OID : {value.Key} = {results[value.Key]}").ConfigureAwait(false);
                        }
                    }

                    // Add OID not obtained to the response.
                    var noValue = oids.Where(e => !results.ContainsKey(e)).ToList();
                    // Each requested OID without a value gets an explicit null, so from here on
                    // every OID in oids is a key of the map.
                    if (noValue.Any())
                    {
                        foreach (var key in noValue)
                        {
                            results.Add(key, null);
                        }
                    }
                }

                return results;
            }
            else
            {
                // Create the PML request command.
                byte[] bytes = MakeGetPmlString(oids);

                // Send the PML OID request command to the printer and return the response.
                (byte[] bytesRead, int timeoutOcurred) = await new UsbSwitcher(devProf.ToDeviceData(), cancelToken).GetReadBackFromPml(string.Empty, PjlUsbWrapper.InvalidHandler, bytes, oids.Count, 30);
                // A null buffer counts as an empty response, which yields no items and leaves
                // every OID null.
                bytesRead = bytesRead ?? Array.Empty<byte>();

                string response = Encoding.UTF8.GetString(bytesRead, 0, bytesRead.Length);
                // Items are separated by CRLF followed by a form feed, and empty pieces are
                // dropped.
                var pjlItems = response.Split(new string[] { EndLine + "\f" }, StringSplitOptions.RemoveEmptyEntries);
                await WriteDebugLog(devProf, SettingLogger.LogLevel.Debug, "[DeviceSearcher] pjlItems : " + string.Join(", ", pjlItems)).ConfigureAwait(false);

                // Process the response character string and edit the return value.
                foreach (string pjlText in pjlItems)
                {
                    // pjlText : @PJL DINQUIRE 1.3.6.1.4.1.1240.2.3.4.5.2.3.0(CRLF)INKJET MFC-J6920DW(CR)(EOF)
                    if (pjlText.StartsWith("@PJL DINQUIRE", StringComparison.Ordinal))
                    {
                        // The OID is the first line with the "@PJL DINQUIRE " prefix removed and
                        // trimmed; for "@PJL DINQUIRE 1.2.3\r\n5" it is "1.2.3".
                        string key = pjlText.Split(new string[] { EndLine }, StringSplitOptions.RemoveEmptyEntries)[0].Remove(0, "@PJL DINQUIRE ".Length).Trim();
                        // Only requested OIDs are kept, and the first value seen for an OID wins.
                        if (oids.Contains(key) && !results.ContainsKey(key))
                        {
                            string value = pjlText.Split(new string[] { EndLine }, StringSplitOptions.RemoveEmptyEntries)[1];
                            // The second line is typed by trial: integer first, then true or false
                            // in any case, then a double-quoted string with its quotes stripped,
                            // and otherwise the raw text. So "5" becomes int 5 and a quoted "abc"
                            // becomes abc.
                            if (int.TryParse(value, out int valIngt))
                            {
                                results.Add(key, valIngt);
                            }
                            else if (bool.TryParse(value, out bool valBool))
                            {
                                results.Add(key, valBool);
                            }
                            else if (value.StartsWith("\"", StringComparison.Ordinal) && value.EndsWith("\"", StringComparison.Ordinal))
                            {
                                string val = value.Substring(1, value.Length - 2);
                                results.Add(key, val);
                            }
                            else
                            {
                                results.Add(key, value);
                            }
                        }

                        // A DINQUIRE item never goes on to the ASCII-hex parser, even when its OID
                        // wasn't requested.
                        continue;
                    }

                    // Any other item is decoded as an ASCII-hex PML reply using the type map;
                    // items that decode without an OID or a value are ignored.
                    DmInfoParam dmInfo = DmInfoParam.FromAsciiHex(pjlText.Trim(), dic);
                    if (dmInfo?.Oid != null && dmInfo.Value != null)
                    {
                        await WriteDebugLog(devProf, SettingLogger.LogLevel.Debug, $"[DeviceSearcher] Found OID : {dmInfo.Oid}").ConfigureAwait(false);
                        if (oids.Contains(dmInfo.Oid) && !results.ContainsKey(dmInfo.Oid))
                        {
                            results.Add(dmInfo.Oid, dmInfo.Value);
                        }
                    }
                }

                // Add OID not obtained to the response.
                var noValue = oids.Where(e => !results.ContainsKey(e)).ToList();
                if (noValue.Any())
                {
                    foreach (var key in noValue)
                    {
                        results.Add(key, null);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Builds one request buffer in list order: the UEL start sequence, then one PJL_PML line
        /// per OID carrying that OID's Get request in ASCII hex and ending with CRLF, then the UEL
        /// end sequence, all UTF-8 encoded. An empty list yields only the start and end sequences.
        /// </summary>
        public static byte[] MakeGetPmlString(List<string> oids)
        {
            string writeString;
            byte[] buffer;
            using (MemoryStream ms = new MemoryStream())
            {
                writeString = SettingPjlConvertHelper.PJL_UEL_START;
                buffer = Encoding.UTF8.GetBytes(writeString);
                ms.Write(buffer, 0, buffer.Length);

                // writeString and buffer are shared with the lambda and reused for each OID; each
                // write finishes before the next assignment.
                oids.ForEach(oid =>
                {
                    DmInfoParam pmlInfo = new DmInfoParam() { Command = SettingConverter.CommandType.Get, Oid = oid };
                    // Uses the invariant culture so that the request line does not depend on the
                    // machine's locale.
                    writeString = string.Format(CultureInfo.InvariantCulture, SettingPjlConvertHelper.PJL_PML, pmlInfo.ToAsciiHex()) + EndLine;
                    buffer = Encoding.UTF8.GetBytes(writeString);
                    ms.Write(buffer, 0, buffer.Length);
                });

                writeString = SettingPjlConvertHelper.PJL_UEL_END;
                buffer = Encoding.UTF8.GetBytes(writeString);
                ms.Write(buffer, 0, buffer.Length);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Trims the name and finds the first case-sensitive occurrence of vendorName anywhere in
        /// it. It drops everything up to and including that occurrence and trims again, so " Acme
        /// HL-100 " with "Acme" gives "HL-100". A name without the vendor comes back trimmed but
        /// otherwise unchanged.
        /// </summary>
        private static string RemoveManufacturerFromModelName(string modelName, string vendorName)
        {
            modelName = modelName.Trim();
            int vendorIndex = modelName.IndexOf(vendorName, StringComparison.Ordinal);
            if (vendorIndex >= 0)
            {
                modelName = modelName.Substring(vendorIndex + vendorName.Length);
                modelName = modelName.Trim();
            }

            return modelName;
        }

        /// <summary>
        /// Filters search entries for a connection type. For Network_IPv4, BroadcastAddress and
        /// IpAddress entries that parse as IPv4 keep their type, those that parse as another
        /// address family are dropped, and those that don't parse at all are kept unchanged. Every
        /// other entry is kept. For any other connection type the list is copied as it is.
        /// </summary>
        private static List<KeyValuePair<string, SearchTargetType>> DispatchTarget(List<KeyValuePair<string, SearchTargetType>> targets
            , DeviceInterface.ConnectionType type)
        {
            var dispatchedTargets = new List<KeyValuePair<string, SearchTargetType>>();

            if (type == DeviceInterface.ConnectionType.Network_IPv4)
            {
                // Network device
                foreach (var target in targets)
                {
                    // 0.0.0.0
                    if (target.Value == SearchTargetType.BroadcastAddress)
                    {
                        if (IPAddress.TryParse(target.Key, out IPAddress result))
                        {
                            // An IPv4 address always yields four bytes, so the length test passes
                            // whenever the family test does; an IPv6 string such as "::1" fails
                            // the family test and is dropped.
                            if (result.AddressFamily == AddressFamily.InterNetwork &&
                                result.GetAddressBytes().Length > 3)
                            {
                                dispatchedTargets.Add(new KeyValuePair<string, SearchTargetType>(target.Key, SearchTargetType.BroadcastAddress));
                            }
                        }
                        else
                        {
                            // Text that isn't an IP address is passed through unchanged with its
                            // original type.
                            dispatchedTargets.Add(target);
                        }

                        continue;
                    }

                    // IpAddress
                    if (SearchTargetType.IpAddress == target.Value)
                    {
                        // 192.168.0.255 etc...
                        if (IPAddress.TryParse(target.Key, out IPAddress result))
                        {
                            if (result.AddressFamily == AddressFamily.InterNetwork &&
                                result.GetAddressBytes().Length > 3)
                            {
                                dispatchedTargets.Add(new KeyValuePair<string, SearchTargetType>(target.Key, SearchTargetType.IpAddress));
                            }
                        }
                        else
                        {
                            dispatchedTargets.Add(target);
                        }

                        continue;
                    }

                    dispatchedTargets.Add(target);
                }
            }
            else
            {
                // USB device
                foreach (var target in targets)
                {
                    dispatchedTargets.Add(target);
                }
            }

            return dispatchedTargets;
        }

        /// <summary>
        /// Maps enumeration data to a USB profile. ModelName joins vendor and model with a space,
        /// so "Acme" and "HL-100" give "Acme HL-100", and RemoveManufacturerFromModelName strips
        /// the vendor back off when matching.
        /// </summary>
        private static DeviceProfile CreateDeviceProfile(UsbDeviceInfo devInfo)
        {
            return new DeviceProfile
            {
                Interface = new DeviceInterface()
                {
                    Connection = DeviceInterface.ConnectionType.USB,
                    ProductID = devInfo.ProductID,
                    VendorID = devInfo.VendorID,
                },
                Location = devInfo.Location,
                Manufacturer = devInfo.VendorName,
                SerialNumber = devInfo.SerialNumber,
                ModelName = devInfo.VendorName + " " + devInfo.ModelName,
            };
        }

        /// <summary>
        /// Does the same mapping for DeviceData. The IDs become invariant-culture decimal strings,
        /// so product ID 0x1234 becomes "4660", and DeviceMaker is chosen by a substring test on
        /// the vendor name.
        /// </summary>
        private static DeviceData CreateDeviceData(UsbDeviceInfo devInfo)
        {
            return new DeviceData()
            {
                CommunicationType = CommunicationType.USB,
                VendorId = devInfo.VendorID.ToString(CultureInfo.InvariantCulture),
                ProductId = devInfo.ProductID.ToString(CultureInfo.InvariantCulture),
                DeviceMaker = devInfo.VendorName.Contains("Brother") ? DeviceMaker.Brother : DeviceMaker.OTHER,
                Serial = devInfo.SerialNumber,
                ModelName = devInfo.VendorName + " " + devInfo.ModelName,
            };
        }

        /// <summary>
        /// Counts the network device as reachable when a single SNMP get of the OID that
        /// CreateNetworkDevice reads as ModelName returns error 0.
        /// </summary>
        public static async Task<bool> CanConnectTo(string address)
        {
            using (var client = new SnmpManagerWrapper(SnmpApplicationSettings.SnmpConfig))
            {
                (var error, var oidData) = await client.Get(address, "1.3.6.1.2.1.25.3.2.1.3.1", 0).ConfigureAwait(false);
                return error == 0;
            }
        }

        /// <summary>
        /// Tries the USB print socket first and the WinUSB print socket second, returning true on
        /// the first successful Connect. Each socket is closed in its finally block, even right
        /// after a successful connect, so this only probes and keeps no connection open.
        /// </summary>
        public static bool CanConnectTo(int vendorId, int productId, string serial)
        {
            BrUsbPrintSocket bu = new BrUsbPrintSocket();
            try
            {
                if (bu.Connect(vendorId, productId, serial))
                {
                    return true;
                }
            }
            finally
            {
                bu.Close();
            }

            BrWinUsbPrintSocket bw = new BrWinUsbPrintSocket();
            try
            {
                if (bw.Connect(vendorId, productId, serial))
                {
                    return true;
                }
            }
            finally
            {
                bw.Close();
            }
            return false;
        }

        /// <summary>
        /// With a serial, asks SnmpApplication whether the device at the address reports that
        /// serial and returns its result and error code unchanged; a null or empty serial skips the
        /// check and passes.
        /// </summary>
        public static async Task<(bool result, int error)> ValidateDeviceConnection(string address, string serial)
        {
            if (string.IsNullOrEmpty(serial))
            {
                return (true, 0); // We don't have a serial, let it pass
            }
            var (result, error) = await SnmpApplication.IsDeviceSerialMatchAsync(address, serial, SnmpApplicationSettings.SnmpConfig).ConfigureAwait(false);
            return (result, error);
        }

        /// <summary>
        /// for writing SNMP trace log
        /// </summary>
        private async Task<(int error, OidData data)> SnmpGet(SnmpManagerWrapper client, string address, string oid)
        {
            (var error, var data) = await client.Get(address, oid, 0).ConfigureAwait(false);

            // -1 marks a connection failure and any other nonzero code an SNMP-level error. Both
            // log at Error level and return null data, so callers must test error before using the
            // data.
            if (error == -1)
            {
                await WriteDebugLog(address, SettingLogger.LogLevel.Error, "[DeviceSearcher] Connection Error").ConfigureAwait(false);
                return (error: error, null);
            }

            if (error != 0)
            {
                await WriteDebugLog(address, SettingLogger.LogLevel.Error, $"[DeviceSearcher] SNMP Error {error}").ConfigureAwait(false);
                return (error: error, null);
            }

            return (error: error, data: data);
        }

        /// <summary>
        /// Prefixes the line with the profile's log label; the static helpers use it because they
        /// have no address string of their own.
        /// </summary>
        private static async Task WriteDebugLog(DeviceProfile targetDevice, SettingLogger.LogLevel level, string log)
        {
            await SettingDebugger.Instance.WriteLineAsync(level, targetDevice.ToDeviceLabelForLog() + log).ConfigureAwait(false);
        }

        /// <summary>
        /// Only the first entry labels the line: an IpAddress key fills the first bracket and a
        /// NodeName key the second. Any other type, or an empty list, leaves both empty; for
        /// example, a first entry of (key, NodeName) gives "[] [key] ".
        /// </summary>
        private async Task WriteDebugLog(List<KeyValuePair<string, SearchTargetType>> searchAddresses, SettingLogger.LogLevel level, string log)
        {
            string ipAddress = string.Empty;
            string nodeName = string.Empty;

            if (searchAddresses != null && searchAddresses.Count > 0)
            {
                if (searchAddresses[0].Value == SearchTargetType.IpAddress)
                {
                    ipAddress = searchAddresses[0].Key;
                }

                if (searchAddresses[0].Value == SearchTargetType.NodeName)
                {
                    nodeName = searchAddresses[0].Key;
                }
            }

            await SettingDebugger.Instance.WriteLineAsync(level, $"[{ipAddress}] [{nodeName}] " + log).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same bracket layout as the list overload with the second bracket always empty,
        /// so lines labelled by address line up with lines labelled by list.
        /// </summary>
        private async Task WriteDebugLog(string ipAddress, SettingLogger.LogLevel level, string log)
        {
            await SettingDebugger.Instance.WriteLineAsync(level, $"[{ipAddress}] [{string.Empty}] " + log).ConfigureAwait(false);
        }
    }
}

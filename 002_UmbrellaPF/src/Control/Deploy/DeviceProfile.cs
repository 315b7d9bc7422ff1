/*
 * Holds what is known about one device (identity, firmware, password, connection) and refreshes it
 * from the live device through DeviceSearcher and SettingUtils. The Check*Async methods run one
 * query each on a pool thread; the JSON schema and firmware checks store their result back into
 * the profile. UpdateAsync looks the device up again by its connection type and copies the found
 * data in through Update, but only when the model and serial it already knows agree with the
 * device. Equality is by connection-specific identity keys, not by reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Umbrella.PF.Control.Deploy
{
    [Serializable]
    public class DeviceProfile : IEquatable<DeviceProfile>
    {
        /// <summary>
        /// Starting value of HasRtc for new profiles; Update later overwrites it with the source
        /// profile's value, which may be null.
        /// </summary>
        public static readonly bool HasRtcDefault = true;

        /// <summary>
        /// Marker that the JSON schema version has not been queried yet; DeviceExtensions turns it
        /// into a null SchemaVersion and back.
        /// </summary>
        public static readonly int JsonSchemaVersionNotChecked = -1;

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }

        public string Manufacturer { get; set; }

        public Umbrella.Common.Data.Device.ModelType ModelType { get; set; } = Umbrella.Common.Data.Device.ModelType.Unknown;

        public string Location { get; set; }

        public string FirmwareInformation { get; set; }

        /// <summary>
        /// Starts empty rather than null; Update copies it only when asked, so a refresh from a
        /// device lookup keeps the password already stored here.
        /// </summary>
        public string DevicePassword { get; set; } = string.Empty;

        public DeviceInterface Interface { get; set; }

        public bool? PasswordProtected { get; set; }

        public bool? HasRtc { get; set; } = HasRtcDefault;

        /// <summary>
        /// Stays -1 until CheckJsonSchemaVersionAsync stores a queried value or Update or a
        /// conversion copies one in.
        /// </summary>
        public int JsonSchemaVersion { get; set; } = JsonSchemaVersionNotChecked;

        public override string ToString()
        {
            StringBuilder work = new StringBuilder();
            work.Append(ModelName);
            work.Append(", ");
            work.Append(SerialNumber);
            work.Append(", ");
            work.Append(Manufacturer);
            work.Append(", ");
            work.Append(ModelType);
            work.Append(", ");
            work.Append(Location);
            work.Append(", ");
            work.Append(FirmwareInformation);
            work.Append(", ");
            work.Append(Interface);
            work.Append(", ");
            work.Append(JsonSchemaVersion.ToString(CultureInfo.InvariantCulture));
            work.Append(HasRtc);
            work.Append(", ");
            return work.ToString();
        }

        /// <summary>
        /// Passes the searcher's answer through unchanged; unlike the two checks below, this one
        /// does not write anything into the profile.
        /// </summary>
        public async Task<bool> CheckPjlResponseAsync()
        {
            return await Task.Run(() => DeviceSearcher.CheckPjlResponseAsync(this)).ConfigureAwait(false);
        }

        public async Task<int> CheckJsonSchemaVersionAsync()
        {
            return await Task.Run(() =>
            {
                // Blocks on the searcher's task with .Result inside the pool thread, then stores
                // the value, so the property holds the last checked version even if the caller
                // ignores the return; a searcher failure surfaces as an AggregateException.
                JsonSchemaVersion = DeviceSearcher.CheckJsonSchemaVersionAsync(this).Result;
                return JsonSchemaVersion;
            }).ConfigureAwait(false);
        }

        public async Task<string> CheckFirmwareInformationAsync()
        {
            return await Task.Run(() =>
            {
                // Same pattern as the schema check: the queried firmware string replaces
                // FirmwareInformation before it is returned.
                FirmwareInformation = DeviceSearcher.CheckFirmwareInformationAsync(this).Result;
                return FirmwareInformation;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Interface is assigned by reference, so afterwards both profiles share one
        /// DeviceInterface object; a null DevicePassword in the source is copied as well when
        /// updateDevicePassword is true.
        /// </summary>
        public void Update(DeviceProfile device, bool updateDevicePassword)
        {
            ModelName = device.ModelName;
            SerialNumber = device.SerialNumber;
            Manufacturer = device.Manufacturer;
            ModelType = device.ModelType;
            Location = device.Location;
            FirmwareInformation = device.FirmwareInformation;
            Interface = device.Interface;
            HasRtc = device.HasRtc;
            JsonSchemaVersion = device.JsonSchemaVersion;
            PasswordProtected = device.PasswordProtected;
            if (updateDevicePassword)
                DevicePassword = device.DevicePassword;
        }

        /// <summary>
        /// Returns true only when the device answered and matches; a null Interface or any
        /// connection other than USB and IPv4 (IPv6, Bluetooth, Unknown, Netbios) falls through to
        /// false.
        /// </summary>
        public Task<bool> UpdateAsync()
        {
            return Task.Run(() =>
            {
                if (Interface?.Connection == DeviceInterface.ConnectionType.USB)
                {
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        DeviceProfile deviceProfile;
                        // Rejects a failed update, a missing profile, or a device whose model or
                        // serial differs ignoring case; an empty stored value accepts anything,
                        // e.g. stored serial "abc" accepts a device reporting "ABC" or any serial
                        // when empty.
                        if (SettingUtils.UpdateDeviceProfile(this, out deviceProfile, cts.Token).Item1 != SettingUtils.UpdateResult.Success ||
                            deviceProfile == null
                            || (!string.IsNullOrEmpty(ModelName) && !ModelName.Equals(deviceProfile.ModelName, StringComparison.OrdinalIgnoreCase))
                            || (!string.IsNullOrEmpty(SerialNumber) && !SerialNumber.Equals(deviceProfile.SerialNumber, StringComparison.OrdinalIgnoreCase)))
                            return false;
                        // false keeps the password stored in this profile rather than the one from
                        // the fresh lookup.
                        Update(deviceProfile, false);
                        return true;
                    }
                }

                if (Interface?.Connection == DeviceInterface.ConnectionType.Network_IPv4)
                {
                    // Note: Use it for the only first one device now. It will expand for multi results.
                    List<KeyValuePair<string, DeviceSearcher.SearchTargetType>> targetKeys = new List<KeyValuePair<string, DeviceSearcher.SearchTargetType>>();
                    // Only one key is used, chosen in the order IP address, node name, MAC
                    // address, serial; e.g. an empty IP with node name "PRN1" searches by node
                    // name alone.
                    if (!string.IsNullOrEmpty(Interface.IPAddress))
                        targetKeys.Add(new KeyValuePair<string, DeviceSearcher.SearchTargetType>(Interface.IPAddress, DeviceSearcher.SearchTargetType.IpAddress));
                    else if (!string.IsNullOrEmpty(Interface.NodeName))
                        targetKeys.Add(new KeyValuePair<string, DeviceSearcher.SearchTargetType>(Interface.NodeName, DeviceSearcher.SearchTargetType.NodeName));
                    else if (!string.IsNullOrEmpty(Interface.MACAddress))
                        targetKeys.Add(new KeyValuePair<string, DeviceSearcher.SearchTargetType>(Interface.MACAddress, DeviceSearcher.SearchTargetType.MacAddress));
                    else if (!string.IsNullOrEmpty(SerialNumber))
                        targetKeys.Add(new KeyValuePair<string, DeviceSearcher.SearchTargetType>(SerialNumber, DeviceSearcher.SearchTargetType.SerialNumber));

                    DeviceSearcher searcher = new DeviceSearcher();
                    // An address or node name is looked up directly; MAC and serial keys go
                    // through the network search below.
                    if (targetKeys.Any(x => x.Value == DeviceSearcher.SearchTargetType.IpAddress || x.Value == DeviceSearcher.SearchTargetType.NodeName))
                    {
                        var deviceProfile = searcher.CreateNetworkDevice(targetKeys.First().Key, false).Result;
                        if (deviceProfile == null
                            || (!string.IsNullOrEmpty(ModelName) && !ModelName.Equals(deviceProfile.ModelName, StringComparison.OrdinalIgnoreCase))
                            || (!string.IsNullOrEmpty(SerialNumber) && !SerialNumber.Equals(deviceProfile.SerialNumber, StringComparison.OrdinalIgnoreCase)))
                            return false;
                        Update(deviceProfile, false);
                        return true;
                    }

                    {
                        using (CancellationTokenSource cts = new CancellationTokenSource())
                        {
                            bool isSuccess = false;
                            searcher.SearchNetwork((DeviceProfile dev) =>
                            {
                                if (cts.IsCancellationRequested)
                                {
                                    return;
                                }

                                // Each callback that passes the model and serial check overwrites
                                // the profile and sets isSuccess, so a later match replaces an
                                // earlier one.
                                if ((!string.IsNullOrEmpty(ModelName) && !ModelName.Equals(dev.ModelName, StringComparison.OrdinalIgnoreCase))
                                    || (!string.IsNullOrEmpty(SerialNumber) && !SerialNumber.Equals(dev.SerialNumber, StringComparison.OrdinalIgnoreCase)))
                                    return;
                                Update(dev, false);
                                isSuccess = true;
                            }, cts.Token, targetKeys, false);
                            // Cancelled once SearchNetwork returns, so any callback arriving
                            // afterwards stops at the IsCancellationRequested check without
                            // touching the profile.
                            cts.Cancel();
                            return isSuccess;
                        }
                    }
                }

                return false;
            });
        }

        public override bool Equals(object obj)
        {
            // null and objects of other types give false; everything else goes to the typed Equals
            // below.
            DeviceProfile profile = obj as DeviceProfile;
            if (profile == null)
                return false;

            return Equals(profile);
        }

        public override int GetHashCode()
        {
            // Uses the base object hash, not the fields that Equals compares.
            return base.GetHashCode();
        }

        /// <summary>
        /// Needs a non-null Interface; e.g. a USB device with vendor 1234 and product 56 gives
        /// "[1234] [56] ", and any connection but IPv4 and USB gives "[Unknown] ".
        /// </summary>
        public string ToDeviceLabelForLog()
        {
            if (Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
            {
                return "[" + Interface.IPAddress + "] " + "[" + Interface.NodeName + "] ";
            }
            else if (Interface.Connection == DeviceInterface.ConnectionType.USB)
            {
                return "[" + Interface.VendorID.ToString() + "] " + "[" + Interface.ProductID.ToString() + "] ";
            }
            return "[Unknown] ";
        }

        public bool Equals(DeviceProfile profile)
        {
            if (profile == null)
            {
                return false;
            }

            // The key is chosen by the argument's connection, not this profile's: USB compares
            // vendor, product and serial; IPv4 and IPv6 compare MAC and serial; anything else
            // compares serial only, all ignoring case. This profile's Interface is read, so it
            // needs one whenever the argument has a USB or network Interface.
            if (profile.Interface != null && profile.Interface.Connection == DeviceInterface.ConnectionType.USB)
                return Interface.VendorID == profile.Interface.VendorID && Interface.ProductID == profile.Interface.ProductID
                       && string.Equals(SerialNumber, profile.SerialNumber, StringComparison.OrdinalIgnoreCase);

            if (profile.Interface != null && (profile.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4 || profile.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv6))
                return string.Equals(Interface.MACAddress, profile.Interface.MACAddress, StringComparison.OrdinalIgnoreCase)
                       && string.Equals(SerialNumber, profile.SerialNumber, StringComparison.OrdinalIgnoreCase);

            // string.Equals treats two null serials as equal, so two profiles with no serial and
            // no known connection compare equal.
            return string.Equals(SerialNumber, profile.SerialNumber, StringComparison.OrdinalIgnoreCase);
        }
    }
}

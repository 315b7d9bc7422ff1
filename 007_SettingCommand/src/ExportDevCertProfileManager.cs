using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

using static Umbrella.PF.BusinessLogic.Deploy.Mapply.McommonProfileManager;

namespace SettingCommand
{
    /// <summary>
    /// Turns the profile's CSV records into ExportDevCertProfile rows. The first record must be the
    /// header row.
    /// </summary>
    class ExportDevCertProfileManager : McommonProfileManager
    {
        private const string DefaultValue = "";
        private const string EntryIdxColumnName = "Entry Index";

        private readonly ExportDevCertCommandOptions _option;

        internal ExportDevCertProfileManager(ExportDevCertCommandOptions option, string delim)
            : base(option?.ProfileFilePath, option?.ProfilePassword, delim)
        {
            _option = option;
        }

        // The export profile intentionally does not require DeviceIp because --nodename and
        // --serialnumber are supported target selectors. EntryIdx is optional.
        protected override List<DeployProfileHeader> RequiredHeaders => new List<DeployProfileHeader>
        {
            DeployProfileHeader.DevicePassword,
        };

        protected override List<McommonProfile> CreateProfiles(List<string[]> csvs, string profilePath)
        {
            var targetProfile = csvs.First();
            // Columns are matched by exact header text. A missing column gives -1, and its value
            // then falls back to an empty string. Node name falls back to the NodeNameOrProductID
            // header.
            var ipAddressIdx = Array.IndexOf(targetProfile, DeployProfileHeader.IPAddress.GetString());
            var nodeNameIdx = Array.IndexOf(targetProfile, DeployProfileHeader.NodeName.GetString());
            if (nodeNameIdx == -1)
            {
                nodeNameIdx = Array.IndexOf(targetProfile, DeployProfileHeader.NodeNameOrProductID.GetString());
            }
            var serialNumberIdx = Array.IndexOf(targetProfile, DeployProfileHeader.SerialNumber.GetString());
            var passwordIdx = Array.IndexOf(targetProfile, DeployProfileHeader.DevicePassword.GetString());
            var entryIdxIdx = Array.IndexOf(targetProfile, EntryIdxColumnName);

            // Use an encrypted deploy key file when --dkeyfile is supplied on the CLI. The deploy key
            // takes precedence over the CSV Password column;
            // only its device password is consumed here. Flags embedded in a dkey file are intentionally ignored.
            var deployKey = DeployKey.Open(_option);

            // Compute the minimum column count required to safely read the columns we consume.
            // ipAddressIdx is allowed to be -1 because the device can also be identified by node
            // name or serial number.
            var maxIdxCandidate = new[]{ ipAddressIdx, nodeNameIdx, serialNumberIdx, passwordIdx, entryIdxIdx }
                .Where(i => i >= 0)
                .Append(-1)
                .Max();
            // Example: password in column 4 and Entry Index in column 6 give a minimum row length
            // of 7. When no header is found, the appended -1 keeps Max from throwing and the
            // minimum is 0, so no row is rejected for length.
            var minRequiredLen = maxIdxCandidate + 1;

            var profiles = csvs
                .Skip(1)
                .Select((values, index) =>
                {
                    // Capture the 1-based profile line number before any filtering so the warning
                    // points to the actual row, including the header row.
                    var profileLineNo = index + 2;

                    // Defensive guard: a short row would otherwise throw on values[N] indexing.
                    // Log a clear "row skipped" message and let the Where filter drop the row.
                    if (values is null || values.Length < minRequiredLen)
                    {
                        Program.logger?.WriteLine(
                            string.Format("Profile line {0}: insufficient columns (expected at least {1}, got {2}). Row skipped.", profileLineNo, minRequiredLen, values?.Length ?? 0),
                            true);
                        return null;
                    }

                    var ipAddress = ipAddressIdx == -1 ? DefaultValue : values[ipAddressIdx];
                    var nodeName = nodeNameIdx == -1 ? DefaultValue : values[nodeNameIdx];
                    var serialNumber = serialNumberIdx == -1 ? DefaultValue : values[serialNumberIdx];

                    // Output naming priority (when multiple selectors are present in the CSV row):
                    //   1) IP address        – strongest, human-recognizable
                    //   2) Node Name (or Hostname) – second, also human-recognizable
                    //   3) Serial Number     – fallback, machine correlation only
                    // The chosen value is passed through `ExportDevCert.SanitizeIdentifier()` before
                    // it reaches the output file name.
                    var deviceId = !string.IsNullOrEmpty(ipAddress) ? ipAddress
                        : !string.IsNullOrEmpty(nodeName) ? nodeName
                        : serialNumber;

                    // DeviceIdentifier stays empty when IP, node name and serial number are all
                    // empty. This differs from GetDeviceIdentifier, which falls back to "device"
                    // and also considers MAC.
                    var profile = new ExportDevCertProfile(values)
                    {
                        IpAddress = ipAddress,
                        NodeName = nodeName,
                        SerialNumber = serialNumber,
                        Password = deployKey?.DevicePassword ?? (passwordIdx == -1 ? DefaultValue : values[passwordIdx]),
                        EntryIdx = entryIdxIdx == -1 ? DefaultValue : values[entryIdxIdx],
                        DeviceIdentifier = ExportDevCert.SanitizeIdentifier(deviceId),
                        ResultObject = new McommonResultObject()
                    };

                    return profile;
                })
                .Where(p => p != null)
                .Select(p => (McommonProfile)p)
                .ToList();

            return profiles;
        }
    }
}

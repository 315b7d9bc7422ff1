using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    /// <summary>
    /// Reads the profile rows of the get-empty-cert-ids commands: the device and its password,
    /// which a deploy key, when given, supplies for every row.
    /// </summary>
    internal class McertIdsProfileManager : McommonProfileManager
    {
        private readonly GetEmptyCertIdsGroupCommandOptions _option;

        internal McertIdsProfileManager(GetEmptyCertIdsGroupCommandOptions option, string delim)
            : base(option?.ProfileFilePath, option?.ProfilePassword, delim)
        {
            _option = option;
        }

        protected override List<DeployProfileHeader> RequiredHeaders
            => new List<DeployProfileHeader>() { DeployProfileHeader.DevicePassword };

        protected override List<McommonProfile> CreateProfiles(List<string[]> csvs, string profilePath)
        {
            var header = csvs.First();
            var ipAddressIdx = Array.IndexOf(header, DeployProfileHeader.IPAddress.GetString());
            var nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeName.GetString());
            if (nodeNameIdx == -1)
            {
                nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeNameOrProductID.GetString());
            }
            var serialNumberIdx = Array.IndexOf(header, DeployProfileHeader.SerialNumber.GetString());
            var passwordIdx = Array.IndexOf(header, DeployProfileHeader.DevicePassword.GetString());

            var deployKey = DeployKey.Open(_option);

            return csvs.Skip(1).Select(values => new McertIdsProfile(values)
            {
                IpAddress = ipAddressIdx == -1 ? "" : values[ipAddressIdx],
                NodeName = nodeNameIdx == -1 ? "" : values[nodeNameIdx],
                SerialNumber = serialNumberIdx == -1 ? "" : values[serialNumberIdx],
                Password = deployKey?.DevicePassword ?? (passwordIdx == -1 ? "" : values[passwordIdx]),
                ResultObject = new McommonResultObject()
            }).Select(p => (McommonProfile)p).ToList();
        }
    }
}

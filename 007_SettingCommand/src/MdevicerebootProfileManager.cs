using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    /// <summary>
    /// Reads the profile rows of the devicereboot command (and, through McertIdsProfileManager, of the
    /// get-empty-cert-ids commands): the device and its password; a deploy key, when given, supplies
    /// the device password of every row.
    /// </summary>
    public class MdevicerebootProfileManager : McommonProfileManager
    {
        private readonly IDeployKeyOption _option;

        /// <summary>
        /// The public entry takes only devicereboot options; subclasses use the wider protected
        /// constructor.
        /// </summary>
        public MdevicerebootProfileManager(DeviceRebootCommandOptions option, string delim)
            : this((DeviceIdentificationAndMultiCommonOptions)option, delim)
        {
        }

        protected MdevicerebootProfileManager(DeviceIdentificationAndMultiCommonOptions option, string delim)
            : base(option?.ProfileFilePath, option?.ProfilePassword, delim)
        {
            // Null when the options carry no deploy key option, which leaves every row's password
            // to the profile.
            _option = option as IDeployKeyOption;
        }

        /// <summary>The profile of one row, holding the device password.</summary>
        protected virtual McommonProfile CreateProfile(string[] values, string password)
            => new MdevicerebootProfile(values) { Password = password, ResultObject = new MdevicerebootResultObject() };

        protected override List<DeployProfileHeader> RequiredHeaders
            => new List<DeployProfileHeader>() { DeployProfileHeader.DevicePassword };

        /// <summary>
        /// The first CSV row is the header. Every later row is one device, and each column is found
        /// by header name.
        /// </summary>
        protected override List<McommonProfile> CreateProfiles(List<string[]> csvs, string profilePath)
        {
            var header = csvs.First();
            var ipAddressIdx = Array.IndexOf(header, DeployProfileHeader.IPAddress.GetString());
            var nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeName.GetString());
            // Falls back to NodeNameOrProductID when the NodeName column is absent.
            if (nodeNameIdx == -1)
            {
                nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeNameOrProductID.GetString());
            }
            var serialNumberIdx = Array.IndexOf(header, DeployProfileHeader.SerialNumber.GetString());
            var passwordIdx = Array.IndexOf(header, DeployProfileHeader.DevicePassword.GetString());

            var deployKey = DeployKey.Open(_option);

            // A row shorter than the header's column indexes makes the indexing throw.
            return csvs.Skip(1).Select(values =>
            {
                // The password is settled before CreateProfile, so subclasses receive the final
                // value. A deploy key overrides every row.
                var profile = CreateProfile(values, deployKey?.DevicePassword ?? (passwordIdx == -1 ? "" : values[passwordIdx]));
                profile.IpAddress = ipAddressIdx == -1 ? "" : values[ipAddressIdx];
                profile.NodeName = nodeNameIdx == -1 ? "" : values[nodeNameIdx];
                profile.SerialNumber = serialNumberIdx == -1 ? "" : values[serialNumberIdx];
                return profile;
            }).ToList();
        }
    }
}

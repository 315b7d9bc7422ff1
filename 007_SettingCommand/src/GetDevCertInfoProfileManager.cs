/*
 * Turns parsed CSV rows into GetDevCertInfoProfile objects. The first row is the header and is
 * used to find columns by name. Only the device password column is required, and any optional
 * column that is missing yields an empty string. A password from an opened deploy key overrides
 * the CSV password column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    internal class GetDevCertInfoProfileManager : McommonProfileManager
    {
        // Fields
        private GetDevCertInfoCommandOptions _option;
        /// <summary>
        /// Stands in for every column that is absent from the header.
        /// </summary>
        private const string DefaultValue = "";

        // Constructors and Destructors
        internal GetDevCertInfoProfileManager(GetDevCertInfoCommandOptions option, string delim)
            : base(option?.ProfileFilePath, option?.ProfilePassword, delim) => _option = option;

        // Properties and Indexers
        protected override List<DeployProfileHeader> RequiredHeaders =>
            [
                DeployProfileHeader.DevicePassword, // Only password is required.
            ];

        // Methods
        protected override List<McommonProfile> CreateProfiles(
            List<string[]> csvs,
            string profilePath
        )
        {
            // Get all header from the first element.
            string[] header = csvs.First();

            // Array.IndexOf returns -1 for an absent header. Each -1 is turned into DefaultValue
            // when the profiles are built.
            int ipAddressIdx = Array.IndexOf(header, DeployProfileHeader.IPAddress.GetString());
            int nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeName.GetString());

            // A "Node Name" column takes precedence; "Node Name/Product ID" is read only when
            // "Node Name" is absent.
            if (nodeNameIdx == -1)
            {
                nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeNameOrProductID.GetString());
            }
            int serialNumberIdx = Array.IndexOf(header, DeployProfileHeader.SerialNumber.GetString());
            int passwordIdx = Array.IndexOf(header, DeployProfileHeader.DevicePassword.GetString());

            // The result is nullable; when it is null, passwords come from the CSV.
            DeployKey? deployKey = DeployKey.Open(_option);

            // Skip(1) drops the header row. For example, with only IP address and password
            // columns, NodeName and SerialNumber become "" in each profile.
            List<McommonProfile> profiles = csvs.Skip(1)
                .Select(values =>
                {
                    GetDevCertInfoProfile profile =
                        new(values)
                        {
                            IpAddress = ipAddressIdx == -1 ? DefaultValue : values[ipAddressIdx],
                            NodeName = nodeNameIdx == -1 ? DefaultValue : values[nodeNameIdx],
                            SerialNumber = serialNumberIdx == -1 ? DefaultValue : values[serialNumberIdx],
                            Password = deployKey?.DevicePassword ?? (passwordIdx == -1 ? DefaultValue : values[passwordIdx]),
                            ResultObject = new GetDevCertInfoResultObject()
                        };

                    return profile;
                }).Select(p => (McommonProfile)p)
                .ToList();

            return profiles;
        }
    }
}

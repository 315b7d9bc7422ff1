/*
 * Builds MlistActiveFuncProfile rows from parsed CSV data. The first row is the header, and each
 * column is located by its header text. Any column that is missing gives an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    internal class MlistActiveFuncProfileManager : McommonProfileManager
    {
        internal MlistActiveFuncProfileManager(string profileFilePath, string profilePassword, string delim)
            : base(profileFilePath, profilePassword, delim)
        {
        }

        protected override List<DeployProfileHeader> RequiredHeaders
        {
            get
            {
                // No column is required for this command.
                return new List<DeployProfileHeader>()
                {
                };
            }
        }

        protected override List<McommonProfile> CreateProfiles(List<string[]> csvs, string profilePath)
        {
            // The first row is the header; First throws if csvs is empty.
            var header = csvs.First();
            var ipAddressIdx = System.Array.IndexOf(header, DeployProfileHeader.IPAddress.GetString());
            var nodeNameIdx = System.Array.IndexOf(header, DeployProfileHeader.NodeName.GetString());
            // Without a node name column, the "Node Name/Product ID" column fills NodeName instead.
            if (nodeNameIdx == -1)
            {
                // Array.IndexOf returns -1 when the text is absent, so -1 here means neither
                // node-name column exists.
                nodeNameIdx = System.Array.IndexOf(header, DeployProfileHeader.NodeNameOrProductID.GetString());
            }
            var serialNumberIdx = System.Array.IndexOf(header, DeployProfileHeader.SerialNumber.GetString());

            // Skip(1) drops the header. For example, if the header has an IP address column at
            // index 0 and no serial number column, then serialNumberIdx is -1, so every profile's
            // SerialNumber is "" and its IpAddress is values[0].
            return csvs.Skip(1)
                        .Select(values =>
                        {
                            var profile = new MlistActiveFuncProfile(values)
                            {
                                IpAddress = ipAddressIdx == -1 ? "" : values[ipAddressIdx],
                                NodeName = nodeNameIdx == -1 ? "" : values[nodeNameIdx],
                                SerialNumber = serialNumberIdx == -1 ? "" : values[serialNumberIdx],
                                ResultObject = new MlistActiveFuncResultObject()
                            };

                            return profile;
                        })
                        .Select(p => p as McommonProfile)
                        .ToList();
        }
    }
}

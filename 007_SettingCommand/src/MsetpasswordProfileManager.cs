/*
 * Builds MsetpasswordProfile rows from parsed CSV data, with a new-password column that must be
 * present. Columns are found by header text in the first row. Any column that is missing gives an
 * empty string, except where a deploy key supplies the password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using static Umbrella.PF.BusinessLogic.Deploy.Mapply.McommonProfileManager;

namespace SettingCommand
{
    public class MsetpasswordProfileManager : McommonProfileManager
    {
        /// <summary>
        /// This option is kept so that CreateProfiles can open the deploy key from it.
        /// </summary>
        private MsetPasswordCommandOption _option;

        public MsetpasswordProfileManager(MsetPasswordCommandOption option, string delim)
            : base(option?.ProfileFilePath, option?.ProfilePassword, delim)
        {
            _option = option;
        }

        protected override List<DeployProfileHeader> RequiredHeaders
        {
            get
            {
                // The new password column is the only header this command requires.
                return new List<DeployProfileHeader>()
                {
                     DeployProfileHeader.NewPassword,
                };
            }
        }

        protected override List<McommonProfile> CreateProfiles(List<string[]> csvs, string profilePath)
        {
            var header = csvs.First();
            var ipAddressIdx = System.Array.IndexOf(header, DeployProfileHeader.IPAddress.GetString());
            // Without a node name column, the "Node Name/Product ID" column fills NodeName instead.
            var nodeNameIdx = System.Array.IndexOf(header, DeployProfileHeader.NodeName.GetString());
            if (nodeNameIdx == -1)
            {
                nodeNameIdx = System.Array.IndexOf(header, DeployProfileHeader.NodeNameOrProductID.GetString());
            }
            var serialNumberIdx = System.Array.IndexOf(header, DeployProfileHeader.SerialNumber.GetString());
            var newPasswordIdx = System.Array.IndexOf(header, DeployProfileHeader.NewPassword.GetString());

            // It is opened once and shared by every row.
            var deployKey = DeployKey.Open(_option);

            return csvs.Skip(1)
                        .Select(values =>
                        {
                            var profile = new MsetpasswordProfile(values)
                            {
                                IpAddress = ipAddressIdx == -1 ? "" : values[ipAddressIdx],
                                NodeName = nodeNameIdx == -1 ? "" : values[nodeNameIdx],
                                SerialNumber = serialNumberIdx == -1 ? "" : values[serialNumberIdx],
                                NewPassword = deployKey?.DevicePassword ?? (newPasswordIdx == -1 ? "" : values[newPasswordIdx]),
                                ResultObject = new MsetpasswordResultObject()
                            };

                            return profile;
                        })
                        .Select(p => p as McommonProfile)
                        .ToList();
        }
    }
}

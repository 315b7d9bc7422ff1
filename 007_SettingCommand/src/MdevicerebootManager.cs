using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.BusinessLogic.Reboot;

namespace SettingCommand
{
    /// <summary>
    /// Reboots the device of each profile row with that row's password.
    /// </summary>
    public class MdevicerebootManager : McommonManager
    {
        protected override bool IsSpecifiedOutputDir(IMultiCommonOption opt)
        {
            return false;
        }

        public void Execute(List<MdevicerebootProfile> profiles)
        {
            var pairs = new List<(MdevicerebootProfile profile, DeviceData device, bool useNodeName)>();
            profiles.ForEach(profile =>
            {
                var (found, (device, useNodeName)) = SearchDevice(profile, Program.configuration);
                if (found)
                {
                    pairs.Add((profile, device, useNodeName));
                }
            });

            ExitIfDuplicateDevices(pairs.Select(p => p.device).ToList());

            var snmpConfig = Program.configuration.SectionSnmp.ConvertToSnmpConfig();
            using (var cancellation = new CancellationTokenSource())
            {
                // One call for each row, as each row carries its own password; the row gets the
                // final result (the callback also reports progress).
                pairs.ForEach(pair =>
                {
                    var results = Reboot.DeviceRebootAsync(
                        null, new List<DeviceData> { pair.device }, pair.profile.Password, snmpConfig, cancellation.Token, pair.useNodeName).Result;
                    OnNotify(pair.profile, results[0].Result);
                });
            }
        }
    }
}

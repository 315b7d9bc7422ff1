/*
 * Changes the initial password on the devices named by a set of profiles. Each profile's new
 * password is checked for length, weakness and prohibited values, and a rejected profile gets an
 * error result and is skipped. Profiles that pass are resolved to devices and grouped by their
 * secured flag and new password. After the duplicate-device check, ChangeInitialPasswordAsync runs
 * once per group, one group at a time. Its callback maps each device result back to its profile by
 * MachineId.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.BusinessLogic.Password;
using Umbrella.PF.Control.Deploy;

namespace SettingCommand
{
    public class MsetpasswordManager : McommonManager
    {
        protected override bool IsSpecifiedOutputDir(IMultiCommonOption option)
        {
            return false;
        }

        public void Execute(List<MsetpasswordProfile> profiles)
        {

            if (profiles == null)
            {
                throw new ArgumentNullException(nameof(profiles));
            }

            // The key groups devices that share a secured flag and a new password, so each group
            // needs only one change call.
            var dic = new Dictionary<(bool isSecured, string newPassword), List<(McommonProfile, DeviceData)>>();

            var devices = new List<DeviceData>();
            profiles.ForEach(profile =>
            {
                // Accepts 8 to 32 characters inclusive: a 7-character password is rejected, while
                // 8 or 32 characters pass.
                if (profile.NewPassword.Length < 8 || 32 < profile.NewPassword.Length)
                {
                    WriteResultAction(profile, Resources.Resources.PASSWORD_LENGTH_ERROR);
                    return;
                }
                if (StringUtil.IsMatchWithWeakPassword(profile.NewPassword))
                {
                    WriteResultAction(profile, Resources.Resources.PASSWORD_WEAK_ERROR);
                    return;
                }
                if (StringUtil.IsProhibitedPassword(profile.NewPassword))
                {
                    WriteResultAction(profile, Resources.Resources.PASSWORD_PROHIBITED_ERROR);
                    return;
                }
                var (isFounded, (device, isSecured)) = SearchDevice(profile, Program.configuration);
                if (!isFounded)
                {
                    return;
                }

                // Only devices that were found and passed every check are sent to the duplicate
                // check.
                devices.Add(device);

                var key = (isSecured, profile.NewPassword);
                if (!dic.ContainsKey(key))
                {
                    dic.Add(key, new List<(McommonProfile, DeviceData)>());
                }
                dic[key].Add((profile, device));
            });

            ExitIfDuplicateDevices(devices);

            using (var cts = new CancellationTokenSource())
            {
                dic.Keys.ToList().ForEach(key =>
                {
                    var pairs = dic[key];
                    // Wait blocks until the group finishes before the next key starts.
                    PasswordManage.ChangeInitialPasswordAsync(result =>
                    {
                        OnNotify(pairs.First(pair => result.MachineId == pair.Item2.MachineId).Item1, result.Result);
                    }, pairs.Select(pair => pair.Item2).ToList(), key.newPassword, Program.configuration, cts.Token, key.isSecured, 1000).Wait();
                });
            }
        }
    }
}

/*
 * Sends one file per profile to its device. Each profile's device is searched for, and profiles
 * whose search fails are dropped. Each found device is given the profile's password and checked
 * for duplicates. The devices are then split by whether the search matched by node name or by IP
 * address. The two lists are sent concurrently through two SendFile calls with the matching
 * node-name flag. Each callback finds the profile by the result's MachineId and reports the result
 * through OnNotify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using static SettingCommand.Program;

namespace SettingCommand {
    internal class MsendManager : McommonManager {
        //ネットワーク以外特有のファイルはないため、出力先フォルダ指定の必要はない
        protected override bool IsSpecifiedOutputDir(IMultiCommonOption opt) {
            return false;
        }

        internal void Execute(List<MsendProfile> profiles, bool useIpv6 = false) {
            if(profiles == null) throw new ArgumentNullException("profiles");

            List<(McommonProfile, KeyValuePair<DeviceData, string>)> list4NodeName = new List<(McommonProfile, KeyValuePair<DeviceData, string>)>();
            List<(McommonProfile, KeyValuePair<DeviceData, string>)> list4IpAddress = new List<(McommonProfile, KeyValuePair<DeviceData, string>)>();
            List<DeviceData> devices = new List<DeviceData>();
            profiles.ForEach(profile => {
                (bool result, (DeviceData device, bool isNodeName)) = SearchDevice(profile, configuration);
                // A skipped profile is left out of both send lists and out of the duplicate check.
                if(!result) return;
                devices.Add(device);
                // デバイスメンテナンスパスワードベースの変動パスワードを考慮する．
                device.DevicePassword = profile.Password;
                (isNodeName ? list4NodeName : list4IpAddress).Add((profile, new KeyValuePair<DeviceData, string>(device, profile.FilePath)));
            });

            // 重複チェック
            ExitIfDuplicateDevices(devices);

            // Nothing here cancels the source. It only supplies one shared token to both sends and
            // is disposed after WaitAll returns.
            using(CancellationTokenSource cancelTokenSource = new CancellationTokenSource()) {
                // ネットワーク設定で使用
                var snmp = configuration.SectionSnmp.ConvertToSnmpConfig();
                Umbrella.PF.BusinessLogic.Send.Send sendSvc = new Umbrella.PF.BusinessLogic.Send.Send();
                // WaitAll blocks until both batches finish. An empty list is still passed to its
                // SendFile call.
                Task.WaitAll(
                    sendSvc.SendFile(result => {
                        // First throws if no entry has the result's MachineId. If two entries
                        // share a MachineId, the earliest one in the list receives the result.
                        OnNotify(list4NodeName.First(p => result.MachineId == p.Item2.Key.MachineId).Item1, result.Result);
                    },
                    list4NodeName.Select(p => p.Item2).ToList(),
                    snmp,
                    cancelTokenSource.Token,
                    true,
                    1000,
                    useIpv6),
                    sendSvc.SendFile(res => {
                        OnNotify(list4IpAddress.First(p => res.MachineId == p.Item2.Key.MachineId).Item1, res.Result);
                    },
                    list4IpAddress.Select(p => p.Item2).ToList(),
                    snmp,
                    cancelTokenSource.Token,
                    false,
                    1000,
                    useIpv6)
                );
            }
        }
    }
}

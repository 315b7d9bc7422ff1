/*
 * Runs certificate write or delete jobs for a list of command-line profiles and reports the
 * outcome for each device. ExecuteAsync looks up a device for each profile and stores the
 * profile's password on it. It sorts the pairs into a node-name group and an IP-address group, and
 * each non-empty group becomes one CertJobAsync call on its own task; both tasks share one
 * cancellation source, one SNMP configuration and one CertJob instance. Progress callbacks go
 * through OnNotify without writing result files; once each batch returns, its result details are
 * copied onto the matching profiles and written out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.Control.CertJob;
using Umbrella.Common.Data.Snmp;

namespace SettingCommand
{
    /// <summary>
    /// 証明書の書き込み，削除の処理を行うクラス
    /// </summary>
    internal class McertManager : McommonManager
    {
        /// <summary>
        /// 指定したoptionに指定したOutputDir or OutputFileNameがあるかを確認する。
        /// 証明書ファイル書き込み，削除はどちらかが指定してある場合はエラーにしたいので、falseを返す。
        /// </summary>
        /// <param name="opt"></param>
        /// <returns></returns>
        protected override bool IsSpecifiedOutputDir(IMultiCommonOption opt)
        {
            return false;
        }

        /// <summary>
        /// コマンドから呼ばれるエントリー
        /// </summary>
        /// <param name="profiles"></param>
        internal async Task ExecuteAsync(List<McertProfile> profiles, Umbrella.Common.Data.Result.CertJobType certJobType, bool useIpv6 = false)
        {
            // A null list is rejected here, but an empty list passes through, builds no task, and
            // the awaited WhenAll over the empty task list completes at once.
            if (profiles == null)
            {
                throw new ArgumentNullException("profiles");
            }

            List<DeviceData> devices = new List<DeviceData>();
            // Each entry pairs the profile, used for notifications and result writing, with the
            // device and the profile's certificate file path; only that second item is passed to
            // CertJobAsync.
            var list4NodeName = new List<(McommonProfile, KeyValuePair<DeviceData, string>)>();
            var list4IpAddress = new List<(McommonProfile, KeyValuePair<DeviceData, string>)>();

            profiles.ForEach(profile =>
            {
                OnNotify(profile, CallbackResult.NowProcessing_CertJob);

                // Profiles whose device is not found get the in-progress notification but join
                // neither group, so this method reports no final result for them.
                var (found, (d, byNodeName)) = SearchDevice(profile, Program.configuration);
                if (!found) return;

                // The byNodeName flag from the lookup picks the group: true adds the pair to
                // list4NodeName, whose job runs with bUseNodeName true, and false adds it to
                // list4IpAddress.
                devices.Add(d);
                // The password is set on the device object that is handed to the job, so it
                // travels with the device rather than with the profile.
                d.DevicePassword = profile.Password;

                (byNodeName ? list4NodeName : list4IpAddress)
                    .Add((profile, new KeyValuePair<DeviceData, string>(d, profile.FilePath)));
            });

            // Called after every profile is collected and before any job starts, so it sees the
            // found devices from both groups together.
            ExitIfDuplicateDevices(devices);

            using (var cts = new CancellationTokenSource())
            {
                // Built once and shared by both batch tasks, as are cert and cts.
                var snmpConfig = Program.configuration.SectionSnmp.ConvertToSnmpConfig();
                var cert = new Umbrella.PF.Control.CertJob.CertJob();
                var tasks = new List<Task>();


                if (list4NodeName.Any())
                {
                    // Task.Run lets the node-name and IP-address batches run at the same time.
                    tasks.Add(Task.Run(async () =>
                    {
                        var results = await cert.CertJobAsync(
                            result =>
                            {
                                // The MachineId-to-profile lookup is rebuilt on each callback;
                                // ToDictionary throws if two entries in this group share a
                                // MachineId.
                                var dict = list4NodeName.ToDictionary(p => p.Item2.Key.MachineId, p => p.Item1);
                                if (dict.TryGetValue(result.MachineId, out var profile))
                                {
                                    // Passing updateResultDetail false makes OnNotify log the
                                    // detail converted from the callback result and skip the
                                    // result-file write; the file is written below once the batch
                                    // returns its details.
                                    OnNotify(profile, result.Result, isRecordTime: true, updateResultDetail: false);
                                }
                            },
                            list4NodeName.Select(p => p.Item2).ToList(),
                            snmpConfig,
                            cts.Token,
                            certJobType,
                            bUseNodeName: true,
                            needStartNotification: false,
                            connectionMax: 1000,
                            useIpv6: useIpv6)
                            .ConfigureAwait(false);

                        // 結果ファイルに内容を書き込む
                        var dict2 = list4NodeName.ToDictionary(p => p.Item2.Key.MachineId, p => p.Item1);
                        // Results whose MachineId matches no entry in this group are ignored; for
                        // matches, the detail is stored on the profile before the write so the
                        // written result carries it.
                        foreach (var (result, resultDetail) in results)
                        {
                            if (dict2.TryGetValue(result.MachineId, out var profile))
                            {
                                profile.ResultObject.ResultDetail = resultDetail;
                                ResultFileWriter?.WriteResult(profile);
                            }
                        }
                    }));
                }

                // Same flow as the node-name batch, but with bUseNodeName false.
                if (list4IpAddress.Any())
                {
                    tasks.Add(Task.Run(async () =>
                    {
                        var results = await cert.CertJobAsync(
                            result =>
                            {
                                var dict = list4IpAddress.ToDictionary(p => p.Item2.Key.MachineId, p => p.Item1);
                                if (dict.TryGetValue(result.MachineId, out var profile))
                                {
                                    OnNotify(profile, result.Result, isRecordTime: true, updateResultDetail: false);
                                }
                            },
                            list4IpAddress.Select(p => p.Item2).ToList(),
                            snmpConfig,
                            cts.Token,
                            certJobType,
                            bUseNodeName: false,
                            needStartNotification: false,
                            connectionMax: 1000,
                            useIpv6: useIpv6)
                            .ConfigureAwait(false);

                        // 結果ファイルに内容を書き込む
                        var dict2 = list4IpAddress.ToDictionary(p => p.Item2.Key.MachineId, p => p.Item1);
                        foreach (var (result, resultDetail) in results)
                        {
                            if (dict2.TryGetValue(result.MachineId, out var profile))
                            {
                                profile.ResultObject.ResultDetail = resultDetail;
                                ResultFileWriter?.WriteResult(profile);
                            }
                        }
                    }));
                }

                try
                {
                    // If either batch throws, awaiting WhenAll rethrows the first exception after
                    // all tasks have finished.
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // A cancellation is only logged and not rethrown, so ExecuteAsync returns
                    // normally.
                    Program.logger.WriteLine("Operation was cancelled", true);
                }
                catch (Exception ex)
                {
                    Program.logger.WriteLine($"Error during certificate operations: {ex.Message}", true);
                    // Other failures are logged and then rethrown to the caller.
                    throw;
                }
            }
        }


        /// <summary>
        /// 処理状態をログに出力してプロファイルに通知し、必要に応じて結果ファイルに書き込む
        /// </summary>
        protected void OnNotify(McommonProfile profile, CallbackResult result, bool isRecordTime = true, bool updateResultDetail = true)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            // Success and NowProcessing_CertJob log the enum name; every other result is treated
            // as an error.
            switch (result)
            {
                case CallbackResult.Success:
                    Program.logger.WriteLine("State: " + result.GetDeclaredName() + " - " + profile, true);
                    profile.OnNotify(result, isRecordTime);
                    break;
                case CallbackResult.NowProcessing_CertJob:
                    Program.logger.WriteLine("State: " + result.GetDeclaredName() + " - " + profile, true);
                    profile.OnNotify(result, isRecordTime);
                    // Returns instead of breaking, so an in-progress notification never reaches
                    // the result file, even when updateResultDetail is true.
                    return;
                default:
                    // When true, the log shows the detail already held on the profile's
                    // ResultObject; otherwise the detail is derived from the callback result
                    // through ConvertCertJobResultToResultDetail.
                    if (updateResultDetail)
                    {
                        Program.logger.WriteLine("State: " + profile.ResultObject.ResultDetail + " - " + profile, true);
                    }
                    else
                    {
                        Program.logger.WriteLine("State: " + Umbrella.PF.Control.CertJob.CertJob.ConvertCertJobResultToResultDetail(result) + " - " + profile, true);
                    }
                    profile.OnNotify(result, isRecordTime);
                    // Within this class HasError is only ever set to true, so a single failure
                    // leaves it set for the rest of the run.
                    HasError = true;
                    break;
            }
            // Only Success and error results reach this point, and they are written only when
            // updateResultDetail is true.
            if (!updateResultDetail) return;
            ResultFileWriter?.WriteResult(profile);
        }
    }
}

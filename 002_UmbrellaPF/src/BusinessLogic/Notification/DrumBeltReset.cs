/*
 * Sends automatic drum and belt reset jobs to devices whose end-of-life notification mail was sent
 * long enough ago, and records on the notification entries which resets were sent. DoDrumBeltReset
 * first calls GetTargetDevices, which merges the notification entries into one per MachineId and
 * keeps the earliest mail-sent date for each part. It then resets the selected devices in parallel
 * through SendResetCommand, which looks up the device and sends one of the PJL constants at the
 * end of the class. Afterwards the reset flags set on the merged entries are copied back onto
 * every notification entry with the same MachineId. IsDrumSendStatus and IsBeltSendStatus decide
 * which parts are eligible at each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.PF.Control.Send;

namespace Umbrella.PF.BusinessLogic.Notification
{
    public static class DrumBeltReset
    {
        /// <summary>
        /// Drum・　Belt　を自動リセットする
        /// </summary>
        /// <param name="notifyDeviceList">通知対象機器リスト</param>
        /// <param name="deviceList">機器リスト</param>
        /// <param name="config">コンフィグ</param>
        /// <param name="waitTime">待機時間</param>
        /// <returns></returns>
        public static List<NotificationData> DoDrumBeltReset(List<NotificationData> notifyDeviceList, List<DeviceData> deviceList, Common.Data.ConfigurationControl.ConfigurationControl config, int waitTime = 10000)
        {
            // Captured once so every device and part in this run is measured against the same
            // instant. A part qualifies only when its mail-sent date plus the configured number of
            // days lies before this instant. For example, with a duration of 7 days, a mail sent 5
            // days ago is skipped and one sent 8 days ago triggers a reset.
            var now = System.DateTimeOffset.Now;

            // A single Send instance is shared by all the parallel iterations below and passed
            // into every SendResetCommand call.
            var send = new Control.Send.Send();

            // Read once from the configuration and passed unchanged to each SendFileToDevice call.
            var useNodeName = config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename;

            // メール通知対象機器リスト
            var target = GetTargetDevices(notifyDeviceList, config.SectionDeviceStatusProfile, config.SectionDeviceStatus.AutoResetDrum, config.SectionDeviceStatus.AutoResetBelt);

            // メール通知対象機器がなければ終了
            if (!target.Any())
            {
                // The list is returned as it came in, with no reset flags changed and nothing
                // sent.
                return notifyDeviceList;
            }

            // リセット
            Parallel.ForEach(target, dev =>
            {
                // Devices are processed concurrently, but the parts of one device are handled one
                // after another within its iteration, so the Sleep calls below only delay that
                // device's thread. A drum count other than 1 or 4 gets no drum reset at all.
                if (config.SectionDeviceStatus.AutoResetDrum)
                {
                    // A single-drum device is checked through DrumStatus and DrumEndMailSendDate
                    // and receives the Drum job.
                    if (dev.DrumCount == 1)
                    {
                        var drumEndMailSendDate = dev.DrumEndMailSendDate;

                        if (IsDrumSendStatus(dev.DrumStatus) &&
                            drumEndMailSendDate.AddDays(config.SectionDeviceStatus.AutoResetDrumDurationDay) < now)
                        {
                            Logger.Trace(LogCategory.Threads,
                                $"Send Drum Reset. oldDate:{drumEndMailSendDate},newDate:{now}");
                            // SendResetCommand blocks until the device send completes. The flag is
                            // set only on success, so a failed send or an unmatched device keeps
                            // the entry's previous DrumResetSend value.
                            if (SendResetCommand(dev, deviceList, config.SectionSnmp.ConvertToSnmpConfig(), Drum, send,
                                useNodeName))
                            {
                                // This writes to the merged entry from GetTargetDevices, which is
                                // the same object as the first list entry for this MachineId. The
                                // loop after the parallel section copies the flag to the other
                                // entries.
                                dev.DrumResetSend = true;

                                Logger.Inform(LogCategory.Threads, "Send Drum Reset. ModelName:" + dev.ModelName +
                                    ",IpAddress:" + dev.IpAddress + ",NodeName:" + dev.NodeName + ",SerialNumber:" +
                                    dev.SerialNumber);
                            }
                        }
                    }
                    else if (dev.DrumCount == 4)
                    {
                        // For a four-drum device, each colour is checked and reset independently
                        // against its own status and mail date, in the order Bk, C, M, Y.
                        var drumEndBkMailSendDate = dev.DrumEndBkMailSendDate;
                        var drumEndCMailSendDate = dev.DrumEndCMailSendDate;
                        var drumEndMMailSendDate = dev.DrumEndMMailSendDate;
                        var drumEndYMailSendDate = dev.DrumEndYMailSendDate;

                        if (IsDrumSendStatus(dev.DrumBkStatus) &&
                            drumEndBkMailSendDate.AddDays(config.SectionDeviceStatus.AutoResetDrumDurationDay) < now)
                        {
                            Logger.Trace(LogCategory.Threads,
                                $"Send Drum Reset. oldDate:{drumEndBkMailSendDate},newDate:{now}");
                            if (SendResetCommand(dev, deviceList, config.SectionSnmp.ConvertToSnmpConfig(), DrumBk, send,
                                useNodeName))
                            {
                                dev.DrumBkResetSend = true;

                                Logger.Inform(LogCategory.Threads, "Send Drum Reset. ModelName:" + dev.ModelName +
                                    ",IpAddress:" + dev.IpAddress + ",NodeName:" + dev.NodeName + ",SerialNumber:" +
                                    dev.SerialNumber);
                            }
                        }

                        // A wait of waitTime milliseconds (10000 by default) comes before the C, M
                        // and Y sends, but not before the Bk one. A device with all four colours
                        // and its belt due therefore waits 4 × 10 s = 40 s in total.
                        if (IsDrumSendStatus(dev.DrumCStatus) &&
                            drumEndCMailSendDate.AddDays(config.SectionDeviceStatus.AutoResetDrumDurationDay) < now)
                        {
                            Logger.Trace(LogCategory.Threads,
                                $"Send Drum Reset. oldDate:{drumEndCMailSendDate},newDate:{now}");
                            // 処理負荷軽減のためSleepを入れる。
                            System.Threading.Thread.Sleep(waitTime);

                            if (SendResetCommand(dev, deviceList, config.SectionSnmp.ConvertToSnmpConfig(), DrumC, send,
                                useNodeName))
                            {
                                dev.DrumCResetSend = true;

                                Logger.Inform(LogCategory.Threads, "Send Drum Reset. ModelName:" + dev.ModelName +
                                    ",IpAddress:" + dev.IpAddress + ",NodeName:" + dev.NodeName + ",SerialNumber:" +
                                    dev.SerialNumber);
                            }
                        }

                        if (IsDrumSendStatus(dev.DrumMStatus) &&
                            drumEndMMailSendDate.AddDays(config.SectionDeviceStatus.AutoResetDrumDurationDay) < now)
                        {
                            Logger.Trace(LogCategory.Threads,
                                $"Send Drum Reset. oldDate:{drumEndMMailSendDate},newDate:{now}");
                            // 処理負荷軽減のためSleepを入れる。
                            System.Threading.Thread.Sleep(waitTime);

                            if (SendResetCommand(dev, deviceList, config.SectionSnmp.ConvertToSnmpConfig(), DrumM, send,
                                useNodeName))
                            {
                                dev.DrumMResetSend = true;

                                Logger.Inform(LogCategory.Threads, "Send Drum Reset. ModelName:" + dev.ModelName +
                                    ",IpAddress:" + dev.IpAddress + ",NodeName:" + dev.NodeName + ",SerialNumber:" +
                                    dev.SerialNumber);
                            }
                        }

                        if (IsDrumSendStatus(dev.DrumYStatus) &&
                            drumEndYMailSendDate.AddDays(config.SectionDeviceStatus.AutoResetDrumDurationDay) < now)
                        {
                            Logger.Trace(LogCategory.Threads,
                                $"Send Drum Reset. oldDate:{drumEndYMailSendDate},newDate:{now}");
                            // 処理負荷軽減のためSleepを入れる。
                            System.Threading.Thread.Sleep(waitTime);

                            if (SendResetCommand(dev, deviceList, config.SectionSnmp.ConvertToSnmpConfig(), DrumY, send,
                                useNodeName))
                            {
                                dev.DrumYResetSend = true;

                                Logger.Inform(LogCategory.Threads, "Send Drum Reset. ModelName:" + dev.ModelName +
                                    ",IpAddress:" + dev.IpAddress + ",NodeName:" + dev.NodeName + ",SerialNumber:" +
                                    dev.SerialNumber);
                            }
                        }
                    }
                }

                // The belt is evaluated independently of the drum settings, so one device may
                // receive several drum jobs and a belt job in the same run.
                if (config.SectionDeviceStatus.AutoResetBelt)
                {
                    var beltEndMailSendDate = dev.BeltEndMailSendDate;

                    // The belt job is always preceded by the wait, even when no drum job was sent
                    // to this device.
                    if (IsBeltSendStatus(dev.BeltStatus) &&
                        beltEndMailSendDate.AddDays(config.SectionDeviceStatus.AutoResetBeltDurationDay) < now)
                    {
                        Logger.Trace(LogCategory.Threads,
                            $"Send belt Reset. oldDate:{beltEndMailSendDate},newDate:{now}");
                        // 処理負荷軽減のためSleepを入れる。
                        System.Threading.Thread.Sleep(waitTime);

                        if (SendResetCommand(dev, deviceList, config.SectionSnmp.ConvertToSnmpConfig(), Belt, send,
                            useNodeName))
                        {
                            // Set only after a successful send, in the same way as the drum flags.
                            dev.BeltResetSend = true;

                            Logger.Inform(LogCategory.Threads, "Send Belt Reset. ModelName:" + dev.ModelName +
                                ",IpAddress:" + dev.IpAddress + ",NodeName:" + dev.NodeName + ",SerialNumber:" +
                                dev.SerialNumber);
                        }
                    }
                }
            });

            // メール通知済みの機器を反映する
            notifyDeviceList.ForEach(x =>
            {
                // Entries whose ProfileId matches no configured profile are skipped here, as they
                // are during selection, so their flags stay as they were.
                var profile = config.SectionDeviceStatusProfile.FirstOrDefault(prof => prof.Id == x.ProfileId);
                if (profile == null)
                {
                    return;
                }

                // find is the merged target entry that received the reset flags. Entries for
                // machines that were not selected as targets keep their flags unchanged.
                var find = target.FirstOrDefault(y => x.MachineId == y.MachineId);

                if (find == null)
                {
                    return;
                }

                // Uses the same switch, profile and drum-count conditions as the selection. The
                // flag is copied whether it is true or false, so a part whose reset was not due,
                // or failed, takes the merged entry's current value.
                if (config.SectionDeviceStatus.AutoResetDrum && profile.StatusReplaceDrum &&
                    x.DrumCount == 1)
                {
                    if (IsDrumSendStatus(x.DrumStatus))
                    {
                        x.DrumResetSend = find.DrumResetSend;
                        Logger.Trace(LogCategory.Threads, $"Send Drum Reset. {find.DrumResetSend} -> {x.DrumResetSend}");
                    }
                }
                else if (config.SectionDeviceStatus.AutoResetDrum && profile.StatusReplaceDrum &&
                         x.DrumCount == 4)
                {
                    // Each colour flag is copied only when that colour's status is eligible,
                    // matching the per-colour checks in the reset loop.
                    if (IsDrumSendStatus(x.DrumBkStatus))
                    {
                        x.DrumBkResetSend = find.DrumBkResetSend;
                        Logger.Trace(LogCategory.Threads, $"Send Drum Reset. {find.DrumBkResetSend} -> {x.DrumBkResetSend}");
                    }

                    if (IsDrumSendStatus(x.DrumCStatus))
                    {
                        x.DrumCResetSend = find.DrumCResetSend;
                        Logger.Trace(LogCategory.Threads, $"Send Drum Reset. {find.DrumCResetSend} -> {x.DrumCResetSend}");
                    }

                    if (IsDrumSendStatus(x.DrumMStatus))
                    {
                        x.DrumMResetSend = find.DrumMResetSend;
                        Logger.Trace(LogCategory.Threads, $"Send Drum Reset. {find.DrumMResetSend} -> {x.DrumMResetSend}");
                    }

                    if (IsDrumSendStatus(x.DrumYStatus))
                    {
                        x.DrumYResetSend = find.DrumYResetSend;
                        Logger.Trace(LogCategory.Threads, $"Send Drum Reset. {find.DrumYResetSend} -> {x.DrumYResetSend}");
                    }
                }

                // The belt flag is copied under the same switch, profile and status conditions
                // that were used when selecting belt targets.
                if (config.SectionDeviceStatus.AutoResetBelt && profile.StatusReplaceBelt &&
                    IsBeltSendStatus(x.BeltStatus))
                {
                    x.BeltResetSend = find.BeltResetSend;
                    Logger.Trace(LogCategory.Threads, $"Send belt Reset. {find.BeltResetSend} -> {x.BeltResetSend}");
                }
            });

            // The same list instance that was passed in, now with reset flags updated on the
            // entries that matched a target.
            return notifyDeviceList;
        }

        /// <summary>
        /// ドラム送信対象ステータスの判定
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private static bool IsDrumSendStatus(string status)
        {
            // Exact, case-sensitive string comparison. A null or any other status returns false,
            // so that part is neither selected nor reset.
            return status == "AppStatus.Ended" || status == "AppStatus.Stopped" ||
                   status == "AppStatus.StoppedThroughEnded";
        }

        /// <summary>
        /// ベルト送信対象ステータスの判定
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private static bool IsBeltSendStatus(string status)
        {
            // Belt eligibility uses a different status set from drums: the Stopped states do not
            // qualify here, while EndedThroughNearEnded does.
            return status == "AppStatus.Ended" || status == "AppStatus.EndedThroughNearEnded";
        }

        /// <summary>
        /// メール通知対象機器を抽出する
        /// </summary>
        /// <param name="notifyDeviceList">通知対象機器リスト</param>
        /// <param name="profiles">プロファイル</param>
        /// <param name="drumAutoReset">Drum自動リセット通知設定</param>
        /// <param name="beltAutoReset">Belt自動リセット通知設定</param>
        /// <returns></returns>
        private static List<NotificationData> GetTargetDevices(List<NotificationData> notifyDeviceList, List<ConfigurationSectionDeviceStatusProfile> profiles, bool drumAutoReset, bool beltAutoReset)
        {
            // Keyed by MachineId, so a machine listed several times yields a single target whose
            // dates are the earliest among its qualifying entries.
            var target = new Dictionary<string, NotificationData>();

            notifyDeviceList.ForEach(x =>
            {
                // Without a matching profile, the entry cannot enable any part and is left out.
                var profile = profiles.FirstOrDefault(prof => prof.Id == x.ProfileId);
                if (profile == null)
                {
                    return;
                }

                // メール通知条件に合わない場合は対象にしない
                if ((drumAutoReset && profile.StatusReplaceDrum && x.DrumCount == 1 &&
                     IsDrumSendStatus(x.DrumStatus) && x.DrumEndMailSendDate != DateTimeOffset.MinValue) ||
                    (drumAutoReset && profile.StatusReplaceDrum && x.DrumCount == 4 &&
                     IsDrumSendStatus(x.DrumBkStatus) && x.DrumEndBkMailSendDate != DateTimeOffset.MinValue) ||
                    (drumAutoReset && profile.StatusReplaceDrum && x.DrumCount == 4 &&
                     IsDrumSendStatus(x.DrumCStatus) && x.DrumEndCMailSendDate != DateTimeOffset.MinValue) ||
                    (drumAutoReset && profile.StatusReplaceDrum && x.DrumCount == 4 &&
                     IsDrumSendStatus(x.DrumMStatus) && x.DrumEndMMailSendDate != DateTimeOffset.MinValue) ||
                    (drumAutoReset && profile.StatusReplaceDrum && x.DrumCount == 4 &&
                     IsDrumSendStatus(x.DrumYStatus) && x.DrumEndYMailSendDate != DateTimeOffset.MinValue) ||
                    (beltAutoReset && profile.StatusReplaceBelt && IsBeltSendStatus(x.BeltStatus) &&
                     x.BeltEndMailSendDate != DateTimeOffset.MinValue))
                {
                }
                else
                {
                    // An entry is kept if any one of the six conditions holds. Each condition
                    // requires the feature switch and profile to allow the part, the part's status
                    // to be eligible, and its mail-sent date to be set rather than
                    // DateTimeOffset.MinValue.
                    return;
                }

                // メール通知対象機器リストに存在しない場合は追加
                if (!target.ContainsKey(x.MachineId))
                {
                    // The dictionary stores the list's own object, not a copy. The earliest-date
                    // updates below are therefore written onto the first entry for this MachineId
                    // in notifyDeviceList. For that first entry, the comparisons are equal and
                    // change nothing.
                    target[x.MachineId] = x;
                }

                // メール通知対象機器リストに存在する場合はメール送信日付が古いデータを取得
                if (drumAutoReset && profile.StatusReplaceDrum && x.DrumCount == 1)
                {
                    if (IsDrumSendStatus(x.DrumStatus) &&
                        target[x.MachineId].DrumEndMailSendDate > x.DrumEndMailSendDate)
                    {
                        // Keeps the earlier of the two dates. If the stored entry says the mail
                        // was sent 2 days ago and a later one says 9 days ago, the 9-day date is
                        // kept, so a 7-day duration would now trigger the reset.
                        target[x.MachineId].DrumEndMailSendDate = x.DrumEndMailSendDate;
                    }
                }
                else if (drumAutoReset && profile.StatusReplaceDrum && x.DrumCount == 4)
                {
                    // The four colours are compared separately, so the merged entry can take its
                    // Bk date from one duplicate and its C date from another.
                    if (IsDrumSendStatus(x.DrumBkStatus) &&
                        target[x.MachineId].DrumEndBkMailSendDate > x.DrumEndBkMailSendDate)
                    {
                        target[x.MachineId].DrumEndBkMailSendDate = x.DrumEndBkMailSendDate;
                    }

                    if (IsDrumSendStatus(x.DrumCStatus) &&
                        target[x.MachineId].DrumEndCMailSendDate > x.DrumEndCMailSendDate)
                    {
                        target[x.MachineId].DrumEndCMailSendDate = x.DrumEndCMailSendDate;
                    }

                    if (IsDrumSendStatus(x.DrumMStatus) &&
                        target[x.MachineId].DrumEndMMailSendDate > x.DrumEndMMailSendDate)
                    {
                        target[x.MachineId].DrumEndMMailSendDate = x.DrumEndMMailSendDate;
                    }

                    if (IsDrumSendStatus(x.DrumYStatus) &&
                        target[x.MachineId].DrumEndYMailSendDate > x.DrumEndYMailSendDate)
                    {
                        target[x.MachineId].DrumEndYMailSendDate = x.DrumEndYMailSendDate;
                    }
                }

                // The belt date is lowered under its own conditions, independent of drum count.
                if (beltAutoReset && profile.StatusReplaceBelt && IsBeltSendStatus(x.BeltStatus) &&
                    target[x.MachineId].BeltEndMailSendDate > x.BeltEndMailSendDate)
                {
                    target[x.MachineId].BeltEndMailSendDate = x.BeltEndMailSendDate;
                }
            });

            // One entry per qualifying MachineId, ready for the parallel reset loop in
            // DoDrumBeltReset.
            return target.Values.ToList();
        }

        /// <summary>
        /// リセットコマンドを送信する
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="deviceList"></param>
        /// <param name="config"></param>
        /// <param name="pjl"></param>
        /// <param name="send"></param>
        /// <param name="useNodeName"></param>
        /// <returns></returns>
        private static bool SendResetCommand(NotificationData dev, List<DeviceData> deviceList, SnmpConfig config, string pjl, Control.Send.Send send, bool useNodeName)
        {
            // Matched by MachineId. When no DeviceData is found, the method returns false without
            // logging, and the caller leaves the reset flag unset.
            var deviceData = deviceList.FirstOrDefault(x => x.MachineId == dev.MachineId);
            if (deviceData == null)
            {
                return false;
            }

            // The job string is encoded as ASCII bytes and sent as DataType.Pjl. Reading
            // task.Result blocks this thread until the send finishes, which keeps the per-device
            // sends in sequence.
            var task = send.SendFileToDevice(deviceData, Encoding.ASCII.GetBytes(pjl), DataType.Pjl, config, useNodeName, false);
            if (task.Result != CallbackResult.Success)
            {
                // Any result other than Success is logged with only the result code, and false is
                // returned so the caller does not set the flag.
                Logger.Error(LogCategory.Threads, $"Send Reset PJL:{task.Result}");
                return false;
            }

            return true;
        }

        private static readonly string DrumBk = "\x1B\x1B%-12345X@PJL\r\n@PJL EXECUTE REPLACEKDRUM\r\n\x1B\x1B%-12345X";
        private static readonly string DrumC = "\x1B\x1B%-12345X@PJL\r\n@PJL EXECUTE REPLACECDRUM\r\n\x1B\x1B%-12345X";
        private static readonly string DrumM = "\x1B\x1B%-12345X@PJL\r\n@PJL EXECUTE REPLACEMDRUM\r\n\x1B\x1B%-12345X";
        private static readonly string DrumY = "\x1B\x1B%-12345X@PJL\r\n@PJL EXECUTE REPLACEYDRUM\r\n\x1B\x1B%-12345X";
        private static readonly string Drum = "\x1B\x1B%-12345X@PJL\r\n@PJL EXECUTE REPLACEDRUM\r\n\x1B\x1B%-12345X";
        private static readonly string Belt = "\x1B\x1B%-12345X@PJL\r\n@PJL EXECUTE REPLACEBELT\r\n\x1B\x1B%-12345X";
    }
}

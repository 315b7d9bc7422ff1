/*
 * Queries USB-attached devices through PJL for single values and polls a set of devices until each
 * reports its own serial number. Devices whose ModelType is IPDS go through AdsPjl.Get. All others
 * go through a PjlUsbWrapper handed to PjlUtil, whose write status is checked and logged after
 * each query. Every reply is parsed with PjlUtil.AnalysisDinquire, and an empty string means no
 * usable reply. ToDeviceData maps an LsDevice onto the DeviceData shape PjlUtil expects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using static Umbrella.PF.Control.Contents.PjlIdContents;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.LightSolution
{
    /// <summary>
    /// USB通信Utilクラスです。
    /// </summary>
    public static class LsUsbUtil
    {
        /// <summary>
        /// USB接続デバイスのソリューション一括制御ステータスを取得します。
        /// </summary>
        /// <param name="dev">接続デバイス情報</param>
        /// <returns>ソリューション一括制御ステータス</returns>
        public static async Task<string> GetSolutionSwitchAllStatusForUsb(LsDevice dev)
        {
            // For IPDS models the blocking AdsPjl call runs on the thread pool.
            // ConfigureAwait(false) lets the continuation resume on any thread.
            if (dev.ModelType == ModelType.IPDS)
            {
                var result = await Task.Run(() => AdsPjl.Get(dev.ModelName, dev.Serial, new List<PjlId> { PjlId.SolutionSwitchAllStatus })).ConfigureAwait(false);
                if (result.Any())
                {
                    // Only the first result is parsed, since exactly one PJL ID was requested.
                    return PjlUtil.AnalysisDinquire(result.First().ResultData);
                }
            }
            else
            {
                var pjlHandler = new PjlUsbWrapper(dev.ModelName, dev.Serial);

                var result = await Task.Run(() => PjlUtil.GetWithOrWithoutDriver(new List<PjlId> { PjlId.SolutionSwitchAllStatus }, ToDeviceData(dev), pjlHandler)).ConfigureAwait(false);

                // A failed write status is only logged at debug level. The read result below is
                // still used.
                if (!PjlUtil.WriteStatus(pjlHandler))
                {
                    Logger.Debug(LogCategory.LightSolution, "WriteStatus error:(ModelName:" + dev.ModelName + ", Serial Number:" + dev.Serial + ")");
                }

                if (result.Item2.Any())
                {
                    return PjlUtil.AnalysisDinquire(result.Item2.First().ResultData);
                }
            }

            // Reached when no result came back. ActivatedFunction treats this empty string as no
            // response.
            return string.Empty;
        }

        /// <summary>
        /// Copies the identifying and connection fields. DeviceId becomes MachineId, ConnectIf
        /// becomes CommunicationType, and IpAddress becomes Ip.
        /// </summary>
        private static DeviceData ToDeviceData(LsDevice dev)
        {
            return new DeviceData
            {
                ModelName = dev.ModelName,
                Serial = dev.Serial,
                ModelType = dev.ModelType,
                NodeName = dev.NodeName,
                Ip = dev.IpAddress,
                MacAddress = dev.MacAddress,
                Contact = dev.Contact,
                Location = dev.Location,
                CommunicationType = dev.ConnectIf,
                MachineId = dev.DeviceId,
                VendorId = dev.VendorId,
                ProductId = dev.ProductId
            };
        }

        /// <summary>
        /// USB接続デバイスのチャレンジキーを取得します。
        /// </summary>
        /// <param name="dev">接続デバイス情報</param>
        /// <returns>チャレンジキー</returns>
        public static async Task<string> GetChallengeKeyForUsb(LsDevice dev)
        {
            // Same flow as GetSolutionSwitchAllStatusForUsb, asking for the challenge key instead
            // of the switch status.
            if (dev.ModelType == ModelType.IPDS)
            {
                var result = await Task.Run(() => AdsPjl.Get(dev.ModelName, dev.Serial, new List<PjlId> { PjlId.ChallengeKey })).ConfigureAwait(false);
                if (result.Any())
                {
                    return PjlUtil.AnalysisDinquire(result.First().ResultData);
                }
            }
            else
            {
                var pjlHandler = new PjlUsbWrapper(dev.ModelName, dev.Serial);

                var result = await Task.Run(() => PjlUtil.GetWithOrWithoutDriver(new List<PjlId> { PjlId.ChallengeKey }, ToDeviceData(dev), pjlHandler)).ConfigureAwait(false);

                if (!PjlUtil.WriteStatus(pjlHandler))
                {
                    Logger.Debug(LogCategory.LightSolution, "WriteStatus error:(ModelName:" + dev.ModelName + ", Serial Number:" + dev.Serial + ")");
                }

                if (result.Item2.Any())
                {
                    return PjlUtil.AnalysisDinquire(result.Item2.First().ResultData);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 指定されたUSB接続デバイスの起動時間を待ちます。
        /// </summary>
        /// <param name="list">接続デバイスリスト</param>
        /// <param name="retry">リトライ回数</param>
        /// <param name="firstWait">初回待ち時間(ms)</param>
        /// <param name="waitTime">インターバル時間(ms)</param>
        /// <returns>ソリューション切替ステータスリスト</returns>        
        public static async Task<List<DeviceData>> WaitBootDeviceForUsb(List<DeviceData> list, int retry = 17, int firstWait = 10000, int waitTime = 3000)
        {
            // An empty list returns null, the same value that signals that every device answered,
            // so there is nothing to wait for.
            if (!list.Any()) { return null; }

            // The first wait blocks the calling thread rather than awaiting, giving the devices
            // firstWait ms (10 s by default) before the first probe.
            System.Threading.Thread.Sleep(firstWait);

            // The force-driver setting is read once and applies to every pass.
            var forceDriver = UsbSwitcher.GetForceDriver();

            // A device counts as booted once it reports a serial number equal to its stored
            // Serial.
            var sendPjl = new List<PjlId> { PjlId.SerialNumber };

            int count = 0;
            // count runs from 0 to retry inclusive, so there are retry+1 passes. With the defaults
            // that is 18 passes, each followed by a 3000 ms delay while devices remain, giving at
            // least 10000 + 18 × 3000 = 64000 ms of waiting before the loop gives up.
            while (count <= retry)
            {
                // Confirmed devices are collected here and removed after the foreach, because
                // removing from list while enumerating it would throw InvalidOperationException.
                var delList = new List<DeviceData>();

                foreach (var data in list)
                {
                    if (data.ModelType == ModelType.IPDS)
                    {
                        var result = AdsPjl.Get(data.ModelName, data.Serial, sendPjl);

                        if (result.Any() && data.Serial == PjlUtil.AnalysisDinquire(result.First().ResultData))
                        {
                            delList.Add(data);
                        }
                    }
                    else
                    {
                        var pjlHandler = new PjlUsbWrapper(data.ModelName, data.Serial);

                        //PJLライタ用
                        if (pjlHandler.IsOpenPrinterHandler())
                        {
                            var res = await Task.Run(() => PjlUtil.Get(sendPjl, pjlHandler)).ConfigureAwait(false);

                            if (!PjlUtil.WriteStatus(pjlHandler))
                            {
                                Logger.Debug(LogCategory.LightSolution, "WriteStatus error:(ModelName:" + data.ModelName + ", Serial Number:" + data.Serial + ")");
                            }

                            // Passes when at least one result came back and its parsed value
                            // equals the stored serial.
                            if (res.Item2.Any() && data.Serial == PjlUtil.AnalysisDinquire(res.Item2.First().ResultData))
                            {
                                delList.Add(data);
                            }
                        }
                        else
                        {
                            // With no open printer handler and the driver forced, the device is
                            // skipped for this pass and stays in the list.
                            if (forceDriver) { continue; }

                            var res = PjlUtil.GetWithOrWithoutDriver(sendPjl, data, null);

                            // A missing result is replaced by an empty string before parsing, so
                            // no null reaches AnalysisDinquire.
                            var serial = res.Item2.FirstOrDefault()?.ResultData ?? string.Empty;

                            if (PjlUtil.AnalysisDinquire(serial) == data.Serial)
                            {
                                delList.Add(data);
                            }
                        }
                    }
                }

                if (delList.Any())
                {
                    foreach (var delItem in delList)
                    {
                        // Removal changes the caller's own list, so after the call it holds only
                        // the devices that never confirmed.
                        list.Remove(delItem);
                    }
                }

                if (!list.Any())
                {
                    // Returning null as soon as every device has answered ends the wait early,
                    // without a further delay.
                    return null;
                }

                await Task.Delay(waitTime).ConfigureAwait(false);

                count++;
            }

            // After the last pass, the devices still unconfirmed are returned. A non-null result
            // therefore means at least one device did not come back in time.
            return list;
        }
    }
}

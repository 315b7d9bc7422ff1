/*
 * Finds printers connected over USB and reads each one's identity, status, supply and feature data
 * into a DeviceData. UsbSwitcher.GetForceDriver chooses between two paths. The driver path lists
 * installed printers, keeps those whose PRINTER_INFO_2 passes the USB-support check, opens a
 * Brlm03a handle, and passes it to GetDeviceInfo. GetDeviceInfo runs a fixed chain of PJL
 * readbacks and PML OID queries over that one handle, and it rejects the printer on the first
 * failed step. The driverless path hands the whole search to DeviceSearcher.SearchUsb2. Both
 * callback-based entry points report each device as it is found and return a status paired with a
 * count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Message;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.LightSolution;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Interface.Printer;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.Discovery
{
    /// <summary>
    /// USBでの検索をおこなうクラスです。
    /// </summary>
    public static class DiscoverUsb
    {
        /// <summary>
        /// Timeout argument passed to every GetReadBackFromPrinter and GetReadBackFromPml call in
        /// this class, except the NotifyBrDevStatus query, which uses Constants.DinquireTimeout;
        /// Brlm03aCaller defines its unit.
        /// </summary>
        private const int DefaultTimeOut = 30;
        
        /// <summary>
        /// USBデバイスを検索する。
        /// </summary>
        /// <param name="usbLocation">仮想USBの場所情報</param>
        /// <param name="usbContact">仮想USBの連絡先情報</param>
        /// <returns>
        /// Item1　結果
        /// 0: SUCCESS
        /// 1: TIMEOUT
        /// Item2 検索結果
        /// </returns>
        public static async Task<Tuple<int, List<DeviceData>>> Discover(string usbLocation = "", string usbContact = "")
        {
            // Default result of status 0 and an empty list; both branches below replace it before
            // it is returned.
            var ret = new Tuple<int, List<DeviceData>>(0, new List<DeviceData>());
            await Task.Run(() =>
            {
                // The same switch as SearchUsbDevicesAsync decides the path, so both entry points
                // search the same way for a given setting.
                if (UsbSwitcher.GetForceDriver()) // ドライバ経由検索
                {
                    // USB接続の全てのプリンタを列挙
                    ret = SearchUsbDevices();
                }
                else
                {
                    // Filled by the callback that the driverless search invokes once per device it
                    // finds.
                    var devices = new List<DeviceData>();
                    // The call returns a Task; reading .Result below blocks this thread-pool
                    // thread until SearchUsb2 has finished and every callback has run, so the list
                    // is complete before it is wrapped.
                    var resultTuple = SearchUsbDevicesWoDriverAsync(deviceData => { devices.Add(deviceData); });
                    // The inner status is remapped: an inner Item1 of 0 gives 1, and any other
                    // value gives 0. The list collected by the callback is returned in both cases.
                    var result = resultTuple.Result.Item1 == 0 ? 1 : 0;
                    ret = new Tuple<int, List<DeviceData>>(result, devices);
                }

            }).ConfigureAwait(false);
            // Read only after the awaited task has completed, so the assignment made inside the
            // lambda is visible here.
            return ret;
        }

        /// <summary>
        /// USB接続されているデバイスを非同期で探します。
        /// </summary>
        /// <param name="callbackAction">検出されたらここに頼んでくだされば呼びますよ</param>
        /// <returns>成功したかどうかとその個数</returns>
        public static Task<(int, int)> SearchUsbDevicesAsync(Action<DeviceData> callbackAction)
        {
            // Devices are handed to callbackAction one at a time instead of being collected; the
            // returned tuple is (status, number of devices reported).
            if (UsbSwitcher.GetForceDriver())
            {
                // With the driver forced, installed Windows printers are queried through
                // GetUsbDevice.
                return SearchUsbDevicesWDriverAsync(callbackAction); // ドライバ経由検索
            }
            else
            {
                // Without the driver, DeviceSearcher performs the search.
                return SearchUsbDevicesWoDriverAsync(callbackAction);
            }
        }


        /// <summary>
        /// Driver-path search on a thread-pool task. Count() drives the lazy pipeline, so printers
        /// are opened and queried one after another, and each non-null DeviceData reaches the
        /// callback through Do before the next printer is handled.
        /// </summary>
        private static Task<(int, int)> SearchUsbDevicesWDriverAsync(Action<DeviceData> callbackAction)
        {
            return Task.Run(() =>
            {
                // Example: three installed printers where only one passes the USB and PJL checks
                // gives one callback and a result of (0, 1). A printer that fails any step turns
                // into null and is dropped by the Where.
                var count = new PrinterEnumerator().EnumInstalledPrinterNames()
                    .Select(p => GetUsbDevice(p)).Where(p => p != null)
                    .Do(callbackAction).Count();
                // In the shown code the status element is always 0; failures show only as a
                // smaller count.
                return (0, count);
            });
        }

        /// <summary>
        /// ドライバなしでUSB検索する。非同期処理にする理由はIpScannerに合わせるため
        /// </summary>
        /// <param name="callbackAction">検出されたらここにお願いしますよ</param>
        /// <returns>成功したかどうかとその個数</returns>
        public static Task<(int, int)> SearchUsbDevicesWoDriverAsync(Action<DeviceData> callbackAction)
        {
            // Task.Run with an async lambda unwraps the inner task, so the returned task completes
            // only after SearchUsb2 has completed, not when the lambda first yields.
            return Task.Run(async () =>
            {
                // Captured by the callback below and read after the await, so it holds the number
                // of devices SearchUsb2 reported.
                var deviceCount = 0;
                // A new searcher is created for every call; nothing is shared between searches.
                var deviceSearcher = new DeviceSearcher();
                await deviceSearcher.SearchUsb2(deviceData =>
                {
                    // The caller's callback runs before the count is raised, so a device counts
                    // only after the callback has returned normally.
                    callbackAction(deviceData);
                    deviceCount++;
                }).ConfigureAwait(false);
                // The status element is fixed at 0 here, just as in the driver path.
                return (0, deviceCount);
            });
        }



        /// <summary>
        /// USBデバイス情報を取得する
        /// </summary>
        /// <param name="printerName">プリンタ名</param>
        /// <param name="cancelToken">キャンセルトークン</param>
        /// <returns>USBデバイス情報</returns>
        private static DeviceData GetUsbDevice(string printerName, CancellationToken? cancelToken = null)
        {
            // Reads the spooler's PRINTER_INFO_2 for this name; if the read fails the printer is
            // skipped without opening a handle.
            var (result, info2) = Win32PrinterInfoGetter.GetPrinterInfo2(printerName);
            if (result == false) return null;

            // USB未サポートであれば終わる
            if (PjlUsbWrapper.IsUsbSupportedDevice(info2) == false) return null;

            // Opens the Brlm03a handle that every later query for this printer uses.
            var brlm03APrinterHandler = Brlm03aCaller.BrOpenLmPrinter(printerName);
            // A handle value of -1 means the open failed; nothing is open yet, so returning null
            // needs no cleanup.
            if (brlm03APrinterHandler == new IntPtr(-1)) return null;

            // GetDeviceInfo returns null when any required query fails; the status write and close
            // below still run on the handle.
            var deviceData = GetDeviceInfo(brlm03APrinterHandler, printerName);

            // 一旦ステータスをかえす。そうして初めてエラーカウントされる、らしい
            Brlm03aCaller.WriteToPrinter(printerName, brlm03APrinterHandler, PjlSendData.PjlStatus, out var doCancel);

            // Closes the handle once the status write is done, so it stays open through the whole
            // query chain and the status write.
            Brlm03aCaller.BrCloseLmPrinter(brlm03APrinterHandler);

            // Null means the printer was rejected at some step; the LINQ pipeline in
            // SearchUsbDevicesWDriverAsync filters it out.
            return deviceData;
        }

        /// <summary>
        /// USB接続されている全てのプリンタ情報を取得する
        /// </summary>
        /// <returns>成功したかどうかとデバイスのリスト</returns>
        private static Tuple<int, List<DeviceData>> SearchUsbDevices()
        {
            // Collects every accepted printer; the method never returns null, only an empty or
            // partly filled list.
            var devices = new List<DeviceData>();
            // A new enumerator is created per search, so the set of names reflects the printers
            // installed at the time of the call.
            var pe = new PrinterEnumerator();

            // Same per-printer steps as GetUsbDevice, written inline so the results can be
            // gathered into a list instead of streamed.
            foreach (var printerName in pe.EnumInstalledPrinterNames())
            {
                // A failed PRINTER_INFO_2 read moves on to the next name; one bad printer does not
                // end the loop.
                var (result, info2) = Win32PrinterInfoGetter.GetPrinterInfo2(printerName);
                if (!result)
                {
                    continue;
                }

                // USB未サポートであれば終わる
                if (!PjlUsbWrapper.IsUsbSupportedDevice(info2))
                {
                    continue;
                }

                // One handle per printer, closed at the end of this iteration.
                var brlm03APrinterHandler = Brlm03aCaller.BrOpenLmPrinter(printerName);
                // The -1 sentinel marks a failed open; the loop continues without calling close.
                if (brlm03APrinterHandler == new IntPtr(-1))
                {
                    continue;
                }

                // GetDeviceInfo runs the full PJL/PML query chain; a null result leaves the list
                // unchanged, but the status write and close still happen.
                var deviceData = GetDeviceInfo(brlm03APrinterHandler, printerName);
                if (deviceData != null)
                {
                    devices.Add(deviceData);
                }

                // 一旦ステータスをかえす。そうして初めてエラーカウントされる、らしい
                Brlm03aCaller.WriteToPrinter(printerName, brlm03APrinterHandler, PjlSendData.PjlStatus, out var doCancel);

                Brlm03aCaller.BrCloseLmPrinter(brlm03APrinterHandler);
            }

            // Status is always 0 on this path, so callers see failures only as missing entries.
            return new Tuple<int, List<DeviceData>>(0, devices);
        }

        /// <summary>
        /// デバイスデータの取得
        /// 取得すると行ったらDeviceDataのLastUpdateDateを必ず更新するようにすること
        /// </summary>
        /// <param name="brlm03APrinterHandler">プリンタ接続状態</param>
        /// <param name="printerName">プリンタ名</param>
        /// <returns>デバイスデータ</returns>
        public static DeviceData GetDeviceInfo(IntPtr brlm03APrinterHandler, string printerName)
        {
            // ModelNameをチェックしないとデバイスが取得できないかのチェック
            var (modelNameResult, modelName) = PjlUsbWrapper.GetModelName(brlm03APrinterHandler);
            // Model name is read first. If this fails, the handle is closed inside this method and
            // no further query is sent.
            if (!modelNameResult)
            {
                Brlm03aCaller.BrCloseLmPrinter(brlm03APrinterHandler);
                return null;
            }

            // dinquire serial numberを取得する
            Brlm03aCaller.GetReadBackFromPrinter(printerName, brlm03APrinterHandler, PjlSendData.PjlSerialNumPrn, out var readBackData, out var readBackResult, DefaultTimeOut);
            // Both a non-success result and a missing payload reject the printer, because the
            // serial number is needed for the LightSolution check further down.
            if (readBackResult != Brlm03aCaller.Success || readBackData == null)
            {
                Brlm03aCaller.BrCloseLmPrinter(brlm03APrinterHandler);
                return null;
            }

            // シリアル番号を取得する
            var serialNumber = PjlUtil.AnalysisDinquire(System.Text.Encoding.UTF8.GetString(readBackData));

            // デバイス情報分析用

            // モデルタイプ
            var modelType = GetModelType(printerName, brlm03APrinterHandler, out var resultModelInfo2);
            // GetDeviceInfo does not check resultModelInfo2, so a failed model-info query
            // continues with the Mfc default from GetModelType. For ML models only, an empty or
            // missing MeterRead response rejects the device.
            if (modelType == ModelType.ML)
            {
                // This MeterRead data only gates ML models; GetBrInfoMaintenance sends MeterRead
                // again to build the maintenance strings.
                var meterReadData = GetMeterReadPjl(printerName, brlm03APrinterHandler, out var result2);
                if (meterReadData == null || !meterReadData.Any())
                {
                    return null;
                }
            }

            // USB ProductId
            var resultUsbProductId = false;
            // Each remaining step follows the same rule: its out flag reports whether the readback
            // succeeded, and false rejects the device. From this point the handle is left open for
            // the caller to close.
            var productId = GetProductId(printerName, brlm03APrinterHandler, out resultUsbProductId);
            if (!resultUsbProductId)
            {
                return null;
            }

            // U Statusをとっておく
            var resultUStatus = false;
            // The status code must be read before GetUStatusColor, which falls back on it to
            // estimate a color when neither the PML query nor the NotifyBrDevStatus query gives a
            // full answer.
            var uStatus = GetUStatusCode(printerName, brlm03APrinterHandler, out resultUStatus);
            if (!resultUStatus)
            {
                return null;
            }

            // U Status Color
            var resultUStatusColor = false;
            // Returns a tuple of status color, panel character set and panel text; all three end
            // up in DeviceData.
            var uStatusColorTuple = GetUStatusColor(printerName, brlm03APrinterHandler, uStatus, out resultUStatusColor);
            if (!resultUStatusColor)
            {
                return null;
            }

            // メンテナンス情報を取得する
            var resultMaintenanceInfo = false;
            // Returns two hex strings. The second is empty if MeterRead had no BRINFOMAINTENANCE2
            // key.
            var brInfoMaintenance = GetBrInfoMaintenance(printerName, brlm03APrinterHandler, out resultMaintenanceInfo);
            if (!resultMaintenanceInfo)
            {
                return null;
            }

            // Item1 feeds the toner life values and StatusString; Item2 feeds the cartridge and
            // sub-tank values, read by index from the second counter.
            var (brInfoMaintenanceHexString1, brInfoMaintenanceHexString2) = brInfoMaintenance;

            // メンテナンス情報1から各寿命値を取得する
            var logLikeInfoCounter = LogMibParser.ConvLikeInfoCounter(brInfoMaintenanceHexString1);
            var logLikeInfoCounter2 = LogMibParser.ConvLikeInfoCounter(brInfoMaintenanceHexString2);
            // Deconstructed in K, C, M, Y order and assigned to the matching TonerInkLife
            // properties; on a mono printer only K carries a life value.
            var (tonerK, tonerC, tonerM, tonerY) = LogMibParser.GetTonerInkLife(logLikeInfoCounter);

            // 暗号化通信サポート確認
            var cryptPjlSupport = GetCryptPjlSupport(printerName, brlm03APrinterHandler, out var resultCryptPjlSupport);
            if (!resultCryptPjlSupport)
            {
                return null;
            }

            // LSサポート判定(型式名名の取得が必要。Serial Numberの取得成功が前提)
            var lightSolutionSupport = GetLsActivationEnable(printerName, brlm03APrinterHandler, out var resultLightSolution)
                 && serialNumber != SearchLsDevice.DefaultSerialNumber;
            // Only a failed activation query rejects the device; a default serial number just
            // makes lightSolutionSupport false.
            if (!resultLightSolution)
            {
                return null;
            }

            // ファームウエアバージョン
            var (mainFirmwareVersion, subFirmwareVersion) = GetFirmware(printerName, brlm03APrinterHandler, out var resultFirmware);
            if (!resultFirmware)
            {
                return null;
            }

            // 全印刷ページ数
            var totalPageCount = GetTotalPageCount(printerName, brlm03APrinterHandler, out var resultTotalPageCount);
            if (!resultTotalPageCount)
            {
                return null;
            }

            // カラー印刷ページ数
            var colorPageCount = GetColorPageCount(printerName, brlm03APrinterHandler, out var resultColorPageCount);
            if (!resultColorPageCount)
            {
                return null;
            }

            // モノクロ印刷ページ数
            var monochromePageCount = GetMonoPageCount(printerName, brlm03APrinterHandler, out var resultMonochromePageCount);
            if (!resultMonochromePageCount)
            {
                return null;
            }

            // Operation Panel Emulation for OpenAPI
            var solutionSwitchHexString = GetSolutionSwitchHexString(printerName, brlm03APrinterHandler, out var resultSolutionSwitchHexString);
            if (!resultSolutionSwitchHexString)
            {
                return null;
            }

            // Custom UI サポート確認 「CustomUiSupport」が「true」の場合は、
            // 「CustomUiLockState」を取得して、バージョンとロック状態を取得する
            var customUiSupport = GetCustomUiActivation(printerName, brlm03APrinterHandler, out bool resultCustomUi);
            // resultCustomUi is reused for the next two queries, so each check below tests the
            // most recent Custom UI query.
            if (!resultCustomUi)
            {
                return null;
            }

            // When Custom UI is unsupported, no lock-state query is sent, the value is null, and
            // resultCustomUi keeps its true from the activation check, so the next test passes.
            var customUiLockState = customUiSupport ?
                GetCustomUiLockState(printerName, brlm03APrinterHandler, out resultCustomUi) : default(int?);
            if (!resultCustomUi)
            {
                return null;
            }

            // Custom UI 機能のバージョンを確認する
            var customUiVersion = customUiSupport ?
                GetCustomUiVersion(printerName, brlm03APrinterHandler, out resultCustomUi) : string.Empty;
            if (!resultCustomUi)
            {
                return null;
            }

            // Schema version is queried whether or not Custom UI is supported, so a device that
            // cannot answer this PML query is rejected in either case.
            var schemaVersion = GetSchemaVersion(printerName, brlm03APrinterHandler, out bool resultSchemaVersion);
            if (!resultSchemaVersion)
            {
                return null;
            }

            // BR-Infoサプライ
            var brInfoSupplyType = GetInfoSupply(printerName, brlm03APrinterHandler, out bool resultBrInfoSupplyType);
            if (!resultBrInfoSupplyType)
            {
                return null;
            }

            // DeviceDataにデータを格納する
            var deviceData = new DeviceData()
            {
                ModelName = modelName,
                Serial = serialNumber,
                DeviceMaker = DeviceMaker.Brother,
                ModelType = modelType,
                MacAddress = string.Empty,
                Location = string.Empty,
                Contact = string.Empty,
                UstatusCode = uStatus,
                VendorId = "1273",
                ProductId = productId,
                DeviceStatusColor = uStatusColorTuple.Item1,
                CharsetRfc = uStatusColorTuple.Item2,
                PanelString = uStatusColorTuple.Item3,
                StatusString = Err2Str.GetStatusString(uStatus, MessageConstants.LanguageId.Japanese, modelType, brInfoMaintenanceHexString1),
                BrInfoMaintenanceHexString = brInfoMaintenanceHexString1, // BRInfoMaintenance値16進数文字列（原本）
                BrInfoMaintenance2HexString = brInfoMaintenanceHexString2, // BRInfoMaintenance2値16進数文字列（原本）
                TonerInkLifeC = tonerC,
                TonerInkLifeM = tonerM,
                TonerInkLifeY = tonerY,
                TonerInkLifeK = tonerK, // Mono専用プリンタではこの項目立ての_Kだけに寿命値が取れる
                CartridgeLifeC = LogMibParser.GetIndexValue(logLikeInfoCounter2, 166),
                CartridgeLifeM = LogMibParser.GetIndexValue(logLikeInfoCounter2, 167),
                CartridgeLifeY = LogMibParser.GetIndexValue(logLikeInfoCounter2, 168),
                CartridgeLifeK = LogMibParser.GetIndexValue(logLikeInfoCounter2, 165),
                SubTankLifeC = LogMibParser.GetIndexValue(logLikeInfoCounter2, 170),
                SubTankLifeM = LogMibParser.GetIndexValue(logLikeInfoCounter2, 171),
                SubTankLifeY = LogMibParser.GetIndexValue(logLikeInfoCounter2, 172),
                SubTankLifeK = LogMibParser.GetIndexValue(logLikeInfoCounter2, 169),
                BrInfoSupplyType = brInfoSupplyType,
                LightSolutionSupport = lightSolutionSupport,
                MainFirmwareVersion = mainFirmwareVersion,
                SubFirmwareVersion = subFirmwareVersion,
                TotalPageCount = totalPageCount,
                ColorPageCount = colorPageCount,
                MonochromePageCount = monochromePageCount,
                CryptPjlSupport = cryptPjlSupport,
                // OpenAPI-Panel Emulation機能
                SolutionSwitchHexString = solutionSwitchHexString,
                SchemaVersion = schemaVersion,
                // Custom UIサポート情報
                CustomUiSupport = customUiSupport,
                CustomUiLockState = customUiLockState,
                CustomUiVersion = customUiVersion,
                // ここから先LANデバイス情報用のためデフォルト値で保持
                ApipaFlag = null,
                BootMethod = (BootMethod)(-1),
                SubnetMask = null,
                Gateway = null,
                BrEwsRegularPortEnable = null,
                BrEwsSslPortEnable = null,
                PsPortHttpExtensions = null,
                ConnectionType = ConnectionType.Usb,
                CommunicationType = CommunicationType.Usb,
                Connected = true,
                AddDeviceDate = DateTime.Now,
                InitialDiscoveryDate = DateTime.Now,
                LastUpdateDate = DateTime.Now
            };

            // By this point deviceData has been built with USB connection settings, the current
            // time for the add, first-seen and last-update dates, and default values for LAN-only
            // fields. The cartridge query below can only add supply numbers and never rejects the
            // device.
            var (resultGetCartridgeTypeWithPml, cartridgeTypeDic) = GetCartridgeTypeWithPml(printerName, brlm03APrinterHandler);

            // When any of the eight OIDs is missing, the supply-number properties are left at
            // whatever defaults DeviceData has.
            if (resultGetCartridgeTypeWithPml)
            {
                // Japan Scanner準拠でプロパティをセットしていく
                if (modelType == ModelType.ML || modelType == ModelType.Mfc)
                {
                    // The dictionary is keyed by the color ID that the printer reported, cast to
                    // CartridgeColor, so a slot whose ID does not match this color is simply
                    // absent.
                    if (cartridgeTypeDic.TryGetValue(CartridgeColor.Cyan, out var cartridgeNumberC))
                    {
                        // Trailing NUL characters are removed, then the comma-separated list is
                        // joined with slashes: "AB1,AB2\0\0" becomes "AB1/AB2".
                        deviceData.SupplyCartridgeNumberC = string.Join("/", cartridgeNumberC.TrimEnd('\0').Split(','));
                    }

                    if (cartridgeTypeDic.TryGetValue(CartridgeColor.Magenta, out var cartridgeNumberM))
                    {
                        deviceData.SupplyCartridgeNumberM = string.Join("/", cartridgeNumberM.TrimEnd('\0').Split(','));
                    }

                    if (cartridgeTypeDic.TryGetValue(CartridgeColor.Yellow, out var cartridgeNumberY))
                    {
                        deviceData.SupplyCartridgeNumberY = string.Join("/", cartridgeNumberY.TrimEnd('\0').Split(','));
                    }

                    if (cartridgeTypeDic.TryGetValue(CartridgeColor.Black, out var cartridgeNumberK))
                    {
                        deviceData.SupplyCartridgeNumberK = string.Join("/", cartridgeNumberK.TrimEnd('\0').Split(','));
                    }
                }
            }

            // Logged only for accepted devices, after every required query has succeeded.
            Logger.Inform(LogCategory.DiscoverUsb, $"Found USB Device(ModelName:{modelName}, " +
                $"SerialNumber:{serialNumber})");

            // The handle is not closed here; GetUsbDevice and SearchUsbDevices close it after
            // writing the status command.
            return deviceData;
        }

        /// <summary>
        /// 給紙パターンの取得
        /// </summary>
        /// <param name="driverName">使用しているプリンタドライバ名</param>
        /// <param name="hPrinter">プリンタハンドラ</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>BRInfoSupply値を10進数変換したもの</returns>
        private static int GetInfoSupply(string driverName, IntPtr hPrinter, out bool result)
        {
            // PJL command bytes come from the SupplyType entry of PjlIdContents.
            var pjlBytes = Contents.PjlIdContents.GetPjlCommandBytes(PjlIdContents.PjlId.SupplyType);
            // The reply is decoded as ASCII here, unlike the UTF-8 decoding used by the other
            // readbacks.
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, pjlBytes, out var readBackBytes, out var readbackResult, DefaultTimeOut);
            // The flag shows only whether the transport succeeded; a reply that fails int.TryParse
            // still gives true with a value of 0.
            result = readbackResult == Brlm03aCaller.Success;

            // Example: a reply whose dinquire value is "3" returns 3, while a value of "N/A"
            // returns 0 with result true.
            if (readbackResult == Brlm03aCaller.Success && readBackBytes != null &&
               int.TryParse(PjlUtil.AnalysisDinquire(System.Text.Encoding.ASCII.GetString(readBackBytes)), out int supplyType))
            {
                return supplyType;
            }

            // 0 serves both for failure and for a value that could not be parsed.
            return 0;
        }

        /// <summary>
        /// BrInfoMaintenanceを取得する
        /// - 基本はMeterRead-PJLコマンドより取得
        /// - メータリード非対応機種(SNMPのみ対応機種)においては、BrMaintenanceInfo-PJLコマンドから取得
        /// </summary>
        /// <param name="printerName">プリンタ名</param>
        /// <param name="brlm03APrinterHandler">プリンターハンドラ</param>
        /// <param name="result">true:成功 / false:PJLコマンドの取得失敗</param>
        /// <returns>取得したBrInfoMaintenanceとBrInfoMaintenance2</returns>
        private static Tuple<string, string> GetBrInfoMaintenance(string printerName,
            IntPtr brlm03APrinterHandler,
            out bool result)
        {
            // The out flag is first set by MeterRead; in the fallback branch it is overwritten by
            // GetBrMaintenanceInfo's result.
            var dictionary = GetMeterReadPjl(printerName, brlm03APrinterHandler, out result);

            // A null dictionary means MeterRead failed or returned nothing, and the dedicated
            // BrInfoMaintenance PJL command is tried instead. A dictionary that is present but
            // empty does not fall back.
            if (dictionary == null)
            {
                // SNMPのみ対応機種はメータリード機能に対応していないため、MFC系のメソッドからメンテナンス情報を取得する
                return GetBrMaintenanceInfo(printerName, brlm03APrinterHandler, out result);
            }
            else
            {
                // Missing keys give empty strings, so the caller gets an empty hex string with
                // result still true.
                var hexBrMaintenance = string.Empty;
                var hexBrMaintenance2 = string.Empty;

                // The keys must match exactly in upper case; ContainsKey is checked first so a
                // missing key cannot throw.
                if (dictionary.ContainsKey("BRINFOMAINTENANCE"))
                {
                    // The raw MeterRead value is reformatted into the hex-string form that
                    // LogMibParser.ConvLikeInfoCounter reads.
                    hexBrMaintenance = PjlUtil.ToHexStringFormat(dictionary["BRINFOMAINTENANCE"]);
                }

                if (dictionary.ContainsKey("BRINFOMAINTENANCE2"))
                {
                    // The second maintenance block holds the values that the cartridge and
                    // sub-tank index lookups in GetDeviceInfo read.
                    hexBrMaintenance2 = PjlUtil.ToHexStringFormat(dictionary["BRINFOMAINTENANCE2"]);
                }

                // Item1 and Item2 are passed on unchanged as BrInfoMaintenanceHexString and
                // BrInfoMaintenance2HexString.
                return new Tuple<string, string>(hexBrMaintenance, hexBrMaintenance2);
            }
        }

        /// <summary>
        /// MeterRead-PJLコマンドを発行する
        /// </summary>
        /// <param name="driverName">プリンタドライバ名</param>
        /// <param name="hPrinter">プリンタハンドラ</param>
        /// <param name="result">true:取得成功 / false:PJLコマンドの取得失敗</param>
        /// <returns>取得結果</returns>
        private static Dictionary<string, string> GetMeterReadPjl(string driverName, IntPtr hPrinter, out bool result)
        {
            // MeterRead発行
            var pjlBytes = Contents.PjlIdContents.GetPjlCommandBytes(PjlIdContents.PjlId.MeterRead);
            // Sends the MeterRead PJL command and waits up to DefaultTimeOut for the readback.
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, pjlBytes, out var readBackData, out var retVal,
                DefaultTimeOut);

            // result and the return value can differ: a successful transport with a null payload
            // gives result true and a null dictionary.
            result = retVal == Brlm03aCaller.Success;
            if (retVal == Brlm03aCaller.Success && readBackData != null)
            {
                // The raw bytes are parsed straight into key/value pairs such as
                // BRINFOMAINTENANCE.
                return PjlUtil.ConvertDictionary(readBackData);
            }

            // Null, rather than an empty dictionary, tells the callers that no MeterRead data came
            // back.
            return null;
        }

        /// <summary>
        /// デバイスのモデルタイプを取得する
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:PJLコマンドの取得失敗</param>
        /// <returns>モデルタイプ。失敗したらMFCとする</returns>
        private static ModelType GetModelType(string driverName, IntPtr hPrinter, out bool result)
        {
            // Mfc is the fallback for any failed or empty readback; GetDeviceInfo uses whatever
            // this returns.
            var modelType = ModelType.Mfc;
            // Sends the fixed model-info PJL command instead of a PjlIdContents entry.
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, Contents.PjlSendData.PjlModelInfo,
                out var readBackData, out var readbackResult, DefaultTimeOut);

            // The flag is set from the transport result alone, before the payload is looked at.
            result = readbackResult == Brlm03aCaller.Success;
            if (readbackResult == Brlm03aCaller.Success && readBackData != null)
            {
                // PjlUtil.GetModelType decides the type from the raw reply bytes.
                modelType = PjlUtil.GetModelType(readBackData);
            }

            // Either the parsed type or the Mfc default; the caller cannot tell which from this
            // value alone.
            return modelType;
        }

        /// <summary>
        /// USBのProductIDを取得する
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>USB製品ID</returns>
        private static string GetProductId(string driverName, IntPtr hPrinter, out bool result)
        {
            // The product ID is read with a PJL dinquire and kept as the parsed string; no numeric
            // conversion is done.
            var pjlBytes = Contents.PjlIdContents.GetPjlCommandBytes(PjlIdContents.PjlId.UsbProductId);
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, pjlBytes, out var readBackBytes, out var readbackResult, DefaultTimeOut);

            // Only the transport result decides success, so an empty parsed ID still counts as
            // success.
            result = readbackResult == Brlm03aCaller.Success;
            if (readbackResult == Brlm03aCaller.Success && readBackBytes != null)
            {
                // Becomes DeviceData.ProductId without any change.
                return PjlUtil.AnalysisDinquire(System.Text.Encoding.UTF8.GetString(readBackBytes));
            }

            // Empty string is returned when the readback failed, together with result false.
            return string.Empty;
        }

        /// <summary>
        /// メンテナンス情報を取得する
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>ステータスコード(16進数表記) / エラーの時はString.Empty</returns>
        private static Tuple<string, string> GetBrMaintenanceInfo(string driverName, IntPtr hPrinter, out bool result)
        {
            // Fallback for printers without MeterRead: sends the dedicated BrInfoMaintenance PJL
            // command.
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, PjlSendData.PjlBrInfoMaintenance, out var readBackBytes, out var readbackResult, DefaultTimeOut);
            // result follows the transport result alone.
            result = readbackResult == Brlm03aCaller.Success;

            // Returns null either when the transport failed or when no payload came back.
            if (readbackResult != Brlm03aCaller.Success || readBackBytes == null)
            {
                return null;
            }

            // PjlUtil.AnalysisBrMaintenanceInfo splits the reply text into the two maintenance hex
            // strings.
            return PjlUtil.AnalysisBrMaintenanceInfo(System.Text.Encoding.UTF8.GetString(readBackBytes));
        }

        /// <summary>
        /// ステータスコードを取得する
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>ステータスコード(16進数表記) / エラーの時はString.Empty</returns>
        private static string GetUStatusCode(string driverName, IntPtr hPrinter, out bool result)
        {
            // The same status PJL command is later written to the printer by GetUsbDevice and
            // SearchUsbDevices after GetDeviceInfo returns.
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, PjlSendData.PjlStatus, out var readBackBytes, out var retVal, DefaultTimeOut);

            // Transport success alone sets the flag.
            result = retVal == Brlm03aCaller.Success;

            // Payload and result are both checked before the reply is parsed.
            if (readBackBytes != null && retVal == Brlm03aCaller.Success)
            {
                // The status code string is what GetUStatusColor and Err2Str.GetStatusString use
                // to estimate the color and build the status text.
                return PjlUtil.AnalysisStatus(System.Text.Encoding.UTF8.GetString(readBackBytes));
            }

            // Empty string on failure; GetUStatusColor treats an empty code as Yellow.
            return string.Empty;
        }

        /// <summary>
        /// Gets status color, panel charset and panel text. It tries the PJL+PML query first and
        /// falls back to the NotifyBrDevStatus PJL command. result reflects whichever query ran
        /// last, so a failed PML attempt followed by a successful PJL reply gives true.
        /// </summary>
        private static Tuple<DeviceStatusColor, CharsetRfc3808, string> GetUStatusColor(string driverName, IntPtr hPrinter, string uStatus, out bool result)
        {
            // PJL&PML混合コマンドで取得してみる
            var (resultGetUStatusColorWithPml, ret) = GetUStatusColorWithPml(driverName, hPrinter);
            // Set now so a PML success returns with true; overwritten below if the PJL fallback
            // runs.
            result = resultGetUStatusColorWithPml;
            if (resultGetUStatusColorWithPml)
            {
                // PML success skips the PJL command completely.
                return ret;
            }

            // NotifyBrDevStatus-PJLを送信する  UstatusからPanelStringは取れないので(UstatusCode 1001が取れてもPanelStringが"XXXXXXXXXXXXXXXX"になるため)やっぱり送ってみる
            // Notify専用コマンドを用いることで通常タイムアウトより高速で失敗できる、ということ
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, PjlSendData.PjlNotifyBrDevStatus, out var readBackBytes, out var retVal, Constants.DinquireTimeout);
            // Replaces the failed PML flag with the PJL transport result.
            result = retVal == Brlm03aCaller.Success;

            // Payload and result are both checked before the reply is parsed.
            if (readBackBytes != null && retVal == Brlm03aCaller.Success)
            {
                // Parses the NotifyBrDevStatus reply into key/value pairs; all three keys below
                // must be present to use it.
                var dictionary = PjlUtil.ConvertDictionary(readBackBytes);
                // The key is spelled "CHARASET" in this check and must be matched exactly as
                // written.
                if (dictionary.ContainsKey("DEVICESTATUS") && dictionary.ContainsKey("CHARASET") && dictionary.ContainsKey("DISPLAY"))
                {
                    // The raw device-status text is mapped to a color by
                    // DeviceDataUtil.GetErrorStatusBro.
                    var uStatusColor = dictionary["DEVICESTATUS"];

                    var charSet = dictionary["CHARASET"];
                    // Enum.Parse needs the text to match a CharsetRfc3808 member name or a number,
                    // and throws otherwise.
                    var charSetCondition = (CharsetRfc3808)Enum.Parse(typeof(CharsetRfc3808), charSet);

                    // DISPLAY:ABCDE... というようになっているので"DISPLAY="までカットする
                    var panelString = dictionary["DISPLAY"];
                    // Hex of the whole reply, with dashes removed, passed with the panel text so
                    // the charset conversion can work from the raw bytes.
                    var panelStringHex = BitConverter.ToString(readBackBytes).Replace("-", string.Empty);
                    var convStatusString = MibUtil.ConvLocalizationCharsetString(panelString, panelStringHex, charSetCondition);
                    // The converted text is split on PjlUtil.DelimiterChars. The first token
                    // containing DISPLAY= is then split on Constants.EqualChar.
                    var splitByDisplaySetting = convStatusString.Split(PjlUtil.DelimiterChars).FirstOrDefault(x => x.IndexOf("DISPLAY=", StringComparison.Ordinal) >= 0)?.Split(Constants.EqualChar);
                    // Only a name=value pair of exactly two parts is used: DISPLAY="READY" gives
                    // READY. Panel text that itself contains '=' keeps the unconverted dictionary
                    // value.
                    if (splitByDisplaySetting != null && splitByDisplaySetting.Length == 2)
                    {
                        // Quote characters are removed from the panel text.
                        panelString = splitByDisplaySetting[1].Replace(Constants.Quote, string.Empty);
                    }

                    // Charset comes from the reply and color from GetErrorStatusBro.
                    return new Tuple<DeviceStatusColor, CharsetRfc3808, string>(DeviceDataUtil.GetErrorStatusBro(uStatusColor), charSetCondition, panelString);
                }
                else
                {
                    // Reply without all three keys: color is estimated from the status code, or
                    // Yellow if the code is empty, with charset US and empty panel text. result
                    // stays true here.
                    return new Tuple<DeviceStatusColor, CharsetRfc3808, string>(uStatus != string.Empty ? DeviceDataUtil.GetDeviceStatusColorByStatusCode(uStatus) : DeviceStatusColor.Yellow, CharsetRfc3808.US, string.Empty);
                }
            }
            else
            {
                // 失敗したときはUStatusから推定
                return new Tuple<DeviceStatusColor, CharsetRfc3808, string>(uStatus != string.Empty ? DeviceDataUtil.GetDeviceStatusColorByStatusCode(uStatus) : DeviceStatusColor.Yellow, CharsetRfc3808.US, string.Empty);
            }
        }

        /// <summary>
        /// UStatusColorを取得する  Pjl - Pmlでの拡張版
        /// UCodeに対応しているのでローカライズされたエラーステータスがちゃんと拾える
        /// </summary>
        /// <param name="driverName">使用しているプリンタドライバ名</param>
        /// <param name="hPrinter">プリンタハンドラ</param>
        /// <returns>成功したかどうかとUStatusColorの取得結果</returns>
        private static (bool, Tuple<DeviceStatusColor, CharsetRfc3808, string>) GetUStatusColorWithPml(string driverName, IntPtr hPrinter)
        {
            // Three OIDs are queried together in one PML request: status color, character code
            // condition and panel string.
            var uStatusColorOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.UstatusColor);
            var characterCodeConditionOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.CharacterCodeCondition);
            var panelStringOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.PanelString);
            var oidList = new List<string>() { uStatusColorOid, characterCodeConditionOid, panelStringOid };
            // GetPmlResults gives an empty dictionary on any transport failure, so the All check
            // below also covers that case.
            var results = GetPmlResults(oidList, driverName, hPrinter);
            // いずれかのOIDが取得できなかったら SNMPはまだその必要がなさそうなので従来どおりPJLのみで、かつUstatusだけでステータスを推定するのがよさそうな感触
            if (!oidList.All(oid => results.ContainsKey(oid)))
            {
                // Any missing OID returns false, and the caller switches to the PJL fallback.
                return (false, null);
            }

            // キャラセットを取得するOIDを日本語だと文字列で返してきたので数値配列の文字OIDを取得する
            var asciiCode = PjlUtil.ConvertAsciiStringData(results, characterCodeConditionOid);
            // The charset-pattern OID is built by adding "." and the reported character-code value
            // to the CharacterCodeConditionAvailable base OID, so it depends on the first reply.
            var charsetOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.CharacterCodeConditionAvailable) + "." + asciiCode;

            // キャラセットパターンを取得
            oidList = new List<string>() { charsetOid };
            // Second round trip, sent only after the first has succeeded.
            var charsetResults = GetPmlResults(oidList, driverName, hPrinter);
            // A missing charset-pattern reply also sends the caller to the PJL fallback.
            if (!oidList.All(oid => charsetResults.ContainsKey(oid)))
            {
                return (false, null);
            }

            // BrIndicationInformationよりステータスカラーを取得
            var uStatusColor = PjlUtil.ConvertAsciiStringData(results, uStatusColorOid);
            // Color is mapped with the Brother rules from the status value; the two empty strings
            // fill the remaining arguments.
            var status = DeviceDataUtil.GetDeviceStatusColor(DeviceMaker.Brother, uStatusColor, string.Empty, string.Empty);

            // キャラセットを取得
            var charset = MibUtil.GetCharCode(PjlUtil.ConvertAsciiStringData(charsetResults, charsetOid));

            // 文字列を取得
            var panelStringHex = results[panelStringOid];
            // The raw value serves as the hex input and its ASCII conversion as the text, so the
            // charset converter gets both forms.
            var panelString = MibUtil.ConvLocalizationCharsetString(PjlUtil.ConvertAsciiStringData(results, panelStringOid), panelStringHex, charset);

            // true only after both PML rounds have succeeded.
            return (true, new Tuple<DeviceStatusColor, CharsetRfc3808, string>(status, charset, panelString));
        }

        /// <summary>
        /// Sends one PML request for all OIDs in the list and returns OID-to-string pairs. Any
        /// failure gives an empty dictionary, which callers detect with ContainsKey.
        /// </summary>
        private static Dictionary<string, string> GetPmlResults(List<string> oidList, string driverName, IntPtr hPrinter)
        {
            var pmlWrapper = new PmlWrapper();
            // The OID strings are encoded into the PML request format by PmlWrapper.
            var values = pmlWrapper.ConvertOidsForPml(oidList);

            // The call's return value and a non-empty response are both required;
            // responseErrorCount is not checked here.
            if (Brlm03aCaller.GetReadBackFromPml(driverName, hPrinter, values, oidList.Count, out var responseValues, out var responseErrorCount, DefaultTimeOut)
                && responseValues != null && responseValues.Length != 0)
            {
                // 戻りは戻りで辞書型にすると。。。
                return pmlWrapper.AnalyzeDataForPml(responseValues).ToDictionary(x => x.Key, x => Convert.ToString(x.Value, CultureInfo.InvariantCulture));
            }

            // A fresh empty dictionary is returned, so callers never receive null from this
            // helper.
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// カートリッジTYPE番号を取得する
        /// </summary>
        /// <param name="driverName">使用しているプリンタドライバ名</param>
        /// <param name="hPrinter">プリンタハンドラ</param>
        private static (bool result, Dictionary<CartridgeColor, string>) GetCartridgeTypeWithPml(string driverName, IntPtr hPrinter)
        {
            //OID取得
            var SupplyInfCyanColorOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.SupplyInfCyanColor);    //型式ID(C)
            // Each color has two OIDs: a color-ID value that becomes the dictionary key, and a
            // cartridge-number value that becomes the entry's value.
            var SupplyInfYellowColorOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.SupplyInfYellowColor);  //型式ID(Y)
            var SupplyInfMagentaColorOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.SupplyInfMagentaColor);   //型式ID(M)
            var SupplyInfBlackColorOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.SupplyInfBlackColor);    //型式ID(K)
            var SupplyInfCapacityCyanOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.SupplyInfCapacityCyan);     //型番
            var SupplyInfCapacityYellowOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.SupplyInfCapacityYellow); //型番
            var SupplyInfCapacityMagentaOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.SupplyInfCapacityMagenta);  //型番
            var SupplyInfCapacityBlackOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.SupplyInfCapacityBlack);   //型番
            var oidList = new List<string>() {  SupplyInfCyanColorOid, SupplyInfYellowColorOid, SupplyInfMagentaColorOid, SupplyInfBlackColorOid,
                                                SupplyInfCapacityCyanOid, SupplyInfCapacityYellowOid, SupplyInfCapacityMagentaOid, SupplyInfCapacityBlackOid};
            // All eight OIDs go in one PML request.
            var results = GetPmlResults(oidList, driverName, hPrinter);
            // Any missing OID means no entries at all; partial results are discarded.
            if (!oidList.All(oid => results.ContainsKey(oid)))
            {
                // 失敗したらデフォルト値
                return (false, new Dictionary<CartridgeColor, string>());
            }

            // 各値取得
            var cartridgeTypeDic = new Dictionary<CartridgeColor, string>();

            /*---[型式ID(C)]---*/
            var SupplyInfCapacityCyanStr = PjlUtil.ConvertAsciiStringData(results, SupplyInfCyanColorOid);
            // SupplyInfCapacityCyanStr holds the value read from the cyan color-ID OID; only a
            // non-empty integer adds an entry.
            if (!string.IsNullOrEmpty(SupplyInfCapacityCyanStr) && int.TryParse(SupplyInfCapacityCyanStr, out var ColorKeyC))
            {
                /*---[型番(C)]---*/
                var CartridgeTypeNumC = PjlUtil.ConvertAsciiStringData(results, SupplyInfCapacityCyanOid);
                // The key is the reported integer cast to CartridgeColor without a range check. If
                // two slots report the same ID, Dictionary.Add throws.
                cartridgeTypeDic.Add((CartridgeColor)ColorKeyC, CartridgeTypeNumC ?? string.Empty);
            }

            /*---[型式ID(Y)]---*/
            var SupplyInfCapacityYellowStr = PjlUtil.ConvertAsciiStringData(results, SupplyInfYellowColorOid);
            // Same steps for the yellow slot: the color-ID string must be non-empty and numeric.
            if (!string.IsNullOrEmpty(SupplyInfCapacityYellowStr) && int.TryParse(SupplyInfCapacityYellowStr, out var ColorKeyY))
            {
                /*---[型番(Y)]---*/
                var CartridgeTypeNumY = PjlUtil.ConvertAsciiStringData(results, SupplyInfCapacityYellowOid);
                // A null cartridge number is stored as an empty string; GetDeviceInfo then sets
                // the property to an empty string.
                cartridgeTypeDic.Add((CartridgeColor)ColorKeyY, CartridgeTypeNumY ?? string.Empty);

            }

            /*---[型式ID(M)]---*/
            var SupplyInfCapacityMagentaStr = PjlUtil.ConvertAsciiStringData(results, SupplyInfMagentaColorOid);
            // Same steps for the magenta slot.
            if (!string.IsNullOrEmpty(SupplyInfCapacityMagentaStr) && int.TryParse(SupplyInfCapacityMagentaStr, out var ColorKeyM))
            {
                /*---[型番(M)]---*/
                var CartridgeTypeNumM = PjlUtil.ConvertAsciiStringData(results, SupplyInfCapacityMagentaOid);
                // Entries are keyed by reported ID, so the slot order here does not decide which
                // color property gets which number.
                cartridgeTypeDic.Add((CartridgeColor)ColorKeyM, CartridgeTypeNumM ?? string.Empty);
            }

            /*---[型式ID(K)]---*/
            var SupplyInfCapacityBlackStr = PjlUtil.ConvertAsciiStringData(results, SupplyInfBlackColorOid);
            // Same steps for the black slot.
            if (!string.IsNullOrEmpty(SupplyInfCapacityBlackStr) && int.TryParse(SupplyInfCapacityBlackStr, out var ColorKeyK))
            {
                /*---[型番(K)]---*/
                var CartridgeTypeNumK = PjlUtil.ConvertAsciiStringData(results, SupplyInfCapacityBlackOid);
                // Black is added last; the other colors' entries are already in the dictionary.
                cartridgeTypeDic.Add((CartridgeColor)ColorKeyK, CartridgeTypeNumK ?? string.Empty);
            }

            // true is returned even if no slot had a numeric color ID, in which case the
            // dictionary is empty.
            return (true, cartridgeTypeDic);
        }

        /// <summary>
        /// Light Solutionサポート判定
        /// Model Numberが必要なため、Serial Numberの取得成功が前提
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>true:LightSolutio使用可 / false:LightSolution使用不可</returns>
        private static bool GetLsActivationEnable(string driverName, IntPtr hPrinter, out bool result)
        {
            // Sends the activation-enable PJL query with DefaultTimeOut.
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, Contents.PjlSendData.PjlGetActivationEnable, out var readBackData, out var retVal, DefaultTimeOut);
            // The flag covers only the transport; a reply other than "ON" gives false with result
            // true.
            result = retVal == Brlm03aCaller.Success;
            // The comparison is ordinal and case-sensitive, so "on" or "ON " counts as not
            // activated.
            return readBackData != null && retVal == Brlm03aCaller.Success && PjlUtil.AnalysisDinquire(System.Text.Encoding.UTF8.GetString(readBackData)) == "ON";
        }

        /// <summary>
        /// Operation Panel Emulation for OpenAPI取得
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>Solution Switch の16進数表記文字列</returns>
        private static string GetSolutionSwitchHexString(string driverName, IntPtr hPrinter, out bool result)
        {
            // Sends the PJL command for the solution switch value.
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, Contents.PjlSendData.PjlGetSsw, out var readBackData, out var retVal, DefaultTimeOut);
            // Flag from the transport result alone.
            result = retVal == Brlm03aCaller.Success;
            if (readBackData != null && retVal == Brlm03aCaller.Success)
            {
                // The readback is returned as text by PjlUtil.GetReadbackString, without dinquire
                // parsing.
                return PjlUtil.GetReadbackString(readBackData);
            }

            // Empty string is returned on failure, together with result false.
            return string.Empty;
        }

        /// <summary>
        /// ファームウエアバージョン取得
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>メインファームウエアバージョンとサブファームウエアバージョン(失敗したら空文字)</returns>
        private static Tuple<string, string> GetFirmware(string driverName, IntPtr hPrinter, out bool result)
        {
            // Sends the firmware-info PJL command.
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, Contents.PjlSendData.PjlInfoBrFirmware, out var readBackData, out var retVal, DefaultTimeOut);
            // Flag from the transport result alone.
            result = retVal == Brlm03aCaller.Success;
            if (readBackData != null && retVal == Brlm03aCaller.Success)
            {
                (_, var mainFirmware, var subFirmware) = PjlUtil.AnalysisBrFirmware(System.Text.Encoding.UTF8.GetString(readBackData).Split(PjlUtil.DelimiterChars));
                // The reply is split on PjlUtil.DelimiterChars; the first element of
                // AnalysisBrFirmware's result is discarded and only the main and sub versions are
                // kept.
                return new Tuple<string, string>(mainFirmware, subFirmware);
            }

            // Both versions are empty on failure.
            return new Tuple<string, string>(string.Empty, string.Empty);
        }

        /// <summary>
        /// TotalPageCount取得
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>printerが持つ全印刷ページ数(失敗時は0)</returns>
        private static int GetTotalPageCount(string driverName, IntPtr hPrinter, out bool result)
        {
            // Wrapper that passes the TotalPageCount PJL ID to GetPageCount.
            return GetPageCount(driverName, hPrinter, PjlIdContents.PjlId.TotalPageCount, out result);
        }

        /// <summary>
        /// ColorPageCount取得
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>printerが持つカラー印刷ページ数(失敗時は0)</returns>
        private static int GetColorPageCount(string driverName, IntPtr hPrinter, out bool result)
        {
            // Wrapper that passes the ColorPageCount PJL ID to GetPageCount.
            return GetPageCount(driverName, hPrinter, PjlIdContents.PjlId.ColorPageCount, out result);
        }

        /// <summary>
        /// MonoPageCount取得
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>printerが持つモノクロ印刷ページ数(失敗時は0)</returns>
        private static int GetMonoPageCount(string driverName, IntPtr hPrinter, out bool result)
        {
            // Wrapper that passes the MonoPageCount PJL ID to GetPageCount.
            return GetPageCount(driverName, hPrinter, PjlIdContents.PjlId.MonoPageCount, out result);
        }

        /// <summary>
        /// 印刷ページ数取得
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="pjlId">ページカウントを取得するためのPJLコマンドID</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>printerが持つ印刷ページ数(失敗時は0)</returns>
        private static int GetPageCount(string driverName, IntPtr hPrinter, PjlIdContents.PjlId pjlId, out bool result)
        {
            // The command bytes come from PjlIdContents for the given ID, so all three counts
            // share this code.
            var pjlBytes = Contents.PjlIdContents.GetPjlCommandBytes(pjlId);
            // Each count is its own readback with the full DefaultTimeOut.
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, pjlBytes, out var readBackBytes, out var readbackResult, DefaultTimeOut);
            // A count that does not parse still leaves result true.
            result = readbackResult == Brlm03aCaller.Success;
            // Example: a dinquire value of "12345" returns 12345; a non-numeric value or one
            // beyond int range returns 0.
            if (readBackBytes != null && readbackResult == Brlm03aCaller.Success &&
               int.TryParse(PjlUtil.AnalysisDinquire(System.Text.Encoding.UTF8.GetString(readBackBytes)), out var pageCount))
            {
                return pageCount;
            }

            // 0 serves both for failure and for a value that could not be parsed.
            return 0;
        }

        /// <summary>
        /// 暗号化通信サポート判定
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>true:ChallengeKeyが取得できる / false:暗号化通信サポート外</returns>
        private static bool GetCryptPjlSupport(string driverName, IntPtr hPrinter, out bool result)
        {
            // Sends the challenge-key PJL query; any non-empty key counts as support.
            Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, Contents.PjlSendData.PjlGetChallengeKey, out var readBackData, out var retVal, DefaultTimeOut);
            // The flag covers only the transport.
            result = retVal == Brlm03aCaller.Success;
            // Payload and result are both checked before the reply is parsed.
            if (readBackData != null && retVal == Brlm03aCaller.Success)
            {
                // Only whether the parsed key is empty matters; the key itself is not kept.
                if (!string.IsNullOrEmpty(PjlUtil.AnalysisDinquire(System.Text.Encoding.UTF8.GetString(readBackData))))
                {
                    // Support is reported, but the key is dropped.
                    return true;
                }
            }

            // false here means either a failed transport or an empty key.
            return false;
        }

        /// <summary>
        /// CustomUIのロック状態取得(0:未ロック / 1:ロック)取得
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>非ロック(0:未ロック / 1:ロック)</returns>
        private static int? GetCustomUiLockState(string driverName, IntPtr hPrinter, out bool result)
        {
            // A single-OID PML query for the Custom UI lock state.
            var pmlWrapper = new PmlWrapper();

            var customUiLockStateOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.CustomUiLockState);
            var oidList = new List<string>() { customUiLockStateOid };
            var values = pmlWrapper.ConvertOidsForPml(oidList);

            // 送信
            if (Brlm03aCaller.GetReadBackFromPml(driverName, hPrinter, values, 1, out var responseValues, out var responseErrorCount, DefaultTimeOut))
            {
                // Set before decoding so an empty response still reports the error count's
                // outcome.
                result = responseErrorCount == Brlm03aCaller.Success;
                // An empty response falls through to the null return below.
                if (responseValues.Length != 0)
                {
                    var decodedData = pmlWrapper.AnalyzeDataForPml(responseValues);
                    // Null if the OID is missing from the decoded data.
                    return PjlUtil.ConvertIntData(decodedData, MibUtil.ConvertMibId2Oid(MibUtil.MibId.CustomUiLockState));
                }
            }

            // Reached when the call returned false or the response was empty; result follows the
            // error count again.
            result = responseErrorCount == Brlm03aCaller.Success;
            // GetDeviceInfo stores this null as CustomUiLockState when result is true.
            return null;
        }

        /// <summary>
        /// サポートしているスキーマのバージョンカウントを取得 (Custom UI 機能が使用可能の場合のみ)
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>非ロック(0:OpenAPI Schemaのバージョンが４以上の場合 / 1:OpenAPI Schemaのバージョンが３の場合)</returns>
        private static int? GetSchemaVersion(string driverName, IntPtr hPrinter, out bool result)
        {
            // Same single-OID PML pattern as the lock-state query, for the schema version.
            var pmlWrapper = new PmlWrapper();
            var customUiSchemaVersionOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.CustomUiSchemaVersion);
            var oidList = new List<string>() { customUiSchemaVersionOid };
            var values = pmlWrapper.ConvertOidsForPml(oidList);

            // 送信
            if (Brlm03aCaller.GetReadBackFromPml(driverName, hPrinter, values, 1, out var responseValues, out var responseErrorCount, DefaultTimeOut))
            {
                // Set before decoding, just as in the lock-state query.
                result = responseErrorCount == Brlm03aCaller.Success;
                // An empty response falls through to the null return.
                if (responseValues.Length != 0)
                {
                    var decodedData = pmlWrapper.AnalyzeDataForPml(responseValues);
                    // Decoded as an integer; null if the OID is absent.
                    return PjlUtil.ConvertIntData(decodedData, MibUtil.ConvertMibId2Oid(MibUtil.MibId.CustomUiSchemaVersion));
                }
            }

            // Reached when the call returned false or the response was empty.
            result = responseErrorCount == Brlm03aCaller.Success;
            // Null is stored as SchemaVersion when result is true.
            return null;
        }

        /// <summary>
        /// Custom UIの使用可否を取得
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>Custom UI 使用可否(true:使用可能 / false:使用不可・失敗)</returns>
        private static bool GetCustomUiActivation(string driverName, IntPtr hPrinter, out bool result)
        {
            // Same single-OID PML pattern, for the Custom UI activation flag.
            var pmlWrapper = new PmlWrapper();
            var customUiActivationOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.CustomUiActivation);
            var oidList = new List<string>() { customUiActivationOid };
            var values = pmlWrapper.ConvertOidsForPml(oidList);

            // 送信
            if (Brlm03aCaller.GetReadBackFromPml(driverName, hPrinter, values, 1, out var responseValues, out var responseErrorCount, DefaultTimeOut))
            {
                // Set before decoding, as in the other single-OID queries.
                result = responseErrorCount == Brlm03aCaller.Success;
                // An empty response falls through to the false return.
                if (responseValues.Length != 0)
                {
                    var decodedData = pmlWrapper.AnalyzeDataForPml(responseValues);
                    // Only a decoded value of 1 means usable; 0, other values or a missing OID
                    // give false.
                    return PjlUtil.ConvertIntData(decodedData, MibUtil.ConvertMibId2Oid(MibUtil.MibId.CustomUiActivation)) == 1;
                }
            }

            // Reached when the call returned false or the response was empty.
            result = responseErrorCount == Brlm03aCaller.Success;
            // false here stops GetDeviceInfo from sending the lock-state and version queries.
            return false;
        }

        /// <summary>
        /// Custom UIのバージョンを取得
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="hPrinter">ハンドル</param>
        /// <param name="result">true:成功 / false:失敗</param>
        /// <returns>CustomUIのバージョン</returns>
        private static string GetCustomUiVersion(string driverName, IntPtr hPrinter, out bool result)
        {
            // Same single-OID PML pattern, for the Custom UI version string.
            var pmlWrapper = new PmlWrapper();
            var customUiVersionOid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.CustomUiVersion);
            var oidList = new List<string>() { customUiVersionOid };
            var values = pmlWrapper.ConvertOidsForPml(oidList);

            // 送信
            if (Brlm03aCaller.GetReadBackFromPml(driverName, hPrinter, values, 1, out var responseValues, out var responseErrorCount, DefaultTimeOut))
            {
                // Set before decoding, as in the other single-OID queries.
                result = responseErrorCount == Brlm03aCaller.Success;
                if (responseValues.Length != 0)
                {
                    var decodedData = pmlWrapper.AnalyzeDataForPml(responseValues);
                    // The OID must be present in the decoded data; otherwise execution falls
                    // through to the null return.
                    if (decodedData.Any() && decodedData.ContainsKey(customUiVersionOid))
                    {
                        // The value is turned into an invariant-culture string before the ASCII
                        // conversion.
                        var asciiString = Convert.ToString(decodedData[customUiVersionOid], CultureInfo.InvariantCulture);
                        // The single value is wrapped in a one-entry dictionary so the
                        // dictionary-based PjlUtil.ConvertAsciiStringData can decode it.
                        return PjlUtil.ConvertAsciiStringData(new Dictionary<string, string>() { { customUiVersionOid, asciiString } }
                                                , customUiVersionOid);
                    }
                }
            }

            // Reached on a false return, an empty response, or a missing OID.
            result = responseErrorCount == Brlm03aCaller.Success;
            // Null, not an empty string; GetDeviceInfo stores it as CustomUiVersion when result is
            // true.
            return null;
        }
    }
}

/*
 * Collects a device log from a USB-connected printer by sending PJL queries and turning the
 * replies into a flat string dictionary of log keys and values. ScenarioUsbBroGeneral opens one
 * printer handler and uses it for every query and for the final WriteStatus call. When asked to,
 * it first sends a single MeterRead query and, if that parses, flattens the parsed object through
 * MeterReadPjlValue2Log. Otherwise it queries every id in the static PjlId2LogId table and maps
 * the replies through AnalysisPjlList, which uses the same table for the log key names. Errors end
 * as a status-only DeviceLogScenarioResult, and success ends as a dictionary result stamped with a
 * "date" entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Protocol.UsbPort;
using System.Globalization;

namespace Umbrella.PF.Control.DeviceLog
{
    public static class DeviceLogUsbPrinter
    {
        public class OtherDeviceDefinitionData
        {

        }

        /// <summary>
        /// Returns either a failure status (ConnectionError, Timeout or InternalErrorUnknown) or a
        /// success result carrying the log dictionary. useMeterReadPjl only decides whether the
        /// MeterRead attempt runs before the per-id path. modelType matters only on the per-id
        /// path, where it picks between alternative ids for the same log key.
        /// </summary>
        public static async System.Threading.Tasks.Task<DeviceLogScenarioResult> ScenarioUsbBroGeneral(string modelName, string serialNumber, Umbrella.Common.Data.Device.ModelType modelType, bool useMeterReadPjl)
        {
            // This single handler is shared by the MeterRead query, the per-id query and
            // WriteStatus, so it must stay open for the whole scenario.
            var pjlHandler = new PjlUsbWrapper(modelName, serialNumber);

            // Nothing is queried when the handler could not be opened; the caller gets
            // ConnectionError straight away.
            if (!pjlHandler.IsOpenPrinterHandler())
            {
                // ハンドラ取得に失敗した。
                Logger.Error(LogCategory.UsbPort, "Connection Error (GetPrinterHandler Failed) (ModelName:" + modelName + ", Serial Number:" + serialNumber + ")");
                return new DeviceLogScenarioResult(DeviceLogScenarioStatus.ConnectionError);
            }

            // Starts as Success with an empty list so the variable is assigned before the lambdas
            // capture it. Each Task.Run below overwrites it, and the code reads it only after the
            // await.
            var rets = new Tuple<int, List<PjlData>>(Brlm03aCaller.Success, new List<PjlData>());

            //MeterReadPjlでの取得(Meter Read Pjlが利用できる機種はここに入る)
            if (useMeterReadPjl)
            {
                // PjlUtil.Get is a synchronous call, so it runs on a thread-pool thread and the
                // caller's thread is not held during the device round trip.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    rets = PjlUtil.Get(
                            new List<PjlIdContents.PjlId>()
                            {
                                PjlIdContents.PjlId.MeterRead
                            },
                            pjlHandler
                        );
                });

                // Only one id was requested, so only the first reply is read. A failing result
                // code here does not end the scenario; control falls through to the per-id path.
                if (rets.Item1 == Brlm03aCaller.Success)
                {
                    //MeterReadPJLを解析して戻り値を返す
                    var pjlValue = new MeterReadPjl();
                    MeterReadPjl.PjlParseResult parseResult = pjlValue.AnalysisBrMeterRead(rets.Item2[0].ResultData, rets.Item2[0].ResultHexData);
                    // Success returns at once. ParseError is logged and falls through. Any other
                    // parse result falls through to the per-id path without a log entry.
                    if (parseResult == MeterReadPjl.PjlParseResult.Success)
                    {
                        var value = MeterReadPjlValue2Log(pjlValue);
                        // The "/" and ":" in a .NET custom format are culture-sensitive
                        // separators, so fixing en-US keeps them as a literal slash and colon. The
                        // indexer replaces any "date" key already in the map.
                        value["date"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", new CultureInfo("en-US"));
                        // A failed WriteStatus is logged only at Debug level and does not change
                        // the successful result.
                        if (!PjlUtil.WriteStatus(pjlHandler))
                            Logger.Debug(LogCategory.UsbPort, "WriteStatus error:(ModelName:" + modelName + ", Serial Number:" + serialNumber + ")");
                        return new DeviceLogScenarioResult(value);
                    }
                    //MeterReadPJLの解析に失敗した時はログに残す
                    else if (parseResult == MeterReadPjl.PjlParseResult.ParseError)
                    {
                        Logger.Error(LogCategory.UsbPort, "PJL Parse Error.(PJL ID: " + rets.Item2[0].ContentsId.ToString() + ":" + rets.Item2[0].ResultData + ") (ModelName:" + modelName + ", Serial Number:" + serialNumber + ", PJL Value:" + rets.Item2[0].ResultHexData + ")");
                    }
                }
            }

            //MeterReadPjlでの取得に失敗した場合 または Meter Read Pjlが利用できない場合 (個別に取得する)
            var pjlIds = PjlId2LogId.Keys.ToList();
            // Queries every key of the table. This includes several ids that share one log key,
            // such as the three that map to replace_toner_black, and AnalysisPjlList decides which
            // reply wins.
            await System.Threading.Tasks.Task.Run(() =>
            {
                rets = PjlUtil.Get(
                        pjlIds,
                        pjlHandler
                    );
            });

            // Result codes are sorted in a fixed order: timeout first, then the three port and
            // open failures as ConnectionError, then any other non-success code as
            // InternalErrorUnknown.
            if (rets.Item1 == Brlm03aCaller.ErrTimeout)
            {
                Logger.Error(LogCategory.UsbPort, string.Format(
                    "Timeout Error ({0}) (ModelName:{1}, Serial Number:{2})",
                    rets.Item1,
                    modelName,
                    serialNumber));
                //通信がタイムアウトした
                return new DeviceLogScenarioResult(DeviceLogScenarioStatus.Timeout);
            }

            // Failures to get the port, open the printer or read the port are all reported to the
            // caller as the same ConnectionError status.
            if (rets.Item1 == Brlm03aCaller.ErrBrGetLmPort ||
                rets.Item1 == Brlm03aCaller.ErrBrOpenLmPrinter ||
                rets.Item1 == Brlm03aCaller.ErrBrReadPort)
            {
                Logger.Error(LogCategory.UsbPort, string.Format(
                    "Connection Error ({0}) (ModelName:{1}, Serial Number:{2})",
                    rets.Item1,
                    modelName,
                    serialNumber));
                //PJL通信に失敗した
                return new DeviceLogScenarioResult(DeviceLogScenarioStatus.ConnectionError);
            }
            else if (rets.Item1 != Brlm03aCaller.Success)
            {
                // This is the catch-all for any code that is neither Success nor one of the codes
                // handled above.
                Logger.Error(LogCategory.UsbPort, string.Format(
                    "Internal Error ({0}) (ModelName:{1}, Serial Number:{2})",
                    rets.Item1,
                    modelName,
                    serialNumber));
                //その他のエラー
                return new DeviceLogScenarioResult(DeviceLogScenarioStatus.InternalErrorUnknown);
            }

            // Item1 is the analysis status, Item2 is the reply to quote in an error log, and Item3
            // holds the collected log entries.
            Tuple<DeviceLogScenarioStatus, PjlData, Dictionary<string, string>> ret =  AnalysisPjlList(rets.Item2, modelType);
            // Each error status is logged with the quoted reply's ResultData and returned without
            // a dictionary.
            if (ret.Item1 == DeviceLogScenarioStatus.Timeout)
            {
                Logger.Error(LogCategory.UsbPort, "Timeout Error (" + ret.Item2.ResultData + ") (ModelName:" + modelName + ", Serial Number:" + serialNumber + ")");
                return new DeviceLogScenarioResult(DeviceLogScenarioStatus.Timeout);
            }
            if (ret.Item1 == DeviceLogScenarioStatus.ConnectionError)
            {
                Logger.Error(LogCategory.UsbPort, "Connection Error (" + ret.Item2.ResultData + ") (ModelName:" + modelName + ", Serial Number:" + serialNumber + ")");
                return new DeviceLogScenarioResult(DeviceLogScenarioStatus.ConnectionError);
            }
            if (ret.Item1 == DeviceLogScenarioStatus.InternalErrorUnknown)
            {
                Logger.Error(LogCategory.UsbPort, "Internal Error (" + ret.Item2.ResultData + ") (ModelName:" + modelName + ", Serial Number:" + serialNumber + ")");
                return new DeviceLogScenarioResult(DeviceLogScenarioStatus.InternalErrorUnknown);
            }
            // Unlike the indexer used on the MeterRead path, Dictionary.Add throws if a "date" key
            // is already present. The time is taken after all replies are analysed.
            ret.Item3.Add("date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", new CultureInfo("en-US")));
            // As on the MeterRead path, a WriteStatus failure is only logged at Debug level.
            if (!PjlUtil.WriteStatus(pjlHandler))
                Logger.Debug(LogCategory.UsbPort, "WriteStatus error:(ModelName:" + modelName + ", Serial Number:" + serialNumber + ")");
            return new DeviceLogScenarioResult(ret.Item3);
        }

        /// <summary>
        /// Builds the log from nested DicAdd calls, where the innermost call runs first and its
        /// result feeds the next. The first chain starts with rom_version and status strings, then
        /// adds replacement counts, remaining life, maintenance info, jam counts, counters and
        /// coverage. The second chain adds the translated page and scan counts, the error history,
        /// finishing counts and coverage detail.
        /// </summary>
        private static Dictionary<string, string> MeterReadPjlValue2Log(MeterReadPjl meterReadValue)
        {
            // Code elements are numbered from 1, so the element at index 0 becomes status_string1
            // and index 2 becomes status_string3. AnalysisPjlList numbers its MultiStatus entries
            // from 0 instead.
            var log = DeviceLogDictionary.DicAdd(
                DeviceLogDictionary.DicAdd(
                DeviceLogDictionary.DicAdd(
                DeviceLogDictionary.DicAdd(
                DeviceLogDictionary.DicAdd(
                DeviceLogDictionary.DicAdd(
                DeviceLogDictionary.DicAdd(
                    new Dictionary<string, string>() { { "rom_version", meterReadValue.MainVersion } },
                    meterReadValue.Code.Select((v, i) => new {v = v, i = i}).ToDictionary(x => "status_string" + (x.i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture) , x => x.v)),
                    DeviceLogDictionary.ReplaceCount2Log(meterReadValue.BrInfoReplaceCount)), 
                    DeviceLogDictionary.Remaining2Log(meterReadValue.BrInfoNextCare)),
                    DeviceLogDictionary.InfoMaintenance2Log(meterReadValue.BrInfoMaintenance)),
                    DeviceLogDictionary.JamCount2Log(meterReadValue.BrInfoJamCount)),
                    DeviceLogDictionary.InfoCounter2Log(meterReadValue.BrInfoCounter, true)),
                    DeviceLogDictionary.Coverage2Log(meterReadValue.BrInfoCoverage));
            

            // Paper-size, scan and function-type counts have integer keys, which are renamed
            // through the DeviceLogDictionary tables. Where drops any entry whose key is missing
            // from its table, so unknown codes never reach the log. Error history keys are shifted
            // by one, so key 0 becomes errorhistory1. A page count is kept only when the
            // description at the same key exists and is non-empty; for example, a page count at
            // key 2 becomes errorhistory_page3 only if ErrorHistoryDescription[2] has text.
            return DeviceLogDictionary.DicAdd(
                        DeviceLogDictionary.DicAdd(
                        DeviceLogDictionary.DicAdd(
                        DeviceLogDictionary.DicAdd(
                        DeviceLogDictionary.DicAdd(
                        DeviceLogDictionary.DicAdd(
                        DeviceLogDictionary.DicAdd(
                            log,
                            //以下は学習用のDICTIONARYとして使いたいので、BrPrintPages、BrScanCount、BrPrintPnagesFuncCount は翻訳して使用する
                            meterReadValue.BrPrintPages.Where(x => DeviceLogDictionary.PaperSizeInt2String.ContainsKey(x.Key)).ToDictionary(x => DeviceLogDictionary.PaperSizeInt2String[x.Key], y => y.Value)),
                            meterReadValue.BrScanCount.Where(x => DeviceLogDictionary.ScanInt2String.ContainsKey(x.Key)).ToDictionary(x => DeviceLogDictionary.ScanInt2String[x.Key], y => y.Value)),
                            meterReadValue.BrPrintPnagesFuncCount.Where(x => DeviceLogDictionary.FuncTypeInt2String.ContainsKey(x.Key)).ToDictionary(x => DeviceLogDictionary.FuncTypeInt2String[x.Key], y => y.Value)),
                            //エラーの詳細をLogに変換。
                            meterReadValue.ErrorHistoryDescription.ToDictionary(y =>  "errorhistory" + (y.Key + 1).ToString(System.Globalization.CultureInfo.InvariantCulture), y => y.Value)),
                            meterReadValue.ErrorHistoryDescriptionPageCount.Where(x => (meterReadValue.ErrorHistoryDescription.ContainsKey(x.Key) && !string.IsNullOrEmpty(meterReadValue.ErrorHistoryDescription[x.Key]))).ToDictionary(y =>  "errorhistory_page" + (y.Key + 1).ToString(System.Globalization.CultureInfo.InvariantCulture), y => y.Value)),
                            DeviceLogDictionary.FinishingCount2Log(meterReadValue.BrInfoFinishingCount)),
                            DeviceLogDictionary.CoverageDetail2Log(meterReadValue.BrInfoCoverageDetail));
        }

        /// <summary>
        /// PJL結果リストの解析
        /// </summary>
        /// <param name="value">PJL取得結果リスト</param>
        /// <param name="modelType">機種タイプ</param>
        /// <returns>解析結果</returns>
        private static Tuple<DeviceLogScenarioStatus, PjlData, Dictionary<string, string>> AnalysisPjlList(List<PjlData> value, Umbrella.Common.Data.Device.ModelType modelType)
        {
            // Accumulates the log entries. The plain indexer writes below mean a later reply with
            // the same log key replaces an earlier one, unless its branch guards against that.
            var ret = new Dictionary<string, string>();
            // Replies are handled in list order, and that order decides which reply wins for the
            // shared keys guarded below.
            foreach (var pjl in value)
            {
                // Empty replies are skipped, so an unsupported id neither adds a key nor clears a
                // value set by another id.
                if (string.IsNullOrEmpty(pjl.ResultData))
                {
                    continue;
                }

                var pid = pjl.ContentsId;
                // The indexer throws KeyNotFoundException for an id that is not in the table. The
                // ids queried on the per-id path all come from its keys.
                if (PjlId2LogId[pid] == "print_page_count")
                {
                    //ページ数だけは年代により形式が違うので調べる
                    var parsed = PjlUtil.AnalysisPages(pjl.ResultData);
                    // The parsed page counts are copied under their own keys, not under
                    // print_page_count.
                    foreach (var p in parsed)
                    {
                        ret[p.Key] = p.Value;
                    }
                }
                else if (PjlId2LogId[pid] == "errorhistory")
                {
                    // Each parsed entry may carry "page" and "string". An entry with key K
                    // produces errorhistory_pageK and errorhistoryK, and either half is omitted
                    // when its field is absent.
                    var parsed = PjlUtil.AnalysisErrors(pjl.ResultData, pjl.ResultHexData);
                    foreach (var p in parsed)
                    {
                        if (p.Value.ContainsKey("page"))
                        {
                            ret[PjlId2LogId[pid] + "_page" + p.Key] = p.Value["page"];
                        }
                        if (p.Value.ContainsKey("string"))
                        {
                            ret[PjlId2LogId[pid] + p.Key] = p.Value["string"];
                        }
                    }
                }
                else if (PjlId2LogId[pid] == "status_string")
                {
                    // The counter starts at 0, so a reply that parses to "A,B" gives
                    // status_string0=A and status_string1=B. An empty parse result adds no keys.
                    int i = 0;
                    string multiStatus = PjlUtil.AnalysisStatus(pjl.ResultData);
                    if (multiStatus != string.Empty)
                    {
                        foreach (string state in multiStatus.Split(','))
                        {
                            ret[PjlId2LogId[pid] + (i++)] = state;
                        }
                    }
                }
                else if (PjlId2LogId[pid] == "status")
                {
                    // Status fills status_string1 only when that key is not set yet, so an earlier
                    // MultiStatus value keeps priority. A MultiStatus reply handled later with two
                    // or more parts will overwrite it.
                    if (!ret.ContainsKey("status_string1"))
                        ret["status_string1"] = PjlUtil.AnalysisInfo(pjl.ResultData);
                }
                else if (PjlId2LogId[pid] == "replace_toner_black")
                {
                    // Three ids share this key. The first non-empty parsed value is kept, and an
                    // empty parsed value lets a later id fill the key.
                    if (!ret.ContainsKey("replace_toner_black") || (ret["replace_toner_black"] == string.Empty))
                        ret[PjlId2LogId[pid]] = PjlUtil.AnalysisDinquire(pjl.ResultData);
                }
                else if (PjlId2LogId[pid] == "replace_wastetonerbox")
                {
                    //機種によっては廃トナーの交換回数がWasteTankReplaceCountを使用している
                    if (modelType == ModelType.InkJet)
                    {
                        // For InkJet models only the WasteTankReplaceCount reply is written, so
                        // WasteTonerBoxReplaceCount is ignored. For other models both ids write to
                        // the key, and the reply handled last wins.
                        if (pid == PjlIdContents.PjlId.WasteTankReplaceCount)
                        {
                            ret[PjlId2LogId[pid]] = PjlUtil.AnalysisDinquire(pjl.ResultData);
                        }
                    }
                    else
                        ret[PjlId2LogId[pid]] = PjlUtil.AnalysisDinquire(pjl.ResultData);
                }
                else if (PjlId2LogId[pid] == "remain_toner_black")
                {
                    //機種によってはインク交換回数がInkCartridgeReplaceCountを使用しているので交換回数がToner等の形式ならスキップ
                    if (modelType == ModelType.InkJet)
                    {
                        // Under InkJet only the KTonerInkRemainingLife id is written here. For
                        // other models the first non-empty reply is kept.
                        if (pid == PjlIdContents.PjlId.KTonerInkRemainingLife)
                        {
                            ret[PjlId2LogId[pid]] = PjlUtil.AnalysisDinquire(pjl.ResultData);
                        }
                    }
                    else if (!ret.ContainsKey("remain_toner_black") || (ret["remain_toner_black"] == string.Empty))
                        ret[PjlId2LogId[pid]] = PjlUtil.AnalysisDinquire(pjl.ResultData);
                }
                else if (PjlId2LogId[pid] == "coverage_black")
                {
                    // Coverage and BkCoverage share this key, and the first non-empty parsed value
                    // is kept.
                    if (!ret.ContainsKey("coverage_black") || (ret["coverage_black"] == string.Empty))
                        ret[PjlId2LogId[pid]] = PjlUtil.AnalysisDinquire(pjl.ResultData);
                }
                // CountervalueのinfoはMFPのカウント情報取得結果のレスポンスと異なり先頭に"#"が無い。
                else if (PjlId2LogId[pid] == "drum_count_bk" || PjlId2LogId[pid] == "drum_count_c" || PjlId2LogId[pid] == "drum_count_m" || PjlId2LogId[pid] == "drum_count_y" || PjlId2LogId[pid] == "drum_count")
                {
                    // This branch comes before the generic command-type tests, so drum count
                    // replies never reach the DINQUIRE or INFO parsers.
                    ret[PjlId2LogId[pid]] = PjlUtil.AnalysisInfoLikeCountervalue(pjl.ResultData);
                }
                else if (PjlIdContents.GetPjlCommandType(pid) == "DINQUIRE")
                {
                    // This is the generic path for ids with no special handling, chosen by the
                    // id's PJL command type.
                    ret[PjlId2LogId[pid]] = PjlUtil.AnalysisDinquire(pjl.ResultData);
                }
                else if (PjlIdContents.GetPjlCommandType(pid) == "INFO" || PjlIdContents.GetPjlCommandType(pid) == "RVERSION")
                {
                    // An id whose command type is none of DINQUIRE, INFO or RVERSION and has no
                    // special branch adds no entry.
                    ret[PjlId2LogId[pid]] = PjlUtil.AnalysisInfo(pjl.ResultData);
                }
            }

            // Returns Success with no failing reply, together with whatever entries were
            // collected. The collected map may be empty.
            return new Tuple<DeviceLogScenarioStatus, PjlData, Dictionary<string, string>>(DeviceLogScenarioStatus.Success, null, ret);
        }

        /// <summary>
        /// Pjl.ID <=> Log ID 変換テーブル
        /// </summary>
        public static Dictionary<PjlIdContents.PjlId, string> PjlId2LogId = new Dictionary<PjlIdContents.PjlId, string>
        {
            { PjlIdContents.PjlId.RomVersion, "rom_version" },
            { PjlIdContents.PjlId.MultiStatus, "status_string" },
            { PjlIdContents.PjlId.TotalPageCount, "page_count" },
            { PjlIdContents.PjlId.ColorPageCount, "color_page_count" },
            { PjlIdContents.PjlId.MonoPageCount, "mono_page_count" },
            
            { PjlIdContents.PjlId.Total2SidedPrintCount, "total_duplex_print_count" },

            { PjlIdContents.PjlId.TotalPagesPrintedFax, "total_pages_printed_fax" },
            { PjlIdContents.PjlId.TotalPagesPrintedColorFax, "total_pages_printed_color_fax" },
            { PjlIdContents.PjlId.TotalPagesPrintedMonoFax, "total_pages_printed_mono_fax" },
            { PjlIdContents.PjlId.TotalPagesPrinted2SidedFax, "total_pages_printed_2_sided_fax" },

            { PjlIdContents.PjlId.TotalPagesPrintedCopy, "total_pages_printed_copy" },
            { PjlIdContents.PjlId.TotalPagesPrintedColorCopy, "total_pages_printed_color_copy" },
            { PjlIdContents.PjlId.TotalPagesPrintedMonoCopy, "total_pages_printed_mono_copy" },
            { PjlIdContents.PjlId.TotalPagesPrinted2SidedCopy, "total_pages_printed_2_sided_copy" },

            { PjlIdContents.PjlId.TotalPagesPrintedPcPrint, "total_pages_printed_pc_print" },
            { PjlIdContents.PjlId.TotalPagesPrintedColorPcPrint, "total_pages_printed_color_pc_print" },
            { PjlIdContents.PjlId.TotalPagesPrintedMonoPcPrint, "total_pages_printed_mono_pc_print" },
            { PjlIdContents.PjlId.TotalPagesPrinted2SidedPcPrint, "total_pages_printed_2_sided_pc_print" },

            { PjlIdContents.PjlId.TotalPagesPrintedOtherPrint, "total_pages_printed_other_print" },
            { PjlIdContents.PjlId.TotalPagesPrinted2SidedOtherPrint, "total_pages_printed_2_sided_other_print" },

            { PjlIdContents.PjlId.TotalPagesScanned, "total_pages_scanned" }, //スキャン総数
            { PjlIdContents.PjlId.TotalPagesScannedAdf1Sided , "total_pages_scanned_adf_1_sided" },
            { PjlIdContents.PjlId.TotalPagesScannedAdf2Sided, "total_pages_scanned_adf_2_sided" },
            { PjlIdContents.PjlId.TotalPagesScannedFlatbed, "total_pages_scanned_flatbed" },

            { PjlIdContents.PjlId.PrintPageCount, "print_page_count" }, //用紙別サイズ出力数 (文字列形式に注意)
            { PjlIdContents.PjlId.DrumUnitRemainingLife, "remain_drumunit" }, //ドラムユニット - 計数値
            { PjlIdContents.PjlId.DrumUnitBkRemainingLife, "remain_drumunit_black" },
            { PjlIdContents.PjlId.DrumUnitCRemainingLife, "remain_drumunit_cyan" },
            { PjlIdContents.PjlId.DrumUnitMRemainingLife, "remain_drumunit_magenta" },
            { PjlIdContents.PjlId.DrumUnitYRemainingLife, "remain_drumunit_yellow" },
            { PjlIdContents.PjlId.PaperFeedingKit1RemainingLife, "remain_pfkit1" }, //給紙キット-1 - 計数値
            { PjlIdContents.PjlId.PaperFeedingKit2RemainingLife, "remain_pfkit2" },
            { PjlIdContents.PjlId.PaperFeedingKit3RemainingLife, "remain_pfkit3" },
            { PjlIdContents.PjlId.PaperFeedingKit4RemainingLife, "remain_pfkit4" },
            { PjlIdContents.PjlId.PaperFeedingKit5RemainingLife, "remain_pfkit5" },
            { PjlIdContents.PjlId.PaperFeedingKitMpRemainingLife, "remain_pfkitmp" }, //給紙キット-mp - 計数値
            { PjlIdContents.PjlId.FuserUnitRemainingLife, "remain_fuserunit" }, //フューザユニット - 計数値
            { PjlIdContents.PjlId.BeltUnitRemainingLife, "remain_beltunit" }, //ベルトユニット - 計数値
            { PjlIdContents.PjlId.LaserUnitRemainingLife, "remain_Laserunit"},
            { PjlIdContents.PjlId.DrumCount, "drum_count" },
            { PjlIdContents.PjlId.DrumCountBk , "drum_count_bk" },
            { PjlIdContents.PjlId.DrumCountC, "drum_count_c" },
            { PjlIdContents.PjlId.DrumCountM, "drum_count_m" },
            { PjlIdContents.PjlId.DrumCountY, "drum_count_y" },

            { PjlIdContents.PjlId.TonerInkReplaceCount, "replace_toner_black" }, //トナー/インク交換回数
            { PjlIdContents.PjlId.InkCartridgeReplaceCount, "replace_toner_black" }, //ブラックトナー-インク交換回数(2020/06)
            { PjlIdContents.PjlId.BkTonerInkReplaceCount, "replace_toner_black" }, //ブラック - トナー/インク交換回数
            { PjlIdContents.PjlId.CTonerInkReplaceCount, "replace_toner_cyan" }, //シアン - トナー/インク交換回数
            { PjlIdContents.PjlId.MTonerInkReplaceCount, "replace_toner_magenta" }, //マゼンダ - トナー/インク交換回数
            { PjlIdContents.PjlId.YTonerInkReplaceCount, "replace_toner_yellow" }, //イエロー - トナー/インク交換回数
            { PjlIdContents.PjlId.DrumUnitReplaceCount, "replace_drumunit" }, //ドラムユニット - 交換回数
            { PjlIdContents.PjlId.DrumUnitBkReplaceCount, "replace_drumunit_black" }, 
            { PjlIdContents.PjlId.DrumUnitCReplaceCount, "replace_drumunit_cyan" }, 
            { PjlIdContents.PjlId.DrumUnitMReplaceCount, "replace_drumunit_magenta" }, 
            { PjlIdContents.PjlId.DrumUnitYReplaceCount, "replace_drumunit_yellow" },
            { PjlIdContents.PjlId.PaperFeedingKit1ReplaceCount, "replace_pfkit1" }, //給紙キット-1 - 交換回数
            { PjlIdContents.PjlId.PaperFeedingKit2ReplaceCount, "replace_pfkit2" }, //給紙キット-2 - 交換回数
            { PjlIdContents.PjlId.PaperFeedingKit3ReplaceCount, "replace_pfkit3" }, //給紙キット-3 - 交換回数
            { PjlIdContents.PjlId.PaperFeedingKit4ReplaceCount, "replace_pfkit4" }, //給紙キット-4 - 交換回数
            { PjlIdContents.PjlId.PaperFeedingKit5ReplaceCount, "replace_pfkit5" }, //給紙キット-5 - 交換回数
            { PjlIdContents.PjlId.PaperFeedingKitMpReplaceCount, "replace_pfkitmp" }, //給紙キット-MP - 交換回数
            { PjlIdContents.PjlId.FuserUnitReplaceCount, "replace_fuserunit" }, //フューザユニット - 交換回数
            { PjlIdContents.PjlId.WasteTonerBoxReplaceCount, "replace_wastetonerbox" }, //廃トナーボックス - 交換回数
            { PjlIdContents.PjlId.WasteTankReplaceCount, "replace_wastetonerbox" }, //廃トナーボックス(2020/06)
            { PjlIdContents.PjlId.BeltUnitReplaceCount, "replace_beltunit" }, //ベルトユニット - 交換回数
            { PjlIdContents.PjlId.LaserUnitReplaceCount, "replace_laserunit" }, //レーザーユニット - 交換回数

            { PjlIdContents.PjlId.JamMpManual, "jam_mp_tray" }, //ジャム - MP口
            { PjlIdContents.PjlId.JamTray1, "jam_tray1" },      //ジャム - 給紙1
            { PjlIdContents.PjlId.JamTray2, "jam_tray2" },      //ジャム - 給紙2
            { PjlIdContents.PjlId.JamTray3, "jam_tray3" },      //ジャム - 給紙3
            { PjlIdContents.PjlId.JamTray4, "jam_tray4" },      //ジャム - 給紙4
            { PjlIdContents.PjlId.JamTray5, "jam_tray5" },      //ジャム - 給紙5
            { PjlIdContents.PjlId.JamInside, "jam_inside" },    //ジャム - 排紙
            { PjlIdContents.PjlId.JamRear, "jam_rear" },      //ジャム - リアカバー
            { PjlIdContents.PjlId.Jam2Sided, "jam_duplex" },     //ジャム - 両面
            { PjlIdContents.PjlId.JamTotal, "jam_total" },     //ジャム - 総数
            { PjlIdContents.PjlId.JamAdf1Sided, "jam_adf" },     //ジャム - ADF
            { PjlIdContents.PjlId.JamAdf2Sided, "jam_adrdx" },    //ジャム - ADRDX
            { PjlIdContents.PjlId.JamMxRearCover, "jam_mx_rear_cover" }, //ジャム - リアカバー
            { PjlIdContents.PjlId.JamMx1, "jam_mx1" },       //ジャム - Mx1
            { PjlIdContents.PjlId.JamMx2, "jam_mx2" },       //ジャム - Mx2
            { PjlIdContents.PjlId.JamMx3, "jam_mx3" },       //ジャム - Mx3
            { PjlIdContents.PjlId.JamMx4, "jam_mx4" },       //ジャム - Mx4

            { PjlIdContents.PjlId.ErrorHistory, "errorhistory" }, //エラー履歴

            { PjlIdContents.PjlId.TonerInkRemainingLife, "remain_toner_black" }, //ブラック - トナー/インク残量
            { PjlIdContents.PjlId.KTonerInkRemainingLife, "remain_toner_black" },
            { PjlIdContents.PjlId.CTonerInkRemainingLife, "remain_toner_cyan" }, //シアン - トナー/インク残量
            { PjlIdContents.PjlId.MTonerInkRemainingLife, "remain_toner_magenta" }, //マゼンダ - トナー/インク残量
            { PjlIdContents.PjlId.YTonerInkRemainingLife, "remain_toner_Yellow" }, //イエロー - トナー/インク残量

            { PjlIdContents.PjlId.Coverage, "coverage_black" }, //ブラック - Coverage(%)
            { PjlIdContents.PjlId.BkCoverage, "coverage_black" }, //ブラック - Coverage(%)
            { PjlIdContents.PjlId.CCoverage, "coverage_cyan" }, //シアン - Coverage(%)
            { PjlIdContents.PjlId.MCoverage, "coverage_magenta" }, //マゼンダ - Coverage(%)
            { PjlIdContents.PjlId.YCoverage, "coverage_yellow" }, //イエロー - Coverage(%)
            
            { PjlIdContents.PjlId.Status, "status" }, 
        };

        /// <summary>
        /// Holds one PJL command with its option, value, hex form of the value and an integer
        /// result code.
        /// </summary>
        [Serializable]
        public class PjlValue
        {
            public string Command { get; set; }
            public string Option { get; set; }
            public string Value { get; set; }
            public string HexString { get; set; }
            /// <summary>
            /// No constructor sets Result, so it stays 0 until it is assigned.
            /// </summary>
            public int Result { get; set; }

            /// <summary>
            /// This constructor leaves all four strings null, unlike the other two constructors.
            /// </summary>
            public PjlValue()
            {
            }

            /// <summary>
            /// Value defaults to an empty string and HexString is set to empty, so neither is null
            /// after this constructor.
            /// </summary>
            public PjlValue(string command, string option, string value = "")
            {
                Command = command;
                Option = option;
                Value = value;
                HexString = string.Empty;
            }

            public PjlValue(string command, string option, string value, string hex)
            {
                Command = command;
                Option = option;
                Value = value;
                HexString = hex;
            }

            /// <summary>
            /// The comparison is exact and case-sensitive, so "SET" or "DEFAULT" returns true while
            /// "set" or "INQUIRE" returns false.
            /// </summary>
            public bool CanGetUnsupported()
            {
                return (Command == "SET" || Command == "DEFAULT");
            }
        }
    }
}

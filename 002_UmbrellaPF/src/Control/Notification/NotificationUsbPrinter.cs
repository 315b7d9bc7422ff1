/*
 * Collects the status of one printer attached directly over USB into a flat key/value dictionary
 * for the notification scenario. ScenarioUsbBroGeneral opens a PJL handle and can first try a
 * single meter-read PJL request; if that reply parses, it returns those values at once. Otherwise
 * it requests every PJL id in PjlId2StatusId and decodes each reply by its id and command type.
 * PjlId2StatusId therefore decides what the fallback asks for and also routes each reply to its
 * result key, while DictionaryAdd merges helper-built status dictionaries into the same result.
 * Both success paths call PjlUtil.WriteStatus on the handle before returning.
 */
using Umbrella.Common.Data.Notification;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Control.UsbControl;
using PjlId = Umbrella.PF.Control.Contents.PjlIdContents.PjlId;
using Log = Umbrella.Common.Log.Logger;
using LogCategory = Umbrella.Common.Data.Log.LogCategory;
using PjlUsbWrapper = Umbrella.PF.Protocol.UsbPort.PjlUsbWrapper;
using Brlm03aCaller = Umbrella.PF.Protocol.UsbPort.Brlm03aCaller;
using LogMibParser = Umbrella.Common.Util.LogMibParser;
using MibUtil = Umbrella.Common.Util.MibUtil;

namespace Umbrella.PF.Control.Notification
{
    /// <summary>
    /// 機器通知情報取得シナリオ（USB直結直印シリーズ 機器情報取得シナリオ）
    /// </summary>
    public static class NotificationUsbPrinter
    {
        /// <summary>
        /// PJLID - ステータスIDのマップ
        /// </summary>
        public static Dictionary<PjlId, string> PjlId2StatusId = new Dictionary<PjlId, string>
        {
            { PjlId.NotificationGroupId , "ntf_groupid" },
            { PjlId.Status ,"status_code" },
            { PjlId.TotalPageCount ,"page_count" },
            { PjlId.TonerInkReplaceCount ,"inktoner_bk_replacecount" },
            { PjlId.BkTonerInkReplaceCount ,"inktoner_bk_replacecount" },
            { PjlId.CTonerInkReplaceCount ,"inktoner_c_replacecount" },
            { PjlId.MTonerInkReplaceCount ,"inktoner_m_replacecount" },
            { PjlId.YTonerInkReplaceCount ,"inktoner_y_replacecount" },
            { PjlId.MentenaceInfo ,"ntf_maintenance" },
            { PjlId.BeltUnitReplaceCount ,"belt_replacecount" },
            { PjlId.FuserUnitReplaceCount ,"fuser_replacecount" },
            { PjlId.LaserUnitReplaceCount ,"laser_replacecount" },
            { PjlId.WasteTonerBoxReplaceCount ,"wastebox_replacecount" },
            { PjlId.PaperFeedingKit1ReplaceCount ,"pfkit1_replacecount" },
            { PjlId.PaperFeedingKit2ReplaceCount ,"pfkit2_replacecount" },
            { PjlId.PaperFeedingKit3ReplaceCount ,"pfkit3_replacecount" },
            { PjlId.PaperFeedingKit4ReplaceCount ,"pfkit4_replacecount" },
            { PjlId.PaperFeedingKit5ReplaceCount ,"pfkit5_replacecount" },
            { PjlId.PaperFeedingKitMpReplaceCount ,"pfkimp_replacecount" },
        };
        /// <summary>
        /// 【機器通知　情報取得/USBブロードキャストシナリオ】
        /// </summary>
        /// 具象部
        /// <param name="modelName">モデル名</param>
        /// <param name="serialNumber">シリアルナンバー</param>
        /// <param name="useMeterReadPjl">メーターリードPJLを使用する</param>
        /// <returns>取得結果</returns>
        public static async Task<DeviceStatusScenarioResult> ScenarioUsbBroGeneral(string modelName, string serialNumber, bool useMeterReadPjl)
        {
            // Every consumable and other status key is pre-seeded with null, so the returned
            // dictionary carries each expected key even when the printer never reports it; later
            // steps overwrite these entries in place.
            var data = new Dictionary<string, string>();
            DeviceNotificationScenario.ConsumablePartsKeys.ForEach(k => data[k] = null);
            DeviceNotificationScenario.OtherStatusKeys.ForEach(k => data[k] = null);

            //USBに接続
            var pjlHandler = new PjlUsbWrapper(modelName, serialNumber);
            // パラレル切れとかの可能性もあるのでエラーをリターンする
            if (!pjlHandler.IsOpenPrinterHandler())
            {
                // This returns before any PJL traffic, so the result then holds no data, not even
                // the model name and serial number.
                return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.ConnectionError);
            }

            // モデル名、シリアルナンバー分登録
            data["sys_modelname"] = modelName;
            data["serial_number"] = serialNumber;

            // Reassigned inside the Task.Run lambdas below; each read follows an await of that
            // task, so it sees the reply of the most recent request.
            var rets = new System.Tuple<int, List<Control.Contents.PjlData>>(Brlm03aCaller.Success, new List<Control.Contents.PjlData>());
            if (useMeterReadPjl)
            {
                // メーターリードPJLを試してみる
                await Task.Run(() =>
                {
                    // The request runs on the thread pool because PjlUtil.Get is called
                    // synchronously; Item1 is the Brlm03aCaller result code and Item2 holds the
                    // per-id replies.
                    rets = Umbrella.PF.Control.UsbControl.PjlUtil.Get(
                        new List<PjlId> { PjlId.MeterRead },
                        pjlHandler);
                });

                // メーターリードPJLが使える場合
                if (rets.Item1 == Brlm03aCaller.Success)
                {
                    var meterReadPjl = new MeterReadPjl();
                    // Parses the first reply's text into GroupId, Code and the BrInfo dictionaries
                    // read below.
                    var parseResult = meterReadPjl.AnalysisBrMeterRead(rets.Item2[0].ResultData);
                    // パースが成功したらメーターリードの結果を格納する
                    if (parseResult == MeterReadPjl.PjlParseResult.OK)
                    {
                        // Helper dictionaries are merged into data in order, so a key produced by
                        // a later helper, or by the explicit assignments below, overrides an
                        // earlier value for the same key.
                        data = DictionaryAdd(data, DeviceNotificationScenario.NotificationGroupId2StatusDictionary(meterReadPjl.GroupId.FirstOrDefault()));
                        // Only maintenance entries whose key is in LogMibParser.StatusSet and
                        // whose value parses as an unsigned integer are kept; each value is mapped
                        // through StatusInt2String to a status string before
                        // InfoMaintenance2Status turns the set into result keys.
                        data = DictionaryAdd(data, DeviceNotificationScenario.InfoMaintenance2Status(meterReadPjl.BrInfoMaintenance.Where(x => LogMibParser.StatusSet.Contains(x.Key)).Where(x => uint.TryParse(x.Value, out _)).ToDictionary(x => x.Key, x => LogMibParser.StatusInt2String[uint.Parse(x.Value, System.Globalization.CultureInfo.InvariantCulture)])));
                        // The same maintenance entries, without that filter, feed the
                        // remaining-life conversion.
                        data = DictionaryAdd(data, DeviceNotificationScenario.InfoMaintenanceRemain2Status(meterReadPjl.BrInfoMaintenance));
                        // A counter missing from the reply sets the key to an empty string rather
                        // than leaving its seeded null.
                        data["inktoner_bk_replacecount"] = meterReadPjl.BrInfoReplaceCount.ContainsKey(160) ? meterReadPjl.BrInfoReplaceCount[160] : string.Empty;
                        data["inktoner_c_replacecount"] = meterReadPjl.BrInfoReplaceCount.ContainsKey(161) ? meterReadPjl.BrInfoReplaceCount[161] : string.Empty;
                        data["inktoner_m_replacecount"] = meterReadPjl.BrInfoReplaceCount.ContainsKey(162) ? meterReadPjl.BrInfoReplaceCount[162] : string.Empty;
                        data["inktoner_y_replacecount"] = meterReadPjl.BrInfoReplaceCount.ContainsKey(163) ? meterReadPjl.BrInfoReplaceCount[163] : string.Empty;
                        data["wastebox_replacecount"] = meterReadPjl.BrInfoReplaceCount.ContainsKey(135) ? meterReadPjl.BrInfoReplaceCount[135] : string.Empty;
                        // Counter key 0 supplies the page count, with the same empty-string rule
                        // when it is absent.
                        data["page_count"] = meterReadPjl.BrInfoCounter.ContainsKey(0) ? meterReadPjl.BrInfoCounter[0] : string.Empty;
                        // FirstOrDefault leaves these two keys null when the reply held no group
                        // id or status code.
                        data["ntf_groupid"] = meterReadPjl.GroupId.FirstOrDefault();
                        data["status_code"] = meterReadPjl.Code.FirstOrDefault();

                        /***************** debug用逃げ道 *********** */
                        Dictionary<string, string> conv = PjlUtil.ConvertDictionary(rets.Item2[0].ResultByteData);
                        // The raw meter-read sections, looked up by MrTag name, are also copied
                        // under brInfoMaintenance1 and replaceCount; brInfoMaintenance1 is the
                        // same key the fallback fills with the raw maintenance reply.
                        data["brInfoMaintenance1"] = conv[MeterReadPjl.MrTag.BRINFOMAINTENANCE.ToString()];
                        data["replaceCount"] = conv[MeterReadPjl.MrTag.BRINFOREPLACECOUNT.ToString()];
                        /***************** debug用逃げ道 *********** */
                        if (!PjlUtil.WriteStatus(pjlHandler))
                        {
                            // A failed status write is only logged at debug level; the collected
                            // data is still returned.
                            Log.Debug(LogCategory.Control,"WriteStatus error(ModelName:" + modelName + ", Serial Number:" + serialNumber + ")");
                        }
                        return new DeviceStatusScenarioResult(data);
                    }
                    else if (parseResult == MeterReadPjl.PjlParseResult.ParseError)
                    {
                        // Only ParseError is logged. Any parse result other than OK, or a
                        // meter-read request that did not succeed, falls through to the per-id
                        // requests below, with data still holding only the seeded keys, model name
                        // and serial number.
                        Log.Error(LogCategory.Control,
                            $"PJL Parse Error.(PJL ID: {rets.Item2[0].ContentsId}) (ModelName:{modelName}, Serial Number:{serialNumber}, PJL Value:{rets.Item2[0].ResultData})");
                    }
                }
            }

            // パースに失敗した場合は、通常の個々取得系にフォールバックする
            // PJL取得
            await Task.Run(() =>
            {
                // Requests every id in PjlId2StatusId in one call, so adding an entry to that map
                // both fetches a new value and routes it to a result key.
                rets = Umbrella.PF.Control.UsbControl.PjlUtil.Get(
                    PjlId2StatusId.Keys.ToList(),
                    pjlHandler);
            });
            // タイムアウト処理
            if (rets.Item1 == Brlm03aCaller.ErrTimeout)
            {
                // The result code is checked in this order: timeout first, then the connection
                // codes, and any other code besides Success ends as InternalErrorUnknown.
                Log.Error(
                    LogCategory.Control,
                    $"Timeout Error ({rets.Item1}) (ModelName:{modelName}, Serial Number:{serialNumber})");
                return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.Timeout);
            }

            // 該当機器がUSB上にない場合はErrBrGetLmPortが、他アプリケーションで占有されている場合はErrBrOpenLmPrinterが、v4ドライバが使われている場合はErrBrReadPortが返ってくる
            if (rets.Item1 == Brlm03aCaller.ErrBrGetLmPort || rets.Item1 == Brlm03aCaller.ErrBrOpenLmPrinter || rets.Item1 == Brlm03aCaller.ErrBrReadPort)
            {
                Log.Error(
                    LogCategory.Control,
                    $"Connection Error ({rets.Item1}) (ModelName:{modelName}, Serial Number:{serialNumber})");
                return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.ConnectionError);
            }

            // PJLエラーチェック
            if (rets.Item1 != Brlm03aCaller.Success)
            {
                Log.Error(
                    LogCategory.Control,
                    $"Internal Error ({rets.Item1}) (ModelName:{modelName}, Serial Number:{serialNumber})");
                return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.InternalErrorUnknown);
            }

            //エラー状態か判定する（情報取得通知取得エラーによる）
            var isGetNtfError = false;
            // -2 stays when neither a group-id reply nor a status reply sets it, and it then falls
            // to the default case of the switch below.
            var ntfGroupId = -2;
            var getInfoCounterFlag = false;    //InfoCounterを取得できたかどうか

            // PJLパース処理とDB登録値の生成
            foreach (var result in rets.Item2)
            {
                // Replies for ids outside the map are ignored; an empty reply is logged here but
                // is still passed to its branch.
                if (PjlId2StatusId.ContainsKey(result.ContentsId))
                {
                    if (string.IsNullOrEmpty(result.ResultData))
                    {
                        Log.Error(
                            LogCategory.Control,
                            $"Internal Error ({result.ResultData}) (ModelName:{modelName}, Serial Number:{serialNumber})");
                    }

                    // 情報取得通知はイベント情報を展開する
                    if (result.ContentsId == PjlId.NotificationGroupId)
                    {
                        // A non-empty decoded group id sets isGetNtfError, which stops the Status
                        // reply from replacing the group id; this only takes effect when the
                        // group-id reply comes before the status reply in rets.Item2.
                        var gourpid = Umbrella.PF.Control.UsbControl.PjlUtil.AnalysisInfo(result.ResultData);
                        if (!string.IsNullOrEmpty(gourpid))
                        {
                            isGetNtfError = true;
                            // The numeric form is kept for the switch below and written back to
                            // ntf_groupid as an invariant-culture string, replacing the raw text.
                            ntfGroupId = MibUtil.ConvInt(gourpid);
                            foreach (var pair in DeviceNotificationScenario.NotificationGroupId2StatusDictionary(gourpid))
                            {
                                data[pair.Key] = pair.Value;
                            }
                            data["ntf_groupid"] = ntfGroupId.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if (result.ContentsId == PjlId.Status)
                    {
                        // Without a group-id reply, the group id is derived from the status code
                        // through NtfCode.GetNtfGroupId, and that number, formatted back to text,
                        // is expanded into status keys the same way.
                        if (!isGetNtfError)
                        {
                            // エラー状態でないならNtfGroupIdを復元しておく
                            ntfGroupId = NtfCode.GetNtfGroupId(Umbrella.PF.Control.UsbControl.PjlUtil.AnalysisInfo(result.ResultData));
                            foreach (var pair in DeviceNotificationScenario.NotificationGroupId2StatusDictionary(NtfCode.GetNtfGroupId(Umbrella.PF.Control.UsbControl.PjlUtil.AnalysisInfo(result.ResultData)).ToString(System.Globalization.CultureInfo.InvariantCulture)))
                            {
                                data[pair.Key] = pair.Value;
                            }
                        }
                        // status_code is written whatever the group-id state, so it holds the
                        // decoded status text whenever a Status reply arrives.
                        data["status_code"] = Umbrella.PF.Control.UsbControl.PjlUtil.AnalysisInfo(result.ResultData);
                    }
                    else
                    {
                        // The branch is picked first by the result key the id maps to, then by PJL
                        // command type; an id whose command type is not DINQUIRE, INFO or RVERSION
                        // leaves its key untouched.
                        if (PjlId2StatusId[result.ContentsId] == "ntf_maintenance")
                        {
                            if (string.IsNullOrEmpty(result.ResultData))
                            {
                                // An empty maintenance reply is skipped without error, leaving
                                // getInfoCounterFlag false so that the switch below fills the Bk
                                // toner and drum statuses.
                                continue;
                            }

                            // 非常に暗黙的だが、NtfMaintenanceだけは情報取得通知取得/メンテナンス情報取得を別々に行う
                            // 機種依存は1つ目の情報取得通知取得/メンテナンス情報取得
                            data["brInfoMaintenance1"] = result.ResultData;
                            Dictionary<int, string> maintenanceInfo;
                            // The hex reply is decoded as maintenance info; a null result aborts
                            // the whole scenario with InternalErrorUnknown, discarding the values
                            // already collected.
                            if ((maintenanceInfo =
                                    LogMibParser.ConvLikeMaintenanceInfo(
                                        Umbrella.PF.Control.UsbControl.PjlUtil.
                                        ConvHexString(result.ResultData))) !=
                                null)
                            {
                                data = DictionaryAdd(data, DeviceNotificationScenario.InfoMaintenance2Status(maintenanceInfo));
                            }
                            else
                            {
                                Log.Error(
                                    LogCategory.Control,
                                    $"PJL Parse Error.(PJL ID: {result.ContentsId}) (ModelName:{modelName}, Serial Number:{serialNumber}, PJL Value:{result.ResultData})");
                                return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.InternalErrorUnknown);
                            }

                            // The same hex reply is decoded again as an info counter; success
                            // merges remaining-life statuses and sets getInfoCounterFlag, while
                            // failure also aborts the scenario.
                            if (LogMibParser.ConvLikeInfoCounter(
                                    Umbrella.PF.Control.UsbControl.PjlUtil.ConvHexString(result.ResultData)) !=
                                null)
                            {
                                data = DictionaryAdd(data, DeviceNotificationScenario.InfoMaintenanceRemain2Status(LogMibParser.ConvLikeInfoCounter(Umbrella.PF.Control.UsbControl.PjlUtil.ConvHexString(result.ResultData))));
                                getInfoCounterFlag = true;
                                continue;
                            }
                            Log.Error(
                                LogCategory.Control,
                                $"PJL Parse Error.(PJL ID: {result.ContentsId}) (ModelName:{modelName}, Serial Number:{serialNumber}, PJL Value:{result.ResultData})");
                            return new DeviceStatusScenarioResult(DeviceStatusScenarioStatus.InternalErrorUnknown);
                        }
                        else if (PjlId2StatusId[result.ContentsId] == "inktoner_bk_replacecount")
                        {
                            // BKトナーインクセンサーが複数存在するので、値が取得できていない or 空でない場合のみ値を編集する
                            if (!data.ContainsKey("inktoner_bk_replacecount") || (data["inktoner_bk_replacecount"] != string.Empty) == false)
                            {
                                // Two PJL ids map to inktoner_bk_replacecount; this writes only
                                // while the key is absent or holds an empty string, so a non-empty
                                // count from one id is not replaced by the other.
                                data[PjlId2StatusId[result.ContentsId]] = Umbrella.PF.Control.UsbControl.PjlUtil.AnalysisDinquire(result.ResultData);
                            }
                        }
                        else if (PjlIdContents.GetPjlCommandType(result.ContentsId) == "DINQUIRE")
                        {
                            data[PjlId2StatusId[result.ContentsId]] = Umbrella.PF.Control.UsbControl.PjlUtil.AnalysisDinquire(result.ResultData);
                        }
                        else if (PjlIdContents.GetPjlCommandType(result.ContentsId) == "INFO" || PjlIdContents.GetPjlCommandType(result.ContentsId) == "RVERSION")
                        {
                            data[PjlId2StatusId[result.ContentsId]] = Umbrella.PF.Control.UsbControl.PjlUtil.AnalysisInfo(result.ResultData);
                        }
                    }
                }
            }

            // Runs only when no info counter was parsed, and overwrites inktoner_bk_devicestatus
            // and drum_devicestatus even if the group-id expansion set them. For example, group id
            // 3 gives Bk toner NearEnded and drum Unknown, 9 gives drum Ended, and the untouched
            // -2 falls to default with both Unknown.
            if (!getInfoCounterFlag)
            {
                switch (ntfGroupId)
                {
                    case 0:
                    case -1:
                        data["inktoner_bk_devicestatus"] = "AppStatus.Stable";
                        data["drum_devicestatus"] = "AppStatus.Stable";
                        break;
                    case 1:
                    case 2:
                        data["inktoner_bk_devicestatus"] = "AppStatus.Unknown";
                        data["drum_devicestatus"] = "AppStatus.Unknown";
                        break;
                    case 3:
                        data["inktoner_bk_devicestatus"] = "AppStatus.NearEnded";
                        data["drum_devicestatus"] = "AppStatus.Unknown";
                        break;
                    case 4:
                        data["inktoner_bk_devicestatus"] = "AppStatus.Ended";
                        data["drum_devicestatus"] = "AppStatus.Unknown";
                        break;
                    case 9:
                        data["inktoner_bk_devicestatus"] = "AppStatus.Unknown";
                        data["drum_devicestatus"] = "AppStatus.Ended";
                        break;
                    default:
                        data["inktoner_bk_devicestatus"] = "AppStatus.Unknown";
                        data["drum_devicestatus"] = "AppStatus.Unknown";
                        break;
                }
            }

            // This is reached only by the per-id path and has the same debug-only handling of a
            // failed status write as the meter-read path.
            if (!PjlUtil.WriteStatus(pjlHandler))
            {
                Log.Debug(LogCategory.Control,"WriteStatus error(ModelName:" + modelName + ", Serial Number:" + serialNumber + ")");
            }
            return new DeviceStatusScenarioResult(data);
        }

        /// <summary>
        /// Merge dictionary
        /// </summary>
        /// <param name="master">master dictionary</param>
        /// <param name="add">add dictionay</param>
        /// <returns>margin dictionary</returns>
        private static Dictionary<string, string> DictionaryAdd(Dictionary<string, string> master, Dictionary<string, string> add)
        {
            // Mutates and returns master itself, so data = DictionaryAdd(data, ...) keeps the same
            // instance; on duplicate keys the value from add wins, and an empty add leaves master
            // unchanged.
            foreach (var pair in add)
            {
                master[pair.Key] = pair.Value;
            }
            return master;
        }
    }
}

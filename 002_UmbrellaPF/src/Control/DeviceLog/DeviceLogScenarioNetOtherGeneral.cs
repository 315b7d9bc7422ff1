/*
 * Reads a total printed-page count from a general network device over SNMP and returns it as a
 * device log. ScenarioNetOtherGeneral resolves the host to IPv4 and then gets the count in one of
 * two ways. It either sums the OIDs listed under key 1 of the total-counter list, or it finds the
 * index-table row whose text matches a configured key and reads the value-table row with the same
 * trailing index. The count is stored as total_pages_printed and returned under the Discovery key.
 * GetCounterMib offers both strategies as a helper, with dic caching table walks per OID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UCD = Umbrella.Common.Data;
using UCU = Umbrella.Common.Util;
using UCUCSNMP = Umbrella.Common.Util.CommonSnmpDef;
using UPCNW = Umbrella.PF.Control.Network;
using UPPNML = Umbrella.PF.Protocol.NetworkMp3;
using UPPSNMP = Umbrella.PF.Protocol.Snmp;

namespace Umbrella.PF.Control.DeviceLog
{
    public static class DeviceLogScenarioNetOtherGeneral
    {
        public static async Task<DeviceLogScenarioResult> ScenarioNetOtherGeneral(
            string address, string modelName, string serial,
            UCD.Common.Device.CharsetRfc3808 rfc,
            UCD.Common.Snmp.SnmpConfig cfg,
            UCD.OtherDeviceDefinitionData.OtherDeviceDefinitionData data)
        {

            // 取得データ
            var dic = new Dictionary<string, List<UPPSNMP.OidData>>();
            // 戻り値
            Dictionary<string, string> retDic = new Dictionary<string, string>();
            // retCollection receives the log under DeviceLogConstant.Discovery, while retDic is
            // returned as created, with no entries.
            Dictionary<string, Dictionary<string, string>> retCollection = new Dictionary<string, Dictionary<string, string>>();
            
            // ScenarioExecute
            decimal logcounter = 0;

            // SNMPManager取得
            var snmpRequest = new UPCNW.SnmpRequestProcess(cfg.Timeout, 0);
            // The wrapper is disposed when this block ends, so every SNMP call is awaited inside
            // it. A default CancellationToken can never be cancelled, so nothing here cancels the
            // requests.
            using (var snmpWrapper = new Snmp.SnmpManagerWrapperWithCancel(snmpRequest, new CancellationToken(), data.UsingSnmpProtocolProcessType, new UCU.Missing.BrilanixSnmpUtil()))
            {
                // AddressResolve
                try
                {
                    // ArgumentException and SocketException are caught here; other lookup errors
                    // propagate to the caller.
                    var entries = Dns.GetHostEntryAsync(address);
                    // Keeps only IPv4 results and uses the first one. If the lookup returns none,
                    // address keeps its original text.
                    var addressList = (await entries).AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToArray();
                    if (addressList.Length > 0)
                    {
                        address = addressList[0].ToString();
                    }
                }
                catch (ArgumentException)
                {
                    // IPアドレスの際はそのまま使用する。
                }
                catch (SocketException)
                {
                    // The address cannot be resolved, so it is used as given.
                }
                // AccountControlStart
                var counterControl = new Brilanix.DeviceLogCounter(
                    new UPCNW.SnmpWrapper(snmpWrapper, address, modelName, serial, 0, 100),
                    0,
                    false,
                    rfc);
                // TotalCounter専用OID
                var total = cfg.GetOidList(UPPNML.MasterLocation.DeviceLogCounterTotal);
                // The total list is keyed by the integer 1, while the information list below is
                // keyed by the string "4". When key 1 exists, its strategy is used and the
                // information list is not read.
                var Key1 = total.ContainsKey(1) ?  total[1] : null;
                if (Key1 != null)
                {
                    var count = 0;
                    var flg = false;
                    foreach (var oid in Key1)
                    {
                        var ret = await snmpWrapper.Get(address, oid, 0);
                        // A read counts only when the status is 0 and the text is an integer, and
                        // failed reads are skipped. Example: OIDs returning "100", an error and
                        // "25" give 125. If no read succeeds, flg stays false and logcounter
                        // remains 0.
                        if(ret.Item1 == 0 && int.TryParse(ret.Item2.StringValue, out var temp))
                        {
                            flg = true;
                            count += temp;
                        }
                    }
                    if (flg)
                        logcounter = count;
                }
                else
                {
                    // INFCounter専用OID
                    var information = cfg.GetOidList(UPPNML.MasterLocation.DeviceLogCounterInformation);
                    var SubKey4 = "4";
                    var Key4 = Enumerable.Contains(information.Keys, SubKey4) ?  information[SubKey4] : null;
                    if(Key4 != null)
                    {
                        foreach (var oidDict in Key4)
                        {
                            // Each configured entry supplies, in key order, the index table OID,
                            // the value table OID and the text to match in the index table.
                            string oid1 = oidDict.Keys.ElementAt(0);
                            string oid2 = oidDict.Keys.ElementAt(1);
                            string key = oidDict.Keys.ElementAt(2);
                            // Table walks are cached in dic by OID, so entries that share a table
                            // read it only once.
                            if (dic.ContainsKey(oid1) == false) // パフォーマンス対策
                            {
                                var indexTest = await snmpWrapper.GetTreeData(address, oid1);
                                // A failed walk ends the whole search through break, not just this
                                // entry, and logcounter stays 0.
                                if(indexTest.Item1 != 0) {
                                    // none paper info
                                    break;
                                }
                                dic.Add(oid1, indexTest.Item2);
                            }
                            if (dic.ContainsKey(oid2) == false) // パフォーマンス対策
                            {
                                var indexTest = await snmpWrapper.GetTreeData(address, oid2);
                                if (indexTest.Item1 != 0)
                                {
                                    // none paper info
                                    break;
                                }
                                dic.Add(oid2, indexTest.Item2);
                            }
                            // Both texts are trimmed before comparing. If no row matches, the next
                            // configured entry is tried.
                            var test = dic[oid1].FirstOrDefault(x => x.StringValue.Trim() == key.Trim());
                            if(test != null)
                            {
                                var index = test.Oid.LastIndexOf(".");
                                if(index == -1)
                                {
                                    // none paper info
                                    break;
                                }
                                // The suffix keeps its leading dot, for example ".3", so matching
                                // by trailing text does not confuse row 3 with row 13.
                                var oid =test.Oid.Substring(index, test.Oid.Length - index);
                                // int.Parse and First throw if the text is not an integer or if no
                                // row ends with the suffix. The first match ends the loop.
                                logcounter = int.Parse(dic[oid2].First(x => x.Oid.LastIndexOf(oid) == (x.Oid.Length - oid.Length)).StringValue);
                                break;
                            }
                        }
                    }
                }
                var logInfo = new Dictionary<string, string>();
                // Formatted with the invariant culture, so the text does not depend on the
                // machine's culture settings.
                logInfo["total_pages_printed"] = logcounter.ToString(System.Globalization.CultureInfo.InvariantCulture);
                counterControl.GetUsageReport(logInfo);
                counterControl.UsageReportToOldLog(logInfo);

                retCollection[DeviceLogConstant.Discovery] = logInfo;
                // AccountControlEnd
            }
            return new DeviceLogScenarioResult(retDic, retCollection);
        }

        // カウンタ値取得（インデックスなしOID優先、なければインデックス付きOIDの合計）
        public static async Task<string> GetCounterMib(
            List<string> oidList, List<string> indexOidList, List<string> valueOidList, List<string> keyList,
            Snmp.SnmpManagerWrapperWithCancel snmpWrapper, string address,
            Dictionary<string, List<UPPSNMP.OidData>> dic)
        {
            string result = null;
            var count = 0;
            // A non-empty direct OID list takes precedence. The index-table lists are used only
            // when all three are non-null, non-empty and of equal length, and null is returned
            // when neither condition holds.
            if (oidList != null && oidList.Count != 0)
            {
                result = await GetNonIndexCounterMib(oidList, snmpWrapper, address);
            }
            else if (indexOidList != null && valueOidList != null && keyList != null
                && indexOidList.Any()
                && indexOidList.Count == valueOidList.Count
                && indexOidList.Count == keyList.Count)
            {
                var getOk = false;
                for (var i = 0; i < indexOidList.Count; i++)
                {
                    // Null or non-integer results are skipped; if none succeed, the result is null
                    // rather than "0".
                    result = await GetIndexCounterMib(indexOidList[i], valueOidList[i], keyList[i], snmpWrapper, address, dic);
                    if (result != null && int.TryParse(result, out var value))
                    {
                        getOk = true;
                        count += value;
                    }
                }
                result = getOk ? count.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
            }
            return result;
        }

        // インデックスなしOIDの値を合計
        private static async Task<string> GetNonIndexCounterMib(List<string> list, Snmp.SnmpManagerWrapperWithCancel snmpWrapper, string address)
        {
            var count = 0;
            var getOk = false;
            foreach (var oid in list)
            {
                var ret = await snmpWrapper.Get(address, oid, 0);
                // Example: "40", a failed read and "2" give "42", while all failures give null.
                if (ret.Item1 == 0 && int.TryParse(ret.Item2.StringValue, out var value))
                {
                    getOk = true;
                    count += value;
                }
            }
            return getOk ? count.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        // インデックスOIDからキーに一致する行を探し、値OIDの値を取得
        private static async Task<string> GetIndexCounterMib(string indexOid, string valueOid, string key,
            Snmp.SnmpManagerWrapperWithCancel snmpWrapper, string address,
            Dictionary<string, List<UPPSNMP.OidData>> dic)
        {
            List<UPPSNMP.OidData> indexOidData;
            List<UPPSNMP.OidData> valueOidData;
            // dic is filled here and read by later calls, so passing the same instance across
            // calls avoids walking a table twice.
            if (!dic.TryGetValue(indexOid, out indexOidData)) // パフォーマンス対策
            {
                var indexResult = await snmpWrapper.GetTreeData(address, indexOid);
                if (indexResult.Item1 != 0)
                {
                    return null;
                }
                indexOidData = indexResult.Item2;
                dic.Add(indexOid, indexOidData);
            }
            if (!dic.TryGetValue(valueOid, out valueOidData)) // パフォーマンス対策
            {
                var valueResult = await snmpWrapper.GetTreeData(address, valueOid);
                if (valueResult.Item1 != 0)
                {
                    return null;
                }
                valueOidData = valueResult.Item2;
                dic.Add(valueOid, valueResult.Item2);
            }
            var found = indexOidData.FirstOrDefault(x => x.StringValue.Trim() == key.Trim());
            if (found == null)
            {
                return null;
            }
            var index = found.Oid.LastIndexOf(".", StringComparison.Ordinal);
            if (index == -1)
            {
                return null;
            }
            var oid = found.Oid.Substring(index, found.Oid.Length - index);
            // Returns the value text unparsed. First throws if no value row ends with the same
            // index suffix.
            return valueOidData.First(x => x.Oid.LastIndexOf(oid, StringComparison.Ordinal) == x.Oid.Length - oid.Length).StringValue;
        }
    }
}

/*
 * Reads, writes, walks and broadcasts SNMP values for a device through SnmpManager, picking
 * between SNMPv1, SNMPv2c and SNMPv3 and honoring a cancellation token. Get, Set, GetSync,
 * GetTreeData and GetV2V3 retry across versions and record in _priorityVersion which version
 * answered, so the next call starts with that version; the Ex variants retry on one fixed version.
 * Private workers each build their own SnmpManager, configure it through SnmpInit, send, wait and
 * convert the reply into OidData through the CreateMibResult helpers and OidDataToString. SNMPv3
 * engine id, boots and time read from a v3 reply are stored on the instance and written into the
 * next request, so later calls depend on earlier ones. Some v3 reports reset the engine id and
 * retry, while authentication-type reports end the call at once. Each result pairs a status code
 * with the converted values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.PF.Protocol.Snmp;

namespace Umbrella.PF.Control.Snmp
{
    public class SnmpManagerWrapperWithCancel : IDisposable
    {
        /// <summary>
        /// Connection and credential settings. The config-taking constructor replaces this with the
        /// caller's object; the other constructors keep a new SnmpConfig and at most change its
        /// timeout and retry count.
        /// </summary>
        private readonly SnmpConfig _config = new SnmpConfig();
        /// <summary>
        /// Checked before and after exchanges in the retry loops. The parameterless and timeout
        /// constructors leave it as the default token, which never signals cancellation.
        /// </summary>
        private readonly CancellationToken _cancelToken;
        /// <summary>
        /// SNMPv3 engine state. GetSnmpV3EngineInfo captures it after a v3 exchange, and
        /// SetSnmpV3EngineInfo sends it on the next request. It lives on the instance, so it
        /// carries over from one public call to the next.
        /// </summary>
        private int _v3AuthEngineBoots;
        private int _v3AuthEngineTime;
        /// <summary>
        /// Sized 12 only until the first v3 reply is captured. GetSnmpV3EngineInfo replaces both
        /// arrays with arrays sized to the lengths the manager reports.
        /// </summary>
        private byte[] _v3AuthEngineId = new byte[12];
        private byte[] _v3ContextEngineId = new byte[12];

        /// <summary>
        /// Never written after construction. EngineIdClear copies it into _v3AuthEngineId, so the
        /// next v3 request goes out with this starting id instead of the stored one.
        /// </summary>
        private readonly byte[] _v3AuthInitEngineId = new byte[12];
        /// <summary>
        /// Version that last gave a non-timeout answer. When both v1 and v3 are enabled and this
        /// equals SNMPV3, the retry loops try v3 first; in every other case they try v1 first.
        /// GetV2V3 also stores snmpV1Only here.
        /// </summary>
        private int _priorityVersion;
        /// <summary>
        /// Version the next SnmpManager is set up for. Each retry loop assigns it just before
        /// calling a worker, and SnmpInit and the engine-capture checks read it.
        /// </summary>
        private int _useSnmpVersion;
        /// <summary>
        /// Value GetV2V3 stores in _priorityVersion once a one-by-one v1 read succeeds. Later
        /// GetV2V3 calls then skip the v2c attempt.
        /// </summary>
        private static readonly int snmpV1Only = -1;

        /// <summary>
        /// Agent error-status values checked by Set(string, OidData). When v3 is enabled, a v1
        /// reply with either value does not end the call, and v3 is tried next.
        /// </summary>
        private const int ErrorStatusNoSuchName = 2;
        private const int ErrorStatusNoAccess = 6;
           
        /// <summary>
        /// Uses a default SnmpConfig and the default token. _useSnmpVersion stays 0 until a public
        /// method assigns it.
        /// </summary>
        public SnmpManagerWrapperWithCancel()
        {
        }

        /// <summary>
        /// Sets only the timeout and retransmit count. Retransmits decides how many rounds the
        /// retry loops run, with a minimum of one round.
        /// </summary>
        public SnmpManagerWrapperWithCancel(int timeout, int retry = 0)
        {
            _config.Timeout = timeout;
            _config.Retransmits = retry;
        }

        public SnmpManagerWrapperWithCancel(SnmpConfig config, CancellationToken cancelToken)
        {
            _config = config;
            // This is only the starting version; every retry loop overwrites it before each
            // exchange.
            _useSnmpVersion = _config.SnmpVer;
            _cancelToken = cancelToken;
        }      

        /// <summary>
        /// Finalizer path. Dispose(false) has an empty body, so nothing is done here.
        /// </summary>
        ~SnmpManagerWrapperWithCancel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Each SnmpManager is created and disposed inside the method that uses it, so this object
        /// holds nothing to release. Finalization is still suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Copies port, version and credentials from _config onto a manager according to
        /// _useSnmpVersion, then writes the stored v3 engine state. Callers set _useSnmpVersion
        /// first, and every worker calls this before LoadAsync or Load. Communities are set for v1
        /// and v2c, user-based security for v3, and bulk parameters for v2c and v3. A version
        /// matching none of these gets only the port, the version and the engine state.
        /// </summary>
        private void SnmpInit(SnmpManager p)
        {
            p.SnmpPort = _config.SnmpPort;
            p.SetVer(_useSnmpVersion);

            if (_useSnmpVersion == SnmpManager.SNMPV1 || _useSnmpVersion == SnmpManager.SNMPV2C)
            {
                p.SetWriteCommunity(_config.WriteCommunity);
                p.SetReadCommunity(_config.ReadCommunity);
            }
            else if (_useSnmpVersion == SnmpManager.SNMPV3)
            {
                p.SetV3AuthProto(_config.V3AuthProto);

                // Password mode gives the manager the text passwords. Key mode gives it the binary
                // keys and sets both passwords to empty strings.
                if (_config.KeyType == SnmpConfig.SnmpV3KeyType.PASSWORD)
                {
                    // Password
                    p.SetV3AuthPassword(_config.AuthenticationPassword);
                    p.SetV3PrivacyPassword(_config.PrivacyPassword);
                }
                else
                {
                    // Key
                    p.SetV3UsmAuthKey(_config.AuthenticationBinaryKey);
                    p.SetV3UsmPrivacyKey(_config.PrivacyBinaryKey);

                    p.SetV3AuthPassword(string.Empty);
                    p.SetV3PrivacyPassword(string.Empty);
                }

                p.SetV3UserName(_config.UserName);
                p.SetV3ContextName(_config.ContextName);
                p.SetV3PrivacyProto(_config.V3PrivacyProto);
                // Every v3 request asks for authentication, privacy and reports together,
                // whichever protocols are configured.
                p.SetV3GlobalDataMsgFlag(
                    SnmpManager.SNMP_MSG_FLAG_AUTH | SnmpManager.SNMP_MSG_FLAG_PRIV | SnmpManager.SNMP_MSG_FLAG_RPRT);
            }

            // Repetition settings are applied only for v2c and v3; bulk requests such as those
            // from GetTreeData use them.
            if (_useSnmpVersion == SnmpManager.SNMPV2C || _useSnmpVersion == SnmpManager.SNMPV3)
            {
                p.SetMaxRepetition(_config.MaxRepetitions);
                p.SetNonRepeaters(_config.NonRepeaters);
            }

            // Runs for every version, not only v3, so the stored engine state is written to each
            // manager this method sets up.
            SetSnmpV3EngineInfo(p);
        }

        /// <summary>
        /// Reads engine id, context engine id, boots and time from the manager's last received v3
        /// message into the fields. Each array is reallocated to the received length before
        /// copying; for example, a 17-byte engine id replaces the 12-byte array with a 17-byte one.
        /// Workers call this only when _useSnmpVersion is SNMPV3 and only after the reply was
        /// handled, and SnmpInit on the next call sends the values.
        /// </summary>
        private void GetSnmpV3EngineInfo(SnmpManager mng)
        {
            _v3AuthEngineId = new byte[mng.GetReceiveV3AuthEngineIdLen()];
            _v3ContextEngineId = new byte[mng.GetReceiveV3ContextEngineIdLen()];
            mng.GetRcvV3AuthEngineId(_v3AuthEngineId);
            mng.GetRcvV3ContextEngineId(_v3ContextEngineId);
            _v3AuthEngineBoots = mng.GetRcvV3AuthEngineBoots();
            _v3AuthEngineTime = mng.GetRcvV3AuthEngineTime();
        }

        /// <summary>
        /// Writes the stored engine state into a manager. SnmpInit calls this last, after version
        /// and credentials.
        /// </summary>
        private void SetSnmpV3EngineInfo(SnmpManager mng)
        {
            mng.SetV3AuthEngineId(_v3AuthEngineId);
            mng.SetV3ContextEngineId(_v3ContextEngineId);
            mng.SetV3AuthEngineBoots(_v3AuthEngineBoots);
            mng.SetV3AuthEngineTime(_v3AuthEngineTime);
        }

        /// <summary>
        /// Resets the stored engine id to a fresh copy of _v3AuthInitEngineId, taking the length
        /// from that field. Retry loops call this after a not-in-time-window or unknown-engine-id
        /// report, so the next round sends this id instead of the rejected one. Boots, time and the
        /// context engine id are not changed.
        /// </summary>
        private void EngineIdClear()
        {
            _v3AuthEngineId = new byte[_v3AuthInitEngineId.Length];
            Buffer.BlockCopy(_v3AuthInitEngineId, 0, _v3AuthEngineId, 0, _v3AuthInitEngineId.Length);
        }

        /// <summary>
        /// Reads each OID in its own request on the current _useSnmpVersion. There is no version
        /// fallback, no retry and no cancellation check. GetV2V3 uses this as its v1 path.
        /// </summary>
        public async Task<(int, List<OidData>)> GetOneByOne(string address, List<string> oids)
        {
            return await GetDataReal(address, oids);
        }

        /// <summary>
        /// Reuses one manager for all OIDs. For each OID it clears the previous OID and async list,
        /// reconfigures through SnmpInit and sends a request holding only that OID. A send failure
        /// records the OID with Status -1 and moves on. A report code or a timeout returns at once
        /// with the entries gathered so far; for OIDs A, B, C where B times out, the result is
        /// (Timeout, [A]). Any other non-NoError code is kept in ret, so the last one wins, and its
        /// entry is still added.
        /// </summary>
        private async Task<(int, List<OidData>)> GetDataReal(string address, IEnumerable<string> oidList)
        {
            var mibResult = new List<OidData>();
            var ret = 0;

            // The using block disposes the shared manager after the last OID or on any early
            // return.
            using (var p = new SnmpManager())
            {
                p.IpAddress = address;

                foreach (var oid in oidList)
                {
                    p.OidMessClear();
                    p.AsyncCallback = false;
                    p.want2get_oidmess = oid;

                    SnmpInit(p);

                    p.AsyncListClear();
                    // The async list is cleared and the send re-initialised for every OID, so the
                    // read of entry 0 below sees this OID's reply.
                    p.Async2SendInit(_config.Timeout);

                    if (await p.LoadAsync() != (int) SnmpError.NoError)
                    {
                        mibResult.Add(new OidData {Oid = oid, Status = -1});
                    }
                    else
                    {
                        await p.async2_wait();

                        // Index 0 because this request carries a single OID.
                        var result = CreateMibResult(0, oid, p);

                        // Codes from PR_UD to UNSUPTSECURITYLEVEL inclusive are treated as v3
                        // reports. They go back to the caller without sending the remaining OIDs.
                        if (result.Item1 <= SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL && result.Item1 >= SnmpManager.SNMP_RPRT_USM_PR_UD)
                        {
                            return (result.Item1, mibResult);
                        }

                        if (result.Item1 == (int) SnmpError.Timeout)
                        {
                            return (result.Item1, mibResult);
                        }

                        if (result.Item1 != (int) SnmpError.NoError)
                        {
                            ret = result.Item1;
                        }

                        mibResult.Add(result.Item2);
                    }
                }

                // Reached only when no OID ended the loop early. Engine state comes from the last
                // exchange on the shared manager.
                if (_useSnmpVersion == SnmpManager.SNMPV3)
                {
                    GetSnmpV3EngineInfo(p);
                }
            }

            return (ret, mibResult);
        }

        /// <summary>
        /// Sends all OIDs in one request and picks the version per round. It tries v3 then v1 when
        /// both are enabled and v3 answered last, otherwise v1 then v3. A round runs each enabled
        /// version once, and the loop runs max(1, Retransmits) rounds; with Retransmits 3 and both
        /// versions timing out, six requests go out. A v1 answer that is not a timeout is returned
        /// as is, errors included, and makes v1 the priority. If no round returns, the last code
        /// comes back with an empty list.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> Get(string address, List<string> oids)
        {
            var count = 0;
            // Returned unchanged when neither Snmpv1Enable nor Snmpv3Enable is set, because no
            // branch then overwrites it; the rounds still run.
            var ret = -99;
            var mibResult = new List<OidData>();

            do
            {
                _cancelToken.ThrowIfCancellationRequested();

                // v3 goes first only when both versions are enabled and v3 gave the last
                // non-timeout answer.
                if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpManager.SNMPV3)
                {
                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV3;
                        var res = await GetDataOnePacketReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        // A timeout falls through to v1. Not-in-time-window and unknown-engine-id
                        // reports reset the engine id and also fall through, so a later attempt
                        // sends the reset id. Security-level, unknown-user, wrong-digest and PR_UD
                        // reports end the call with a null list. Any other code, errors and
                        // exception syntaxes included, counts as an answer: v3 becomes the
                        // priority and the result is returned.
                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, List<OidData>>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return res;
                        }

                        ret = res.Item1;
                    }

                    // Reached in this round after v3 timed out or asked for an engine reset.
                    if (_config.Snmpv1Enable)
                    {
                        _cancelToken.ThrowIfCancellationRequested();

                        _useSnmpVersion = SnmpManager.SNMPV1;
                        var res = await GetDataOnePacketReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (res.Item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = SnmpManager.SNMPV1;
                            return res;
                        }

                        ret = res.Item1;
                    }

                    // One round is counted, whichever versions ran in it.
                    count++;
                }
                else
                {
                    // v1 first. Any result that is not a timeout ends the call and makes v1 the
                    // priority, so a device that answers v1 with an error status stays on v1.
                    if (_config.Snmpv1Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV1;
                        var res = await GetDataOnePacketReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (res.Item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = SnmpManager.SNMPV1;
                            return res;
                        }

                        ret = res.Item1;
                    }

                    // v3 runs only after v1 timed out, or when v1 is disabled, and handles reports
                    // the same way as the v3-first branch.
                    if (_config.Snmpv3Enable)
                    {
                        _cancelToken.ThrowIfCancellationRequested();

                        _useSnmpVersion = SnmpManager.SNMPV3;

                        var res = await GetDataOnePacketReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, List<OidData>>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return res;
                        }

                        ret = res.Item1;
                    }

                    count++;
                }
            } while (_config.Retransmits > count);

            if (_config.Retransmits == count && ret == (int) SnmpError.NoError)
            {
                Logger.Debug(LogCategory.Snmp,
                    $"GetDataOnePacket Retry {count} (address : {address}, oid : {string.Join(", ", oids)})");
            }

            return new Tuple<int, List<OidData>>(ret, mibResult);
        }

        /// <summary>
        /// Same single-packet read as Get, but fixed to snmpVer. There is no fallback, and
        /// _priorityVersion is not changed. Timeouts and engine-reset reports use up a round,
        /// authentication-type reports return a null list, and any other code returns the worker's
        /// result directly. If all max(1, Retransmits) rounds fail, the last code is returned with
        /// an empty list.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetEx(string address, List<string> oids, int snmpVer)
        {
            var count = 0;
            var mibResult = new List<OidData>();
            int ret;

            do
            {
                _cancelToken.ThrowIfCancellationRequested();

                _useSnmpVersion = snmpVer;

                var res = await GetDataOnePacketReal(address, oids);

                switch (res.Item1)
                {
                    case (int) SnmpError.Timeout:
                        break;

                    case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                    case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                        EngineIdClear();
                        break;

                    case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                    case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                    case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                    case SnmpManager.SNMP_RPRT_USM_PR_UD:
                        return new Tuple<int, List<OidData>>(res.Item1, null);

                    default:
                        return res;
                }

                count++;

                ret = res.Item1;
            } while (_config.Retransmits > count);

            if (_config.Retransmits == count && ret == (int) SnmpError.NoError)
            {
                Logger.Debug(LogCategory.Snmp,
                    $"GetDataOnePacket Retry {count} (address : {address}, oid : {string.Join(", ", oids)})");
            }

            return new Tuple<int, List<OidData>>(ret, mibResult);
        }

        /// <summary>
        /// Sends every OID in one request and reads each varbind back by its position, so reply
        /// index i belongs to oids[i]. A send failure returns its code with an empty list. During
        /// unpacking, a code in the report range returns at once with the entries converted so far.
        /// Other non-NoError codes are kept in ret, the last one winning, and every entry is added.
        /// For v3, engine state is captured only when the loop completes.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> GetDataOnePacketReal(string address, List<string> oids)
        {
            var mibResult = new List<OidData>();
            
            using (var p = new SnmpManager())
            {
                p.Async2SendInit(_config.Timeout);
                p.OidMessClear();
                p.AsyncCallback = false;
                p.IpAddress = address;
                // Each OID is assigned to want2get_oidmess in list order; the unpacking loop below
                // relies on that order matching the reply index.
                oids.ForEach(x => p.want2get_oidmess = x);

                SnmpInit(p);

                var ret = await p.LoadAsync();

                if (ret != (int) SnmpError.NoError)
                {
                    return new Tuple<int, List<OidData>>(ret, mibResult);
                }

                // The reply is read only after this wait completes.
                await p.async2_wait();

                // Pairs each OID with its position so CreateMibResult can pick varbind i; for [A,
                // B], index 1 is read as B's reply.
                foreach (var item in oids.Select((value, index) => new {value, index}))
                {
                    var result = CreateMibResult(item.index, item.value, p);

                    // A report code stops unpacking and returns the entries converted so far.
                    // Engine state is not captured on this path.
                    if (result.Item1 <= SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL && result.Item1 >= SnmpManager.SNMP_RPRT_USM_PR_UD)
                    {
                        return new Tuple<int, List<OidData>>(result.Item1, mibResult);
                    }

                    if (result.Item1 != (int) SnmpError.NoError)
                    {
                        ret = result.Item1;
                    }

                    mibResult.Add(result.Item2);
                }

                // Reached only after every varbind was unpacked without a report.
                if (_useSnmpVersion == SnmpManager.SNMPV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(ret, mibResult);
            }
        }

        /// <summary>
        /// Reads one OID with version fallback and returns only the first converted entry of the
        /// reply; a bulk reply with several varbinds yields only varbind 0. getType selects the
        /// request kind passed to LoadAsync, getnext by default. The version order, priority
        /// updates and report handling match Get(string, List&lt;string&gt;). Cancellation is
        /// checked only after each exchange, and when the rounds run out the result is (last code,
        /// null).
        /// </summary>
        public async Task<Tuple<int, OidData>> Get(string address, string oid, int getType = SnmpManager.GET_GETNEXT)
        {
            var count = 0;
            // Starts as NoError, so with neither version enabled the call ends as (NoError, null).
            var ret = (int) SnmpError.NoError;

            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpManager.SNMPV3)
                {
                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV3;

                        var res = await GetDataReal(address, oid, getType);

                        _cancelToken.ThrowIfCancellationRequested();

                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, OidData>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                // res.Item2?[0] is null when the worker returned no list, as after
                                // a failed send; otherwise it is the first entry only.
                                return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV1;

                        var res = await GetDataReal(address, oid, getType);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (res.Item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = SnmpManager.SNMPV1;
                            return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    count++;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV1;

                        var res = await GetDataReal(address, oid, getType);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (res.Item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = SnmpManager.SNMPV1;
                            return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV3;

                        var res = await GetDataReal(address, oid, getType);

                        _cancelToken.ThrowIfCancellationRequested();

                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, OidData>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    count++;
                }
            } while (_config.Retransmits > count);

            if (_config.Retransmits == count && ret == (int) SnmpError.NoError)
            {
                Logger.Debug(LogCategory.Snmp, $"Get API Retry {count} (address : {address}, oid : {oid})");
            }

            return new Tuple<int, OidData>(ret, null);
        }

        /// <summary>
        /// Fixed-version form of Get(string, string, int). It returns the worker's whole list
        /// instead of only the first entry. It returns (last code, null) once max(1, Retransmits)
        /// rounds end on timeouts or engine resets.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetEx(string address, string oid, int getType, int snmpVer)
        {
            var count = 0;

            // Assigned once before the loop; nothing inside the loop changes it.
            _useSnmpVersion = snmpVer;

            int ret;
            
            do
            {
                _cancelToken.ThrowIfCancellationRequested();

                var res = await GetDataReal(address, oid, getType);

                _cancelToken.ThrowIfCancellationRequested();

                switch (res.Item1)
                {
                    case (int) SnmpError.Timeout:
                        break;

                    case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                    case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                        EngineIdClear();
                        break;

                    case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                    case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                    case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                    case SnmpManager.SNMP_RPRT_USM_PR_UD:
                        return new Tuple<int, List<OidData>>(res.Item1, null);

                    default:
                        return res;
                }

                count++;

                ret = res.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(ret, null);
        }

        /// <summary>
        /// Builds one request for a single OID with the given request kind, waits, and unpacks
        /// every varbind of the reply through CreateMibResult(p, oid). A send failure returns
        /// (code, null). For v3, engine state is captured from this reply whatever its code, report
        /// included. After an engine-reset report, the caller's EngineIdClear then replaces the
        /// captured engine id, while the boots, time and context id from this reply remain.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> GetDataReal(string address, string oid,
            int getType = SnmpManager.GET_GETNEXT)
        {
            using (var p = new SnmpManager())
            {
                p.Async2SendInit(_config.Timeout);
                p.OidMessClear();
                p.AsyncCallback = false;
                p.IpAddress = address;
                p.want2get_oidmess = oid;

                SnmpInit(p);

                var ret = await p.LoadAsync(getType);

                if (ret != (int) SnmpError.NoError)
                {
                    return new Tuple<int, List<OidData>>(ret, null);
                }

                await p.async2_wait();

                // Unpacks every varbind in the reply, which for a bulk request can be several.
                var result = CreateMibResult(p, oid);

                if (result == null)
                {
                    return new Tuple<int, List<OidData>>((int) SnmpError.Timeout, null);
                }

                if (_useSnmpVersion == SnmpManager.SNMPV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(result.Item1, result.Item2);
            }
        }

        /// <summary>
        /// Maps the OID of a report's first varbind to a SnmpManager report code by exact string
        /// match against the six OIDs in the table. On a match it calls p.SetV3AuthData() before
        /// returning the code. An OID not in the table returns -99 and makes no call. The table is
        /// rebuilt on every call.
        /// </summary>
        private static int CheckReport(SnmpManager p, string oid)
        {
            var keyValue = new Dictionary<string, int>()
            {
                {"1.3.6.1.6.3.15.1.1.2.0", SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW},
                {"1.3.6.1.6.3.15.1.1.4.0", SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID},
                {"1.3.6.1.6.3.15.1.1.3.0", SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND},
                {"1.3.6.1.6.3.15.1.1.1.0", SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL},
                {"1.3.6.1.6.3.15.1.1.5.0", SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL},
                {"1.3.6.1.6.3.15.1.1.6.0", SnmpManager.SNMP_RPRT_USM_PR_UD}
            };

            // When nothing matches, FirstOrDefault gives a default pair whose Key is null, which
            // the next check tests.
            var data = keyValue.FirstOrDefault(x => x.Key == oid);

            if (data.Key == null)
            {
                return -99;
            }

            p.SetV3AuthData();

            return data.Value;
        }

        /// <summary>
        /// Unpacks the whole reply held as async entry 0. Each varbind is converted by
        /// OidDataToString and added in order until GetValue returns null. A noSuchObject,
        /// endOfMibView, noSuchInstance or null varbind sets ret to that syntax; with several such
        /// varbinds the last one decides the code, and all entries are still returned. A report
        /// returns the CheckReport code with a null list. An agent error status gives one entry for
        /// oid with that status, and a missing async entry gives one Timeout entry.
        /// </summary>
        private static Tuple<int, List<OidData>> CreateMibResult(SnmpManager p, string oid)
        {
            var ret = (int) SnmpError.NoError;
            var mibResult = new List<OidData>();
            var asyncData = new AsyncOidData();

            if (p.GetAsyncValue(0, ref asyncData) == (int) SnmpError.NoError)
            {
                if (asyncData.ErrSts == (int) SnmpError.NoError)
                {
                    var i = 0;
                    var data = asyncData.GetValue(i);

                    // Checked after reading varbind 0 because the report code is looked up from
                    // that varbind's OID.
                    if (p.GetRcvOperation() == SnmpManager.TYPE_REPORT)
                    {
                        return new Tuple<int, List<OidData>>(CheckReport(p, data.Oid), null);
                    }

                    while (data != null)
                    {
                        data = OidDataToString(data);

                        if (data.Status == SnmpManager.SNMP_SYNTAX_NOSUCHOBJECT ||
                            data.Status == SnmpManager.SNMP_SYNTAX_ENDOFMIBVIEW ||
                            data.Status == SnmpManager.SNMP_SYNTAX_NOSUCHINSTANCE ||
                            data.Status == SnmpManager.SNMP_SYNTAX_NULL)
                        {
                            // For these four syntaxes OidDataToString has just set Status to the
                            // same constant as Syntax, so ret takes that value.
                            ret = data.Syntax;
                        }

                        mibResult.Add(data);

                        i++;
                        data = asyncData.GetValue(i);
                    }
                }
                else
                {
                    // oid is the caller's requested OID and is used only for these error entries.
                    var oidResult = new OidData {Oid = oid, Status = asyncData.ErrSts};

                    mibResult.Add(oidResult);

                    ret = asyncData.ErrSts;
                }
            }
            else
            {
                var oidResult = new OidData {Oid = oid, Status = (int) SnmpError.Timeout};

                ret = (int) SnmpError.Timeout;

                mibResult.Add(oidResult);
            }

            return new Tuple<int, List<OidData>>(ret, mibResult);
        }

        /// <summary>
        /// Blocking counterpart of Get(string, string, int), with the same version order, priority
        /// updates and report handling. Each exchange goes through GetDataRealSync, and
        /// cancellation is also checked at the start of every round. When the rounds run out it
        /// returns (last code, null), or -99 with a null entry if neither version is enabled.
        /// </summary>
        public Tuple<int, OidData> GetSync(string address, string oid, int getType = SnmpManager.GET_GETNEXT)
        {
            var count = 0;
            var ret = -99;
            
            do
            {
                _cancelToken.ThrowIfCancellationRequested();

                if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpManager.SNMPV3)
                {
                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV3;

                        var res = GetDataRealSync(address, oid, getType);

                        _cancelToken.ThrowIfCancellationRequested();

                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, OidData>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        _cancelToken.ThrowIfCancellationRequested();

                        _useSnmpVersion = SnmpManager.SNMPV1;

                        var res = GetDataRealSync(address, oid, getType);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (res.Item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = SnmpManager.SNMPV1;
                            return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    count++;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV1;

                        var res = GetDataRealSync(address, oid, getType);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (res.Item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = SnmpManager.SNMPV1;
                            return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _cancelToken.ThrowIfCancellationRequested();

                        _useSnmpVersion = SnmpManager.SNMPV3;

                        var res = GetDataRealSync(address, oid, getType);

                        _cancelToken.ThrowIfCancellationRequested();

                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, OidData>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    count++;
                }
            } while (_config.Retransmits > count);

            return new Tuple<int, OidData>(ret, null);
        }

        /// <summary>
        /// Blocking, fixed-version counterpart of GetEx(string, string, int, int). It returns the
        /// worker's whole list on the first answer that is not a timeout or engine-reset report.
        /// </summary>
        public Tuple<int, List<OidData>> GetExSync(string address, string oid, int getType, int snmpVer)
        {
            var count = 0;

            _useSnmpVersion = snmpVer;

            int ret;
            
            do
            {
                _cancelToken.ThrowIfCancellationRequested();

                var res = GetDataRealSync(address, oid, getType);

                _cancelToken.ThrowIfCancellationRequested();

                switch (res.Item1)
                {
                    case (int) SnmpError.Timeout:
                        break;

                    case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                    case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                        EngineIdClear();
                        break;

                    case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                    case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                    case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                    case SnmpManager.SNMP_RPRT_USM_PR_UD:
                        return new Tuple<int, List<OidData>>(res.Item1, null);

                    default:
                        return res;
                }

                count++;

                ret = res.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(ret, null);
        }

        /// <summary>
        /// Sends one OID with the blocking Load, using RevTimeout instead of Async2SendInit, and
        /// unpacks the reply with CreateMibResultSync. A non-NoError Load result returns (code,
        /// null). Otherwise v3 engine state is captured from the reply before returning, whatever
        /// the unpacked code.
        /// </summary>
        private Tuple<int, List<OidData>> GetDataRealSync(string address, string oid,
            int getType = SnmpManager.GET_GETNEXT)
        {
            using (var p = new SnmpManager())
            {
                p.RevTimeout = _config.Timeout;
                p.OidMessClear();
                p.IpAddress = address;
                p.want2get_oidmess = oid;

                SnmpInit(p);

                var ret = p.Load(getType);

                if (ret != (int) SnmpError.NoError)
                {
                    return new Tuple<int, List<OidData>>(ret, null);
                }

                var result = CreateMibResultSync(p, oid);

                if (_useSnmpVersion == SnmpManager.SNMPV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(result.Item1, result.Item2);
            }
        }

        /// <summary>
        /// Fills StringValue and HexValue on the given entry and returns that same object, so the
        /// caller's varbind is changed in place. Numeric syntaxes print IntValue. Octet strings
        /// keep Ostring as text and add uppercase hex without dashes; bytes 0A FF give 0AFF. The
        /// four exception syntaxes copy themselves into Status and leave StringValue empty. Any
        /// other syntax uses Ostring, and HexValue stays empty except for octet strings.
        /// </summary>
        private static OidData OidDataToString(OidData data)
        {
            var stringData = string.Empty;
            var hexData = string.Empty;

            switch (data.Syntax)
            {
                case SnmpManager.SNMP_SYNTAX_INT:
                case SnmpManager.SNMP_SYNTAX_INT32:
                case SnmpManager.SNMP_SYNTAX_COUNTER32:
                case SnmpManager.SNMP_SYNTAX_GAUGE32:
                case SnmpManager.SNMP_SYNTAX_UINT32:
                    stringData = data.IntValue.ToString();
                    data.Status = (int) SnmpError.NoError;
                    break;

                case SnmpManager.SNMP_SYNTAX_OCTETS:
                    hexData = BitConverter.ToString(data.OstringByte).Replace("-", string.Empty);
                    stringData = data.Ostring;
                    data.Status = (int) SnmpError.NoError;
                    break;

                case SnmpManager.SNMP_SYNTAX_IPADDR:
                    stringData = data.Size == 4 ? string.Join(".", data.OstringByte) : data.Ostring;
                    data.Ostring = stringData;
                    data.Status = (int) SnmpError.NoError;
                    break;

                case SnmpManager.SNMP_SYNTAX_TIMETICKS:
                    // Timeticks count hundredths of a second, so 8640000 is one day, 360000 one
                    // hour and 6000 one minute. For 9012300: 1 day leaves 372300, 1 hour leaves
                    // 12300, 2 minutes leave 300, which is 3 seconds, printed as 1 days 1h:2m:3s.
                    // This branch leaves Status as it was.
                    var ticks = (uint) data.IntValue;
                    var days = ticks / 8640000;
                    var hours = (ticks % 8640000) / 360000;
                    var minutes = (ticks % 8640000 % 360000) / 6000;
                    var seconds = (ticks % 8640000 % 360000 % 6000) / 100;
                    stringData = days + " days " + hours + "h:" + minutes + "m:" + seconds + "s.";
                    break;

                case SnmpManager.SNMP_SYNTAX_NOSUCHOBJECT:
                    data.Status = SnmpManager.SNMP_SYNTAX_NOSUCHOBJECT;
                    break;

                case SnmpManager.SNMP_SYNTAX_NOSUCHINSTANCE:
                    data.Status = SnmpManager.SNMP_SYNTAX_NOSUCHINSTANCE;
                    break;

                case SnmpManager.SNMP_SYNTAX_ENDOFMIBVIEW:
                    data.Status = SnmpManager.SNMP_SYNTAX_ENDOFMIBVIEW;
                    break;

                case SnmpManager.SNMP_SYNTAX_NULL:
                    data.Status = SnmpManager.SNMP_SYNTAX_NULL;
                    break;

                default:
                    stringData = data.Ostring;
                    data.Status = (int) SnmpError.NoError;
                    break;
            }

            data.StringValue = stringData;
            data.HexValue = hexData;

            return data;
        }

        /// <summary>
        /// Blocking-path counterpart of CreateMibResult(p, oid). It reads the error status and
        /// varbinds directly from the manager after Load, with the same report handling,
        /// per-varbind conversion and exception-syntax codes. There is no timeout branch, because a
        /// failed Load has already returned in GetDataRealSync. An error status gives one entry for
        /// oid carrying that status.
        /// </summary>
        private static Tuple<int, List<OidData>> CreateMibResultSync(SnmpManager p, string oid)
        {
            var ret = (int) SnmpError.NoError;
            var mibResult = new List<OidData>();

            if (p.GetErrorStatus() == (int) SnmpError.NoError)
            {
                var i = 0;
                var data = p.GetValue(i);

                if (p.GetRcvOperation() == SnmpManager.TYPE_REPORT)
                {
                    return new Tuple<int, List<OidData>>(CheckReport(p, data.Oid), null);
                }

                while (data != null)
                {
                    data = OidDataToString(data);

                    if (data.Status == SnmpManager.SNMP_SYNTAX_NOSUCHOBJECT ||
                        data.Status == SnmpManager.SNMP_SYNTAX_ENDOFMIBVIEW ||
                        data.Status == SnmpManager.SNMP_SYNTAX_NOSUCHINSTANCE ||
                        data.Status == SnmpManager.SNMP_SYNTAX_NULL)
                    {
                        ret = data.Syntax;
                    }

                    mibResult.Add(data);

                    i++;
                    data = p.GetValue(i);
                }
            }
            else
            {
                var oidResult = new OidData {Oid = oid, Status = p.GetErrorStatus()};

                mibResult.Add(oidResult);

                ret = p.GetErrorStatus();
            }

            return new Tuple<int, List<OidData>>(ret, mibResult);
        }

        /// <summary>
        /// Unpacks only varbind id of the reply, for workers that read one OID per position. On
        /// success the returned entry is the converted varbind itself, carrying the OID the agent
        /// replied with. The new OidData for oid is returned only when there is no varbind at id
        /// (marked Timeout), the agent reported an error status, or no async entry exists. A report
        /// returns the CheckReport code with a null entry. An exception syntax becomes the returned
        /// code, as in the list form.
        /// </summary>
        private static Tuple<int, OidData> CreateMibResult(int id, string oid, SnmpManager p,
            int getType = SnmpManager.GET_GETNEXT)
        {
            var ret = (int) SnmpError.NoError;
            var mibResult = new OidData {Oid = oid};
            var asyncData = new AsyncOidData();

            if (p.GetAsyncValue(0, ref asyncData) == (int) SnmpError.NoError)
            {
                if (asyncData.ErrSts == (int) SnmpError.NoError)
                {
                    var data = asyncData.GetValue(id);

                    if (data != null)
                    {
                        if (p.GetRcvOperation() == SnmpManager.TYPE_REPORT)
                        {
                            return new Tuple<int, OidData>(CheckReport(p, data.Oid), null);
                        }

                        if (getType == SnmpManager.GET_GETBULK)
                            mibResult.Oid = data.Oid;

                        mibResult.Syntax = data.Syntax;

                        // mibResult now refers to the converted reply varbind, so its Oid is the
                        // one the agent sent.
                        mibResult = OidDataToString(data);

                        if (data.Status == SnmpManager.SNMP_SYNTAX_NOSUCHOBJECT ||
                            data.Status == SnmpManager.SNMP_SYNTAX_ENDOFMIBVIEW ||
                            data.Status == SnmpManager.SNMP_SYNTAX_NOSUCHINSTANCE ||
                            data.Status == SnmpManager.SNMP_SYNTAX_NULL)
                        {
                            ret = data.Syntax;
                        }
                    }
                    else
                    {
                        ret = (int) SnmpError.Timeout;
                        mibResult.Status = (int) SnmpError.Timeout;
                    }
                }
                else
                {
                    mibResult.Status = asyncData.ErrSts;

                    ret = asyncData.ErrSts;
                }
            }
            else
            {
                ret = (int) SnmpError.Timeout;
                mibResult.Status = (int) SnmpError.Timeout;
            }

            return new Tuple<int, OidData>(ret, mibResult);
        }

        /// <summary>
        /// Writes one value with version fallback, wrapping it in a one-element list for
        /// SetDataReal and returning only the first entry of the reply. It follows the rules of
        /// Get(string, List&lt;string&gt;) with one addition in the v1-first branch. When v3 is
        /// enabled, a v1 reply of noSuchName or noAccess does not end the call, and v3 is tried in
        /// the same round. The v3-first branch has no such exception.
        /// </summary>
        public async Task<Tuple<int, OidData>> Set(string address, OidData oid)
        {
            var count = 0;
            var ret = -99;
            var oids = new List<OidData> {oid};

            do
            {
                _cancelToken.ThrowIfCancellationRequested();

                if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpManager.SNMPV3)
                {
                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV3;

                        var res = await SetDataReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, OidData>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        _cancelToken.ThrowIfCancellationRequested();

                        _useSnmpVersion = SnmpManager.SNMPV1;

                        var res = await SetDataReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (res.Item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = SnmpManager.SNMPV1;
                            return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    count++;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV1;

                        var res = await SetDataReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (res.Item1 != (int) SnmpError.Timeout)
                        {
                            // Reads as (not noSuchName and not noAccess) or v3 disabled, since &&
                            // binds tighter than ||. A v1 reply of 6 with v3 enabled skips the
                            // return, ret becomes 6 and v3 is tried; if v3 then times out, ret
                            // becomes Timeout.
                            if (res.Item1 != ErrorStatusNoSuchName &&
                                res.Item1 != ErrorStatusNoAccess ||
                                !_config.Snmpv3Enable)
                            {
                                _priorityVersion = SnmpManager.SNMPV1;
                                return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                            }
                        }

                        ret = res.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _cancelToken.ThrowIfCancellationRequested();

                        _useSnmpVersion = SnmpManager.SNMPV3;

                        var res = await SetDataReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, OidData>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return new Tuple<int, OidData>(res.Item1, res.Item2?[0]);
                        }

                        ret = res.Item1;
                    }

                    count++;
                }
            } while (_config.Retransmits > count);

            return new Tuple<int, OidData>(ret, null);
        }

        /// <summary>
        /// Fixed-version write of one value, with no fallback and no change to _priorityVersion.
        /// Engine-reset reports and timeouts use up a round, and authentication-type reports return
        /// a null entry. Any other code returns the first entry of the reply.
        /// </summary>
        public async Task<Tuple<int, OidData>> SetEx(string address, OidData oid, int snmpVer)
        {
            var count = 0;
            var oids = new List<OidData> {oid};

            int ret;
            
            do
            {
                _cancelToken.ThrowIfCancellationRequested();

                _useSnmpVersion = snmpVer;

                var result = await SetDataReal(address, oids);

                _cancelToken.ThrowIfCancellationRequested();

                switch (result.Item1)
                {
                    case (int) SnmpError.Timeout:
                        break;

                    case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                    case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                        EngineIdClear();
                        break;

                    case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                    case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                    case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                    case SnmpManager.SNMP_RPRT_USM_PR_UD:
                        return new Tuple<int, OidData>(result.Item1, null);

                    default:
                        return new Tuple<int, OidData>(result.Item1, result.Item2?[0]);
                }

                count++;

                ret = result.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, OidData>(ret, null);
        }

        /// <summary>
        /// Writes all values in one request, with the same version order, priority updates and
        /// report handling as Get(string, List&lt;string&gt;). Unlike Set(string, OidData), any v1
        /// reply that is not a timeout ends the call, error statuses included. The reply list is
        /// returned as SetDataReal built it.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> Set(string address, List<OidData> oids)
        {
            var count = 0;
            var ret = -99;

            do
            {
                _cancelToken.ThrowIfCancellationRequested();

                if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpManager.SNMPV3)
                {
                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV3;

                        var res = await SetDataReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();
                        
                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, List<OidData>>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return res;
                        }

                        ret = res.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        _cancelToken.ThrowIfCancellationRequested();

                        _useSnmpVersion = SnmpManager.SNMPV1;

                        var res = await SetDataReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (res.Item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = SnmpManager.SNMPV1;
                            return res;
                        }

                        ret = res.Item1;
                    }

                    count++;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV1;

                        var res = await SetDataReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (res.Item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = SnmpManager.SNMPV1;
                            return res;
                        }

                        ret = res.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _cancelToken.ThrowIfCancellationRequested();

                        _useSnmpVersion = SnmpManager.SNMPV3;

                        var res = await SetDataReal(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, List<OidData>>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return res;
                        }

                        ret = res.Item1;
                    }

                    count++;
                }
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(ret, null);
        }

        /// <summary>
        /// Fixed-version form of Set(string, List&lt;OidData&gt;). It returns the worker's result
        /// on the first answer that is not a timeout or engine-reset report. It returns (last code,
        /// null) when max(1, Retransmits) rounds pass without one.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> SetEx(string address, List<OidData> oids, int snmpVer)
        {
            var count = 0;
            int ret;

            do
            {
                _cancelToken.ThrowIfCancellationRequested();

                _useSnmpVersion = snmpVer;

                var result = await SetDataReal(address, oids);

                _cancelToken.ThrowIfCancellationRequested();

                switch (result.Item1)
                {
                    case (int) SnmpError.Timeout:
                        break;

                    case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                    case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                        EngineIdClear();
                        break;

                    case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                    case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                    case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                    case SnmpManager.SNMP_RPRT_USM_PR_UD:
                        return new Tuple<int, List<OidData>>(result.Item1, null);

                    default:
                        return result;
                }

                count++;

                ret = result.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(ret, null);
        }

        /// <summary>
        /// Sends every value as one set request and unpacks the whole reply through
        /// CreateMibResult(p, oid). The first value's OID names any error entry, so oids needs at
        /// least one item. Engine-reset reports return a null list at once, before engine capture.
        /// Any other report code or error is returned as the code with the unpacked list, and for
        /// v3 engine state is captured from the reply.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> SetDataReal(string address, List<OidData> oids)
        {
            using (var p = new SnmpManager())
            {
                p.Async2SendInit(_config.Timeout);
                p.IpAddress = address;
                p.OidMessClear();
                p.AsyncCallback = false;

                // SnmpInit runs before the values are added here, while the read workers add OIDs
                // first; either way, setup finishes before LoadAsync.
                SnmpInit(p);

                oids.ForEach(x => p.SetOidMess(x));

                var ret = await p.LoadAsync(SnmpManager.GET_TYPE_SET);

                if (ret != (int) SnmpError.NoError)
                {
                    return new Tuple<int, List<OidData>>(ret, null);
                }

                await p.async2_wait();

                // Only oids[0].Oid is passed; it names the entry made for an error status or a
                // timeout.
                var result = CreateMibResult(p, oids[0].Oid);

                if (result.Item1 == SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW ||
                    result.Item1 == SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID)
                {
                    return new Tuple<int, List<OidData>>(result.Item1, null);
                }

                if (result.Item1 != (int) SnmpError.NoError)
                {
                    ret = result.Item1;
                }

                if (_useSnmpVersion == SnmpManager.SNMPV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(ret, result.Item2);
            }
        }

        /// <summary>
        /// Writes each value in its own request on the current _useSnmpVersion, without fallback,
        /// retry or cancellation checks.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> SetOneByOne(string address, List<OidData> oids)
        {
            return await SetDataRealOneByOne(address, oids);
        }
        
        /// <summary>
        /// Write mirror of GetDataReal. One manager is reused, each value gets its own set request,
        /// and a send failure records Status -1 for that OID and continues. Other codes are kept in
        /// ret, the last one winning. Only the two engine-reset reports stop the loop, returning
        /// the entries gathered so far; unlike the read version, a timeout does not stop it.
        /// Async2SendInit runs once before the loop, not per value.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> SetDataRealOneByOne(string address, List<OidData> oids)
        {
            var mibResult = new List<OidData>();
            var ret = 0;
            
            using (var p = new SnmpManager())
            {
                p.Async2SendInit(_config.Timeout);
                p.IpAddress = address;

                foreach (var oid in oids)
                {
                    p.OidMessClear();
                    p.AsyncCallback = false;
                    p.SetOidMess(oid);

                    // Runs for each value on the reused manager, writing the stored engine state
                    // each time.
                    SnmpInit(p);
                    // Cleared per value so the read of entry 0 below sees this request's reply.
                    p.AsyncListClear();

                    if (await p.LoadAsync(SnmpManager.GET_TYPE_SET) !=
                        (int) SnmpError.NoError)
                    {
                        mibResult.Add(new OidData {Oid = oid.Oid, Status = -1});
                    }
                    else
                    {
                        await p.async2_wait();

                        // Index 0 because each request holds a single value.
                        var result = CreateMibResult(0, oid.Oid, p);

                        if (result.Item1 == SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW ||
                            result.Item1 == SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID)
                        {
                            return new Tuple<int, List<OidData>>(result.Item1, mibResult);
                        }

                        if (result.Item1 != (int) SnmpError.NoError)
                        {
                            ret = result.Item1;
                        }

                        mibResult.Add(result.Item2);
                    }
                }

                if (_useSnmpVersion == SnmpManager.SNMPV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(ret, mibResult);
            }
        }

        /// <summary>
        /// Walks the subtree under startOid one step at a time. Each step sends a bulk request (a
        /// getnext request in the v1 branches) for
        /// nextOid through Get, which passes back only the first varbind of the reply, and that
        /// varbind's OID becomes the next request. Version choice and per-request retries happen
        /// inside Get; this loop only decides how many times Get is called per step. count is never
        /// reset between steps, so once the total reaches Retransmits, any later step whose calls
        /// time out gets a single round.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetTreeData(string address, string startOid)
        {
            var count = 0;
            var mibresult = new List<OidData>();
            // With UseBulk off, the v3 branches send nothing and test whatever tree holds. On the
            // first step that is this Timeout; on later steps it is the previous step's result.
            var tree = new Tuple<int, OidData>((int) SnmpError.Timeout, null);

            int ret;
            var nextOid = startOid;
            
            // Outer loop: one step per iteration, each step adding at most one entry.
            while (true)
            {
                // Inner loop: calls Get until some version answers without a timeout or the limit
                // is reached. Get retries on its own, so each call here can already send several
                // requests.
                while (true)
                {
                    _cancelToken.ThrowIfCancellationRequested();

                    if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpManager.SNMPV3)
                    {
                        if (_config.Snmpv3Enable)
                        {
                            if (_config.UseBulk)
                            {
                                tree = await Get(address, nextOid, SnmpManager.GET_GETBULK);

                                _cancelToken.ThrowIfCancellationRequested();
                            }

                            if (tree.Item1 != (int) SnmpError.Timeout)
                            {
                                _priorityVersion = SnmpManager.SNMPV3;
                                break;
                            }
                        }

                        if (_config.Snmpv1Enable)
                        {
                            _cancelToken.ThrowIfCancellationRequested();

                            // Get picks the version itself, so this getnext call can still go out
                            // over v3 if v1 times out inside Get.
                            tree = await Get(address, nextOid, SnmpManager.GET_GETNEXT);

                            _cancelToken.ThrowIfCancellationRequested();

                            if (tree.Item1 != (int) SnmpError.Timeout)
                            {
                                _priorityVersion = SnmpManager.SNMPV1;
                                break;
                            }
                        }

                        count++;
                    }
                    else
                    {
                        if (_config.Snmpv1Enable)
                        {
                            tree = await Get(address, nextOid, SnmpManager.GET_GETNEXT);

                            _cancelToken.ThrowIfCancellationRequested();

                            if (tree.Item1 != (int) SnmpError.Timeout)
                            {
                                _priorityVersion = SnmpManager.SNMPV1;
                                break;
                            }
                        }

                        if (_config.Snmpv3Enable)
                        {
                            _cancelToken.ThrowIfCancellationRequested();

                            if (_config.UseBulk)
                            {
                                tree = await Get(address, nextOid, SnmpManager.GET_GETBULK);

                                _cancelToken.ThrowIfCancellationRequested();
                            }

                            if (tree.Item1 != (int) SnmpError.Timeout)
                            {
                                _priorityVersion = SnmpManager.SNMPV3;
                                break;
                            }
                        }

                        count++;
                    }

                    // Checked after each full round, so every step runs at least one round.
                    if (_config.Retransmits <= count)
                    {
                        break;
                    }
                }

                // Stops on any code other than NoError, including a timeout and exception syntaxes
                // such as endOfMibView that Get passes back as its code; because of the || order,
                // tree.Item2 is read only when the code is NoError. It also stops when the
                // returned OID equals the one requested or no longer begins with startOid. Walking
                // from 1.3.6.1.2.1.1 and getting 1.3.6.1.2.1.2.1.0 back stops without adding that
                // entry.
                ret = tree.Item1;

                if (ret != (int) SnmpError.NoError || nextOid == tree.Item2.Oid ||
                    tree.Item2.Oid.IndexOf(startOid, StringComparison.Ordinal) != 0)
                {
                    break;
                }

                // The entry is kept and its OID becomes the next request, so the walk moves
                // forward one varbind per step.
                mibresult.Add(tree.Item2);
                nextOid = tree.Item2.Oid;
            }

            return new Tuple<int, List<OidData>>(ret, mibresult);
        }

        /// <summary>
        /// Overload that broadcasts to a single address.
        /// </summary>
        public List<AsyncOidData> BroadcastGet(string broadcast, List<string> oids)
        {
            var list = new List<string> {broadcast};

            return BroadcastGet(list, oids);
        }

        /// <summary>
        /// Sends the read request from every local IPv4 address of this host to every broadcast
        /// address in parallel, then gathers all answers. Two broadcast addresses on a host with
        /// three IPv4 addresses start six tasks, each with its own manager bound to one local
        /// address. Only the read community is set, and neither SnmpInit nor the cancellation token
        /// is used. The call blocks in Task.WaitAll until every task has finished.
        /// </summary>
        public List<AsyncOidData> BroadcastGet(List<string> broadcastList, List<string> oids)
        {
            var snmps = new List<SnmpManager>();
            var strHostName = Dns.GetHostName();

            // Local addresses come from resolving this host's own name through Dns, keeping only
            // IPv4. If none are found, no task runs and the result is empty.
            var ipList = Dns.GetHostAddresses(strHostName)
                .Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToList();

            Task.WaitAll(broadcastList.SelectMany(broadcast => ipList, (broadcast, ip) => Task.Run(() =>
            {
                var p = new SnmpManager {RevTimeout = _config.Timeout};
                p.SetReadCommunity(_config.ReadCommunity);
                oids.ForEach(x => p.want2get_oidmess = x);
                p.SpecifynicIpAddress = ip.ToString();
                // The wait is _config.Timeout divided by 1000 in integer arithmetic, so 2500 gives
                // 2 and any value below 1000 gives 0.
                p.BroadCastLoad(broadcast, _config.Timeout / 1000);
                // The tasks add to one list at the same time, so each add is done under a lock on
                // that list.
                lock (snmps)
                {
                    snmps.Add(p);
                }
            })).ToArray());

            var result = new List<AsyncOidData>();

            // Runs only after all tasks ended. Each manager's values are copied out before it is
            // disposed, and list order follows the order in which the tasks added their managers.
            foreach (var item in snmps)
            {
                result.AddRange(item.GetBroadCastAllValue());
                item.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Overload that writes to a single broadcast address.
        /// </summary>
        public List<AsyncOidData> BroadcastSet(string broadcast, List<OidData> oids)
        {
            var list = new List<string> {broadcast};

            return BroadcastSet(list, oids);
        }

        /// <summary>
        /// Write counterpart of BroadcastGet, with the same fan-out over broadcast addresses and
        /// local IPv4 addresses. Each manager gets the write community and the values, and
        /// BroadCastLoadSet sends them.
        /// </summary>
        public List<AsyncOidData> BroadcastSet(IEnumerable<string> broadcastList, List<OidData> oids)
        {
            var snmps = new List<SnmpManager>();
            var strHostName = Dns.GetHostName();

            var ipList = Dns.GetHostAddresses(strHostName)
                .Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToList();

            Task.WaitAll(broadcastList.SelectMany(broadcast => ipList, (broadcast, ip) => Task.Run(() =>
            {
                var p = new SnmpManager {RevTimeout = _config.Timeout};
                p.SetWriteCommunity(_config.WriteCommunity);
                oids.ForEach(x => p.SetOidMess(x));
                p.SpecifynicIpAddress = ip.ToString();
                // Same integer division by 1000 as in BroadcastGet.
                p.BroadCastLoadSet(broadcast, _config.Timeout / 1000);
                lock (snmps)
                {
                    snmps.Add(p);
                }
            })).ToArray());

            var result = new List<AsyncOidData>();

            foreach (var item in snmps)
            {
                result.AddRange(item.GetBroadCastAllValue());
                item.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Reads all OIDs with a three-way fallback. When v1 is enabled, it first sends one v2c
        /// packet unless _priorityVersion holds snmpV1Only; if that times out, it reads the OIDs
        /// one by one over v1 through GetOneByOne. A v2c answer stores SNMPV1 as the priority, so
        /// the next call tries v2c again. A one-by-one answer stores snmpV1Only, so later calls go
        /// straight to one-by-one v1. v3 is handled as in Get(string, List&lt;string&gt;), through
        /// GetDataOnePacketRealV2V3.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetV2V3(string address, List<string> oids)
        {
            var count = 0;
            var ret = -99;
            
            var mibResult = new List<OidData>();
            
            do
            {
                _cancelToken.ThrowIfCancellationRequested();

                if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpManager.SNMPV3)
                {
                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpManager.SNMPV3;
                        var res = await GetDataOnePacketRealV2V3(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, List<OidData>>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return res;
                        }

                        ret = res.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        // Skipped once an earlier call settled on one-by-one v1.
                        if (_priorityVersion != snmpV1Only)
                        {
                            _cancelToken.ThrowIfCancellationRequested();

                            _useSnmpVersion = SnmpManager.SNMPV2C;
                            var resV2 = await GetDataOnePacketRealV2V3(address, oids);

                            _cancelToken.ThrowIfCancellationRequested();

                            if (resV2.Item1 != (int) SnmpError.Timeout)
                            {
                                _priorityVersion = SnmpManager.SNMPV1;
                                return resV2;
                            }
                        }
                        
                        _cancelToken.ThrowIfCancellationRequested();
                        
                        _useSnmpVersion = SnmpManager.SNMPV1;
                        // GetOneByOne returns a value tuple, unpacked here. Any code other than
                        // Timeout ends the call, including a report code that stopped it partway
                        // and left a shorter list.
                        var (item1, item2) = await GetOneByOne(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        if (item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = snmpV1Only;
                            return new Tuple<int, List<OidData>>(item1, item2);
                        }

                        ret = item1;
                    }

                    count++;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        if (_priorityVersion != snmpV1Only)
                        {
                            _useSnmpVersion = SnmpManager.SNMPV2C;
                            var resV2 = await GetDataOnePacketRealV2V3(address, oids);

                            _cancelToken.ThrowIfCancellationRequested();

                            if (resV2.Item1 != (int) SnmpError.Timeout)
                            {
                                _priorityVersion = SnmpManager.SNMPV1;
                                return resV2;
                            }
                        }

                        _cancelToken.ThrowIfCancellationRequested();

                        _useSnmpVersion = SnmpManager.SNMPV1;
                        var (item1, item2) = await GetOneByOne(address, oids);

                        if (item1 != (int) SnmpError.Timeout)
                        {
                            _priorityVersion = snmpV1Only;
                            return new Tuple<int, List<OidData>>(item1, item2);
                        }

                        ret = item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _cancelToken.ThrowIfCancellationRequested();

                        _useSnmpVersion = SnmpManager.SNMPV3;
                        var res = await GetDataOnePacketRealV2V3(address, oids);

                        _cancelToken.ThrowIfCancellationRequested();

                        switch (res.Item1)
                        {
                            case (int) SnmpError.Timeout:
                                break;

                            case SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW:
                            case SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID:
                                EngineIdClear();
                                break;

                            case SnmpManager.SNMP_RPRT_USM_UNSUPTSECURITYLEVEL:
                            case SnmpManager.SNMP_RPRT_USM_USER_NOTFOUND:
                            case SnmpManager.SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL:
                            case SnmpManager.SNMP_RPRT_USM_PR_UD:
                                return new Tuple<int, List<OidData>>(res.Item1, null);

                            default:
                                _priorityVersion = SnmpManager.SNMPV3;
                                return res;
                        }

                        ret = res.Item1;
                    }

                    count++;
                }
            } while (_config.Retransmits > count);
            
            if (_config.Retransmits == count && ret == (int) SnmpError.NoError)
            {
                Logger.Debug(LogCategory.Snmp,
                    $"GetDataOnePacket Retry {count} (address : {address}, oid : {string.Join(", ", oids)})");
            }

            return new Tuple<int, List<OidData>>(ret, mibResult);
        }

        /// <summary>
        /// Single-packet read used by GetV2V3 for v2c and v3. It differs from GetDataOnePacketReal
        /// in two ways. Only not-in-time-window and unknown-engine-id reports stop the loop early.
        /// Entries are unpacked by CreateMibResultV2V3, which does not turn exception syntaxes into
        /// a code, so a noSuchObject varbind keeps that Status while the overall code can stay
        /// NoError.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> GetDataOnePacketRealV2V3(string address, List<string> oids)
        {
            var mibResult = new List<OidData>();
            
            using (var p = new SnmpManager())
            {
                p.Async2SendInit(_config.Timeout);
                p.OidMessClear();
                p.AsyncCallback = false;
                p.IpAddress = address;
                oids.ForEach(x => p.want2get_oidmess = x);

                SnmpInit(p);

                var ret = await p.LoadAsync();

                if (ret != (int) SnmpError.NoError)
                {
                    return new Tuple<int, List<OidData>>(ret, mibResult);
                }

                await p.async2_wait();

                foreach (var item in oids.Select((value, index) => new {value, index}))
                {
                    var result = CreateMibResultV2V3(item.index, item.value, p);

                    // Other report codes do not stop here; their code is kept in ret and the loop
                    // moves to the next index.
                    if (result.Item1 == SnmpManager.SNMP_RPRT_USM_NOTINTIMEWINDOW ||
                        result.Item1 == SnmpManager.SNMP_RPRT_USM_UNKNOWNENGINEID)
                    {
                        return new Tuple<int, List<OidData>>(result.Item1, mibResult);
                    }

                    if (result.Item1 != (int) SnmpError.NoError)
                    {
                        ret = result.Item1;
                    }

                    mibResult.Add(result.Item2);
                }

                if (_useSnmpVersion == SnmpManager.SNMPV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(ret, mibResult);
            }
        }

        /// <summary>
        /// Same as CreateMibResult(int, string, SnmpManager, int), except that a noSuchObject,
        /// noSuchInstance, endOfMibView or null varbind leaves the returned code at NoError. The
        /// exception shows only in the entry's Status, set by OidDataToString.
        /// </summary>
        private static Tuple<int, OidData> CreateMibResultV2V3(int id, string oid, SnmpManager p,
            int getType = SnmpManager.GET_GETNEXT)
        {
            var ret = (int) SnmpError.NoError;
            var mibResult = new OidData {Oid = oid};
            var asyncData = new AsyncOidData();

            if (p.GetAsyncValue(0, ref asyncData) == (int) SnmpError.NoError)
            {
                if (asyncData.ErrSts == (int) SnmpError.NoError)
                {
                    var data = asyncData.GetValue(id);

                    if (data != null)
                    {
                        if (p.GetRcvOperation() == SnmpManager.TYPE_REPORT)
                        {
                            return new Tuple<int, OidData>(CheckReport(p, data.Oid), null);
                        }

                        if (getType == SnmpManager.GET_GETBULK)
                            mibResult.Oid = data.Oid;

                        mibResult.Syntax = data.Syntax;

                        // mibResult now refers to the converted reply varbind itself, carrying the
                        // OID the agent sent.
                        mibResult = OidDataToString(data);
                    }
                    else
                    {
                        ret = (int) SnmpError.Timeout;
                        mibResult.Status = (int) SnmpError.Timeout;
                    }
                }
                else
                {
                    mibResult.Status = asyncData.ErrSts;

                    ret = asyncData.ErrSts;
                }
            }
            else
            {
                ret = (int) SnmpError.Timeout;
                mibResult.Status = (int) SnmpError.Timeout;
            }

            return new Tuple<int, OidData>(ret, mibResult);
        }
    }
}

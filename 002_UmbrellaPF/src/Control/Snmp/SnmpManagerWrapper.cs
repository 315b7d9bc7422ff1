/*
 * Wraps a lower-level SnmpManager to run SNMP get, get-next, set, subtree walks and broadcast
 * requests against devices, choosing between community-based versions and v3 and retrying on
 * timeouts. The public Get, Set, GetV2V3 and GetTreeData methods loop over passes, pick a version
 * from _priorityVersion, and hand each attempt to a private *Real method. Each *Real method builds
 * a fresh SnmpManager, configures it through SnmpInit, sends, waits, and turns the reply into
 * OidData through CreateMibResult and OidDataToString. The *Ex methods force one version with no
 * fallback. For v3, the engine ID, boots and time from each reply are cached in fields and fed
 * into the next request, and report errors about an unknown engine or time window clear the cached
 * engine ID before the next attempt. Results are (code, data) pairs in which 0 means success,
 * positive codes come from SNMP error-status or value syntax, and negative codes mean timeouts,
 * send failures or v3 report errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.PF.Protocol.Snmp;

namespace Umbrella.PF.Control.Snmp
{
    /// <summary>
    /// An instance keeps state between calls: the version for the next send, the version that last
    /// got a reply, and the v3 engine values. Reusing one instance for a device lets later calls
    /// start with the version and engine data that worked before. Concurrent calls on one instance
    /// all read and write these same fields.
    /// </summary>
    public class SnmpManagerWrapper : IDisposable
    {
        // SNMP versions
        private const int SnmpV1 = 0;
        /// <summary>
        /// Passed to SnmpManager.SetVer for v2c. SnmpInit treats 0 and 1 as community-based
        /// versions and only 1 and 3 as bulk-capable.
        /// </summary>
        private const int SnmpV2 = 1;
        private const int SnmpV3 = 3;

        // request types
        private const int GetNormal = 0;
        /// <summary>
        /// Passed as the request type to LoadAsync or Load. The agent answers with the varbind that
        /// follows the given OID, which GetTreeData relies on to walk a subtree.
        /// </summary>
        private const int GetNext = 1;
        /// <summary>
        /// PDU type used by SetDataReal and SetDataRealOneByOne when sending values.
        /// </summary>
        private const int SetRequest = 3;
        /// <summary>
        /// Compared against GetRcvOperation(). A v3 agent sends a Report instead of a Response when
        /// its security checks fail, and CheckReport turns that Report into one of the V3 result
        /// codes.
        /// </summary>
        private const int ReportPdu = 8;

        // msgFlags: auth | priv | reportable
        private const int V3MsgFlags = 7;

        // result codes
        private const int ErrorNone = 0;
        /// <summary>
        /// SnmpTimeout is returned as a result code, while StatusError is stored in OidData.Status.
        /// The two share the value -1, so a timeout and a failed send look the same to a caller
        /// that only reads the code.
        /// </summary>
        private const int SnmpTimeout = -1;
        private const int StatusError = -1;
        private const int GeneralError = -99;
        /// <summary>
        /// The V3 codes span -101 down to -106. GetDataReal and GetDataOnePacketReal detect any of
        /// them with the range test `&lt;= -101 &amp;&amp; &gt;= -106`, so a new v3 code placed
        /// outside that range would not trigger their early return.
        /// </summary>
        private const int V3UnsupportedSecurityLevel = -101;
        private const int V3NotInTimeWindow = -102;
        private const int V3UnknownUserName = -103;
        private const int V3UnknownEngineId = -104;
        private const int V3AuthenticationFailure = -105;
        private const int V3PrivacyFailure = -106;

        // SNMP error-status values
        private const int ErrNoSuchName = 2;
        /// <summary>
        /// Used only by the single-OID Set, where a v1 reply carrying error-status 2 or 6 lets the
        /// call go on to try v3.
        /// </summary>
        private const int ErrNoAccess = 6;

        // value syntaxes
        private const int AsnBoolean = 1;
        private const int AsnInteger = 2;
        private const int AsnOctetString = 4;
        private const int AsnNull = 5;
        private const int AsnIpAddress = 64;
        private const int AsnCounter32 = 65;
        private const int AsnGauge32 = 66;
        private const int AsnTimeTicks = 67;
        private const int AsnCounter64 = 70;
        /// <summary>
        /// The three exception values (128 to 130) and AsnNull mark a varbind that carries no data.
        /// CreateMibResult, CreateMibResultSync and CreateMibResult(id) turn them into a non-zero
        /// result code.
        /// </summary>
        private const int NoSuchObject = 128;
        private const int NoSuchInstance = 129;
        private const int EndOfMibView = 130;

        /// <summary>
        /// The v3 engine state from the last v3 reply. GetSnmpV3EngineInfo fills it and
        /// SetSnmpV3EngineInfo copies it into every new SnmpManager through SnmpInit.
        /// </summary>
        private int _v3AuthEngineBoots;
        /// <summary>
        /// Starts as a 12-byte buffer. GetSnmpV3EngineInfo replaces it with an array sized to the
        /// ID actually received, so its length can change between calls.
        /// </summary>
        private byte[] _v3AuthEngineId = new byte[12];
        private int _v3AuthEngineTime;
        private byte[] _v3ContextEngineId = new byte[12];
        /// <summary>
        /// The value EngineIdClear copies back into _v3AuthEngineId. Only the array reference is
        /// readonly; nothing in this class writes into it.
        /// </summary>
        private readonly byte[] _v3AuthInitEngineId = new byte[12];
        private readonly SnmpConfig _config = new SnmpConfig();
        /// <summary>
        /// The version that last got a non-timeout reply. It starts at 0 (SnmpV1). It only changes
        /// the order of attempts when it equals SnmpV3 and both versions are enabled. The value
        /// snmpV1Only makes GetV2V3 skip its v2c attempt.
        /// </summary>
        private int _priorityVersion;
        /// <summary>
        /// The version for the next send. SnmpInit reads it, and the *Real methods read it to
        /// decide whether to capture engine info. The public methods overwrite it before each
        /// attempt, so it works like a parameter passed through a field.
        /// </summary>
        private int _useSnmpVersion;
        /// <summary>
        /// Sentinel stored in _priorityVersion by GetV2V3 after a target only answered
        /// one-OID-per-request v1 gets. It differs from SnmpV3, so it never selects the v3-first
        /// order.
        /// </summary>
        private static readonly int snmpV1Only = -1;

        /// <summary>
        /// Leaves the default SnmpConfig in place and _useSnmpVersion at 0 until a public method
        /// sets it.
        /// </summary>
        public SnmpManagerWrapper()
        {
        }

        /// <summary>
        ///     SnmpManagerWrapperを指定するために使用します。
        /// </summary>
        /// <param name="timeout">タイムアウト時間(単位:ミリ秒)</param>
        /// <param name="retry">リトライ回数</param>
        public SnmpManagerWrapper(int timeout, int retry = 0)
        {
            // Timeout is in milliseconds. BroadcastGet and BroadcastSet divide it by 1000.
            // Retransmits is the total number of passes rather than extra tries: the retry loops
            // run while Retransmits > count, so 0 and 1 both give one pass and 3 gives three.
            _config.Timeout = timeout;
            _config.Retransmits = retry;
        }

        /// <summary>
        ///     SnmpManagerWrapperを指定するために使用します。
        /// </summary>
        /// <param name="config">設定</param>
        public SnmpManagerWrapper(SnmpConfig config)
        {
            // Keeps the caller's config object, so later changes the caller makes to it affect
            // this instance.
            _config = config;
            // Only a starting value; every public get or set assigns _useSnmpVersion itself before
            // sending.
            _useSnmpVersion = _config.SnmpVer;
        }

        /// <summary>
        /// Calls Dispose(false), which does nothing, so the finalizer only mirrors the standard
        /// dispose pattern.
        /// </summary>
        ~SnmpManagerWrapper()
        {
            Dispose(false);
        }

        /// <summary>
        /// Suppressing finalization after Dispose(true) means the empty finalizer path is skipped
        /// once the caller disposes.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No field holds a disposable resource. Every SnmpManager is created inside a method and
        /// disposed there, either by a using block or in the broadcast collection loop.
        /// </summary>
        private void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Must run after the OIDs and IpAddress are set and before LoadAsync or Load. It pushes
        /// the version, credentials, bulk settings and cached engine state from _config and the
        /// fields into the manager.
        /// </summary>
        private void SnmpInit(SnmpManager p)
        {
            p.SnmpPort = _config.SnmpPort;
            p.SetVer(_useSnmpVersion);
            // Version 0 is v1 and 1 is v2c. Both authenticate with community strings, so the v3
            // credentials are not applied for them.
            if (_useSnmpVersion == 0 || _useSnmpVersion == 1)
            {
                p.SetWriteCommunity(_config.WriteCommunity);
                p.SetReadCommunity(_config.ReadCommunity);
            }
            else if (_useSnmpVersion == 3)
            {
                p.SetV3AuthProto(_config.V3AuthProto);

                // Any KeyType other than Password takes the binary-key path, which also sets both
                // passwords to empty strings.
                if (_config.KeyType == SnmpConfig.SnmpV3KeyType.Password)
                {
                    p.SetV3AuthPassword(_config.AuthenticationPassword);
                    p.SetV3PrivacyPassword(_config.PrivacyPassword);
                }
                else
                {
                    p.SetV3UsmAuthKey(_config.AuthenticationBinaryKey);
                    p.SetV3UsmPrivacyKey(_config.PrivacyBinaryKey);
                    p.SetV3AuthPassword(string.Empty);
                    p.SetV3PrivacyPassword(string.Empty);
                }

                p.SetV3UserName(_config.UserName);
                p.SetV3ContextName(_config.ContextName);
                p.SetV3PrivacyProto(_config.V3PrivacyProto);
                // The same flags value is sent on every v3 message, whatever authentication and
                // privacy protocols the config names.
                p.SetV3GlobalDataMsgFlag(V3MsgFlags);
            }

            // Repetition settings only apply to versions with GetBulk, which v1 lacks, so version
            // 0 skips them.
            if (_useSnmpVersion == 1 || _useSnmpVersion == 3)
            {
                p.SetMaxRepetition(_config.MaxRepetitions);
                p.SetNonRepeaters(_config.NonRepeaters);
            }

            // Runs for every version, including community-based ones. For v3 it sends the engine
            // ID, boots and time captured from the previous v3 reply on this instance.
            SetSnmpV3EngineInfo(p);
        }

        /// <summary>
        /// Called only after a v3 reply has been processed. It allocates arrays of the received
        /// lengths first because the GetRcv* calls fill a buffer supplied by the caller.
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
        /// Writes the cached values as they stand. After EngineIdClear this is the reset engine ID
        /// together with the last boots and time values.
        /// </summary>
        private void SetSnmpV3EngineInfo(SnmpManager mng)
        {
            mng.SetV3AuthEngineId(_v3AuthEngineId);
            mng.SetV3ContextEngineId(_v3ContextEngineId);
            mng.SetV3AuthEngineBoots(_v3AuthEngineBoots);
            mng.SetV3AuthEngineTime(_v3AuthEngineTime);
        }

        /// <summary>
        ///     v3エンジンIDをクリアする。
        /// </summary>
        private void EngineIdClear()
        {
            // エンジンIDを初期値に戻す
            _v3AuthEngineId = new byte[_v3AuthInitEngineId.Length];
            // Copies into a fresh array instead of assigning the reference, so the reset value and
            // the working ID never share storage. Only the authoritative engine ID is reset; the
            // context engine ID, boots and time keep their cached values.
            Buffer.BlockCopy(_v3AuthInitEngineId, 0, _v3AuthEngineId, 0, _v3AuthInitEngineId.Length);
        }

        /// <summary>
        /// Sends one request per OID with whatever version _useSnmpVersion already holds. It does
        /// no version selection or retry itself; GetV2V3 uses it as the v1 fallback.
        /// </summary>
        public async Task<(int, List<OidData>)> GetOneByOne(string address, List<string> oids)
        {
            return await GetDataReal(address, oids);
        }

        /// <summary>
        /// Sends one get per OID over a single SnmpManager and returns one entry per OID that was
        /// processed. An OID whose send fails gets a StatusError entry and the loop goes on.
        /// </summary>
        async Task<(int, List<OidData>)> GetDataReal(string address, IEnumerable<string> oidList)
        {
            var mibResult = new List<OidData>();
            var ret = 0;

            // One manager serves every OID. The per-iteration clears keep each request to a single
            // OID.
            using (var p = new SnmpManager())
            {
                p.IpAddress = address;

                foreach (var oid in oidList)
                {
                    // Clears the previous OID so each request carries only the current one.
                    p.OidMessClear();
                    p.AsyncCallback = false;
                    p.set_want2get_oidmess(oid);
                    // Re-applied every iteration after the OID is set, so each request gets the
                    // current version, credentials and engine data.
                    SnmpInit(p);
                    p.AsyncListClear();
                    p.Async2SendInit(_config.Timeout);
                    // A non-zero return means the request could not be sent. The OID is recorded
                    // with StatusError and skipped, and ret is left unchanged.
                    var r = await p.LoadAsync(GetNormal);
                    if (r != 0)
                    {
                        mibResult.Add(new OidData { Oid = oid, Status = StatusError });
                        continue;
                    }

                    await p.async2_wait();
                    // Index 0, because each response here answers a single OID.
                    var result = CreateMibResult(0, oid, p);
                    // && binds tighter than ||, so this returns on any v3 report code from -101 to
                    // -106, or on a timeout. The list returned holds only the OIDs completed
                    // before this one.
                    if (result.Item1 <= V3UnsupportedSecurityLevel &&
                        result.Item1 >= V3PrivacyFailure ||
                        result.Item1 == SnmpTimeout)
                    {
                        return (result.Item1, mibResult);
                    }

                    // ret keeps the last non-zero code. For example, with OIDs A, B and C where B
                    // answers noSuchObject (128), the call returns (128, [A, B, C]).
                    if (result.Item1 != 0)
                    {
                        ret = result.Item1;
                    }

                    mibResult.Add(result.Item2);
                }

                // Engine info is captured once, after all OIDs, from the final reply on this
                // manager.
                if (_useSnmpVersion == SnmpV3)
                {
                    GetSnmpV3EngineInfo(p);
                }
            }

            return (ret, mibResult);
        }

        /// <summary>
        ///     指定したOIDの情報を取得する。（非同期処理）
        /// </summary>
        /// <param name="address">IPAddress</param>
        /// <param name="oids">OID</param>
        /// <returns>メッセージ（0 = 取得完了, 非0 = エラー）, OidData</returns>
        public async Task<Tuple<int, List<OidData>>> Get(string address, List<string> oids)
        {
            // Any exception from a send or from parsing is logged with the address and OIDs and
            // reported as (GeneralError, null).
            try
            {
                var count = 0;
                // Stays GeneralError if neither version is enabled, because then no attempt is
                // made on any pass.
                var errSts = GeneralError;
                var mibResult = new List<OidData>();
                do
                {
                    // v3 goes first only when both versions are enabled and v3 answered last time.
                    // Otherwise v1 goes first and v3 is the fallback.
                    if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpV3)
                    {
                        // Already implied by the outer condition, so this block always runs in
                        // this branch.
                        if (_config.Snmpv3Enable)
                        {
                            _useSnmpVersion = SnmpV3;
                            var resultV3 = await GetDataOnePacketReal(address, oids);
                            // Unknown-engine and time-window reports clear the cached engine ID
                            // and, like a timeout, fall through to the v1 attempt in the same
                            // pass. Credential-related reports end the call at once with a null
                            // list. Any other code, including agent error-status values, counts as
                            // a reply.
                            switch (resultV3.Item1)
                            {
                                case V3UnknownEngineId: // unknownEngineIDError
                                case V3NotInTimeWindow: // notInTimeWindowError
                                    EngineIdClear();
                                    break;
                                case SnmpTimeout: // SnmpTimeout
                                    break;
                                case V3UnknownUserName: // unknownUserNameError
                                case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                                case V3AuthenticationFailure: // authenticationFailureError
                                case V3PrivacyFailure: // privacyFailureError
                                    return new Tuple<int, List<OidData>>(resultV3.Item1, null);
                                default:
                                    _priorityVersion = SnmpV3;
                                    return resultV3;
                            }

                            // Remembered so that, if v1 is also silent, the pass ends with the v3
                            // code unless v1 overwrites it.
                            errSts = resultV3.Item1;
                        }

                        if (_config.Snmpv1Enable)
                        {
                            _useSnmpVersion = SnmpV1;

                            var resultV1 = await GetDataOnePacketReal(address, oids);
                            // Any code except a timeout is accepted, including error-status values
                            // such as noSuchName, and makes v1 the preferred version.
                            if (resultV1.Item1 != SnmpTimeout)
                            {
                                _priorityVersion = SnmpV1;
                                return resultV1;
                            }

                            errSts = resultV1.Item1;
                        }

                        // A pass counts only when every enabled version failed to return, so
                        // Retransmits = 3 allows three full rounds of v1 then v3 (or v3 then v1).
                        count += 1;
                    }
                    else
                    {
                        // Default order: v1 first, v3 only if v1 timed out or is disabled.
                        if (_config.Snmpv1Enable)
                        {
                            _useSnmpVersion = SnmpV1;
                            var resultV1 = await GetDataOnePacketReal(address, oids);
                            if (resultV1.Item1 != SnmpTimeout)
                            {
                                _priorityVersion = SnmpV1;
                                return resultV1;
                            }


                            errSts = resultV1.Item1;
                        }

                        if (_config.Snmpv3Enable)
                        {
                            _useSnmpVersion = SnmpV3;
                            var resultV3 = await GetDataOnePacketReal(address, oids);
                            switch (resultV3.Item1)
                            {
                                case V3UnknownEngineId: // unknownEngineIDError
                                case V3NotInTimeWindow: // notInTimeWindowError
                                    EngineIdClear();
                                    break;
                                case SnmpTimeout: // SnmpTimeout
                                    break;
                                case V3UnknownUserName: // unknownUserNameError
                                case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                                case V3AuthenticationFailure: // authenticationFailureError
                                case V3PrivacyFailure: // privacyFailureError
                                    return new Tuple<int, List<OidData>>(resultV3.Item1, null);
                                default:
                                    _priorityVersion = SnmpV3;
                                    return resultV3;
                            }

                            errSts = resultV3.Item1;
                        }

                        // After this increment the loop re-checks Retransmits against count; one
                        // pass always runs.
                        count += 1;
                    }
                } while (_config.Retransmits > count);

                // Logs only when the loop ran exactly Retransmits passes and the last stored code
                // is 0.
                if (_config.Retransmits == count && errSts == 0)
                {
                    Logger.Debug(LogCategory.Unknown, $"GetDataOnePacket Retry {count} (address : {address}, oid : {string.Join(", ", oids)})");
                }

                // Reached only after every pass ended without a returned reply, so the list is
                // empty and the code is the last failure seen.
                return new Tuple<int, List<OidData>>(errSts, mibResult);
            }
            catch (Exception ex)
            {
                // The message joins all requested OIDs so the failing request can be identified in
                // the log.
                var emsg = $"{ex} (address : {address}, oid : {string.Join(", ", oids)})";
                Logger.Error(LogCategory.Unknown, emsg);
                return new Tuple<int, List<OidData>>(GeneralError, null);
            }
        }

        /// <summary>
        ///     指定したSNMPバージョンで指定したOIDの情報を取得する。（非同期処理）
        /// </summary>
        /// <param name="address">IPAddress</param>
        /// <param name="oids">OID</param>
        /// <param name="snmpVer">SNMPVersion</param>
        /// <returns>メッセージ（0 = 取得完了, 非0 = エラー）, OidData</returns>
        public async Task<Tuple<int, List<OidData>>> GetEx(string address, List<string> oids, int snmpVer)
        {
            // Same pass counting as Get, but only with the caller-chosen version: no fallback, and
            // _priorityVersion is left untouched.
            var count = 0;
            var mibResult = new List<OidData>();
            int errSts;
            do
            {
                // Re-assigned every pass in case another call on this instance changed it between
                // awaits.
                _useSnmpVersion = snmpVer;

                var result = await GetDataOnePacketReal(address, oids);
                // Unknown-engine and time-window reports clear the engine ID and retry. A timeout
                // retries. Credential-related reports return null. Anything else is returned as
                // received.
                switch (result.Item1)
                {
                    case V3UnknownEngineId: // unknownEngineIDError
                        EngineIdClear();
                        break;
                    case V3NotInTimeWindow: // notInTimeWindowError
                        EngineIdClear();
                        break;
                    case SnmpTimeout: // SnmpTimeout
                        break;
                    case V3UnknownUserName: // unknownUserNameError
                    case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                    case V3AuthenticationFailure: // authenticationFailureError
                    case V3PrivacyFailure: // privacyFailureError
                        return new Tuple<int, List<OidData>>(result.Item1, null);
                    default:
                        return result;
                }

                count += 1;
                // errSts records the last failure code, which is returned if the passes run out.
                errSts = result.Item1;
            } while (_config.Retransmits > count);

            if (_config.Retransmits == count && errSts == 0)
            {
                Logger.Debug(LogCategory.Unknown, $"GetDataOnePacket Retry {count} (address : {address}, oid : {string.Join(", ", oids)})");
            }

            // mibResult is never filled here, so an exhausted retry returns the failure code with
            // an empty list.
            return new Tuple<int, List<OidData>>(errSts, mibResult);
        }

        /// <summary>
        /// Puts every OID into one request and returns the entries in the order of the OIDs. A send
        /// failure returns that code with an empty list.
        /// </summary>
        async Task<Tuple<int, List<OidData>>> GetDataOnePacketReal(string address, List<string> oids)
        {
            var mibResult = new List<OidData>();

            using (var p = new SnmpManager())
            {
                // Receive timeout comes from _config.Timeout, in milliseconds.
                p.Async2SendInit(_config.Timeout);
                p.OidMessClear();
                p.AsyncCallback = false;
                p.IpAddress = address;

                // All OIDs are queued before SnmpInit, so one get carries every varbind.
                oids.ForEach(x => p.set_want2get_oidmess(x));

                SnmpInit(p);

                var errSts = await p.LoadAsync(GetNormal);
                if (errSts != 0)
                {
                    return new Tuple<int, List<OidData>>(errSts, mibResult);
                }

                await p.async2_wait();

                // Pairs each requested OID with its position, so the nth varbind of the response
                // is reported under the nth requested OID.
                foreach (var indexvalue in oids.Select((value, index) => new {value, index}))
                {
                    var mibResultItem = CreateMibResult(indexvalue.index, indexvalue.value, p);
                    // Returns early on any v3 report code from -101 to -106, with the entries
                    // collected so far. Unlike GetDataReal, a timeout for one varbind does not
                    // stop the loop.
                    if (mibResultItem.Item1 <= V3UnsupportedSecurityLevel &&
                        mibResultItem.Item1 >= V3PrivacyFailure)
                    {
                        return new Tuple<int, List<OidData>>(mibResultItem.Item1, mibResult);
                    }

                    // The last non-zero per-varbind code becomes the overall code, while every
                    // entry is still added.
                    if (mibResultItem.Item1 != 0)
                    {
                        errSts = mibResultItem.Item1;
                    }

                    mibResult.Add(mibResultItem.Item2);
                }

                // Captured after parsing, so a reply with a v3 report code returns before this and
                // leaves the cached engine data unchanged.
                if (_useSnmpVersion == SnmpV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(errSts, mibResult);
            }
        }

        /// <summary>
        ///     指定したOIDの情報を取得する。（非同期処理）
        /// </summary>
        /// <param name="address">IPAddress</param>
        /// <param name="oid">Oid</param>
        /// <param name="getType">
        ///     獲得方法（０で通常獲得、１で次のＯＩＤ獲得）
        /// </param>
        /// <returns>メッセージ（0 = 取得完了, 非0 = エラー）, OidData</returns>
        public async Task<Tuple<int, OidData>> Get(string address, string oid, int getType = GetNormal)
        {
            // Same version order and retry scheme as the list Get, but for one OID. getType lets
            // walks ask for the next OID instead.
            try
            {
                var count = 0;
                // Starts at 0, unlike the list Get, so a call with neither version enabled returns
                // (0, null).
                var errSts = 0;
                do
                {
                    if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpV3)
                    {
                        if (_config.Snmpv3Enable)
                        {
                            _useSnmpVersion = SnmpV3;
                            // A fresh SnmpManager is created for each attempt; getType is passed
                            // through to LoadAsync.
                            var resultV3 = await GetDataReal(address, oid, getType);

                            switch (resultV3.Item1)
                            {
                                case V3UnknownEngineId: // unknownEngineIDError
                                case V3NotInTimeWindow: // notInTimeWindowError
                                    EngineIdClear();
                                    break;
                                case SnmpTimeout: // SnmpTimeout
                                    break;
                                case V3UnknownUserName: // unknownUserNameError
                                case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                                case V3AuthenticationFailure: // authenticationFailureError
                                case V3PrivacyFailure: // privacyFailureError
                                    return new Tuple<int, OidData>(resultV3.Item1, null);
                                default:
                                    // A non-timeout code with no data, such as a send failure from
                                    // LoadAsync, is logged but still returned as the reply.
                                    if (resultV3.Item2 == null)
                                    {
                                        Logger.Debug(LogCategory.Unknown,
                                            $"Oid data is null.(snmp error:{resultV3.Item1}, {address})");
                                    }

                                    _priorityVersion = SnmpV3;
                                    // Only the first varbind is returned. The null-conditional
                                    // keeps a null list from throwing.
                                    return new Tuple<int, OidData>(resultV3.Item1, resultV3.Item2?[0]);
                            }

                            errSts = resultV3.Item1;
                        }

                        if (_config.Snmpv1Enable)
                        {
                            _useSnmpVersion = SnmpV1;
                            var resultV1 = await GetDataReal(address, oid, getType);
                            // Any non-timeout result, including a send failure, ends the call and
                            // marks v1 as preferred.
                            if (resultV1.Item1 != SnmpTimeout)
                            {
                                _priorityVersion = SnmpV1;
                                return new Tuple<int, OidData>(resultV1.Item1, resultV1.Item2?[0]);
                            }

                            errSts = resultV1.Item1;
                        }

                        // Counted only when no enabled version produced a reply in this pass.
                        count += 1;
                    }
                    else
                    {
                        if (_config.Snmpv1Enable)
                        {
                            _useSnmpVersion = SnmpV1;
                            var resultV1 = await GetDataReal(address, oid, getType);
                            if (resultV1.Item1 != SnmpTimeout)
                            {
                                _priorityVersion = SnmpV1;
                                return new Tuple<int, OidData>(resultV1.Item1, resultV1.Item2?[0]);
                            }

                            errSts = resultV1.Item1;
                        }

                        if (_config.Snmpv3Enable)
                        {
                            _useSnmpVersion = SnmpV3;
                            var resultV3 = await GetDataReal(address, oid, getType);

                            switch (resultV3.Item1)
                            {
                                case V3UnknownEngineId: // unknownEngineIDError
                                case V3NotInTimeWindow: // notInTimeWindowError
                                    EngineIdClear();
                                    break;
                                case SnmpTimeout: // SnmpTimeout
                                    break;
                                case V3UnknownUserName: // unknownUserNameError
                                case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                                case V3AuthenticationFailure: // authenticationFailureError
                                case V3PrivacyFailure: // privacyFailureError
                                    return new Tuple<int, OidData>(resultV3.Item1, null);
                                default:
                                    if (resultV3.Item2 == null)
                                    {
                                        Logger.Debug(LogCategory.Unknown,
                                            $"Oid data is null.(snmp error:{resultV3.Item1}, {address})");
                                    }

                                    _priorityVersion = SnmpV3;
                                    return new Tuple<int, OidData>(resultV3.Item1, resultV3.Item2?[0]);
                            }

                            errSts = resultV3.Item1;
                        }

                        count += 1;
                    }
                } while (_config.Retransmits > count);

                // Logged only if the final pass count equals Retransmits while the last stored
                // code is 0.
                if (_config.Retransmits == count && errSts == 0)
                {
                    Logger.Debug(LogCategory.Unknown, $"Get API Retry {count} (address : {address}, oid : {oid})");
                }

                // Every pass ended without a reply, so no OidData is returned.
                return new Tuple<int, OidData>(errSts, null);
            }
            catch (Exception ex)
            {
                // Exceptions are logged with address and OID and turned into GeneralError.
                var emsg = $"{ex} (address : {address}, oid : {oid})";
                Logger.Error(LogCategory.Unknown, emsg);
                return new Tuple<int, OidData>(GeneralError, null);
            }
        }

        /// <summary>
        ///     指定したSNMPバージョンで指定したOIDの情報を取得する。（非同期処理）
        /// </summary>
        /// <param name="address">IPAddress</param>
        /// <param name="oid">Oid</param>
        /// <param name="getType">
        ///     獲得方法（０で通常獲得、１で次のＯＩＤ獲得）
        /// </param>
        /// <param name="snmpVer">SNMPVersion</param>
        /// <returns>メッセージ（0 = 取得完了, 非0 = エラー）, OidData</returns>
        public async Task<Tuple<int, List<OidData>>> GetEx(string address, string oid, int getType, int snmpVer)
        {
            // Forced-version single-OID get. It returns the whole list from GetDataReal rather
            // than the first element.
            var count = 0;
            // Set once before the loop, unlike the list GetEx, which sets it every pass.
            _useSnmpVersion = snmpVer;
            int errSts;
            do
            {
                var result = await GetDataReal(address, oid, getType);
                // The same report-code handling as GetEx for a list; only the two engine-related
                // codes and timeouts lead to another pass.
                switch (result.Item1)
                {
                    case V3UnknownEngineId: //unknownEngineIDError
                        EngineIdClear();
                        break;
                    case V3NotInTimeWindow: //notInTimeWindowError
                        EngineIdClear();
                        break;
                    case SnmpTimeout: //SnmpTimeout
                        break;
                    case V3UnknownUserName: //unknownUserNameError
                    case V3UnsupportedSecurityLevel: //unknownSecurityLevelError
                    case V3AuthenticationFailure: //authenticationFailureError
                    case V3PrivacyFailure: //privacyFailureError
                        return new Tuple<int, List<OidData>>(result.Item1, null);
                    default:
                        return result;
                }

                count += 1;
                errSts = result.Item1;
            } while (_config.Retransmits > count);

            // Every pass timed out or hit an engine-related report, so no list is returned.
            return new Tuple<int, List<OidData>>(errSts, null);
        }

        /// <summary>
        /// Sends one get or get-next and converts the whole reply with CreateMibResult. A send
        /// failure returns that code with a null list.
        /// </summary>
        async Task<Tuple<int, List<OidData>>> GetDataReal(string address, string oid,
            int getType = GetNormal)
        {
            using (var p = new SnmpManager())
            {
                p.Async2SendInit(_config.Timeout);
                p.OidMessClear();
                p.AsyncCallback = false;
                p.IpAddress = address;

                p.set_want2get_oidmess(oid);

                SnmpInit(p);

                // getType chooses the PDU: GetNormal (0) or GetNext (1).
                var errSts = await p.LoadAsync(getType);
                if (errSts != 0)
                {
                    return new Tuple<int, List<OidData>>(errSts, null);
                }

                await p.async2_wait();

                Tuple<int, List<OidData>> result;

                // The list overload walks every varbind in the reply, so a get-next reply yields
                // the following OID and its value.
                result = CreateMibResult(p, oid);

                // A null result is mapped to SnmpTimeout so callers retry it like a lost reply.
                if (result == null)
                {
                    return new Tuple<int, List<OidData>>(SnmpTimeout, null);
                }

                // Engine info is refreshed from each successful v3 reply so the next request
                // reuses it.
                if (_useSnmpVersion == SnmpV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(result.Item1, result.Item2);
            }
        }

        /// <summary>
        /// Maps the OID of the first varbind in a v3 Report to one of the negative V3 codes. An OID
        /// outside the table yields GeneralError.
        /// </summary>
        static int CheckReport(SnmpManager p, string oid)
        {
            var u = new Dictionary<string, int>
            {
                { "1.3.6.1.6.3.15.1.1.3.0", V3UnknownUserName },
                { "1.3.6.1.6.3.15.1.1.4.0", V3UnknownEngineId },
                { "1.3.6.1.6.3.15.1.1.5.0", V3AuthenticationFailure },
                { "1.3.6.1.6.3.15.1.1.1.0", V3UnsupportedSecurityLevel },
                { "1.3.6.1.6.3.15.1.1.2.0", V3NotInTimeWindow },
                { "1.3.6.1.6.3.15.1.1.6.0", V3PrivacyFailure }
            };
            // FirstOrDefault on a dictionary returns a default pair whose Key is null when nothing
            // matches, which the next test detects.
            var info = u.FirstOrDefault(x => x.Key == oid);
            if (info.Key == null)
            {
                return GeneralError;
            }

            // Called only when the report OID is known, just before the mapped code is returned.
            p.SetV3AuthData();
            return info.Value;
        }

        /// <summary>
        /// Converts the whole response in async slot 0 into a list. Exception values set a non-zero
        /// code but keep their entries. Agent error-status and a missing response each become a
        /// single entry with that status.
        /// </summary>
        static Tuple<int, List<OidData>> CreateMibResult(SnmpManager p, string oid)
        {
            var errSts = 0;
            var mibResult = new List<OidData>();
            var data = new AsyncOidData();
            // A non-zero return means no response was stored, which is treated as a timeout.
            if (p.GetAsyncValue(0, ref data) == 0)
            {
                if (data.ErrSts == ErrorNone)
                {
                    var i = 0;
                    // The first varbind is read before the Report check because CheckReport needs
                    // its OID.
                    var miboid = data.GetValue(i);
                    // Report PDUs carry USM counters rather than requested data, so the varbinds
                    // are not listed and the data is null.
                    if (p.GetRcvOperation() == ReportPdu)
                    {
                        return new Tuple<int, List<OidData>>(CheckReport(p, miboid.Oid), null);
                    }

                    // GetValue returns null past the last varbind, which ends the walk.
                    while (miboid != null)
                    {
                        miboid = OidDataToString(miboid);

                        if (miboid.Status == NoSuchObject ||
                            miboid.Status == EndOfMibView ||
                            miboid.Status == NoSuchInstance ||
                            miboid.Status == AsnNull)
                        {
                            // OidDataToString has just set Status equal to Syntax for these
                            // values, so the code is, for example, 128 for noSuchObject. When
                            // several varbinds are empty the last one wins.
                            errSts = miboid.Syntax;
                        }
                        
                        mibResult.Add(miboid);
                        ++i;
                        miboid = data.GetValue(i);
                    }
                }
                else
                {
                    // The agent's error-status (for example 2 for noSuchName) is stored both as
                    // the entry's status and as the overall code.
                    var err = new OidData {Oid = oid, Status = data.ErrSts};

                    mibResult.Add(err);
                    errSts = data.ErrSts;
                }
            }
            else
            {
                // The entry carries the requested OID and StatusError, and the overall code is
                // SnmpTimeout.
                var err = new OidData {Oid = oid, Status = StatusError};
                errSts = SnmpTimeout;
                mibResult.Add(err);
            }

            return new Tuple<int, List<OidData>>(errSts, mibResult);
        }

        /// <summary>
        /// Blocking counterpart of the single-OID Get, using GetDataRealSync. It has the same
        /// version order, report handling and pass counting, but no debug log when passes run out.
        /// </summary>
        public Tuple<int, OidData> GetSync(string address, string oid, int getType = GetNormal)
        {
            try
            {
                var count = 0;
                // GeneralError remains only if neither version is enabled.
                var errSts = GeneralError;
                do
                {
                    if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpV3)
                    {
                        if (_config.Snmpv3Enable)
                        {
                            _useSnmpVersion = SnmpV3;
                            var resultV3 = GetDataRealSync(address, oid, getType);

                            switch (resultV3.Item1)
                            {
                                case V3UnknownEngineId: // unknownEngineIDError
                                case V3NotInTimeWindow: // notInTimeWindowError
                                    EngineIdClear();
                                    break;
                                case SnmpTimeout: // SnmpTimeout
                                    break;
                                case V3UnknownUserName: // unknownUserNameError
                                case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                                case V3AuthenticationFailure: // authenticationFailureError
                                case V3PrivacyFailure: // privacyFailureError
                                    return new Tuple<int, OidData>(resultV3.Item1, null);
                                default:
                                    if (resultV3.Item2 == null)
                                    {
                                        Logger.Debug(LogCategory.Unknown,
                                            $"Oid data is null.(snmp error:{resultV3.Item1}, {address})");
                                    }

                                    _priorityVersion = SnmpV3;
                                    return new Tuple<int, OidData>(resultV3.Item1, resultV3.Item2?[0]);
                            }

                            errSts = resultV3.Item1;
                        }

                        if (_config.Snmpv1Enable)
                        {
                            _useSnmpVersion = SnmpV1;
                            var resultV1 = GetDataRealSync(address, oid, getType);
                            // Any non-timeout result, including a send failure, is accepted and
                            // makes v1 preferred.
                            if (resultV1.Item1 != SnmpTimeout)
                            {
                                _priorityVersion = SnmpV1;
                                return new Tuple<int, OidData>(resultV1.Item1, resultV1.Item2?[0]);
                            }

                            errSts = resultV1.Item1;
                        }

                        count += 1;
                    }
                    else
                    {
                        if (_config.Snmpv1Enable)
                        {
                            _useSnmpVersion = SnmpV1;
                            var resultV1 = GetDataRealSync(address, oid, getType);
                            if (resultV1.Item1 != SnmpTimeout)
                            {
                                _priorityVersion = SnmpV1;
                                return new Tuple<int, OidData>(resultV1.Item1, resultV1.Item2?[0]);
                            }

                            errSts = resultV1.Item1;
                        }

                        if (_config.Snmpv3Enable)
                        {
                            _useSnmpVersion = SnmpV3;
                            var resultV3 = GetDataRealSync(address, oid, getType);

                            switch (resultV3.Item1)
                            {
                                case V3UnknownEngineId: // unknownEngineIDError
                                case V3NotInTimeWindow: // notInTimeWindowError
                                    EngineIdClear();
                                    break;
                                case SnmpTimeout: // SnmpTimeout
                                    break;
                                case V3UnknownUserName: // unknownUserNameError
                                case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                                case V3AuthenticationFailure: // authenticationFailureError
                                case V3PrivacyFailure: // privacyFailureError
                                    return new Tuple<int, OidData>(resultV3.Item1, null);
                                default:
                                    if (resultV3.Item2 == null)
                                    {
                                        Logger.Debug(LogCategory.Unknown,
                                            $"Oid data is null.(snmp error:{resultV3.Item1}, {address})");
                                    }

                                    _priorityVersion = SnmpV3;
                                    return new Tuple<int, OidData>(resultV3.Item1, resultV3.Item2?[0]);
                            }

                            errSts = resultV3.Item1;
                        }

                        count += 1;
                    }
                } while (_config.Retransmits > count);

                // The last failure code, with no data.
                return new Tuple<int, OidData>(errSts, null);
            }
            catch (Exception ex)
            {
                var emsg = $"{ex} (address : {address}, oid : {oid})";
                Logger.Error(LogCategory.Unknown, emsg);
                return new Tuple<int, OidData>(GeneralError, null);
            }
        }

        /// <summary>
        /// Blocking, forced-version variant. The version is set once, and only engine-related
        /// reports and timeouts lead to another pass.
        /// </summary>
        public Tuple<int, List<OidData>> GetExSync(string address, string oid, int getType, int snmpVer)
        {
            var count = 0;
            _useSnmpVersion = snmpVer;
            int errSts;
            do
            {
                var result = GetDataRealSync(address, oid, getType);
                switch (result.Item1)
                {
                    case V3UnknownEngineId: // unknownEngineIDError
                        EngineIdClear();
                        break;
                    case V3NotInTimeWindow: // notInTimeWindowError
                        EngineIdClear();
                        break;
                    case SnmpTimeout: // SnmpTimeout
                        break;
                    case V3UnknownUserName: // unknownUserNameError
                    case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                    case V3AuthenticationFailure: // authenticationFailureError
                    case V3PrivacyFailure: // privacyFailureError
                        return new Tuple<int, List<OidData>>(result.Item1, null);
                    default:
                        return result;
                }

                count += 1;
                errSts = result.Item1;
            } while (_config.Retransmits > count);

            // After the passes run out, only the last code is returned.
            return new Tuple<int, List<OidData>>(errSts, null);
        }

        /// <summary>
        /// Blocking single-request path. It sets RevTimeout instead of calling Async2SendInit, and
        /// Load returns only after the exchange, so there is no wait step.
        /// </summary>
        Tuple<int, List<OidData>> GetDataRealSync(string address, string oid, int getType = GetNormal)
        {
            using (var p = new SnmpManager())
            {
                p.RevTimeout = _config.Timeout;
                p.OidMessClear();
                p.IpAddress = address;

                p.set_want2get_oidmess(oid);

                SnmpInit(p);

                // A non-zero Load result is returned as the code with no data.
                var errSts = p.Load(getType);
                if (errSts != 0)
                {
                    return new Tuple<int, List<OidData>>(errSts, null);
                }

                // Reads the reply straight from the manager instead of an async slot.
                var result = CreateMibResultSync(p, oid);

                if (_useSnmpVersion == SnmpV3)
                {
                    // Engine info is captured even when the reply carried an error-status, as long
                    // as Load succeeded.
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(result.Item1, result.Item2);
            }
        }

        /// <summary>
        /// Fills StringValue and HexValue on the OidData passed in and returns that same object.
        /// Status becomes 0 for ordinary values and the syntax code for empty ones.
        /// </summary>
        static OidData OidDataToString(OidData data)
        {
            var value = string.Empty;
            var hexvalue = string.Empty;
            switch (data.Syntax)
            {
                case AsnBoolean:
                case AsnInteger:
                case AsnCounter32:
                case AsnGauge32:
                case AsnCounter64:
                    // All numeric syntaxes are rendered as the decimal of IntValue.
                    value = data.IntValue.ToString();
                    data.Status = ErrorNone;
                    break;
                case AsnOctetString:
                    // BitConverter gives dash-separated pairs such as "0A-1B"; removing the dashes
                    // gives "0A1B". StringValue keeps the decoded Ostring.
                    hexvalue = BitConverter.ToString(data.OstringByte).Replace("-", string.Empty);
                    value = data.Ostring;
                    data.Status = ErrorNone;
                    break;
                case AsnIpAddress:
                    // A four-byte value becomes dotted decimal by joining each byte's decimal
                    // value. Any other size falls back to the raw Ostring. The result is also
                    // written back into Ostring.
                    value = data.Size == 4 ? string.Join(".", data.OstringByte) : data.Ostring;
                    data.Ostring = value;
                    data.Status = ErrorNone;
                    break;
                case AsnTimeTicks:
                    // TimeTicks count hundredths of a second. The uint cast keeps values above
                    // int.MaxValue positive. For example, 9006100 gives 1 day (9006100 / 8640000),
                    // remainder 366100, which gives 1 hour (/ 360000), remainder 6100, which gives
                    // 1 minute (/ 6000) and 100 / 100 = 1 second: "1 days 1h:1m:1s.".
                    var ticks = (uint) data.IntValue;
                    var days = ticks / 8640000;
                    var dayshours = ticks % 8640000;
                    var hours = dayshours / 360000;
                    var hoursminutes = dayshours % 360000;
                    var minutes = hoursminutes / 6000;
                    var seconds = hoursminutes % 6000 / 100;
                    value = $"{days} days {hours}h:{minutes}m:{seconds}s.";
                    // Status is not set in this case, so it keeps whatever value the varbind
                    // arrived with, and HexValue stays empty.
                    break;
                // The exception values and Null store their syntax code as Status and leave
                // StringValue empty. The CreateMibResult methods test that Status.
                case NoSuchObject:
                    data.Status = NoSuchObject;
                    break;
                case NoSuchInstance:
                    data.Status = NoSuchInstance;
                    break;
                case EndOfMibView:
                    data.Status = EndOfMibView;
                    break;
                case AsnNull:
                    data.Status = AsnNull;
                    break;
                // Any other syntax, such as an object identifier, is shown as its Ostring with
                // Status 0.
                default:
                    value = data.Ostring;
                    data.Status = ErrorNone;
                    break;
            }

            // Both strings are always assigned; they are empty where a case set nothing.
            data.StringValue = value;
            data.HexValue = hexvalue;

            return data;
        }

        /// <summary>
        /// Blocking counterpart of the list CreateMibResult. It reads error-status and varbinds
        /// directly from the manager after Load.
        /// </summary>
        static Tuple<int, List<OidData>> CreateMibResultSync(SnmpManager p, string oid)
        {
            var errSts = 0;
            var mibResult = new List<OidData>();

            if (p.GetErrorStatus() == ErrorNone)
            {
                var i = 0;
                var miboid = p.GetValue(i);
                // A Report reply is turned into a V3 code with no data, as in the async path.
                if (p.GetRcvOperation() == ReportPdu)
                {
                    return new Tuple<int, List<OidData>>(CheckReport(p, miboid.Oid), null);
                }

                while (miboid != null)
                {
                    miboid = OidDataToString(miboid);

                    if (miboid.Status == NoSuchObject ||
                        miboid.Status == EndOfMibView ||
                        miboid.Status == NoSuchInstance ||
                        miboid.Status == AsnNull)
                    {
                        // Status was set to the syntax by OidDataToString, so the code is, for
                        // example, 130 for endOfMibView; the last empty varbind wins.
                        errSts = miboid.Syntax;
                    }

                    mibResult.Add(miboid);
                    ++i;
                    miboid = p.GetValue(i);
                }
            }
            else
            {
                // The error-status is stored as the entry's status and returned as the code.
                var mibErrResult = new OidData {Oid = oid, Status = p.GetErrorStatus()};
                mibResult.Add(mibErrResult);
                errSts = p.GetErrorStatus();
            }

            return new Tuple<int, List<OidData>>(errSts, mibResult);
        }

        /// <summary>
        /// Extracts a single varbind, at position id, from the response in async slot 0. A missing
        /// response or a missing varbind is treated as a timeout.
        /// </summary>
        static Tuple<int, OidData> CreateMibResult(int id, string oid, SnmpManager p,
            int getType = GetNormal)
        {
            var errSts = 0;
            var mibResult = new OidData {Oid = oid};
            var data = new AsyncOidData();
            if (p.GetAsyncValue(0, ref data) == 0)
            {
                if (data.ErrSts == ErrorNone)
                {
                    var miboid = data.GetValue(id);

                    // The response holding fewer varbinds than id requires is reported as a
                    // timeout for this OID.
                    if (miboid != null)
                    {
                        if (p.GetRcvOperation() == ReportPdu)
                        {
                            return new Tuple<int, OidData>(CheckReport(p, miboid.Oid), null);
                        }

                        // Callers here rely on the default GetNormal.
                        if (getType == 1)
                        {
                            mibResult.Oid = miboid.Oid;
                        }

                        mibResult.Syntax = miboid.Syntax;
                        // The returned object is the received varbind after conversion, so its Oid
                        // is the one the agent sent back.
                        mibResult = OidDataToString(miboid);

                        // Empty values give a code equal to their syntax, the same rule as the
                        // list overload.
                        if (miboid.Status == NoSuchObject ||
                            miboid.Status == EndOfMibView ||
                            miboid.Status == NoSuchInstance ||
                            miboid.Status == AsnNull)
                        {
                            errSts = miboid.Syntax;
                        }
                    }
                    else
                    {
                        errSts = SnmpTimeout;
                        mibResult.Status = StatusError;
                    }
                }
                else
                {
                    mibResult.Status = data.ErrSts;
                    errSts = data.ErrSts;
                }
            }
            else
            {
                errSts = SnmpTimeout;
                mibResult.Status = StatusError;
            }

            return new Tuple<int, OidData>(errSts, mibResult);
        }

        /// <summary>
        /// Single-value set with the same version order and pass counting as Get. The value is
        /// wrapped in a one-item list for SetDataReal.
        /// </summary>
        public async Task<Tuple<int, OidData>> Set(string address, OidData oid)
        {
            var count = 0;
            var errSts = GeneralError;
            var oids = new[] { oid }.ToList();
            do
            {
                
                if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpV3)
                {
                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpV3;
                        var resultV3 = await SetDataReal(address, oids);
                        switch (resultV3.Item1)
                        {
                            case V3UnknownEngineId: // unknownEngineIDError
                            case V3NotInTimeWindow: // notInTimeWindowError
                                EngineIdClear();
                                break;
                            case SnmpTimeout: // SnmpTimeout
                                break;
                            case V3UnknownUserName: // unknownUserNameError
                            case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                            case V3AuthenticationFailure: // authenticationFailureError
                            case V3PrivacyFailure: // privacyFailureError
                                return new Tuple<int, OidData>(resultV3.Item1, null);
                            default:
                                _priorityVersion = SnmpV3;
                                return new Tuple<int, OidData>(resultV3.Item1, resultV3.Item2?[0]);
                        }

                        errSts = resultV3.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        _useSnmpVersion = SnmpV1;
                        var resultV1 = await SetDataReal(address, oids);
                        // Any non-timeout v1 reply is accepted in this order, including noSuchName
                        // or noAccess.
                        if (resultV1.Item1 != SnmpTimeout)
                        {
                            _priorityVersion = SnmpV1;
                            return new Tuple<int, OidData>(resultV1.Item1, resultV1.Item2?[0]);
                        }

                        errSts = resultV1.Item1;
                    }

                    count += 1;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _useSnmpVersion = SnmpV1;
                        var resultV1 = await SetDataReal(address, oids);

                        if (resultV1.Item1 != SnmpTimeout)
                        {
                            // && binds tighter than ||: the v1 reply is returned unless it is
                            // noSuchName (2) or noAccess (6) while v3 is enabled. For example, v1
                            // answering 6 with v3 enabled stores errSts 6 and goes on to try v3.
                            if (resultV1.Item1 != ErrNoSuchName && resultV1.Item1 != ErrNoAccess ||
                                !_config.Snmpv3Enable)
                            {
                                _priorityVersion = SnmpV1;
                                return new Tuple<int, OidData>(resultV1.Item1, resultV1.Item2?[0]);
                            }
                        }

                        // Holds the v1 code, whether that was a timeout or a rejection, until v3
                        // replaces it.
                        errSts = resultV1.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpV3;
                        var resultV3 = await SetDataReal(address, oids);
                        switch (resultV3.Item1)
                        {
                            case V3UnknownEngineId: // unknownEngineIDError
                            case V3NotInTimeWindow: // notInTimeWindowError
                                EngineIdClear();
                                break;
                            case SnmpTimeout: // SnmpTimeout
                                break;
                            case V3UnknownUserName: // unknownUserNameError
                            case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                            case V3AuthenticationFailure: // authenticationFailureError
                            case V3PrivacyFailure: // privacyFailureError
                                return new Tuple<int, OidData>(resultV3.Item1, null);
                            default:
                                _priorityVersion = SnmpV3;
                                return new Tuple<int, OidData>(resultV3.Item1, resultV3.Item2?[0]);
                        }

                        errSts = resultV3.Item1;
                    }

                    count += 1;
                }
            } while (_config.Retransmits > count);

            // Every pass ended without a returned reply; only the last code is returned.
            return new Tuple<int, OidData>(errSts, null);
        }

        /// <summary>
        /// Forced-version single-value set. It retries only on engine-related reports and timeouts
        /// and returns the first entry of the reply.
        /// </summary>
        public async Task<Tuple<int, OidData>> SetEx(string address, OidData oid, int snmpVer)
        {
            var count = 0;
            var oids = new[] { oid }.ToList();
            int errSts;
            do
            {
                _useSnmpVersion = snmpVer;

                var result = await SetDataReal(address, oids);
                switch (result.Item1)
                {
                    case V3UnknownEngineId: // unknownEngineIDError
                        EngineIdClear();
                        break;
                    case V3NotInTimeWindow: // notInTimeWindowError
                        EngineIdClear();
                        break;
                    case SnmpTimeout: // SnmpTimeout
                        break;
                    case V3UnknownUserName: // unknownUserNameError
                    case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                    case V3AuthenticationFailure: // authenticationFailureError
                    case V3PrivacyFailure: // privacyFailureError
                        return new Tuple<int, OidData>(result.Item1, null);
                    default:
                        return new Tuple<int, OidData>(result.Item1, result.Item2?[0]);
                }

                count += 1;
                errSts = result.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, OidData>(errSts, null);
        }

        /// <summary>
        /// Multi-value set in one request with the same version order as Get. Unlike the
        /// single-value Set, any non-timeout v1 reply is accepted without trying v3.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> Set(string address, List<OidData> oids)
        {
            var count = 0;
            var errSts = GeneralError;
            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpV3)
                {
                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpV3;
                        var resultV3 = await SetDataReal(address, oids);
                        switch (resultV3.Item1)
                        {
                            case V3UnknownEngineId: // unknownEngineIDError
                            case V3NotInTimeWindow: // notInTimeWindowError
                                EngineIdClear();
                                break;
                            case SnmpTimeout: // SnmpTimeout
                                break;
                            case V3UnknownUserName: // unknownUserNameError
                            case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                            case V3AuthenticationFailure: // authenticationFailureError
                            case V3PrivacyFailure: // privacyFailureError
                                return new Tuple<int, List<OidData>>(resultV3.Item1, null);
                            default:
                                _priorityVersion = SnmpV3;
                                return resultV3;
                        }

                        errSts = resultV3.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        _useSnmpVersion = SnmpV1;
                        var resultV1 = await SetDataReal(address, oids);
                        if (resultV1.Item1 != SnmpTimeout)
                        {
                            _priorityVersion = SnmpV1;
                            return resultV1;
                        }

                        errSts = resultV1.Item1;
                    }

                    count += 1;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _useSnmpVersion = SnmpV1;
                        var resultV1 = await SetDataReal(address, oids);
                        if (resultV1.Item1 != SnmpTimeout)
                        {
                            _priorityVersion = SnmpV1;
                            return resultV1;
                        }

                        errSts = resultV1.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpV3;
                        var resultV3 = await SetDataReal(address, oids);
                        switch (resultV3.Item1)
                        {
                            case V3UnknownEngineId: // unknownEngineIDError
                            case V3NotInTimeWindow: // notInTimeWindowError
                                EngineIdClear();
                                break;
                            case SnmpTimeout: // SnmpTimeout
                                break;
                            case V3UnknownUserName: // unknownUserNameError
                            case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                            case V3AuthenticationFailure: // authenticationFailureError
                            case V3PrivacyFailure: // privacyFailureError
                                return new Tuple<int, List<OidData>>(resultV3.Item1, null);
                            default:
                                _priorityVersion = SnmpV3;
                                return resultV3;
                        }

                        errSts = resultV3.Item1;
                    }

                    count += 1;

                }
            } while (_config.Retransmits > count);

            // The last failure code, with a null list.
            return new Tuple<int, List<OidData>>(errSts, null);
        }

        /// <summary>
        /// Forced-version multi-value set with no fallback; the version is re-applied each pass.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> SetEx(string address, List<OidData> oids, int snmpVer)
        {
            var count = 0;
            int errSts;
            do
            {
                _useSnmpVersion = snmpVer;
                var result = await SetDataReal(address, oids);
                switch (result.Item1)
                {
                    case V3UnknownEngineId: // unknownEngineIDError
                        EngineIdClear();
                        break;
                    case V3NotInTimeWindow: // notInTimeWindowError
                        EngineIdClear();
                        break;
                    case SnmpTimeout: // SnmpTimeout
                        break;
                    case V3UnknownUserName: // unknownUserNameError
                    case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                    case V3AuthenticationFailure: // authenticationFailureError
                    case V3PrivacyFailure: // privacyFailureError
                        return new Tuple<int, List<OidData>>(result.Item1, null);
                    default:
                        return result;
                }

                count += 1;
                errSts = result.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(errSts, null);
        }

        /// <summary>
        /// Sends all values in one set request and converts the reply with CreateMibResult. A send
        /// failure returns that code with a null list.
        /// </summary>
        async Task<Tuple<int, List<OidData>>> SetDataReal(string address, List<OidData> oids)
        {
            using (var p = new SnmpManager())
            {
                p.Async2SendInit(_config.Timeout);
                p.IpAddress = address;
                p.OidMessClear();
                p.AsyncCallback = false;
                SnmpInit(p);
                // Values are queued after SnmpInit here, unlike the get paths, which queue OIDs
                // before it.
                oids.ForEach(x => p.SetOidMess(x));

                var errSts = await p.LoadAsync(SetRequest);
                if (errSts != 0)
                {
                    return new Tuple<int, List<OidData>>(errSts, null);
                }

                await p.async2_wait();
                // The first OID is only used to label an error or timeout entry; a normal reply is
                // listed by the OIDs the agent sent back.
                var result = CreateMibResult(p, oids[0].Oid);
                // These two report codes return a null list so the caller clears the engine ID and
                // resends. Other report codes go back in Item1 for the caller's switch.
                if (result.Item1 == V3NotInTimeWindow ||
                    result.Item1 == V3UnknownEngineId)
                {
                    return new Tuple<int, List<OidData>>(result.Item1, null);
                }

                // Keeps a non-zero code from the reply. On success errSts is already 0 from
                // LoadAsync.
                if (result.Item1 != 0)
                {
                    errSts = result.Item1;
                }

                if (_useSnmpVersion == SnmpV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(errSts, result.Item2);
            }
        }

        /// <summary>
        /// Sends one set per value with whatever version _useSnmpVersion holds, without version
        /// selection or retry.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> SetOneByOne(string address, List<OidData> oids)
        {
            return await SetDataRealOneByOne(address, oids);
        }

        /// <summary>
        /// Sends one set per value over a single manager. A value whose send fails gets a
        /// StatusError entry and the loop continues.
        /// </summary>
        async Task<Tuple<int, List<OidData>>> SetDataRealOneByOne(string address, List<OidData> oids)
        {
            var mibResult = new List<OidData>();
            var retCode = 0;
            using (var p = new SnmpManager())
            {
                // Unlike the per-OID get loop, the receive timeout is set up once before the loop.
                p.Async2SendInit(_config.Timeout);
                p.IpAddress = address;
                foreach (var oid in oids)
                {
                    p.OidMessClear();
                    p.AsyncCallback = false;
                    p.SetOidMess(oid);
                    SnmpInit(p);
                    // Clears earlier async replies so that slot 0 holds this value's response.
                    p.AsyncListClear();
                    var r = await p.LoadAsync(SetRequest);
                    if (r != 0)
                    {
                        mibResult.Add(new OidData {Oid = oid.Oid, Status = StatusError});
                        continue;
                    }

                    await p.async2_wait();
                    var result = CreateMibResult(0, oid.Oid, p);
                    // Only the two engine-related codes stop the loop, returning the entries
                    // gathered so far. A timeout is recorded as an entry and the loop moves on to
                    // the next value.
                    if (result.Item1 == V3NotInTimeWindow ||
                        result.Item1 == V3UnknownEngineId)
                    {
                        return new Tuple<int, List<OidData>>(result.Item1, mibResult);
                    }

                    if (result.Item1 != 0)
                    {
                        // The last non-zero code becomes the overall code.
                        retCode = result.Item1;
                    }

                    mibResult.Add(result.Item2);
                }

                if (_useSnmpVersion == SnmpV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(retCode, mibResult);
            }
        }

        /// <summary>
        /// Walks a subtree with repeated get-next calls through the single-OID Get, collecting each
        /// reply until it leaves the subtree, fails or repeats.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetTreeData(string address, string startOid)
        {
            var count = 0;
            var mibresult = new List<OidData>();
            int errSts;
            // Starts as a timeout so a step in which no request is sent counts as unanswered.
            var result = new Tuple<int, OidData>(SnmpTimeout, null);
            var nextOid = startOid;
            do
            {
                var received = false;
                if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpV3)
                {
                    if (_config.Snmpv3Enable)
                    {
                        // The v3 step only issues a request when UseBulk is true.
                        if (_config.UseBulk)
                        {
                            // Get has its own version fallback and pass counting, so a single step
                            // here can already cover several attempts.
                            result = await Get(address, nextOid, GetNext);
                        }

                        if (result.Item1 != SnmpTimeout)
                        {
                            _priorityVersion = SnmpV3;
                            received = true;
                        }
                    }

                    if (!received && _config.Snmpv1Enable)
                    {
                        result = await Get(address, nextOid, GetNext);
                        if (result.Item1 != SnmpTimeout)
                        {
                            _priorityVersion = SnmpV1;
                            received = true;
                        }
                    }

                    // count only grows on steps that got no reply, so a long walk does not use up
                    // the retry budget.
                    if (!received)
                    {
                        count += 1;
                    }
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        result = await Get(address, nextOid, GetNext);
                        if (result.Item1 != SnmpTimeout)
                        {
                            _priorityVersion = SnmpV1;
                            received = true;
                        }
                    }

                    if (!received && _config.Snmpv3Enable)
                    {
                        if (_config.UseBulk)
                        {
                            result = await Get(address, nextOid, GetNext);
                        }

                        if (result.Item1 != SnmpTimeout)
                        {
                            _priorityVersion = SnmpV3;
                            received = true;
                        }
                    }

                    if (!received)
                    {
                        count += 1;
                    }
                }

                // In a do-while(true), continue jumps back to the always-true condition, repeating
                // the same step with the same nextOid.
                if (!received && _config.Retransmits > count)
                {
                    continue;
                }

                // Reached either with a reply or after the retries run out, in which case the
                // timeout code ends the walk below.
                errSts = result.Item1;
                // Stops on an error, when the agent returns the same OID, or when the new OID no
                // longer starts with startOid. For example, from start "1.3.6.1.2.1.2", a reply of
                // "1.3.6.1.2.1.3.1" ends the walk without being added.
                if (errSts == ErrorNone && nextOid != result.Item2.Oid &&
                    result.Item2.Oid.IndexOf(startOid, StringComparison.Ordinal) == 0)
                {
                    mibresult.Add(result.Item2);
                    nextOid = result.Item2.Oid;
                }
                else
                {
                    break;
                }
            } while (true);

            return new Tuple<int, List<OidData>>(errSts, mibresult);
        }

        /// <summary>
        /// Convenience overload that wraps one broadcast address in a list.
        /// </summary>
        public List<AsyncOidData> BroadcastGet(string broadcast, List<string> oids)
        {
            var broadcastList = new List<string> {broadcast};
            return BroadcastGet(broadcastList, oids);
        }

        /// <summary>
        /// Sends the get from each local IPv4 address to each broadcast address in parallel, blocks
        /// until every send finishes, then gathers all replies.
        /// </summary>
        public List<AsyncOidData> BroadcastGet(List<string> broadcastList, List<string> oids)
        {
            var snmps = new List<SnmpManager>();
            // Only IPv4 addresses of this host are used, because broadcast has no IPv6 equivalent.
            var hostName = Dns.GetHostName();
            var ipList = Dns.GetHostAddresses(hostName).Where(x => x.AddressFamily == AddressFamily.InterNetwork)
                .ToList();

            // One task per (broadcast, local address) pair. For example, 2 broadcast addresses and
            // 3 local addresses give 6 tasks.
            Task.WaitAll(broadcastList.SelectMany(broadcast => ipList,
                (broadcast, ip) => Task.Run(() =>
                {
                    var p = new SnmpManager
                    {
                        RevTimeout = _config.Timeout
                    };

                    // Only the read community is applied. SnmpInit is not called here, so the
                    // version, v3 credentials and engine data are not set on these managers.
                    p.SetReadCommunity(_config.ReadCommunity);

                    oids.ForEach(x => p.set_want2get_oidmess(x));

                    p.SpecifynicIpAddress = ip.ToString();
                    // Timeout is converted from milliseconds to whole seconds by integer division,
                    // so 2500 becomes 2 and anything below 1000 becomes 0.
                    p.BroadCastLoad(broadcast, _config.Timeout / 1000);
                    // The list is shared by all tasks, and List<T> is not thread-safe, so
                    // additions are serialised.
                    lock (snmps)
                    {
                        snmps.Add(p);
                    }
                })).ToArray());

            // WaitAll has returned, so every manager that finished is in the list and no task
            // still writes to it.
            var vals = new List<AsyncOidData>();
            foreach (var snmp in snmps)
            {
                vals.AddRange(snmp.GetBroadCastAllValue());
                // Each manager is disposed once its replies are copied out.
                snmp.Dispose();
            }

            return vals;
        }

        /// <summary>
        /// Convenience overload that wraps one broadcast address in a list.
        /// </summary>
        public List<AsyncOidData> BroadcastSet(string broadcast, List<OidData> oids)
        {
            var broadcastList = new List<string> {broadcast};
            return BroadcastSet(broadcastList, oids);
        }

        /// <summary>
        /// Same fan-out as BroadcastGet, but each manager carries the values to set and the write
        /// community, and uses BroadcastLoadSet.
        /// </summary>
        public List<AsyncOidData> BroadcastSet(IEnumerable<string> broadcastList, List<OidData> oids)
        {
            var snmps = new List<SnmpManager>();
            var hostName = Dns.GetHostName();
            var ipList = Dns.GetHostAddresses(hostName)
                .Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToList();

            // Each task builds its own manager, so the tasks share only the snmps list, which is
            // locked below.
            Task.WaitAll(broadcastList.SelectMany(broadcast => ipList,
                (broadcast, ip) => Task.Run(() =>
                {
                    var p = new SnmpManager
                    {
                        RevTimeout = _config.Timeout
                    };

                    p.SetWriteCommunity(_config.WriteCommunity);

                    oids.ForEach(x => p.SetOidMess(x));

                    p.SpecifynicIpAddress = ip.ToString();
                    p.BroadCastLoadSet(broadcast, _config.Timeout / 1000);
                    lock (snmps)
                    {
                        snmps.Add(p);
                    }
                })).ToArray());

            var vals = new List<AsyncOidData>();
            foreach (var snmp in snmps)
            {
                vals.AddRange(snmp.GetBroadCastAllValue());
                snmp.Dispose();
            }

            return vals;
        }

        /// <summary>
        /// Like the list Get, but the community path first tries v2c with all OIDs in one packet
        /// and falls back to v1 with one packet per OID. Targets that only answer the per-OID form
        /// are remembered through snmpV1Only.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetV2V3(string address, List<string> oids)
        {
            var count = 0;
            var errSts = GeneralError;
            var mibResult = new List<OidData>();
            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable && _priorityVersion == SnmpV3)
                {
                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpV3;
                        var resultV3 = await GetDataOnePacketRealV2V3(address, oids);
                        switch (resultV3.Item1)
                        {
                            case V3UnknownEngineId: // unknownEngineIDError
                            case V3NotInTimeWindow: // notInTimeWindowError
                                EngineIdClear();
                                break;
                            case SnmpTimeout: // SnmpTimeout
                                break;
                            case V3UnknownUserName: // unknownUserNameError
                            case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                            case V3AuthenticationFailure: // authenticationFailureError
                            case V3PrivacyFailure: // privacyFailureError
                                return new Tuple<int, List<OidData>>(resultV3.Item1, null);
                            default:
                                _priorityVersion = SnmpV3;
                                return resultV3;
                        }

                        errSts = resultV3.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        // After a target has needed the per-OID v1 form, later calls skip the v2c
                        // attempt and go straight to it.
                        if (_priorityVersion != snmpV1Only)
                        {
                            // SnmpV2 (1) makes SnmpInit use communities and also apply the bulk
                            // settings.
                            _useSnmpVersion = SnmpV2;

                            // 指定OID 毎にパケット送信方式
                            var resultV1 = await GetDataOnePacketRealV2V3(address, oids);
                            if (resultV1.Item1 != SnmpTimeout)
                            {
                                // Success over v2c stores SnmpV1 (0), not snmpV1Only, so the next
                                // call tries v2c again.
                                _priorityVersion = SnmpV1;
                                return resultV1;
                            }
                        }

                        // Set before GetOneByOne because that method sends with whatever version
                        // this field holds.
                        _useSnmpVersion = SnmpV1;

                        // OID一つ毎に送信方式
                        var resultV1OneByOne = await GetOneByOne(address, oids);
                        if (resultV1OneByOne.Item1 != SnmpTimeout)
                        {
                            // Remembers that only the per-OID v1 form answered. The value is not
                            // SnmpV3, so later calls also start with the community path.
                            _priorityVersion = snmpV1Only;
                            return new Tuple<int, List<OidData>>(resultV1OneByOne.Item1, resultV1OneByOne.Item2);
                        }

                        // The per-OID result is also used for the code when it times out,
                        // replacing any earlier v3 code.
                        errSts = resultV1OneByOne.Item1;
                    }

                    count += 1;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        if (_priorityVersion != snmpV1Only)
                        {
                            _useSnmpVersion = SnmpV2;

                            // 指定OID 毎にパケット送信方式
                            var resultV1 = await GetDataOnePacketRealV2V3(address, oids);
                            if (resultV1.Item1 != SnmpTimeout)
                            {
                                _priorityVersion = SnmpV1;
                                return resultV1;
                            }
                        }

                        _useSnmpVersion = SnmpV1;

                        // OID一つ毎に送信方式
                        var resultV1OneByOne = await GetOneByOne(address, oids);
                        if (resultV1OneByOne.Item1 != SnmpTimeout)
                        {
                            _priorityVersion = snmpV1Only;
                            return new Tuple<int, List<OidData>>(resultV1OneByOne.Item1, resultV1OneByOne.Item2);
                        }

                        errSts = resultV1OneByOne.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _useSnmpVersion = SnmpV3;
                        var resultV3 = await GetDataOnePacketRealV2V3(address, oids);
                        switch (resultV3.Item1)
                        {
                            case V3UnknownEngineId: // unknownEngineIDError
                            case V3NotInTimeWindow: // notInTimeWindowError
                                EngineIdClear();
                                break;
                            case SnmpTimeout: // SnmpTimeout
                                break;
                            case V3UnknownUserName: // unknownUserNameError
                            case V3UnsupportedSecurityLevel: // unknownSecurityLevelError
                            case V3AuthenticationFailure: // authenticationFailureError
                            case V3PrivacyFailure: // privacyFailureError
                                return new Tuple<int, List<OidData>>(resultV3.Item1, null);
                            default:
                                _priorityVersion = SnmpV3;
                                return resultV3;
                        }
                        errSts = resultV3.Item1;
                    }

                    count += 1;
                }
            } while (_config.Retransmits > count);

            // Logged only when the passes ran out with a stored code of 0.
            if (_config.Retransmits == count && errSts == 0)
            {
                Logger.Debug(LogCategory.Unknown, $"GetDataOnePacket Retry {count} (address : {address}, oid : {string.Join(", ", oids)})");
            }

            // mibResult is never filled in this method, so the fallthrough returns an empty list.
            return new Tuple<int, List<OidData>>(errSts, mibResult);
        }

        /// <summary>
        /// Same one-packet get as GetDataOnePacketReal, but with CreateMibResultV2V3, so empty
        /// varbinds do not change the overall code.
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

                oids.ForEach(x => p.set_want2get_oidmess(x));

                SnmpInit(p);

                var errSts = await p.LoadAsync(GetNormal);
                if (errSts != 0)
                {
                    return new Tuple<int, List<OidData>>(errSts, mibResult);
                }

                await p.async2_wait();

                foreach (var indexvalue in oids.Select((value, index) => new { value, index }))
                {
                    var mibResultItem = CreateMibResultV2V3(indexvalue.index, indexvalue.value, p);
                    // Only the two engine-related codes end the loop early, returning the entries
                    // gathered so far. Other report codes are kept as errSts and the loop
                    // continues.
                    if (mibResultItem.Item1 == V3NotInTimeWindow ||
                        mibResultItem.Item1 == V3UnknownEngineId)
                    {
                        return new Tuple<int, List<OidData>>(mibResultItem.Item1, mibResult);
                    }

                    if (mibResultItem.Item1 != 0)
                    {
                        errSts = mibResultItem.Item1;
                    }

                    mibResult.Add(mibResultItem.Item2);
                }

                if (_useSnmpVersion == SnmpV3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(errSts, mibResult);
            }
        }

        /// <summary>
        /// Like CreateMibResult(id), but exception values and Null only show in the entry's Status
        /// and never set errSts, so a v2c reply with some empty varbinds still returns 0.
        /// </summary>
        private static Tuple<int, OidData> CreateMibResultV2V3(int id, string oid, SnmpManager p, int getType = GetNormal)
        {
            var errSts = 0;
            var mibResult = new OidData { Oid = oid };
            var data = new AsyncOidData();
            if (p.GetAsyncValue(0, ref data) == 0)
            {
                if (data.ErrSts == ErrorNone)
                {
                    var miboid = data.GetValue(id);

                    // A varbind missing at position id is reported as a timeout for that OID.
                    if (miboid != null)
                    {
                        if (p.GetRcvOperation() == ReportPdu)
                        {
                            return new Tuple<int, OidData>(CheckReport(p, miboid.Oid), null);
                        }

                        if (getType == 1)
                        {
                            mibResult.Oid = miboid.Oid;
                        }

                        mibResult.Syntax = miboid.Syntax;
                        // The returned entry is the received varbind after conversion, carrying
                        // the OID the agent sent back.
                        mibResult = OidDataToString(miboid);
                    }
                    else
                    {
                        errSts = SnmpTimeout;
                        mibResult.Status = StatusError;
                    }
                }
                else
                {
                    mibResult.Status = data.ErrSts;
                    errSts = data.ErrSts;
                }
            }
            else
            {
                // No stored response in slot 0 means a timeout, recorded against the requested
                // OID.
                errSts = SnmpTimeout;
                mibResult.Status = StatusError;
            }

            return new Tuple<int, OidData>(errSts, mibResult);
        }
    }
}

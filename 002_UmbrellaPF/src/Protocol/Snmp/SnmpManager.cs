using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Umbrella.PF.Protocol.Snmp
{
    /// <summary>
    /// UDP transport of one manager: encodes the queued OidMess list (OidEncode, or OidEncodeV3 for
    /// v3), sends it to IpAddress:SnmpPort and decodes the replies (OidDecode). The async calls keep
    /// each reply as an AsyncOidData; Load keeps the reply in the OidMess list itself.
    /// </summary>
    public class SnmpManager : SnmpBase, IDisposable
    {
        public const int SNMPV1 = (int)snmp_ver.SNMP_V1;
        public const int SNMPV2C = (int)snmp_ver.SNMP_V2C;
        public const int SNMPV3 = (int)snmp_ver.SNMP_V3;

        /// <summary>Request types passed to Load and LoadAsync; they are the PDU numbers.</summary>
        public const int GET_GETNEXT = (int)SnmpPduType.GetNextRequest;
        public const int GET_TYPE_SET = (int)SnmpPduType.SetRequest;
        public const int GET_GETBULK = (int)SnmpPduType.GetBulk;
        public const int TYPE_REPORT = (int)SnmpPduType.Report;

        public const int SNMP_MSG_FLAG_AUTH = 0x01;
        public const int SNMP_MSG_FLAG_PRIV = 0x02;
        public const int SNMP_MSG_FLAG_RPRT = 0x04;

        /// <summary>USM reports, as the SnmpErrors.UsmStats* codes.</summary>
        public const int SNMP_RPRT_USM_UNSUPTSECURITYLEVEL = -101;
        public const int SNMP_RPRT_USM_NOTINTIMEWINDOW = -102;
        public const int SNMP_RPRT_USM_USER_NOTFOUND = -103;
        public const int SNMP_RPRT_USM_UNKNOWNENGINEID = -104;
        public const int SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL = -105;
        public const int SNMP_RPRT_USM_PR_UD = -106;

        public const int SNMP_SYNTAX_INT = (int)ber_syntax.SYNTAX_INT;
        public const int SNMP_SYNTAX_INT32 = (int)ber_syntax.SYNTAX_ENUM;
        public const int SNMP_SYNTAX_OCTETS = (int)ber_syntax.SYNTAX_OSTRING;
        public const int SNMP_SYNTAX_NULL = (int)ber_syntax.SYNTAX_NULL;
        public const int SNMP_SYNTAX_IPADDR = (int)ber_syntax.SYNTAX_IPADD;
        public const int SNMP_SYNTAX_COUNTER32 = (int)ber_syntax.SYNTAX_CNT32;
        public const int SNMP_SYNTAX_GAUGE32 = (int)ber_syntax.SYNTAX_GAC;
        public const int SNMP_SYNTAX_TIMETICKS = (int)ber_syntax.SYNTAX_TIME;
        public const int SNMP_SYNTAX_UINT32 = (int)BER.StdSyntaxes.UNSIGNED32;
        public const int SNMP_SYNTAX_NOSUCHOBJECT = (int)ber_syntax.SYNTAX_NOSUCHOBJECT;
        public const int SNMP_SYNTAX_NOSUCHINSTANCE = (int)ber_syntax.SYNTAX_NOSUCHINSTANCE;
        public const int SNMP_SYNTAX_ENDOFMIBVIEW = (int)ber_syntax.SYNTAX_ENDOFMIBVIEW;

        public string IpAddress { get; set; }
        public int SnmpPort { get; set; } = 161;
        /// <summary>Reply timeout in milliseconds for Load and the broadcast loads.</summary>
        public int RevTimeout { get; set; } = 3000;
        /// <summary>Local address the broadcast loads send from.</summary>
        public string SpecifynicIpAddress { get; set; }
        public bool AsyncCallback { get; set; }

        public string want2get_oidmess
        {
            set { set_want2get_oidmess(value); }
        }

        private int _asyncTimeout = 3000;
        private UdpClient _udp;
        private readonly List<AsyncOidData> _asyncList = new List<AsyncOidData>();
        private readonly List<AsyncOidData> _broadcastList = new List<AsyncOidData>();

        public void SetVer(int ver) => Ver = ver;
        public void SetWriteCommunity(string com) => set_write_community(com);
        public void SetReadCommunity(string com) => set_read_community(com);
        public void SetMaxRepetition(int n) => MaxRepetitions = n;
        public void SetNonRepeaters(int n) => NonRepeaters = n;
        public void SetV3AuthProto(int proto) => V3AuthProto = proto;
        public void SetV3PrivacyProto(int proto) => V3PrivacyProto = proto;
        public void SetV3AuthPassword(string pass) => V3AuthPassword = pass;
        public void SetV3PrivacyPassword(string pass) => V3PrivacyPassword = pass;
        public void SetV3UsmAuthKey(byte[] key) => Buffer.BlockCopy(key, 0, V3UsmAuthKey, 0, Math.Min(key.Length, V3UsmAuthKey.Length));
        public void SetV3UsmPrivacyKey(byte[] key) => Buffer.BlockCopy(key, 0, V3UsmPrivacyKey, 0, Math.Min(key.Length, V3UsmPrivacyKey.Length));
        public void SetV3UserName(string name) => V3UserName.SetString(name);
        public void SetV3ContextName(string name) => V3ContextName.SetString(name);
        public void SetV3GlobalDataMsgFlag(int flag) => V3GlobalDataMsgFlag = (byte)flag;
        public void SetV3AuthEngineId(byte[] id) => V3AuthEngineId = (byte[])id.Clone();
        public void SetV3ContextEngineId(byte[] id) => V3ContextEngineId = (byte[])id.Clone();
        public void SetV3AuthEngineBoots(int boots) => V3AuthEngineBoots = boots;
        public void SetV3AuthEngineTime(int time) => V3AuthEngineTime = time;
        public int GetReceiveV3AuthEngineIdLen() => RcvV3AuthEngineId.Length;
        public int GetReceiveV3ContextEngineIdLen() => RcvV3ContextEngineId.Length;
        public void GetRcvV3AuthEngineId(byte[] dest) => Buffer.BlockCopy(RcvV3AuthEngineId, 0, dest, 0, Math.Min(dest.Length, RcvV3AuthEngineId.Length));
        public void GetRcvV3ContextEngineId(byte[] dest) => Buffer.BlockCopy(RcvV3ContextEngineId, 0, dest, 0, Math.Min(dest.Length, RcvV3ContextEngineId.Length));
        public int GetRcvV3AuthEngineBoots() => RcvV3AuthEngineBoots;
        public int GetRcvV3AuthEngineTime() => RcvV3AuthEngineTime;
        public int GetRcvOperation() => RcvOperation;
        public int GetErrorStatus() => ErrSts;

        /// <summary>
        /// Takes the engine id, boots and time of the report just received as the values to send,
        /// so the next request is in the agent's time window.
        /// </summary>
        public void SetV3AuthData()
        {
            V3AuthEngineId = (byte[])RcvV3AuthEngineId.Clone();
            V3ContextEngineId = (byte[])RcvV3AuthEngineId.Clone();
            V3AuthEngineBoots = RcvV3AuthEngineBoots;
            V3AuthEngineTime = RcvV3AuthEngineTime;
        }

        public void Async2SendInit(int timeout)
        {
            _asyncTimeout = timeout;
            _asyncList.Clear();
        }

        public void AsyncListClear() => _asyncList.Clear();

        /// <summary>
        /// Sends the queued request as getType (get, getnext, set or getbulk). Returns NoError once
        /// it is sent; async2_wait then takes the reply.
        /// </summary>
        public async Task<int> LoadAsync(int getType = (int)SnmpPduType.GetRequest)
        {
            try
            {
                if (Ver == SNMPV3)
                {
                    var ret = await PrepareV3(_asyncTimeout).ConfigureAwait(false);
                    if (ret != (int)SnmpError.NoError)
                    {
                        return ret;
                    }
                }

                var packet = Encode(getType);
                if (packet == null)
                {
                    return (int)SnmpError.SendError;
                }

                await Udp().SendAsync(packet, packet.Length, IpAddress, SnmpPort).ConfigureAwait(false);
                return (int)SnmpError.NoError;
            }
            catch (Exception)
            {
                return (int)SnmpError.SendError;
            }
        }

        /// <summary>
        /// Waits up to the Async2SendInit timeout for the reply to the last request and keeps it.
        /// Replies to other requests are dropped.
        /// </summary>
        public async Task async2_wait()
        {
            var data = await ReceiveAsync(_asyncTimeout).ConfigureAwait(false);
            if (data != null)
            {
                _asyncList.Add(data);
            }
        }

        /// <summary>Returns 0 and the reply at index i, or Timeout when there is none.</summary>
        public int GetAsyncValue(int i, ref AsyncOidData data)
        {
            if (i >= _asyncList.Count)
            {
                return (int)SnmpError.Timeout;
            }

            data = _asyncList[i];
            return (int)SnmpError.NoError;
        }

        /// <summary>
        /// Blocking request: sends, waits RevTimeout for the reply and decodes it into the OidMess
        /// list and ErrSts. Returns NoError, Timeout or the decoder's error.
        /// </summary>
        public int Load(int getType)
        {
            try
            {
                if (Ver == SNMPV3)
                {
                    var ret = PrepareV3(RevTimeout).GetAwaiter().GetResult();
                    if (ret != (int)SnmpError.NoError)
                    {
                        return ret;
                    }
                }

                var packet = Encode(getType);
                if (packet == null)
                {
                    return (int)SnmpError.SendError;
                }

                Udp().Send(packet, packet.Length, IpAddress, SnmpPort);
                var sw = Stopwatch.StartNew();
                while (sw.ElapsedMilliseconds < RevTimeout)
                {
                    var bytes = ReceiveBytes(RevTimeout - (int)sw.ElapsedMilliseconds);
                    if (bytes == null)
                    {
                        break;
                    }

                    RetMessNum = 0;
                    if (OidDecode.BerDecode(this, null, bytes.Item1) == (int)SnmpError.SNMP_ERR_NONE && IsAnswer())
                    {
                        return (int)SnmpError.NoError;
                    }
                }

                return (int)SnmpError.Timeout;
            }
            catch (Exception)
            {
                return (int)SnmpError.SendError;
            }
        }

        /// <summary>Varbind i of the reply taken by Load, or null past the end.</summary>
        public OidData GetValue(int i)
        {
            if (i >= RetMessNum)
            {
                return null;
            }

            var data = new OidData();
            return GetValue(i, ref data) == 0 ? data : null;
        }

        public void BroadCastLoad(string broadcast, int waitSeconds) => BroadCast(broadcast, waitSeconds, (int)SnmpPduType.GetRequest);

        public void BroadCastLoadSet(string broadcast, int waitSeconds) => BroadCast(broadcast, waitSeconds, (int)SnmpPduType.SetRequest);

        public List<AsyncOidData> GetBroadCastAllValue() => _broadcastList.ToList();

        /// <summary>
        /// Sends one request to a broadcast address from SpecifynicIpAddress and keeps every reply
        /// that comes within waitSeconds, each with the address it came from.
        /// </summary>
        private void BroadCast(string broadcast, int waitSeconds, int getType)
        {
            try
            {
                var local = string.IsNullOrEmpty(SpecifynicIpAddress) ? System.Net.IPAddress.Any : System.Net.IPAddress.Parse(SpecifynicIpAddress);
                _udp?.Close();
                _udp = new UdpClient(new IPEndPoint(local, 0)) { EnableBroadcast = true };
                var packet = Encode(getType);
                if (packet == null)
                {
                    return;
                }

                _udp.Send(packet, packet.Length, broadcast, SnmpPort);
                var sw = Stopwatch.StartNew();
                while (sw.ElapsedMilliseconds < waitSeconds * 1000L)
                {
                    var bytes = ReceiveBytes((int)(waitSeconds * 1000L - sw.ElapsedMilliseconds));
                    if (bytes == null)
                    {
                        break;
                    }

                    var data = new AsyncOidData { Address = bytes.Item2.Address.ToString() };
                    if (OidDecode.BerDecode(this, data, bytes.Item1) == (int)SnmpError.SNMP_ERR_NONE && IsAnswer())
                    {
                        _broadcastList.Add(data);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private UdpClient Udp() => _udp ?? (_udp = new UdpClient(0));

        private byte[] Encode(int getType)
        {
            Operation = getType;
            IncrementRequestId();
            V3GlobalDataMsgid = RequestId;
            using (var ms = new MemoryStream())
            {
                var ret = Ver == SNMPV3 ? OidEncodeV3.BerEncodeV3(this, ms) : new OidEncode().BerEncode(this, ms);
                return ret == 0 ? ms.ToArray() : null;
            }
        }

        /// <summary>A reply belongs to the last request when its id matches; a v3 report always does.</summary>
        private bool IsAnswer() => RcvRequestId == RequestId || (Ver == SNMPV3 && RcvOperation == TYPE_REPORT);

        private async Task<AsyncOidData> ReceiveAsync(int timeout)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < timeout)
            {
                var receive = Udp().ReceiveAsync();
                var done = await Task.WhenAny(receive, Task.Delay(Math.Max(1, timeout - (int)sw.ElapsedMilliseconds))).ConfigureAwait(false);
                if (done != receive)
                {
                    // The pending receive is dropped with the socket, so a late reply cannot be
                    // taken as the answer to a later request.
                    _udp.Close();
                    _udp = null;
                    _ = receive.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                    return null;
                }

                UdpReceiveResult result;
                try
                {
                    result = await receive.ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Windows reports an ICMP port unreachable as a reset on the next receive.
                    continue;
                }

                var data = new AsyncOidData { Address = result.RemoteEndPoint.Address.ToString() };
                if (OidDecode.BerDecode(this, data, result.Buffer) == (int)SnmpError.SNMP_ERR_NONE && IsAnswer())
                {
                    return data;
                }
            }

            return null;
        }

        private Tuple<byte[], IPEndPoint> ReceiveBytes(int timeout)
        {
            if (timeout <= 0)
            {
                return null;
            }

            var udp = _udp ?? Udp();
            udp.Client.ReceiveTimeout = timeout;
            try
            {
                IPEndPoint remote = null;
                var bytes = udp.Receive(ref remote);
                return Tuple.Create(bytes, remote);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
            {
                return ReceiveBytes(timeout - 1);
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// Before a v3 request: when no engine id is known yet, asks the agent for it with an empty,
        /// unauthenticated reportable request (RFC 3414 discovery) and takes engine id, boots and
        /// time from its report. Then localizes the keys from the passwords, if passwords are used.
        /// </summary>
        private async Task<int> PrepareV3(int timeout)
        {
            if (V3AuthEngineId.All(b => b == 0))
            {
                var flag = V3GlobalDataMsgFlag;
                var user = V3UserName.GetString();
                var saved = GetOidMessAll().ToList();
                OidMessClear();
                V3GlobalDataMsgFlag = SNMP_MSG_FLAG_RPRT;
                V3UserName.SetString(string.Empty);
                var packet = Encode((int)SnmpPduType.GetRequest);
                V3GlobalDataMsgFlag = flag;
                V3UserName.SetString(user);
                saved.ForEach(SetOidMessDirect);
                if (packet == null)
                {
                    return (int)SnmpError.SendError;
                }

                await Udp().SendAsync(packet, packet.Length, IpAddress, SnmpPort).ConfigureAwait(false);
                var report = await ReceiveAsync(timeout).ConfigureAwait(false);
                if (report == null)
                {
                    return (int)SnmpError.Timeout;
                }

                SetV3AuthData();
                Ver = SNMPV3;
            }

            if (!string.IsNullOrEmpty(V3AuthPassword) && V3Util.GenerateKeyedHash(this) != 0)
            {
                return SNMP_RPRT_USM_WRONGDIGESTS_AUTH_FAIL;
            }

            return (int)SnmpError.NoError;
        }

        public void Dispose()
        {
            _udp?.Close();
            _udp = null;
        }
    }
}

/*
 * Holds the state of an SNMP exchange: outgoing header values (version, operation, request ID,
 * communities, bulk parameters, v3 security data) and the Rcv* counterparts that OidDecode fills
 * from a response. The private OidMess list holds the request's bindings, added through SetOidMess
 * or set_want2get_oidmess, and also the results, because the decoder fills existing entries in
 * place and appends new ones with SetOidMessDirect. SnmpInit, Snmpv3Init and Snmpv3Clear reset the
 * error fields and v3 defaults between uses. The constructor draws the starting request ID and the
 * privacy salt values.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Umbrella.PF.Protocol.Snmp
{
    public partial class SnmpBase
    {
        public int Ver { get; set; }                 /* SNMP message version            */
        public int Operation { get; set; }           /* SNMP operation type             */
        public int ErrSts { get; set; }              /* Snmp response Error Status      */
        public int ErrIdx { get; set; }              /* Snmp response Error Index       */
        public int RequestId { get; set; }           /* SNMP request ID                 */
        /// <summary>
        /// readonly fixes only the OctStr reference; its contents still change through
        /// set_write_community.
        /// </summary>
        public readonly OctStr WriteCommunity;       /* Write community name            */
        public readonly OctStr ReadCommunity;        /* SNMPv1 read community name      */
        public int RcvOperation { get; set; }
        public int RetMessNum { get; set; }
        public int RcvRequestId { get; set; }
        public OctStr RcvWriteCommunity;
        public OctStr RcvReadCommunity;
        public int NonRepeaters { get; set; }
        public int MaxRepetitions { get; set; }
        public int RcvNonRepeaters { get; set; }
        public int RcvMaxRepetitions { get; set; }

        /* V3 GLOBAL DATA*/
        public int V3GlobalDataMsgid { get; set; }            /*!< Global data.msgID         */
        public int V3GlobalDataMaxSize { get; set; }          /*!< Global data.msgMaxSiz     */
        public byte V3GlobalDataMsgFlag { get; set; }         /*!< Global data.msgFlags      */
        public int V3GlobalDataSecurityModel { get; set; }    /*!< Global data.msgSecurityMo */
        public int V3AuthEngineBoots { get; set; }		     /*!< Varable security  paramete*/
        public int V3AuthEngineTime { get; set; }		     /*!< Varable security  paramete*/
        public int RcvV3GlobalDataMsgid { get; set; }         /*!< Global data.msgID         */
        public int RcvV3GlobalDataMaxSize { get; set; }       /*!< Global data.msgMaxSiz     */
        public byte RcvV3GlobalDataMsgFlag { get; set; }      /*!< Global data.msgFlags      */
        public int RcvV3GlobalDataSecurityModel { get; set; } /*!< Global data.msgSecurityMo */
        public int RcvV3AuthEngineBoots { get; set; }         /*!< Varable security  paramete*/
        public int RcvV3AuthEngineTime { get; set; }          /*!< Varable security  paramete*/
        public byte[] V3AuthParameters { get; set; }          /*!< Varable security paramete   */
        public byte[] V3PrivacyParameters { get; set; }       /*!< Varable security paramete   */
        public int V3PrivacyProto { get; set; }               /*!< Varable security paramete   */
        public int V3AuthProto { get; set; }                  /*!< Varable security paramete   */
        public byte[] V3UsmAuthKey { get; set; }             /*!< Varable security paramete   */
        public byte[] V3UsmPrivacyKey { get; set; }          /*!< Varable security paramete   */
        public uint V3SnmpDesSaltInteger { get; set; }        /*!< Varable security paramete   */
        public uint V3SnmpAesSaltU64Low { get; set; }         /*!< Varable security paramete   */
        public uint V3SnmpAesSaltU64High { get; set; }        /*!< Varable security paramete   */
        public string V3AuthPassword { get; set; }
        public string V3PrivacyPassword { get; set; }

        public readonly OctStr V3UserName;
        public OctStr V3ContextName;
        public OctStr RcvV3UserName;
        public OctStr RcvV3ContextName;
        public byte[] V3AuthEngineId { get; set; }
        public byte[] V3ContextEngineId { get; set; }
        public byte[] RcvV3AuthEngineId { get; set; }
        public byte[] RcvV3AuthParameters { get; set; }
        public byte[] RcvV3PrivacyParameters { get; set; }
        public byte[] RcvV3ContextEngineId { get; set; }

        /// <summary>
        /// The template that Snmpv3Clear and EngineIdClear copy into V3AuthEngineId. readonly fixes
        /// the array, but its 12 bytes, zero at start, stay writable.
        /// </summary>
        public readonly byte[] V3AuthInitEngineId = new byte[12];
        private readonly List<OidMess> _snmpMess;
        /// <summary>
        /// A static counter shared by all instances; each constructor increments it to seed Random.
        /// </summary>
        private static int _requestIdSeed;
        /// <summary>
        /// A shared cryptographic generator used for the v3 salt values.
        /// </summary>
        private static readonly RandomNumberGenerator Rand = RandomNumberGenerator.Create();

        public SnmpBase()
        {
            Ver = 0;
            ErrIdx = 0;
            ErrSts = 0;
            NonRepeaters = 0;
            // Bulk requests default to 0 non-repeaters and 5 repetitions.
            MaxRepetitions = 5;

            _requestIdSeed++;
            // The seed is the construction count, so the nth SnmpBase created in a process gets
            // the same starting RequestId, in the range 0..29999, on every run.
            var rnd = new Random(_requestIdSeed);
            RequestId = rnd.Next(30000);
            WriteCommunity = new OctStr();
            ReadCommunity = new OctStr();
            RcvWriteCommunity = new OctStr();
            RcvReadCommunity = new OctStr();
            _snmpMess = new List<OidMess>();
            WriteCommunity.SetString("internal");
            ReadCommunity.SetString("public");

            V3GlobalDataMsgid = 1;
            V3GlobalDataMaxSize = 65520;
            V3GlobalDataMsgFlag = 0;
            V3GlobalDataSecurityModel = (int)SnmpV3SecurityMode.SNMPV3_SECURITY_MODEL_USM;
            V3AuthEngineId = new byte[12];
            RcvV3AuthEngineId = new byte[12];
            V3AuthEngineBoots = 0;
            V3AuthEngineTime = 0;
            V3UserName = new OctStr();
            V3ContextName = new OctStr();
            RcvV3UserName = new OctStr();
            RcvV3ContextName = new OctStr();
            // Auth parameters default to 12 bytes; Snmpv3Init replaces them with larger buffers
            // for the SHA-2 protocols.
            V3AuthParameters = new byte[12];
            RcvV3AuthParameters = new byte[12];
            V3PrivacyParameters = new byte[8];
            RcvV3PrivacyParameters = new byte[8];
            V3PrivacyProto = (int)SnmpV3PrivMode.SNMPV3_PRIV_MODE_DES56;
            V3AuthProto = (int)SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_MD5;
            V3UsmAuthKey = new byte[64];
            V3UsmPrivacyKey = new byte[64];
            V3ContextEngineId = new byte[12];
            RcvV3ContextEngineId = new byte[12];
            // Rnd32 with uint.MaxValue gives a full 32-bit random value for each salt part.
            V3SnmpDesSaltInteger = Rnd32(uint.MaxValue);
            V3SnmpAesSaltU64Low = Rnd32(uint.MaxValue);
            V3SnmpAesSaltU64High = Rnd32(uint.MaxValue);
        }

        public void SnmpInit()
        {
            ErrIdx = 0;
            ErrSts = 0;
        }

        public void Snmpv3Init()
        {
            Ver = (int)snmp_ver.SNMP_V3;
            ErrIdx = 0;
            ErrSts = 0;
            V3GlobalDataMaxSize = 65520;
            V3GlobalDataSecurityModel = (int)SnmpV3SecurityMode.SNMPV3_SECURITY_MODEL_USM;

            // The auth parameter buffer is sized by the auth protocol: a fresh zeroed 24, 32 or 48
            // bytes for SHA256, SHA384 or SHA512. Any other protocol keeps the current buffer.
            if (V3AuthProto == (int)SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_SHA256)
            {
                V3AuthParameters = new byte[24];
            }
            else if (V3AuthProto == (int)SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_SHA384)
            {
                V3AuthParameters = new byte[32];
            }
            else if (V3AuthProto == (int)SnmpV3AuthMode.SNMPV3_AUTH_HMAC_MODE_SHA512)
            {
                V3AuthParameters = new byte[48];
            }
        }

        /// <summary>
        /// Unlike Snmpv3Init, this also clears the message flags, engine boots, engine time and
        /// engine ID, and leaves V3AuthParameters as they are.
        /// </summary>
        public void Snmpv3Clear()
        {
            Ver = (int)snmp_ver.SNMP_V3;
            ErrIdx = 0;
            ErrSts = 0;
            V3GlobalDataMaxSize = 65520;
            V3GlobalDataMsgFlag = 0;
            V3GlobalDataSecurityModel = (int)SnmpV3SecurityMode.SNMPV3_SECURITY_MODEL_USM;
            V3AuthEngineBoots = 0;
            V3AuthEngineTime = 0;
            // A new array keeps V3AuthEngineId separate from the template, so later writes to it
            // leave V3AuthInitEngineId unchanged.
            V3AuthEngineId = new byte[V3AuthInitEngineId.Length];
            Buffer.BlockCopy(V3AuthInitEngineId, 0, V3AuthEngineId, 0, V3AuthInitEngineId.Length);
        }

        public void set_write_community(string com)
        {
            WriteCommunity.SetString(com);
        }

        public void set_read_community(string com)
        {
            ReadCommunity.SetString(com);
        }

        public void EngineIdClear()
        {
            V3AuthEngineId = new byte[V3AuthInitEngineId.Length];
            Buffer.BlockCopy(V3AuthInitEngineId, 0, V3AuthEngineId, 0, V3AuthInitEngineId.Length);
        }

        /// <summary>
        /// The binding is added only when OidMess.Set accepts the data; otherwise the list is
        /// unchanged and false is returned.
        /// </summary>
        public bool SetOidMess(OidData data)
        {
            var temp = new OidMess();
            if (!temp.Set(data))
            {
                return false;
            }

            _snmpMess.Add(temp);

            return true;
        }

        public void SetOidMessDirect(OidMess data)
        {
            _snmpMess.Add(data);
        }

        public bool set_want2get_oidmess(string oid)
        {
            // The Oid setter splits on '.' and runs int.Parse on each part, so an empty part, as
            // in "1.3.", throws FormatException here.
            var data = new OidData { Oid = oid };

            var oData = new OidMess();

            if (!oData.Set(data))
            {
                return false;
            }

            _snmpMess.Add(oData);
            // Each successful call also sets the operation to GET.
            Operation = (int)snmp_operation.SNMP_GET;

            return true;
        }

        public void OidMessClear()
        {
            _snmpMess.Clear();
        }

        /// <summary>
        /// Returns -1 for an index at or past the end; otherwise it copies entry i into data and
        /// returns 0.
        /// </summary>
        public int GetValue(int i, ref OidData data)
        {
            if (_snmpMess.Count <= i)
            {
                return -1;
            }

            _snmpMess[i].Get(ref data);
            return 0;
        }

        public OidMess GetOidMess(int i)
        {
            return _snmpMess[i];
        }

        /// <summary>
        /// Returns the live list: OidDecode.GetInstance reads entries from it and appends to it
        /// through SetOidMessDirect.
        /// </summary>
        public List<OidMess> GetOidMessAll()
        {
            return _snmpMess;
        }

        public int GetOidMessCount()
        {
            return _snmpMess.Count;
        }

        public void IncrementRequestId()
        {
            RequestId++;
        }

        private static int NextRandom(int maxValue)
        {
            var buffer = new byte[4];
            Rand.GetBytes(buffer);
            // Four random bytes read as a uint, reduced modulo maxValue, give 0..maxValue-1; for
            // example, maxValue 4 keeps the low two bits.
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
        }

        private static uint Rnd32(uint u)
        {
            // For u below 0x7FFFFFFF, u+1 still fits in an int, so NextRandom(u+1) gives 0..u; u =
            // 9 gives 0..9.
            if (u < 0x7FFFFFFF)
            {
                return (uint)NextRandom((int)u + 1);
            }

            /* Long increase */
            uint r;
            for (; ; )
            {
                // Larger bounds are built in two parts: 30 random high bits shifted left by 2
                // (0..0xFFFFFFFC), then 2 random low bits, and any candidate above u is drawn
                // again. For u = uint.MaxValue no candidate can exceed it, so the first draw is
                // returned.
                r = (uint)NextRandom(0x40000000) << 2;
                if (r > u)
                {
                    continue;
                }

                r |= (uint)NextRandom(4);
                if (r <= u)
                {
                    break;
                }
            }

            return r;
        }
    }
}

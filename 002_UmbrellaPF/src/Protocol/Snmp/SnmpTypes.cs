namespace Umbrella.PF.Protocol.Snmp
{
    /// <summary>
    /// Result codes of the encoder, decoder and transport. Timeout is -1, the code callers read as
    /// "device did not answer"; the decoder's data mismatch is -3, the same as SnmpErrors.DecodeError.
    /// </summary>
    public enum SnmpError
    {
        NoError = 0,
        SNMP_ERR_NONE = 0,
        Timeout = -1,
        SendError = -2,
        SNMP_ERR_CODE_DATA_MISMATCH = -3,
    }

    /// <summary>
    /// Status of a get that carries no value: no response, a read-only error status, or the
    /// varbind exceptions noSuchInstance / endOfMibView (the codes SnmpManagerWrapper reports).
    /// </summary>
    public enum VarBindErrEnum
    {
        NORESPONSE = -1,
        READONLY = 4,
        NOSUCHINSTANCE = 0x81,
        ENDOFMIBVIEW = 0x82,
    }

    /// <summary>BER tags of the message structure.</summary>
    public enum ber_tag
    {
        SNMP_TAG_INTEGER = 0x02,
        SNMP_TAG_OCTS = 0x04,
        SNMP_TAG_OID = 0x06,
        SNMP_TAG_SEQ = 0x30,
    }

    /// <summary>BER tags of varbind values.</summary>
    public enum ber_syntax
    {
        SYNTAX_INT = 0x02,
        SYNTAX_OSTRING = 0x04,
        SYNTAX_NULL = 0x05,
        SYNTAX_ODOID = 0x06,
        SYNTAX_ENUM = 0x0A,
        SYNTAX_IPADD = 0x40,
        SYNTAX_CNT32 = 0x41,
        SYNTAX_GAC = 0x42,
        SYNTAX_TIME = 0x43,
        SYNTAX_OPAQUE = 0x44,
        SYNTAX_CNT64 = 0x46,
        SYNTAX_NOSUCHOBJECT = 0x80,
        SYNTAX_NOSUCHINSTANCE = 0x81,
        SYNTAX_ENDOFMIBVIEW = 0x82,
    }

    /// <summary>Version numbers as they go on the wire.</summary>
    public enum snmp_ver
    {
        SNMP_V1 = 0,
        SNMP_V2C = 1,
        SNMP_V3 = 3,
    }

    public enum snmp_operation
    {
        SNMP_GET = 0,
    }

    public enum SnmpV3SecurityMode
    {
        SNMPV3_SECURITY_MODEL_USM = 3,
    }

    /// <summary>Same numbers as Snmpv3Constants.AuthProtocol.</summary>
    public enum SnmpV3AuthMode
    {
        SNMPV3_AUTH_HMAC_MODE_MD5 = 1,
        SNMPV3_AUTH_HMAC_MODE_SHA1 = 2,
        SNMPV3_AUTH_HMAC_MODE_SHA256 = 3,
        SNMPV3_AUTH_HMAC_MODE_SHA384 = 4,
        SNMPV3_AUTH_HMAC_MODE_SHA512 = 5,
    }

    /// <summary>Same numbers as Snmpv3Constants.EncryptProtocol.</summary>
    public enum SnmpV3PrivMode
    {
        SNMPV3_PRIV_MODE_DES56 = 1,
    }

    /// <summary>Value syntaxes for OidData.Syntax when a value is built from text.</summary>
    public static class SnmpClient
    {
        public static class SnmpSyntax
        {
            public const int Integer = 0x02;
            public const int OString = 0x04;
            public const int Oid = 0x06;
            public const int IpAddress = 0x40;
        }
    }

    public partial class SnmpBase
    {
        public enum SnmpPduType
        {
            GetRequest = 0,
            GetNextRequest = 1,
            GetResponse = 2,
            SetRequest = 3,
            GetBulk = 5,
            Report = 8,
        }

        public enum SnmpSyntaxType
        {
            DisplayString = 0x04,
            Null = 0x05,
            Oid = 0x06,
            IpAddress = 0x40,
            Opaque = 0x44,
            NoSuchObject = 0x80,
            NoSuchInstance = 0x81,
            EndOfMibView = 0x82,
        }

        public enum SnmpSyntaxBytes
        {
            Counter = 0x41,
        }
    }
}

namespace Umbrella.PF.Protocol.Snmp.BER
{
    public enum StdTags
    {
        MESSAGE_ENCODE_TAG = 0x30,
        SEQUENCE_OR_ARRAY = 0x30,
        GET_PDU_TAGS_SET = 0xA0,
    }

    /// <summary>
    /// Value tags the encoder writes. BER_SNMP_INTEGER is the ENUMERATED tag, which the decoder
    /// reads like INTEGER; UNSIGNED32 is the old UInteger32 tag, which the v3 encoder skips.
    /// </summary>
    public enum StdSyntaxes
    {
        INTEGER = 0x02,
        OCTET_STR = 0x04,
        NULL = 0x05,
        BER_SNMP_OBJECTIDENTIFIER = 0x06,
        BER_SNMP_INTEGER = 0x0A,
        IPADDRESS = 0x40,
        BER_SNMP_COUNTER = 0x41,
        BER_SNMP_GAUGE = 0x42,
        BER_SNMP_TIMETICKS = 0x43,
        BER_SNMP_OPAQUE = 0x44,
        BER_SNMP_NSAPADDRESS = 0x45,
        BER_SNMP_COUNTER64 = 0x46,
        UNSIGNED32 = 0x47,
        NO_SUCH_OBJECT = 0x80,
        NO_SUCH_INSTANCE = 0x81,
        END_OF_MIB_VIEW = 0x82,
    }

    /// <summary>PDU types. SET_UNASSIGNED is an agent's v1 set reply (SnmpConstants.Operation.SetResp).</summary>
    public enum Commands
    {
        SET_UNASSIGNED = -1,
        GET_REQUEST = 0,
        GET_NEXT_REQUEST = 1,
        GET_RESPONSE = 2,
        SET_REQUEST = 3,
        GET_BULK_REQUEST = 5,
    }
}

namespace TaltaVio
{
    /// <summary>Result codes of the v3 decoder.</summary>
    public static class Protocol
    {
        public const int STAT_OK = 0;
        public const int STAT_ERROR = -3;
    }

    /// <summary>USM privacy protocols (numbers of Snmpv3Constants.EncryptProtocol) and key kinds.</summary>
    public static class Snmp
    {
        public const int V3_USM_AUTH_KEY = 1;
        public const int V3_USM_PRIVACY_KEY = 2;
        public const int V3_USM_PRIVACY_DES = 1;
        public const int V3_USM_PRIVACY_AES = 2;
        public const int V3_USM_PRIVACY_AES192 = 3;
        public const int V3_USM_PRIVACY_AES256 = 4;
        public const int V3_USM_PRIVACY_3DES = 5;
    }

    /// <summary>ASN.1 / SNMP type tags as ints, for switches over OidData.Syntax.</summary>
    public static class PFAsnType
    {
        public const int Boolean = 0x01;
        public const int Integer = 0x02;
        public const int Integer32 = 0x02;
        public const int OctString = 0x04;
        public const int Null = 0x05;
        public const int ObjectId = 0x06;
        public const int GetBulk = 0x05;
        public const int Sequence = 0x10;
        public const int Constructor = 0x20;
        public const int IpAddress = 0x40;
        public const int Counter = 0x41;
        public const int Gauge = 0x42;
        public const int TimeTicks = 0x43;
        public const int Opaque = 0x44;
        public const int NetAddress = 0x45;
        public const int UnsignedLarge = 0x46;
        public const int NoSuchObject = 0x80;
    }
}

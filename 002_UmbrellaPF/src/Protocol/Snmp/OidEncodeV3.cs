using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Umbrella.PF.Protocol.Snmp.BER;

namespace Umbrella.PF.Protocol.Snmp
{
    /// <summary>
    /// SNMPv3 message encoding (RFC 3412/3414): global data, USM security parameters and the
    /// scoped PDU, encrypted and authenticated as V3GlobalDataMsgFlag asks. The counterpart of
    /// OidDecodeV3.
    /// </summary>
    internal class OidEncodeV3 : OidEncode
    {
        public static int BerEncodeV3(SnmpBase snmp, MemoryStream encPt)
        {
            try
            {
                var auth = (snmp.V3GlobalDataMsgFlag & 1) != 0;
                var priv = (snmp.V3GlobalDataMsgFlag & 2) != 0;

                var scoped = Tlv((byte)StdTags.SEQUENCE_OR_ARRAY, Octets(snmp.V3ContextEngineId), Octets(snmp.V3ContextName.ToArray(), snmp.V3ContextName), Pdu(snmp));
                byte[] privParams = Array.Empty<byte>();
                byte[] data = scoped;
                if (priv)
                {
                    data = Octets(Encrypt(snmp, scoped, out privParams));
                }

                var authParams = auth ? new byte[snmp.V3AuthParameters.Length] : Array.Empty<byte>();
                var message = Message(snmp, authParams, privParams, data);
                if (auth)
                {
                    V3Util.GenerateHmac(snmp.V3GlobalDataMsgFlag, snmp.V3AuthProto, message, snmp);
                    message = Message(snmp, snmp.V3AuthParameters, privParams, data);
                }

                encPt.Write(message, 0, message.Length);
                return 0;
            }
            catch (Exception)
            {
                return 5;
            }
        }

        private static byte[] Message(SnmpBase snmp, byte[] authParams, byte[] privParams, byte[] data)
        {
            var global = Tlv((byte)StdTags.SEQUENCE_OR_ARRAY,
                Integer(snmp.V3GlobalDataMsgid), Integer(snmp.V3GlobalDataMaxSize),
                Octets(new[] { snmp.V3GlobalDataMsgFlag }), Integer(snmp.V3GlobalDataSecurityModel));
            var security = Tlv((byte)StdTags.SEQUENCE_OR_ARRAY,
                Octets(snmp.V3AuthEngineId), Integer(snmp.V3AuthEngineBoots), Integer(snmp.V3AuthEngineTime),
                Octets(snmp.V3UserName.ToArray(), snmp.V3UserName), Octets(authParams), Octets(privParams));
            return Tlv((byte)StdTags.MESSAGE_ENCODE_TAG, Integer((int)snmp_ver.SNMP_V3), global, Octets(security), data);
        }

        private static byte[] Pdu(SnmpBase snmp)
        {
            var bulk = snmp.Operation == (int)Commands.GET_BULK_REQUEST;
            var varbinds = new MemoryStream();
            foreach (var om in snmp.GetOidMessAll())
            {
                var vb = new MemoryStream();
                BerEncOid(vb, om.StrOid);
                var ops = (byte)om.Syntax;
                switch ((StdSyntaxes)ops)
                {
                    case StdSyntaxes.INTEGER:
                    case StdSyntaxes.BER_SNMP_INTEGER:
                        BerEncInteger(vb, (int)om.IntVal, ops);
                        break;
                    case StdSyntaxes.BER_SNMP_COUNTER:
                    case StdSyntaxes.BER_SNMP_GAUGE:
                    case StdSyntaxes.BER_SNMP_TIMETICKS:
                        BerEncUInteger32(vb, (uint)om.IntVal, ops);
                        break;
                    case StdSyntaxes.BER_SNMP_COUNTER64:
                        BerEncUInteger64(vb, (ulong)om.IntVal, ops);
                        break;
                    case StdSyntaxes.OCTET_STR:
                    case StdSyntaxes.IPADDRESS:
                    case StdSyntaxes.BER_SNMP_OPAQUE:
                        BerEncString(vb, om.Str, ops);
                        break;
                    case StdSyntaxes.BER_SNMP_OBJECTIDENTIFIER:
                        BerEncOid(vb, om.StrDoid);
                        break;
                    case StdSyntaxes.NO_SUCH_OBJECT:
                    case StdSyntaxes.NO_SUCH_INSTANCE:
                    case StdSyntaxes.END_OF_MIB_VIEW:
                        BerEncException(vb, ops);
                        break;
                    default:
                        BerEncNull(vb);
                        break;
                }

                var bytes = Tlv((byte)StdTags.SEQUENCE_OR_ARRAY, vb.ToArray());
                varbinds.Write(bytes, 0, bytes.Length);
            }

            return Tlv((byte)((int)StdTags.GET_PDU_TAGS_SET | snmp.Operation),
                Integer(snmp.RequestId),
                Integer(bulk ? snmp.NonRepeaters : snmp.ErrSts),
                Integer(bulk ? snmp.MaxRepetitions : snmp.ErrIdx),
                Tlv((byte)StdTags.SEQUENCE_OR_ARRAY, varbinds.ToArray()));
        }

        /// <summary>
        /// Encrypts the scoped PDU with the localized privacy key: DES/3DES in CBC with the salt
        /// XOR the pre-IV, AES in CFB with boots, time and salt as the IV.
        /// </summary>
        private static byte[] Encrypt(SnmpBase snmp, byte[] plain, out byte[] salt)
        {
            var key = new byte[32];
            V3Util.UsmGetKey(ref key, TaltaVio.Snmp.V3_USM_PRIVACY_KEY, snmp);
            salt = new byte[8];
            switch (snmp.V3PrivacyProto)
            {
                case TaltaVio.Snmp.V3_USM_PRIVACY_DES:
                case TaltaVio.Snmp.V3_USM_PRIVACY_3DES:
                {
                    var des = snmp.V3PrivacyProto == TaltaVio.Snmp.V3_USM_PRIVACY_DES;
                    var keyLen = des ? 8 : 24;
                    Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(snmp.V3AuthEngineBoots)), 0, salt, 0, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)snmp.V3SnmpDesSaltInteger++)), 0, salt, 4, 4);
                    var iv = new byte[8];
                    for (var i = 0; i < 8; i++)
                    {
                        iv[i] = (byte)(salt[i] ^ key[keyLen + i]);
                    }

                    var k = new byte[keyLen];
                    Buffer.BlockCopy(key, 0, k, 0, keyLen);
                    using (SymmetricAlgorithm alg = des ? (SymmetricAlgorithm)new DESCryptoServiceProvider() : new TripleDESCryptoServiceProvider())
                    {
                        alg.Key = k;
                        alg.IV = iv;
                        alg.Mode = CipherMode.CBC;
                        alg.Padding = PaddingMode.Zeros;
                        using (var enc = alg.CreateEncryptor())
                        {
                            return enc.TransformFinalBlock(plain, 0, plain.Length);
                        }
                    }
                }

                default:
                {
                    var keyLen = snmp.V3PrivacyProto == TaltaVio.Snmp.V3_USM_PRIVACY_AES256 ? 32
                        : snmp.V3PrivacyProto == TaltaVio.Snmp.V3_USM_PRIVACY_AES192 ? 24 : 16;
                    Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)snmp.V3SnmpAesSaltU64High)), 0, salt, 0, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)snmp.V3SnmpAesSaltU64Low++)), 0, salt, 4, 4);
                    var iv = new byte[16];
                    Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(snmp.V3AuthEngineBoots)), 0, iv, 0, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(snmp.V3AuthEngineTime)), 0, iv, 4, 4);
                    Buffer.BlockCopy(salt, 0, iv, 8, 8);
                    var k = new byte[keyLen];
                    Buffer.BlockCopy(key, 0, k, 0, keyLen);
                    using (var aes = new RijndaelManaged { Key = k, IV = iv, Mode = CipherMode.CFB, FeedbackSize = 128, Padding = PaddingMode.Zeros })
                    using (var enc = aes.CreateEncryptor())
                    {
                        var padded = enc.TransformFinalBlock(plain, 0, plain.Length);
                        var result = new byte[plain.Length];
                        Buffer.BlockCopy(padded, 0, result, 0, plain.Length);
                        return result;
                    }
                }
            }
        }

        private static byte[] Integer(int value)
        {
            var ms = new MemoryStream();
            BerEncInteger(ms, value, (byte)StdSyntaxes.INTEGER);
            return ms.ToArray();
        }

        /// <summary>OCTET STRING of raw bytes; with text, the text's bytes when the buffer is empty.</summary>
        private static byte[] Octets(byte[] bytes, OctStr text = null)
        {
            var ms = new MemoryStream();
            if (text != null)
            {
                BerEncString(ms, text, (byte)StdSyntaxes.OCTET_STR);
            }
            else
            {
                BerEncString(ms, bytes ?? Array.Empty<byte>(), (byte)StdSyntaxes.OCTET_STR);
            }

            return ms.ToArray();
        }

        private static byte[] Tlv(byte tag, params byte[][] parts)
        {
            var content = new MemoryStream();
            foreach (var p in parts)
            {
                content.Write(p, 0, p.Length);
            }

            var ms = new MemoryStream();
            BerEncTag(ms, tag);
            BerEncLen(ms, (int)content.Length);
            content.WriteTo(ms);
            return ms.ToArray();
        }
    }
}

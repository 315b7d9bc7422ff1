/*
 * Decodes a received SNMPv3 message from its BER bytes into the receive fields of an SnmpBase. It
 * reads the header, the user-based security parameters and the scoped PDU in strict field order,
 * using BerDecTag, BerDecLen and the typed value readers inherited from OidDecode. When the
 * message carries a 12-byte digest, the digest is checked by recomputing an HMAC over a copy of
 * the packet with that digest zeroed. When the flags claim privacy, DecryptScopedPdu decrypts the
 * rest of the stream with DES, 3DES or AES, and decoding continues on the plaintext. The variable
 * bindings go to OidDecode.GetInstance, and any malformed field, digest mismatch or exception
 * yields STAT_ERROR.
 */
using System;
using System.Text;

namespace Umbrella.PF.Protocol.Snmp
{
    using TaltaVio;
    using System.Security.Cryptography;
    using System.Linq;

    /// <summary>
    /// SNMPv3 decode.
    /// </summary>
    internal class OidDecodeV3 : OidDecode
    {
        /// <summary>
        /// Returns STAT_OK only after the whole message, including the varbind list, has decoded.
        /// The fields of snmp are written as each one is read, so on failure some of them may
        /// already hold values from this packet.
        /// </summary>
        public static int BerDecodeV3(SnmpBase snmp, AsyncOidData datas, Byte[] pt)
        {
            // mst reads the packet, and mstDecypted collects plaintext only when privacy is on.
            // str1 is a scratch buffer reused by every octet-string read, so each value must be
            // copied out before the next read.
            System.IO.MemoryStream mst = new System.IO.MemoryStream(pt);
            System.IO.MemoryStream mstDecypted = new System.IO.MemoryStream();
            OctStr str1 = new OctStr();

            // When datas is present, error status and error index go into datas and RetMessNum is
            // left alone; otherwise they go to snmp.
            bool isAsync = (datas != null);

            try
            {
                byte tag;
                ushort len;

                // SEQUENCE  
                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.Constructor + (int)PFAsnType.Sequence)
                    return Protocol.STAT_ERROR;

                // The length of a constructed type is consumed only to move past its header; the
                // fields inside are then read one after another.
                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                // msgVersion
                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.Integer)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                uint int1;

                // The version value only advances the stream; int1 is overwritten by the next
                // integer read.
                if (BerDecUInteger32(mst, out int1, len) != 0)
                    return Protocol.STAT_ERROR;

                // msgGlobalData
                //SEQUENCE
                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.Constructor + (int)PFAsnType.Sequence)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                //msgID
                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.Integer)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecUInteger32(mst, out int1, len) != 0)
                    return Protocol.STAT_ERROR;

                snmp.RcvV3GlobalDataMsgid = (int)int1;

                //msgMaxSize
                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.Integer)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecUInteger32(mst, out int1, len) != 0)
                    return Protocol.STAT_ERROR;

                //msgFlag
                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.OctString)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecString(mst, ref str1, len) != 0)
                    return Protocol.STAT_ERROR;

                // Only the first flag byte is used: bit 0 marks authentication and bit 1 marks
                // privacy, as in SNMPv3. An empty flags string makes this indexing throw, which
                // the catch turns into STAT_ERROR.
                byte msgFlags = str1.ToArray()[0];

                snmp.RcvV3GlobalDataMsgFlag = msgFlags;

                // msgSecurityModel
                // INTEGER
                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.Integer)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecUInteger32(mst, out int1, len) != 0)
                    return Protocol.STAT_ERROR;

                snmp.RcvV3GlobalDataSecurityModel = (int)int1;

                // msgSecurityParameters
                // OCTSTRING
                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.OctString)
                    return Protocol.STAT_ERROR;

                // The security parameters are an octet string wrapping a BER SEQUENCE. Its length
                // is consumed and the inner SEQUENCE is decoded directly from the same stream.
                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                // SEQUENCE
                if (BerDecTag(mst, out tag) != 0 ||
                    tag != (int)PFAsnType.Constructor + (int)PFAsnType.Sequence)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;
                
                // msgAuthoritativeEngineID
                // OCTSTRING
                if (BerDecTag(mst, out tag) != 0 ||
                    tag != (int) PFAsnType.OctString)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecString(mst, ref str1, len) != 0)
                    return Protocol.STAT_ERROR;

                // Exactly len bytes are copied into a fresh array because str1 is reused; a
                // zero-length engine ID gives an empty array.
                snmp.RcvV3AuthEngineId = new byte[len];
                Buffer.BlockCopy(str1.ToArray(), 0, snmp.RcvV3AuthEngineId, 0, len);

                // msgAuthoritativeEngineBoots
                // INTEGER
                if (BerDecTag(mst, out tag) != 0 ||
                    tag != (int) PFAsnType.Integer)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecUInteger32(mst, out int1, len) != 0)
                    return Protocol.STAT_ERROR;

                // Boots and time are kept because the AES path of DecryptScopedPdu builds its IV
                // from them.
                snmp.RcvV3AuthEngineBoots = (int) int1;

                // msgAuthoritativeEngineTime
                // INTEGER
                if (BerDecTag(mst, out tag) != 0 ||
                    tag != (int) PFAsnType.Integer)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecUInteger32(mst, out int1, len) != 0)
                    return Protocol.STAT_ERROR;

                snmp.RcvV3AuthEngineTime = (int) int1;
                // msgUserName
                // OCTSTRING
                if (BerDecTag(mst, out tag) != 0 ||
                    tag != (int) PFAsnType.OctString)
                    return Protocol.STAT_ERROR;
                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                // The user name is read straight into the snmp field rather than into the scratch
                // buffer.
                if (BerDecString(mst, ref snmp.RcvV3UserName, len) != 0)
                    return Protocol.STAT_ERROR;

                // msgAuthenticationParameters
                //time to auth check
                // OCTSTRING

                if (BerDecTag(mst, out tag) != 0 ||
                    tag != (int)PFAsnType.OctString)
                    return Protocol.STAT_ERROR;
                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecString(mst, ref str1, len) != 0)
                    return Protocol.STAT_ERROR;

                // a message that claims authentication (or privacy, which
                // requires authentication) must carry a full digest
                if ((msgFlags & 3) == 2)
                    return Protocol.STAT_ERROR;

                // For example, flags 0x03 with a 12-byte digest passes, while flags 0x01 with a
                // 16-byte string fails here. A 12-byte string is still verified below even when
                // the flags do not request authentication, because that check is keyed on len
                // alone.
                if ((msgFlags & 1) != 0 && len != 12)
                    return Protocol.STAT_ERROR;

                if (len == 12)
                {
                    // The received digest is saved before the packet copy is altered.
                    // RcvV3AuthParameters must already be at least 12 bytes long.
                    Buffer.BlockCopy(str1.ToArray(), 0, snmp.RcvV3AuthParameters, 0, 12);

                    //create a copy 
                    var out_mem_stream_copy = new Byte[pt.Length];
                    
                    var encoded_hmac = new byte[12];

                    // The HMAC is computed over the whole message as it looks with the digest
                    // field set to zeros, so a copy of pt is altered instead of the received
                    // bytes.
                    Buffer.BlockCopy(pt, 0, out_mem_stream_copy, 0, pt.Length);

                    // mst.Position is just past the 12 digest bytes, so Position-12 is where they
                    // start in pt. For example, a digest read ending at offset 60 is zeroed across
                    // offsets 48 to 59.
                    Buffer.BlockCopy(encoded_hmac, 0, out_mem_stream_copy, (int)mst.Position-12, encoded_hmac.Length);
                     

                    // hmac for comparison
                    V3Util.GenerateHmac(
                                   snmp.RcvV3GlobalDataMsgFlag,
                                   snmp.V3AuthProto,
                                   out_mem_stream_copy,
                                   snmp);

                    // The recomputed digest is read from snmp.V3AuthParameters after the
                    // GenerateHmac call; any difference in length or content rejects the message.
                    if (!snmp.V3AuthParameters.SequenceEqual(snmp.RcvV3AuthParameters))
                    {
                        return Protocol.STAT_ERROR;
                    }
                }

                // msgPrivacyParameters
                // OCTSTRING
                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.OctString)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecString(mst, ref str1, len) != 0)
                    return Protocol.STAT_ERROR;

                // Only an 8-byte salt is stored. Any other length leaves RcvV3PrivacyParameters
                // with whatever it held before, and the decryptors then read that.
                if (len == 8)
                {
                    Buffer.BlockCopy(str1.ToArray(), 0, snmp.RcvV3PrivacyParameters, 0, 8);
                }

                // msgData
                // ScopedPdu

                if ((msgFlags & 2) != 0)
                {
                    // DecryptScopedPdu checks for privacy and returns if there 
                    // is none
                    if (BerDecTag(mst, out tag) != 0 ||
                     tag != (int)PFAsnType.OctString)
                        return Protocol.STAT_ERROR;

                    // The encrypted octet string's length is consumed, but the decryptor takes
                    // everything from the current position to the end of the packet.
                    if (BerDecLen(mst, out len) != 0)
                        return Protocol.STAT_ERROR;

                    // The plaintext then replaces mst, so the scoped-PDU reads below work the same
                    // for encrypted and plain messages.
                    DecryptScopedPdu(mst, mstDecypted, snmp);

                    mst.Close();
                    mst = new System.IO.MemoryStream();
                    mst.Write(mstDecypted.ToArray(), 0, (int)mstDecypted.Length);
                    // Rewinding is needed because Write leaves the position at the end of the
                    // plaintext.
                    mst.Position = 0;
                }

                // The ScopedPDU is a SEQUENCE of contextEngineID, contextName and the PDU itself.
                if (BerDecTag(mst, out tag) != 0 || tag !=
                (int)PFAsnType.Constructor + (int)PFAsnType.Sequence)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecTag(mst, out tag) != 0 ||
                    tag != (int)PFAsnType.OctString)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecString(mst, ref str1, len) != 0)
                    return Protocol.STAT_ERROR;

                snmp.RcvV3ContextEngineId = new byte[len];
                Buffer.BlockCopy(str1.ToArray(), 0, snmp.RcvV3ContextEngineId, 0, len);


                if (BerDecTag(mst, out tag) != 0 || tag !=
                     (int)PFAsnType.OctString)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecString(mst, ref snmp.RcvV3ContextName, len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecTag(mst, out tag) != 0)
                    return Protocol.STAT_ERROR;

                // The PDU's context-specific tag carries the operation in its low five bits; for
                // example, 0xA5 & 0x1F = 5.
                snmp.RcvOperation = tag & 0x1F;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.Integer)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecUInteger32(mst, out int1, len) != 0)
                    return Protocol.STAT_ERROR;

                snmp.RcvRequestId = (int)int1;

                if (BerDecTag(mst, out tag) != 0 ||
                    tag != (int)PFAsnType.Integer)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecUInteger32(mst, out int1, len) != 0)
                    return Protocol.STAT_ERROR;

                // GetBulk reuses the error-status and error-index slots for non-repeaters and
                // max-repetitions.
                if (snmp.RcvOperation == (int)PFAsnType.GetBulk)
                    snmp.RcvNonRepeaters = (int)int1;
                else
                {
                    if (isAsync) datas.ErrSts = (int)int1;
                    else snmp.ErrSts = (int)int1;
                    // An error status of 1 is stored and then aborts with STAT_ERROR; other
                    // statuses are stored and decoding continues.
                    if ((isAsync ? datas.ErrSts : snmp.ErrSts) == 1)
                        return Protocol.STAT_ERROR;
                }

                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.Integer)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                if (BerDecUInteger32(mst, out int1, len) != 0)
                    return Protocol.STAT_ERROR;

                if (snmp.RcvOperation == (int)PFAsnType.GetBulk)
                    snmp.RcvMaxRepetitions = (int)int1;
                else if (isAsync) datas.ErrIdx = (int)int1;
                else snmp.ErrIdx = (int)int1;

                if (BerDecTag(mst, out tag) != 0 || tag != (int)PFAsnType.Constructor + (int)PFAsnType.Sequence)
                    return Protocol.STAT_ERROR;

                if (BerDecLen(mst, out len) != 0)
                    return Protocol.STAT_ERROR;

                // GetInstance decodes the varbind list from the current stream position. A return
                // of -1 signals failure; any other value is a count, stored only for synchronous
                // callers.
                int ret = OidDecode.GetInstance(snmp, datas, mst);

                if (ret == -1)
                    return Protocol.STAT_ERROR;

                if (!isAsync)
                    snmp.RetMessNum = ret;

                return Protocol.STAT_OK;

            }

            catch (Exception)
            {
                // Any exception, such as one from decryption or an out-of-range index, becomes
                // STAT_ERROR.
                return Protocol.STAT_ERROR;
            }

        }

        /// <summary>
        /// Decrypts everything from encPdu's current position to its end into unencPdu. It uses the
        /// receive salt in RcvV3PrivacyParameters and the localized privacy key from
        /// V3Util.UsmGetKey, and writes nothing for an unrecognised V3PrivacyProto.
        /// </summary>
        private static void DecryptScopedPdu(System.IO.MemoryStream encPdu,
        System.IO.MemoryStream unencPdu, SnmpBase snmp)
        {
            switch (snmp.V3PrivacyProto)
            {
                case Snmp.V3_USM_PRIVACY_DES:
                    {
                        int idx;
                        byte[] preIV = new byte[8];
                        byte[] encKey = new byte[8];
                        byte[] key = new byte[32];

                        V3Util.UsmGetKey(ref key, Snmp.V3_USM_PRIVACY_KEY, snmp);

                        // DES takes the first 8 key bytes as its key, and bytes 8 to 15 XORed with
                        // the 8-byte salt form the IV, as in the SNMPv3 USM DES scheme.
                        Buffer.BlockCopy(key, 0, encKey, 0, 8);
                        for (idx = 0; idx < 8; idx++)
                            preIV[idx] =
                            (byte)(snmp.RcvV3PrivacyParameters[idx] ^ key[idx + 8]);



                        // The first attempt uses the provider's defaults, CBC mode with PKCS7
                        // padding.
                        System.Security.Cryptography.DESCryptoServiceProvider des =
                        new System.Security.Cryptography.DESCryptoServiceProvider();
                        des.Key = encKey;
                        des.IV = preIV;

                        using (des)
                        {
                            byte[] crypted = new byte[encPdu.Length - encPdu.Position];
                            Buffer.BlockCopy(encPdu.ToArray(), (int)encPdu.Position,
                            crypted, 0, (int)(encPdu.Length - encPdu.Position));

                            System.Security.Cryptography.ICryptoTransform decryptor =
                            des.CreateDecryptor();
                            try
                            {
                                // If the decrypted tail is not valid PKCS7 padding,
                                // TransformFinalBlock throws, and the catch retries with zero
                                // padding, which returns every decrypted byte.
                                byte[] transform = decryptor.TransformFinalBlock(crypted,
                                0, crypted.Length);
                                unencPdu.Write(transform, 0, transform.Length);
                            }
                            catch (Exception)
                            {
                                des.Padding = PaddingMode.Zeros;
                                System.Security.Cryptography.ICryptoTransform zeroDecryptor =
                                des.CreateDecryptor();
                                byte[] transform = zeroDecryptor.TransformFinalBlock(crypted,
                                0, crypted.Length);
                                unencPdu.Write(transform, 0, transform.Length);
                                zeroDecryptor.Dispose();
                            }

                            decryptor.Dispose();
                        }
                    }
                    break;
                case Snmp.V3_USM_PRIVACY_3DES:
                    {
                        int idx;
                        byte[] preIV = new byte[8];
                        byte[] encKey = new byte[24];
                        byte[] key = new byte[32];


                        V3Util.UsmGetKey(ref key, Snmp.V3_USM_PRIVACY_KEY, snmp);

                        // 3DES uses key bytes 0 to 23 as its key, and XORs bytes 24 to 31 with the
                        // salt to form the IV.
                        Buffer.BlockCopy(key, 0, encKey, 0, 24);
                        for (idx = 0; idx < 8; idx++)
                            preIV[idx] =
                (byte)(snmp.RcvV3PrivacyParameters[idx] ^ key[idx + 24]);


                        System.Security.Cryptography.TripleDESCryptoServiceProvider TDes =
                        new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                        TDes.Key = encKey;
                        TDes.IV = preIV;
                        TDes.Mode = System.Security.Cryptography.CipherMode.CBC;
                        // With zero padding the decrypted output keeps the full ciphertext length.
                        TDes.Padding = System.Security.Cryptography.PaddingMode.Zeros;


                        using (TDes)
                        {
                            byte[] crypted = new byte[encPdu.Length - encPdu.Position];
                            Buffer.BlockCopy(encPdu.ToArray(), (int)encPdu.Position,
                            crypted, 0, (int)(encPdu.Length - encPdu.Position));

                            System.Security.Cryptography.ICryptoTransform decryptor =
                            TDes.CreateDecryptor();
                            try
                            {
                                byte[] transform = decryptor.TransformFinalBlock(crypted,
                                0, crypted.Length);
                                unencPdu.Write(transform, 0, transform.Length);
                            }
                            catch (Exception)
                            {
                                TDes.Padding = PaddingMode.Zeros;
                                System.Security.Cryptography.ICryptoTransform zeroDecryptor =
                                TDes.CreateDecryptor();
                                byte[] transform = zeroDecryptor.TransformFinalBlock(crypted,
                                0, crypted.Length);
                                unencPdu.Write(transform, 0, transform.Length);
                                zeroDecryptor.Dispose();
                            }

                            decryptor.Dispose();

                        }
                    }
                    break;
                case Snmp.V3_USM_PRIVACY_AES:
                case Snmp.V3_USM_PRIVACY_AES192:
                case Snmp.V3_USM_PRIVACY_AES256:
                    {
                        // The AES IV is 16 bytes: engine boots (4 bytes, big-endian), engine time
                        // (4 bytes, big-endian) and the 8-byte salt. For example, boots 3 and time
                        // 100 give 00 00 00 03 00 00 00 64 followed by the salt.
                        byte[] preIV = new byte[16]; //IV creation
                        // len is the number of ciphertext bytes left in the stream, and also the
                        // number of plaintext bytes written at the end.
                        long len = encPdu.Length - encPdu.Position;
                        Buffer.BlockCopy(
                        System.BitConverter.GetBytes(
                        System.Net.IPAddress.HostToNetworkOrder(snmp.RcvV3AuthEngineBoots)),
                        0, preIV, 0, 4);

                        Buffer.BlockCopy(
                        System.BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(
                        snmp.RcvV3AuthEngineTime)),
                        0, preIV, 4, 4);


                        Buffer.BlockCopy(snmp.RcvV3PrivacyParameters, 0, preIV, 8, 8);
                        //PrivacyParameters are the Salt in this case


                        byte[] encKey = new byte[32];
                        byte[] key = new byte[32]; //generates the localized key
                        V3Util.UsmGetKey(ref key, Snmp.V3_USM_PRIVACY_KEY, snmp);


                        // The key length follows the protocol: 16, 24 or 32 bytes taken from the
                        // front of the 32-byte localized key.
                        if (snmp.V3PrivacyProto == Snmp.V3_USM_PRIVACY_AES)
                        {
                            encKey = new byte[16];
                            Buffer.BlockCopy(key, 0, encKey, 0, 16);
                        }
                        else if (snmp.V3PrivacyProto == Snmp.V3_USM_PRIVACY_AES192)
                        {
                            encKey = new byte[24];
                            Buffer.BlockCopy(key, 0, encKey, 0, 24);
                        }
                        else if (snmp.V3PrivacyProto == Snmp.V3_USM_PRIVACY_AES256)
                        {
                            encKey = new byte[32];
                            Buffer.BlockCopy(key, 0, encKey, 0, 32);
                        }
                        else break;


                        var aes = new System.Security.Cryptography.RijndaelManaged();

                        aes.IV = preIV;
                        aes.Key = encKey;
                        aes.Mode = System.Security.Cryptography.CipherMode.CFB;
                        //CipherMode.CFB specified in https://tools.ietf.org/html/rfc3826#section-2; default is CBC
                        aes.Padding = System.Security.Cryptography.PaddingMode.Zeros;

                        using (aes)
                        {
                            // The ciphertext is zero-extended to a multiple of 16 before
                            // decryption, and the output is cut back to len bytes. For example,
                            // len 45 gives remainder 13, a 48-byte buffer and 45 bytes written.
                            int remainder = (int)(len % 16);
                            byte[] crypted = (remainder == 0 ? new byte[len] : new byte[len + 16 - remainder]); //16 is the bytes in an AES block

                            Buffer.BlockCopy(
                            encPdu.ToArray(), (int)encPdu.Position, crypted, 0,
                            (int)(encPdu.Length - encPdu.Position));

                            // Exact block multiples are decrypted with no padding mode; otherwise
                            // the zero-padding setting stays.
                            if (remainder != 0)
                            {
                                for (int i = 0; i < 16 - remainder; i++)
                                    crypted[len + i] = 0;
                            }
                            else
                                aes.Padding = System.Security.Cryptography.PaddingMode.None;

                            System.Security.Cryptography.ICryptoTransform decryptor = aes.CreateDecryptor();

                            byte[] transform = decryptor.TransformFinalBlock(crypted, 0, crypted.Length);
                            // Only the first len bytes are written, which drops the plaintext
                            // produced from the appended zero bytes.
                            unencPdu.Write(transform, 0, (int)len);
                            decryptor.Dispose();

                        }

                    }
                    break;
            }
        }
    }
}

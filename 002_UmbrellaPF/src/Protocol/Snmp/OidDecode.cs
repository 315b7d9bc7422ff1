/*
 * Decodes a received SNMPv1/v2c message from BER bytes, reading it strictly in field order: outer
 * sequence, version, community, the PDU header integers, then the variable bindings. BerDecode
 * drives one MemoryStream, and each BerDec* helper reads at its Position and advances it past what
 * it consumed, so the helpers must be called in the message's own order. A version 3 message is
 * handed to OidDecodeV3 with the raw bytes. Header values are written into the SnmpBase, and
 * GetInstance stores each binding either in a caller-supplied AsyncOidData or in the SnmpBase's
 * OidMess list. Errors that BerDecode detects, and any exception, are returned as
 * SNMP_ERR_CODE_DATA_MISMATCH.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Umbrella.PF.Protocol.Snmp
{
    /// <summary>
    /// The end of the parsing SNMP message.
    /// </summary>
    internal class OidDecode
    {

        /// <summary>
        /// derivation of tag from BER byte string
        /// </summary>
        /// <param name="pt">input byte string</param>
        /// <param name="tag">return tag value</param>
        /// <returns>result</returns>
        protected static int BerDecTag(MemoryStream pt, out byte tag)
        {
            // Each helper reads from a copy of the stream's whole buffer made by
            // MemoryStream.ToArray, indexed at the current Position, and then moves Position
            // itself. Reading past the end throws IndexOutOfRangeException, which BerDecode's
            // catch turns into DATA_MISMATCH.
            var array = pt.ToArray();
            // When the low five bits are all set, the tag uses the multi-byte high-tag-number
            // form, which is not handled; it is rejected and Position is left unchanged. Otherwise
            // the whole byte, with its class and constructed bits, is returned as the tag: 0xA2
            // stays 0xA2, and BerDecode masks it to 2 later.
            if ((0x1F & array[pt.Position]) == 0x1F)
            {
                tag = 0;
                return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
            }

            tag = array[pt.Position];
            pt.Position++;
            return (int)SnmpError.SNMP_ERR_NONE;
        }

        /// <summary>
        /// derivation of length from BER byte string
        /// </summary>
        /// <param name="pt">input string</param>
        /// <param name="len">return length value</param>
        /// <returns>result</returns>
        protected static int BerDecLen(MemoryStream pt, out ushort len)
        {
            var array = pt.ToArray();
            len = 0;

            // Short form: a first byte below 0x80 is the length itself, so 0x05 gives 5 and
            // consumes one byte.
            var idx = array[pt.Position];
            // Long form: the low seven bits give how many length bytes follow.
            if ((idx & 0x80) != 0)
            {
                idx &= 0x7F;

                // Only one or two following bytes are accepted, so lengths top out at 65535. 0x83
                // and longer forms are rejected here, and 0x80 (indefinite length, count 0) is
                // rejected through the switch default.
                if (idx > 2)
                {
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }

                switch (idx)
                {
                    case 1:
                        len = array[pt.Position + 1];
                        pt.Position += 2;
                        break;
                    case 2:
                        // The two bytes are read big-endian: 0x82 0x01 0x2C gives 0x012C = 300 and
                        // skips three bytes.
                        len = (ushort)((array[pt.Position + 1] << 8)
                            + array[pt.Position + 2]);
                        pt.Position += 3;
                        break;
                    default:
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }
            }
            else
            {
                pt.Position++;
                len = idx;
            }

            return (int)SnmpError.SNMP_ERR_NONE;
        }

        /// <summary>
        /// derivation of OID from BER byte string
        /// </summary>
        /// <param name="pt">input string</param>
        /// <param name="oid">return oid value</param>
        /// <param name="len">byte length</param>
        /// <returns>result</returns>
        static int BerDecOid(MemoryStream pt, out string oid, ushort len)
        {
            var array = pt.ToArray();
            // An empty OID gives an empty string and consumes nothing.
            if (len == 0)
            {
                oid = string.Empty;
                return (int)SnmpError.SNMP_ERR_NONE;
            }

            // The first content byte packs the first two arcs as 40*X+Y: 0x2B (43) gives 43/40 = 1
            // and 43 - 40 = 3, so the text starts "1.3".
            var oct = array[pt.Position];
            var index = (byte)(oct / 40);
            oid = index.ToString(CultureInfo.InvariantCulture);
            oid += ".";
            oid += (oct - index * 40).ToString(CultureInfo.InvariantCulture);

            ulong value = 0;
            // The remaining bytes are base-128 arcs. A byte with the high bit set continues the
            // current arc, and a byte below 0x80 ends it and appends it to the text; a single 0x06
            // appends ".6". The accumulator restarts at zero for each arc.
            for (var idx = 1; idx < len; idx++)
            {
                oct = array[pt.Position + idx];
                if ((oct & 0x80) != 0)
                {
                    if (value == 0)
                    {
                        value += (ulong)(oct & 0x7F);
                        value *= 128;
                    }
                    else
                    {
                        value *= 128;
                        value += (ulong)((oct & 0x7F) * 128);
                    }
                }
                else
                {
                    value += oct;
                    oid += ".";
                    oid += value.ToString(CultureInfo.InvariantCulture);
                    value = 0;
                }
            }

            // The loop indexes relative to Position without moving it, so Position skips the whole
            // content only at the end.
            pt.Position += len;
            return (int)SnmpError.SNMP_ERR_NONE;
        }

        /// <summary>
        ///  BER octet string decoding
        /// </summary>
        /// <param name="pt">Input string</param>
        /// <param name="octstr">Output string</param>
        /// <param name="len">Length</param>
        /// <returns>result</returns>
        protected static int BerDecString(MemoryStream pt, ref OctStr octstr, ushort len)
        {
            var array = pt.ToArray();
            // A zero length empties both the buffer and the text and leaves Position unchanged.
            if (len == 0)
            {
                octstr.SetBuffer(0);
                octstr.SetStringWithoutBuffer(string.Empty);
                return (int)SnmpError.SNMP_ERR_NONE;
            }

            // The OctStr buffer is resized to len and receives exactly len raw bytes from the
            // stream. The same bytes decoded as ASCII become the text, so a byte above 0x7F
            // appears as '?' in the text but stays intact in ToArray.
            octstr.SetBuffer(len);
            var buf = octstr.ToArray();
            Buffer.BlockCopy(array, (int)pt.Position, buf, 0, len);

            var temp = Encoding.ASCII.GetString(buf);
            // ASCII maps each byte to one char, so this keeps the whole decoded text, and embedded
            // zero bytes remain as '\0' characters.
            var str = temp.Substring(0, len);
            octstr.SetStringWithoutBuffer(str);

            pt.Position += len;
            return (int)SnmpError.SNMP_ERR_NONE;
        }

        /// <summary>
        /// BER unsigned integer decoding
        /// </summary>
        /// <param name="pt">input string</param>
        /// <param name="integer">output integer</param>
        /// <param name="len">length</param>
        /// <returns>result</returns>
        protected static int BerDecUInteger32(MemoryStream pt, out uint integer, ushort len)
        {
            var array = pt.ToArray();
            integer = 0;

            // More than five content bytes are rejected. Five are allowed because a value with its
            // top bit set is encoded with a leading 0x00 pad byte.
            if (len > 5)
            {
                return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
            }

            // Bytes are combined big-endian, so 0x01 0x00 gives 256. With len 0 the result stays 0
            // and nothing is consumed.
            switch (len)
            {
                case 1:
                    integer = array[pt.Position];
                    break;
                case 2:
                    integer = (uint)(array[pt.Position] << 8);
                    integer |= array[pt.Position + 1];
                    break;
                case 3:
                    integer = (uint)(array[pt.Position] << 16);
                    integer |= (uint)(array[pt.Position + 1] << 8);
                    integer |= array[pt.Position + 2];
                    break;
                case 4:
                    integer = (uint)(array[pt.Position] << 24);
                    integer |= (uint)(array[pt.Position + 1] << 16);
                    integer |= (uint)(array[pt.Position + 2] << 8);
                    integer |= array[pt.Position + 3];
                    break;
                case 5:
                    // With five bytes the first one is skipped: 00 FF FF FF FF gives 4294967295.
                    integer = (uint)(array[pt.Position + 1] << 24);
                    integer |= (uint)(array[pt.Position + 2] << 16);
                    integer |= (uint)(array[pt.Position + 3] << 8);
                    integer |= array[pt.Position + 4];
                    break;
            }

            pt.Position += len;
            return (int)SnmpError.SNMP_ERR_NONE;
        }

        /// <summary>
        /// BER integer decoding
        /// </summary>
        /// <param name="pt">input string</param>
        /// <param name="integer">output integer</param>
        /// <param name="len">length</param>
        /// <returns>result</returns>
        static int BerDecInteger32(MemoryStream pt, out int integer, ushort len)
        {
            var array = pt.ToArray();
            integer = 0;

            if (len > 5)
            {
                return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
            }

            // BER integers are two's complement, so for one to three bytes the sign bit of the
            // first byte is copied into all higher bits: 0xFF gives -1, 0x80 0x00 gives -32768,
            // and 0x00 0xFF gives 255.
            switch (len)
            {
                case 1:
                    integer = array[pt.Position];
                    if ((integer & 0x80) != 0)
                    {
                        integer |= unchecked((int)0xFFFFFF00);
                    }
                    break;
                case 2:
                    integer = array[pt.Position] << 8;
                    integer |= array[pt.Position + 1];
                    if ((integer & 0x8000) != 0)
                    {
                        integer |= unchecked((int)0xFFFF0000);
                    }
                    break;
                case 3:
                    integer = array[pt.Position] << 16;
                    integer |= array[pt.Position + 1] << 8;
                    integer |= array[pt.Position + 2];

                    if ((integer & 0x800000) != 0)
                    {
                        integer |= unchecked((int)0xFF000000);
                    }
                    break;
                case 4:
                    // With four bytes the first byte's top bit lands in the int's sign bit
                    // directly, so no extension step is needed.
                    integer = array[pt.Position] << 24;
                    integer |= array[pt.Position + 1] << 16;
                    integer |= array[pt.Position + 2] << 8;
                    integer |= array[pt.Position + 3];
                    break;
                case 5:
                    // As in the unsigned decoder, the first of five bytes is skipped, and the
                    // remaining four fill the int.
                    integer = array[pt.Position + 1] << 24;
                    integer |= array[pt.Position + 2] << 16;
                    integer |= array[pt.Position + 3] << 8;
                    integer |= array[pt.Position + 4];
                    break;
            }

            pt.Position += len;
            return (int)SnmpError.SNMP_ERR_NONE;
        }

        /// <summary>
        /// Decodes len bytes big-endian into a 64-bit value with no length check: 01 00 00 gives
        /// 65536, and a leading 0x00 pad byte adds nothing to the result.
        /// </summary>
        static int BerDecUInteger64(MemoryStream pt, out ulong integer, ushort len)
        {
            var array = pt.ToArray();
            integer = 0;

            for (var i = 0; i < len; i++)
            {
                integer |= (ulong)array[pt.Position + i] << (8 * (len - i - 1));
            }

            pt.Position += len;
            return (int)SnmpError.SNMP_ERR_NONE;
        }

        /// <summary>
        /// decoding BER code
        /// </summary>
        /// <param name="snmp">SnmpBase class</param>
        /// <param name="data">结果格纳AsyncOidData class</param>
        /// <param name="pt">input string</param>
        /// <returns>result</returns>
        public static int BerDecode(SnmpBase snmp, AsyncOidData data, byte[] pt)
        {
            // Expects SEQUENCE { version INTEGER, community OCTET STRING, PDU { INTEGER, INTEGER,
            // INTEGER, SEQUENCE of bindings } }, checking each tag before reading its length and
            // content.
            using (var st = new MemoryStream(pt))
            {
                // A non-null data sends the error fields and bindings to that container; with null
                // they go into snmp's own fields and OidMess list.
                var asyncFlg = data != null;

                try
                {
                    byte tage;
                    ushort len;
                    if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (tage != (int)ber_tag.SNMP_TAG_SEQ)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    // The outer sequence length is read only to step past it to the version field.
                    if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (tage != (int)ber_tag.SNMP_TAG_INTEGER)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecUInteger32(st, out var ver, len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    // The version is written to snmp before the branch, so it is set for v3
                    // messages too.
                    snmp.Ver = (int)ver;

                    // A v3 message is handed over with the whole original byte array, so
                    // OidDecodeV3 parses from the first byte again, not from the current Position.
                    if (snmp.Ver == (int)snmp_ver.SNMP_V3)
                    {
                        return OidDecodeV3.BerDecodeV3(snmp, data, pt);
                    }

                    if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (tage != (int)ber_tag.SNMP_TAG_OCTS)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    var com = new OctStr();

                    // The community text is kept in a local OctStr until the PDU type shows which
                    // community slot it belongs to.
                    if (BerDecString(st, ref com, len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    // The PDU tag is context-specific and constructed; only its low five bits are
                    // kept, so 0xA2 becomes 2. That number decides where the community goes and
                    // how the next two integers are read.
                    snmp.RcvOperation = tage & 0x1F;

                    if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    // Operation 3 stores the received community as the write community, and every
                    // other operation stores it as the read community.
                    if (0x03 == snmp.RcvOperation)
                    {
                        snmp.RcvWriteCommunity.SetString(com.GetString());
                    }
                    else
                    {
                        snmp.RcvReadCommunity.SetString(com.GetString());
                    }

                    if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (tage != (int)ber_tag.SNMP_TAG_INTEGER)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecUInteger32(st, out var errsts, len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    // The first PDU integer is the request ID; the errsts variable is reused to
                    // read it.
                    snmp.RcvRequestId = (int)errsts;

                    if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (tage != (int)ber_tag.SNMP_TAG_INTEGER)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecUInteger32(st, out errsts, len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    // Operation 5 carries non-repeaters in this slot instead of an error status,
                    // so for it no error status is stored and the status check below is skipped.
                    if (snmp.RcvOperation == 0x05)
                    {
                        snmp.RcvNonRepeaters = (int)errsts;
                    }
                    else
                    {
                        // The error status goes to the AsyncOidData when one was given, otherwise
                        // to snmp.
                        if (asyncFlg)
                        {
                            data.ErrSts = (int)errsts;
                        }
                        else
                        {
                            snmp.ErrSts = (int)errsts;
                        }

                        // When the stored error status is 1 (tooBig), decoding stops with
                        // DATA_MISMATCH before any variable is read.
                        if ((asyncFlg ? data.ErrSts : snmp.ErrSts) == 1)
                        {
                            return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                        }
                    }

                    if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (tage != (int)ber_tag.SNMP_TAG_INTEGER)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecUInteger32(st, out errsts, len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    // Likewise, the third integer is max-repetitions for operation 5 and the error
                    // index for every other operation.
                    if (snmp.RcvOperation == 0x05)
                    {
                        snmp.RcvMaxRepetitions = (int)errsts;
                    }
                    else if (asyncFlg)
                    {
                        data.ErrIdx = (int)errsts;
                    }
                    else
                    {
                        snmp.ErrIdx = (int)errsts;
                    }

                    if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (tage != (int)ber_tag.SNMP_TAG_SEQ)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    // GetInstance reads the bindings from the current Position, and -1 is the
                    // result treated here as failure.
                    var ret = GetInstance(snmp, data, st);
                    if (ret == -1)
                    {
                        return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                    }

                    // In the mode without a container, the binding count is also kept in
                    // RetMessNum, which GetInstance sets as well.
                    if (!asyncFlg)
                    {
                        snmp.RetMessNum = ret;
                    }
                }
                catch (Exception)
                {
                    // Any exception while parsing, such as an index past the end of a truncated
                    // message, is returned as DATA_MISMATCH; the using block still disposes the
                    // stream.
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }
            }

            return (int)SnmpError.SNMP_ERR_NONE;
        }

        /// <summary>
        /// Get OID, value
        /// </summary>
        /// <param name="snmp">SnmpBase class</param>
        /// <param name="data">結果格納AsyncOidData class</param>
        /// <param name="st">MemoryStream</param>
        /// <returns>the number of elements</returns>
        protected static int GetInstance(SnmpBase snmp, AsyncOidData data, MemoryStream st)
        {
            // num counts the bindings read so far. It is both the return value and the index into
            // messList.
            var num = 0;
            var asyncFlg = data != null;
            // wrFlg becomes true once a binding has no existing OidMess to fill and is never
            // reset, so from then on decoded bindings are appended to snmp's list.
            var wrFlg = false;

            // For operations 0x02 and 0x08, values are written into the OidMess entries already in
            // snmp's list, in order, so the nth binding fills the nth entry. messList is that live
            // list, not a copy.
            var messList = (snmp.RcvOperation == 0x02 || snmp.RcvOperation == 0x08)
                ? snmp.GetOidMessAll() : null;

            // The loop runs to the end of the whole buffer, not to the length read for the binding
            // sequence.
            while (st.Position < st.Length)
            {
                var setData = new OidData();

                OidMess data2;
                // With three existing entries, bindings 0 to 2 reuse them and binding 3 gets a new
                // OidMess, which is appended once its value is decoded.
                if (messList != null && num + 1 <= messList.Count)
                {
                    data2 = messList[num];
                }
                else
                {
                    data2 = new OidMess();
                    wrFlg = true;
                }

                byte tage;
                ushort len;
                if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                {
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }

                if (tage != (int)ber_tag.SNMP_TAG_SEQ)
                {
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }

                if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                {
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }

                if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                {
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }

                if (tage != (int)ber_tag.SNMP_TAG_OID)
                {
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }

                if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                {
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }

                if (BerDecOid(st, out var tmp, len) != (int)SnmpError.SNMP_ERR_NONE)
                {
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }

                // With a container, the OID goes to a fresh OidData, whose Oid setter also splits
                // it into OidArray; otherwise it goes onto the OidMess.
                if (asyncFlg)
                {
                    setData.Oid = tmp;
                }
                else
                {
                    data2.StrRetOid = tmp;
                }

                if (BerDecTag(st, out tage) != (int)SnmpError.SNMP_ERR_NONE)
                {
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }

                // The raw value tag is stored as the syntax before its content is decoded.
                if (asyncFlg)
                {
                    setData.Syntax = tage;
                }
                else
                {
                    data2.RetSyntax = tage;
                }

                if (BerDecLen(st, out len) != (int)SnmpError.SNMP_ERR_NONE)
                {
                    return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                }

                // Each syntax selects a decoder. In the OidData, IntValue is a boxed int for
                // INT/ENUM, a boxed uint for the 32-bit counter group and a boxed ulong for
                // Counter64, so readers must unbox with the matching type.
                switch (tage)
                {
                    case (int)ber_syntax.SYNTAX_INT:
                    case (int)ber_syntax.SYNTAX_ENUM:
                        if (BerDecInteger32(st, out var value, len) != (int)SnmpError.SNMP_ERR_NONE)
                        {
                            return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                        }

                        if (asyncFlg)
                        {
                            setData.IntValue = value;
                            // With a container, each binding of a handled syntax is added once
                            // here. Without one, a reused entry is already in the list and is only
                            // updated, so only new entries (wrFlg) are appended.
                            data.Add(setData);
                        }
                        else
                        {
                            data2.RetIntVal = value;
                            if (wrFlg)
                            {
                                snmp.SetOidMessDirect(data2);
                            }
                        }

                        break;

                    case (int)ber_syntax.SYNTAX_CNT32:
                    case (int)ber_syntax.SYNTAX_GAC:
                    case (int)ber_syntax.SYNTAX_TIME:
                        if (BerDecUInteger32(st, out var uvalue, len) != (int)SnmpError.SNMP_ERR_NONE)
                        {
                            return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                        }

                        if (asyncFlg)
                        {
                            setData.IntValue = uvalue;
                            data.Add(setData);
                        }
                        else
                        {
                            data2.RetIntVal = uvalue;
                            if (wrFlg)
                            {
                                snmp.SetOidMessDirect(data2);
                            }
                        }

                        break;
                    case (int)ber_syntax.SYNTAX_CNT64:
                        if (BerDecUInteger64(st, out var uvalue64, len) != (int)SnmpError.SNMP_ERR_NONE)
                        {
                            return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                        }

                        if (asyncFlg)
                        {
                            setData.IntValue = uvalue64;
                            data.Add(setData);
                        }
                        else
                        {
                            data2.RetIntVal = uvalue64;
                            if (wrFlg)
                            {
                                snmp.SetOidMessDirect(data2);
                            }
                        }

                        break;
                    case (int)ber_syntax.SYNTAX_OSTRING:
                    case (int)ber_syntax.SYNTAX_IPADD:
                    case (int)ber_syntax.SYNTAX_OPAQUE:
                        // String-like values are decoded into data2.RetStr in both modes; with a
                        // container, its byte length, text and bytes are then copied into the
                        // OidData.
                        if (BerDecString(st, ref data2.RetStr, len) != (int)SnmpError.SNMP_ERR_NONE)
                        {
                            return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                        }

                        if (asyncFlg)
                        {
                            setData.Size = data2.RetStr.Length;
                            setData.Ostring = data2.RetStr.GetString();
                            setData.OstringByte = data2.RetStr.ToArray();
                            data.Add(setData);
                        }
                        else if (wrFlg)
                        {
                            snmp.SetOidMessDirect(data2);
                        }

                        break;
                    case (int)ber_syntax.SYNTAX_ODOID:
                        // An OID-valued binding is decoded to dotted text. With a container that
                        // text goes to Ostring and its character count to Size.
                        if (BerDecOid(st, out var otmp, len) != (int)SnmpError.SNMP_ERR_NONE)
                        {
                            return (int)SnmpError.SNMP_ERR_CODE_DATA_MISMATCH;
                        }

                        if (asyncFlg)
                        {
                            setData.Ostring = otmp;
                            setData.Size = setData.Ostring.Length;
                            data.Add(setData);
                        }
                        else
                        {
                            data2.StrRetDoid = otmp;
                            if (wrFlg)
                            {
                                snmp.SetOidMessDirect(data2);
                            }
                        }

                        break;
                    case (int)ber_syntax.SYNTAX_NULL:
                    case (int)ber_syntax.SYNTAX_ENDOFMIBVIEW:
                    case (int)ber_syntax.SYNTAX_NOSUCHINSTANCE:
                    case (int)ber_syntax.SYNTAX_NOSUCHOBJECT:
                        // No content is read for these syntaxes; the binding is recorded with its
                        // OID and syntax only.
                        if (asyncFlg)
                        {
                            data.Add(setData);
                        }
                        else if (wrFlg)
                        {
                            snmp.SetOidMessDirect(data2);
                        }

                        break;
                    // An unrecognized syntax stores nothing, but num still counts the binding.
                    default:
                        break;
                }

                num++;
            }

            if (!asyncFlg)
            {
                // The count is recorded for the mode without a container; with a container,
                // data.Count holds the number of stored bindings.
                snmp.RetMessNum = num;
            }

            return num;
        }
    }
}

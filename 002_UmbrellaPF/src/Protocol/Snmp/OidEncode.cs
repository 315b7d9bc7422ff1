/*
 * Serializes an SNMP message held in a SnmpBase object into BER bytes on a stream supplied by the
 * caller. Small static helpers each write one tag-length-value element (tag, length, null,
 * exception marker, object identifier, octet string, signed and unsigned integers) and return how
 * many bytes they wrote. BerEncode uses them twice. A first pass writes every variable binding and
 * PDU field into a scratch stream only to learn their sizes, storing each binding's length in its
 * OidMess. A second pass writes the real message outermost first from those sizes, so the
 * measuring pass must run first.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
using Umbrella.PF.Protocol.Snmp.BER;

namespace Umbrella.PF.Protocol.Snmp
{
   /// <summary>
   /// The helpers are protected static and share no fields. BerEncode keeps its state in locals, in
   /// the SnmpBase and in its OidMess entries.
   /// </summary>
   internal class OidEncode
   {
      /// <summary>
      /// Writes one identifier byte unchanged and reports one byte written, so callers can add the
      /// result to a running size.
      /// </summary>
      protected static int BerEncTag(MemoryStream pt, byte tag)
      {
         pt.WriteByte(  tag );
		  return 1;
      }

      /// <summary>
      /// Writes the universal NULL element as tag 0x05 with zero length and no content, two bytes
      /// in all.
      /// </summary>
      protected static int BerEncNull(MemoryStream pt)
      {
		  pt.WriteByte((byte)'\x05');
		  pt.WriteByte((byte)'\x00');
        return 2;
      }

      /// <summary>
      /// Writes the given syntax byte followed by a zero length, giving a two-byte element with no
      /// content. BerEncode uses it for the exception syntaxes of a binding.
      /// </summary>
      protected static int BerEncException(MemoryStream pt, byte id)
      {
        pt.WriteByte( id );
        pt.WriteByte((byte)'\x00');
        return 2;
     }

      /// <summary>
      /// Writes a BER length field and returns how many bytes it took. Below 128 the short form is
      /// one byte holding the value. From 128 to 255 it is 0x81 plus one byte, and larger values
      /// use 0x82 plus a high and a low byte. Example: 300 becomes 0x82 0x01 0x2C, returning 3.
      /// </summary>
      protected static int BerEncLen(MemoryStream pt, int len)
      {
         int sz;

         if (len < 128)
         {
            pt.WriteByte ((byte)len);
            sz = 1;
         }                                               /* if len < 128 */
         else if (len < 256)
         {                                                               /* size */
            // 0x81 says that exactly one length byte follows, which is needed because values of
            // 128 and up would otherwise read as a long-form marker.
            pt.WriteByte((byte)'\x81');
            pt.WriteByte((byte)len);
            sz = 2;
         }                                               /* if len < 256 */
         else
         {                                               /* size, high & low octet */
            // 0x82 says two length bytes follow, high byte first. Only bits 0 to 15 of len reach
            // the stream.
            pt.WriteByte((byte)'\x82');
           pt.WriteByte((byte)(len >> 8));
            pt.WriteByte((byte)len);
            sz = 3;
         }                                               /* else /* len >= 256 */

         return (sz);
      }

	 /// <summary>
	 /// Writes a complete OBJECT IDENTIFIER element (tag 0x06, length, content) for a
	 /// dotted-decimal string and returns its total size. Arcs go through uint.Parse with the
	 /// invariant culture, so a non-numeric or negative arc, or one above 4294967295, throws
	 /// instead of returning. Example: "1.3.6.1.2.1" yields 06 05 2B 06 01 02 01 and returns 7.
	 /// </summary>
	 protected static int BerEncOid(MemoryStream pt, string oid)
	 {
         int sz;
         // Content bytes are gathered here first because the length must precede them and is known
         // only after every arc is encoded.
         MemoryStream oidByte = new MemoryStream();

         string[] toks = oid.Split('.');		
		 pt.WriteByte( (byte) '\x06' );
		 // The single arc "0" is handled on its own, as length 1 with one zero content byte. Any
		 // other input needs at least two arcs, since toks[1] is read next.
		 if(oid == "0")
		 {
			 pt.WriteByte((byte)1);
			 pt.WriteByte((byte)0);
			 return 3;
		 }
		 // The first two arcs share one content byte, first*40+second. For example 1.3 gives 43
		 // (0x2B).
		 oidByte.WriteByte((byte)(uint.Parse(toks[0],CultureInfo.InvariantCulture) * 40 + uint.Parse(toks[1],CultureInfo.InvariantCulture)));
		 // cnt counts content bytes and starts at 1 for the combined first byte.
		 int cnt=1;
		 for (int i=2; i < toks.Length; i++) {
			 long nb = uint.Parse(toks[i],CultureInfo.InvariantCulture);
            // Each later arc is written base 128, most significant group first, with bit 7 set on
            // every byte but the last. The masks choose the fewest groups: below 128 one byte,
            // below 16384 two, below 2^21 three, below 2^28 four, else five.
            if ((nb & 0xffffff80) == 0)
            {
               oidByte.WriteByte((byte)nb);
               cnt++;
            }
            else if ((nb & 0xffffc000) == 0)
            {
               // The byte cast keeps only the low eight bits of the shifted value and 0x80 sets
               // the top one, so each byte carries one seven-bit group. Example 300: 300>>7 is 2,
               // giving 0x82, then 300&0x7f is 44, giving 0x2C.
               oidByte.WriteByte((byte)(0x80| (nb >> 7)));
               oidByte.WriteByte((byte)(0x7f & nb));
               cnt+=2;
            }
            else if ((nb & 0xffe00000) == 0)
            {
               oidByte.WriteByte((byte)(0x80|(nb >> 14)));
               oidByte.WriteByte((byte)(0x80|(nb >> 7)));
               oidByte.WriteByte((byte)(0x7f & nb));
               cnt+=3;
            }
            else if ((nb & 0xf0000000) == 0)
            {
               oidByte.WriteByte((byte)(0x80|(nb >> 21)));
               oidByte.WriteByte((byte)(0x80|(nb >> 14)));
               oidByte.WriteByte((byte)(0x80|(nb >> 7)));
               oidByte.WriteByte((byte)(0x7f & nb));
               cnt+=4;
            }
            else
            {
               oidByte.WriteByte((byte)(0x80|(nb >> 28)));
               oidByte.WriteByte((byte)(0x80|(nb >> 21)));
               oidByte.WriteByte((byte)(0x80|(nb >> 14)));
               oidByte.WriteByte((byte)(0x80|(nb >> 7)));
               oidByte.WriteByte((byte)(0x7f & nb));
               cnt+=5;
            }
		 }
		 
         // The total is tag plus length field plus content. Below 128 the length fits one byte, so
         // the size is cnt+2. Otherwise BerEncLen writes a long-form length, and its size is added
         // to cnt plus one for the tag.
         if (cnt < 128)
         {
			 pt.WriteByte((byte)cnt);
			 pt.Write(oidByte.ToArray(),0,(int)oidByte.Length);
			 sz=cnt+2;
         }                                                /* if cnt < 128 */
         else
         {
            sz=BerEncLen(pt, cnt);
			pt.Write(oidByte.ToArray(),0,(int)oidByte.Length);
            sz=sz+cnt+1;
         }                              /* else /* cnt >= 128 */

         return sz;
	  }

      /// <summary>
      /// Writes an element with the given tag whose content comes from an OctStr, returning tag
      /// plus length-field plus content size. The declared length is octstr.Length in both
      /// branches. When that equals GetStringLength the content is GetString encoded as ASCII;
      /// otherwise it is the bytes from ToArray.
      /// </summary>
      protected static int BerEncString(MemoryStream pt, OctStr octstr, byte tag)
      {
         int ocsz, sz;
		 byte[] oc;

        ocsz = octstr.Length;
		oc = octstr.ToArray();
		 pt.WriteByte(tag);
         sz = 1;
         sz = sz + (BerEncLen(pt, ocsz));
		 if(ocsz == octstr.GetStringLength())
		 {
			pt.Write(Encoding.ASCII.GetBytes(octstr.GetString()),0,octstr.GetStringLength());			 
		 }
		 else
		 {
			 pt.Write(oc,0,ocsz);			 
		 }
		 sz = sz + ocsz;

         return sz;
      }

      /// <summary>
      /// Byte-array form of the same element: tag, array length, then the array bytes, returning 1
      /// plus the length-field size plus the array length. Example: a three-byte array under tag
      /// 0x04 writes 04 03 and the three bytes, returning 5.
      /// </summary>
      protected static int BerEncString(MemoryStream pt, byte[] octstr, byte tag)
      {
          int ocsz, sz;
          byte[] oc;

          ocsz = octstr.Length;
          oc = octstr.ToArray();
          pt.WriteByte(tag);
          sz = 1;
          sz = sz + (BerEncLen(pt, ocsz));
		  if(ocsz == octstr.Length)
		  {
		     pt.Write(octstr,0,octstr.Length);
		  }
		  else
		  {
			 pt.Write(oc,0,ocsz);
		  }
          sz = sz + ocsz;

          return sz;
      }

      /// <summary>
      /// Writes a signed 32-bit value as tag, length and big-endian two's-complement content of one
      /// to four bytes, and returns the total including the tag. Negative values are sized by how
      /// many leading bits repeat the sign: -128..-1 take one byte, down to -32768 two, down to
      /// -8388608 three, else four.
      /// </summary>
      protected static int BerEncInteger(MemoryStream pt, int integer, byte tag)
      {
         int sz = 1;

         pt.WriteByte(tag);
         // An int combined with a uint mask is widened to long, so a negative value is
         // sign-extended and this test is nonzero exactly when the value is negative.
         if ((integer & 0x80000000) != 0)
		 {/* negative */
            if ((integer & 0xffffff80) == 0xffffff80)
            {
               integer &= 0x000000ff;
               sz += BerEncLen(pt, 1);
               pt.WriteByte((byte)integer);
               sz += 1;
            }                                             /* if integer < 128 */
            else 
			     if ((integer & 0xffff8000) == 0xffff8000)
			     {
               // Masking keeps just the content bytes. Example: -129 (0xFFFFFF7F) misses the
               // one-byte test, matches this one and is written 0xFF 0x7F, returning 4.
               integer &= 0x0000ffff;
               sz += BerEncLen(pt, 2);
               pt.WriteByte((byte)(integer >> 8));
               pt.WriteByte((byte)integer);
               sz += 2;
            }                                             /* if integer < 128^2 */
            else if ((integer & 0xff800000) == 0xff800000)
            {
               integer &= 0x00ffffff;
               sz += BerEncLen(pt, 3);
               pt.WriteByte((byte)(integer >> 16));
               pt.WriteByte((byte)(integer >> 8));
               pt.WriteByte((byte)integer);
               sz += 3;
            }                                             /* if integer < 128^3 */
            else
            {
               integer = (int)(integer & 0xffffffff);
               sz += BerEncLen(pt, 4);
               pt.WriteByte((byte)(integer >> 24));
               pt.WriteByte((byte)(integer >> 16));
               pt.WriteByte((byte)(integer >> 8));
               pt.WriteByte((byte)integer);
               sz += 4;
            }                                             /* else integer >= 128^4 */
         }                                               /* if integer < 0 */
         else if ((integer & 0xffffff80) == 0)
         {
            sz += BerEncLen(pt, 1);
            pt.WriteByte((byte)integer);
            sz += 1;
         }                                               /* if integer < 128 */
         else 
		 if ((integer & 0xffff8000) == 0)
		 {
            // Values from 128 to 32767 take two bytes. 128 is written 0x00 0x80 so its top bit is
            // not read back as a sign, returning 4.
            sz += BerEncLen(pt, 2);
            pt.WriteByte((byte)(integer >> 8));
            pt.WriteByte((byte)integer);
            sz += 2;
         }                                               /* if integer < 128^2 */
         else if ((integer & 0xff800000) == 0)
         {
            sz += BerEncLen(pt, 3);
            pt.WriteByte((byte)(integer >> 16));
            pt.WriteByte((byte)(integer >> 8));
            pt.WriteByte((byte)integer);
            sz += 3;
         }                                               /* if integer < 128^3 */
         else if ((integer & 0x80000000) == 0)
         {
            sz += BerEncLen(pt, 4);
            pt.WriteByte((byte)(integer >> 24));
            pt.WriteByte((byte)(integer >> 16));
            pt.WriteByte((byte)(integer >> 8));
            pt.WriteByte((byte)integer);
            sz += 4;
         }                                               /* if integer < 128^4 */
         else
         {
            sz += BerEncLen(pt, 5);
            pt.WriteByte((byte)0);
            pt.WriteByte((byte)(integer >> 24));
            pt.WriteByte((byte)(integer >> 16));
            pt.WriteByte((byte)(integer >> 8));
            pt.WriteByte((byte)integer);
            sz += 5;
         }                                   /* if integer >= 128^4 */

         return (sz);
      }

      /// <summary>
      /// Unsigned form of BerEncInteger, with the same thresholds so content never starts with a
      /// set top bit. Values of 2^31 and above get a leading 0x00 and length 5. For example
      /// 0x80000000 writes tag, 05, 00 80 00 00 00 and returns 7.
      /// </summary>
      protected static int BerEncUInteger32(MemoryStream pt, uint integer, byte tag)
      {
         int sz = 1;

         pt.WriteByte( tag);
        if ((integer & 0xffffff80) == 0)
         {
            sz += BerEncLen(pt, 1);
            pt.WriteByte((byte)integer);
            sz += 1;
         }                                               /* if integer < 128 */
         else 
		 if ((integer & 0xffff8000) == 0)
		 {
            sz += BerEncLen(pt, 2);
            pt.WriteByte((byte)(integer >> 8));
            pt.WriteByte((byte)integer);
            sz += 2;
         }                                               /* if integer < 128^2 */
         else if ((integer & 0xff800000) == 0)
         {
            sz += BerEncLen(pt, 3);
            pt.WriteByte((byte)(integer >> 16));
            pt.WriteByte((byte)(integer >> 8));
            pt.WriteByte((byte)integer);
            sz += 3;
         }                                               /* if integer < 128^3 */
         else if ((integer & 0x80000000) == 0)
         {
            sz += BerEncLen(pt, 4);
            pt.WriteByte((byte)(integer >> 24));
            pt.WriteByte((byte)(integer >> 16));
            pt.WriteByte((byte)(integer >> 8));
            pt.WriteByte((byte)integer);
            sz += 4;
         }                                               /* if integer < 128^4 */
         else
         {
            sz += BerEncLen(pt, 5);
            pt.WriteByte((byte)0);
            pt.WriteByte((byte)(integer >> 24));
            pt.WriteByte((byte)(integer >> 16));
            pt.WriteByte((byte)(integer >> 8));
            pt.WriteByte((byte)integer);
            sz += 5;
         }                                   /* if integer >= 128^4 */

         return (sz);
      }

      /// <summary>
      /// The same ladder for 64 bits uses one to eight bytes, chosen by whether the value fits a
      /// signed field of that width. A ninth, leading zero byte is added when bit 63 is set.
      /// Example: 2^32 needs five bytes, 01 00 00 00 00, and with tag and length returns 7.
      /// </summary>
      protected static int BerEncUInteger64(MemoryStream pt, ulong integer, byte tag)
      {
         int sz = 1;

		 pt.WriteByte (tag);
            if ((integer & 0xffffffffffffff80) == 0)
            {
				sz += BerEncLen(pt, 1);
				pt.WriteByte ((byte)integer);
				sz+=1;
            }
            else if ((integer & 0xffffffffffff8000) == 0)
            {
				sz += BerEncLen(pt, 2);
				pt.WriteByte((byte)(integer >> 8));
				pt.WriteByte((byte)integer);
				sz+=2;
			}
			else if ((integer & 0xffffffffff800000) == 0)
			{
                sz += BerEncLen(pt, 3);
                pt.WriteByte((byte)(integer >> 16));
                pt.WriteByte((byte)(integer >> 8));
                pt.WriteByte((byte)integer);
                sz += 3;
            }
            else if ((integer & 0xffffffff80000000) == 0)
            {
               sz += BerEncLen (pt, 4);
               pt.WriteByte((byte)(integer >> 24));
               pt.WriteByte((byte) (integer >> 16));
               pt.WriteByte((byte)(integer >> 8));
               pt.WriteByte((byte)integer);
               sz += 4;
            }
            else if ((integer & 0xffffff8000000000) == 0)
            {
               sz += BerEncLen (pt, 5);
               pt.WriteByte((byte)(integer >> 32));
               pt.WriteByte((byte)(integer >> 24));
               pt.WriteByte((byte)(integer >> 16));
               pt.WriteByte((byte)(integer >> 8));
               pt.WriteByte((byte)integer);
               sz += 5;
            }
            else if ((integer & 0xffff800000000000) == 0)
            {
               sz += BerEncLen (pt, 6);
               pt.WriteByte((byte)(integer >> 40));
               pt.WriteByte((byte)(integer >> 32));
               pt.WriteByte((byte) (integer >> 24));
               pt.WriteByte((byte)(integer >> 16));
               pt.WriteByte((byte)(integer >> 8));
               pt.WriteByte((byte)integer);
               sz += 6;
            }
            else if ((integer & 0xff80000000000000) == 0)
            {
               sz += BerEncLen (pt, 7);
               pt.WriteByte((byte)(integer >> 48));
               pt.WriteByte((byte)(integer >> 40));
               pt.WriteByte ((byte)(integer >> 32));
               pt.WriteByte ((byte)(integer >> 24));
               pt.WriteByte ((byte)(integer >> 16));
               pt.WriteByte ((byte)(integer >> 8));
               pt.WriteByte ((byte)integer);
               sz += 7;
            }
            else if ((integer & 0x8000000000000000) == 0)
            {
               sz += BerEncLen (pt, 8);
               pt.WriteByte((byte)(integer >> 56));
               pt.WriteByte((byte)(integer >> 48));
               pt.WriteByte((byte)(integer >> 40));
               pt.WriteByte((byte)(integer >> 32));
               pt.WriteByte ((byte) (integer >> 24));
               pt.WriteByte((byte)(integer >> 16));
               pt.WriteByte((byte)(integer >> 8));
               pt.WriteByte((byte)integer);
               sz += 8;
            }
            else
            {
               // With bit 63 set, the leading zero keeps the value from reading as negative,
               // giving nine content bytes and a return of 11.
               sz += BerEncLen (pt, 9);
               pt.WriteByte((byte)0);
               pt.WriteByte((byte)(integer >> 56));
               pt.WriteByte((byte)(integer >> 48));
               pt.WriteByte((byte)(integer >> 40));
               pt.WriteByte((byte)(integer >> 32));
               pt.WriteByte((byte)(integer >> 24));
               pt.WriteByte((byte)(integer >> 16));
               pt.WriteByte((byte)(integer >> 8));
               pt.WriteByte((byte) integer);
               sz += 9;
            }

         return sz;
      }

      /// <summary>
      /// Writes the whole message for snmp into encPt and returns 0, or 5 if a helper reports -1.
      /// BER needs lengths before content, so bindings and PDU fields are first encoded into a
      /// scratch stream just to add up sizes. The real bytes are then written from the outside in.
      /// It changes snmp: every OidMess gets its MessLen, and SET_UNASSIGNED becomes GET_RESPONSE,
      /// so a later call on the same object would choose the read community.
      /// </summary>
      public int BerEncode(SnmpBase snmp, MemoryStream encPt)
      {
        int i,j=0;
        int datalen, seqlen, varseqlen;
		byte ops;
		// Scratch stream for the measuring pass. Its bytes never reach encPt, and it is disposed
		// once the sizes are known.
		MemoryStream mempt=new MemoryStream();
		
		i=0;
		varseqlen=0;
		// Measuring pass. For each binding, msglen is the OID element size plus the value element
		// size, which is the content length of that binding's SEQUENCE. varseqlen adds each
		// binding's full size: content, length field and one tag byte. Example: OID 1.3.6.1.2.1 (7
		// bytes) with NULL (2 bytes) gives msglen 9 and adds 11.
		while ((i < snmp.GetOidMessCount()) )
		{		
			OidMess om=snmp.GetOidMess(i);	
			j = BerEncOid(mempt, om.StrOid);
            if (j == -1)
            {
                return (5);
            }
            int msglen = j;
			// For the integer, string and exception syntaxes this byte is also written as the
			// value element's own tag. NULL and OBJECT IDENTIFIER write their fixed tags instead.
			ops = (byte)om.Syntax;
            switch (ops)
            {
               case (byte)Snmp.BER.StdSyntaxes.INTEGER:
               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_INTEGER:
                  j = BerEncInteger(mempt, (int)om.IntVal, ops);
                  if (j == -1)
                  {
                     return (5);
                  }
                  break;

               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_COUNTER:
               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_GAUGE:
               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_TIMETICKS:
                  // Counter, gauge and timeticks values are passed through uint, so
                  // the value is encoded with the unsigned integer rules.
                  uint val = (uint)om.IntVal;
                  j = BerEncUInteger32(mempt, val, ops);
                  if (j == -1)
                  {
                     return (5);
                  }
                  break;

               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_COUNTER64:
                  j = BerEncUInteger64(mempt, (ulong)om.IntVal, ops);
                  if (j == -1)
                  {
                     return (5);
                  }
                  break;

               case (byte)Snmp.BER.StdSyntaxes.OCTET_STR:
               case (byte)Snmp.BER.StdSyntaxes.IPADDRESS:
               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_OPAQUE:
                  j = BerEncString(mempt, om.Str, (byte)ops);
                  if (j == -1)
                  {
                     return (5);
                  }
                  break;

               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_OBJECTIDENTIFIER:
                  j = BerEncOid(mempt, om.StrDoid);
                  if (j == -1)
                  {
                     return (5);
                  }
				  
                  break;

                case (byte)Snmp.BER.StdSyntaxes.NULL:
                  j = BerEncNull(mempt);
                  if (j == -1)
				  {
                     return (5);
                  }
				  
                  break;

                 case (byte)Snmp.BER.StdSyntaxes.UNSIGNED32:
                  j = BerEncUInteger32(mempt, (uint)om.IntVal, ops);
					break;
                 case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_NSAPADDRESS:
                  j = BerEncString(mempt, om.Str, ops);
					break;
	            case (byte)Snmp.BER.StdSyntaxes.NO_SUCH_OBJECT:
				case (byte)Snmp.BER.StdSyntaxes.NO_SUCH_INSTANCE:
				case (byte)Snmp.BER.StdSyntaxes.END_OF_MIB_VIEW:
				    j = BerEncException(mempt, ops);
				    if (j == -1)
				    {
				      return (5);
				    }
				  
				  break;
            }

            msglen+= j;
			// The writing pass reads MessLen back as this binding's SEQUENCE length, so it must be
			// set here before that loop runs.
			om.MessLen = msglen;
            varseqlen = varseqlen + (msglen);

            j = BerEncLen(mempt, msglen);
			varseqlen = varseqlen + (j);
            varseqlen++;
			i++;
		}
		

       // seqlen becomes the PDU content length: the binding list with its tag byte and length
       // field, plus the request id and two further integers. For GET_BULK_REQUEST those are
       // non-repeaters and max-repetitions, otherwise error status and error index, matching what
       // the writing pass emits.
       seqlen = varseqlen;
       seqlen++;
       j = BerEncLen(mempt, varseqlen);
       seqlen = seqlen + (j);

       j = BerEncInteger(mempt, snmp.RequestId, (byte) StdSyntaxes.INTEGER);
       seqlen = seqlen + (j);

		
		if(snmp.Operation == (int)Commands.GET_BULK_REQUEST)
		{
	       j = BerEncInteger(mempt, snmp.NonRepeaters, (byte) StdSyntaxes.INTEGER);
	       seqlen = seqlen + (j);

	       j = BerEncInteger(mempt, snmp.MaxRepetitions, (byte) StdSyntaxes.INTEGER);
	       seqlen = seqlen + (j);
		}
		else
		{
	       j = BerEncInteger(mempt, snmp.ErrSts, (byte) StdSyntaxes.INTEGER);
	       seqlen = seqlen + (j);

	       j = BerEncInteger(mempt, snmp.ErrIdx, (byte) StdSyntaxes.INTEGER);
	       seqlen = seqlen + (j);
		}

        // SET_REQUEST and SET_UNASSIGNED carry the write community and every other operation the
        // read community. The writing pass repeats this test, so this pass must see the operation
        // before it is rewritten below.
        if (snmp.Operation == (byte) (Commands.SET_REQUEST) || (Commands) snmp.Operation == Commands.SET_UNASSIGNED)
        {
            j = BerEncString(mempt, snmp.WriteCommunity, (byte) StdSyntaxes.OCTET_STR);
            if (j == -1)
            {
                return (5);
            }
        }
        else /* GET .... */
        {
            j = BerEncString(mempt, snmp.ReadCommunity, (byte) StdSyntaxes.OCTET_STR);
            if (j == -1)
            {
                return (5);
            }
        }
		// j still holds the community element size from just above, so nothing may be encoded
		// between that call and this sum. datalen is community size plus PDU content plus the PDU
		// length field.
		datalen =j+seqlen;
		datalen=datalen + BerEncLen(mempt, seqlen);
		mempt.Dispose();
		
		
		// The added 4 covers bytes written below but not counted yet. These are the one-byte PDU
		// tag and the version integer, which takes three bytes (tag, length, one content byte)
		// while Ver is between -128 and 127.
		datalen = datalen+4;
		
        // Writing pass, outermost first: the message tag with datalen, then version and community,
        // then the PDU.
        j = BerEncTag(encPt, (byte) (StdTags.MESSAGE_ENCODE_TAG));
        if (j == -1)
        {
            return (5);
        }

        j = j + (BerEncLen(encPt,datalen));

        if (j == -1)
        {
            return (5);
        }

        j = j + (BerEncInteger(encPt, snmp.Ver, (byte) StdSyntaxes.INTEGER));

        if (j == -1)
        {
            return (5);
        }

        if (snmp.Operation == (byte) (Commands.SET_REQUEST) || (Commands) snmp.Operation ==  Commands.SET_UNASSIGNED)
        {
            j = j + (BerEncString(encPt, snmp.WriteCommunity, (byte) StdSyntaxes.OCTET_STR));
            if (j == -1)
            {
                return (5);
            }
			// The operation is rewritten after the community is chosen and before the PDU tag is
			// built. So the tag below comes from GET_RESPONSE while the write community stays in
			// the message.
			if ((Commands) snmp.Operation ==  Commands.SET_UNASSIGNED) 
				snmp.Operation = (int)Commands.GET_RESPONSE;
        }
        else /* GET .... */
        {
            j = j + (BerEncString(encPt, snmp.ReadCommunity, (byte) StdSyntaxes.OCTET_STR));
            if (j == -1)
            {
                return (5);
            }
        }

        // The operation number is ORed into the GET_PDU_TAGS_SET bits, so the operation value
        // chooses the PDU type.
        j = j + (BerEncTag(encPt, (byte)((int)StdTags.GET_PDU_TAGS_SET|snmp.Operation)));
        if (j == -1)
        {
            return (5);
        }

        // seqlen from the measuring pass is the PDU length. The fields written after it must match
        // the ones counted there, in the same order.
        j = j + (BerEncLen(encPt, seqlen));
        if (j == -1)
        {
            return (5);
        }

        j = j + (BerEncInteger(encPt, snmp.RequestId, (byte) StdSyntaxes.INTEGER));
        if (j == -1)
        {
            return (5);
        }

		if(snmp.Operation == (int)Commands.GET_BULK_REQUEST)
		{
 	    j = j + (BerEncInteger(encPt,  snmp.NonRepeaters, (byte) StdSyntaxes.INTEGER));
        if (j == -1)
        {
            return (5);
        }

        j = j + (BerEncInteger(encPt, snmp.MaxRepetitions, (byte) StdSyntaxes.INTEGER));
        if (j == -1)
        {
            return (5);
        }		
		}
		else
		{
        j = j + (BerEncInteger(encPt, snmp.ErrSts, (byte) StdSyntaxes.INTEGER));
        if (j == -1)
        {
            return (5);
        }

        j = j + (BerEncInteger(encPt, snmp.ErrIdx, (byte) StdSyntaxes.INTEGER));
        if (j == -1)
        {
            return (5);
        }
		}

        // The binding list SEQUENCE takes varseqlen, which already counts each binding's own tag
        // and length bytes.
        j = j + (BerEncTag(encPt, (byte) StdTags.SEQUENCE_OR_ARRAY));
        if (j == -1)
        {
            return (5);
        }

        j = j + (BerEncLen(encPt, varseqlen));
        if (j == -1)
        {
            return (5);
        }
		// Each binding is written as a SEQUENCE tag, the MessLen saved earlier, the name OID, then
		// the value chosen by syntax. This switch mirrors the measuring one, so the written sizes
		// agree with the declared lengths.
		i=0;
		while ((i < snmp.GetOidMessCount()) )
		{		
			OidMess om=snmp.GetOidMess(i);
			j = j + (BerEncTag(encPt, (byte) StdTags.SEQUENCE_OR_ARRAY));
			if (j == -1)
			{
				return (5);
			}

			j = j + (BerEncLen(encPt, om.MessLen));
			if (j == -1)
			{
				return (5);
			}

			j = j + (BerEncOid(encPt, om.StrOid));
			if (j == -1)
			{
				return (5);
			}

			ops = (byte)om.Syntax;
			switch (ops)
			{
               case (byte)Snmp.BER.StdSyntaxes.INTEGER:
               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_INTEGER:
                  j = j + (BerEncInteger(encPt, (int)om.IntVal, ops));
                  if (j == -1)
                  {
                     return (5);
                  }
                  break;

               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_COUNTER:
               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_GAUGE:
               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_TIMETICKS:
                  uint val = (uint)om.IntVal;
                  j = j + (BerEncUInteger32(encPt, val, ops));
                  if (j == -1)
                  {
                     return (5);
                  }
                  break;

               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_COUNTER64:
                  j = j + (BerEncUInteger64(encPt, (ulong)om.IntVal, ops));
                  if (j == -1)
                  {
                     return (5);
                  }
                  break;

               case (byte)Snmp.BER.StdSyntaxes.OCTET_STR:
               case (byte)Snmp.BER.StdSyntaxes.IPADDRESS:
               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_OPAQUE:
                  j = j + (BerEncString(encPt, om.Str, (byte)ops));
                  if (j == -1)
                  {
                     return (5);
                  }
                  break;

               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_OBJECTIDENTIFIER:
                  // OBJECT IDENTIFIER values come from StrDoid, while StrOid holds the binding's
                  // name.
                  j = j + (BerEncOid(encPt, om.StrDoid));
                  if (j == -1)
                  {
                     return (5);
                  }
                  break;

                case (byte)Snmp.BER.StdSyntaxes.NULL:
                  j = j + (BerEncNull(encPt));
                  if (j == -1)
				  {
                     return (5);
                  }
                  break;

               case (byte)Snmp.BER.StdSyntaxes.UNSIGNED32:
                  j = j + (BerEncUInteger32(encPt, (uint)om.IntVal, ops));
					break;
               case (byte)Snmp.BER.StdSyntaxes.BER_SNMP_NSAPADDRESS:
                  j = j + (BerEncString(encPt, om.Str, ops));
					break;
				case (byte)Snmp.BER.StdSyntaxes.NO_SUCH_OBJECT:
				case (byte)Snmp.BER.StdSyntaxes.NO_SUCH_INSTANCE:
				case (byte)Snmp.BER.StdSyntaxes.END_OF_MIB_VIEW:
					j = j + (BerEncException(encPt, ops));
					if (j == -1)
					{
						return (5);
					}
				  
				  break;
            }
			i++;
		}
        // On success the caller sees only 0. The byte count gathered in j is not returned.
        return 0;
      }
   }    /* OidEncode */
}

/*
 * Holds one SNMP variable binding for both directions. Set copies an OidData into the request
 * fields, converting the value according to its syntax, and Get copies the Ret* response fields
 * back into an OidData. Str and RetStr are created in the constructor, so both methods can use
 * them straight away.
 */
using System.Globalization;

namespace Umbrella.PF.Protocol.Snmp
{
	using System;
	using TaltaVio;

	/// <summary>
	/// Base SNMP operation.
	/// </summary>
	public class OidMess
	{
		/// <summary>
        /// Type of data for "set" services.
		/// </summary>
		public OctStr Str;
		/// <summary>
		/// Oid as string.
		/// </summary>
		public string StrOid { get; set; }
        /// <summary>
        /// Oid as string for description.
		/// </summary>
		public string StrDoid { get; set; }
		/// <summary>
		/// Oid type.
		/// </summary>
		public int Syntax { get; set; }
        /// <summary>
		/// Message length.
		/// </summary>
		public int MessLen;
		/// <summary>
		/// Oid return type.
		/// </summary>
		public int RetSyntax { get; set; }
		/// <summary>
		/// Oid return data .
		/// </summary>
		public OctStr RetStr;
		/// <summary>
		/// Oid return as string.
		/// </summary>
		public string StrRetOid { get; set; }
		/// <summary>
		/// Oid return as string for description.
		/// </summary>
		public string StrRetDoid { get; set; }
		/// <summary>
		/// Integer data.
		/// </summary>
		public object IntVal { get; set; }
		/// <summary>
		/// Integer data return.
		/// </summary>
		public object RetIntVal { get; set; }

        /// <summary>
		/// Constructor.
		/// </summary>
		public OidMess()
		{
			RetSyntax = 0;
			Str = new OctStr();
			RetStr = new OctStr();
		}
		
		/// <summary>
        /// Store oid as data for "set" services.
		/// </summary>
        /// <param name="data">Oid and value.</param>
        /// <returns>Data handle. True=Success</returns>
        public bool Set(OidData data)
        {
            // Syntax and StrOid are set for every input. The value is copied only for the syntaxes
            // handled below; syntaxes with an empty case or no case keep only the OID.
            Syntax = data.Syntax;
            StrOid = data.Oid;
            switch (Syntax)
            {
                case PFAsnType.OctString:
                    // A non-empty HexValue takes precedence over Ostring.
                    if (string.IsNullOrEmpty(data.HexValue))
                        Str.SetString(data.Ostring);
                    else
                    {
                        Str.SetHex(data.HexValue);
                    }
                    break;
                case PFAsnType.ObjectId:
                    StrDoid = data.Ostring;
                    break;
                case PFAsnType.IpAddress:
                    Str.SetBuffer(4);
                    // When Size is 4, the dotted string is not parsed and the four-byte buffer is
                    // left as SetBuffer made it.
                    if (data.Size != 4)
                    {
                        int index = data.Ostring.IndexOf('.');
                        int now = 0;
                        int store = 0;
                        byte[] bufferInt = Str.ToArray();
                        while (index != -1)
                        {
                            string strInt = data.Ostring.Substring(now, index - now);
                            bufferInt[store] = byte.Parse(strInt, CultureInfo.InvariantCulture);
                            now = index + 1;
                            store++;
                            index = data.Ostring.IndexOf('.', now);
                        }
                        string substring = data.Ostring.Substring(now);
                        bufferInt[store] = byte.Parse(substring, CultureInfo.InvariantCulture);
                    }
                    break;
                case PFAsnType.Integer32:
                case PFAsnType.TimeTicks:
                case PFAsnType.Counter:
                case PFAsnType.Gauge:
                case PFAsnType.UnsignedLarge:
                    // The boxed value is stored as given, with no range check or type conversion.
                    IntVal = data.IntValue;
                    break;
                case PFAsnType.Boolean:
                    break;

                case PFAsnType.Null:
                    break;

                case PFAsnType.NetAddress:
                    break;


                case PFAsnType.Opaque:
                    break;
                case PFAsnType.NoSuchObject:
                    break;

            }

            // Always returns true; failures surface only as exceptions from the parsing above.
            return true;
        }

		/// <summary>
        /// Store oid data as return.
		/// </summary>
		/// <param name="data">Return data.</param>
        public void Get(ref OidData data)
        {
            // Oid and Syntax are always copied. For syntaxes without a case, or with an empty one,
            // the other fields of data keep their previous values.
            data.Oid = StrRetOid;
            data.Syntax = RetSyntax;
            switch (RetSyntax)
            {
                case PFAsnType.OctString:
                    // For octet strings, Size is the byte length.
                    data.Size = RetStr.Length;
                    data.Ostring = RetStr.GetString();
                    data.OstringByte = RetStr.ToArray();
                    break;
                case PFAsnType.IpAddress:
                    data.Ostring = string.Empty;
                    // An address that is not exactly 4 bytes yields an empty string and Size 0.
                    if (RetStr.Length != 4)
                    {
                        data.Size = 0;
                        break;
                    }
                    byte[] buffer = RetStr.ToArray();
                    int i = 0;
                    while (i < RetStr.Length - 1)
                    {
                        data.Ostring += buffer[i].ToString(CultureInfo.InvariantCulture);
                        data.Ostring += ".";
                        i++;
                    }
                    data.Ostring += buffer[i].ToString(CultureInfo.InvariantCulture);
                    data.Size = data.Ostring.Length;
                    data.OstringByte = RetStr.ToArray();
                    break;
                case PFAsnType.Integer32:
                case PFAsnType.TimeTicks:
                case PFAsnType.Counter:
                case PFAsnType.Gauge:
                case PFAsnType.UnsignedLarge:
                    data.IntValue = RetIntVal;
                    data.Ostring = string.Empty;
                    break;
                case PFAsnType.ObjectId:
                    data.Ostring = StrRetDoid;
                    // Size is the character length of the OID text.
                    data.Size = data.Ostring.Length;
                    break;
                case PFAsnType.Boolean:
                    break;
                case PFAsnType.Null:
                    break;

                case PFAsnType.NetAddress:
                    break;


                case PFAsnType.Opaque:
                    break;

            }
        }

	}
}

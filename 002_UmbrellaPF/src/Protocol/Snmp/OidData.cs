using System;
using System.Linq;

namespace Umbrella.PF.Protocol.Snmp
{
    /// <summary>
    /// Data for SNMP
    /// </summary>
    [Serializable]
    public class OidData
    {
        public string HexValue { get; set; } = string.Empty;

        private string _stringValue = string.Empty;

        /// <summary>
        /// constructor
        /// </summary>
        public OidData()
        {
            // Starts as the NULL syntax until a decoded tag overwrites it.
            Syntax = (byte)ber_syntax.SYNTAX_NULL;
        }

        /// <summary>
        /// OBJECT IDENTIFIER
        /// </summary>
        public string Oid
        {
            get => _oid;

            set
            {
                _oid = value;

                var array = _oid.Split('.');
                OidArray = array.Select(int.Parse).ToArray();
            }
        }

        /// <summary>
        /// Oid divided into groups shorter than 4 bytes
        /// </summary>
        public int[] OidArray { get; set; }

        ///<summary>
        /// OSTRING
        /// </summary>
        public string StringValue
        {
            get
            {
                // Leading and trailing NUL characters are dropped on read. The stored value stays
                // as it was set.
                var tmp = _stringValue.Trim('\0');
                return tmp;
            }

            set
            {
                _stringValue = value;
            }
        }

        ///<summary>
        /// OSTRING
        /// </summary>
        public string Ostring { get; set; }

        public int Size { get; set; }

        public int Syntax { get; set; }

        public byte[] OstringByte { get; set; }

        /// <summary>
        /// Operation Status
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// The boxed type depends on the decoded syntax: int for INTEGER and ENUM, uint for
        /// Counter32, Gauge and TimeTicks, and ulong for Counter64. It must be unboxed with the
        /// matching type.
        /// </summary>
        public object IntValue { get; set; }

        private string _oid;
    }
}

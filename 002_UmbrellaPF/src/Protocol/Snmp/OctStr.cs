/*
 * Pairs a byte buffer and its Length with a separate text string for one SNMP octet string, and
 * each setter updates one or both of them. The decoder calls SetBuffer, writes raw bytes into the
 * array from ToArray, then sets the text with SetStringWithoutBuffer. SetHex fills the bytes from
 * hex text, and SetString sets the text and sizes a new zeroed buffer to match.
 */
using System;

namespace Umbrella.PF.Protocol.Snmp
{
    /// <summary>
    /// variable length octet string
    /// </summary>
    public class OctStr
    {
        public int Length { get; private set; }


        public byte[] ToArray()
        {
            // Returns the internal array itself, so writes into it change this OctStr;
            // OidDecode.BerDecString fills the buffer this way.
            return _elem;
        }

        public void SetStringWithoutBuffer(string s)
        {
            _str = s ?? string.Empty;
        }

        public string GetString()
        {
            return _str;
        }

        public string GetHexString()
        {
            // BitConverter gives text such as "0A-1B", and removing the dashes leaves "0A1B".
            var hexStr = BitConverter.ToString(_elem).Replace("-", string.Empty);
            return hexStr;
        }

        public int GetStringLength()
        {
            if (_str == null)
            {
                return 0;
            }

            return _str.Length;
        }

        public void SetString(string s)
        {
            if (s == null)
            {
                _str = string.Empty;
                Length = 0;
                _elem = Array.Empty<byte>();

                return;
            }

            _str = s;
            Length = s.Length;
            _elem = new byte[s.Length];
        }

        public void SetBuffer(int size)
        {
            if (size < 0)
            {
                return;
            }

            Length = size;
            _elem = new byte[size];
        }

        public void SetHex(string s)
        {
            if (s == null)
            {
                Length = 0;
                _elem = new byte[Length];
            }
            else
            {
                // Two hex digits make one byte, so "0A1B" gives Length 2 and the bytes 0x0A and
                // 0x1B; with an odd count, the last digit is dropped by the integer division.
                Length = s.Length / 2;
                _elem = new byte[Length];
                for (var i = 0; i < Length; i++)
                {
                    var elem = s.Substring(i * 2, 2);
                    _elem[i] = Convert.ToByte(elem, 16);
                }
            }

            _str = string.Empty;
        }

        private string _str = null;
        private byte[] _elem = null;
    }
}

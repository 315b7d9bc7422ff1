namespace Umbrella.Common.Util
{
    /// <summary>
    /// One record of a LogMib binary: its ID, the optional flag byte and the data bytes.
    /// </summary>
    public class Logmib
    {
        public int Id { get; set; }

        public byte Flag { get; set; }

        public byte[] Data { get; set; }

        /// <summary>
        /// The data bytes read as one big-endian unsigned number, whatever their count (up to four).
        /// </summary>
        public uint SmartIntConverter()
        {
            uint value = 0;
            foreach (var b in Data ?? new byte[0])
            {
                value = (value << 8) | b;
            }
            return value;
        }
    }
}

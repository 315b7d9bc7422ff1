/*
 * Holds an hour and minute taken from the first two bytes of an array, converts to and from byte
 * arrays, and renders them as four uppercase hex digits, so 9:30 gives "091E".
 */
namespace Umbrella.Common.Data.FirmwareUpdateSetup
{
    /// <summary>
    /// Time entity
    /// </summary>
    public class Time : IHexMibValue
    {
        internal byte Hour { get; }

        internal byte Minute { get; }

        private byte[] _bytes
        {
            get { return new byte[] { Hour, Minute }; }
        }
        /// <summary>
        /// Arrays shorter than two elements throw, and any later elements are ignored.
        /// </summary>
        public Time(byte[] bytes)
        {
            Hour = bytes[0];
            Minute = bytes[1];
        }

        public static implicit operator byte[](Time time)
        {
            return time._bytes;
        }

        public static implicit operator Time(byte[] bytes)
        {
            return new Time(bytes);
        }
        public string ToHexMibValue()
        {
            return Hour.ToString("X2") + Minute.ToString("X2");
        }
    }
}

/*
 * Holds a set of weekdays as a one-byte bit mask, with Sunday in bit 0 through Saturday in bit 6,
 * and converts both ways between that byte and the seven flags through implicit operators. The hex
 * form used for MIB values is that same byte written as two uppercase hex digits.
 */
namespace Umbrella.Common.Data.FirmwareUpdateSetup
{
    /// <summary>
    /// DaysOfWeek entity
    /// </summary>
    public class DaysOfWeek : IHexMibValue
    {
        internal bool Sunday { get; }

        internal bool Monday { get; }

        internal bool Tuesday { get; }

        internal bool Wednesday { get; }

        internal bool Thursday { get; }

        internal bool Friday { get; }

        internal bool Saturday { get; }

        /// <summary>
        /// Rebuilds the mask from the flags on every read; for example, Monday and Friday give 2 |
        /// 32 = 34.
        /// </summary>
        private byte _byte
        {
            get
            {
                byte returnValue = 0;

                if (Sunday)
                {
                    returnValue |= 1;
                }
                if (Monday)
                {
                    returnValue |= 2;
                }
                if (Tuesday)
                {
                    returnValue |= 4;
                }
                if (Wednesday)
                {
                    returnValue |= 8;
                }
                if (Thursday)
                {
                    returnValue |= 16;
                }
                if (Friday)
                {
                    returnValue |= 32;
                }
                if (Saturday)
                {
                    returnValue |= 64;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Bit 7 has no flag, so it is dropped: 0xFF becomes all seven days and converts back to
        /// 127.
        /// </summary>
        private DaysOfWeek(byte value)
        {
            Sunday = ((value & 1) > 0);
            Monday = ((value & 2) > 0);
            Tuesday = ((value & 4) > 0);
            Wednesday = ((value & 8) > 0);
            Thursday = ((value & 16) > 0);
            Friday = ((value & 32) > 0);
            Saturday = ((value & 64) > 0);
        }

        public static implicit operator byte(DaysOfWeek daysOfWeek)
        {
            // A null set converts to 0, meaning no days.
            if (daysOfWeek == null)
            {
                return 0;
            }
            return daysOfWeek._byte;
        }

        public static implicit operator DaysOfWeek(byte b)
        {
            return new DaysOfWeek(b);
        }

        public string ToHexMibValue()
        {
            // A mask of 34 gives "22".
            return _byte.ToString("X2");
        }
    }
}

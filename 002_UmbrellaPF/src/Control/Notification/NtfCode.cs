/*
 * Maps a printer status code, given as text, to a notification group number. Exact code lists are
 * searched first, where the group is the list's zero-based position. Inclusive ranges that carry
 * explicit group numbers are searched next. -2 is returned when the text is not an integer or
 * matches nothing.
 */
namespace Umbrella.PF.Control.Notification
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Ntf code class.
    /// </summary>
    public static class NtfCode
    {
        /// <summary>
        /// Notification group id table.
        /// </summary>
        private static readonly List<List<int>> UStatusNotificationGroupTable = new List<List<int>>
        {
            new List<int>
            {
                // This first list is group 0. Each following list is the next group number, so
                // inserting or reordering lists renumbers every later group.
                10001, 40000, 9900000,
            },
            new List<int>
            {
                12201, 15022, 40021, 60021, 60022, 60120, 70014, 70054, 9900012,
            },
            new List<int>
            {
                40022, 60025, 70004, 9900011,
            },
            new List<int>
            {
                10006, 62121, 70055, 9900009,
            },
            new List<int>
            {
                40038, 60163, 9900004,
            },
            new List<int>
            {
                62100, 62102, 62103, 62117, 62120, 62122, 62123, 62124, 62125, 70050,
            },
            new List<int>
            {
                60005, 60100, 60102, 60127, 60156, 60160, 60161, 60162, 70500,
            },
            new List<int>
            {
                60101, 62000, 62001, 62002, 62101, 62104, 62105, 62107, 62109, 62110, 62111, 62112, 62115, 62116, 70060,
            },
            new List<int>
            {
                40064,
            },
            new List<int>
            {
                62003, 62108, 62119,
            },
            new List<int>
            {
                30016, 60000,
            },
            new List<int>
            {
                60006, 60007, 60020, 60023, 60024, 60129, 60130, 60131, 60132, 60133, 60134, 60135, 60136, 60137, 60138, 60142, 60148, 60175, 60176, 60177, 60178, 70005, 70006, 70007,
            },
            new List<int>
            {
                15001, 15011, 15021, 60114, 60115, 60116, 60157, 60158, 62114,
            },
            new List<int>
            {
                40010, 40020, 40026, 60009, 60026, 60029, 60103, 60104, 60106, 60112, 60113, 60121, 60122, 60124, 60125, 60126, 60149, 60171, 60172, 60173, 60174, 60179, 70053, 70057, 70058, 70059,
            },
            new List<int>
            {
                30035, 30110, 40057, 40058, 50000, 50076, 60004, 60008, 60030, 60150, 60159, 70003, 70056, 70100, 70400, 70501, 70502, 70503, 70504,
            },
            new List<int>
            {
                30017, 30018, 30027, 40024, 40099, 50007, 60027, 60028, 60128, 60140, 60144, 60146, 60147, 60151, 60152, 60153, 60154, 60155, 60168, 60169, 60170, 70001, 70002, 70051, 70052, 70420, 70900, 9900001,
            },
        };

        /// <summary>
        /// Notification group id range table.
        /// </summary>
        private static readonly Dictionary<List<int>, int> UStatusRangeNotificationGroupTable = new Dictionary<List<int>, int>
        {
            {
                new List<int>
                {
                    // Each key holds an inclusive lower and upper bound, and the value is the
                    // group. The lists serve only as pairs and are never looked up as keys.
                    64000,
                    64256,
                },
                1
            },
            {
                new List<int>
                {
                    42000,
                    42999,
                },
                2
            },
            {
                new List<int>
                {
                    65000,
                    65256,
                },
                2
            },
            {
                new List<int>
                {
                    41000,
                    41999,
                },
                11
            },
            {
                new List<int>
                {
                    50001,
                    50006,
                },
                14
            },
            {
                new List<int>
                {
                    // Code 50007 falls between these two ranges, but the exact table assigns it
                    // group 15. Code 50003 matches no exact list and lands here in group 14.
                    50008,
                    59999,
                },
                14
            },
        };

        /// <summary>
        /// Gets notification group id.
        /// </summary>
        /// <param name="uStatus">uStatus</param>
        /// <returns>Notification group id.</returns>
        public static int GetNtfGroupId(string uStatus)
        {
            // Text that does not parse as an integer skips both tables and ends up at -2.
            if (int.TryParse(uStatus, out int status))
            {
                // The group is the position of the first list containing the code. For example,
                // "60021" is in the second list and yields 1.
                foreach (var t in UStatusNotificationGroupTable.Select((v, i) => new { v, i }))
                {
                    if (t.v.Contains(status))
                    {
                        return t.i;
                    }
                }

                // Ranges are checked only after no exact list matched. They do not overlap, so the
                // dictionary's enumeration order does not affect the result. For example, "42500"
                // yields 2.
                foreach (var range in UStatusRangeNotificationGroupTable)
                {
                    if (status >= range.Key[0] && status <= range.Key[1])
                    {
                        return range.Value;
                    }
                }
            }

            // -2 signals an unknown code. Every real group is zero or more.
            return -2;
        }
    }
}

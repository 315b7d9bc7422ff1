using System.Collections.Generic;
using System.Linq;

namespace SettingCommand
{
    /// <summary>
    /// IsEmpty as ManageCertificate calls it on a line of text and on a list of addresses.
    /// </summary>
    internal static class EnumerableExtensions
    {
        internal static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();
    }
}

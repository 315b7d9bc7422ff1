using System;
using System.Collections.Generic;

namespace Umbrella.Common.Util
{
    public static class EnumerableExtensions
    {
        /// <summary>Runs the action on each item in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>True when the sequence holds no item.</summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source) => !System.Linq.Enumerable.Any(source);

        /// <summary>Passes each item through, running the action on it as it is enumerated (lazy).</summary>
        public static IEnumerable<T> Do<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
                yield return item;
            }
        }
    }
}

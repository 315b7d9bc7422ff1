/*
 * Extension methods that copy a sequence into a new list and add one item at its front or its end;
 * the source sequence is read fully and not changed.
 */
using System.Collections.Generic;
using System.Linq;

namespace MassDeploymentTool.Models.LanguageTest
{
    internal static class EnumerableHelper
    {
        public static IEnumerable<T> Prepend<T>(this IEnumerable<T> self, T data)
        {
            var result = self.ToList();
            result.Insert(0, data);
            return result;
        }

        public static IEnumerable<T> Append<T>(this IEnumerable<T> self, T data)
        {
            var result = self.ToList();
            result.Add(data);
            return result;
        }
    }
}

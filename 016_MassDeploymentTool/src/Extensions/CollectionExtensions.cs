using System;
using System.Collections.Generic;
using System.Linq;

namespace MassDeploymentTool.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Removes every item that meets the condition, one by one, so an observable collection
        /// tells of each removal.
        /// </summary>
        public static void RemoveAll<T>(this IList<T> list, Func<T, bool> condition)
        {
            foreach (var item in list.Where(condition).ToList())
            {
                list.Remove(item);
            }
        }
    }
}

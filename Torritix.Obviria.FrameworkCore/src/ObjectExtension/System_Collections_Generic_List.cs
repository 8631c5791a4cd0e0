using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Collections_Generic_List
    {
        /// <summary>
        /// Removes the items that match and returns them, in their order.
        /// </summary>
        public static List<T> MoveAll<T>(this List<T> list, Predicate<T> match)
        {
            var moved = list.FindAll(match);
            list.RemoveAll(match);
            return moved;
        }

        /// <summary>
        /// The items' texts joined with the separator.
        /// </summary>
        public static string ToListString<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items.Select(item => item?.ToString()));
        }
    }
}

/*
 * Adds the items one at a time through the collection's own Add, in enumeration order.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}

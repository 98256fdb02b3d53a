/*
 * Fluent wrappers over List.Add and List.AddRange that return the same list, so calls can be
 * chained. The list is changed in place.
 */
using System.Collections.Generic;

namespace FensaRix.Infrastructure.Services.Extensions
{
    public static class ListExtensions
    {
        public static List<T> AddItems<T>(this List<T> list, IEnumerable<T> collection)
        {
            list.AddRange(collection);

            return list;
        }

        public static List<T> AddItems<T>(this List<T> list, T item)
        {
            list.Add(item);

            return list;
        }
    }
}

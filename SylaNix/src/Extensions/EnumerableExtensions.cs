/*
 * Finds the zero-based position of the first element in a sequence that equals a value, returning
 * -1 when none matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace SylaNix.Extensions
{
    public static class EnumerableExtensions
    {
        public static int IndexOf<T>(this IEnumerable<T> obj, T value)
        {
            return IndexOf(obj, value, null);
        }

        public static int IndexOf<T>(this IEnumerable<T> obj, T value, IEqualityComparer<T> comparer)
        {
            comparer = comparer ?? EqualityComparer<T>.Default;
            // Pairs each element with its index and stops at the first match; in [a, b, b],
            // searching for b returns 1.
            var found = obj.Select((a, i) => new { a, i }).FirstOrDefault(x => comparer.Equals(x.a, value));
            return found?.i ?? -1;
        }
    }
}

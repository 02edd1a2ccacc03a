// Stand-in for the host program's collection helpers, written from the calls in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tekla.BIM.Collections
{
    /// <summary>Equality comparers made from a comparison; all items share one hash code, so only the comparison decides.</summary>
    public static partial class CustomEqualityComparer<T>
    {
        public static IEqualityComparer<T> Get(Func<T, T, bool> equals) => new Comparer(equals);

        private sealed class Comparer : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> equals;

            internal Comparer(Func<T, T, bool> equals) { this.equals = equals; }

            public bool Equals(T x, T y) => equals(x, y);

            public int GetHashCode(T obj) => 0;
        }
    }

    public static partial class Enumerator
    {
        /// <summary>The items that the enumerator gives, converted.</summary>
        public static List<TResult> Select<TSource, TResult>(IEnumerator enumerator, Func<TSource, TResult> selector)
        {
            var result = new List<TResult>();
            while (enumerator.MoveNext())
            {
                result.Add(selector((TSource)enumerator.Current));
            }
            return result;
        }
    }

    public static partial class Collection
    {
        public static void AddRange<T>(ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }

    public static partial class ListExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        public static void Swap<T>(this IList<T> list, int first, int second)
        {
            var item = list[first];
            list[first] = list[second];
            list[second] = item;
        }
    }
}

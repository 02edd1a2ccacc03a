// Stand-in for the host program's toolkit helpers (raising events, collections, enums), written from the calls in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tekla.BIM
{
    /// <summary>Raises a delegate when anyone is subscribed to it.</summary>
    public static partial class DelegateExtensions
    {
        public static void Raise(this Action handler) => handler?.Invoke();

        public static void Raise<T>(this Action<T> handler, T arg) => handler?.Invoke(arg);

        public static void Raise<T1, T2>(this Action<T1, T2> handler, T1 arg1, T2 arg2) => handler?.Invoke(arg1, arg2);

        public static void Raise<T1, T2, T3>(this Action<T1, T2, T3> handler, T1 arg1, T2 arg2, T3 arg3) => handler?.Invoke(arg1, arg2, arg3);

        /// <summary>The subscriber's answer, or the default when no one is subscribed.</summary>
        public static TResult Raise<T, TResult>(this Func<T, TResult> handler, T arg) => handler != null ? handler(arg) : default;

        /// <summary>False when no one is subscribed; else the subscriber's answer comes out in <paramref name="result"/>.</summary>
        public static bool TryRaise<T1, T2, TResult>(this Func<T1, T2, TResult> handler, T1 arg1, T2 arg2, out TResult result)
        {
            result = handler != null ? handler(arg1, arg2) : default;
            return handler != null;
        }
    }

    public static partial class EnumExtensions
    {
        /// <summary>The single-bit flags that are set in the value.</summary>
        public static IEnumerable<Enum> GetFlags(this Enum value) =>
            Enum.GetValues(value.GetType()).Cast<Enum>().Where(flag => IsSingleBit(Convert.ToInt64(flag)) && value.HasFlag(flag));

        private static bool IsSingleBit(long bits) => bits != 0 && (bits & (bits - 1)) == 0;
    }
}

namespace Tekla.BIM.Toolkit
{
    public static partial class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items.ToList())
            {
                action(item);
            }
        }

        public static T[] AsArray<T>(this T item) => new[] { item };
    }
}

namespace Tekla.BIM.Collections
{
    /// <summary>A list of key-value pairs that may repeat keys and keeps their order.</summary>
    public partial class PairList<TKey, TValue> : List<KeyValuePair<TKey, TValue>>
    {
        public void Add(TKey key, TValue value) => Add(new KeyValuePair<TKey, TValue>(key, value));
    }

    public static partial class CollectionExtensions
    {
        /// <summary>Adds the item unless the collection holds an equal one; true when added.</summary>
        public static bool AddIfNew<T>(this ICollection<T> items, T item)
        {
            if (items.Contains(item))
            {
                return false;
            }
            items.Add(item);
            return true;
        }

        /// <summary>Removes the node when it belongs to the list; true when removed.</summary>
        public static bool TryRemove<T>(this LinkedList<T> list, LinkedListNode<T> node)
        {
            if (node == null || node.List != list)
            {
                return false;
            }
            list.Remove(node);
            return true;
        }

        public static void RemoveRange(this IList list, IEnumerable items)
        {
            foreach (var item in items.Cast<object>().ToList())
            {
                list.Remove(item);
            }
        }

        /// <summary>Whether an item matches, and the first one that does.</summary>
        public static bool Any<T>(this IEnumerable<T> items, Func<T, bool> predicate, out T found)
        {
            foreach (var item in items)
            {
                if (predicate(item))
                {
                    found = item;
                    return true;
                }
            }
            found = default;
            return false;
        }
    }
}

namespace Tekla.BIM.Utilities
{
    public static partial class FlagsExtensions
    {
        /// <summary>The value with the given flags flipped.</summary>
        public static T Toggle<T>(this T value, T flags) where T : struct, Enum =>
            (T)Enum.ToObject(typeof(T), Convert.ToInt64(value) ^ Convert.ToInt64(flags));
    }
}

namespace Tekla.BIM.Extensions
{
    /// <summary>Not part of the host's API: only makes the namespace exist for SetSegmentTolerationBehaviorTool.cs, which imports it but calls no member of it.</summary>
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for the host program's toolkit helpers (raising events, enum flags), written from the calls in src/.
using System;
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
    }

    public static partial class EnumExtensions
    {
        /// <summary>The single-bit flags that are set in the value.</summary>
        public static IEnumerable<Enum> GetFlags(this Enum value) =>
            Enum.GetValues(value.GetType()).Cast<Enum>().Where(flag => IsSingleBit(Convert.ToInt64(flag)) && value.HasFlag(flag));

        private static bool IsSingleBit(long bits) => bits != 0 && (bits & (bits - 1)) == 0;
    }
}

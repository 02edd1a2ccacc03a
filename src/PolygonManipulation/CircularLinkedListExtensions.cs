using System.Collections.Generic;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.PolygonManipulation
{
    /// <summary>
    /// <see cref="LinkedList{T}"/> extensions for making the list behave circularly.
    /// </summary>
    internal static class CircularLinkedListExtensions
    {
        /// <summary>
        /// Behaves just like <see cref="LinkedListNode{T}.Next"/> except that if <paramref name="current"/> is the last
        /// element of the list, return the first one instead of 'null'.
        /// </summary>
        /// <typeparam name="T">The type of the stored value.</typeparam>
        /// <param name="current">The <see cref="LinkedListNode{T}"/> to get the next node of.</param>
        /// <returns>The next element in the list, of the first element if <paramref name="current"/> is the last.</returns>
        public static LinkedListNode<T> Next<T>(this LinkedListNode<T> current)
        {
            // Wraps from the last node back to the first. A node that is not in any list has a
            // null List and throws here.
            return current.Next ?? current.List.First;
        }

        /// <summary>
        /// Behaves just like <see cref="LinkedListNode{T}.Previous"/> except that if <paramref name="current"/> is the
        /// first element of the list, return the last one instead of 'null'.
        /// </summary>
        /// <typeparam name="T">The type of the stored value.</typeparam>
        /// <param name="current">The <see cref="LinkedListNode{T}"/> to get the preceding node of.</param>
        /// <returns>The previous element in the list, of the last element if <paramref name="current"/> is the first.</returns>
        public static LinkedListNode<T> Previous<T>(this LinkedListNode<T> current)
        {
            // Wraps from the first node back to the last; the same list requirement applies.
            return current.Previous ?? current.List.Last;
        }
    }
}

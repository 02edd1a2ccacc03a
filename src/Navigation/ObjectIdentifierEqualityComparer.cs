using System.Collections;
using Tekla.Structures.Model;

namespace QuavoVan.Common.Navigation
{
    /// <summary>
    /// Compares model objects by their identifier, so that an object read again from the model counts as the
    /// same object; anything else is compared by its own equality.
    /// </summary>
    public sealed class ObjectIdentifierEqualityComparer : IEqualityComparer
    {
        /// <summary>
        /// The shared instance; the comparer holds no state.
        /// </summary>
        public static readonly ObjectIdentifierEqualityComparer Instance = new ObjectIdentifierEqualityComparer();

        private ObjectIdentifierEqualityComparer()
        {
        }

        /// <inheritdoc/>
        public new bool Equals(object x, object y)
        {
            if (x is ModelObject first && y is ModelObject second)
            {
                return Equals(first.Identifier, second.Identifier);
            }

            return object.Equals(x, y);
        }

        /// <inheritdoc/>
        public int GetHashCode(object obj)
        {
            return obj is ModelObject modelObject ? modelObject.Identifier?.GetHashCode() ?? 0 : obj?.GetHashCode() ?? 0;
        }
    }
}

using System;

namespace QuavoVan.Common.PolygonManipulation
{
    /// <summary>
    /// General objects for resolving data.
    /// </summary>
    /// <typeparam name="TData">The type of data to resolve.</typeparam>
    public abstract class DataResolver<TData>
    {
        /// <summary>
        /// Gets the resolved data.
        /// </summary>
        public abstract TData Data { get; }

        /// <summary>
        /// Gets a <see cref="DataResolver{TData}"/> referring to <paramref name="instance"/> used when editing stored data.
        /// </summary>
        /// <param name="instance">The storage referred to.</param>
        /// <returns>A <see cref="DataResolver{TData}"/> instance referring to <paramref name="instance"/>.</returns>
        public static DataResolver<TData> GetStorage(TData instance)
        {
            // Returns the same instance every time Data is read.
            return new StorageDataResolver<TData>(instance);
        }

        /// <summary>
        /// Gets <see cref="DataResolver{TData}"/> for dynamically resolving data using a function.
        /// </summary>
        /// <param name="resolver">The function deciding which <typeparamref name="TData"/> to resolve.</param>
        /// <returns>A <see cref="DataResolver{TData}"/> instance referring to <paramref name="resolver"/>.</returns>
        public static DataResolver<TData> GetDynamic(Func<TData> resolver)
        {
            // Calls the function on every read of Data, so the result can change between reads.
            return new FunctionalDataResolver<TData>(resolver);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataResolver{TData}"/> class.
        /// </summary>
        protected DataResolver()
        {
        }

        /// <summary>
        /// Represents a <see cref="DataResolver{TData}"/> implementation wrapping another object.
        /// </summary>
        /// <typeparam name="TStoredData">The type of the <typeparamref name="TData"/>.</typeparam>
        private class StorageDataResolver<TStoredData> : DataResolver<TStoredData>
        {
            private readonly TStoredData data;

            /// <summary>
            /// Initializes a new instance of the <see cref="StorageDataResolver{TStoredData}"/>.
            /// </summary>
            /// <param name="instance">The data stored to wrap.</param>
            public StorageDataResolver(TStoredData instance)
            {
                // The reference is kept as given; for a reference type, changes to the object show
                // through Data.
                data = instance;
            }

            /// <summary>
            /// Gets the resolved data.
            /// </summary>
            public sealed override TStoredData Data => data;
        }

        /// <summary>
        /// Represents an implementation of a <see cref="DataResolver{TData}"/> using a function to resolve the data.
        /// </summary>
        /// <typeparam name="TResolvedData">The type of the <typeparamref name="TData"/>.</typeparam>
        private class FunctionalDataResolver<TResolvedData> : DataResolver<TResolvedData>
        {
            private readonly Func<TResolvedData> resolver;

            /// <summary>
            /// Initializes a new instance of the <see cref="FunctionalDataResolver{TResolvedData}"/> class.
            /// </summary>
            /// <param name="resolverFunction">The <see cref="Func{TResult}"/> used to resolve data.</param>
            public FunctionalDataResolver(Func<TResolvedData> resolverFunction)
            {
                // The function is not called here; a null function fails only when Data is first
                // read.
                resolver = resolverFunction;
            }

            /// <summary>
            /// Gets the resolved data.
            /// </summary>
            public sealed override TResolvedData Data => resolver.Invoke();
        }
    }
}

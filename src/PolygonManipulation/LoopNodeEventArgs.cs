/*
 * Cancelable event data listing loop vertices; the list is wrapped, not copied, so later changes
 * to it show through Vertices.
 */
namespace QuavoVan.Common.PolygonManipulation
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    public sealed class LoopNodeEventArgs : CancelEventArgs
    {
        public LoopNodeEventArgs(IList<LoopVertex> vertices)
        {
            this.Vertices = new ReadOnlyCollection<LoopVertex>(vertices);
        }

        public ReadOnlyCollection<LoopVertex> Vertices { get; private set; }
    }
}

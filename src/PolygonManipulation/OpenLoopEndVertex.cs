using System.Collections.ObjectModel;

namespace QuavoVan.Common.PolygonManipulation
{
    /// <summary>
    /// Represents an end-vertex of an OpenLoop.
    /// </summary>
    public sealed class OpenLoopEndVertex : LoopVertex
    {
        public OpenLoopEndVertex(LoopVertex loopVertex) : 
            base(loopVertex)
        {
        }

        /// <summary>
        /// Gets the index of the node.
        /// </summary>
        public override int Index
        {
            get
            {
                // The index is found by the shared list link, so a vertex at the same location as
                // another is not taken for it; -1 means no vertex matched.
                ReadOnlyCollection<LoopVertex> vertices = this.Polygon.Vertices;
                for (int i = 0; i < vertices.Count; i++)
                {
                    if (vertices[i].Link == this.Link)
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// Gets the next node on the loop.
        /// </summary>
        public override LoopNode Next
        {
            get
            {
                // At an open end the neighbor on one side is not a segment, and null is returned
                // so callers see the end of the loop.
                LoopNode next = base.Next;
                if (!(next is LoopSegment))
                {
                    return null;
                }
                return next;
            }
        }

        /// <summary>
        /// Gets the previous node of the loop.
        /// </summary>
        public override LoopNode Previous
        {
            get
            {
                LoopNode prevNode = base.Previous;
                if (!(prevNode is LoopSegment))
                {
                    return null;
                }
                return prevNode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the node is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public override bool Visible => this.Configuration.EnabledHandleTypes.HasFlag(LoopNodeTypes.EndPoint);
    }
}

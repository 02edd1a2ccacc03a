/*
 * Neighbor lookups on the alternating vertex and segment list, and a helper that moves a segment
 * and adjusts the vertices beyond it.
 */
namespace QuavoVan.Common.PolygonManipulation
{
    using System;
    using Tekla.BIM.Geometry;
    using Tekla.Common.Geometry;

    public static class LoopNodeExtensions
    {
        public static LoopVertex NextVertex(this LoopNode node)
        {
            return node.Next<LoopVertex>();
        }

        public static LoopSegment NextSegment(this LoopNode node)
        {
            return node.Next<LoopSegment>();
        }

        public static LoopVertex PreviousVertex(this LoopNode node)
        {
            return node.Previous<LoopVertex>();
        }

        public static LoopSegment PreviousSegment(this LoopNode node)
        {
            return node.Previous<LoopSegment>();
        }

        /// <summary>
        /// Returns early for an uninitialized segment. Otherwise the segment is set, then each side
        /// is handled in turn: take the adjacent vertex and the segment beyond it, and measure the
        /// vertex's offset from its original location.
        /// </summary>
        public static void UpdateSegmentVertices(this LoopSegment loopSegment, Segment3 drivingSegment)
        {
            if (!loopSegment.Initialized)
            {
                return;
            }

            loopSegment.Segment = drivingSegment;
            foreach (Func<LoopNode, LoopNode> neighbor in new Func<LoopNode, LoopNode>[] { node => node.Previous, node => node.Next })
            {
                var loopVertex = (LoopVertex)neighbor(loopSegment);
                var neighborSegment = (LoopSegment)neighbor(loopVertex);
                Vector3 offset = loopVertex.Location - loopVertex.OriginalLocation;
                if (offset.TryGetNormalized(out var dir))
                {
                    // A nonzero offset perpendicular to the neighbor segment's original direction,
                    // within 0.01, moves that segment's far vertex by the same offset; dragging a
                    // rectangle's top edge 100 along x shifts both bottom corners 100 along x as
                    // well, while a move along y leaves them.
                    if (neighborSegment != null && neighborSegment.OriginalSegment.PerpendicularTo(dir, new GeometryTolerance(0.01, 0.01)))
                    {
                        LoopVertex vertex = (LoopVertex)neighbor(neighborSegment);
                        vertex.Location = vertex.OriginalLocation + offset;
                    }
                }
                else if (neighborSegment != null)
                {
                    // With no offset, the neighbor segment is restored to its original; at the end
                    // of an open loop the vertex itself is reset.
                    neighborSegment.Segment = neighborSegment.OriginalSegment;
                }
                else
                {
                    loopVertex.Location = loopVertex.OriginalLocation;
                }
            }
        }

        private static TNode Next<TNode>(this LoopNode node) where TNode : LoopNode
        {
            var neighborNode = node.Next;

            // Steps one node, or two when the first is of the other type; in the alternating list
            // NextVertex from a vertex thus returns the vertex after its segment, and null at the
            // list's end.
            return neighborNode == null || neighborNode is TNode ? neighborNode as TNode : neighborNode.Next as TNode;
        }

        private static TNode Previous<TNode>(this LoopNode node) where TNode : LoopNode
        {
            var neighborNode = node.Previous;

            return neighborNode == null || neighborNode is TNode ? neighborNode as TNode : neighborNode.Previous as TNode;
        }
    }
}

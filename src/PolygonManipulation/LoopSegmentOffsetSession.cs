/*
 * Offsets the selected segments of a polygon sideways within the polygon plane and moves the
 * vertices so that neighbouring segments still meet. Move projects the pointer onto the dragged
 * segment's original line and takes the signed distance along that segment's positive offset
 * direction. Each vertex is then recomputed from the offset lines of its two neighbouring
 * segments. Vertices with no selected neighbour are left where they are.
 */
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.Geometry;
using Tekla.BIM.Toolkit;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.PolygonManipulation
{
    public sealed class LoopSegmentOffsetSession : LoopNodeDragSession<LoopSegment>
    {
        public LoopSegmentOffsetSession(ITranslationHandle draggedHandle)
            : base(draggedHandle)
        {
        }

        protected override void Move(Vector3 newLocation)
        {
            var offsetDirection = GetPositiveOffsetDirection(Node);
            var closestPoint = this.Node.OriginalSegment.AsLine3().ClosestPointTo(newLocation);
            var differenceVector = newLocation - closestPoint;
            // For example, with offset direction (0,1,0), closest point (3,0,0) and pointer
            // (3,2,0), the difference is (0,2,0) and the offset is 2; a pointer on the other side
            // gives a negative offset.
            var offset = offsetDirection.Dot(differenceVector);
            Node.Polygon.Vertices.ForEach(vertex => Offset(vertex, offset));
        }

        private static Line3 GetOffsettedLine(LoopSegment segmentNode, double offset)
        {
            // Unselected segments keep their original line, so a vertex between a selected and an
            // unselected segment slides along the unselected one.
            return segmentNode.Selected ? segmentNode.OriginalSegment.Translate(GetPositiveOffsetDirection(segmentNode), offset).AsLine3() : segmentNode.OriginalSegment.AsLine3();
        }

        private static UnitVector3 GetPositiveOffsetDirection(LoopSegment loopSegment)
        {
            UnitVector3 offsetDirection;

            var polygonNormal = loopSegment.Polygon.Plane.Normal;
            // The in-plane normal is the plane normal crossed with the segment direction; when
            // that cross product cannot be formed, the direction's local X axis is used instead.
            return !polygonNormal.TryGetUnitCross(loopSegment.OriginalSegment.Direction, out offsetDirection) ? loopSegment.OriginalSegment.Direction.GetLocalX() : offsetDirection;
        }

        private static void Offset(LoopVertex vertex, double offset)
        {
            var precedingSegment = vertex.PreviousSegment();
            var succeedingSegment = vertex.NextSegment();

            if (precedingSegment?.Selected != true && succeedingSegment?.Selected != true)
            {
                return;
            }

            // At an open end with no segment on one side, that side is replaced by a line through
            // the vertex's original location along the other segment's offset direction.
            var precedingLine = precedingSegment != null ? GetOffsettedLine(precedingSegment, offset) : new Line3(vertex.OriginalLocation, GetPositiveOffsetDirection(succeedingSegment));
            var succeedingLine = succeedingSegment != null ? GetOffsettedLine(succeedingSegment, offset) : new Line3(vertex.OriginalLocation, GetPositiveOffsetDirection(precedingSegment));
            // Parallel neighbour lines, for example two collinear segments, have no single meeting
            // point, so the vertex is shifted by the offset instead.
            if (precedingLine.ParallelTo(succeedingLine))
            {
                var direction = precedingSegment != null ? GetPositiveOffsetDirection(precedingSegment) : GetPositiveOffsetDirection(succeedingSegment);
                vertex.Location = vertex.OriginalLocation + offset * direction;
                return;
            }

            // For two non-parallel lines in the same plane, the closest point is their
            // intersection, so both offset segments meet at the vertex.
            vertex.Location = precedingLine.ClosestPointTo(succeedingLine);
        }
    }
}

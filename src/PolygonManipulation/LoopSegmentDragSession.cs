/*
 * Moves every selected segment of the polygon by the displacement of the dragged segment. The
 * translation is measured from the dragged node's original origin and applied to each segment's
 * original geometry, so repeated drag updates replace the previous result instead of adding to it.
 */
using System.Linq;

using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.Geometry;
using Tekla.BIM.Toolkit;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.PolygonManipulation
{
    public class LoopSegmentDragSession : LoopNodeDragSession<LoopSegment>
    {
        public LoopSegmentDragSession(ITranslationHandle draggedHandle)
            : base(draggedHandle)
        {
        }

        protected override void Move(Vector3 newLocation)
        {
            // For example, original origin (0,0,0) and pointer (2,1,0) give a translation of
            // (2,1,0) for every selected segment.
            var translation = newLocation - this.Node.OriginalSegment.Origin;
            Node.Polygon.Segments.Where(segment => segment.Selected).ForEach(segment => Move(segment, translation));
        }

        private static void Move(LoopSegment segmentNode, Vector3 translation)
        {
           segmentNode.Segment = segmentNode.OriginalSegment.Translate(translation);
        }
    }
}

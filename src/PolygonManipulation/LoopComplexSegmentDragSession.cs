using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.Geometry;
using Tekla.BIM.Toolkit;
using Tekla.Common.Geometry;
using QuavoVan.Common.PolygonManipulation;

namespace QuavoVan.Common.PolygonManipulation
{
	public class LoopComplexSegmentDragSession : LoopNodeDragSession<LoopComplexSegment>
	{
		public LoopComplexSegmentDragSession(ITranslationHandle draggedHandle)
			: base(draggedHandle)
		{
			// The geometry marks the drag start: where the handle is when the drag starts.
			Node.ComplexGeometry.Location = draggedHandle.Location;
		}

		protected override void Move(Vector3 newLocation)
		{
			// Translation is relative to the drag start, so each step moves by the whole
			// translation since the drag started.
			Vector3 translation = newLocation - Node.ComplexGeometry.Location;

			// Segments are rebuilt from OriginalSegment rather than the current one, so the
			// translation is not applied twice.
			Node.Polygon.Segments.ForEach(segment => Move(segment, translation));
		}

		private static void Move(LoopSegment segmentNode, Vector3 translation)
		{
			segmentNode.Segment = segmentNode.OriginalSegment.Translate(translation);
		}
	}
}

/*
 * Moves all selected vertices by the dragged vertex's displacement from its original location. For
 * example, original (1,1,0) and pointer (4,1,0) add (3,0,0) to each selected vertex's original
 * location, so repeated updates do not add up.
 */
using System.Linq;

using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.Toolkit;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.PolygonManipulation
{
    public sealed class LoopVertexDragSession : LoopNodeDragSession<LoopVertex>
    {
        public LoopVertexDragSession(ITranslationHandle draggedHandle)
            : base(draggedHandle)
        {
        }

        protected override void Move(Vector3 newLocation)
        {
            var translationVector = newLocation - this.Node.Point.OriginalLocation;
            Node.Polygon.Vertices.Where(vertex => vertex.Selected).ForEach(
                vertex => vertex.Location = vertex.OriginalLocation + translationVector);
        }
    }
}

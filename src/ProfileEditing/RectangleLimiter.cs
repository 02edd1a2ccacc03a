/*
 * Keeps a dragged rectangle vertex from reaching or crossing the vertex diagonally opposite it.
 * The vertex list is read as four corners in order around the rectangle, and vertexTag picks the
 * dragged one. IsInBounds measures the proposed position along the two edges leaving the opposite
 * corner and keeps each distance at 1.0 or more.
 */
using System.Collections.Generic;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.ProfileEditing
{
    public class RectangleLimiter : TolerationLimiter
    {
        private readonly List<Vector3> vertices;
        private readonly int vertexTag;

        public RectangleLimiter(List<Vector3> vertices, int vertexTag)
        {
            this.vertices = vertices;
            this.vertexTag = vertexTag;
        }

        public override bool IsInBounds(Vector3 originalPosition, Vector3 lastLegalToleratedPosition, Vector3 toleratedPosition, out Vector3 limitedPosition)
        {
            // Example: vertexTag 0 gives opposite 2, next 3 and previous 1; vertexTag 3 gives
            // opposite 1, next 2 and previous 0.
            var oppositeVertexIndex = (vertexTag + 2) % 4;
            var nextVertexIndex = oppositeVertexIndex == 3 ? 0 : oppositeVertexIndex + 1;
            var previousVertexIndex = oppositeVertexIndex == 0 ? 3 : oppositeVertexIndex - 1;

            var oppositeToNext = (vertices[nextVertexIndex] - vertices[oppositeVertexIndex]).GetNormalized();
            var oppositeToPrevious = (vertices[previousVertexIndex] - vertices[oppositeVertexIndex]).GetNormalized();

            var oppositeToToleratedPoint = toleratedPosition - vertices[oppositeVertexIndex];
            var distanceAlongNext = oppositeToToleratedPoint.Dot(oppositeToNext);
            var distanceAlongPrevious = oppositeToToleratedPoint.Dot(oppositeToPrevious);

            // When either distance is under 1.0, the position is rebuilt from the opposite corner
            // along the two edge directions only, using the clamped distances, and false reports
            // the limiting; for example, distances -4 and 30 become 1 and 30.
            if (distanceAlongNext < 1.0 || distanceAlongPrevious < 1.0)
            {
                distanceAlongNext = System.Math.Max(distanceAlongNext, 1.0);
                distanceAlongPrevious = System.Math.Max(distanceAlongPrevious, 1.0);

                limitedPosition = vertices[oppositeVertexIndex] + (oppositeToNext * distanceAlongNext) +
                                  (oppositeToPrevious * distanceAlongPrevious);

                return false;
            }

            limitedPosition = toleratedPosition;
            
            return true;
        }
    }
}

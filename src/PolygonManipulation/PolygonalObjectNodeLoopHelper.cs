using System.Collections;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.PolygonManipulation
{
    /// <summary>
    /// A helper for polygonal objects
    /// </summary>
    internal static class PolygonalObjectNodeLoopHelper
    {
        /// <summary>
        /// Commits the vertex points to array lists.
        /// </summary>
        /// <param name="nodeCollection">The node collection.</param>
        /// <param name="vertices">The vertices.</param>
        public static bool CommitVertexPointsTo(this LoopNodeCollection nodeCollection, IList vertices)
        {
            // Index follows loopVertices position and must match vertices after the removals and
            // insertions above have aligned both lists.
            int index = 0;

            // Duplicate removal runs first so the vertex list used below reflects the deduplicated
            // loop.
            var updated = nodeCollection
                .RemoveDuplicateVertices();

            var loopVertices = nodeCollection.Vertices;

            updated = loopVertices
                .RemoveNonExistingVerticesFrom(vertices) || updated;

            updated = loopVertices
                .InsertNewVerticesTo(vertices) || updated;

            foreach (var point in loopVertices.Select(vertex => vertex.Point))
            {
                // Modified is read before Commit, which may clear it.
                updated = point.Modified || updated;
                if (point.Modified)
                {
                    var dest = vertices[index] as Point;
                    if (dest != null)
                    {
                        dest.CopyCoordinates(point.CurrentLocation);
                        if (dest is ContourPoint && point.Point is ContourPoint)
                        {
                            ((ContourPoint)dest).Chamfer = ((ContourPoint)point.Point).Chamfer;
                        }
                    }
                }

                point.Commit();
                index++;
            }

            return updated;
        }

        /// <summary>
        /// Updates the ArrayList having POINTS from the node collection
        /// </summary>
        /// <param name="loopVertices">Vertices objects in PointNodeCollection</param>
        /// <param name="vertices">ArrayList to be updated</param>
        private static bool InsertNewVerticesTo(this System.Collections.Generic.IEnumerable<LoopVertex> loopVertices, IList vertices)
        {
            var index = 0;
            var updated = false;
            foreach (var vertex in loopVertices)
            {
                index++;
                if (vertex.Point.IsNew)
                {
                    // The insertion is made at the vertex's position in the loop, so earlier
                    // inserts shift later ones into place; for example, new vertices at loop
                    // positions 1 and 3 go to list indices 1 and 3.
                    vertices.Insert(index - 1, vertex.Point.Point);
                    updated = true;
                }
            }

            return updated;
        }

        private static bool RemoveDuplicateVertices(this LoopNodeCollection nodeCollection)
        {
            var verticesToRemove = nodeCollection.Vertices
                .Select(currentVertex => new { currentVertex, nextVertex = currentVertex.NextVertex() })
                .Where(pair => pair.nextVertex != null && pair.currentVertex.Next is LoopSegment && pair.currentVertex.Location.Equivalent(pair.nextVertex.Location))
                .Select(pair => pair.currentVertex)
                .ToList();

            verticesToRemove.ForEach(vertex => nodeCollection.Remove(vertex, true));

            return verticesToRemove.Count > 0;
        }

        /// <summary>
        /// Removes the non existing vertice from the array list according to the PointNodeCollection.
        /// </summary>
        /// <param name="loopVertices">All available vertices</param>
        /// <param name="vertices">Vertices to be synchronized</param>
        private static bool RemoveNonExistingVerticesFrom(this System.Collections.Generic.IEnumerable<LoopVertex> loopVertices, IList vertices)
        {
            var index = 0;
            var updated = false;
            var existingPoints = loopVertices.Select(vertex => vertex.Point).ToList();
            // New vertices are skipped: list entries are kept only when they match an existing
            // vertex's original location in order, and everything in between is removed.
            foreach (var vertexPoint in existingPoints.Where(point => !point.IsNew))
            {
                while (index < vertices.Count && !vertexPoint.OriginalLocation.Equivalent(((Point)vertices[index]).ToVector3()))
                {
                    vertices.RemoveAt(index);
                    updated = true;
                }

                index++;
            }

            // Trailing entries beyond the matched vertices are cut, new vertices not counted; for
            // example, 5 list entries and 4 existing vertices leaves 4.
            while (index < vertices.Count)
            {
                vertices.RemoveAt(index);
                updated = true;
            }

            return updated;
        }
    }
}

/*
 * Draws and inspects the boundaries of faceted meshes, treating each face's outer loop and each of
 * its holes as a separate closed polyline. DrawPreview sends these loops to a graphics context and
 * gives loops that fail IsPolylineValid the selected curve style. When enough points are picked,
 * it draws loops segment by segment instead and highlights one edge that contains the first picked
 * point. GetEdges gathers the same loops as segments, and GetUniqueEdges then drops edges whose
 * reversed copy is also in the list.
 */
namespace QuavoVan.Common.Polymesh
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tekla.BIM.DirectManipulation.Services.Graphics;
    using Tekla.BIM.Geometry;
    using Tekla.Common.Geometry;
    using Tekla.Structures.Geometry3d;
    using Tekla.Structures.Model;

    /// <summary>
    /// Provides functionality for <see cref="FacetedBrep"/> graphics.
    /// </summary>
    public static class PolymeshGraphics
    {
        /// <summary>
        /// Draws the specified polymeshes for the graphics context.
        /// </summary>
        /// <param name="graphics">The graphics context.</param>
        /// <param name="polymeshes">The polymeshes.</param>
        /// <param name="pickedPoints">The picked points.</param>
        public static bool DrawPreview(this IGraphicsContext graphics, IEnumerable<FacetedBrep> polymeshes, IReadOnlyList<Vector3> pickedPoints = null)
        {
            bool result = false;

            if (polymeshes != null)
            {
                bool edgeHighlighted = false;
                // Per-segment drawing needs more than three picked points, even though only
                // pickedPoints[0] is tested against the edges. With three or fewer points, every
                // loop is drawn as one polyline.
                bool pointsPicked = pickedPoints != null && pickedPoints.Count > 3;

                foreach (var polymesh in polymeshes)
                {
                    if (polymesh != null)
                    {
                        foreach (FacetedBrepFace face in polymesh.Faces)
                        {
                            // Boundary 0 is the outer loop; each hole adds one more boundary read
                            // from Holes[boundaryIndex - 1].
                            int boundaries = 1;
                            if (face.HasHoles)
                            {
                                boundaries += face.Holes.Count;
                            }

                            for (int boundaryIndex = 0; boundaryIndex < boundaries; boundaryIndex++)
                            {
                                List<Vector3> vertices = new List<Vector3>();

                                if (boundaryIndex == 0)
                                {
                                    vertices = VectorConversions.ToVector3List(face.Vertices);
                                }
                                else
                                {
                                    vertices = VectorConversions.ToVector3List(face.Holes[boundaryIndex - 1].Vertices);
                                }

                                // Repeating the first vertex closes the loop. For example, a
                                // square's 4 vertices become 5, which gives 4 segments
                                // (maxSegmentCount = Count - 1). This step needs at least one
                                // vertex, since vertices[0] is read.
                                vertices.Add(vertices[0]);

                                // Dynamic previews
                                CurveType curveType = IsPolylineValid(vertices) ? CurveType.Normal : CurveType.Selected;

                                // edgeHighlighted stays true once any loop has had a segment
                                // containing the picked point. Every later loop and mesh is then
                                // drawn as a whole polyline, so at most one loop gets an edge
                                // highlight.
                                if (pointsPicked && !edgeHighlighted)
                                {
                                    int maxSegmentCount = vertices.Count - 1;
                                    List<Segment3> segments = new List<Segment3>();
                                    int selectedEdgeIndex = -1;
                                    // When several segments contain the picked point, such as two
                                    // edges meeting at a vertex, the one whose ends differ most in
                                    // local Z wins. For example, differences of 0 and 2.5 select
                                    // the second one.
                                    double maximumZDif = double.MinValue;
                                    for (int i = 0; i < maxSegmentCount; i++)
                                    {
                                        Segment3 segment = new Segment3(vertices[i], vertices[i + 1]);
                                        segments.Add(segment);

                                        if (segment.Contains(pickedPoints[0], GeometryTolerance.Model))
                                        {
                                            edgeHighlighted = true;

                                            double zDif = Math.Abs(segment.NegativeEnd.ToLocal().Z - segment.PositiveEnd.ToLocal().Z);
                                            if (zDif > maximumZDif)
                                            {
                                                maximumZDif = zDif;
                                                selectedEdgeIndex = i;
                                            }
                                        }
                                    }

                                    for (int i = 0; i < segments.Count; i++)
                                    {
                                        // The last argument is true only for the chosen edge. If
                                        // no segment contained the point, selectedEdgeIndex stays
                                        // -1, nothing is highlighted and the flag stays false.
                                        graphics.DrawLine(segments[i], curveType, null, i == selectedEdgeIndex);
                                    }
                                }
                                else
                                {
                                    graphics.DrawLine(vertices, curveType, null);
                                }
                            }
                        }

                        // Set for every non-null mesh, even one with no faces, so the result means
                        // only that some non-null mesh was given.
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the edges of the specified polymesh(es) from the point of view of the source model i.e. global.
        /// </summary>
        /// <param name="polymeshes">Polymesh to be processed.</param>
        /// <returns>IList of Edges.</returns>
        public static IList<Segment3> GetEdges(params FacetedBrep[] polymeshes)
        {
            List<Segment3> edges = new List<Segment3>();

            if (polymeshes != null)
            {
                foreach (FacetedBrep polymesh in polymeshes)
                {
                    if (polymesh != null)
                    {
                        foreach (FacetedBrepFace facet in polymesh.Faces)
                        {
                            // The outer loop is boundary 0, and hole k is read from Holes[k - 1],
                            // the same scheme DrawPreview uses.
                            int boundaries = 1;
                            if (facet.HasHoles)
                            {
                                boundaries += facet.Holes.Count;
                            }

                            for (int boundaryIndex = 0; boundaryIndex < boundaries; boundaryIndex++)
                            {
                                List<Vector3> vertices = new List<Vector3>();
                                if (boundaryIndex == 0)
                                {
                                    vertices = facet.Vertices.ToVector3List();
                                }
                                else
                                {
                                    vertices = facet.Holes[boundaryIndex - 1].Vertices.ToVector3List();
                                }

                                // Segments are appended in mesh, face and boundary order, so the
                                // result keeps that order.
                                edges.AddRange(vertices.ToLinkedSegmentList(true, true));
                            }
                        }
                    }
                }
            }

            return edges;
        }

        /// <summary>
        /// Returns the unique edges of the specified polymesh(es) from the point of view of the source model i.e. global.
        /// </summary>
        /// <param name="polymeshes">Polymesh to be processed.</param>
        /// <returns>IList of Edges.</returns>
        public static IList<Segment3> GetUniqueEdges(params FacetedBrep[] polymeshes)
        {
            IList<Segment3> edges = GetEdges(polymeshes);
            // Mutates the list that GetEdges just built, so callers receive that same, pruned
            // list.
            RemoveOpposingSegments(edges);

            return edges;
        }

        /// <summary>
        /// A shared edge is usually walked in opposite directions by its two neighbouring faces,
        /// for example A→B in one face and B→A in the other. At A→B, the first B→A is removed,
        /// which leaves one copy. Matching relies on Segment3 equality.
        /// </summary>
        private static void RemoveOpposingSegments(IList<Segment3> edges)
        {
            for (int i = 0; i < edges.Count; i++)
            {
                Segment3 oppositeEdge = new Segment3(edges[i].PositiveEnd, edges[i].NegativeEnd);

                // IList.Remove deletes only the first matching occurrence, so each pass removes at
                // most one reversed copy.
                edges.Remove(oppositeEdge);
            }
        }

        /// <summary>
        /// Checks whether the polyline is valid and doesn't have any intersecting segments or too small ones.
        /// </summary>
        /// <param name="polyLine">A list of vectors which define the polyline.</param>
        /// <returns>Returns true if polyline avoids intersections or too small section.</returns>
        public static bool IsPolylineValid(IEnumerable<Vector3> polyLine)
        {
            // The segments are built from the points exactly as given, so a closing vertex must
            // already be in the input for the closing edge to be checked.
            List<Segment3> segments = polyLine.ToLinkedSegmentList(false, false);

            // Any segment shorter than 0.0001 makes the polyline invalid, which also rejects
            // repeated consecutive points.
            if (segments.Any(edge => edge.Length() < 0.0001))
            {
                return false;
            }

            // If any segments intersect, the polyline is invalid. This check runs only after every
            // segment has passed the length test.
            if (segments.HasIntersections(true))
            {
                return false;
            }

            return true;
        }
    }
}

/*
 * Holds an editable polygon as a linked list in which each vertex node is followed by a segment
 * node, with all nodes built and initialized through the injected factory. Reset rebuilds the list
 * from polygon points, the AddAfter and AddBefore overloads insert a vertex plus a segment, and
 * Remove takes out a node together with a neighbor so the alternation holds. UpdateView recomputes
 * the cached plane from current vertex locations, then validates and pushes the result to the
 * segments, the optional complex segment and the vertices. Validation combines subscriber
 * callbacks with the vertex count, edge length, self-intersection and plane rules in Requirements.
 */
namespace QuavoVan.Common.PolygonManipulation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Tekla.BIM.Collections;
    using Tekla.BIM.DirectManipulation.Services.Interaction;
    using Tekla.BIM.Geometry;
    using Tekla.BIM.Toolkit;
    using Tekla.Common.Geometry;
    using Tekla.Structures.Geometry3d;
    using Tekla.Structures.Model;

    public class LoopNodeCollection : IEnumerable<LoopNode>
    {
        /// <summary>
        /// A handler returns false to mark the polygon invalid; Validate stops at the first handler
        /// that does so.
        /// </summary>
        public delegate bool ValidationEventHandler(LoopNodeCollection sender, PolygonRequirements requirements);

        /// <summary>
        /// Kept as a list, so the same handler can be added twice and each remove takes out one
        /// registration.
        /// </summary>
        private readonly ICollection<ValidationEventHandler> validationCallbacks = new List<ValidationEventHandler>();
        private readonly LinkedList<LoopNode> linkedNodes = new LinkedList<LoopNode>();
        private readonly ILoopNodeFactory nodeFactory;
        /// <summary>
        /// Set only by UpdateView; null when the current vertex locations give no plane, so
        /// IsPlanar and Plane reflect the last UpdateView rather than later edits.
        /// </summary>
        private Plane3? polygonPlane;

        public LoopNodeCollection(ILoopNodeFactory nodeFactory)
        {
            this.Requirements = new PolygonRequirements();
            this.CoordinateSystem = CoordinateSystem3.WorkPlane;
            this.nodeFactory = nodeFactory;
            // With deletion allowed, a polygon with no vertices validates as true (see
            // ValidateCurrentVertices).
            this.AllowPolygonDelete = true;
        }

        public event ValidationEventHandler Validating
        {
            add { this.validationCallbacks.Add(value); }

            remove { this.validationCallbacks.Remove(value); }
        }

        public CoordinateSystem3 CoordinateSystem { get; set; }

        public bool IsPlanar => this.polygonPlane.HasValue;

        public object Parent { get; set; }

        /// <summary>
        /// Falls back to the plane of CoordinateSystem, the work plane by default, when no polygon
        /// plane is cached.
        /// </summary>
        public Plane3 Plane => this.polygonPlane ?? this.CoordinateSystem.AsPlane3();

        public PolygonRequirements Requirements { get; private set; }

        public bool ApplyChamferToNewVertex { get; set; }

        public HandleColor HandleColor { get; set; }

        public bool AllowPolygonDelete { get; set; }

        public bool AllowCtrlDragCopy { get; set; }

        public bool AllowSegmentDragIn3D { get; set; }

        public bool CreateComplexSegmentHandle { get; set; }

        /// <summary>
        /// Builds a new snapshot on each access by filtering the whole node list, so later edits do
        /// not show in a list already taken; Vertices works the same way.
        /// </summary>
        public ReadOnlyCollection<LoopSegment> Segments => this.OfType<LoopSegment>().ToList().AsReadOnly();

        public bool Valid { get; private set; }

        public ReadOnlyCollection<LoopVertex> Vertices => this.OfType<LoopVertex>().ToList().AsReadOnly();

        public LoopComplexSegment ComplexSegment { get; private set; }

        public void AddAfter(LoopVertex previousVertex, Vector3 vertexLocation)
        {
            // InsertNewVertex runs doInsert twice, vertex first then segment, both after
            // previousVertex: A, a, B becomes A, newSegment, newVertex, a, B, so the new segment
            // joins A to the new vertex and the old segment now follows it.
            this.InsertNewVertex(vertexLocation, null, newNode => this.linkedNodes.AddAfter(previousVertex.Link, newNode));
        }

        public void AddAfter(LoopVertex previousVertex, IPointHandle vertexHandle)
        {
            this.InsertNewVertex(vertexHandle.Location, vertexHandle, newNode => this.linkedNodes.AddAfter(previousVertex.Link, newNode));
        }

        public void AddBefore(LoopVertex nextVertex, Vector3 vertexLocation)
        {
            // Both inserts go before nextVertex: A, a, B becomes A, a, newVertex, newSegment, B,
            // so vertex and segment still alternate.
            this.InsertNewVertex(vertexLocation, null, newNode => this.linkedNodes.AddBefore(nextVertex.Link, newNode));
        }

        public void AddBefore(LoopVertex nextVertex, IPointHandle vertexHandle)
        {
            this.InsertNewVertex(vertexHandle.Location, vertexHandle, newNode => this.linkedNodes.AddBefore(nextVertex.Link, newNode));
        }

        public IEnumerator<LoopNode> GetEnumerator()
        {
            return this.linkedNodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// With removeNeighbor set, the following node goes too, or the preceding one when there is
        /// no following one, so removing a vertex normally takes its outgoing segment with it. Each
        /// node is disposed before it is unlinked with TryRemove.
        /// </summary>
        public void Remove(LoopNode loopNode, bool removeNeighbor = true)
        {
            var neighborNode = removeNeighbor ? loopNode.Next ?? loopNode.Previous : null;

            if (neighborNode != null)
            {
                neighborNode.Dispose();
                this.linkedNodes.TryRemove(neighborNode.Link);
            }

            loopNode.Dispose();
            this.linkedNodes.TryRemove(loopNode.Link);
        }

        /// <summary>
        /// Disposes every existing node before clearing, then appends a vertex and a segment per
        /// point, so n points give n vertices and n segments. Both nodes are linked into the list
        /// before InitializeNode runs on them. An existing ComplexSegment is kept, not rebuilt.
        /// </summary>
        public void Reset(IEnumerable<PolygonPoint> polygonVertices)
        {
            this.linkedNodes.ForEach(node => node.Dispose());
            this.linkedNodes.Clear();

            foreach (var polygonVertex in polygonVertices)
            {
                var vertex = this.nodeFactory.ConstructVertex(polygonVertex);
                var segment = this.nodeFactory.ConstructSegment();

                this.linkedNodes.AddLast(vertex.Link);
                this.linkedNodes.AddLast(segment.Link);

                this.nodeFactory.InitializeNode(vertex);
                this.nodeFactory.InitializeNode(segment);
            }

            if (this.CreateComplexSegmentHandle)
            {
                this.RefreshAnyComplexSegment();
            }
        }

        /// <summary>
        /// Matches by position: returns false and changes nothing when counts differ; entries that
        /// are not ContourPoint are skipped but still advance the index, so the third vertex always
        /// takes the third entry. Each matched location is committed at once.
        /// </summary>
        public bool Update(IList polygonVertices)
        {
            var vertices = this.Vertices;
            if (vertices.Count != polygonVertices.Count)
            {
                return false;
            }

            var index = 0;
            foreach (var vertex in vertices)
            {
                if (polygonVertices[index] is ContourPoint point)
                {
                    vertex.Location = point.ToVector3();
                    vertex.Point.Commit();
                }

                ++index;
            }

            return true;
        }

        public void UpdateView()
        {
            // The plane is computed from the handles' current locations and must be cached before
            // Validate, whose planarity check reads IsPlanar.
            this.polygonPlane = PlaneWithVector3.TryGetPlane(this.Vertices.Select(vertex => vertex.Point.CurrentLocation), out var plane) ? plane : (Plane3?)null;
            this.Validate();

            if (this.CreateComplexSegmentHandle)
            {
                this.RefreshAnyComplexSegment();
                if (this.ComplexSegment != null)
                {
                    this.ComplexSegment.Invalid = !this.Valid;
                }
            }

            // Every segment gets the same validity; vertices are redrawn last, after validity is
            // known.
            this.Segments.ForEach(node => node.Invalid = !this.Valid);
            this.Vertices.ForEach(node => node.RefreshView());
        }

        /// <summary>
        /// Creates the complex segment lazily, once; if the factory returns null, creation is tried
        /// again on the next call.
        /// </summary>
        public void RefreshAnyComplexSegment()
        {
            if (this.ComplexSegment == null)
            {
                var complexSegment = this.nodeFactory.ConstructComplexSegment();
                if (complexSegment != null)
                {
                    this.nodeFactory.InitializeNode(complexSegment);
                    this.ComplexSegment = complexSegment;
                }
            }

            // The factory may return no complex segment; then there is nothing to refresh.
            this.ComplexSegment?.RefreshView();
        }

        public bool Validate()
        {
            // Any stops at the first handler that returns false, so later handlers are not called
            // in that pass.
            var anyInvalidationResult = this.validationCallbacks.Any(callback => !callback.Invoke(this, this.Requirements));
            if (anyInvalidationResult)
            {
                this.Valid = false;
                return this.Valid;
            }

            var currentVertices = this.Vertices.Select(vertex => vertex.Location).ToList();

            // Each helper returns true when it has already set Valid, and Validate then returns
            // that value; the || skips the segment checks once the count check has decided.
            if
            (
                this.ValidateCurrentVertices(currentVertices) ||
                this.ValidateSegmentRequirements(currentVertices)
            )
            {
                return this.Valid;
            }

            if (this.Requirements.Planar)
            {
                // The plane rule needs a plane through the original handle locations and, with
                // ConstantPlaneNormal, a current Plane normal equivalent to that original normal;
                // a polygon tilted off its original plane fails.
                var hasPlane = PlaneWithVector3.TryGetPlane(this.Vertices.Select(vertex => vertex.Point.OriginalLocation), out var originalPlane);

                this.Valid = hasPlane && (!this.Requirements.ConstantPlaneNormal || this.Plane.Normal.Equivalent(originalPlane.Normal));

                return this.Valid;
            }

            // Reached only when no rule failed.
            return (this.Valid = true);
        }

        private bool ValidateCurrentVertices(IList<Vector3> currentVertices)
        {
            // An out-of-range count decides the result: only an empty polygon with
            // AllowPolygonDelete counts as valid. With a minimum of 3, zero vertices gives true
            // and two vertices gives false.
            if (currentVertices.Count < this.Requirements.MinimumVertexCount || currentVertices.Count > this.Requirements.MaximumVertexCount)
            {
                this.Valid = currentVertices.Count == 0 && this.AllowPolygonDelete;
                return true;
            }

            return false;
        }

        private bool ValidateSegmentRequirements(IList<Vector3> currentVertices)
        {
            // Edges come from the locations, closed back to the first vertex when
            // Requirements.Closed is set; the first failing rule of length, intersection or
            // planarity sets Valid to false.
            var segments = currentVertices.ToLinkedSegmentList(this.Requirements.Closed);
            var anyTooShortSegment = segments.Any(edge => edge.Length() < this.Requirements.MinimumEdgeLength);
            if (anyTooShortSegment)
            {
                this.Valid = false;
                return true;
            }

            if (!this.Requirements.SelfIntersectable && segments.HasIntersections(true))
            {
                this.Valid = false;
                return true;
            }

            // IsPlanar uses the plane cached by the last UpdateView, not these locations.
            if (this.Requirements.Planar && !this.IsPlanar)
            {
                this.Valid = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Without a handle the vertex is constructed, linked, then initialized; with one, the
        /// factory receives the insert step as a callback and decides when linking happens. The
        /// segment is always inserted after the vertex with the same doInsert, which gives the
        /// orders traced at AddAfter and AddBefore.
        /// </summary>
        private void InsertNewVertex(Vector3 location, IPointHandle vertexHandle, Action<LinkedListNode<LoopNode>> doInsert)
        {
            LoopVertex newVertex;

            if (vertexHandle == null)
            {
                newVertex = this.nodeFactory.ConstructVertex(location);
                doInsert(newVertex.Link);
                this.nodeFactory.InitializeNode(newVertex);
            }
            else
            {
                vertexHandle.Location = location;
                newVertex = this.nodeFactory.ConstructVertex(vertexHandle, node => doInsert(node.Link));
            }

            var newSegment = this.nodeFactory.ConstructSegment();
            doInsert(newSegment.Link);
            this.nodeFactory.InitializeNode(newSegment);

            // A zero-size arc-point chamfer is set only when the flag is on and the vertex wraps a
            // ContourPoint.
            if (this.ApplyChamferToNewVertex && newVertex.Point.Point is ContourPoint point)
            {
                point.Chamfer = new Chamfer(0, 0, Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT);
            }

            newVertex.RefreshView();
        }
    }
}

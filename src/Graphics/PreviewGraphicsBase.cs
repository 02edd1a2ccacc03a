namespace QuavoVan.Common.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tekla.BIM.DirectManipulation.Services.Graphics;
    using Tekla.BIM.Geometry;
    using Tekla.Common.Geometry;

    /// <summary>Base class for the element preview graphics.</summary>
    public class PreviewGraphicsBase : GeometryPreviewGraphic
    {
        /// <summary> Initializes a new instance of the <see cref="PreviewGraphicsBase"/> class. </summary>
        /// <param name="direction">Graphic direction</param>
        /// <param name="rotation">Element rotation angle</param>
        /// <param name="coordinateSystem">Element coordinate system</param>
        /// <param name="offsetVector">Offset for the cross-section display from the start point of the direction.</param>
        /// <param name="curveType">Graphic style.</param>
        protected PreviewGraphicsBase(Segment3? direction, Angle rotation, CoordinateSystem3 coordinateSystem, Vector3 offsetVector, CurveType curveType)
            : base(direction, rotation, curveType)
        {
            this.CoordinateSystem = coordinateSystem;
            this.OffsetVector = offsetVector;
            // Without a direction the orientation stays null and GetGeometryEdges returns null,
            // unless a derived class sets Orientation itself.
            if (!direction.HasValue)
            {
                return;
            }

            // if a offset is required - orientation start point should be moved
            this.Orientation = new Segment3(direction.Value.NegativeEnd + offsetVector, direction.Value.PositiveEnd + offsetVector);
        }

        /// <summary> Gets the edges of the element cross-section. </summary>
        protected IList<Segment3> Edges { get; set; } = new List<Segment3>();

        /// <summary> Gets the element coordinate system. </summary>
        public CoordinateSystem3 CoordinateSystem { get; }

        /// <summary> Gets the offset of the preview cross section. </summary>
        public Vector3 OffsetVector { get; }

        /// <inheritdoc/>
        protected override void UpdateView()
        {
            // This override does not call the base UpdateView, so no local transformation matrix
            // is applied; edges are placed in GetGeometryEdges instead.
            this.Graphics.Clear();
            var geometry = this.GetGeometryEdges();
            if (geometry == null || geometry.Count == 0)
            {
                return;
            }

            foreach (var edge in this.GetSimplifiedGraphics(geometry))
            {
                var displayEdge = edge;
                if (!this.Rotation.Zero())
                {
                    displayEdge = this.Rotate(displayEdge);
                }

                this.Graphics.DrawLine(displayEdge, this.CurveType);
            }
        }

        /// <inheritdoc/>
        protected override IList<Segment3> GetGeometryEdges()
        {
            if (this.Edges.Count == 0 || !this.Orientation.HasValue)
            {
                return null;
            }

            var segment = this.Orientation.Value;
            var adjustedEdges = new List<Segment3>(this.Edges.Count);

            UnitVector3 startOrthogonal;
            // The cross product fails when the direction is parallel to local Z, so local Y is
            // used as the rotation axis for vertical directions.
            if (!segment.Direction.TryGetUnitCross(this.CoordinateSystem.UnitZ, out startOrthogonal))
            {
                startOrthogonal = this.CoordinateSystem.UnitY;
            }

            // calculate angles in degrees to allow rotation around the global Z-direction
            // angle between the preview direction and the default local XY-direction (e.g. 0,0,-1)
            var directionDegrees = segment.Direction.AngleTo(-this.CoordinateSystem.UnitZ);

            foreach (var edge in this.Edges)
            {
                // still applied for the cases with vertical direction
                var edgeStart = edge.NegativeEnd.Rotate(directionDegrees, startOrthogonal);
                var edgeEnd = edge.PositiveEnd.Rotate(directionDegrees, startOrthogonal);

                // move the edge to the preview start point
                // transform shape X and Y coordinates into cross-section X and Y
                var adjustedEdge = new Segment3(edgeStart + segment.NegativeEnd, edgeEnd + segment.NegativeEnd);
                adjustedEdges.Add(adjustedEdge);
            }

            return adjustedEdges;
        }

        /// <inheritdoc/>
        protected override Segment3 Rotate(Segment3 segment)
        {
            // Rotation is done about an axis through the preview start, not through the origin, so
            // edges are moved there, rotated and moved back.
            if (!this.Orientation.HasValue)
            {
                return segment;
            }

            var start = this.Orientation.Value.NegativeEnd;

            // move the segment to the coordinates of the preview start
            var adjusted = new Segment3(segment.NegativeEnd - start, segment.PositiveEnd - start);
            adjusted = adjusted.Rotate(this.Rotation, this.Orientation.Value.Direction);

            // move back to the original coordinates
            return new Segment3(adjusted.NegativeEnd + start, adjusted.PositiveEnd + start);
        }
    }
}

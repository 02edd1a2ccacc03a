namespace QuavoVan.Common.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tekla.BIM.DirectManipulation.Services.Graphics;
    using Tekla.BIM.Geometry;
    using Tekla.Common.Geometry;
    using Tekla.Structures.Catalogs;
    using Tekla.Structures.Geometry3d;

    /// <summary>Profile preview graphic.</summary>
    public sealed class ProfileGraphic : PreviewGraphicsBase
    {
        /// <summary> Initializes a new instance of the <see cref="ProfileGraphic"/> class. </summary>
        /// <param name="profile">Profile name, e.g "W21X44"</param>
        /// <param name="direction">direction Preview direction. The cross-section will be displayed from the start point to the end point.</param>
        /// <param name="rotation">Element rotation angle</param>
        /// <param name="coordinateSystem">Element coordinate system</param>
        /// <param name="offsetVector">Offset fot the profile display from the start point of the direction. It should be
        /// used for the proper display of the cross-section preview when it is out of the original local coordinate system orientation.</param>
        /// <param name="curveType">Graphic style.</param>
        /// <exception cref="ArgumentException"><paramref name="profile"/> is null or empty</exception>
        public ProfileGraphic(
            string profile,
            Segment3 direction,
            Angle rotation,
            CoordinateSystem3 coordinateSystem,
            Vector3 offsetVector,
            CurveType curveType = CurveType.Selected)
            : base(direction, rotation, coordinateSystem, offsetVector, curveType)
        {
            if (string.IsNullOrEmpty(profile))
            {
                throw new ArgumentException("profile cannot be empty");
            }

            this.Profile = profile;
            // The closing segment from the last point back to the first is included so the outline
            // forms a closed loop.
            var includeLastVertex = true;
            var crossSection = new CrossSection(profile);
            // The profile is queried at index 0 and 1000; if that selection fails the edge list
            // stays empty and nothing is drawn.
            this.Edges = crossSection.Select(0, 1000)
                ? crossSection.OuterSurfacePoints.Select(p => p.ToVector3()).ToLinkedSegmentList(includeLastVertex) : new List<Segment3>(0);
        }

        /// <summary> Gets the profile name.</summary>
        public string Profile { get; }

        /// <inheritdoc/>
        protected override IList<Segment3> GetGeometryEdges()
        {
            if (this.Edges.Count == 0 || !this.Orientation.HasValue)
            {
                return null;
            }

            var segment = this.Orientation.Value;

            // Horizontal direction is required to ensure that edges will be applied to the XOY plane
            var adjustedEdges = new List<Segment3>();
            UnitVector3 startOrthogonal;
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
                // The outline is copied to both ends of the direction, and the two edges linking
                // the ends turn each outline edge into a strip along the member.
                var adjustedEndEdge = new Segment3(edgeStart + segment.PositiveEnd, edgeEnd + segment.PositiveEnd);
                var negativeEndsLink = new Segment3(adjustedEdge.NegativeEnd, adjustedEndEdge.NegativeEnd);
                var positiveEndsLink = new Segment3(adjustedEdge.PositiveEnd, adjustedEndEdge.PositiveEnd);
                // Each outline edge yields four segments, so edge counts grow fourfold and
                // MaxEdges thinning starts sooner.
                var edges = new[] { adjustedEdge, adjustedEndEdge, negativeEndsLink, positiveEndsLink }; // fills the surface in series of parallel lines
                adjustedEdges.AddRange(edges);
            }

            return adjustedEdges;
        }
    }
}

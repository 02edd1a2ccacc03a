namespace QuavoVan.Common.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tekla.BIM.DirectManipulation.Services.Graphics;
    using Tekla.BIM.Geometry;
    using Tekla.Common.Geometry;
    using Tekla.Structures.Catalogs;
    using QuavoVan.Common.Item;
    using QuavoVan.Common.Polymesh;
    using Tekla.Structures.Geometry3d;

    /// <summary>Shape preview graphic.</summary>
    public sealed class ShapeGraphic : PreviewGraphicsBase
    {
        /// <summary> Initializes a new instance of the <see cref="ShapeGraphic"/> class. </summary>
        /// <param name="shape">Local plugin</param>
        /// <param name="direction">Graphic direction</param>
        /// <param name="rotation">Element rotation angle</param>
        /// <param name="coordinateSystem">Element coordinate system</param>
        /// <param name="offsetVector">Offset fot the profile display from the start point of the direction. It should be
        /// used for the proper display of the shape preview when it is out of the original local coordinate system orientation.</param>
        /// <param name="curveType">Graphic style.</param>
        /// <exception cref="ArgumentException"><paramref name="shape"/> is null or empty</exception>
        public ShapeGraphic(
            string shape,
            Segment3 direction,
            Angle rotation,
            CoordinateSystem3 coordinateSystem,
            Vector3 offsetVector,
            CurveType curveType = CurveType.Selected)
            : base(direction, rotation, coordinateSystem, offsetVector, curveType)
        {
            if (string.IsNullOrEmpty(shape))
            {
                throw new ArgumentException("shape cannot be empty");
            }

            this.Shape = shape;
            var brep = BrepProperties.SelectBrepType(shape);
            // A missing or unselectable shape leaves an empty edge list, which later yields no
            // geometry instead of an error.
            if (brep == null || !brep.Select())
            {
                this.Edges = new List<Segment3>(0);
            }
            else
            {
                this.Edges = PolymeshGraphics.GetEdges(new[] { brep.ShapeFacetedBrep });
            }
        }

        /// <summary> Gets the shape name.</summary>
        public string Shape { get; }

        /// <inheritdoc/>
        protected override IList<Segment3> GetGeometryEdges()
        {
            if (this.Edges.Count == 0 || !this.Orientation.HasValue)
            {
                return null;
            }

            Angle orientation;
            var direction = this.Orientation.Value;
            var adjustedEdges = new List<Segment3>(this.Edges.Count);
            var globalYaw = -this.CoordinateSystem.UnitY;
            var needsToBeZeroOrientationHandled = false;

            // the traditional zero-points for the shape can be handled using the default algorithm for that the shape stands along the local Z and along
            // global global Z rotation around the local Y, gEY
            var shapeAxis = this.CoordinateSystem.UnitZ;
            // Projects the direction onto the local XY plane; it is zero when the direction is
            // parallel to local Z.
            var projection = shapeAxis.Cross(direction.Direction).Cross(this.CoordinateSystem.UnitZ);

            // horizontal part
            if (!projection.TryGetNormalized(out var directionYaw))
            {
                // With no horizontal part, only the pitch rotation is applied and the yaw is
                // skipped.
                needsToBeZeroOrientationHandled = true;
                orientation = Angle.Zero;
            }
            else
            {
                // The yaw is measured from local X around minus local Z.
                orientation = directionYaw.AngleTo(this.CoordinateSystem.UnitX, -this.CoordinateSystem.UnitZ);
            }

            // vertical part
            var directionPitch = direction.Direction.AngleTo(-this.CoordinateSystem.UnitZ) -
                 this.CoordinateSystem.UnitX.AngleTo(-this.CoordinateSystem.UnitZ);
            foreach (var edge in this.Edges)
            {
                Vector3 adjustedStart;
                Vector3 adjustedEnd;

                // direction is zero only for a preview for a shape modifier
                if (needsToBeZeroOrientationHandled)
                {
                    adjustedStart = edge.NegativeEnd.Rotate(directionPitch, globalYaw);
                    adjustedEnd = edge.PositiveEnd.Rotate(directionPitch, globalYaw);
                }
                else
                {
                    // Pitch is applied before yaw; swapping the order would tilt the shape about
                    // the wrong axis.
                    adjustedStart = edge.NegativeEnd.Rotate(directionPitch, globalYaw).Rotate(orientation, this.CoordinateSystem.UnitZ);
                    adjustedEnd = edge.PositiveEnd.Rotate(directionPitch, globalYaw).Rotate(orientation, this.CoordinateSystem.UnitZ);
                }

                var adjustedEdge = new Segment3(adjustedStart + direction.NegativeEnd, adjustedEnd + direction.NegativeEnd);
                adjustedEdges.Add(adjustedEdge);
            }

            return adjustedEdges;
        }
    }
}

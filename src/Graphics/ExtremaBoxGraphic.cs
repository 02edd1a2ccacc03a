namespace QuavoVan.Common.Graphics
{
    using System;
    using System.Collections.Generic;
    using Tekla.BIM.Collections;
    using Tekla.BIM.DirectManipulation.Services.Graphics;
    using Tekla.BIM.Geometry;
    using Tekla.Common.Geometry;

    /// <summary>Extrema box preview graphic</summary>
    public sealed class ExtremaBoxGraphic : PreviewGraphicsBase
    {
        /// <summary> Initializes a new instance of the <see cref="ExtremaBoxGraphic"/> class. </summary>
        /// <param name="extremaBox">Extrema box of the profile's geometry.</param>
        /// <param name="rotation">Element rotation angle</param>
        /// <param name="coordinateSystem">Element coordinate system</param>
        /// <param name="curveType">Graphic style.</param>
        /// <exception cref="ArgumentException"><paramref name="extremaBox"/> contains invalid MINIMUM and MAXIMUM points</exception>
        public ExtremaBoxGraphic(
            AxisAlignedBox3 extremaBox,
            Angle rotation,
            CoordinateSystem3 coordinateSystem,
            CurveType curveType = CurveType.Selected)
            : base(null, rotation, coordinateSystem, Vector3.Zero, curveType)
        {
            // A box whose min equals its max has zero size on every axis and would draw only
            // degenerate edges, so it is rejected up front.
            if (extremaBox.Min.Equivalent(extremaBox.Max))
            {
                throw new ArgumentException("Invalid points from the extremaBox");
            }

            // The orientation runs one unit along local X from the origin, so rotation and edge
            // placement have an axis even though no direction was passed to the base.
            this.Orientation = new Segment3(this.CoordinateSystem.Origin, this.CoordinateSystem.Origin + this.CoordinateSystem.UnitX);
            // Local X and Z are swapped and the new Z is negated, so a box spanning X 0..500
            // becomes Z 0..-500; the preview then runs along negative Z like the profile shapes.
            this.ExtremaBox = new AxisAlignedBox3(
                new Vector3(extremaBox.MinZ, extremaBox.MinY, -extremaBox.MinX),
                new Vector3(extremaBox.MaxZ, extremaBox.MaxY, -extremaBox.MaxX));
            // The box is built from the centre and the coordinate system axes, so its edges follow
            // that system's orientation rather than the global axes.
            this.BoundingBox = new Box3(
                this.ExtremaBox.Center,
                this.CoordinateSystem.UnitX,
                this.CoordinateSystem.UnitY,
                this.CoordinateSystem.UnitZ,
                this.ExtremaBox.ExtentX,
                this.ExtremaBox.ExtentY,
                this.ExtremaBox.ExtentZ);

            this.UpdateEdges();
        }

        /// <summary> Initializes a new instance of the <see cref="ExtremaBoxGraphic"/> class. </summary>
        /// <param name="direction">Preview direction. The extrema box will be displayed from the start point to the end point.</param>
        /// <param name="width">Width of the box.</param>
        /// <param name="height">Height of the box.</param>
        /// <param name="rotation">Element rotation angle</param>
        /// <param name="coordinateSystem">Element coordinate system</param>
        /// <param name="offsetVector">Offset for the box display from the start point of the direction. It should be
        /// used for the proper display of the extrema box when it is out of the original local coordinate system orientation.</param>
        /// <param name="curveType">Graphic style.</param>
        public ExtremaBoxGraphic(
            Segment3 direction,
            double width,
            double height,
            Angle rotation,
            CoordinateSystem3 coordinateSystem,
            Vector3 offsetVector,
            CurveType curveType = CurveType.Selected)
            : base(direction, rotation, coordinateSystem, offsetVector, curveType)
        {
            // The box is centred on the direction in X and Y and extends from 0 to minus the
            // direction length in Z; width 200 and height 100 give Y -100..100 and X -50..50.
            this.ExtremaBox = new AxisAlignedBox3(
                new Vector3(-height / 2.0, -width / 2.0, 0),
                new Vector3(height / 2.0, width / 2.0, -direction.Length()));
            this.BoundingBox = new Box3(
                this.ExtremaBox.Center,
                this.CoordinateSystem.UnitX,
                this.CoordinateSystem.UnitY,
                this.CoordinateSystem.UnitZ,
                this.ExtremaBox.ExtentX,
                this.ExtremaBox.ExtentY,
                this.ExtremaBox.ExtentZ);

            this.UpdateEdges();
        }

        /// <summary> Gets the extrema box. </summary>
        public AxisAlignedBox3 ExtremaBox { get; }

        /// <summary> Gets the bounding extrema box. </summary>
        public Box3 BoundingBox { get; }

        /// <summary>
        /// Draws the box as twelve edges: a four-edge loop at each end of axis 2 plus four edges
        /// joining the loops. Edges are appended, so calling this twice would duplicate lines.
        /// </summary>
        private void UpdateEdges()
        {
            Collection.AddRange<Segment3>(this.Edges, this.GetHorizontalLoopEdges(this.BoundingBox.Center - (this.BoundingBox.Axis2 * this.BoundingBox.Extent2)));
            Collection.AddRange<Segment3>(this.Edges, this.GetHorizontalLoopEdges(this.BoundingBox.Center + (this.BoundingBox.Axis2 * this.BoundingBox.Extent2)));
            Collection.AddRange<Segment3>(this.Edges, this.GetVerticalEdges(this.BoundingBox.Center));
        }

        /// <summary>
        /// Each segment starts at the middle of a side and spans the extent both ways along the
        /// other axis, so four of them close a rectangle.
        /// </summary>
        private IEnumerable<Segment3> GetHorizontalLoopEdges(Vector3 centerPoint)
        {
            return new[]
            {
                new Segment3(centerPoint - (this.BoundingBox.Axis0 * this.BoundingBox.Extent0), this.BoundingBox.Axis1, this.BoundingBox.Extent1),
                new Segment3(centerPoint + (this.BoundingBox.Axis0 * this.BoundingBox.Extent0), this.BoundingBox.Axis1, this.BoundingBox.Extent1),
                new Segment3(centerPoint - (this.BoundingBox.Axis1 * this.BoundingBox.Extent1), this.BoundingBox.Axis0, this.BoundingBox.Extent0),
                new Segment3(centerPoint + (this.BoundingBox.Axis1 * this.BoundingBox.Extent1), this.BoundingBox.Axis0, this.BoundingBox.Extent0)
            };
        }

        /// <summary>
        /// Corner edges along axis 2 through the centre, one at each corner of the axis 0 / axis 1
        /// rectangle.
        /// </summary>
        private IEnumerable<Segment3> GetVerticalEdges(Vector3 centerPoint)
        {
            return new[]
            {
                new Segment3(centerPoint - (this.BoundingBox.Axis0 * this.BoundingBox.Extent0) + (this.BoundingBox.Axis1 * this.BoundingBox.Extent1), this.BoundingBox.Axis2, this.BoundingBox.Extent2),
                new Segment3(centerPoint - (this.BoundingBox.Axis0 * this.BoundingBox.Extent0) - (this.BoundingBox.Axis1 * this.BoundingBox.Extent1), this.BoundingBox.Axis2, this.BoundingBox.Extent2),
                new Segment3(centerPoint + (this.BoundingBox.Axis0 * this.BoundingBox.Extent0) + (this.BoundingBox.Axis1 * this.BoundingBox.Extent1), this.BoundingBox.Axis2, this.BoundingBox.Extent2),
                new Segment3(centerPoint + (this.BoundingBox.Axis0 * this.BoundingBox.Extent0) - (this.BoundingBox.Axis1 * this.BoundingBox.Extent1), this.BoundingBox.Axis2, this.BoundingBox.Extent2)
            };
        }
    }
}

namespace QuavoVan.Common.Graphics
{
    using System;
    using System.Collections.Generic;
    using Tekla.BIM.DirectManipulation.Services.Graphics;
    using Tekla.BIM.Geometry;
    using Tekla.Common.Geometry;
    using Tekla.Structures.DirectManipulation.Model;

    /// <summary>Custom part preview graphic</summary>
    public sealed class CustomPartGraphic : PreviewGraphicsBase
    {
        private readonly IList<Segment3> customPartEdges;

        /// <summary> Initializes a new instance of the <see cref="CustomPartGraphic"/> class. </summary>
        /// <param name="customPart">Custom part name.</param>
        /// <param name="direction">Preview direction. The custom part will be displayed from the start point to the end point.</param>
        /// <param name="rotation">Custom part rotation angle</param>
        /// <param name="coordinateSystem">Custom part coordinate system</param>
        /// <param name="offsetVector">Offset fot the custom part display from the start point of the direction. It should be
        /// used for the proper display of the custom part preview when it is out of the original local coordinate system orientation.</param>
        /// <param name="curveType">Graphic style.</param>
        /// <exception cref="ArgumentException"><paramref name="customPart"/> is null or empty</exception>
        public CustomPartGraphic(
            string customPart,
            Segment3 direction,
            Angle rotation,
            CoordinateSystem3 coordinateSystem,
            Vector3 offsetVector,
            CurveType curveType = CurveType.Selected)
            : base(direction, rotation, coordinateSystem, offsetVector, curveType)
        {
            if (string.IsNullOrEmpty(customPart))
            {
                throw new ArgumentException("customPart cannot be empty");
            }

            this.CustomPart = customPart;
            CustomPartPropertySelector.GetCustomPartEdges(customPart, ref this.customPartEdges);
            // The definition runs along local X; like ExtremaBoxGraphic, X and Z are swapped and the new Z negated so
            // that the part runs along negative Z and the base turns it onto the direction.
            this.Edges = this.customPartEdges?.Select(e => new Segment3(new Vector3(e.NegativeEnd.Z, e.NegativeEnd.Y, -e.NegativeEnd.X), new Vector3(e.PositiveEnd.Z, e.PositiveEnd.Y, -e.PositiveEnd.X))).ToList();
        }

        /// <summary> Gets the custom part name. </summary>
        public string CustomPart { get; }
    }
}

namespace QuavoVan.Common.Graphics
{
    using System;
    using System.Collections.Generic;
    using Tekla.BIM.DirectManipulation.Services.Graphics;
    using Tekla.BIM.Geometry;
    using Tekla.Common.Geometry;
    using Tekla.Structures.Geometry3d;
    using Tekla.Structures.Model;
    using VectorConversions = Tekla.Structures.Geometry3d.VectorConversions;

    /// <summary>Common base class for the geometry preview graphics classes.</summary>
    public abstract class GeometryPreviewGraphic : AdvancedGraphic
    {
        private CurveType curveType;
        private Segment3? orientation;
        private Angle rotation;

        /// <summary> Initializes a new instance of the <see cref="GeometryPreviewGraphic"/> class. </summary>
        /// <param name="direction">Graphic direction</param>
        /// <param name="rotation">Geometry rotation angle</param>
        /// <param name="curveType">Graphic style.</param>
        protected GeometryPreviewGraphic(Segment3? direction, Angle rotation, CurveType curveType)
        {
            // Above this count GetSimplifiedGraphics draws only every n-th edge.
            this.MaxEdges = 200;
            this.orientation = direction;
            this.rotation = rotation;
            this.curveType = curveType;
        }

        /// <summary> Gets or sets the graphic orientation. </summary>
        public Segment3? Orientation
        {
            get => this.orientation;

            set => this.SetValueAndUpdateView(ref this.orientation, value);
        }

        /// <summary> Gets or sets the geometry display angle. </summary>
        public Angle Rotation
        {
            get => this.rotation;

            set => this.SetValueAndUpdateView(ref this.rotation, value);
        }

        /// <summary> Gets or sets the graphic curve type. </summary>
        public CurveType CurveType
        {
            get => this.curveType;

            set => this.SetValueAndUpdateView(ref this.curveType, value);
        }

        /// <summary> Gets or sets the maximum number of the edges visible for the preview. Used for the curves optimization. </summary>
        protected int MaxEdges { get; set; }

        /// <summary> Gets the graphic context to draw the edges. </summary>
        protected IGraphicsContext Graphics { get; private set; }

        /// <summary> Gets the edges of the preview geometry. </summary>
        /// <returns>Preview geometry edges.</returns>
        protected abstract IList<Segment3> GetGeometryEdges();

        /// <inheritdoc/>
        protected override void OnInitialize(IGraphicsDrawerService service)
        {
            base.OnInitialize(service);
            this.Graphics = service.OpenContext();
        }

        /// <inheritdoc/>
        protected override void UpdateView()
        {
            base.UpdateView();
            // Cleared before the empty check, so an empty geometry leaves nothing of the previous
            // frame on screen.
            this.Graphics.Clear();
            var geometry = this.GetGeometryEdges();
            if (geometry == null || geometry.Count == 0)
            {
                return;
            }

            Matrix matrix = null;
            if (this.Orientation.HasValue)
            {
                var segment = this.Orientation.Value;
                // The up vector is Y plus the difference between the direction and X; for a
                // direction along X it is plain Y.
                var differenceFromX = segment.Direction.ToVector() - UnitVector3.UnitX.ToVector();
                var upVector = Vector3.UnitY + differenceFromX.ToVector3();
                // A zero up vector, or one parallel to the direction (a direction along plus or
                // minus Y minus X), cannot define a plane, so nothing is drawn for this frame.
                if (!upVector.TryGetNormalized(out var normalized) || normalized.ParallelTo(segment.Direction))
                {
                    return;
                }

                // Edges are moved into the local system of the orientation segment, which starts
                // at its negative end.
                matrix = new TransformationPlane(segment.NegativeEnd.ToPoint(), segment.Direction.ToVector(), normalized.ToVector()).TransformationMatrixToLocal;
            }

            foreach (var edge in this.GetSimplifiedGraphics(geometry))
            {
                var simple = matrix == null ?
                    edge : new Segment3(matrix.Transform(edge.NegativeEnd.ToPoint()).ToVector3(), matrix.Transform(edge.PositiveEnd.ToPoint()).ToVector3());
                // Rotation is skipped at zero angle to avoid needless work on every edge.
                if (!this.Rotation.Zero())
                {
                    simple = this.Rotate(simple);
                }

                this.Graphics.DrawLine(simple, this.CurveType);
            }
        }

        /// <summary> Rotates the edge around the preview direction.</summary>
        /// <param name="segment">Segment to be rotated.</param>
        /// <returns>The rotated edge.</returns>
        protected virtual Segment3 Rotate(Segment3 segment)
        {
            return this.Orientation.HasValue ? segment.Rotate(this.Rotation, this.Orientation.Value.Direction) : segment;
        }

        /// <summary> Generates the geometry edges optimized by number. </summary>
        /// <typeparam name="T">Type of the geometry edge.</typeparam>
        /// <param name="geometry">Geometry objects.</param>
        /// <returns>Geometry edges optimized by the maximum number.</returns>
        protected IEnumerable<T> GetSimplifiedGraphics<T>(IList<T> geometry)
        {
            // The step is rounded up so that at most about MaxEdges edges are produced; 450 edges
            // with MaxEdges 200 give step 3 and 150 drawn edges. The first edge is always kept.
            var step = geometry.Count > this.MaxEdges
                ? (int)Math.Ceiling(geometry.Count / (double)this.MaxEdges) : 1;
            for (var i = 0; i < geometry.Count; i += step)
            {
                yield return geometry[i];
            }
        }
    }
}

// Stand-in for the host program's direct-manipulation services (drag configuration, snapping and toleration), written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Services.Interaction
{
    public enum HandleColor { Default }

    public partial interface IDragConfiguration
    {
        SnappingConfiguration Snapping { get; }
        NumericInputConfiguration NumericInput { get; }
        bool DrawTolerationBehavior { get; set; }
        bool DrawDragDistance { get; set; }
    }

    public partial class NumericInputConfiguration
    {
        public bool Enabled { get; set; }

        public Vector3 OffsetDirection { get; set; } = UnitVector3.UnitX;

        /// <summary>Where a typed distance is measured from; the handle's location when not set.</summary>
        public Vector3? OffsetAbsoluteReference { get; set; }
    }

    public partial class DragConfiguration : IDragConfiguration
    {
        public SnappingConfiguration Snapping { get; } = new SnappingConfiguration();
        public NumericInputConfiguration NumericInput { get; } = new NumericInputConfiguration();
        public bool DrawTolerationBehavior { get; set; } = true;
        public bool DrawDragDistance { get; set; } = true;

        /// <summary>The move that the toleration behaviour, the snap step and the limiter leave of the user's move.</summary>
        internal Vector3 Tolerate(Vector3 start, Vector3 translation)
        {
            var moved = Snapping.Tolerate(translation);
            if (Snapping.SnapStep > 0 && moved.TryGetNormalized(out var direction))
            {
                moved = direction * (Math.Round(moved.Length / Snapping.SnapStep) * Snapping.SnapStep);
            }
            if (Snapping.Limiter != null && !Snapping.Limiter.IsInBounds(start, start, start + moved, out var limited))
            {
                moved = limited - start;
            }
            return moved;
        }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Snapping
{
    public abstract partial class TolerationLimiter
    {
        public abstract bool IsInBounds(Vector3 originalPosition, Vector3 lastLegalToleratedPosition, Vector3 toleratedPosition, out Vector3 limitedPosition);
    }

    /// <summary>A toleration behaviour: free, or along lines, or in a plane.</summary>
    public partial class TolerationBehavior
    {
        internal TolerationBehavior(object snapReference, Plane3? referencePlane = null)
        {
            SnapReference = snapReference;
            ReferencePlane = referencePlane;
        }

        internal object SnapReference { get; }

        internal Plane3? ReferencePlane { get; }
    }

    public static partial class TolerationBehaviors
    {
        /// <summary>Free movement in 3D, with the plane as its reference.</summary>
        public static TolerationBehavior FreeOn(Plane3? referencePlane) => new TolerationBehavior(null, referencePlane);
    }

    public partial class SnappingConfiguration
    {
        /// <summary>Null for free movement, else the direction (UnitVector3), plane (Plane3) or directions that the drag keeps to.</summary>
        public object SnapReference { get; private set; }

        public TolerationLimiter Limiter { get; set; }

        public double SnapStep { get; set; }

        public void SetTolerationBehavior(TolerationBehavior behavior) => SnapReference = behavior.SnapReference;

        public void SetTolerationBehavior(Line3 line) => SnapReference = line.Direction;

        public void SetTolerationBehavior(Plane3 plane) => SnapReference = plane;

        public void SetTolerationBehavior(IEnumerable<Line3> lines) => SnapReference = lines.Select(line => line.Direction).ToList();

        internal Vector3 Tolerate(Vector3 translation)
        {
            switch (SnapReference)
            {
                case UnitVector3 direction:
                    return direction * translation.Dot(direction);
                case Plane3 plane:
                    return translation - plane.Normal * translation.Dot(plane.Normal);
                case List<UnitVector3> directions when directions.Count > 0:
                    var best = directions.OrderByDescending(d => Math.Abs(translation.Dot(d))).First();
                    return best * translation.Dot(best);
                default:
                    return translation;
            }
        }
    }
}

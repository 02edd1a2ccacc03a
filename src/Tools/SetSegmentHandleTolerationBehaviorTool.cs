/*
 * Implements segment toleration for ISegmentHandle targets by inspecting and replacing the
 * handle's snap reference. Free movement is recognised by a null snap reference. Longitudinal
 * movement is recognised by a direction parallel to the segment. Perpendicular movement is
 * recognised by a direction across the segment, or by a plane whose normal runs along it. The
 * setters build these references from the handle's segment and its current location.
 */
using System;
using QuavoVan.Common.Tools;
using Tekla.BIM.DirectManipulation.Services.Drags;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.Common.Geometry;
using QuavoVan.Common.Drags;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.Geometry;

namespace QuavoVan.Common.Tools
{
    public class SetSegmentHandleTolerationBehaviorTool : SetSegmentTolerationBehaviorTool<ISegmentHandle>
    {
        protected override bool Is3DToleration(ISegmentHandle target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            return target.DragConfiguration.Snapping.SnapReference == null;
        }

        protected override bool Set3DToleration(ISegmentHandle target)
        {
            // Free toleration is set by a TolerationBehaviors helper that takes the whole handle
            // instead of a reference.
            TolerationBehaviors.SetFreeTolerationWithOrthoReferences(target);
            return true;
        }

        protected override bool IsLongitudinalToleration(ISegmentHandle target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            var snapReference = target.DragConfiguration.Snapping.SnapReference;
            // Any other kind of snap reference, including none, counts as not longitudinal.
            if (snapReference is UnitVector3)
                return ((UnitVector3)snapReference).ParallelTo(target.Segment);
            return false;
        }

        protected override bool SetLongitudinalToleration(ISegmentHandle target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            target.DragConfiguration.Snapping.SetTolerationBehavior(target.Segment.AsLine3());
            return true;
        }

        protected override bool IsPerpendicularToleration(ISegmentHandle target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            var snapReference = target.DragConfiguration.Snapping.SnapReference;
            if (snapReference is UnitVector3)
                return ((UnitVector3)snapReference).PerpendicularTo(target.Segment);
            // A vertical segment gets a plane normal to it instead (see SetPerpendicularToleration).
            if (snapReference is Plane3)
                return ((Plane3)snapReference).Normal.ParallelTo(target.Segment);
            return false;
        }

        protected override bool SetPerpendicularToleration(ISegmentHandle target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            UnitVector3 unitCross;
            // The direction is Z crossed with the segment direction, which gives a horizontal line
            // across the segment. For example, a segment along X gives Z × X = Y, so the handle
            // moves along Y through its location. For a vertical segment the cross product has no
            // unit length and TryGetUnitCross fails, so the plane branch is used.
            if (UnitVector3.UnitZ.TryGetUnitCross(target.Segment.Direction, out unitCross))
                target.DragConfiguration.Snapping.SetTolerationBehavior(new Line3(target.Location, unitCross));
            else
                target.DragConfiguration.Snapping.SetTolerationBehavior(new Plane3(target.Segment.Direction, target.Location));
            return true;
        }
    }
}

/*
 * Binds the point toleration tool to IHandle targets by reading and replacing the snap reference
 * in the handle's DragConfiguration.Snapping. The default plane is the horizontal plane (normal
 * UnitZ) through the handle's location. The line option is the vertical line through that
 * location. A custom plane is applied exactly as passed in. Along-line toleration is not
 * overridden, so the base class defaults apply to handles.
 */
using System;
using QuavoVan.Common.Tools;
using Tekla.BIM.DirectManipulation.Services.Drags;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using QuavoVan.Common.Drags;

namespace QuavoVan.Common.Tools
{
    public class SetPointHandleTolerationBehaviorTool : SetPointTolerationBehaviorTool<IHandle>
    {
        protected override Plane3? GetCustomPlane(IHandle target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            // The 'as' cast yields null when the snap reference is missing or is not a plane, and
            // the base class then finds no custom plane.
            return target.DragConfiguration.Snapping.SnapReference as Plane3?;
        }

        protected override bool Is3DToleration(IHandle target)
        {
            return target.Is3DToleration();
        }

        protected override bool IsCustomPlaneToleration(IHandle target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            // The horizontal default plane is also set as a Plane3, so it is excluded here;
            // otherwise the custom-plane button would show as checked for it.
            return target.DragConfiguration.Snapping.SnapReference is Plane3 && !IsDefaultPlaneToleration(target);
        }

        protected override bool IsDefaultPlaneToleration(IHandle target)
        {
            return target.IsXyPlaneToleration();
        }

        protected override bool IsLineToleration(IHandle target)
        {
            return target.IsLineToleration();
        }

        protected override bool Set3DToleration(IHandle target)
        {
            target.DragConfiguration.Snapping.SetTolerationBehavior(TolerationBehaviors.FreeOn(Tekla.BIM.Geometry.CoordinateSystem3.WorkPlane.AsPlane3()));
            return true;
        }

        protected override void SetCustomPlaneToleration(IHandle target, Plane3 plane)
        {
            target.DragConfiguration.Snapping.SetTolerationBehavior(plane);
        }

        protected override bool SetDefaultPlaneToleration(IHandle target)
        {
            // The plane here and the line below are rebuilt from the handle's current Location, so
            // a handle moved since the last call gets a reference through its new position.
            target.DragConfiguration.Snapping.SetTolerationBehavior(new Plane3(UnitVector3.UnitZ, target.Location));
            return true;
        }

        protected override bool SetLineToleration(IHandle target)
        {
            target.DragConfiguration.Snapping.SetTolerationBehavior(new Line3(target.Location, UnitVector3.UnitZ));
            return true;
        }
    }
}

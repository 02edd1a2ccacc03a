/*
 * Switches the drag toleration of a complex loop segment between 3D, longitudinal and
 * perpendicular modes by reading and writing the segment's drag configuration. The base class
 * decides when each query and setter override is called. The setters either switch to 3D
 * toleration or create a restricted toleration behavior and set its segment handle type.
 */
namespace QuavoVan.Common.PolygonManipulation.ContextualTools
{
    using Tekla.BIM.DirectManipulation.Services.Interaction;
    using QuavoVan.Common.PolygonManipulation;
    using QuavoVan.Common.Tools;
    public class SetComplexGeometryTolerationBehaviorTool : SetSegmentTolerationBehaviorTool<LoopComplexSegment>, IContextualTool<LoopComplexSegment>
    {
        /// <summary>
        /// Returns the same id as the plain segment toleration tool, so both tools share that
        /// identity.
        /// </summary>
        protected override System.Guid Id => SetTolerationBehaviorToolBase.SegmentTolerationId;

        /// <summary>
        /// Accelerator keys are not handled for complex segments; this always returns false.
        /// </summary>
        public bool InvokeByAccelerator(LoopNode targetNode, Keys accelerator)
        {
            return false;
        }

        protected override bool Is3DToleration(LoopComplexSegment target)
        {
            return target.Configuration.DragConfiguration.TolerationBehavior.Is3DToleration();
        }

        protected override bool IsLongitudinalToleration(LoopComplexSegment target)
        {
            return target.Configuration.DragConfiguration.TolerationBehavior.IsLongitudinalTolerationForSegment();
        }

        protected override bool IsPerpendicularToleration(LoopComplexSegment target)
        {
            return target.Configuration.DragConfiguration.TolerationBehavior.IsPerpendicularTolerationForSegment();
        }

        protected override bool Set3DToleration(LoopComplexSegment target)
        {
            target.Configuration.DragConfiguration.Set3DToleration();
            return true;
        }

        protected override bool SetLongitudinalToleration(LoopComplexSegment target)
        {
            // Each call creates a restricted behavior, and its segment handle type selects the
            // constraint. The method always reports success, as does the perpendicular setter
            // below.
            target.Configuration.DragConfiguration.CreateRestrictedTolerationBehavior().RestrictedSegmentHandleTolerationType = RestrictedTolerationTypes.Longitudinal;
            return true;
        }

        protected override bool SetPerpendicularToleration(LoopComplexSegment target)
        {
            target.Configuration.DragConfiguration.CreateRestrictedTolerationBehavior().RestrictedSegmentHandleTolerationType = RestrictedTolerationTypes.Perpendicular;
            return true;
        }
    }
}

/*
 * Holds drag settings for loop node handles: a snap step and a toleration behavior, which starts
 * unrestricted. ApplyOn and ApplyTypeChange both write the snap step to the handle first and then
 * hand the handle and polygon to the matching method of the toleration behavior.
 */
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Toolkit;

namespace QuavoVan.Common.PolygonManipulation
{
    public sealed class NodeDragConfiguration
    {
        public NodeDragConfiguration()
        {
            TolerationBehavior = new UnrestrictedTolerationBehaviorSetting();
        }

        public SnapStepType SnapStep { get; set; }

        /// <summary>
        /// Assigning a different setting changes what both Apply methods pass the handle to.
        /// </summary>
        public TolerationBehaviorSetting TolerationBehavior { get; set; }

        public void ApplyOn(IHandle handle, LoopNodeCollection polygon)
        {
            handle.DragConfiguration.Snapping.SnapStep = SnapStep;

            TolerationBehavior.ApplyOn(handle, polygon);
        }

        public void ApplyTypeChange(IHandle handle, LoopNodeCollection polygon)
        {
            handle.DragConfiguration.Snapping.SnapStep = SnapStep;

            TolerationBehavior.ApplyTypeChange(handle, polygon);
        }
    }
}

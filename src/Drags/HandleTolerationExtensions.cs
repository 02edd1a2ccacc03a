using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.Drags
{
    /// <summary>
    /// Reads a handle's toleration behaviour back from the snap reference of its drag configuration.
    /// </summary>
    public static class HandleTolerationExtensions
    {
        /// <summary>
        /// Determines whether the handle moves freely: it has no snap reference.
        /// </summary>
        public static bool Is3DToleration(this IHandle handle)
        {
            return handle.DragConfiguration.Snapping.SnapReference == null;
        }

        /// <summary>
        /// Determines whether the handle is held to a horizontal plane.
        /// </summary>
        public static bool IsXyPlaneToleration(this IHandle handle)
        {
            return handle.DragConfiguration.Snapping.SnapReference is Plane3 plane && plane.Normal.Cross(UnitVector3.UnitZ).Length < 1e-9;
        }

        /// <summary>
        /// Determines whether the handle is held to a line: the snap reference is the line's direction.
        /// </summary>
        public static bool IsLineToleration(this IHandle handle)
        {
            return handle.DragConfiguration.Snapping.SnapReference is UnitVector3;
        }
    }
}

/*
 * Hands the modifying tools their toolbar images as static properties; all eighteen of them
 * delegate to Blank, so they share one helper.
 */
using System.Drawing;

namespace QuavoVan.Common.ToolbarBitmaps
{
    /// <summary>
    /// The toolbar images of the modifying tools. The art is missing, so each image is a blank placeholder of
    /// toolbar size.
    /// </summary>
    internal static class Modify
    {
        /// <summary>
        /// Expression-bodied, so nothing is cached: every read calls Blank again, two reads of
        /// AddVertex give two distinct Bitmap objects, and because Bitmap is disposable each reader
        /// owns the one it gets.
        /// </summary>
        internal static Bitmap AddVertex => Blank();

        internal static Bitmap Chamfer_arc => Blank();

        internal static Bitmap Chamfer_arc_point => Blank();

        internal static Bitmap Chamfer_line => Blank();

        internal static Bitmap Chamfer_line_and_arc => Blank();

        internal static Bitmap Chamfer_none => Blank();

        internal static Bitmap Chamfer_rounding => Blank();

        internal static Bitmap Chamfer_square => Blank();

        internal static Bitmap Chamfer_square_parallel => Blank();

        internal static Bitmap DragLongitudinal => Blank();

        internal static Bitmap DragPerpendicular => Blank();

        internal static Bitmap EnableMidPointHandles => Blank();

        internal static Bitmap SetSnapPlane => Blank();

        internal static Bitmap TolerationBehavior => Blank();

        internal static Bitmap TolerationBehavior1D => Blank();

        internal static Bitmap TolerationBehavior2D => Blank();

        internal static Bitmap TolerationBehavior3D => Blank();

        internal static Bitmap VisibleNonAxisAlignedDimensions => Blank();

        /// <summary>
        /// The 16 by 16 size is set only here, so changing it resizes every image at once.
        /// </summary>
        private static Bitmap Blank() => new Bitmap(16, 16);
    }
}

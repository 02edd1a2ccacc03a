using System.Collections.Generic;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Model;
using CoordinateSystem = Tekla.Structures.Geometry3d.CoordinateSystem;

namespace QuavoVan.Common.ProfileEditing
{
    internal static class PointSolver
    {
        /// <summary>
        /// Used to create preview line points for the line Measurment.
        /// </summary>
        /// <param name="part">Part being reshaped.</param>
        /// <param name="oldEndPoint">The line measurment end point before Modified event.</param>
        /// <param name="oldStartPoint">The line measurment start point before Modified event.</param>
        /// <param name="newEndPoint">The line measurment end point after Modified event.</param>
        /// <param name="newStartPoint">The line measurment start point after Modified event.</param>
        /// <param name="height">Original height of the profile.</param>
        /// <param name="width">Orginal width of he profile.</param>
        /// <param name="projectionDirection">Projection direction of the line.</param>
        /// <returns>Points for the preview line.</returns>
        public static List<Vector3> GetPreviewLinePointsForMeasure(Part part, Vector3 oldEndPoint, Vector3 oldStartPoint, Vector3 newEndPoint,
            Vector3 newStartPoint, double height, double width, UnitVector3 projectionDirection)
        {
            Vector3 start;
            Vector3 end;
            // If both points moved, the end-point change takes priority. If neither moved, null is
            // returned and callers must handle it.
            if (!oldEndPoint.Equivalent(newEndPoint))
            {
                start = oldEndPoint;
                end = newEndPoint;
            }
            else if (!oldStartPoint.Equivalent(newStartPoint))
            {
                start = oldStartPoint;
                end = newStartPoint;
            }
            else
            {
                return null;
            }

            Vector3 startAdjusted;
            Vector3 endAdjusted;
            // Projecting toward −Y offsets the line by the full height along +Y. Any other
            // direction offsets it by the width along −Z.
            if ((-part.ObjectYDirection()).Equivalent(projectionDirection))
            {
                startAdjusted = start + (height * part.ObjectYDirection());
                endAdjusted = end + (height * part.ObjectYDirection());
            }
            else
            {
                startAdjusted = start - (width * part.ObjectZDirection());
                endAdjusted = end - (width * part.ObjectZDirection());
            }

            return new List<Vector3> { start, end, startAdjusted, endAdjusted };
        }

        /// <summary>
        /// Method for calculating point for the preview mesh
        /// </summary>
        /// <param name="part">Profile's part.</param>
        /// <param name="height">Height of the profile.</param>
        /// <param name="width">Width of the profile.</param>
        /// <param name="heightChangeAmount">Amount the height will be changed on the next Modified event.</param>
        /// <param name="widthChangeAmount">Amount the width will be changed on the next Modified event.</param>
        /// <param name="movingPointTag">The vertex's index for the manipulator that invoked the DragOngoing event.</param>
        public static Vector3[] GetPreviewPointsForMovingPoint(Part part, double height, double width, double heightChangeAmount,
            double widthChangeAmount, int movingPointTag)
        {
            Vector3[] origPoints = GetOriginalPoints(part, height, width);
            Vector3 heightChange = heightChangeAmount * part.ObjectYDirection();
            // Corners 0 and 1 are on the +Y side and corners 2 and 3 are on the −Y side, so the
            // height change is mirrored for the bottom corners.
            heightChange *= movingPointTag is 0 or 1 ? 1 : -1;
            Vector3 widthChange = widthChangeAmount * part.ObjectZDirection();
            // Corners 1 and 2 are on the +Z side, so the width change is mirrored for corners 0
            // and 3.
            widthChange *= movingPointTag is 1 or 2 ? 1 : -1;
            // The two neighbours of the moving corner wrap around 0 to 3. For example, tag 0 has
            // neighbours 3 and 1, and tag 3 has neighbours 2 and 0.
            int previousCornerIndex = movingPointTag == 0 ? 3 : movingPointTag - 1;
            int nextCornerIndex = movingPointTag == 3 ? 0 : movingPointTag + 1;

            // The dragged corner takes both changes. Each neighbour takes only the change along
            // the edge it shares, so the preview stays a rectangle.
            origPoints[movingPointTag] += heightChange + widthChange;
            origPoints[previousCornerIndex] += previousCornerIndex % 2 == 0 ? heightChange : widthChange;
            origPoints[nextCornerIndex] += previousCornerIndex % 2 == 0 ? widthChange : heightChange;

            return origPoints;
        }

        /// <summary>
        /// Get manipulator points for the original shape.
        /// </summary>
        /// <param name="part">Profile's part.</param>
        /// <param name="height">Profile's height.</param>
        /// <param name="width">Profile's width.</param>
        /// <returns>Original, un-modified points for the manipulator.</returns>
        private static Vector3[] GetOriginalPoints(Part part, double height, double width)
        {
            CoordinateSystem partCoordinateSystem = part.GetCoordinateSystem();
            // Corners in part-local coordinates at x = 0, in the order (+Y,−Z), (+Y,+Z), (−Y,+Z),
            // (−Y,−Z). The preview index arithmetic depends on this order.
            return new Vector3[]
            {
                new Vector3(0, height / 2, -width / 2).ToGlobal(partCoordinateSystem),
                new Vector3(0, height / 2, width / 2).ToGlobal(partCoordinateSystem),
                new Vector3(0, -height / 2, width / 2).ToGlobal(partCoordinateSystem),
                new Vector3(0, -height / 2, -width / 2).ToGlobal(partCoordinateSystem)
            };
        }
    }
}

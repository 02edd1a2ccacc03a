using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.ProfileEditing
{
    /// <summary>
    /// Used for restricting the handles movement so that weld points don't collapse into each other.
    /// </summary>
    public class CubeLimiter : TolerationLimiter
    {
        private readonly UnitVector3 normal;
        private readonly Vector3 oppositePoint;

        /// <summary>
        /// CubeLimiter constructor.
        /// </summary>
        /// <param name="normal">Normal vector of the limiter line.</param>
        /// <param name="oppositePoint">Position of the original opposite corner.</param>
        public CubeLimiter(UnitVector3 normal, Vector3 oppositePoint)
        {
            this.normal = normal;
            this.oppositePoint = oppositePoint;
        }

        /// <summary>
        /// Determines whether the toleration for a handle is permitted.
        /// </summary>
        /// <param name="originalPosition">Handle's original position.</param>
        /// <param name="lastLegalToleratedPosition">Handle's last legal tolerated position.</param>
        /// <param name="toleratedPosition">Tolerated handle position.</param>
        /// <param name="limitedPosition">Limited position.</param>
        /// <returns>TRUE, if the movement is permitted, FALSE otherwise.</returns>
        public override bool IsInBounds(Vector3 originalPosition, Vector3 lastLegalToleratedPosition, Vector3 toleratedPosition,
            out Vector3 limitedPosition)
        {
            // Signed distance the handle has moved along the normal from its original position.
            double toleratedDistance = (toleratedPosition - originalPosition).Dot(normal);
            // Adding 1 keeps the handle at least one unit short of the opposite corner along the
            // normal. For example, if the opposite corner is at −50, the handle can go no lower
            // than −49.
            double distanceBetweenOppositeCorners = (oppositePoint - originalPosition).Dot(normal) + 1;

            // Any movement below that bound is clamped onto the bound, and the limiter reports
            // false.
            if (toleratedDistance < distanceBetweenOppositeCorners)
            {
                limitedPosition = originalPosition + (distanceBetweenOppositeCorners * normal);
                return false;
            }

            limitedPosition = toleratedPosition;
            return true;
        }
    }
}

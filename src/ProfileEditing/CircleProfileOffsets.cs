/*
 * Turns an offset given as Y and Z components into a vector along the given Y and Z axes. The
 * beam's position rotation decides which axis each component goes on and with what sign, and a
 * separate table is used for middle depth. A null beam gives a zero vector. GetCenterPointOffset
 * uses the middle-depth table only for pad footings, while GetProfileOffset uses it for any beam
 * at middle depth.
 */
using Tekla.Common.Geometry;
using Tekla.Structures.Model;

namespace QuavoVan.Common.ProfileEditing
{
    /// <summary>
    /// Class to check offsets of beam to get correct output.
    /// </summary>
    public class CircleProfileOffsets
    {
        /// <summary>
        /// Method to get the offset of the center point.
        /// </summary>
        /// <param name="beam">Beam part.</param>
        /// <param name="positionOffset">Position offset.</param>
        /// <param name="axisY">Axis Y.</param>
        /// <param name="axisZ">Axis Z.</param>
        /// <returns>Center Point Offset.</returns>
        public static Vector3 GetCenterPointOffset(Beam beam, Vector3 positionOffset, UnitVector3 axisY, UnitVector3 axisZ)
        {
            // Stays the zero vector when the beam is null.
            Vector3 centerPointOffset = new Vector3();

            if (beam == null)
            {
                return centerPointOffset;
            }

            // Beams that are not pad footings always use the common table, even at middle depth.
            if (beam.Type.Equals(Beam.BeamTypeEnum.PAD_FOOTING))
            {
                if (beam.Position.Depth.Equals(Position.DepthEnum.MIDDLE))
                {
                    centerPointOffset = GetOffsetToBeAppliedForMiddleDepth(beam.Position.Rotation, positionOffset, axisY, axisZ);
                }
                else
                {
                    centerPointOffset = GetCommonProfileOffset(beam.Position.Rotation, positionOffset, axisY, axisZ);
                }
            }
            else
            {
                centerPointOffset = GetCommonProfileOffset(beam.Position.Rotation, positionOffset, axisY, axisZ);
            }

            return centerPointOffset;
        }

        /// <summary>
        /// Method to get the profile offset.
        /// </summary>
        /// <param name="beam">Beam part.</param>
        /// <param name="profileOffset">The profile offset.</param>
        /// <param name="axisY">Axis Y.</param>
        /// <param name="axisZ">Axis Z.</param>
        /// <returns>Profile Offset.</returns>
        public static Vector3 GetProfileOffset(Beam beam, Vector3 profileOffset, UnitVector3 axisY, UnitVector3 axisZ)
        {
            if (beam != null)
            {
                return beam.Position.Depth.Equals(Position.DepthEnum.MIDDLE)
                    ? GetOffsetToBeAppliedForMiddleDepth(beam.Position.Rotation, profileOffset, axisY, axisZ)
                    : GetCommonProfileOffset(beam.Position.Rotation, profileOffset, axisY, axisZ);
            }
            else
            {
                return new Vector3();
            }
        }

        /// <summary>
        /// Compared with the common table, only the sign of the offset.Y term differs. With offset
        /// (0, 10, 5) and TOP, common gives 5·axisZ + 10·axisY and this gives 5·axisZ − 10·axisY.
        /// offset.X is ignored, and any other rotation gives zero.
        /// </summary>
        private static Vector3 GetOffsetToBeAppliedForMiddleDepth(Position.RotationEnum positionRotation, Vector3 offset, UnitVector3 axisY, UnitVector3 axisZ)
        {
            return positionRotation switch
            {
                Position.RotationEnum.TOP => (offset.Z * axisZ) - (offset.Y * axisY),
                Position.RotationEnum.BELOW => -(offset.Z * axisZ) + (offset.Y * axisY),
                Position.RotationEnum.BACK => (offset.Y * axisZ) + (offset.Z * axisY),
                Position.RotationEnum.FRONT => -(offset.Y * axisZ) - (offset.Z * axisY),
                _ => Vector3.Zero,
            };
        }

        /// <summary>
        /// For BACK and FRONT the components swap axes: offset.Y is placed on axisZ and offset.Z on
        /// axisY.
        /// </summary>
        private static Vector3 GetCommonProfileOffset(Position.RotationEnum positionRotation, Vector3 offset, UnitVector3 axisY, UnitVector3 axisZ)
        {
            return positionRotation switch
            {
                Position.RotationEnum.TOP => (offset.Z * axisZ) + (offset.Y * axisY),
                Position.RotationEnum.BELOW => -(offset.Z * axisZ) - (offset.Y * axisY),
                Position.RotationEnum.BACK => -(offset.Y * axisZ) + (offset.Z * axisY),
                Position.RotationEnum.FRONT => (offset.Y * axisZ) - (offset.Z * axisY),
                _ => new Vector3(),
            };
        }
    }
}

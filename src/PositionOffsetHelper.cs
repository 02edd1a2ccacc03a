/*
 * Converts a Tekla Position (rotation, depth, plane and their numeric offsets) and a profile's
 * extrema into two offset vectors, then into an oriented box, an offset and a coordinate system.
 * GetProfileAndPositionOffsets takes the profile height from the Y extent and the width from the Z
 * extent. It then dispatches on Rotation to one per-rotation method, which fills a profile offset
 * (half sizes) and a position offset (the numeric Depth and Plane offsets) through shared depth
 * and plane helpers. The two Set...ExtremaValues methods rotate the position offset by the given
 * sine and cosine, pass unit points through TransformWithPositionValues to get an origin and axes,
 * and return them with a box fixed at the origin. One-point input rotates about Y and two-point
 * input rotates about X.
 */
using System;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common
{
    internal static class PositionOffsetHelper
    {
        /// <summary>
        /// Both outputs are always assigned, because every branch below, including the default,
        /// calls a method that sets them before returning.
        /// </summary>
        internal static void GetProfileAndPositionOffsets(this Position item, InputPointType inputPointType, Vector3 minPoint, Vector3 maxPoint, out Vector3 profileOffset, out Vector3 positionOffset)
        {
            // Height is the Y extent and width the Z extent, so min (0,-50,-30) and max
            // (1000,50,30) give height 100 and width 60; the X extent plays no part in the
            // offsets.
            var profileHeight = maxPoint.Y - minPoint.Y;
            var profileWidth = maxPoint.Z - minPoint.Z;

            switch (item.Rotation)
            {
                case Position.RotationEnum.TOP:
                    item.GetProfileAndPositionOffsetsForTopRotation(inputPointType, profileHeight, profileWidth, out profileOffset, out positionOffset);
                    break;
                case Position.RotationEnum.BELOW:
                    item.GetProfileAndPositionOffsetsForBelowRotation(inputPointType, profileHeight, profileWidth, out profileOffset, out positionOffset);
                    break;
                case Position.RotationEnum.FRONT:
                    item.GetProfileAndPositionOffsetsForFrontRotation(inputPointType, profileHeight, profileWidth, out profileOffset, out positionOffset);
                    break;
                // Catches BACK and any other rotation value.
                default:
                    item.GetProfileAndPositionOffsetsForBackRotation(inputPointType, profileHeight, profileWidth, out profileOffset, out positionOffset);
                    break;
            }
        }

        /// <summary>
        /// One-point case: points are rotated in the XZ plane, so Y coordinates pass through
        /// unchanged.
        /// </summary>
        internal static void SetSingleInputPointExtremaValues(Position item, Vector3 minPoint, Vector3 maxPoint, double sine, double cosine, out OBB extremaBox, out Vector3 extremaOffset, out CoordinateSystem3 extremaCoordinateSystem)
        {
            item.GetProfileAndPositionOffsets(InputPointType.OnePoint, minPoint, maxPoint, out var profileOffset, out var positionOffset);

            // The position offset is rotated by the same angle here, while
            // TransformWithPositionValues adds it after its own rotation, so it lands in the
            // rotated frame; dropping Y loses nothing because the one-point branches only fill X
            // and Z.
            positionOffset = new Vector3(positionOffset.X * cosine + positionOffset.Z * sine, 0, positionOffset.Z * cosine - positionOffset.X * sine);

            var coordinateSystemOrigin = Vector3.Zero;
            // The origin becomes the rotated profile offset plus the rotated position offset, e.g.
            // sine 0, cosine 1, profile (-50,0,0) and position (-10,0,0) give (-60,0,0).
            TransformWithPositionValues(profileOffset, positionOffset, sine, cosine, ref coordinateSystemOrigin, InputPointType.OnePoint);

            var coordinateSystemPointY = new Vector3(0, -1, 0);
            TransformWithPositionValues(profileOffset, positionOffset, sine, cosine, ref coordinateSystemPointY, InputPointType.OnePoint);
            // Subtracting the transformed origin cancels both offsets, leaving only the rotated
            // direction; rotation about Y keeps Y, so this axis is (0,-1,0) at any angle.
            var normalizedAxisY = (coordinateSystemPointY - coordinateSystemOrigin).GetNormalized();

            var coordinateSystemPointZ = new Vector3(0, 0, -1);
            TransformWithPositionValues(profileOffset, positionOffset, sine, cosine, ref coordinateSystemPointZ, InputPointType.OnePoint);
            var normalizedAxisZ = (coordinateSystemPointZ - coordinateSystemOrigin).GetNormalized();

            var coordinateSystemPointX = new Vector3(1, 0, 0);
            TransformWithPositionValues(profileOffset, positionOffset, sine, cosine, ref coordinateSystemPointX, InputPointType.OnePoint);
            // (1,0,0) becomes (cosine, 0, -sine); with sine 1 and cosine 0 that is (0,0,-1).
            var normalizedAxisX = (coordinateSystemPointX - coordinateSystemOrigin).GetNormalized();

            var boundingBoxWidth = maxPoint.X - minPoint.X;
            var boundingBoxHeight = maxPoint.Y - minPoint.Y;
            var boundingBoxDepth = maxPoint.Z - minPoint.Z;

            // The box is centred at the origin on fixed axes, with sizes taken from the X, Y and Z
            // extents in that order; extrema (0,-50,-30) to (1000,50,30) give 1000, 100 and 60.
            extremaBox = new OBB(
                new Point(0, 0, 0),
                new Vector(0, -1, 0),
                new Vector(0, 0, -1),
                new Vector(1, 0, 0),
                boundingBoxWidth, boundingBoxHeight, boundingBoxDepth);
            // Minimum corner (0,-50,-30) gives offset (0,50,30), which moves that corner to zero.
            extremaOffset = -1 * minPoint; //EXTREMA BOX MOVED TO BE CENTER POINT AND ADD NOW EXTREMA OFFSET TO IT
            // -normalizedAxisY is always (0,1,0); at zero angle the other two axes are (0,0,-1)
            // and (-cosine,0,sine) = (-1,0,0), and other angles rotate these about Y.
            extremaCoordinateSystem = new CoordinateSystem3(coordinateSystemOrigin, -normalizedAxisY, normalizedAxisZ, -normalizedAxisX);
        }

        /// <summary>
        /// Two-point case: points are rotated in the YZ plane, so X coordinates pass through
        /// unchanged.
        /// </summary>
        internal static void SetTwoInputPointsExtremaValues(Position item, Vector3 minPoint, Vector3 maxPoint, double sine, double cosine, out OBB extremaBox, out Vector3 extremaOffset, out CoordinateSystem3 extremaCoordinateSystem)
        {
            item.GetProfileAndPositionOffsets(InputPointType.TwoPoints, minPoint, maxPoint, out var profileOffset, out var positionOffset);
            // Rotated like the points so that it is added in the rotated frame; dropping X loses
            // nothing, because every two-point branch fills only Y and Z.
            positionOffset = new Vector3(0, positionOffset.Y * cosine - positionOffset.Z * sine, positionOffset.Y * sine + positionOffset.Z * cosine);

            var coordinateSystemOrigin = Vector3.Zero;
            TransformWithPositionValues(profileOffset, positionOffset, sine, cosine, ref coordinateSystemOrigin, InputPointType.TwoPoints);

            var coordinateSystemPointX = new Vector3(1, 0, 0);
            TransformWithPositionValues(profileOffset, positionOffset, sine, cosine, ref coordinateSystemPointX, InputPointType.TwoPoints);
            // Rotation about X keeps X, so this axis is (1,0,0) at any angle.
            var normalizedAxisX = (coordinateSystemPointX - coordinateSystemOrigin).GetNormalized();

            var coordinateSystemPointZ = new Vector3(0, 0, -1);
            TransformWithPositionValues(profileOffset, positionOffset, sine, cosine, ref coordinateSystemPointZ, InputPointType.TwoPoints);
            // (0,0,-1) becomes (0, sine, -cosine), and the Y point below becomes (0, cosine,
            // sine).
            var normalizedAxisZ = (coordinateSystemPointZ - coordinateSystemOrigin).GetNormalized();

            var coordinateSystemPointY = new Vector3(0, 1, 0);
            TransformWithPositionValues(profileOffset, positionOffset, sine, cosine, ref coordinateSystemPointY, InputPointType.TwoPoints);
            var normalizedAxisY = (coordinateSystemPointY - coordinateSystemOrigin).GetNormalized();

            var boundingBoxWidth = maxPoint.X - minPoint.X;
            var boundingBoxHeight = maxPoint.Y - minPoint.Y;
            var boundingBoxDepth = maxPoint.Z - minPoint.Z;

            extremaBox = new OBB(
                new Point(0, 0, 0),
                new Vector(1, 0, 0),
                new Vector(0, 0, -1),
                new Vector(0, 1, 0),
                boundingBoxWidth, boundingBoxHeight, boundingBoxDepth);
            extremaOffset = -1 * minPoint; //EXTREMA BOX MOVED TO BE CENTER POINT AND ADD NOW EXTREMA OFFSET TO IT
            // With sine 0 and cosine 1 the axes are (1,0,0), (0,0,-1) and (0,1,0), matching the
            // box axes above.
            extremaCoordinateSystem = new CoordinateSystem3(coordinateSystemOrigin, normalizedAxisX, normalizedAxisZ, normalizedAxisY);
        }

        internal static double GetRotationAngleInRadians(this Position item)
        {
            // RotationOffset is in degrees; e.g. BACK with RotationOffset 30 gives 30 + 90 = 120
            // degrees, about 2.094 radians.
            var angle = item.RotationOffset * Math.PI / 180;

            // TOP and any value not listed add no turn.
            switch (item.Rotation)
            {
                case Position.RotationEnum.FRONT:
                    angle -= Math.PI / 2; //angle -90
                    break;
                case Position.RotationEnum.BACK:
                    angle += Math.PI / 2; //angle +90
                    break;
                case Position.RotationEnum.BELOW:
                    angle += Math.PI; //angle +180
                    break;
            }

            return angle;
        }

        /// <summary>
        /// One-point depth acts along X and uses the Y extent; with height 200, FRONT moves the
        /// profile by -100 and BEHIND by +100. BEHIND also flips the sign of DepthOffset, and an
        /// unlisted Depth leaves both offsets at zero.
        /// </summary>
        private static void GetProfileAndPositionOffsetsForTopRotation(this Position item, InputPointType inputPointType, double height, double width, out Vector3 profileOffset, out Vector3 positionOffset)
        {
            profileOffset = new Vector3();
            positionOffset = new Vector3();
            if (inputPointType == InputPointType.OnePoint)
            {
                switch (item.Depth)
                {
                    case Position.DepthEnum.MIDDLE:
                        positionOffset += new Vector3(-item.DepthOffset, 0, 0);
                        break;
                    case Position.DepthEnum.FRONT:
                        profileOffset += new Vector3(-height / 2, 0, 0);
                        positionOffset += new Vector3(-item.DepthOffset, 0, 0);
                        break;
                    case Position.DepthEnum.BEHIND:
                        profileOffset += new Vector3(+height / 2, 0, 0);
                        positionOffset += new Vector3(item.DepthOffset, 0, 0);
                        break;
                }
            }
            else
            {
                // For two points, depth moves along Y instead of X.
                item.ApplyDepthValueForTopOrBelowRotationTwoPoints(height, ref positionOffset, ref profileOffset);
            }

            // Plane offsets act along Z for both point counts.
            item.ApplyPlaneValueForTopOrBelowRotation(width, ref positionOffset, ref profileOffset);
        }

        //TOP & BELOW ROTATION SPECIAL METHODS
        private static void ApplyDepthValueForTopOrBelowRotationTwoPoints(this Position item, double height, ref Vector3 positionOffset, ref Vector3 profileOffset)
        {
            // Shared by top and below; with height 200, FRONT adds +100 to the profile Y and
            // BEHIND -100, and BEHIND negates DepthOffset.
            switch (item.Depth)
            {
                case Position.DepthEnum.MIDDLE:
                    positionOffset += new Vector3(0, item.DepthOffset, 0);
                    break;
                case Position.DepthEnum.FRONT:
                    profileOffset += new Vector3(0, height / 2, 0);
                    positionOffset += new Vector3(0, item.DepthOffset, 0);
                    break;
                case Position.DepthEnum.BEHIND:
                    profileOffset += new Vector3(0, -height / 2, 0);
                    positionOffset += new Vector3(0, -item.DepthOffset, 0);
                    break;
            }
        }

        private static void ApplyPlaneValueForTopOrBelowRotation(this Position item, double width, ref Vector3 positionOffset, ref Vector3 profileOffset)
        {
            // With width 60, LEFT adds -30 to the profile Z and RIGHT +30; MIDDLE and LEFT apply
            // -PlaneOffset and RIGHT applies +PlaneOffset.
            switch (item.Plane)
            {
                case Position.PlaneEnum.MIDDLE:
                    positionOffset += new Vector3(0, 0, -item.PlaneOffset);
                    break;
                case Position.PlaneEnum.LEFT:
                    profileOffset += new Vector3(0, 0, -width / 2);
                    positionOffset += new Vector3(0, 0, -item.PlaneOffset);
                    break;
                case Position.PlaneEnum.RIGHT:
                    profileOffset += new Vector3(0, 0, width / 2);
                    positionOffset += new Vector3(0, 0, item.PlaneOffset);
                    break;
            }
        }

        private static void GetProfileAndPositionOffsetsForBelowRotation(this Position item, InputPointType inputPointType, double height, double width, out Vector3 profileOffset, out Vector3 positionOffset)
        {
            profileOffset = new Vector3();
            positionOffset = new Vector3();

            // The one-point depth signs here are the reverse of the top case.
            if (inputPointType == InputPointType.OnePoint)
            {
                switch (item.Depth)
                {
                    case Position.DepthEnum.MIDDLE:
                        positionOffset += new Vector3(item.DepthOffset, 0, 0);
                        break;
                    case Position.DepthEnum.FRONT:
                        profileOffset += new Vector3(height / 2, 0, 0);
                        positionOffset += new Vector3(item.DepthOffset, 0, 0);
                        break;
                    case Position.DepthEnum.BEHIND:
                        profileOffset += new Vector3(-height / 2, 0, 0);
                        positionOffset += new Vector3(-item.DepthOffset, 0, 0);
                        break;
                }
            }
            else
            {
                item.ApplyDepthValueForTopOrBelowRotationTwoPoints(height, ref positionOffset, ref profileOffset);
            }

            //TOP & BELOW ROTATION..
            item.ApplyPlaneValueForTopOrBelowRotation(width, ref positionOffset, ref profileOffset);

            //BELOW ROTATION
            profileOffset = new Vector3(profileOffset.X, -profileOffset.Y, -profileOffset.Z);
            // Combined with the reversed X signs above, every below offset is the exact negation
            // of the top offset for the same Position and input, e.g. top profile (0,100,-30)
            // becomes (0,-100,30).
            positionOffset = new Vector3(positionOffset.X, -positionOffset.Y, -positionOffset.Z);
        }

        /// <summary>
        /// Depth acts along Z using the Z extent (width) for both point counts; plane acts along X
        /// for one point and along Y for two points, using the Y extent (height).
        /// </summary>
        private static void GetProfileAndPositionOffsetsForFrontRotation(this Position item, InputPointType inputPointType, double height, double width, out Vector3 profileOffset, out Vector3 positionOffset)
        {
            profileOffset = new Vector3();
            positionOffset = new Vector3();

            item.ApplyDepthValueForFrontOrBackRotation(width, ref positionOffset, ref profileOffset);

            if (inputPointType == InputPointType.OnePoint)
            {
                item.ApplyPlaneValueForFrontOrBackRotationOnePoint(height, ref positionOffset, ref profileOffset);
            }
            else
            {
                item.ApplyPlaneValueForFrontOrBackRotationTwoPoints(height, ref positionOffset, ref profileOffset);
            }
        }

        //FRONT & BACK ROTATION
        private static void GetProfileAndPositionOffsetsForBackRotation(this Position item, InputPointType inputPointType,
            double height, double width, out Vector3 profileOffset, out Vector3 positionOffset)
        {
            profileOffset = new Vector3();
            positionOffset = new Vector3();

            // The depth signs in this switch are the reverse of
            // ApplyDepthValueForFrontOrBackRotation.
            if (inputPointType == InputPointType.OnePoint)
            {
                switch (item.Depth)
                {
                    case Position.DepthEnum.MIDDLE:
                        positionOffset += new Vector3(0, 0, -item.DepthOffset);
                        break;
                    case Position.DepthEnum.FRONT:
                        profileOffset += new Vector3(0, 0, -width / 2);
                        positionOffset += new Vector3(0, 0, -item.DepthOffset);
                        break;
                    case Position.DepthEnum.BEHIND:
                        profileOffset += new Vector3(0, 0, +width / 2);
                        positionOffset += new Vector3(0, 0, +item.DepthOffset);
                        break;
                }

                item.ApplyPlaneValueForFrontOrBackRotationOnePoint(height, ref positionOffset, ref profileOffset);

                // Only X and Y are negated; Z keeps the reversed depth signs. Together these make
                // the one-point back result the exact negation of the front result.
                profileOffset = new Vector3(-profileOffset.X, -profileOffset.Y, +profileOffset.Z);
                positionOffset = new Vector3(-positionOffset.X, -positionOffset.Y, +positionOffset.Z);
            }
            else
            {
                item.ApplyDepthValueForFrontOrBackRotation(width, ref positionOffset, ref profileOffset);
                item.ApplyPlaneValueForFrontOrBackRotationTwoPoints(height, ref positionOffset, ref profileOffset);
                // X is always zero for two points, so negating Y and Z makes the back result the
                // negation of the front one, e.g. front profile (0,100,30) becomes (0,-100,-30).
                profileOffset = new Vector3(profileOffset.X, -profileOffset.Y, -profileOffset.Z);
                positionOffset = new Vector3(positionOffset.X, -positionOffset.Y, -positionOffset.Z);
            }
        }

        //FRONT & BACK ROTATION SPECIAL METHODS
        private static void ApplyDepthValueForFrontOrBackRotation(this Position item, double width, ref Vector3 positionOffset, ref Vector3 profileOffset)
        {
            // With width 60, FRONT adds +30 to the profile Z and BEHIND -30; BEHIND also negates
            // DepthOffset.
            switch (item.Depth)
            {
                case Position.DepthEnum.MIDDLE:
                    positionOffset += new Vector3(0, 0, item.DepthOffset);
                    break;
                case Position.DepthEnum.FRONT:
                    profileOffset += new Vector3(0, 0, width / 2);
                    positionOffset += new Vector3(0, 0, item.DepthOffset);
                    break;
                case Position.DepthEnum.BEHIND:
                    profileOffset += new Vector3(0, 0, -width / 2);
                    positionOffset += new Vector3(0, 0, -item.DepthOffset);
                    break;
            }
        }

        private static void ApplyPlaneValueForFrontOrBackRotationOnePoint(this Position item, double height, ref Vector3 positionOffset, ref Vector3 profileOffset)
        {
            // With height 200, LEFT adds -100 to the profile X and RIGHT +100; MIDDLE and LEFT
            // apply -PlaneOffset and RIGHT applies +PlaneOffset.
            switch (item.Plane)
            {
                case Position.PlaneEnum.MIDDLE:
                    positionOffset += new Vector3(-item.PlaneOffset, 0, 0);
                    break;
                case Position.PlaneEnum.LEFT:
                    profileOffset += new Vector3(-height / 2, 0, 0);
                    positionOffset += new Vector3(-item.PlaneOffset, 0, 0);
                    break;
                case Position.PlaneEnum.RIGHT:
                    profileOffset += new Vector3(height / 2, 0, 0);
                    positionOffset += new Vector3(item.PlaneOffset, 0, 0);
                    break;
            }

        }

        private static void ApplyPlaneValueForFrontOrBackRotationTwoPoints(this Position item, double height, ref Vector3 positionOffset, ref Vector3 profileOffset)
        {
            // Acts along Y with signs reversed from the one-point helper: with height 200, LEFT
            // adds +100 and RIGHT -100.
            switch (item.Plane)
            {
                case Position.PlaneEnum.MIDDLE:
                    positionOffset += new Vector3(0, item.PlaneOffset, 0);
                    break;
                case Position.PlaneEnum.LEFT:
                    profileOffset += new Vector3(0, height / 2, 0);
                    positionOffset += new Vector3(0, item.PlaneOffset, 0);
                    break;
                case Position.PlaneEnum.RIGHT:
                    profileOffset += new Vector3(0, -height / 2, 0);
                    positionOffset += new Vector3(0, -item.PlaneOffset, 0);
                    break;
            }
        }

        /// <summary>
        /// The order matters: the profile offset is added before the rotation and so is rotated,
        /// while the position offset is added after it. The result is a pure rotation only when
        /// sine squared plus cosine squared equals 1.
        /// </summary>
        private static void TransformWithPositionValues(Vector3 profileOffset, Vector3 positionOffset, double sine, double cosine, ref Vector3 point, InputPointType inputPointType)
        {
            point = point + profileOffset;
            if (inputPointType == InputPointType.OnePoint)
            {
                point = new Vector3(point.X * cosine + point.Z * sine, point.Y, point.Z * cosine - point.X * sine);
            }
            else
            {
                // Rotation about X: sine 1, cosine 0 maps (0,1,0) to (0,0,1).
                point = new Vector3(point.X, point.Y * cosine - point.Z * sine, point.Y * sine + point.Z * cosine);
            }

            point = point + positionOffset;
        }
    }
}

/*
 * Edits a contour plate when one of its faces is moved. Moving a top or bottom face changes the
 * thickness written in the profile string, and may also shift the whole contour depending on the
 * depth position. Moving a side face moves the matching contour edge. The constructor splits the
 * profile into a prefix and a numeric thickness, and computes the plate's up direction from its
 * coordinate system. It then sorts the given faces' points into top and bottom lists, which the
 * extension methods use to classify faces. All changes are made on the plate object passed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using static Tekla.Structures.Model.Position;
using Point = Tekla.Structures.Geometry3d.Point;

namespace QuavoVan.Common.PlateModification
{
	public class ContourPlateModifier
    {
        /// <summary>
        /// Mutated in place by the translate methods; this class never inserts or modifies it in
        /// the model.
        /// </summary>
        private readonly ContourPlate plate;
        /// <summary>
        /// Parsed once here. Every thickness change is computed from this starting value, not from
        /// the result of an earlier TranslateFace call on the same instance.
        /// </summary>
        private readonly double profileValue;
        /// <summary>
        /// Stays empty when the profile string starts with a digit.
        /// </summary>
        private readonly string profilePrefix = string.Empty;
        private readonly UnitVector3 upsideDirection;

        public ContourPlateModifier(ContourPlate plate, ICollection<Face3> faces)
        {
            this.plate = plate;

            var digits = new [] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};
            // The profile string is split at its first digit into a prefix and a numeric
            // thickness, e.g. "PL20" gives prefix "PL" and value 20. With no digit, the value is
            // empty and the parse check refuses it.
            var digitIndex = plate.Profile.ProfileString.IndexOfAny(digits);
            var value = digitIndex < 0 ? string.Empty : plate.Profile.ProfileString.Substring(digitIndex);
            if (digitIndex > 0) profilePrefix = plate.Profile.ProfileString.Substring(0, digitIndex);
            // Invariant culture makes "PL12.5" parse as 12.5 in any locale. Everything from the
            // first digit on must parse as a number, so "PL20X" is rejected.
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out profileValue))
            {
                throw new ArgumentException("The profile string of the given contour plate cannot be parsed.");
            }
            CoordinateSystem cs = plate.GetCoordinateSystem();
            // The cross product of the plate's X and Y axes, normalized, is the direction that
            // separates top faces from bottom faces.
            upsideDirection = (cs.AxisX.Cross(cs.AxisY)).ToUnitVector3();
            // Must run after upsideDirection is set, because the sorting depends on it.
            StoreContourPoints(faces);
        }

        /// <summary>
        /// Points of the faces whose normals point against the up direction. Empty if no faces were
        /// given.
        /// </summary>
        public IList<Vector3> BottomPoints { get; private set; }

        /// <summary>
        /// Points of the faces whose normals point along the up direction. Empty if no faces were
        /// given.
        /// </summary>
        public IList<Vector3> TopPoints { get; private set; }

        public bool TranslateFace(Face3 face, Vector3 translation, DepthEnum depthPosition)
        {
            // A zero translation reports no change and leaves the plate untouched.
            if (translation.ZeroVector())
            {
                return false;
            }

            var isModified = false;

            // A face whose plane holds both top and bottom points is neither a top nor a bottom
            // face, and falls through to the side-edge path.
            if (this.IsBottomFace(face))
            {
                ModifyProfileFromBottom(translation, depthPosition);
                isModified = true;
            }
            else if (this.IsTopFace(face))
            {
                ModifyProfileFromTop(translation, depthPosition);
                isModified = true;
            }
            else
            {
                var contourPoints = plate.Contour.ContourPoints.ToVector3List();
                var indices = GetContourEdgePointIndices(face, contourPoints);
                // Only a side face that lies on a found contour edge moves anything. Otherwise the
                // method returns false.
                if (indices.Count == 2)
                {
                    MoveLikeASegment(indices[0], indices[1], translation);
                    isModified = true;
                }
            }

            return isModified;
        }

        /// <summary>
        /// The moved end is placed where the translated selected edge's line comes closest to the
        /// neighbouring edge's line, so the neighbouring edge keeps its direction and only changes
        /// length.
        /// </summary>
        private static Vector3 Offset(Vector3 point, Segment3 selectedSegment, Segment3 otherSegment, Vector3 translation)
        {
            var translatedSegmentLine = selectedSegment.Translate(translation).AsLine3();
            var line = otherSegment.AsLine3();
            if (translatedSegmentLine.ParallelTo(line))
            {
                // just translate which is the final closest point
                return point + translation;
            }

            // calculate the offset manually
            return DistanceLine3.ClosestPointTo(translatedSegmentLine, line);
        }

        /// <summary>
        /// Checks each pair of consecutive contour points, including last to first, and keeps only
        /// pairs whose two points both lie in the face plane. Returns the two indices of the best
        /// pair, or an empty list.
        /// </summary>
        private static List<int> GetContourEdgePointIndices(Face3 face, IList<Vector3> contourPoints)
        {
            int firstPointIndex = -1;
            int secondPointIndex = -1;
            double firstPointDistance = double.MaxValue;
            double secondPointDistance = double.MaxValue;
            for (var i = 0; i < contourPoints.Count; i++)
            {
                var nextIndex = i + 1 == contourPoints.Count ? 0 : i + 1;
                var currentPoint = contourPoints[i];
                var nextPoint = contourPoints[nextIndex];

                if (face.Plane.Contains(currentPoint, GeometryTolerance.Model) && 
                    face.Plane.Contains(nextPoint, GeometryTolerance.Model))
                {
                    var currentDistance = face.DistanceTo(currentPoint);
                    var nextDistance = face.DistanceTo(nextPoint);

                    // Both distances must beat the best so far. A pair that is closer at only one
                    // end is skipped.
                    if (currentDistance < firstPointDistance && nextDistance < secondPointDistance)
                    {
                        firstPointIndex = i;
                        secondPointIndex = nextIndex;

                        firstPointDistance = currentDistance;
                        secondPointDistance = nextDistance;
                    }
                }
            }

            if (firstPointIndex >= 0 && secondPointIndex >= 0)
            {
                return new List<int>() {firstPointIndex, secondPointIndex};
            }

            return new List<int>();
        }

        private void StoreContourPoints(ICollection<Face3> faces)
        {
            TopPoints = new List<Vector3>();
            BottomPoints = new List<Vector3>();

            if (faces != null && faces.Count > 0)
            {
                foreach (var face in faces)
                {
                    // A face whose normal has a positive component along the up direction, beyond
                    // the small tolerance, is a top face.
                    if (face.Normal.Dot(upsideDirection) > 0.0001)
                    {
                        foreach (var point in face.Points)
                        {
                            TopPoints.Add(point);
                        }
                        continue;
                    }

                    // Here the dot product is at most the tolerance, so this catches normals
                    // pointing down. Side faces, almost perpendicular to the up direction, go into
                    // neither list.
                    if (Math.Abs(face.Normal.Dot(upsideDirection)) > 0.0001)
                    {
                        foreach (var point in face.Points)
                        {
                            BottomPoints.Add(point);
                        }
                    }
                }
            }
        }

        private void MoveLikeASegment(int firstPointIndex, int secondPointIndex, Vector3 translation)
        {
            var firstContourPoint = GetContourPoint(firstPointIndex);
            var secondContourPoint = GetContourPoint(secondPointIndex);
            var firstPoint = firstContourPoint.ToVector3();
            // The neighbour indices can be -1 or Count; GetContourPoint wraps those to the last or
            // first point.
            var preFirstPoint = GetContourPoint(firstPointIndex - 1).ToVector3();
            var secondPoint = secondContourPoint.ToVector3();
            var postSecondPoint = GetContourPoint(secondPointIndex + 1).ToVector3();

            var selectedSegment = new Segment3(firstPoint, secondPoint);
            Vector3 firstMovedPoint = Offset(firstPoint, selectedSegment, new Segment3(preFirstPoint, firstPoint), translation);
            Vector3 secondMovedPoint = Offset(secondPoint, selectedSegment, new Segment3(secondPoint, postSecondPoint), translation);

            // The new coordinates are set on the contour point objects and then stored back at
            // their indices.
            firstContourPoint.SetPoint(firstMovedPoint.ToPoint());
            secondContourPoint.SetPoint(secondMovedPoint.ToPoint());

            plate.Contour.ContourPoints[firstPointIndex] = firstContourPoint;
            plate.Contour.ContourPoints[secondPointIndex] = secondContourPoint;
        }

        /// <summary>
        /// The thickness change is the projection of the translation on the up direction. For
        /// example, with "PL20" and a top face moved 5 up, the profile becomes "PL25". BEHIND
        /// shifts the contour by the full translation, MIDDLE by half, and any other depth leaves
        /// the contour in place.
        /// </summary>
        private void ModifyProfileFromTop(Vector3 translation, DepthEnum depthPosition)
        {
            switch (depthPosition)
            {
                case DepthEnum.BEHIND:
                    plate.Contour.ContourPoints.Translate(translation);
                    break;
                case DepthEnum.MIDDLE:
                    plate.Contour.ContourPoints.Translate(translation / 2);
                    break;
            }
            plate.Profile.ProfileString = profilePrefix + (profileValue + translation.Dot(upsideDirection)).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Moving the bottom face down by 5 gives a dot product of -5, so "PL20" becomes "PL25".
        /// FRONT shifts the contour by the full translation, MIDDLE by half, and other depths leave
        /// it in place.
        /// </summary>
        private void ModifyProfileFromBottom(Vector3 translation, DepthEnum depthPosition)
        {
            switch (depthPosition)
            {
                case DepthEnum.FRONT:
                    plate.Contour.ContourPoints.Translate(translation);
                    break;
                case DepthEnum.MIDDLE:
                    plate.Contour.ContourPoints.Translate(translation / 2);
                    break;
            }
            plate.Profile.ProfileString = profilePrefix + (profileValue - translation.Dot(upsideDirection)).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only -1 and Count wrap around; any other index goes to the list as given.
        /// </summary>
        private ContourPoint GetContourPoint(int index)
        {
            var contourPoints = plate.Contour.ContourPoints;
            if (index == contourPoints.Count)
            {
                return (ContourPoint) contourPoints[0];
            }
            if (index == -1)
            {
                return (ContourPoint)contourPoints[contourPoints.Count - 1];
            }
            return (ContourPoint)contourPoints[index];
        }
    }

    public static class ContourPlateModifierExtensions
    {
        public static bool MatchesContourPoints(this ContourPlateModifier contourPlateModifier, Face3 face)
        {
            // True when the face plane holds at least one stored top or bottom point.
            return contourPlateModifier.ContainsTopPoints(face) || contourPlateModifier.ContainsBottomPoints(face);
        }

        public static bool IsTopFace(this ContourPlateModifier contourPlateModifier, Face3 face)
        {
            // A top face needs at least one top point on its plane and no bottom point.
            return contourPlateModifier.ContainsTopPoints(face) && !contourPlateModifier.ContainsBottomPoints(face);
        }

        public static bool IsBottomFace(this ContourPlateModifier contourPlateModifier, Face3 face)
        {
            return contourPlateModifier.ContainsBottomPoints(face) && !contourPlateModifier.ContainsTopPoints(face);
        }

        public static bool ContainsTopPoints(this ContourPlateModifier contourPlateModifier, Face3 face)
        {
            // Counts the stored points within model tolerance of the face plane, and needs at
            // least one.
            return contourPlateModifier.TopPoints.Count(point => face.Plane.Contains(point, GeometryTolerance.Model)) != 0;
        }

        public static bool ContainsBottomPoints(this ContourPlateModifier contourPlateModifier, Face3 face)
        {
            return contourPlateModifier.BottomPoints.Count(point => face.Plane.Contains(point, GeometryTolerance.Model)) != 0;
        }
    }
}

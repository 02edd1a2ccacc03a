// Stand-in for the host program's model API: beams, polybeams and their solids, written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public abstract partial class ModelObject
    {
        /// <summary>The object's local coordinate system; objects without a geometry of their own have none.</summary>
        public virtual CoordinateSystem GetCoordinateSystem() =>
            throw new NotSupportedException(GetType().Name + " has no coordinate system of its own");
    }

    /// <summary>A straight part between its start and end points.</summary>
    public partial class Beam : Part
    {
        public enum BeamTypeEnum { BEAM, PAD_FOOTING }

        public Point StartPoint { get; set; } = new Point();
        public Point EndPoint { get; set; } = new Point();
        public BeamTypeEnum Type { get; set; }

        /// <summary>Origin at the start point, X toward the end point, Y turned by the rotation position.</summary>
        public override CoordinateSystem GetCoordinateSystem() =>
            PartSection.CoordinateSystem(StartPoint.ToVector3(), EndPoint.ToVector3(), Position);

        protected override IEnumerable<Face3> GetSolidFaces() =>
            PartSection.Sweep(new List<Vector3> { StartPoint.ToVector3(), EndPoint.ToVector3() }, Profile.ProfileString, Position);
    }

    /// <summary>A part along the polyline of its contour points.</summary>
    public partial class PolyBeam : Part
    {
        public Contour Contour { get; set; } = new Contour();

        /// <summary>Origin at the first contour point, X along the first segment, Y turned by the rotation position.</summary>
        public override CoordinateSystem GetCoordinateSystem()
        {
            var points = Contour.ContourPoints.ToVector3List();
            return PartSection.CoordinateSystem(points[0], points[1], Position);
        }

        protected override IEnumerable<Face3> GetSolidFaces() =>
            PartSection.Sweep(Contour.ContourPoints.ToVector3List(), Profile.ProfileString, Position);
    }

    /// <summary>
    /// The cross-section of a beam-like part and its sweep along the part's axis. With rotation FRONT the
    /// local Y axis is the one nearest to global Z; TOP, BACK and BELOW turn it by 90, 180 and 270 degrees
    /// about the axis, and the rotation offset turns it further. The section's height lies along local Y,
    /// its width along local Z. Depth places the section along the unturned Z axis (FRONT on its positive
    /// side, BEHIND on its negative side), plane along the unturned Y axis (LEFT positive, RIGHT negative);
    /// the depth and plane offsets move it further along the same axes.
    /// </summary>
    internal static class PartSection
    {
        private const int RoundSides = 24;

        internal static CoordinateSystem CoordinateSystem(Vector3 start, Vector3 end, Position position)
        {
            Frame(start, end, position, out var axisX, out var axisY, out _, out _);
            return new CoordinateSystem(start.ToPoint(), ((Vector3)axisX).ToVector(), ((Vector3)axisY).ToVector());
        }

        /// <summary>
        /// The faces of the section swept along the points, joined by mitres. Each face lists its points
        /// clockwise as seen from outside the solid, and its normal points outwards.
        /// </summary>
        internal static IEnumerable<Face3> Sweep(IList<Vector3> points, string profile, Position position)
        {
            var outline = Outline(profile);
            if (outline == null || points.Count < 2)
            {
                return null;
            }

            // The section's corners placed around each segment: one line per corner along the segment.
            var lines = new List<List<Line3>>();
            for (var j = 0; j < points.Count - 1; j++)
            {
                Frame(points[j], points[j + 1], position, out var axisX, out var axisY, out var axisZ, out var unturned);
                var placed = outline.Select(p => axisY * p.Y + axisZ * p.Z).ToList();
                var shift = Shift(placed, unturned.Item1, unturned.Item2, position);
                lines.Add(placed.Select(p => new Line3(points[j] + shift + p, axisX)).ToList());
            }

            var rings = new List<List<Vector3>>();
            for (var i = 0; i < points.Count; i++)
            {
                if (i == 0 || i == points.Count - 1)
                {
                    var segmentLines = lines[i == 0 ? 0 : i - 1];
                    rings.Add(segmentLines.Select(line => line.Origin + line.Direction * (points[i] - points[i == 0 ? 0 : i - 1]).Dot(line.Direction)).ToList());
                }
                else
                {
                    rings.Add(lines[i].Select((line, k) => line.ParallelTo(lines[i - 1][k])
                        ? line.Origin
                        : DistanceLine3.ClosestPointTo(lines[i - 1][k], line)).ToList());
                }
            }

            var count = outline.Count;
            var last = rings[rings.Count - 1];
            var faces = new List<Face3> { Outward(rings[0]) };
            for (var j = 0; j < rings.Count - 1; j++)
            {
                for (var k = 0; k < count; k++)
                {
                    var next = (k + 1) % count;
                    faces.Add(Outward(new List<Vector3> { rings[j + 1][k], rings[j + 1][next], rings[j][next], rings[j][k] }));
                }
            }

            faces.Add(Outward(Enumerable.Range(0, count).Select(k => last[(count + 1 - k) % count]).ToList()));
            return faces;
        }

        /// <summary>The section around its centre in (height, width) coordinates, counter-clockwise from height to width; null when the name doesn't parse.</summary>
        private static List<(double Y, double Z)> Outline(string profile)
        {
            var firstDigit = profile.IndexOfAny("0123456789".ToCharArray());
            if (firstDigit < 0)
            {
                return null;
            }

            var prefix = profile.Substring(0, firstDigit);
            var numbers = profile.Substring(firstDigit).Split('*', 'X', 'x');
            var sizes = new List<double>();
            foreach (var number in numbers)
            {
                if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var size) || size <= 0)
                {
                    return null;
                }

                sizes.Add(size);
            }

            if (prefix == "D" || prefix == "ROD" || prefix == "CHS")
            {
                var radius = sizes[0] / 2;
                return Enumerable.Range(0, RoundSides)
                    .Select(k => 2 * Math.PI * k / RoundSides - 3 * Math.PI / 4)
                    .Select(angle => (radius * Math.Cos(angle), radius * Math.Sin(angle))).ToList();
            }

            if (sizes.Count != 2)
            {
                return null;
            }

            double height = sizes[0] / 2, width = sizes[1] / 2;
            return new List<(double, double)> { (-height, -width), (height, -width), (height, width), (-height, width) };
        }

        private static void Frame(Vector3 start, Vector3 end, Position position, out UnitVector3 axisX, out UnitVector3 axisY,
            out UnitVector3 axisZ, out Tuple<UnitVector3, UnitVector3> unturned)
        {
            axisX = (end - start).GetNormalized();
            var up = new Vector3(0, 0, 1);
            var y = up - axisX * up.Dot(axisX);
            if (y.Length < 1e-9)
            {
                y = new Vector3(1, 0, 0) - axisX * axisX.X;
            }

            var unturnedY = y.GetNormalized();
            var unturnedZ = axisX.Cross(unturnedY).GetNormalized();
            unturned = Tuple.Create(unturnedY, unturnedZ);

            var quarterTurns = position.Rotation == Position.RotationEnum.TOP ? 1 :
                position.Rotation == Position.RotationEnum.BACK ? 2 :
                position.Rotation == Position.RotationEnum.BELOW ? 3 : 0;
            var angle = quarterTurns * Math.PI / 2 + position.RotationOffset * Math.PI / 180;
            axisY = (unturnedY * Math.Cos(angle) + unturnedZ * Math.Sin(angle)).GetNormalized();
            axisZ = axisX.Cross(axisY).GetNormalized();
        }

        /// <summary>Where the section's centre lies from the part's axis, by the depth and plane positions.</summary>
        private static Vector3 Shift(IList<Vector3> placed, UnitVector3 unturnedY, UnitVector3 unturnedZ, Position position)
        {
            var depthHalf = placed.Max(p => p.Dot(unturnedZ));
            var planeHalf = placed.Max(p => p.Dot(unturnedY));
            var depth = position.Depth == Position.DepthEnum.FRONT ? depthHalf : position.Depth == Position.DepthEnum.BEHIND ? -depthHalf : 0;
            var plane = position.Plane == Position.PlaneEnum.LEFT ? planeHalf : position.Plane == Position.PlaneEnum.RIGHT ? -planeHalf : 0;
            return unturnedZ * (depth + position.DepthOffset) + unturnedY * (plane + position.PlaneOffset);
        }

        /// <summary>A face whose points run clockwise as seen from outside: its normal is the reverse of the points' turning.</summary>
        private static Face3 Outward(List<Vector3> points) => new Face3(points, (-PlaneWithVector3.Turning(points)).GetNormalized());
    }
}

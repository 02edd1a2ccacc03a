// Stand-in for the host program's geometry library (a small replacement written from the calls in src/).
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace Tekla.Common.Geometry
{
    public partial struct Segment3
    {
        public Segment3(Vector3 negativeEnd, Vector3 positiveEnd) { NegativeEnd = negativeEnd; PositiveEnd = positiveEnd; }

        public Vector3 NegativeEnd { get; set; }
        public Vector3 PositiveEnd { get; set; }

        public UnitVector3 Direction => (PositiveEnd - NegativeEnd).GetNormalized();

        public double Length() => (PositiveEnd - NegativeEnd).Length;

        public Segment3 Translate(Vector3 translation) => new Segment3(NegativeEnd + translation, PositiveEnd + translation);

        public Segment3 Translate(Vector3 direction, double distance) => Translate(direction * distance);

        public Line3 AsLine3() => new Line3(NegativeEnd, Direction);

        /// <summary>Not part of the host's API: the distance from the point to the closest point of the segment.</summary>
        internal double DistanceTo(Vector3 point)
        {
            var ab = PositiveEnd - NegativeEnd;
            var t = ab.Length < 1e-12 ? 0 : Math.Max(0, Math.Min(1, (point - NegativeEnd).Dot(ab) / ab.Dot(ab)));
            return (NegativeEnd + ab * t - point).Length;
        }

        /// <summary>The same segment, whichever end comes first (faces of a solid run along a shared edge in opposite directions).</summary>
        public bool Equivalent(Segment3 other) => NegativeEnd.Equivalent(other.NegativeEnd) && PositiveEnd.Equivalent(other.PositiveEnd) ||
            NegativeEnd.Equivalent(other.PositiveEnd) && PositiveEnd.Equivalent(other.NegativeEnd);

        public override string ToString() => NegativeEnd + "-" + PositiveEnd;
    }

    public partial struct Line3
    {
        public Line3(Vector3 origin, Vector3 direction) { Origin = origin; Direction = direction.GetNormalized(); }

        public Vector3 Origin { get; }
        public UnitVector3 Direction { get; }

        public bool ParallelTo(Line3 other) => Direction.Cross(other.Direction).Length < 1e-9;

        public Vector3 ClosestPointTo(Vector3 point) => Origin + Direction * (point - Origin).Dot(Direction);
    }

    public partial struct Plane3
    {
        public Plane3(Vector3 normal, Vector3 point)
        {
            Normal = normal.GetNormalized();
            Distance = Normal.Dot(point);
        }

        public Plane3(Vector3 normal, double distance)
        {
            Normal = normal.GetNormalized();
            Distance = distance;
        }

        public UnitVector3 Normal { get; }

        /// <summary>The signed distance of the plane from the origin along its normal.</summary>
        public double Distance { get; }

        public double SignedDistanceTo(Vector3 point) => Normal.Dot(point) - Distance;

        public bool Contains(Vector3 point, GeometryTolerance tolerance) => Math.Abs(SignedDistanceTo(point)) <= tolerance.Distance;

        public Vector3 ClosestPointTo(Vector3 point) => point - Normal * SignedDistanceTo(point);

        public Vector3? IntersectionWith(Line3 line)
        {
            var denominator = Normal.Dot(line.Direction);
            if (Math.Abs(denominator) < 1e-12) return null;
            return line.Origin + line.Direction * (-SignedDistanceTo(line.Origin) / denominator);
        }
    }
}

namespace Tekla.BIM.Geometry
{
    public partial class Face3
    {
        public Face3(IList<Vector3> points) : this(points, new List<Face3>())
        {
        }

        public Face3(IList<Vector3> points, IList<Face3> holes)
        {
            Points = points.ToList();
            Holes = holes;
            PlaneWithVector3.TryGetPlane(Points, out var plane);
            Plane = plane;
        }

        public IList<Vector3> Points { get; }
        public IList<Face3> Holes { get; }
        public Plane3 Plane { get; }
        public UnitVector3 Normal => Plane.Normal;

        public Vector3 Center => Points.Aggregate(Vector3.Zero, (sum, p) => sum + p) / Points.Count;

        /// <summary>Distance from the point to the nearest point of the face's outer polygon.</summary>
        public double DistanceTo(Vector3 point) => DistanceFace3.DistanceTo(this, point);
    }
}

namespace Tekla.Common.Geometry
{
    public static class DistanceLine3
    {
        public static Vector3 ClosestPointTo(Line3 line, Vector3 point) => line.ClosestPointTo(point);

        /// <summary>The point of the first line closest to the second line.</summary>
        public static Vector3 ClosestPointTo(Line3 line, Line3 other)
        {
            var w = line.Origin - other.Origin;
            double b = line.Direction.Dot(other.Direction), d = line.Direction.Dot(w), e = other.Direction.Dot(w);
            var denominator = 1 - b * b;
            if (Math.Abs(denominator) < 1e-12) return line.Origin;
            var s = (b * e - d) / denominator;
            return line.Origin + line.Direction * s;
        }
    }

    public static class DistancePlane3
    {
        public static Vector3 ClosestPointTo(Plane3 plane, Vector3 point) => plane.ClosestPointTo(point);
    }

    public static class DistanceFace3
    {
        public static double DistanceTo(Face3 face, Vector3 point)
        {
            var projected = face.Plane.ClosestPointTo(point);
            var height = (point - projected).Length;
            if (Inside(face, projected)) return height;
            var edgeDistance = double.MaxValue;
            for (var i = 0; i < face.Points.Count; i++)
            {
                edgeDistance = Math.Min(edgeDistance, new Segment3(face.Points[i], face.Points[(i + 1) % face.Points.Count]).DistanceTo(point));
            }
            return edgeDistance;
        }

        private static bool Inside(Face3 face, Vector3 point)
        {
            var sign = 0;
            for (var i = 0; i < face.Points.Count; i++)
            {
                var a = face.Points[i];
                var b = face.Points[(i + 1) % face.Points.Count];
                var side = Math.Sign(Math.Round((b - a).Cross(point - a).Dot(face.Normal), 9));
                if (side == 0) continue;
                if (sign == 0) sign = side;
                else if (side != sign) return false;
            }
            return true;
        }
    }

    public static class PlaneWithVector3
    {
        /// <summary>
        /// Fits a plane through the points (Newell's method); false when they are collinear or too few, or when
        /// they don't lie in the fitted plane (the plane is still given).
        /// </summary>
        public static bool TryGetPlane(IEnumerable<Vector3> points, out Plane3 plane)
        {
            var list = points.ToList();
            var normal = Turning(list);
            plane = default;
            if (list.Count < 3 || normal.Length < 1e-9) return false;
            var centroid = list.Aggregate(Vector3.Zero, (sum, p) => sum + p) / list.Count;
            plane = new Plane3(normal, centroid);
            var fitted = plane;
            return list.All(p => Math.Abs(fitted.SignedDistanceTo(p)) <= GeometryTolerance.Model.Distance);
        }

        /// <summary>Not part of the host's API: the sum of the cross products of neighbouring points (Newell's method), along the normal of their turning.</summary>
        internal static Vector3 Turning(IList<Vector3> points)
        {
            var turning = Vector3.Zero;
            for (var i = 0; i < points.Count; i++)
            {
                turning += points[i].Cross(points[(i + 1) % points.Count]);
            }

            return turning;
        }
    }
}

// Stand-in for the host program's geometry library (a small replacement written from the calls in src/): segments as centre, direction and half-length, line-line closest points, segment chains and their intersections.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Common.Geometry;

namespace Tekla.Common.Geometry
{
    public partial struct Segment3
    {
        /// <summary>The segment centred on the origin, reaching the extent (its half-length) both ways along the direction.</summary>
        public Segment3(Vector3 origin, UnitVector3 direction, double extent)
            : this(origin - direction * extent, origin + direction * extent)
        {
        }

        /// <summary>The half-length.</summary>
        public double Extent => Length() / 2;

        /// <summary>The segment lengthened by the distance at both ends.</summary>
        public Segment3 Extend(double distance) => new Segment3(NegativeEnd - Direction * distance, PositiveEnd + Direction * distance);

        public bool PerpendicularTo(UnitVector3 direction, Tekla.BIM.Geometry.GeometryTolerance tolerance) => Math.Abs(Direction.Dot(direction)) <= Math.Sin(tolerance.Angle);
    }

    public partial struct Line3
    {
        /// <summary>The point of this line closest to the other line.</summary>
        public Vector3 ClosestPointTo(Line3 other) => DistanceLine3.ClosestPointTo(this, other);
    }

    public partial struct UnitVector3
    {
        /// <summary>A unit vector perpendicular to this one (the arbitrary-axis rule: world Z crossed with it, or world Y near the Z axis).</summary>
        public UnitVector3 GetLocalX()
        {
            var axis = Math.Abs(X) < 1.0 / 64 && Math.Abs(Y) < 1.0 / 64 ? UnitY : UnitZ;
            return axis.Cross(this).GetNormalized();
        }

        public bool ParallelTo(Segment3 segment) => Cross(segment.Direction).Length < 1e-6;

        public bool PerpendicularTo(Segment3 segment) => Math.Abs(Dot(segment.Direction)) < 1e-6;
    }
}

namespace Tekla.BIM.Geometry
{
    public static partial class SegmentChainExtensions
    {
        /// <summary>The segments between consecutive points; a closed chain also goes from the last point back to the first.</summary>
        public static List<Segment3> ToLinkedSegmentList(this IEnumerable<Vector3> points, bool closed)
        {
            var list = points.ToList();
            var segments = new List<Segment3>();
            for (var i = 0; i + 1 < list.Count; i++)
            {
                segments.Add(new Segment3(list[i], list[i + 1]));
            }
            if (closed && list.Count > 2)
            {
                segments.Add(new Segment3(list[list.Count - 1], list[0]));
            }
            return segments;
        }

        /// <summary>
        /// Whether any two segments meet. For a linked chain, neighbours share their end point, so they count only
        /// when one turns straight back over the other.
        /// </summary>
        public static bool HasIntersections(this IList<Segment3> segments, bool linked)
        {
            for (var i = 0; i < segments.Count; i++)
            {
                for (var j = i + 1; j < segments.Count; j++)
                {
                    var neighbours = linked && (j == i + 1 || i == 0 && j == segments.Count - 1 && segments[j].PositiveEnd.Equivalent(segments[i].NegativeEnd));
                    if (neighbours ? segments[i].Direction.Dot(segments[j].Direction) < -1 + 1e-9 : Distance(segments[i], segments[j]) < GeometryTolerance.Model.Distance)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>The shortest distance between two segments.</summary>
        private static double Distance(Segment3 first, Segment3 second)
        {
            Vector3 d1 = first.PositiveEnd - first.NegativeEnd, d2 = second.PositiveEnd - second.NegativeEnd, r = first.NegativeEnd - second.NegativeEnd;
            double a = d1.Dot(d1), e = d2.Dot(d2), f = d2.Dot(r), c = d1.Dot(r), b = d1.Dot(d2);
            var denominator = a * e - b * b;
            var s = denominator > 1e-12 ? Clamp((b * f - c * e) / denominator) : 0;
            var t = (b * s + f) / e;
            if (t < 0 || t > 1)
            {
                t = Clamp(t);
                s = Clamp((b * t - c) / a);
            }
            return (first.NegativeEnd + d1 * s - (second.NegativeEnd + d2 * t)).Length;
        }

        private static double Clamp(double value) => Math.Max(0, Math.Min(1, value));
    }
}

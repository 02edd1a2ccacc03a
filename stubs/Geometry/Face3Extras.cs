// Stand-in for the host program's geometry library (a small replacement written from the calls in src/).
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace Tekla.BIM.Geometry
{
    public partial class Face3
    {
        /// <summary>The cuts (holes) of the face.</summary>
        public IList<Face3> Cuts => Holes;

        /// <summary>True when two edges of the outer polygon that are not neighbours meet.</summary>
        public bool IsSelfIntersecting()
        {
            var count = Points.Count;
            // The plane is taken from the first edge and the first point off its line: a bow-tie has no
            // area-weighted normal.
            var normal = Points.Skip(2).Select(p => (Points[1] - Points[0]).Cross(p - Points[0])).FirstOrDefault(n => !n.ZeroVector());
            if (count < 4 || normal.ZeroVector())
            {
                return false;
            }

            var axisX = (Points[1] - Points[0]).GetNormalized();
            var axisY = normal.GetNormalized().Cross(axisX);
            var flat = Points.Select(p => (X: (p - Points[0]).Dot(axisX), Y: (p - Points[0]).Dot(axisY))).ToList();
            for (var i = 0; i < count; i++)
            {
                for (var j = i + 2; j < count; j++)
                {
                    if (i == 0 && j == count - 1)
                    {
                        continue; // neighbours through the closing edge
                    }

                    if (SegmentsMeet(flat[i], flat[(i + 1) % count], flat[j], flat[(j + 1) % count]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool SegmentsMeet((double X, double Y) a, (double X, double Y) b, (double X, double Y) c, (double X, double Y) d)
        {
            double Side((double X, double Y) p, (double X, double Y) q, (double X, double Y) r)
            {
                var value = (q.X - p.X) * (r.Y - p.Y) - (q.Y - p.Y) * (r.X - p.X);
                return Math.Abs(value) < 1e-9 ? 0 : Math.Sign(value);
            }

            bool Within((double X, double Y) p, (double X, double Y) q, (double X, double Y) r) =>
                Math.Min(p.X, q.X) - 1e-9 <= r.X && r.X <= Math.Max(p.X, q.X) + 1e-9 &&
                Math.Min(p.Y, q.Y) - 1e-9 <= r.Y && r.Y <= Math.Max(p.Y, q.Y) + 1e-9;

            double s1 = Side(a, b, c), s2 = Side(a, b, d), s3 = Side(c, d, a), s4 = Side(c, d, b);
            if (s1 != s2 && s3 != s4 && s1 * s2 <= 0 && s3 * s4 <= 0 && (s1 != 0 || s2 != 0))
            {
                return true;
            }

            return s1 == 0 && Within(a, b, c) || s2 == 0 && Within(a, b, d) || s3 == 0 && Within(c, d, a) || s4 == 0 && Within(c, d, b);
        }
    }
}

namespace Tekla.Common.Geometry
{
    /// <summary>Tolerance checks of plain lengths and angles.</summary>
    public static partial class ScalarExtensions
    {
        public static bool ZeroLength(this double length) => Math.Abs(length) < GeometryTolerance.Model.Distance;

        public static bool ZeroAngle(this double angle) => Math.Abs(angle) < GeometryTolerance.Model.Angle;
    }

    public partial struct AxisAlignedBox3
    {
        /// <summary>The box spanned by two opposite corners, in any order.</summary>
        public AxisAlignedBox3(Vector3 corner1, Vector3 corner2)
        {
            Min = new Vector3(Math.Min(corner1.X, corner2.X), Math.Min(corner1.Y, corner2.Y), Math.Min(corner1.Z, corner2.Z));
            Max = new Vector3(Math.Max(corner1.X, corner2.X), Math.Max(corner1.Y, corner2.Y), Math.Max(corner1.Z, corner2.Z));
        }

        public Vector3 Min { get; }
        public Vector3 Max { get; }

        public double MinX => Min.X;
        public double MinY => Min.Y;
        public double MinZ => Min.Z;
        public double MaxX => Max.X;
        public double MaxY => Max.Y;
        public double MaxZ => Max.Z;

        public Vector3 Center => (Min + Max) / 2;

        /// <summary>The smallest box around the points.</summary>
        internal static AxisAlignedBox3 Around(IEnumerable<Vector3> points)
        {
            var list = points.ToList();
            return new AxisAlignedBox3(
                new Vector3(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                new Vector3(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)));
        }

        /// <summary>True when the boxes share at least one point.</summary>
        internal bool Overlaps(AxisAlignedBox3 other) =>
            Min.X <= other.Max.X && other.Min.X <= Max.X &&
            Min.Y <= other.Max.Y && other.Min.Y <= Max.Y &&
            Min.Z <= other.Max.Z && other.Min.Z <= Max.Z;
    }
}

// Stand-in for the host program's geometry library and model geometry API (a small replacement written from the calls in src/): oriented boxes, matrices, convex hulls, plane sides, rotations.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace Tekla.Common.Geometry
{
    public enum PlaneSideClassification { OnPlane, PlusSide, MinusSide }

    /// <summary>A box given by its centre, three axes and an extent along each axis.</summary>
    public partial struct Box3
    {
        public Box3(Vector3 center, UnitVector3 axis0, UnitVector3 axis1, UnitVector3 axis2, double extent0, double extent1, double extent2)
        {
            Center = center; Axis0 = axis0; Axis1 = axis1; Axis2 = axis2; Extent0 = extent0; Extent1 = extent1; Extent2 = extent2;
        }

        public Vector3 Center { get; }
        public UnitVector3 Axis0 { get; }
        public UnitVector3 Axis1 { get; }
        public UnitVector3 Axis2 { get; }
        public double Extent0 { get; }
        public double Extent1 { get; }
        public double Extent2 { get; }

        public CoordinateSystem3 GetCoordinateSystem() => new CoordinateSystem3(Center, Axis0, Axis1, Axis2);
    }

    public partial struct AxisAlignedBox3
    {
        /// <summary>The half-size of the box along X.</summary>
        public double ExtentX => (Max.X - Min.X) / 2;
        public double ExtentY => (Max.Y - Min.Y) / 2;
        public double ExtentZ => (Max.Z - Min.Z) / 2;
    }

    public partial struct Vector3
    {
        public static Vector3 UnitX => new Vector3(1, 0, 0);
        public static Vector3 UnitY => new Vector3(0, 1, 0);

        /// <summary>The vector turned by the angle about the axis through the origin (right-hand rule).</summary>
        public Vector3 Rotate(Angle angle, UnitVector3 axis)
        {
            double cos = Math.Cos(angle.Radians), sin = Math.Sin(angle.Radians);
            Vector3 k = axis;
            return this * cos + k.Cross(this) * sin + k * (k.Dot(this) * (1 - cos));
        }
    }

    public partial struct UnitVector3
    {
        public bool ParallelTo(UnitVector3 other) => Cross(other).Length < 1e-6;

        /// <summary>The signed angle that turns this vector onto the other one about the axis.</summary>
        public Angle AngleTo(Vector3 other, Vector3 axis)
        {
            var angle = AngleTo(other);
            return Cross(other).Dot(axis) < 0 ? Angle.FromRadians(-angle.Radians) : angle;
        }
    }

    public partial struct Angle
    {
        public static Angle operator -(Angle a, Angle b) => FromRadians(a.Radians - b.Radians);
    }

    public partial struct Segment3
    {
        public bool ParallelTo(UnitVector3 direction) => Direction.ParallelTo(direction);

        public bool Contains(Vector3 point, GeometryTolerance tolerance) => DistanceTo(point) <= tolerance.Distance;

        public Segment3 Rotate(Angle angle, UnitVector3 axis) => new Segment3(NegativeEnd.Rotate(angle, axis), PositiveEnd.Rotate(angle, axis));
    }

    public partial struct Plane3
    {
        public PlaneSideClassification SideClassification(Vector3 point)
        {
            var distance = SignedDistanceTo(point);
            return Math.Abs(distance) <= GeometryTolerance.Model.Distance ? PlaneSideClassification.OnPlane
                : distance > 0 ? PlaneSideClassification.PlusSide : PlaneSideClassification.MinusSide;
        }

        public bool Contains(Face3 face)
        {
            var plane = this;
            return face.Points.All(point => plane.Contains(point, GeometryTolerance.Model));
        }
    }
}

namespace Tekla.BIM.Geometry
{
    public partial class Face3
    {
        /// <summary>Whether the point lies on the face, its boundary included.</summary>
        public bool Contains(Vector3 point) => DistanceTo(point) <= GeometryTolerance.Model.Distance;

        /// <summary>The edge closest to the point and the closest edge that is not parallel to it.</summary>
        public Segment3[] GetClosestEdges(Vector3 point)
        {
            var edges = GetEdgeSegments().Where(edge => edge.Length() > GeometryTolerance.Model.Distance)
                .OrderBy(edge => edge.DistanceTo(point)).ToList();
            if (edges.Count == 0)
            {
                return new Segment3[0];
            }

            var closest = edges[0];
            return new[] { closest }.Concat(edges.Where(edge => !edge.ParallelTo(closest.Direction)).Take(1)).ToArray();
        }
    }
}

namespace Tekla.Common.Geometry
{
    public static class ConvexHullVector3
    {
        /// <summary>The convex hull of the points projected on the plane, counter-clockwise about its normal.</summary>
        public static List<Vector3> MakeConvexPolygon(IList<Vector3> points, Plane3 plane)
        {
            var axisX = plane.Normal.GetLocalX();
            var axisY = plane.Normal.Cross(axisX);
            var projected = points.Select(plane.ClosestPointTo)
                .Select(p => (Point: p, X: p.Dot(axisX), Y: p.Dot(axisY))).OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            double Turn((Vector3 Point, double X, double Y) o, (Vector3 Point, double X, double Y) a, (Vector3 Point, double X, double Y) b) =>
                (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

            var hull = new List<(Vector3 Point, double X, double Y)>();
            foreach (var pass in new[] { projected, Enumerable.Reverse(projected).ToList() })
            {
                var start = hull.Count;
                foreach (var p in pass)
                {
                    while (hull.Count >= start + 2 && Turn(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 1e-9)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }

            if (hull.Count < 3)
            {
                throw new ArgumentException("The points do not span a polygon on the plane.");
            }

            return hull.Select(p => p.Point).ToList();
        }
    }
}

namespace Tekla.BIM.Geometry
{
    public partial class CoordinateSystem3
    {
        public bool Equivalent(CoordinateSystem3 other) =>
            other != null && Origin.Equivalent(other.Origin) && UnitX.Equivalent(other.UnitX, GeometryTolerance.Exact) &&
            UnitY.Equivalent(other.UnitY, GeometryTolerance.Exact) && UnitZ.Equivalent(other.UnitZ, GeometryTolerance.Exact);

        public CoordinateSystem3 SetOrigin(Vector3 origin) => new CoordinateSystem3(origin, UnitX, UnitY, UnitZ);

        /// <summary>Converts points given in this system into the target system.</summary>
        public Func<Vector3, Vector3> GetTransformMethod(CoordinateSystem3 target) => point => target.ToLocal(ToGlobal(point));
    }

    public static partial class PlacingGeometryExtensions
    {
        public static bool Zero(this Angle angle) => angle.ZeroAngle();

        /// <summary>The point in the coordinates of the current work plane.</summary>
        public static Vector3 ToLocal(this Vector3 point) => CoordinateSystem3.WorkPlane.ToLocal(point);

        /// <summary>The segments between consecutive points (and back to the first one when closed), without zero-length ones when asked.</summary>
        public static List<Segment3> ToLinkedSegmentList(this IEnumerable<Vector3> points, bool closed, bool skipDegenerate) =>
            points.ToLinkedSegmentList(closed).Where(segment => !skipDegenerate || segment.Length() > GeometryTolerance.Model.Distance).ToList();
    }
}

namespace Tekla.Structures.Geometry3d
{
    /// <summary>An oriented box: centre, three axes and an extent along each.</summary>
    public partial class OBB
    {
        public OBB(Point center, Vector axis0, Vector axis1, Vector axis2, double extent0, double extent1, double extent2)
        {
            Center = center;
            SetAxis(axis0, axis1, axis2);
            Extent0 = extent0; Extent1 = extent1; Extent2 = extent2;
        }

        public Point Center { get; set; }
        public Vector Axis0 { get; private set; }
        public Vector Axis1 { get; private set; }
        public Vector Axis2 { get; private set; }
        public double Extent0 { get; set; }
        public double Extent1 { get; set; }
        public double Extent2 { get; set; }

        public bool SetAxis(Vector axis0, Vector axis1, Vector axis2)
        {
            Axis0 = axis0.GetNormal(); Axis1 = axis1.GetNormal(); Axis2 = axis2.GetNormal();
            return true;
        }

        public Box3 ToBox3() => new Box3(Center.ToVector3(), Axis0.ToUnitVector3(), Axis1.ToUnitVector3(), Axis2.ToUnitVector3(), Extent0, Extent1, Extent2);
    }

    /// <summary>The minimum and maximum corners of an axis-aligned box.</summary>
    public partial class AABB
    {
        public AABB(Point minPoint, Point maxPoint) { MinPoint = minPoint; MaxPoint = maxPoint; }

        public Point MinPoint { get; set; }
        public Point MaxPoint { get; set; }
    }

    public partial class Matrix
    {
        /// <summary>Rows 0 to 2 are the images of the X, Y and Z axes, row 3 the translation.</summary>
        public double this[int row, int column]
        {
            get
            {
                var r = row == 0 ? axisX : row == 1 ? axisY : row == 2 ? axisZ : translation;
                return column == 0 ? r.X : column == 1 ? r.Y : r.Z;
            }
        }
    }

    public static partial class MatrixFactory
    {
        /// <summary>The matrix that takes points from the coordinate system to global coordinates.</summary>
        public static Matrix FromCoordinateSystem(CoordinateSystem coordinateSystem) =>
            new TransformationPlane(coordinateSystem.Origin, coordinateSystem.AxisX, coordinateSystem.AxisY).TransformationMatrixToGlobal;
    }

    public static partial class CoordinateSystemConversions
    {
        public static Vector3 ToLocal(this Vector3 point, CoordinateSystem coordinateSystem) => Frame(coordinateSystem).ToLocal(point);

        private static CoordinateSystem3 Frame(CoordinateSystem coordinateSystem)
        {
            var x = coordinateSystem.AxisX.ToVector3().GetNormalized();
            var z = x.Cross(coordinateSystem.AxisY.ToVector3()).GetNormalized();
            return new CoordinateSystem3(coordinateSystem.Origin.ToVector3(), x, z.Cross(x).GetNormalized(), z);
        }
    }
}

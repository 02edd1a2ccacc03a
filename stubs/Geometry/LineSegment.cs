// Stand-in for the host program's model geometry API (line segments, transformation planes, matrices), written from the calls in src/.
using System.Collections.Generic;
using System.Linq;
using Tekla.Common.Geometry;

namespace Tekla.Structures.Geometry3d
{
    public partial class LineSegment
    {
        public LineSegment() : this(new Point(), new Point()) { }
        public LineSegment(Point point1, Point point2) { Point1 = point1; Point2 = point2; }

        public Point Point1 { get; set; }
        public Point Point2 { get; set; }

        /// <summary>The same point as <see cref="Point1"/>.</summary>
        public Point StartPoint => Point1;

        /// <summary>The same point as <see cref="Point2"/>.</summary>
        public Point EndPoint => Point2;

        public double Length() => new Vector(Point2 - Point1).GetLength();

        public override string ToString() => Point1 + "-" + Point2;
    }

    /// <summary>An affine transformation: a rotation (rows are the images of the axes) and a translation.</summary>
    public partial class Matrix
    {
        private readonly Vector3 axisX, axisY, axisZ, translation;

        internal Matrix(Vector3 axisX, Vector3 axisY, Vector3 axisZ, Vector3 translation)
        {
            this.axisX = axisX; this.axisY = axisY; this.axisZ = axisZ; this.translation = translation;
        }

        public Point Transform(Point point) => (axisX * point.X + axisY * point.Y + axisZ * point.Z + translation).ToPoint();
    }

    /// <summary>A coordinate system to work in: its matrices convert between its local and global coordinates.</summary>
    public partial class TransformationPlane
    {
        public TransformationPlane(Point origin, Vector axisX, Vector axisY)
        {
            var x = axisX.ToVector3().GetNormalized();
            var z = x.Cross(axisY.ToVector3()).GetNormalized();
            var y = z.Cross(x);
            var o = origin.ToVector3();
            TransformationMatrixToGlobal = new Matrix(x, y, z, o);
            // The inverse of a rotation is its transpose; the translation is the origin seen locally.
            TransformationMatrixToLocal = new Matrix(
                new Vector3(x.X, y.X, z.X), new Vector3(x.Y, y.Y, z.Y), new Vector3(x.Z, y.Z, z.Z),
                new Vector3(-o.Dot(x), -o.Dot(y), -o.Dot(z)));
        }

        public Matrix TransformationMatrixToGlobal { get; }
        public Matrix TransformationMatrixToLocal { get; }
    }

    public partial class Point
    {
        public static Point operator +(Point a, Point b) => new Point(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }

    public static partial class VectorConversions
    {
        public static List<Vector3> ToVector3List(this IEnumerable<Vector> vectors) => vectors.Select(v => v.ToVector3()).ToList();
    }
}

// Stand-in for the host program's model geometry API, written from the calls in src/.
using System;
using Tekla.Common.Geometry;

namespace Tekla.Structures.Geometry3d
{
    public partial class Point
    {
        public Point() { }
        public Point(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point(Point point) : this(point.X, point.Y, point.Z) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point operator +(Point a, Vector b) => new Point(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector operator -(Point a, Point b) => new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override string ToString() => FormattableString.Invariant($"({X:0.###}, {Y:0.###}, {Z:0.###})");
    }

    public partial class Vector : Point
    {
        public Vector(double x, double y, double z) : base(x, y, z) { }
        public Vector(Point point) : base(point) { }

        public double GetLength() => Math.Sqrt(Dot(this));
        public double Dot(Vector other) => X * other.X + Y * other.Y + Z * other.Z;
        public Vector Cross(Vector o) => new Vector(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public Vector GetNormal() { var l = GetLength(); return new Vector(X / l, Y / l, Z / l); }

        public static Vector operator *(Vector v, double s) => new Vector(v.X * s, v.Y * s, v.Z * s);
        public static Vector operator *(double s, Vector v) => v * s;
    }

    public partial class CoordinateSystem
    {
        public CoordinateSystem(Point origin, Vector axisX, Vector axisY) { Origin = origin; AxisX = axisX; AxisY = axisY; }

        public Point Origin { get; set; }
        public Vector AxisX { get; set; }
        public Vector AxisY { get; set; }
    }

    /// <summary>Conversions between the model's points and vectors and the geometry library's vectors.</summary>
    public static partial class VectorConversions
    {
        public static Vector3 ToVector3(this Point point) => new Vector3(point.X, point.Y, point.Z);
        public static UnitVector3 ToUnitVector3(this Vector vector) => new UnitVector3(vector.X, vector.Y, vector.Z);
        public static Point ToPoint(this Vector3 vector) => new Point(vector.X, vector.Y, vector.Z);
        public static Vector ToVector(this Vector3 vector) => new Vector(vector.X, vector.Y, vector.Z);
        public static Vector ToVector(this UnitVector3 vector) => new Vector(vector.X, vector.Y, vector.Z);
    }
}

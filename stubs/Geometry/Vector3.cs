// Stand-in for the host program's geometry library (a small replacement written from the calls in src/).
using System;
using Tekla.BIM.Geometry;

namespace Tekla.Common.Geometry
{
    public partial struct Vector3
    {
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3 Zero => new Vector3(0, 0, 0);
        public static Vector3 One => new Vector3(1, 1, 1);

        public double Length => Math.Sqrt(Dot(this));

        public double Dot(Vector3 other) => X * other.X + Y * other.Y + Z * other.Z;

        public Vector3 Cross(Vector3 o) => new Vector3(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

        public Vector3 ToGlobal(CoordinateSystem3 cs) => cs.ToGlobal(this);

        public double DistanceTo(Vector3 other) => (other - this).Length;

        public bool ZeroVector() => Length < GeometryTolerance.Model.Distance;

        public bool Equivalent(Vector3 other) => Equivalent(other, GeometryTolerance.Model);

        public bool Equivalent(Vector3 other, GeometryTolerance tolerance) => (other - this).Length <= tolerance.Distance;

        public UnitVector3 GetNormalized() => new UnitVector3(X, Y, Z);

        public bool TryGetNormalized(out UnitVector3 normalized)
        {
            normalized = default;
            if (Length < 1e-9) return false;
            normalized = GetNormalized();
            return true;
        }

        public bool TryGetUnitCross(Vector3 other, out UnitVector3 cross) => Cross(other).TryGetNormalized(out cross);

        public Angle AngleTo(Vector3 other)
        {
            var cos = Dot(other) / (Length * other.Length);
            return Angle.FromRadians(Math.Acos(Math.Max(-1, Math.Min(1, cos))));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, double s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator *(double s, Vector3 a) => a * s;
        public static Vector3 operator /(Vector3 a, double s) => new Vector3(a.X / s, a.Y / s, a.Z / s);

        public override string ToString() => FormattableString.Invariant($"({X:0.###}, {Y:0.###}, {Z:0.###})");
    }

    public partial struct UnitVector3
    {
        private readonly Vector3 v;

        public UnitVector3(double x, double y, double z)
        {
            var length = Math.Sqrt(x * x + y * y + z * z);
            v = new Vector3(x / length, y / length, z / length);
        }

        public double X => v.X;
        public double Y => v.Y;
        public double Z => v.Z;

        public static UnitVector3 UnitX => new UnitVector3(1, 0, 0);
        public static UnitVector3 UnitY => new UnitVector3(0, 1, 0);
        public static UnitVector3 UnitZ => new UnitVector3(0, 0, 1);

        public double Dot(Vector3 other) => v.Dot(other);
        public Vector3 Cross(Vector3 other) => v.Cross(other);
        public bool Equivalent(Vector3 other) => v.Equivalent(other);
        public bool Equivalent(Vector3 other, GeometryTolerance tolerance) => v.Equivalent(other, tolerance);
        public bool TryGetUnitCross(Vector3 other, out UnitVector3 cross) => v.TryGetUnitCross(other, out cross);
        public Angle AngleTo(Vector3 other) => v.AngleTo(other);

        public static implicit operator Vector3(UnitVector3 u) => u.v;
        public static UnitVector3 operator -(UnitVector3 u) => new UnitVector3(-u.X, -u.Y, -u.Z);
        public static Vector3 operator *(UnitVector3 u, double s) => u.v * s;
        public static Vector3 operator *(double s, UnitVector3 u) => u.v * s;

        public override string ToString() => v.ToString();
    }

    public partial struct Angle
    {
        private Angle(double radians) { Radians = radians; }

        public double Radians { get; }

        public static Angle Zero => new Angle(0);

        public static Angle FromRadians(double radians) => new Angle(radians);

        public bool ZeroAngle() => Math.Abs(Radians) < 1e-9;
    }
}

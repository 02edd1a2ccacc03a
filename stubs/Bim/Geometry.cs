// Stand-in for the host program's geometry library (a small replacement written from the calls in src/).
using Tekla.Common.Geometry;

namespace Tekla.BIM.Geometry
{
    public partial class GeometryTolerance
    {
        public GeometryTolerance(double distance, double angle) { Distance = distance; Angle = angle; }

        public static GeometryTolerance Model { get; } = new GeometryTolerance(0.1, 1e-4);
        public static GeometryTolerance Exact { get; } = new GeometryTolerance(1e-9, 1e-12);

        public double Distance { get; }
        public double Angle { get; }
    }

    public partial class CoordinateSystem3
    {
        public CoordinateSystem3(Vector3 origin, UnitVector3 unitX, UnitVector3 unitY, UnitVector3 unitZ)
        {
            Origin = origin; UnitX = unitX; UnitY = unitY; UnitZ = unitZ;
        }

        public static CoordinateSystem3 WorkPlane { get; set; } = new CoordinateSystem3(Vector3.Zero, UnitVector3.UnitX, UnitVector3.UnitY, UnitVector3.UnitZ);

        public Vector3 Origin { get; }
        public UnitVector3 UnitX { get; }
        public UnitVector3 UnitY { get; }
        public UnitVector3 UnitZ { get; }

        public Plane3 AsPlane3() => new Plane3(UnitZ, Origin);

        public Vector3 ToGlobal(Vector3 local) => Origin + UnitX * local.X + UnitY * local.Y + UnitZ * local.Z;

        public Vector3 ToLocal(Vector3 global)
        {
            var d = global - Origin;
            return new Vector3(d.Dot(UnitX), d.Dot(UnitY), d.Dot(UnitZ));
        }
    }
}

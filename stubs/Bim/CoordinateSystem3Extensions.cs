// Stand-in for the host program's geometry library (a small replacement written from the calls in src/): coordinate system helpers.
using Tekla.Common.Geometry;

namespace Tekla.BIM.Geometry
{
    public static partial class CoordinateSystem3Extensions
    {
        public static Plane3 AsPlane3(CoordinateSystem3 coordinateSystem) => coordinateSystem.AsPlane3();
    }
}

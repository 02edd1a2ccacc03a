// Stand-in for the host program's model geometry API (planes, projection, copying coordinates), written from the calls in src/.
using Tekla.Common.Geometry;

namespace Tekla.Structures.Geometry3d
{
    public partial class GeometricPlane
    {
        public GeometricPlane(Point origin, Vector normal)
        {
            Origin = origin;
            Normal = normal;
        }

        public Point Origin { get; set; }
        public Vector Normal { get; set; }
    }

    public static partial class Projection
    {
        /// <summary>The foot of the perpendicular from the point onto the plane.</summary>
        public static Point PointToPlane(Point point, GeometricPlane plane)
        {
            var normal = plane.Normal.GetNormal();
            return point + normal * -(point - plane.Origin).Dot(normal);
        }
    }

    public static partial class VectorConversions
    {
        public static void CopyCoordinates(this Point point, Vector3 coordinates)
        {
            point.X = coordinates.X;
            point.Y = coordinates.Y;
            point.Z = coordinates.Z;
        }
    }
}

namespace Tekla.Structures.Geometry3d.Extensions
{
    /// <summary>Not part of the host's API: only makes the namespace exist for PickEndVertexSession.cs, which imports it but calls no member of it.</summary>
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for the host program's model API: parts and their properties, written from the calls in src/.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public partial class Profile
    {
        public string ProfileString { get; set; } = string.Empty;
    }

    public partial class Material
    {
        public string MaterialString { get; set; } = string.Empty;
    }

    public partial class Position
    {
        public enum DepthEnum { MIDDLE, FRONT, BEHIND }
        public enum PlaneEnum { MIDDLE, LEFT, RIGHT }
        public enum RotationEnum { FRONT, TOP, BACK, BELOW }

        public DepthEnum Depth { get; set; }
        public double DepthOffset { get; set; }
        public PlaneEnum Plane { get; set; }
        public double PlaneOffset { get; set; }
        public RotationEnum Rotation { get; set; }
        public double RotationOffset { get; set; }
    }

    public partial class Chamfer
    {
        public enum ChamferTypeEnum
        {
            CHAMFER_NONE, CHAMFER_LINE, CHAMFER_ROUNDING, CHAMFER_ARC, CHAMFER_ARC_POINT, CHAMFER_SQUARE,
            CHAMFER_SQUARE_PARALLEL, CHAMFER_LINE_ARC
        }

        public ChamferTypeEnum Type { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double DZ1 { get; set; }
        public double DZ2 { get; set; }
    }

    public partial class ContourPoint : Point
    {
        public ContourPoint() { }
        public ContourPoint(Point point, Chamfer chamfer) : base(point) { Chamfer = chamfer ?? new Chamfer(); }

        public Chamfer Chamfer { get; set; } = new Chamfer();

        public void SetPoint(Point point) { X = point.X; Y = point.Y; Z = point.Z; }
    }

    public partial class Contour
    {
        public ArrayList ContourPoints { get; set; } = new ArrayList();

        public void AddContourPoint(ContourPoint point) => ContourPoints.Add(point);
    }

    public abstract partial class Part : ModelObject
    {
        public string Name { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public Profile Profile { get; set; } = new Profile();
        public Material Material { get; set; } = new Material();
        public Position Position { get; set; } = new Position();
    }

    public partial class ContourPlate : Part
    {
        public Contour Contour { get; set; } = new Contour();

        public void AddContourPoint(ContourPoint point) => Contour.AddContourPoint(point);

        /// <summary>Origin at the first contour point, X along the first edge, Z along the contour's normal.</summary>
        public override CoordinateSystem GetCoordinateSystem()
        {
            var points = Contour.ContourPoints.ToVector3List();
            PlaneWithVector3.TryGetPlane(points, out var plane);
            var axisX = (points[1] - points[0]).GetNormalized();
            var axisY = plane.Normal.Cross(axisX);
            return new CoordinateSystem(points[0].ToPoint(), ((Vector3)axisX).ToVector(), axisY.ToVector());
        }
    }

    public static partial class ContourPointListExtensions
    {
        public static List<Vector3> ToVector3List(this ArrayList points) => points.Cast<Point>().Select(p => p.ToVector3()).ToList();

        public static void Translate(this ArrayList points, Vector3 translation)
        {
            foreach (Point point in points)
            {
                point.X += translation.X; point.Y += translation.Y; point.Z += translation.Z;
            }
        }
    }
}

// Stand-in for the host program's model API (polygons, contour-to-polygon with chamfers, model events, internal identifiers), written from the calls in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public partial class Polygon
    {
        public ArrayList Points { get; set; } = new ArrayList();
    }

    public partial class Chamfer
    {
        public Chamfer() { }

        public Chamfer(double x, double y, ChamferTypeEnum type)
        {
            X = x;
            Y = y;
            Type = type;
        }
    }

    public partial class Contour
    {
        /// <summary>
        /// The contour as a polyline with its chamfers worked out: a corner between two neighbours is cut by a line
        /// or a square, rounded, or turned into an arc through its neighbours; the end points stay as they are.
        /// False when there are fewer than two points.
        /// </summary>
        public bool CalculatePolygon(out Polygon polygon)
        {
            polygon = new Polygon();
            var points = ContourPoints.Cast<Point>().ToList();
            if (points.Count < 2)
            {
                return false;
            }
            for (var i = 0; i < points.Count; i++)
            {
                var corner = points[i].ToVector3();
                var chamfer = (points[i] as ContourPoint)?.Chamfer;
                var expanded = i == 0 || i == points.Count - 1 || chamfer == null || chamfer.Type == Chamfer.ChamferTypeEnum.CHAMFER_NONE
                    ? new[] { corner }
                    : Corner(points[i - 1].ToVector3(), corner, points[i + 1].ToVector3(), chamfer);
                foreach (var point in expanded)
                {
                    polygon.Points.Add(point.ToPoint());
                }
            }
            return true;
        }

        private static IEnumerable<Vector3> Corner(Vector3 previous, Vector3 corner, Vector3 next, Chamfer chamfer)
        {
            Vector3 toPrevious = (previous - corner).GetNormalized(), toNext = (next - corner).GetNormalized();
            double x = chamfer.X, y = chamfer.Y > 0 ? chamfer.Y : chamfer.X;
            switch (chamfer.Type)
            {
                case Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING:
                    // X is the radius: the arc touches both edges.
                    var halfAngle = toPrevious.AngleTo(toNext).Radians / 2;
                    return Arc(corner + toPrevious * (x / Math.Tan(halfAngle)), corner + toNext * (x / Math.Tan(halfAngle)), corner);
                case Chamfer.ChamferTypeEnum.CHAMFER_ARC:
                    // X is the distance of the arc's ends from the corner.
                    return Arc(corner + toPrevious * x, corner + toNext * x, corner);
                case Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT:
                    return ArcThrough(previous, corner, next);
                case Chamfer.ChamferTypeEnum.CHAMFER_SQUARE:
                case Chamfer.ChamferTypeEnum.CHAMFER_SQUARE_PARALLEL:
                    return new[] { corner + toPrevious * x, corner + toPrevious * x + toNext * y, corner + toNext * y };
                default:
                    return new[] { corner + toPrevious * x, corner + toNext * y };
            }
        }

        /// <summary>Points of the arc from start to end that is tangent to the edges meeting at the corner.</summary>
        private static IEnumerable<Vector3> Arc(Vector3 start, Vector3 end, Vector3 corner)
        {
            // The quadratic Bezier with the corner as its control point stands in for the circular arc.
            for (var step = 0; step <= 4; step++)
            {
                var t = step / 4.0;
                yield return start * ((1 - t) * (1 - t)) + corner * (2 * t * (1 - t)) + end * (t * t);
            }
        }

        /// <summary>Points of the circle through the three points, between the first and the last, passing the middle one.</summary>
        private static IEnumerable<Vector3> ArcThrough(Vector3 first, Vector3 middle, Vector3 last)
        {
            Vector3 a = first - middle, b = last - middle, normal = a.Cross(b);
            if (normal.Length < 1e-9)
            {
                return new[] { middle };
            }
            var center = middle + (b.Cross(normal) * a.Dot(a) + normal.Cross(a) * b.Dot(b)) / (2 * normal.Dot(normal));
            var result = new List<Vector3>();
            var ends = new[] { first, middle, last };
            for (var half = 0; half < 2; half++)
            {
                for (var step = half == 0 ? 1 : 0; step < 4; step++)
                {
                    var chord = ends[half] + (ends[half + 1] - ends[half]) * (step / 4.0);
                    result.Add(center + (chord - center).GetNormalized() * (middle - center).Length);
                }
            }
            return result;
        }
    }

    /// <summary>The host's model events. The stand-in host never loads another model, so they are only kept.</summary>
    public partial class Events
    {
        private static readonly List<Events> Registered = new List<Events>();

        public delegate void ModelLoadDelegate();

        public delegate void TeklaStructuresExitDelegate();

        public event ModelLoadDelegate ModelLoad;

        public event TeklaStructuresExitDelegate TeklaStructuresExit;

        public void Register() => Registered.Add(this);

        public void UnRegister() => Registered.Remove(this);
    }
}

namespace Tekla.Structures.Internal
{
    /// <summary>The host's internal identifier of a part of an object: ID is the object, ID2 the part.</summary>
    public partial struct dotIdentifier_t
    {
        public int ID;
        public int ID2;

        public override string ToString() => ID + "." + ID2;
    }
}

namespace Tekla.Structures.Geometry3d
{
    using Tekla.Structures.Model;

    public static partial class VectorConversions
    {
        /// <summary>The segments between the polygon's consecutive points.</summary>
        public static IEnumerable<Segment3> ToPolySegment3(this Polygon polygon)
        {
            var points = polygon.Points.Cast<Point>().Select(point => point.ToVector3()).ToList();
            for (var i = 0; i + 1 < points.Count; i++)
            {
                yield return new Segment3(points[i], points[i + 1]);
            }
        }
    }
}

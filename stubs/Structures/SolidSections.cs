// Stand-in for the host program's model API: plane sections of solids, and faceted breps, written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public partial class Solid
    {
        private const double Epsilon = 1e-6;

        /// <summary>
        /// The section of the solid by the plane: one face per closed outline, its holes as cuts, all wound
        /// counter-clockwise about the plane normal.
        /// </summary>
        public IList<Face3> GetIntersectionFaces(Plane3 plane)
        {
            var segments = new List<(Vector3 Start, Vector3 End)>();
            foreach (var face in faces)
            {
                // Along the section line, material lies between the first and second crossing, the third and fourth...
                if (!plane.Normal.Cross(face.Normal).TryGetNormalized(out var along)) continue;
                var crossings = new List<Vector3>();
                foreach (var loop in new[] { face.Points }.Concat(face.Holes.Select(hole => hole.Points)))
                {
                    for (var i = 0; i < loop.Count; i++)
                    {
                        Vector3 a = loop[i], b = loop[(i + 1) % loop.Count];
                        double da = Snap(plane.SignedDistanceTo(a)), db = Snap(plane.SignedDistanceTo(b));
                        if (da >= 0 != db >= 0) crossings.Add(a + (b - a) * (da / (da - db)));
                    }
                }
                crossings.Sort((p, q) => p.Dot(along).CompareTo(q.Dot(along)));
                for (var i = 0; i + 1 < crossings.Count; i += 2)
                {
                    if (crossings[i].DistanceTo(crossings[i + 1]) > Epsilon) segments.Add((crossings[i], crossings[i + 1]));
                }
            }

            var loops = Chain(segments);
            var outers = loops.Where(l => PlaneWithVector3.Turning(l).Dot(plane.Normal) > 0).ToList();
            var holes = loops.Where(l => PlaneWithVector3.Turning(l).Dot(plane.Normal) <= 0).ToList();
            return outers.Select(outer => new Face3(outer,
                holes.Where(hole => Contains(outer, hole[0], plane.Normal)).Select(hole => new Face3(hole)).ToList())).ToList();
        }

        internal AxisAlignedBox3? GetBoundingBox()
        {
            var points = faces.SelectMany(face => face.Points).ToList();
            return points.Count == 0 ? (AxisAlignedBox3?)null : AxisAlignedBox3.Around(points);
        }

        /// <summary>The face that holds the point and points along the normal, or null.</summary>
        internal Face3 FindFace(Vector3 point, Vector3 normal) => faces
            .Where(face => face.Normal.Dot(normal.GetNormalized()) > 1 - GeometryTolerance.Model.Angle)
            .Where(face => DistanceFace3.DistanceTo(face, point) <= GeometryTolerance.Model.Distance)
            .OrderBy(face => DistanceFace3.DistanceTo(face, point))
            .FirstOrDefault();

        private static double Snap(double distance) => Math.Abs(distance) < Epsilon ? 0 : distance;

        private static List<List<Vector3>> Chain(List<(Vector3 Start, Vector3 End)> segments)
        {
            var loops = new List<List<Vector3>>();
            var left = new List<(Vector3 Start, Vector3 End)>(segments);
            while (left.Count > 0)
            {
                var loop = new List<Vector3> { left[0].Start };
                var end = left[0].End;
                left.RemoveAt(0);
                while (end.DistanceTo(loop[0]) > Epsilon)
                {
                    var next = left.FindIndex(s => s.Start.DistanceTo(end) <= Epsilon);
                    if (next < 0) { loop = null; break; }
                    loop.Add(left[next].Start);
                    end = left[next].End;
                    left.RemoveAt(next);
                }
                if (loop == null) continue;
                // Points between two collinear pieces are dropped.
                loop = loop.Where((p, i) => loop[(i + loop.Count - 1) % loop.Count] is var prev && loop[(i + 1) % loop.Count] is var next &&
                    !(p - prev).Cross(next - p).Length.ZeroLength()).ToList();
                if (loop.Count >= 3) loops.Add(loop);
            }
            return loops;
        }

        /// <summary>Even-odd test of the point against the loop, seen along the normal.</summary>
        private static bool Contains(List<Vector3> loop, Vector3 point, UnitVector3 normal)
        {
            var axisX = (loop[1] - loop[0]).GetNormalized();
            var axisY = normal.Cross(axisX);
            (double X, double Y) Flat(Vector3 p) => ((p - loop[0]).Dot(axisX), (p - loop[0]).Dot(axisY));
            var q = Flat(point);
            var inside = false;
            for (var i = 0; i < loop.Count; i++)
            {
                var a = Flat(loop[i]);
                var b = Flat(loop[(i + 1) % loop.Count]);
                if (a.Y > q.Y != b.Y > q.Y && q.X < a.X + (q.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y)) inside = !inside;
            }
            return inside;
        }
    }

    public partial class FacetedBrep
    {
        public FacetedBrep(IEnumerable<FacetedBrepFace> faces) { Faces = faces.ToList(); }

        public IList<FacetedBrepFace> Faces { get; }
    }

    public partial class FacetedBrepFace
    {
        public FacetedBrepFace(IEnumerable<Vector> vertices, IEnumerable<FacetedBrepFaceHole> holes)
        {
            Vertices = vertices.ToList();
            Holes = holes.ToList();
        }

        public IList<Vector> Vertices { get; }
        public IList<FacetedBrepFaceHole> Holes { get; }
        public bool HasHoles => Holes.Count > 0;
    }

    public partial class FacetedBrepFaceHole
    {
        public FacetedBrepFaceHole(IEnumerable<Vector> vertices) { Vertices = vertices.ToList(); }

        public IList<Vector> Vertices { get; }
    }
}

// Stand-in for the host program's model API: solids of parts and pours, written from the calls in src/.
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Solid
{
    public partial interface ISolid
    {
    }
}

namespace Tekla.Structures.Model
{
    /// <summary>The closed surface of an object, kept as planar faces whose normals point outwards.</summary>
    public partial class Solid : Tekla.Structures.Solid.ISolid
    {
        public enum SolidCreationTypeEnum { NORMAL, INTERNAL_USE }

        private readonly List<Face3> faces;

        public Solid(IEnumerable<Face3> faces)
        {
            this.faces = faces.ToList();
        }

        public Point MinimumPoint => AxisAlignedBox3.Around(faces.SelectMany(f => f.Points)).Min.ToPoint();

        public Point MaximumPoint => AxisAlignedBox3.Around(faces.SelectMany(f => f.Points)).Max.ToPoint();

        public IList<Face3> GetFaces() => faces.ToList();

        /// <summary>The faces that have an edge lying on the line of one of the given segments.</summary>
        public IEnumerable<Face3> FindFacesThatContainCollinearEdges(IEnumerable<Segment3> edges)
        {
            var lines = edges.Select(edge => edge.AsLine3()).ToList();
            return faces.Where(face => face.GetEdgeSegments().Any(faceEdge => lines.Any(line =>
                line.Contains(faceEdge.NegativeEnd, GeometryTolerance.Model) && line.Contains(faceEdge.PositiveEnd, GeometryTolerance.Model))));
        }
    }

    public abstract partial class Part
    {
        public Solid GetSolid() => GetSolid(Solid.SolidCreationTypeEnum.NORMAL);

        public Solid GetSolid(Solid.SolidCreationTypeEnum creationType)
        {
            var solidFaces = GetSolidFaces();
            return solidFaces == null ? null : new Solid(solidFaces);
        }

        /// <summary>The faces of the part's solid, computed from its own geometry; null for a part with no solid.</summary>
        protected virtual IEnumerable<Face3> GetSolidFaces() => null;
    }

    public partial class ContourPlate
    {
        /// <summary>The contour swept by the thickness of the plate profile (the number in its name), placed by the depth position.</summary>
        protected override IEnumerable<Face3> GetSolidFaces()
        {
            var digits = new string(Profile.ProfileString.Where(c => char.IsDigit(c) || c == '.').ToArray());
            if (Contour.ContourPoints.Count < 3 || !double.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var thickness))
            {
                return null;
            }

            var contour = Contour.ContourPoints.ToVector3List();
            PlaneWithVector3.TryGetPlane(contour, out var plane);
            var bottomOffset = Position.Depth == Position.DepthEnum.FRONT ? 0 : Position.Depth == Position.DepthEnum.BEHIND ? -thickness : -thickness / 2;
            var bottom = contour.Select(p => p + plane.Normal * bottomOffset).ToList();
            var top = bottom.Select(p => p + plane.Normal * thickness).ToList();
            var result = new List<Face3> { new Face3(top), new Face3(Enumerable.Reverse(bottom).ToList()) };
            for (var i = 0; i < contour.Count; i++)
            {
                var j = (i + 1) % contour.Count;
                result.Add(new Face3(new List<Vector3> { bottom[i], bottom[j], top[j], top[i] }));
            }

            return result;
        }
    }

    /// <summary>A pour: the cast-in-place concrete parts of one pour phase, cast together.</summary>
    public partial class PourObject : ModelObject
    {
        public int PourPhase { get; set; }

        public Solid GetSolid()
        {
            var solidFaces = ModelStore.Objects.Values.OfType<Part>()
                .Where(part => part.CastUnitType == Part.CastUnitTypeEnum.CAST_IN_PLACE && part.PourPhase == PourPhase)
                .Select(part => part.GetSolid()).Where(solid => solid != null).SelectMany(solid => solid.GetFaces()).ToList();
            return solidFaces.Count == 0 ? null : new Solid(solidFaces);
        }
    }
}

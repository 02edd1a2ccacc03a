// Stand-in for the host program's model API: rebar sets and their leg faces, boolean parts, control lines,
// leg surface creation and its preview, and pour section previews, written from the calls in src/.
using System.Collections.Generic;
using System.Linq;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model.Internal;

namespace Tekla.Structures.Model
{
    public partial class RebarSet : ModelObject
    {
        public List<RebarLegFace> LegFaces { get; set; } = new List<RebarLegFace>();
    }

    /// <summary>A face of concrete that the legs of a rebar set follow.</summary>
    public partial class RebarLegFace
    {
        public RebarLegFace() { }
        public RebarLegFace(Contour contour) { Contour = contour; }

        public Contour Contour { get; set; } = new Contour();
    }

    public abstract partial class BaseRebarModifier : ModelObject
    {
    }

    /// <summary>A part that cuts its father; the model keeps its own copy of the operative part.</summary>
    public partial class BooleanPart : ModelObject
    {
        public ModelObject Father { get; set; }
        public Part OperativePart { get; set; }

        /// <summary>Fails unless the father and the operative part are given and the father is in the model.</summary>
        public override bool Insert() =>
            Father != null && OperativePart != null && ModelStore.Objects.ContainsKey(Father.Identifier.ID) && base.Insert();
    }

    /// <summary>A line in the model, for example the orientation of an object.</summary>
    public partial class ControlLine : ModelObject
    {
        public LineSegment Line { get; set; } = new LineSegment();
    }

    public partial class Solid
    {
        /// <summary>The solid of a stored part or pour object, or null.</summary>
        internal static Solid OfStored(Identifier identifier) =>
            identifier != null && ModelStore.Objects.TryGetValue(identifier.ID, out var stored) ? stored.GetObjectSolid() : null;
    }

    /// <summary>The preview of the leg surface that a face of a concrete object would give.</summary>
    public partial class SurfacePreviewProvider
    {
        public IList<FacetedBrep> GetSurfaceCreationPreview(Identifier identifier, Vector3 point, UnitVector3 normal)
        {
            var face = Solid.OfStored(identifier)?.FindFace(point, normal);
            if (face == null) return new List<FacetedBrep>();
            return new List<FacetedBrep>
            {
                new FacetedBrep(new[]
                {
                    new FacetedBrepFace(face.Points.Select(p => p.ToVector()),
                        face.Holes.Select(hole => new FacetedBrepFaceHole(hole.Points.Select(p => p.ToVector()))))
                })
            };
        }
    }

    /// <summary>The sections of a pour, one polymesh of a single polygon for each position and normal.</summary>
    public partial class PourBreakPreviewSelector
    {
        /// <summary>
        /// Polygons are wound clockwise about the normal. Pour breaks are not modelled, so the analysis
        /// geometry is the actual one.
        /// </summary>
        public IEnumerable<FacetedBrep> GetSinglePolygonPolymeshes(ModelObject pour, Dictionary<Vector3, UnitVector3> positionsAndNormals, bool actual)
        {
            var solid = (pour as PourObject)?.GetSolid();
            if (solid == null) yield break;
            foreach (var positionAndNormal in positionsAndNormals)
            {
                foreach (var section in solid.GetIntersectionFaces(new Plane3(positionAndNormal.Value, positionAndNormal.Key)))
                {
                    yield return new FacetedBrep(new[]
                    {
                        new FacetedBrepFace(section.Points.Reverse().Select(p => p.ToVector()),
                            section.Cuts.Select(cut => new FacetedBrepFaceHole(cut.Points.Reverse().Select(p => p.ToVector()))))
                    });
                }
            }
        }
    }
}

namespace Tekla.Structures.ModelInternal
{
    using Tekla.Structures.Model;

    public static partial class SurfaceObjectCreator
    {
        /// <summary>
        /// Adds the face of the object that holds the point and points along the normal to the rebar set's leg
        /// faces; false when there is no such face or no such rebar set.
        /// </summary>
        public static bool CreateRebarLegSurfaceObjectByFace(Identifier objectIdentifier, Vector point, Vector normal, int rebarSetId)
        {
            var face = Tekla.Structures.Model.Solid.OfStored(objectIdentifier)?.FindFace(point.ToVector3(), normal.ToVector3());
            var rebarSet = new RebarSet { Identifier = new Identifier(rebarSetId) };
            if (face == null || !rebarSet.Select()) return false;
            var contour = new Contour();
            foreach (var p in face.Points) contour.AddContourPoint(new ContourPoint(p.ToPoint(), null));
            rebarSet.LegFaces.Add(new RebarLegFace(contour));
            return rebarSet.Modify();
        }
    }
}

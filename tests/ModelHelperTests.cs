/*
 * Tests ModelHelper on objects read back through Model. It covers inserting a rebar set with one
 * cutting plate per face and cloning the applied creation attributes. It also checks whether a
 * part or pour counts as concrete, reading a face cover with an option fallback, choosing a
 * positive direction, and cross-sections of parts and pours. The remaining tests cover leg
 * surfaces created from a picked face and committing a named command. The static constructor
 * registers two catalog materials and one advanced option for the class. Slab inserts a
 * cast-in-place plate, and the slabs sit at separate X ranges, with pour phase 71 grouping two of
 * them under one pour.
 */
using System.Collections.Generic;
using System.Linq;
using QuavoVan.Common.RebarSet;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

namespace QuavoVan.Common.Tests
{
    public class ModelHelperTests
    {
        /// <summary>
        /// Fills the shared catalog and settings once before the class's first test.
        /// </summary>
        static ModelHelperTests()
        {
            // TEST-C25 is registered as concrete and TEST-S235 as steel; NOT-IN-CATALOG, used
            // below, is never added.
            CatalogHandler.Materials.Add(new MaterialItem("TEST-C25", MaterialItem.MaterialItemTypeEnum.MATERIAL_CONCRETE));
            CatalogHandler.Materials.Add(new MaterialItem("TEST-S235", MaterialItem.MaterialItemTypeEnum.MATERIAL_STEEL));
            // The option that GetFaceCover falls back to when the object has no cover attribute.
            TeklaStructuresSettings.AdvancedOptions["XS_TEST_COVER"] = "30";
        }

        /// <summary>A slab of 200 thickness (z from -100 to 100) over the rectangle, inserted into the model.</summary>
        private static ContourPlate Slab(double x0, double y0, double x1, double y1, string material = "TEST-C25", int pourPhase = 0)
        {
            var plate = new ContourPlate();
            foreach (var (x, y) in new[] { (x0, y0), (x1, y0), (x1, y1), (x0, y1) })
            {
                plate.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            plate.Profile.ProfileString = "200";
            plate.Material.MaterialString = material;
            plate.CastUnitType = Part.CastUnitTypeEnum.CAST_IN_PLACE;
            // The pour test relies on this phase matching its PourObject's phase.
            plate.PourPhase = pourPhase;
            plate.Insert();
            return plate;
        }

        [Fact]
        public void InsertsARebarSetWithACutPartForEachFace()
        {
            // Two vertical faces at y 0 and y 300, each 1000 long in x and 200 high in z.
            var faces = new[] { 0.0, 300.0 }.Select(y => new Face3(new List<Vector3>
                { new Vector3(0, y, -100), new Vector3(1000, y, -100), new Vector3(1000, y, 100), new Vector3(0, y, 100) })).ToList();
            var rebarSet = new Tekla.Structures.Model.RebarSet();

            new ModelHelper().InsertRebarSetAndCuts(rebarSet, faces);

            Assert.True(rebarSet.Identifier.IsValid());
            // Each face becomes one boolean whose operative part is a ContourPlate cut named
            // CUTPART, with ANTIMATERIAL material, profile 200 and middle depth. Its contour is
            // the face's points in the same order.
            var cuts = rebarSet.GetBooleans().Select(b => (ContourPlate)b.OperativePart).ToList();
            Assert.Equal(2, cuts.Count);
            Assert.All(cuts, cut => Assert.Equal(("CUTPART", "ANTIMATERIAL", "200", Position.DepthEnum.MIDDLE),
                (cut.Name, cut.Material.MaterialString, cut.Profile.ProfileString, cut.Position.Depth)));
            Assert.Equal(faces[1].Points, cuts[1].Contour.ContourPoints.ToVector3List());
            // The cut parts are not found in the model as objects of their own.
            Assert.All(cuts, cut => Assert.Null(new Model().SelectModelObject(cut.Identifier)));
        }

        [Fact]
        public void TheRebarSetTakesTheAppliedAttributesWithoutLegFacesAndItsUserPropertiesOnInsert()
        {
            var applied = new Tekla.Structures.Model.RebarSet();
            // A leg face and a user property are set before ApplyAttributes; the clone is expected
            // to come back without the leg face but to keep the property.
            applied.LegFaces.Add(new RebarLegFace());
            applied.SetUserProperty("TEST_SPACING", 125.0);
            applied.ApplyAttributes();
            var helper = new ModelHelper();

            var rebarSet = helper.CloneCreationRebarSet();
            Assert.Empty(rebarSet.LegFaces);
            // A null face produces no cut, yet the set is still inserted and its user property is
            // stored on insert.
            helper.InsertRebarSetAndCuts(rebarSet, new Face3[] { null });

            var spacing = 0.0;
            Assert.True(((Tekla.Structures.Model.RebarSet)new Model().SelectModelObject(rebarSet.Identifier)).GetUserProperty("TEST_SPACING", ref spacing));
            Assert.Equal(125.0, spacing);
            Assert.Empty(rebarSet.GetBooleans());
        }

        /// <summary>
        /// A part counts as concrete only if its material is in the catalog as concrete and its
        /// cambering is 0. Steel, an unknown material and cambering 15 each give false, and
        /// IsConcreteObject agrees with IsConcretePart for parts.
        /// </summary>
        [Theory]
        [InlineData("TEST-C25", 0.0, true)]
        [InlineData("TEST-S235", 0.0, false)]
        [InlineData("NOT-IN-CATALOG", 0.0, false)]
        [InlineData("TEST-C25", 15.0, false)]
        public void AConcretePartHasAConcreteCatalogMaterialAndNoDeforming(string material, double cambering, bool concrete)
        {
            var part = Slab(0, 0, 100, 100, material);
            part.DeformingData.Cambering = cambering;
            var helper = new ModelHelper();

            Assert.Equal(concrete, helper.IsConcretePart(part));
            Assert.Equal(concrete, helper.IsConcreteObject(part));
        }

        [Fact]
        public void APourIsAConcreteObjectButNotAPart()
        {
            var helper = new ModelHelper();
            // A pour counts as a concrete object although it is not a part; null is not concrete.
            Assert.True(helper.IsConcreteObject(new PourObject()));
            Assert.False(helper.IsConcretePart(new PourObject()));
            Assert.False(helper.IsConcreteObject(null));
        }

        /// <summary>
        /// Cover lookup: the object's TEST_COVER attribute (45) when the object has it, else the
        /// advanced option (30), which also applies when no object is given; an option that is not
        /// set gives null.
        /// </summary>
        [Theory]
        [InlineData(true, true, "XS_TEST_COVER", 45.0)]
        [InlineData(true, false, "XS_TEST_COVER", 30.0)]
        [InlineData(false, false, "XS_TEST_COVER", 30.0)]
        [InlineData(true, false, "XS_TEST_NO_SUCH_OPTION", null)]
        public void TheFaceCoverComesFromTheAttributeElseTheOption(bool withObject, bool withAttribute, string option, double? cover)
        {
            var part = Slab(0, 0, 100, 100);
            if (withAttribute) part.SetUserProperty("TEST_COVER", 45.0);

            Assert.Equal(cover, new ModelHelper().GetFaceCover(withObject ? part : null, "TEST_COVER", option));
        }

        /// <summary>
        /// With (0.5, 0.5, -0.7) the largest absolute component is Z and it is negative, so the
        /// vector is reversed to (-0.5, -0.5, 0.7). In the other two rows X and Y tie at 0.6, and
        /// the expected results follow the sign of Y: (0.6, -0.6, 0.5) is reversed and (0.6, 0.6,
        /// 0.5) is kept.
        /// </summary>
        [Theory]
        [InlineData(0.6, -0.6, 0.5, -0.6, 0.6, -0.5)]
        [InlineData(0.5, 0.5, -0.7, -0.5, -0.5, 0.7)]
        [InlineData(0.6, 0.6, 0.5, 0.6, 0.6, 0.5)]
        public void ThePositiveDirectionPointsAlongItsStrictlyLargestAxis(double x, double y, double z, double ex, double ey, double ez)
        {
            var chosen = ModelHelper.ChoosePositiveDirection(new UnitVector3(x, y, z));

            Assert.True(chosen.Equivalent(new UnitVector3(ex, ey, ez), new Tekla.BIM.Geometry.GeometryTolerance(1e-9, 1e-9)));
        }

        [Fact]
        public void TheCrossSectionOfAPartIsTheSameForEitherNormal()
        {
            var slab = Slab(20000, 0, 24000, 3000);
            var helper = new ModelHelper();

            // Section through x 21000 of the slab spanning 20000 to 24000 by 0 to 3000. The slab
            // has no opening, so the cut index is -1, and -X and +X give the same four points in
            // the same order.
            Assert.True(helper.CalculateCrossSection(new Vector3(21000, 1000, 0), -UnitVector3.UnitX, slab, false, out var face, out var cutIndex));
            helper.CalculateCrossSection(new Vector3(21000, 1000, 0), UnitVector3.UnitX, slab, false, out var other, out _);

            Assert.Equal(-1, cutIndex);
            Assert.Equal(new[] { new Vector3(21000, 3000, 100), new Vector3(21000, 0, 100), new Vector3(21000, 0, -100), new Vector3(21000, 3000, -100) }, face.Points);
            Assert.Equal(face.Points, other.Points);
        }

        [Fact]
        public void TheCrossSectionOfAPourIsItsPartNearestThePositionForEitherNormal()
        {
            Slab(30000, 0, 34000, 1000, pourPhase: 71);
            Slab(30000, 2000, 34000, 3000, pourPhase: 71);
            var pour = new PourObject { PourPhase = 71 };
            pour.Insert();

            // The pour gathers both phase-71 slabs, and y 2100 lies inside the second one (y 2000
            // to 3000), so the section comes from it. Either normal gives the same points, so the
            // face keeps the +X normal.
            Assert.True(new ModelHelper().CalculateCrossSection(new Vector3(31000, 2100, 0), UnitVector3.UnitX, pour, true, out var face, out _));
            new ModelHelper().CalculateCrossSection(new Vector3(31000, 2100, 0), -UnitVector3.UnitX, pour, true, out var other, out _);

            Assert.Equal(new[] { 2000.0, 3000.0 }, face.Points.Select(p => p.Y).Distinct().OrderBy(y => y));
            Assert.True(face.Normal.Equivalent(UnitVector3.UnitX));
            Assert.Equal(face.Points, other.Points);
        }

        /// <summary>One plate: a square whose opening comes within 0.5 of its left edge, and a slab left of it under the position.</summary>
        [Fact]
        public void TheCutIndexIsThatOfTheNearestFace()
        {
            // Relative to x 60000, the contour traces the 1000 square from (0, 250), then an inner
            // loop inset by 0.5, then a block from x -50 to -1000. Each loop closes back at (0,
            // 250).
            var plate = new ContourPlate { Profile = { ProfileString = "200" } };
            foreach (var (x, y) in new[] { (0, 250), (0, 0), (1000, 0), (1000, 1000), (0, 1000), (0, 250), (0.5, 250), (0.5, 500), (500, 500), (500, 0.5),
                (0.5, 0.5), (0.5, 250), (0, 250), (-50, 250), (-50, 500), (-1000, 500), (-1000, 0), (-50, 0), (-50, 250) })
            {
                plate.AddContourPoint(new ContourPoint(new Point(60000 + x, y, 0), null));
            }
            plate.Insert();

            // In the plate's terms the position is x -100, inside the left block. That block has
            // no opening, so the section has no cuts and the index is -1, although the square's
            // opening lies only 100.5 away.
            Assert.True(new ModelHelper().CalculateCrossSection(new Vector3(59900, 300, 0), UnitVector3.UnitZ, plate, false, out var face, out var cutIndex));

            Assert.Empty(face.Cuts);
            Assert.Equal(-1, cutIndex);
        }

        [Fact]
        public void NoCrossSectionForAnObjectThatIsNeitherPartNorPour()
        {
            var line = new ControlLine();
            line.Insert();

            // A control line is neither part nor pour, so the call fails with a null face and -1.
            Assert.False(new ModelHelper().CalculateCrossSection(Vector3.Zero, UnitVector3.UnitZ, line, true, out var face, out var cutIndex));
            Assert.Null(face);
            Assert.Equal(-1, cutIndex);
        }

        [Fact]
        public void AHitJustOffTheFaceGivesTheLegSurfaceAndItsPreview()
        {
            var slab = Slab(50000, 0, 52000, 1000);
            var top = slab.GetSolid().GetFaces().Single(f => f.Normal.Z > 0.5);
            // The hit point lies 0.05 above the top face at z 100 and still counts as a hit on it.
            var hit = new ToleratedFace(slab.Identifier, top, new Vector3(51000, 500, 100.05), UnitVector3.UnitZ);
            var rebarSet = new Tekla.Structures.Model.RebarSet();
            rebarSet.Insert();
            var helper = new ModelHelper();

            var preview = helper.GetSurfaceCreationPreview(hit);
            helper.CreateRebarLegSurface(rebarSet.Identifier.ID, hit);
            // A null hit adds no leg face, so exactly the one from the first call remains;
            // likewise, the preview for a null hit is null.
            helper.CreateRebarLegSurface(rebarSet.Identifier.ID, null);

            Assert.Single(preview);
            Assert.Single(((Tekla.Structures.Model.RebarSet)new Model().SelectModelObject(rebarSet.Identifier)).LegFaces);
            Assert.Null(helper.GetSurfaceCreationPreview(null));
        }

        [Fact]
        public void ChangesAreCommittedAsANamedCommand()
        {
            // The name is committed with the prefix TsCommand: in front.
            new ModelHelper().CommitChanges("Test.RebarSet");

            Assert.Equal("TsCommand:Test.RebarSet", Model.CommittedCommands.Last());
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using QuavoVan.Common.FaceManipulation;
using QuavoVan.Common.OrientationModification;
using QuavoVan.Common.PlateModification;
using QuavoVan.Common.RebarSet;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.Example
{
    /// <summary>
    /// Drags a contour plate's faces, edits an orientation line, and runs the rebar-set helper on concrete and
    /// steel parts.
    /// </summary>
    internal static class FaceOrientationRebarExample
    {
        public static void Run()
        {
            DragPlateFaces();
            EditOrientationLine();
            UseModelHelper();
        }

        /// <summary>The plug-in's face manipulator: the plate's solid faces, each change made by ContourPlateModifier.</summary>
        private sealed class PlateFaceManipulator : FaceDraggingManipulator<ContourPlate>
        {
            public PlateFaceManipulator(ContourPlate plate) : base(plate) { }

            protected override ICollection<Face3> GetFaces() => Target.GetSolid().GetFaces();

            protected override void OnFaceChanged(IHandle sender, HandleLocationChangedEventArgs args)
            {
                var face = Faces[(int)sender.Tag];
                var modified = new ContourPlateModifier(Target, Faces).TranslateFace(face, args.Translation, Target.Position.Depth);
                System.Console.WriteLine($"  face {sender.Tag} (normal {face.Normal}) moved by {args.Translation}: modified {modified}");
                if (modified)
                {
                    Target.Modify();
                    new Model().CommitChanges("Modify plate by face");
                }
            }

            // The host reports the changed plate; the handles are built again on its new faces.
            protected override void OnTargetObjectUpdated(ContourPlate oldInstance) => InvokeUpdateView();
        }

        private static void DragPlateFaces()
        {
            System.Console.WriteLine("== Face dragging");
            var plate = Plate("PL20", "S355", false, (0, 0), (1000, 0), (1000, 500), (0, 500));
            var manipulator = new PlateFaceManipulator(plate);
            var manager = new ManipulatorManager();
            manager.Attach(manipulator);
            PrintHandles(manager);

            var top = FaceHandle(manager, UnitVector3.UnitZ);
            top.Highlight(true);
            System.Console.WriteLine($"top handle highlighted: visible {top.Visible}");
            top.Highlight(false);
            System.Console.WriteLine($"top handle no longer highlighted: visible {top.Visible}");
            top.Select(true);
            top.Highlight(true);
            top.Highlight(false);
            System.Console.WriteLine($"top handle selected, highlighted and left: visible {top.Visible}");

            System.Console.WriteLine("drag the top face by (30, 40, 10), the drag keeps to the face normal:");
            top.Drag(new Vector3(30, 40, 10));
            manipulator.Update(plate.Identifier);
            PrintPlate(plate.Identifier);

            System.Console.WriteLine("type 100 on the side face at x = 1000:");
            FaceHandle(manager, UnitVector3.UnitX).TypeValue(100);
            manipulator.Update(plate.Identifier);
            PrintPlate(plate.Identifier);

            System.Console.WriteLine("drag the side face at y = 500 by (0, 200, 0) and cancel:");
            FaceHandle(manager, UnitVector3.UnitY).Drag(new Vector3(0, 200, 0), interrupted: true);
            PrintPlate(plate.Identifier);
            PrintHandles(manager);
        }

        private static Handle FaceHandle(ManipulatorManager manager, UnitVector3 normal) =>
            manager.Handles.Cast<Handle>().First(handle => handle.Face.Normal.Equivalent(normal));

        private static void PrintHandles(ManipulatorManager manager)
        {
            System.Console.WriteLine("  handles: " + string.Join(", ", manager.Handles.Cast<Handle>().Select(handle =>
                $"{handle.Tag} at {handle.Location}{(handle.Visible ? " (visible)" : "")}")));
        }

        private static void PrintPlate(Identifier identifier)
        {
            var plate = (ContourPlate)new Model().SelectModelObject(identifier);
            var points = string.Join(" ", plate.Contour.ContourPoints.Cast<ContourPoint>().Select(p => p.ToString()));
            System.Console.WriteLine($"  in the model: profile {plate.Profile.ProfileString}, contour {points}");
        }

        private static void EditOrientationLine()
        {
            System.Console.WriteLine("== Orientation line");
            var line = new ControlLine { Line = new LineSegment(new Point(0, 0, 0), new Point(1000, 0, 0)) };
            line.Insert();
            var manipulator = new OrientationLineManipulator(line, line.Line, 500);
            var manager = new ManipulatorManager();
            manager.Attach(manipulator);
            var handles = manager.Handles.Cast<Handle>().ToList();
            Handle start = handles[0], end = handles[1], middle = handles[2];
            PrintLine(manager, line.Identifier);

            System.Console.WriteLine("drag the end by (0, 1000, 0):");
            end.Drag(new Vector3(0, 1000, 0));
            PrintLine(manager, line.Identifier);

            System.Console.WriteLine("drag the whole line by (0, 0, 500):");
            middle.Drag(new Vector3(0, 0, 500));
            PrintLine(manager, line.Identifier);

            System.Console.WriteLine("drag the start by (-500, 0, 0):");
            start.Drag(new Vector3(-500, 0, 0));
            PrintLine(manager, line.Identifier);

            System.Console.WriteLine("type the direction (0, -3, 4), then the plug-in refreshes:");
            middle.TypeCoordinates(new Vector3(0, -3, 4));
            manipulator.Refresh(line.Line);
            PrintLine(manager, line.Identifier);

            System.Console.WriteLine("type only the axis prefix X:");
            manager.Handles.Cast<Handle>().Last().TypeCoordinates(Vector3.Zero, NumericAxisPrefix.X);
            manipulator.Refresh(line.Line);
            PrintLine(manager, line.Identifier);

            System.Console.WriteLine("type (0, 1, 0) and cancel:");
            manager.Handles.Cast<Handle>().Last().TypeCoordinates(new Vector3(0, 1, 0), canceled: true);
            PrintLine(manager, line.Identifier);
            System.Console.WriteLine("  commits: " + Model.CommittedCommands.Count(c => c == "TsCommand:Common.DirectModification"));
        }

        private static void PrintLine(ManipulatorManager manager, Identifier identifier)
        {
            var stored = (ControlLine)new Model().SelectModelObject(identifier);
            System.Console.WriteLine($"  in the model: {stored.Line}, length {stored.Line.Length():0.#}");
            System.Console.WriteLine("  handles: " + string.Join(", ", manager.Handles.Cast<Handle>().Select(h =>
                h.Face == null && h.StartPoint.Equivalent(h.EndPoint) ? $"point {h.Location}" : $"segment {h.Segment}")));
            System.Console.WriteLine("  drawn: " + string.Join(", ", manager.Drawn.Where(d => !(d is Tekla.BIM.DirectManipulation.Services.Graphics.DrawnLine))));
        }

        private static void UseModelHelper()
        {
            System.Console.WriteLine("== Rebar-set helper");
            CatalogHandler.Materials.Add(new MaterialItem("C30/37", MaterialItem.MaterialItemTypeEnum.MATERIAL_CONCRETE));
            CatalogHandler.Materials.Add(new MaterialItem("S355", MaterialItem.MaterialItemTypeEnum.MATERIAL_STEEL));
            TeklaStructuresSettings.AdvancedOptions["XS_REBAR_DEFAULT_COVER"] = "25";

            var slab = Plate("200", "C30/37", true, (0, 0), (4000, 0), (4000, 3000), (0, 3000));
            slab.SetUserProperty("FACE_COVER", 40.0);
            var steel = Plate("PL20", "S355", false, (5000, 0), (5400, 0), (5400, 400), (5000, 400));
            var cambered = Plate("300", "C30/37", false, (0, 4000), (4000, 4000), (4000, 4300), (0, 4300));
            cambered.DeformingData.Cambering = 20;
            cambered.Modify();
            var pour = new PourObject { PourPhase = 0 };
            pour.Insert();

            var helper = new ModelHelper();
            foreach (var (name, o) in new (string, object)[] { ("slab", slab), ("steel plate", steel), ("cambered concrete plate", cambered), ("pour", pour) })
            {
                System.Console.WriteLine($"{name}: concrete part {helper.IsConcretePart(o)}, concrete object {helper.IsConcreteObject(o)}");
            }

            System.Console.WriteLine($"face cover of the slab {helper.GetFaceCover(slab, "FACE_COVER", "XS_REBAR_DEFAULT_COVER")}, " +
                $"of the steel plate {helper.GetFaceCover(steel, "FACE_COVER", "XS_REBAR_DEFAULT_COVER")}, " +
                $"with an unknown option '{helper.GetFaceCover(steel, "FACE_COVER", "XS_NO_SUCH_OPTION")}'");

            foreach (var (name, o) in new (string, ModelObject)[] { ("slab", slab), ("pour", pour) })
            {
                foreach (var normal in new[] { UnitVector3.UnitX, -UnitVector3.UnitX })
                {
                    helper.CalculateCrossSection(new Vector3(1000, 1500, 0), normal, o, true, out var section, out var cutIndex);
                    System.Console.WriteLine($"cross section of the {name} at x = 1000, normal {normal}: {string.Join(" ", section.Points)} (normal {section.Normal}, cut {cutIndex})");
                }
            }
            helper.CalculateCrossSection(new Vector3(1000, 1500, 0), UnitVector3.UnitY, slab, true, out var crossSection, out _);

            var parts = helper.GetPartsByBoundingBox(new AxisAlignedBox3(new Vector3(-100, -100, -500), new Vector3(6000, 1000, 500)), helper.IsConcretePart);
            System.Console.WriteLine("concrete parts in the box (-100, -100, -500)-(6000, 1000, 500): " + string.Join(", ", parts.Select(p => $"{p.Identifier} {p.Material.MaterialString}")));

            var applied = new Tekla.Structures.Model.RebarSet();
            applied.SetUserProperty("SPACING", 150.0);
            applied.LegFaces.Add(new RebarLegFace());
            applied.ApplyAttributes();
            var rebarSet = helper.CloneCreationRebarSet();
            System.Console.WriteLine($"new rebar set from the applied attributes: {rebarSet.LegFaces.Count} leg faces");
            helper.InsertRebarSetAndCuts(rebarSet, new[] { crossSection });
            var spacing = 0.0;
            var stored = (Tekla.Structures.Model.RebarSet)new Model().SelectModelObject(rebarSet.Identifier);
            stored.GetUserProperty("SPACING", ref spacing);
            System.Console.WriteLine($"rebar set {rebarSet.Identifier} inserted, spacing {spacing}");
            foreach (var boolean in stored.GetBooleans())
            {
                var cut = (ContourPlate)boolean.OperativePart;
                System.Console.WriteLine($"  cut part {cut.Name} {cut.Material.MaterialString} {cut.Profile.ProfileString}, contour " +
                    string.Join(" ", cut.Contour.ContourPoints.Cast<ContourPoint>()) + $", still a part of its own: {new Model().SelectModelObject(cut.Identifier) != null}");
            }

            var top = slab.GetSolid().GetFaces().First(face => face.Normal.Z > 0.5);
            var hit = new ToleratedFace(slab.Identifier, top, new Vector3(2000, 1000, 100.05), UnitVector3.UnitZ);
            var preview = helper.GetSurfaceCreationPreview(hit);
            System.Console.WriteLine($"leg surface preview on the slab top: {preview.Count} polymesh, vertices " +
                string.Join(" ", preview.SelectMany(brep => brep.Faces).SelectMany(face => face.Vertices)));
            helper.CreateRebarLegSurface(rebarSet.Identifier.ID, hit);
            stored = (Tekla.Structures.Model.RebarSet)new Model().SelectModelObject(rebarSet.Identifier);
            System.Console.WriteLine("leg faces of the rebar set: " + string.Join("; ", stored.LegFaces.Select(face => string.Join(" ", face.Contour.ContourPoints.Cast<ContourPoint>()))));

            CoordinateSystem3.WorkPlane = new CoordinateSystem3(new Vector3(500, 0, 0), UnitVector3.UnitY, -UnitVector3.UnitX, UnitVector3.UnitZ);
            System.Console.WriteLine($"X of a work plane turned by 90 degrees, in global: {helper.FromCurrentToGlobal(UnitVector3.UnitX)}");
            CoordinateSystem3.WorkPlane = new CoordinateSystem3(Vector3.Zero, UnitVector3.UnitX, UnitVector3.UnitY, UnitVector3.UnitZ);

            helper.CommitChanges("Common.RebarSet");
            System.Console.WriteLine("last command: " + Model.CommittedCommands.Last());
        }

        private static ContourPlate Plate(string profile, string material, bool castInPlace, params (double X, double Y)[] corners)
        {
            var plate = new ContourPlate();
            foreach (var (x, y) in corners)
            {
                plate.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            plate.Profile.ProfileString = profile;
            plate.Material.MaterialString = material;
            plate.Position.Depth = Position.DepthEnum.MIDDLE;
            plate.CastUnitType = castInPlace ? Part.CastUnitTypeEnum.CAST_IN_PLACE : Part.CastUnitTypeEnum.PRECAST;
            plate.Insert();
            return plate;
        }
    }
}

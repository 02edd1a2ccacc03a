using System;
using System.Collections.Generic;
using System.Linq;
using QuavoVan.Common.Graphics;
using QuavoVan.Common.Item;
using QuavoVan.Common.Polymesh;
using QuavoVan.Common.WarehouseItem;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.State;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Dialog.Data;
using Tekla.Structures.DirectManipulation.Model;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.Internal;
using Tekla.Structures.ObjectProperties.Contracts;

namespace QuavoVan.Common.Example
{
    /// <summary>
    /// Places a custom part and a brep on a base plate, as the warehouse placing tool does: the plug-in starts the
    /// sessions, the user drags the coordinate-system manipulator and types dimension values.
    /// </summary>
    internal static class PlacingExample
    {
        /// <summary>Box axes of an item standing on a horizontal plate: X along global X, Y up.</summary>
        private static CoordinateSystem3 StandingAt(Vector3 origin) =>
            new CoordinateSystem3(origin, UnitVector3.UnitX, UnitVector3.UnitZ, -UnitVector3.UnitY);

        public static void Run()
        {
            Console.WriteLine("== Placing warehouse items");
            var plate = new ContourPlate();
            foreach (var (x, y) in new[] { (0.0, 5000.0), (2000.0, 5000.0), (2000.0, 6000.0), (0.0, 6000.0) })
            {
                plate.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            plate.Profile.ProfileString = "PL20";
            plate.Position.Depth = Position.DepthEnum.FRONT;
            plate.Insert();
            Console.WriteLine($"base plate {plate.Identifier}: x 0..2000, y 5000..6000, top face at z 20");

            // The host's catalogs: a custom-part definition and a shape, and the dialogs' applied values.
            var crateEdges = BoxEdges(new Vector3(0, -150, -200), new Vector3(800, 150, 200)).ToList();
            CustomPartPropertySelector.Definitions.Add(new CustomPartDefinition("Crate", new Vector3(0, -150, -200), new Vector3(800, 150, 200), crateEdges));
            DialogData.Apply("Crate", new Position { Depth = Position.DepthEnum.FRONT, Plane = Position.PlaneEnum.MIDDLE, Rotation = Position.RotationEnum.TOP });
            new ShapeItem { Name = "Pallet", ShapeFacetedBrep = BoxBrep(new Vector3(0, 0, -400), new Vector3(1200, 150, 400)) }.Insert();

            PlaceCustomPart();
            PlaceBrep();
            DrawPreviews();
        }

        private static void PlaceCustomPart()
        {
            Console.WriteLine("-- custom part 'Crate' (two input points)");
            var crate = new CustomPart { Name = "Crate" };
            crate.SetInputPointType(InputPointType.TwoPoints);
            var properties = new CustomPartProperties(crate, CommandType.WarehouseItemModification, null, "PlaceWarehouseItem");
            Console.WriteLine($"job 6: input point type read from the attribute: {crate.GetInputPointType()}, valid definition: {properties.IsValid}");

            // The plug-in shows the preview where the user picked, snaps it and writes the item (job 2).
            properties.Select();
            var placing = new PlacingItemPreview(properties);
            new ManipulatorManager().Attach(placing);
            placing.CoordinateSystem = StandingAt(new Vector3(300, 5800, 20));
            placing.UpdateSnappedGeometry();
            PrintSnap("job 4: snapped before insertion", placing.SnappedGeometry);
            var inserted = placing.InsertItemIntoModel(0);
            Console.WriteLine($"job 2: InsertItemIntoModel(0): {inserted}; committed '{Model.CommittedCommands.Last()}'");
            PrintCustomPart(crate.Identifier);
            PrintSnap("job 4: snap read back from the model", properties.GetSnappedGeometry());

            // The plug-in starts the placing session on the item in the model (job 1).
            var manager = new ManipulatorManager();
            var preview = properties.Update(crate.Identifier, manager);
            PrintSession(properties, preview, manager);

            // The user drags the coordinate-system manipulator (job 3).
            var coordinateSystem = manager.AllManipulators.OfType<CoordinateSystemManipulator>().Single();
            var origin = (Handle)coordinateSystem.Origin;
            origin.DragOngoing += (sender, args) =>
            {
                var lines = manager.Drawn.OfType<DrawnLine>().ToList();
                Console.WriteLine($"   while dragging: item hidden {crate.IsHidden()}; job 5: extrema box lines " + string.Join(", ", lines
                    .Where(l => l.CurveType.ToString().StartsWith("ExtremaPoint")).GroupBy(l => l.CurveType).Select(g => $"{g.Count()} {g.Key}")) +
                    $" spanning {Span(lines.Where(l => l.CurveType.ToString().StartsWith("ExtremaPoint")).ToList())}, item lines " +
                    $"{lines.Count(l => l.CurveType == CurveType.ExtremaEdgeItem)} spanning {Span(lines.Where(l => l.CurveType == CurveType.ExtremaEdgeItem).ToList())}");
            };
            origin.Drag(new Vector3(400, -300, 0));
            Console.WriteLine($"job 3: dragged the origin by (400, -300, 0): hidden {crate.IsHidden()}, committed '{Model.CommittedCommands.Last()}'");
            PrintCustomPart(crate.Identifier);
            PrintDimensions(manager);

            var commits = Model.CommittedCommands.Count;
            origin.Drag(new Vector3(-500, 0, 0), interrupted: true);
            Console.WriteLine($"job 3: interrupted drag by (-500, 0, 0): new commits {Model.CommittedCommands.Count - commits}, preview origin {preview.CoordinateSystem.Origin}");
            PrintCustomPart(crate.Identifier);

            var planeDimension = manager.Dimensions.First(d => d.Segment.Direction.ParallelTo(UnitVector3.UnitY));
            planeDimension.TypeMeasure(250);
            Console.WriteLine("job 3: typed 250 into the plane dimension along Y");
            PrintCustomPart(crate.Identifier);
            var heightDimension = manager.Dimensions.First(d => d.Segment.Direction.ParallelTo(UnitVector3.UnitZ));
            heightDimension.TypeMeasure(100);
            Console.WriteLine("job 3: typed 100 into the height dimension");
            PrintCustomPart(crate.Identifier);
            PrintDimensions(manager);
            Console.WriteLine($"job 3: message shown: '{UserNotifications.Messages.Last()}'");

            Console.WriteLine($"job 5: after the change was written: {manager.Drawn.OfType<DrawnLine>().Count(l => l.CurveType == CurveType.ExtremaEdgeItem)} item lines (hidden)");
        }

        private static void PlaceBrep()
        {
            Console.WriteLine("-- brep of shape 'Pallet' (applied attributes of a steel item)");
            var factory = new AppliedAttributesObjectPropertiesFactory();
            factory.Apply("SteelItem", new Dictionary<string, object>
            {
                ["proPROFILE"] = "Pallet", ["proNAME"] = "PALLET", ["proMATERIAL"] = "S235", ["proFinish"] = "PAINT", ["proCLASS"] = 3,
                ["proSERIE"] = "P", ["proSTARTNUMBER"] = 1, ["proASSEMBLYSERIE"] = "PA", ["proASSEMBLYSTARTNUMBER"] = 1,
                ["proPOSITION_AT_DEPTH"] = (int)Position.DepthEnum.FRONT, ["proPOSITION_AT_DEPTH_OFFSET"] = 0.0,
                ["proPOSITION_ON_PLANE"] = (int)Position.PlaneEnum.MIDDLE, ["proPOSITION_ON_PLANE_OFFSET"] = 0.0,
                ["proROTATION"] = (int)Position.RotationEnum.TOP, ["proROTATION_OFFSET"] = 0.0,
                ["proDX1"] = 0.0, ["proDY1"] = 0.0, ["proDZ1"] = 0.0, ["proDX2"] = 0.0, ["proDY2"] = 0.0, ["proDZ2"] = 0.0,
            });
            var properties = new BrepProperties(new BrepAppliedAttributesProvider(factory, "SteelItem"));
            Console.WriteLine($"job 6: selected with applied attributes: {properties.Select()}");
            var brep = (Brep)properties.ModelObject;
            Console.WriteLine($"job 6: brep {brep.Name}, profile {brep.Profile.ProfileString}, material {brep.Material.MaterialString}, " +
                $"finish {brep.Finish}, class {brep.Class}, part {brep.PartNumber.Prefix}/{brep.PartNumber.StartNumber}, " +
                $"assembly {brep.AssemblyNumber.Prefix}/{brep.AssemblyNumber.StartNumber}, position {brep.Position.Depth} {brep.Position.Plane} {brep.Position.Rotation}");

            var placing = new PlacingItemPreview(properties, useOffsetPlaneGraphics: true);
            var placingManager = new ManipulatorManager();
            placingManager.Attach(placing);
            placing.CoordinateSystem = StandingAt(new Vector3(1000, 5400, 20));
            placing.UpdateSnappedGeometry();
            placing.UpdateExtremaBoxGraphics();
            Console.WriteLine($"job 5: offset plane fill: {string.Join("; ", placingManager.Drawn.OfType<DrawnMesh>().Select(m => $"{m.FaceType} {string.Join(" ", m.Face.Points)}"))}");
            Console.WriteLine($"job 2: InsertItemIntoModel(1200): {placing.InsertItemIntoModel(1200)}; committed '{Model.CommittedCommands.Last()}'");
            PrintBrep(brep.Identifier);

            var manager = new ManipulatorManager();
            var preview = properties.GetUpdatedPreview(manager);
            PrintSession(properties, preview, manager);
            preview.CoordinateSystem = StandingAt(new Vector3(1100, 5400, 20));
            Console.WriteLine($"job 2: moved the preview by (100, 0, 0), ModifyItemInModel: {preview.ModifyItemInModel()}; committed '{Model.CommittedCommands.Last()}'");
            PrintBrep(brep.Identifier);

            // Job 7: the shape's polymesh.
            var shape = properties.GetShape();
            var edges = PolymeshGraphics.GetEdges(shape.ShapeFacetedBrep);
            var unique = PolymeshGraphics.GetUniqueEdges(shape.ShapeFacetedBrep);
            Console.WriteLine($"job 7: shape '{shape.Name}' edges {edges.Count}, unique edges {unique.Count}");
            var crossing = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(100, 100, 0), new Vector3(100, 0, 0), new Vector3(0, 100, 0) };
            Console.WriteLine($"job 7: polyline valid: square {PolymeshGraphics.IsPolylineValid(crossing.Take(3))}, crossing {PolymeshGraphics.IsPolylineValid(crossing)}");
            var context = new GraphicsContext();
            var drawn = context.DrawPreview(new[] { shape.ShapeFacetedBrep });
            Console.WriteLine($"job 7: preview drawn {drawn}: {context.Drawn.Count()} lines, " +
                string.Join(", ", context.Drawn.OfType<DrawnLine>().GroupBy(l => l.CurveType).Select(g => $"{g.Count()} {g.Key}")));
        }

        private static void DrawPreviews()
        {
            Console.WriteLine("-- preview graphics along a direction (job 5)");
            var global = new CoordinateSystem3(Vector3.Zero, UnitVector3.UnitX, UnitVector3.UnitY, UnitVector3.UnitZ);
            var direction = new Segment3(new Vector3(0, 0, 0), new Vector3(1000, 0, 0));
            var graphics = new (string Name, AdvancedGraphic Graphic)[]
            {
                ("ProfileGraphic 300*200", new ProfileGraphic("300*200", direction, Angle.Zero, global, Vector3.Zero)),
                ("ShapeGraphic Pallet", new ShapeGraphic("Pallet", direction, Angle.Zero, global, Vector3.Zero)),
                ("CustomPartGraphic Crate", new CustomPartGraphic("Crate", direction, Angle.Zero, global, Vector3.Zero)),
                ("ExtremaBoxGraphic 200 x 100", new ExtremaBoxGraphic(direction, 200, 100, Angle.Zero, global, Vector3.Zero)),
                ("ExtremaBoxGraphic of the Crate's extrema", new ExtremaBoxGraphic(new AxisAlignedBox3(new Vector3(0, -150, -200), new Vector3(800, 150, 200)), Angle.Zero, global)),
            };
            foreach (var (name, graphic) in graphics)
            {
                var context = new GraphicsContext();
                context.Draw(graphic);
                var lines = context.Drawn.OfType<DrawnLine>().ToList();
                Console.WriteLine($"{name}: {lines.Count} lines, spanning {Span(lines)}");
            }
        }

        private static void PrintSession(ItemProperties properties, PlacingItemPreview preview, ManipulatorManager manager)
        {
            var box = properties.ExtremaBox;
            Console.WriteLine($"job 1: preview returned {preview != null}, attached: {string.Join(", ", manager.Manipulators.Select(m => m.GetType().Name))}");
            Console.WriteLine($"job 1: extrema box center {box.Center}, axes {box.Axis0} {box.Axis1} {box.Axis2}, extents {box.Extent0:0.#} {box.Extent1:0.#} {box.Extent2:0.#}");
            var cs = properties.ExtremaCoordinateSystem;
            Console.WriteLine($"job 1: extrema offset {properties.ExtremaOffset}, extrema coordinate system {cs.Origin} {cs.UnitX} {cs.UnitY} {cs.UnitZ}");
            PrintSnap("job 4: session snap", preview.SnappedGeometry);
        }

        private static void PrintSnap(string title, SnappedGeometry snap) =>
            Console.WriteLine($"{title}: object {snap.SnappedObject?.Identifier.ToString() ?? "none"}, plane normal {snap.OffsetPlane.Normal} at {snap.OffsetPlane.Distance:0.#}, " +
                $"reference edges {string.Join(" ", snap.ReferenceEdges.Select(e => e.ToString()))}");

        private static void PrintCustomPart(Identifier identifier)
        {
            var stored = (CustomPart)new Model().SelectModelObject(identifier);
            Point start = null, end = null;
            stored.GetStartAndEndPositions(ref start, ref end);
            var cs = stored.GetCoordinateSystem();
            Console.WriteLine($"   in the model: custom part {identifier} from {start} to {end}, axis Y {cs.AxisY}");
        }

        private static void PrintBrep(Identifier identifier)
        {
            var stored = (Brep)new Model().SelectModelObject(identifier);
            Console.WriteLine($"   in the model: brep {identifier} from {stored.StartPoint} to {stored.EndPoint}, axis Y {stored.GetCoordinateSystem().AxisY}");
        }

        private static void PrintDimensions(ManipulatorManager manager)
        {
            foreach (var dimension in manager.Dimensions)
            {
                Console.WriteLine($"   dimension {dimension.Segment} = {dimension.Segment.Length():0.#}");
            }
        }

        private static string Span(IList<DrawnLine> lines)
        {
            var points = lines.SelectMany(l => new[] { l.Segment.NegativeEnd, l.Segment.PositiveEnd }).ToList();
            if (points.Count == 0) return "nothing";
            return new Vector3(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)) + " to " +
                new Vector3(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z));
        }

        private static IEnumerable<Segment3> BoxEdges(Vector3 min, Vector3 max)
        {
            var c = Corners(min, max);
            foreach (var (a, b) in new[] { (0, 1), (1, 2), (2, 3), (3, 0), (4, 5), (5, 6), (6, 7), (7, 4), (0, 4), (1, 5), (2, 6), (3, 7) })
            {
                yield return new Segment3(c[a], c[b]);
            }
        }

        private static FacetedBrep BoxBrep(Vector3 min, Vector3 max)
        {
            var c = Corners(min, max);
            var loops = new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            return new FacetedBrep(loops.Select(loop => new FacetedBrepFace(loop.Select(i => c[i].ToVector()), new FacetedBrepFaceHole[0])));
        }

        private static Vector3[] Corners(Vector3 min, Vector3 max) => new[]
        {
            new Vector3(min.X, min.Y, min.Z), new Vector3(max.X, min.Y, min.Z), new Vector3(max.X, max.Y, min.Z), new Vector3(min.X, max.Y, min.Z),
            new Vector3(min.X, min.Y, max.Z), new Vector3(max.X, min.Y, max.Z), new Vector3(max.X, max.Y, max.Z), new Vector3(min.X, max.Y, max.Z),
        };
    }
}

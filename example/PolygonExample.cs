using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavoVan.Common.PolygonManipulation;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.Example
{
    /// <summary>Edits the outlines of contour plates, a polybeam and a free polygon through their handles.</summary>
    internal static class PolygonExample
    {
        /// <summary>The plug-in's plate outline editor: the vertices are the plate's contour points.</summary>
        internal sealed class PlateOutlineManipulator : ClosedPolygonalObjectManipulator<ContourPlate, ContourPoint>
        {
            public PlateOutlineManipulator(ContourPlate plate, bool complexHandle = false)
                : base(plate)
            {
                Polygon.CreateComplexSegmentHandle = complexHandle;
            }

            protected override ArrayList Vertices => Target.Contour.ContourPoints;
        }

        /// <summary>The plug-in's polybeam editor: an open outline of the beam's contour points.</summary>
        internal sealed class PolyBeamOutlineManipulator : OpenPolygonalObjectManipulator<PolyBeam, ContourPoint>
        {
            public PolyBeamOutlineManipulator(PolyBeam beam)
                : base(beam)
            {
            }

            protected override ArrayList Vertices => Target.Contour.ContourPoints;
        }

        public static void Run()
        {
            System.Console.WriteLine("== Polygon outline editing");
            DragVertices();
            DragSegments();
            InsertVertex();
            DeleteNodes();
            TypeSegmentLength();
            DragWholeOutline();
            EditPolyBeam();
            EditFreePolygon();
            RefuseInvalidEdits();
        }

        /// <summary>Job 1: the selected vertices of a closed outline move together; an interrupted drag restores them.</summary>
        private static void DragVertices()
        {
            System.Console.WriteLine("-- 1. drag vertices of a plate");
            var plate = Plate((0, 0), (1000, 0), (1000, 500), (0, 500));
            var manager = Attach(new PlateOutlineManipulator(plate));
            PrintHandles(manager);
            Vertex(manager, 1000, 0).Select(true);
            Vertex(manager, 1000, 500).Select(true);
            Vertex(manager, 1000, 0).Drag(new Vector3(200, 0, 0));
            PrintModel(plate);
            Vertex(manager, 0, 500).Select(true);
            Vertex(manager, 0, 500).Drag(new Vector3(0, 300, 0), interrupted: true);
            System.Console.WriteLine("   interrupted drag of (0, 500) by (0, 300, 0):");
            PrintModel(plate);
            PrintHandles(manager);
        }

        /// <summary>Job 2: a segment dragged freely moves with its vertices; under restricted toleration it is offset in its plane.</summary>
        private static void DragSegments()
        {
            System.Console.WriteLine("-- 2. drag segments of a trapezoid plate");
            var plate = Plate((0, 0), (1000, 0), (800, 500), (200, 500));
            var manipulator = new PlateOutlineManipulator(plate);
            var manager = Attach(manipulator);
            Segment(manager, 500, 0).Select(true);
            Segment(manager, 500, 0).Drag(new Vector3(50, -100, 0));
            System.Console.WriteLine("   bottom segment dragged freely by (50, -100, 0):");
            PrintModel(plate);
            Segment(manager, 550, -100).Select(false);
            manipulator.Configuration.DragConfiguration.CreateRestrictedTolerationBehavior();
            Segment(manager, 500, 500).Select(true);
            Segment(manager, 500, 500).Drag(new Vector3(30, 100, 0));
            System.Console.WriteLine("   restricted toleration, top segment dragged by (30, 100, 0) (offset 100 in the plane, the slanted edges keep their lines):");
            PrintModel(plate);
        }

        /// <summary>Job 3: dragging a segment's insertion handle inserts a vertex there.</summary>
        private static void InsertVertex()
        {
            System.Console.WriteLine("-- 3. insert a vertex");
            var plate = Plate((0, 0), (1000, 0), (1000, 500), (0, 500));
            var manager = Attach(new PlateOutlineManipulator(plate));
            var insertion = NodeHandles(manager).Single(handle => handle.Type.Location == HandleLocationType.Extra && handle.Location.Equivalent(new Vector3(500, 0, 0)));
            insertion.Select(true);
            insertion.Drag(new Vector3(0, -100, 0));
            System.Console.WriteLine("   insertion handle at (500, 0, 0) dragged by (0, -100, 0):");
            PrintModel(plate);
            PrintHandles(manager);
        }

        /// <summary>Job 4: deleting vertices and segments; refused below the minimum count unless deleting the outline is allowed.</summary>
        private static void DeleteNodes()
        {
            System.Console.WriteLine("-- 4. delete vertices and segments");
            var plate = Plate((0, 0), (500, -100), (1000, 0), (1000, 500), (500, 600), (0, 500));
            var manipulator = new PlateOutlineManipulator(plate);
            var manager = Attach(manipulator);
            Vertex(manager, 500, -100).Select(true);
            System.Console.WriteLine("   delete vertex (500, -100): " + Vertex(manager, 500, -100).Delete());
            PrintModel(plate);
            Segment(manager, 750, 550).Select(true);
            System.Console.WriteLine("   delete segment (1000, 500)-(500, 600): " + Segment(manager, 750, 550).Delete());
            PrintModel(plate);
            Vertex(manager, 0, 0).Select(true);
            System.Console.WriteLine("   delete vertex (0, 0) of the triangle: " + Vertex(manager, 0, 0).Delete());
            PrintModel(plate);
            manipulator.Configuration.AllowPolygonDelete = true;
            System.Console.WriteLine("   again, deleting the outline allowed: " + Vertex(manager, 0, 0).Delete());
            PrintModel(plate);
        }

        /// <summary>Job 5: typing a length into a segment's dimension moves its vertices; the edges at right angles follow.</summary>
        private static void TypeSegmentLength()
        {
            System.Console.WriteLine("-- 5. type a segment's length");
            var plate = Plate((0, 0), (1000, 0), (1000, 500), (0, 500));
            var manager = Attach(new PlateOutlineManipulator(plate));
            Segment(manager, 500, 0).Highlight(true);
            var dimension = manager.Dimensions.Single();
            System.Console.WriteLine("   highlighted bottom segment shows " + dimension);
            dimension.TypeMeasure(1250);
            System.Console.WriteLine("   typed 1250:");
            PrintModel(plate);
        }

        /// <summary>Job 6: with the complex-segment handle enabled, the whole outline moves as one.</summary>
        private static void DragWholeOutline()
        {
            System.Console.WriteLine("-- 6. drag the whole outline");
            var plate = Plate((0, 0), (1000, 0), (1000, 500), (0, 500));
            var manager = Attach(new PlateOutlineManipulator(plate, complexHandle: true));
            PrintHandles(manager);
            var complex = NodeHandles(manager).Single(handle => handle.Tag is LoopComplexSegment);
            complex.Drag(new Vector3(100, 200, 0));
            System.Console.WriteLine("   complex handle dragged by (100, 200, 0):");
            PrintModel(plate);
        }

        /// <summary>Job 7: an open polybeam outline has end vertices and no closing segment.</summary>
        private static void EditPolyBeam()
        {
            System.Console.WriteLine("-- 7. edit a polybeam");
            var beam = new PolyBeam();
            foreach (var (x, y) in new[] { (0.0, 0.0), (1000.0, 0.0), (1000.0, 1000.0) })
            {
                beam.Contour.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            beam.Profile.ProfileString = "HEA200";
            beam.Insert();
            var manager = Attach(new PolyBeamOutlineManipulator(beam));
            PrintHandles(manager);
            Vertex(manager, 1000, 1000).Select(true);
            Vertex(manager, 1000, 1000).Drag(new Vector3(0, 500, 0));
            System.Console.WriteLine("   end vertex (1000, 1000) dragged by (0, 500, 0):");
            PrintModel(beam);
            Vertex(manager, 1000, 1500).Select(false);
            Segment(manager, 500, 0).Select(true);
            Segment(manager, 500, 0).Drag(new Vector3(0, -200, 0));
            System.Console.WriteLine("   first segment dragged by (0, -200, 0):");
            PrintModel(beam);
            PrintHandles(manager);
        }

        /// <summary>Job 8: a polygon manipulator on a parent of the plug-in's own; edits reach it through OnCommit.</summary>
        private static void EditFreePolygon()
        {
            System.Console.WriteLine("-- 8. polygon manipulator on any parent");
            var manipulator = new PolygonManipulator<Point>(true, "sketch");
            foreach (var (x, y) in new[] { (0.0, 0.0), (300.0, 0.0), (300.0, 300.0) })
            {
                manipulator.Vertices.Add(new Point(x, y, 0));
            }
            manipulator.OnCommit += () => System.Console.WriteLine("   OnCommit: " + string.Join(" ", manipulator.Vertices.Cast<Point>()));
            var manager = Attach(manipulator);
            Vertex(manager, 300, 300).Select(true);
            Vertex(manager, 300, 300).Drag(new Vector3(-300, 0, 0));
            manipulator.SetEnabled(false);
            System.Console.WriteLine($"   disabled: {NodeHandles(manager).Count()} handles; drawn " + string.Join(", ", manager.Drawn));
        }

        /// <summary>Job 9: edits that break the requirements are shown invalid while dragging and refused at the end.</summary>
        private static void RefuseInvalidEdits()
        {
            System.Console.WriteLine("-- 9. refuse invalid edits");
            var plate = Plate((0, 0), (1000, 0), (1000, 500), (0, 500));
            var manager = Attach(new PlateOutlineManipulator(plate));
            foreach (var (what, translation) in new[]
                     {
                         ("self-intersecting", new Vector3(0, -700, 0)),
                         ("non-planar", new Vector3(0, 0, 100)),
                         ("too short an edge", new Vector3(0, -499.8, 0)),
                     })
            {
                var handle = Vertex(manager, 1000, 500);
                handle.Select(true);
                var shown = "";
                HandleTranslationEventHandler<HandleDragEventArgs> watch = (sender, args) =>
                    shown = $"{NodeHandles(manager).Count(h => h.Invalid)} invalid handles while dragging";
                HandleTranslationEventHandler<HandleDragEventArgs> started = (sender, args) => handle.DragOngoing += watch;
                handle.DragStarted += started;
                handle.Drag(translation);
                handle.DragStarted -= started;
                handle.DragOngoing -= watch;
                System.Console.WriteLine($"   (1000, 500) dragged by {translation}, {what}: {shown}; after the drag {NodeHandles(manager).Count(h => h.Invalid)}");
                PrintModel(plate);
                handle.Select(false);
            }
        }

        internal static ContourPlate Plate(params (double X, double Y)[] points)
        {
            var plate = new ContourPlate();
            foreach (var (x, y) in points)
            {
                plate.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            plate.Profile.ProfileString = "PL20";
            plate.Insert();
            return plate;
        }

        internal static ManipulatorManager Attach(Manipulator manipulator)
        {
            var manager = new ManipulatorManager();
            manager.Attach(manipulator);
            return manager;
        }

        /// <summary>The handles that show the outline's nodes.</summary>
        internal static IEnumerable<Handle> NodeHandles(ManipulatorManager manager) =>
            manager.Handles.OfType<Handle>().Where(handle => handle.Tag is LoopNode);

        internal static Handle Vertex(ManipulatorManager manager, double x, double y) =>
            NodeHandles(manager).Single(handle => handle.Tag is LoopVertex && handle.Location.Equivalent(new Vector3(x, y, 0)));

        /// <summary>The segment handle whose midpoint is at the point.</summary>
        internal static Handle Segment(ManipulatorManager manager, double x, double y) =>
            NodeHandles(manager).Single(handle => handle.Tag is LoopSegment && handle.Type.Location == HandleLocationType.Segment && handle.Location.Equivalent(new Vector3(x, y, 0)));

        internal static void PrintHandles(ManipulatorManager manager)
        {
            var handles = NodeHandles(manager).ToList();
            System.Console.WriteLine("   handles: " + string.Join(", ", handles.GroupBy(handle => handle.Tag.GetType().Name + (handle.Type.Location == HandleLocationType.Extra ? " insertion" : ""))
                .Select(group => $"{group.Count()} {group.Key}")));
            System.Console.WriteLine("   vertex handles at " + string.Join(" ", handles.Where(handle => handle.Tag is LoopVertex).Select(handle => handle.Location)) +
                "; segment handles " + string.Join(" ", handles.Where(handle => handle.Tag is LoopSegment && handle.Type.Location == HandleLocationType.Segment).Select(handle => handle.Segment)));
        }

        /// <summary>Reads the object back from the model and prints its contour.</summary>
        internal static void PrintModel(ModelObject modelObject)
        {
            var stored = new Model().SelectModelObject(modelObject.Identifier);
            var contour = stored is ContourPlate plate ? plate.Contour : ((PolyBeam)stored).Contour;
            System.Console.WriteLine($"   model: {contour.ContourPoints.Count} points " + string.Join(" ", contour.ContourPoints.Cast<ContourPoint>().Select(p => p.ToString())) +
                $"; commits {Model.CommittedCommands.Count}, last '{Model.CommittedCommands.LastOrDefault()}'");
        }
    }
}

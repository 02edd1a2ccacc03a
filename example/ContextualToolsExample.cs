using System.Collections.Generic;
using System.Linq;
using QuavoVan.Common.PolygonManipulation;
using QuavoVan.Common.PolygonManipulation.ContextualTools;
using QuavoVan.Common.Tools;
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Picking;
using Tekla.BIM.DirectManipulation.Services.Session;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using static QuavoVan.Common.Example.PolygonExample;

namespace QuavoVan.Common.Example
{
    /// <summary>The contextual and toleration tools: the user works the controls that the tools hand to the host's toolbar.</summary>
    internal static class ContextualToolsExample
    {
        public static void Run()
        {
            System.Console.WriteLine("== Contextual and toleration tools");
            ChamferVertices();
            InsertionAndDimensionsVisibility();
            PickEndVertex();
            PolygonNodeToleration();
            HandleToleration();
            ContextToolbars();
            PickFace();
        }

        /// <summary>Job 1: the chamfer dropdown and value boxes write the chamfer to every selected vertex and commit.</summary>
        private static void ChamferVertices()
        {
            System.Console.WriteLine("-- 1. chamfer the selected vertices");
            var plate = Plate((0, 0), (1000, 0), (1000, 500), (0, 500));
            var manager = Attach(new PlateOutlineManipulator(plate));
            Vertex(manager, 1000, 0).Select(true);
            var handle = Vertex(manager, 1000, 500);
            handle.Select(true);
            var controls = Controls(handle);
            System.Console.WriteLine("   toolbar of vertex (1000, 500): " + string.Join(", ", controls));
            var list = controls.OfType<DropDownListControl>().Single();
            var boxes = controls.OfType<ValueBoxControl>().ToList();
            System.Console.WriteLine("   chamfer types: " + string.Join(", ", list.Items.Cast<ControlBase>().Select(item => item.Text)));
            list.Select(1);
            System.Console.WriteLine($"   picked '{((ControlBase)list.SelectedItem).Text}': boxes shown " + Shown(boxes));
            PrintChamfers(plate);
            boxes[0].TypeValue(40);
            boxes[1].TypeValue(25);
            boxes[2].TypeValue(5);
            System.Console.WriteLine("   typed X 40, Y 25, DZ1 5:");
            PrintChamfers(plate);
            list.Select(2);
            System.Console.WriteLine($"   picked '{((ControlBase)list.SelectedItem).Text}': boxes shown " + Shown(boxes));
            PrintChamfers(plate);

            var chamferTool = ((PlateOutlineManipulator)manager.Manipulators.Single()).Configuration.Vertex.OfType<ChamferPropertiesTool>().Single();
            chamferTool.DisableArcPoint = true;
            chamferTool.DisableLineAndArc = true;
            handle.Select(false);
            handle.Select(true);
            list = Controls(handle).OfType<DropDownListControl>().Single();
            System.Console.WriteLine("   arc point and line-and-arc disabled, chamfer types: " +
                string.Join(", ", list.Items.Cast<ControlBase>().Where(item => item.Visible).Select(item => item.Text)) +
                $"; the list shows '{((ControlBase)list.SelectedItem).Text}'");
        }

        /// <summary>Job 2: the settings expander shows or hides insertion handles and dimensions; the session keeps the choices.</summary>
        private static void InsertionAndDimensionsVisibility()
        {
            System.Console.WriteLine("-- 2. insertion handles and dimensions, kept in the session");
            var plate = Plate((0, 0), (1000, 0), (1000, 500), (0, 500));
            var manager = Attach(new PlateOutlineManipulator(plate));
            var handle = Vertex(manager, 0, 0);
            handle.Select(true);
            var expander = Controls(handle).OfType<ControlExpander>().Single();
            System.Console.WriteLine($"   expander '{expander.Tooltip}' holds: " + string.Join(", ", expander.Children.Select(child => child.ToString())));
            var dimensions = (ToggleButtonControl)expander.Children[0];
            var insertion = (ToggleButtonControl)expander.Children[1];
            System.Console.WriteLine($"   {Insertions(manager)} insertion handles, button checked {insertion.Checked}");
            insertion.Click();
            System.Console.WriteLine($"   clicked: {Insertions(manager)} insertion handles, button checked {insertion.Checked}");

            Segment(manager, 500, 0).Highlight(true);
            System.Console.WriteLine("   dimensions list: " + string.Join(", ", dimensions.Children.Cast<ToggleButtonControl>().Select(b => $"{b.Text} checked {b.Checked}")));
            System.Console.WriteLine("   highlighted bottom segment shows " + manager.Dimensions.Single());
            var total = (ToggleButtonControl)dimensions.Children[1];
            total.Click();
            System.Console.WriteLine($"   clicked '{total.Text}', image {total.Image}: " + manager.Dimensions.Single());
            var orthogonal = (ToggleButtonControl)dimensions.Children[0];
            orthogonal.Click();
            System.Console.WriteLine($"   clicked '{orthogonal.Text}', image {orthogonal.Image}: " + manager.Dimensions.Single());
            expander.IsExpanded = true;
            System.Console.WriteLine("   the user opens the expander");

            // The host ends the editing of the first plate; the session keeps what its context tracked.
            manager.Clear();
            Session.Global.OpenContext(PolygonManipulatorBase.SessionName).Dispose();
            var other = Plate((0, 1000), (600, 1000), (600, 1400));
            var otherManager = Attach(new PlateOutlineManipulator(other));
            Segment(otherManager, 300, 1000).Highlight(true);
            var otherHandle = Vertex(otherManager, 0, 1000);
            otherHandle.Select(true);
            var otherExpander = Controls(otherHandle).OfType<ControlExpander>().Single();
            System.Console.WriteLine($"   next plate: {Insertions(otherManager)} insertion handles, insertion button checked {((ToggleButtonControl)otherExpander.Children[1]).Checked}, " +
                $"expander open {otherExpander.IsExpanded}, " + otherManager.Dimensions.Single());

            // The user switches everything back; the host ends this editing too.
            ((ToggleButtonControl)otherExpander.Children[1]).Click();
            foreach (var button in ((ToggleButtonControl)otherExpander.Children[0]).Children.Cast<ToggleButtonControl>())
            {
                button.Click();
            }
            otherExpander.IsExpanded = false;
            System.Console.WriteLine($"   all clicked back: {Insertions(otherManager)} insertion handles, " + otherManager.Dimensions.Single());
            otherManager.Clear();
            Session.Global.OpenContext(PolygonManipulatorBase.SessionName).Dispose();
        }

        /// <summary>Job 3: the end vertex of an open outline moves to a picked point; a vertex is inserted at its old place.</summary>
        private static void PickEndVertex()
        {
            System.Console.WriteLine("-- 3. extend a polybeam by picking a new end point");
            var beam = PolyBeam((0, 0), (1000, 0), (1000, 1000));
            var manipulator = new PolyBeamOutlineManipulator(beam);
            var manager = Attach(manipulator);
            var end = Vertex(manager, 1000, 1000);
            end.Select(true);
            var controls = Controls(end);
            System.Console.WriteLine("   toolbar of the end vertex: " + string.Join(", ", controls));
            var add = controls.OfType<ButtonControl>().Single(button => button.Tooltip.Key == "albl_AddNewPoint");
            add.Click();
            var picker = PickerService.Host;
            System.Console.WriteLine($"   clicked: picking {picker.Picking} ({picker.PickType}, '{picker.Prompt}')");
            picker.Hover(new Vector3(1500, 1500, 300));
            System.Console.WriteLine("   cursor at (1500, 1500, 300): " + string.Join(", ", manager.Dimensions.Distinct()));
            picker.Pick(new Vector3(1500, 1500, 300));
            System.Console.WriteLine($"   picked (1500, 1500, 300): picking {picker.Picking}");
            PrintModel(beam);
            manipulator.Update(beam.Identifier);
            PrintHandles(manager);

            Vertex(manager, 1500, 1500).Select(true);
            Controls(Vertex(manager, 1500, 1500)).OfType<ButtonControl>().Single(button => button.Tooltip.Key == "albl_AddNewPoint").Click();
            picker.Hover(new Vector3(2000, 1500, 0));
            picker.Interrupt();
            System.Console.WriteLine($"   clicked again and interrupted: picking {picker.Picking}");
            PrintModel(beam);
        }

        /// <summary>Job 4: the toleration tools of polygon nodes set the drag configuration, remember it and apply it to the next target.</summary>
        private static void PolygonNodeToleration()
        {
            System.Console.WriteLine("-- 4. toleration behaviour of polygon nodes");
            var beam = PolyBeam((0, 0), (1000, 0), (1000, 1000));
            var manipulator = new PolyBeamEditor(beam);
            var manager = Attach(manipulator);
            var end = Vertex(manager, 1000, 1000);
            end.Select(true);
            var endToleration = TolerationButton(end);
            System.Console.WriteLine("   end vertex toleration: " + Describe(endToleration));
            ClickChild(endToleration, "tip_MoveAlongLine");
            end.Drag(new Vector3(100, 300, 50));
            System.Console.WriteLine($"   clicked along the line ({Behavior(manipulator)}), end vertex dragged by (100, 300, 50):");
            PrintModel(beam);

            Vertex(manager, 1000, 1300).Select(false);
            var vertex = Vertex(manager, 1000, 0);
            vertex.Select(true);
            var toleration = TolerationButton(vertex);
            System.Console.WriteLine($"   vertex toleration: {Describe(toleration)}; configuration {Behavior(manipulator)}");
            ClickChild(toleration, "tip_MoveInXYPlane");
            vertex.Drag(new Vector3(100, 100, 100));
            System.Console.WriteLine($"   clicked XY plane: {Describe(toleration)}; configuration {Behavior(manipulator)}; vertex dragged by (100, 100, 100):");
            PrintModel(beam);
            ClickChild(toleration, "tip_MoveInZDirection");
            Vertex(manager, 1100, 100).Drag(new Vector3(100, 100, 100));
            System.Console.WriteLine($"   clicked Z line ({Behavior(manipulator)}), vertex dragged by (100, 100, 100):");
            PrintModel(beam);
            var moved = VertexAt(manager, 1100, 100, 100);
            System.Console.WriteLine($"   Ctrl pressed: {moved.PressKey(Keys.Ctrl)}, now {Describe(toleration)}; configuration {Behavior(manipulator)}");
            moved.PressKey(Keys.Ctrl);
            System.Console.WriteLine($"   Ctrl pressed again: {Describe(toleration)}; configuration {Behavior(manipulator)}");

            var next = PolyBeam((0, 2000), (800, 2000), (800, 2600));
            var nextManipulator = new PolyBeamEditor(next);
            var nextManager = Attach(nextManipulator);
            System.Console.WriteLine($"   next polybeam before its vertex is selected: configuration {Behavior(nextManipulator)}");
            var nextVertex = Vertex(nextManager, 800, 2000);
            nextVertex.Select(true);
            System.Console.WriteLine($"   its vertex selected: {Describe(TolerationButton(nextVertex))}; configuration {Behavior(nextManipulator)}");

            var customPlane = CustomPlaneButton(nextVertex);
            customPlane.Click();
            var picker = PickerService.Host;
            System.Console.WriteLine($"   clicked '{customPlane.Tooltip}': picking {picker.Picking} ({picker.PickType}, '{picker.Prompt}')");
            var wall = new Face3(new[] { new Vector3(0, 0, 0), new Vector3(0, 3000, 0), new Vector3(0, 3000, 1000) });
            picker.Pick(new Vector3(0, 2000, 200), new ToleratedFace(new Identifier(), wall, new Vector3(0, 2000, 200), wall.Normal));
            System.Console.WriteLine($"   picked a face with normal {wall.Normal}: configuration {Behavior(nextManipulator)}");
            nextVertex.Drag(new Vector3(100, 100, 100));
            System.Console.WriteLine("   vertex dragged by (100, 100, 100):");
            PrintModel(next);
            nextVertex.Select(false);
            nextVertex.Select(true);
            System.Console.WriteLine($"   vertex selected again: custom plane checked {CustomPlaneButton(nextVertex).Checked}; configuration {Behavior(nextManipulator)}");

            var single = PolyBeam((0, 4000), (1000, 4000));
            var singleManipulator = new PolyBeamEditor(single);
            singleManipulator.Polygon.Requirements.MinimumVertexCount = 2;
            var singleManager = Attach(singleManipulator);
            var segment = Segment(singleManager, 500, 4000);
            segment.Select(true);
            var segmentToleration = TolerationButton(segment);
            System.Console.WriteLine("   lone segment toleration: " + Describe(segmentToleration));
            ClickChild(segmentToleration, "tip_MoveInParallelDirection");
            segment.Drag(new Vector3(100, 100, 0));
            System.Console.WriteLine($"   clicked parallel ({Behavior(singleManipulator)}), segment dragged by (100, 100, 0):");
            PrintModel(single);
            ClickChild(segmentToleration, "tip_MoveInPerpendicularDirection");
            Segment(singleManager, 600, 4000).Drag(new Vector3(100, 100, 0));
            System.Console.WriteLine($"   clicked perpendicular ({Behavior(singleManipulator)}), segment dragged by (100, 100, 0):");
            PrintModel(single);
            var inner = NodeHandles(manager).First(handle => handle.Tag is LoopSegment && handle.Type.Location == HandleLocationType.Segment);
            inner.Select(true);
            System.Console.WriteLine("   a segment of the three-point polybeam has toolbar: " + string.Join(", ", Controls(inner)));

            var plate = Plate((0, 0), (1000, 0), (1000, 500), (0, 500));
            var outline = new PlateOutlineManipulator(plate, complexHandle: true);
            outline.Tools.Add(new SetComplexGeometryTolerationBehaviorTool());
            var plateManager = Attach(outline);
            System.Console.WriteLine($"   plate outline with a complex handle, before it is selected: configuration {Behavior(outline)}");
            var complex = NodeHandles(plateManager).Single(handle => handle.Tag is LoopComplexSegment);
            complex.Select(true);
            var complexToleration = TolerationButton(complex);
            System.Console.WriteLine($"   complex handle selected: {Describe(complexToleration)}; configuration {Behavior(outline)}");
            ClickChild(complexToleration, "tip_MoveIn3D");
            System.Console.WriteLine($"   clicked 3D: {Describe(complexToleration)}; configuration {Behavior(outline)}");
        }

        /// <summary>Job 5: the same tools on plain handles of the plug-in's own manipulator.</summary>
        private static void HandleToleration()
        {
            System.Console.WriteLine("-- 5. toleration behaviour of plain handles");
            var owner = new HandleOwner();
            var manager = Attach(owner);
            var pointTool = new SetPointHandleTolerationBehaviorTool();
            var segmentTool = new SetSegmentHandleTolerationBehaviorTool();
            manager.Attach(pointTool);
            manager.Attach(segmentTool);
            pointTool.Changed += (handle, types) => System.Console.WriteLine($"   Changed: point handle now {types}");
            segmentTool.Changed += (handle, types) => System.Console.WriteLine($"   Changed: segment handle now {types}");

            var pointControls = pointTool.CreateNewControls(owner.Point).ToList();
            var pointButton = (ToggleButtonControl)pointControls[0];
            System.Console.WriteLine("   point handle: " + Describe(pointButton) + "; also " + string.Join(", ", pointControls.Skip(1)));
            ClickChild(pointButton, "tip_MoveInZDirection");
            owner.Point.Drag(new Vector3(100, 100, 100));
            System.Console.WriteLine($"   clicked Z line: {Describe(pointButton)}; dragged by (100, 100, 100) to {owner.Point.Location}");
            ClickChild(pointButton, "tip_MoveInXYPlane");
            owner.Point.Drag(new Vector3(100, 100, 100));
            System.Console.WriteLine($"   clicked XY plane: {Describe(pointButton)}; dragged by (100, 100, 100) to {owner.Point.Location}");
            System.Console.WriteLine("   the tool's next toolbar for the handle: " + Describe((ToggleButtonControl)pointTool.CreateNewControls(owner.Point).First()));

            var segmentButton = (ToggleButtonControl)segmentTool.CreateNewControls(owner.Segment).Single();
            System.Console.WriteLine("   segment handle: " + Describe(segmentButton));
            ClickChild(segmentButton, "tip_MoveInPerpendicularDirection");
            owner.Segment.Drag(new Vector3(100, 100, 100));
            System.Console.WriteLine($"   clicked perpendicular: {Describe(segmentButton)}; dragged by (100, 100, 100) to {owner.Segment.Segment}");
            ClickChild(segmentButton, "tip_MoveInParallelDirection");
            owner.Segment.Drag(new Vector3(100, 100, 100));
            System.Console.WriteLine($"   clicked parallel: {Describe(segmentButton)}; dragged by (100, 100, 100) to {owner.Segment.Segment}");
        }

        /// <summary>Job 6: the context toolbar buttons switch between their two options and raise their events.</summary>
        private static void ContextToolbars()
        {
            System.Console.WriteLine("-- 6. context toolbars");
            var builder = new ContextualToolsBuilder(DimensionOrientationTypes.Distance, DimensionOrientationTypes.All);
            builder.DimensionsVisibilityButton.DimensionsOrientationOptionChanged += option => System.Console.WriteLine("   DimensionsOrientationOptionChanged: " + option);
            builder.TolerationBehaviorButton.TolerationBehaviorOptionChanged += option => System.Console.WriteLine("   TolerationBehaviorOptionChanged: " + option);
            var group = (ControlsGroup)builder.GetForDimensionsVisibilityAndTolerationBehavior(new ControlsService(), DimensionOrientationTypes.Distance, RestrictedTolerationTypes.Plane);
            var dimensions = (ToggleButtonControl)group.Controls[0];
            var toleration = (ToggleButtonControl)group.Controls[1];
            System.Console.WriteLine($"   group: {dimensions} checked {dimensions.Checked}, {toleration} checked {toleration.Checked}");
            dimensions.Click();
            dimensions.Click();
            toleration.Click();
            System.Console.WriteLine($"   after the clicks: {dimensions} checked {dimensions.Checked}, {toleration} checked {toleration.Checked}");
            var other = (ControlsGroup)builder.GetForTolerationBehavior(new ControlsService(), RestrictedTolerationTypes.Line);
            System.Console.WriteLine($"   toleration group opened on Line: {other.Controls.Count} control, checked {((ToggleButtonControl)other.Controls[0]).Checked}");
            toleration.Click();
        }

        /// <summary>Job 7: the face picker highlights the face under the cursor and reports the picked one; a second Start cancels.</summary>
        private static void PickFace()
        {
            System.Console.WriteLine("-- 7. pick a face");
            var picker = new FacePicker();
            var manager = Attach(picker);
            picker.FacePicked += face => System.Console.WriteLine($"   FacePicked: face with normal {face.Normal} through {face.Center}");
            var top = new Face3(new[] { new Vector3(0, 0, 500), new Vector3(1000, 0, 500), new Vector3(1000, 1000, 500), new Vector3(0, 1000, 500) });
            picker.Start();
            System.Console.WriteLine($"   started: picking {picker.Picking} ({PickerService.Host.PickType}, '{PickerService.Host.Prompt}')");
            PickerService.Host.Hover(new Vector3(500, 500, 500), new ToleratedFace(new Identifier(), top, new Vector3(500, 500, 500), top.Normal));
            System.Console.WriteLine("   cursor over the top face, drawn: " + string.Join(", ", manager.Drawn));
            PickerService.Host.Pick(new Vector3(500, 500, 500), new ToleratedFace(new Identifier(), top, new Vector3(500, 500, 500), top.Normal));
            System.Console.WriteLine($"   picked: picking {picker.Picking}, drawn: {manager.Drawn.Count()} items");
            picker.Start();
            picker.Start();
            System.Console.WriteLine($"   started and started again: picking {picker.Picking}");
        }

        /// <summary>The plug-in's polybeam editor: its end vertices may also move along the line of their segment.</summary>
        private sealed class PolyBeamEditor : OpenPolygonalObjectManipulator<PolyBeam, ContourPoint>
        {
            public PolyBeamEditor(PolyBeam beam)
                : base(beam)
            {
                EndVertexTool.IsAlongineTolerationApplicable = true;
            }

            protected override System.Collections.ArrayList Vertices => Target.Contour.ContourPoints;
        }

        /// <summary>A manipulator of the plug-in's own with one point handle and one segment handle.</summary>
        private sealed class HandleOwner : Manipulator
        {
            public HandleOwner() : base(null) { }

            public PointHandle Point { get; private set; }

            public SegmentHandle Segment { get; private set; }

            protected override void OnInitialize()
            {
                Point = (PointHandle)HandleInteractor.CreatePointHandle(new Vector3(0, 0, 0));
                Segment = (SegmentHandle)HandleInteractor.CreateSegmentHandle(new Segment3(new Vector3(0, 0, 0), new Vector3(1000, 0, 0)), HandleLocationType.Segment);
            }
        }

        private static PolyBeam PolyBeam(params (double X, double Y)[] points)
        {
            var beam = new PolyBeam();
            foreach (var (x, y) in points)
            {
                beam.Contour.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            beam.Profile.ProfileString = "HEA200";
            beam.Insert();
            return beam;
        }

        private static Handle VertexAt(ManipulatorManager manager, double x, double y, double z) =>
            NodeHandles(manager).Single(handle => handle.Tag is LoopVertex && handle.Location.Equivalent(new Vector3(x, y, z)));

        private static List<ControlBase> Controls(Handle handle) => ((ControlsGroup)handle.ContextualTools)?.Controls.ToList() ?? new List<ControlBase>();

        private static ToggleButtonControl TolerationButton(Handle handle) =>
            Controls(handle).OfType<ToggleButtonControl>().Single(button => button.Children.Count > 0 && button.Children[0] is ToggleButtonControl child && child.Tooltip.Key == "tip_MoveIn3D");

        private static ToggleButtonControl CustomPlaneButton(Handle handle) =>
            Controls(handle).OfType<ToggleButtonControl>().Single(button => button.Tooltip.Key == "tip_MoveInSelectedPlane");

        private static void ClickChild(ToggleButtonControl button, string tooltip) =>
            button.Children.Cast<ToggleButtonControl>().Single(child => child.Tooltip.Key == tooltip).Click();

        /// <summary>The options of a toleration button, the checked one in brackets, and what the button shows.</summary>
        private static string Describe(ToggleButtonControl button) =>
            string.Join(" ", button.Children.Cast<ToggleButtonControl>().Select(child => child.Checked ? $"[{child.Tooltip}]" : child.Tooltip.Key)) + $", shows '{button.Tooltip}'";

        private static string Shown(IEnumerable<ValueBoxControl> boxes) => string.Join(" ", boxes.Where(box => box.Visible).Select(box => box.Tooltip));

        private static int Insertions(ManipulatorManager manager) => NodeHandles(manager).Count(handle => handle.Type.Location == HandleLocationType.Extra);

        private static string Behavior<TModelObject, TPoint>(PolygonalObjectManipulator<TModelObject, TPoint> manipulator)
            where TModelObject : ModelObject
            where TPoint : Point, new()
        {
            var setting = manipulator.Configuration.DragConfiguration.TolerationBehavior;
            return setting is RestrictedTolerationBehaviorSetting restricted
                ? $"restricted, points {restricted.RestrictedPointHandleTolerationType}{(restricted.CustomPointReferencePlane is Plane3 plane ? " in a plane with normal " + plane.Normal : "")}, segments {restricted.RestrictedSegmentHandleTolerationType}"
                : setting.Name.ToLowerInvariant();
        }

        /// <summary>Reads the plate back from the model and prints the chamfers of its contour points.</summary>
        private static void PrintChamfers(ContourPlate plate)
        {
            var stored = (ContourPlate)new Model().SelectModelObject(plate.Identifier);
            System.Console.WriteLine("   model chamfers: " + string.Join(" ", stored.Contour.ContourPoints.Cast<ContourPoint>().Select(p =>
                $"{p} {p.Chamfer.Type} X {p.Chamfer.X} Y {p.Chamfer.Y} DZ1 {p.Chamfer.DZ1} DZ2 {p.Chamfer.DZ2};")) + $" commits {Model.CommittedCommands.Count}");
        }
    }
}

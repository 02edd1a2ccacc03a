/*
 * Tests of the contextual toolbars that polygon manipulators and standalone tools put on handles:
 * chamfer lists and value boxes, vertex-insertion and dimension toggles, the add-point pick,
 * toleration (drag restriction) options and the face picker. Each test attaches manipulators or
 * tools to the shared manager, then drives their controls by clicking, typing, selecting,
 * dragging, or feeding hovers and picks to PickerService.Host. It then checks stored objects,
 * commit counts, handles or control state. Toleration and insertion choices live in global session
 * contexts, so the constructor and Dispose both clear them, and Dispose also interrupts any open
 * pick so that one test's choices cannot reach the next.
 */
using System;
using System.Collections;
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
using Xunit;

namespace QuavoVan.Common.Tests
{
    public class ContextualToolsTests : OutlineTests, IDisposable
    {
        /// <summary>
        /// An open-polygon manipulator over a poly beam's contour points. Its constructor turns on
        /// along-line toleration for the end vertex tool and sets the polygon's minimum vertex
        /// count to 2, which a two-point beam such as the lone-segment test's meets.
        /// </summary>
        private sealed class PolyBeamManipulator : OpenPolygonalObjectManipulator<PolyBeam, ContourPoint>
        {
            public PolyBeamManipulator(PolyBeam beam) : base(beam)
            {
                EndVertexTool.IsAlongineTolerationApplicable = true;
                Polygon.Requirements.MinimumVertexCount = 2;
            }

            protected override ArrayList Vertices => Target.Contour.ContourPoints;
        }

        /// <summary>
        /// A manipulator with no target (null goes to the base) that owns only two bare handles, so
        /// the point and segment toleration tools can be tested without a polygon.
        /// </summary>
        private sealed class HandleOwner : Manipulator
        {
            public HandleOwner() : base(null) { }

            public PointHandle Point { get; private set; }

            public SegmentHandle Segment { get; private set; }

            protected override void OnInitialize()
            {
                // The point handle starts at the origin with a plane through it normal to Z; the
                // point-tool test drags it by (100,100,100) from here and expects (0,0,100).
                Point = (PointHandle)HandleInteractor.CreatePointHandle(new Vector3(0, 0, 0), HandleLocationType.Any, HandleTargetType.None, new Plane3(UnitVector3.UnitZ, Vector3.Zero), HandleCursorType.Arrow);
                // The segment runs along X from 0 to 1000; the perpendicular tests expect a drag
                // of (100,100,100) to move it by 100 in Y only, giving (0,100,0)-(1000,100,0).
                Segment = (SegmentHandle)HandleInteractor.CreateSegmentHandle(new Segment3(new Vector3(0, 0, 0), new Vector3(1000, 0, 0)), HandleLocationType.Segment);
            }
        }

        /// <summary>
        /// The global session context whose entries under SetTolerationBehaviorToolBase's ids the
        /// toleration tools read back; tests write to it directly to stand for a choice made on an
        /// earlier toolbar.
        /// </summary>
        private static readonly ISession TolerationStates = Session.Global.OpenContext("TolerationStates");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with no remembered
        /// toleration or insertion choice.
        /// </summary>
        public ContextualToolsTests() => ForgetSessionStates();

        /// <summary>
        /// PickerService.Host is static, so a pick left running by a failed test would carry over;
        /// it is interrupted before the stored states are cleared.
        /// </summary>
        public void Dispose()
        {
            if (PickerService.Host.Picking)
            {
                PickerService.Host.Interrupt();
            }
            ForgetSessionStates();
        }

        // Job 1
        [Fact]
        public void ChamferIsWrittenToEverySelectedVertexAndCommitted()
        {
            // Corners are addressed by coordinates; selecting (1000,0) and (1000,500) selects
            // contour points 1 and 2, the two the expected list shows as changed.
            var plate = Insert(new ContourPlate(), Rectangle);
            manager.Attach(new PlateManipulator(plate));
            Vertex(1000, 0).Select(true);
            Vertex(1000, 500).Select(true);
            // The controls come from the last selected vertex only, yet the chamfer must reach
            // both selected ones.
            var controls = Controls(Vertex(1000, 500));
            var commits = Model.CommittedCommands.Count;

            // In the full type list (see the theory below: 1 line, 4 arc-point, 7 line-arc) index
            // 5 is the square chamfer; typing 40 in the first value box sets its X, so points 1
            // and 2 read "CHAMFER_SQUARE 40" while 0 and 3 keep "CHAMFER_NONE 0".
            controls.OfType<DropDownListControl>().Single().Select(5);
            controls.OfType<ValueBoxControl>().First().TypeValue(40);

            Assert.Equal(new[] { "CHAMFER_NONE 0", "CHAMFER_SQUARE 40", "CHAMFER_SQUARE 40", "CHAMFER_NONE 0" }, StoredChamfers(plate).Select(c => $"{c.Type} {c.X}"));
            // One commit for each edit: the list choice and the typed value.
            Assert.Equal(commits + 2, Model.CommittedCommands.Count);
            // The plate was built without complexHandle, and the chamfer edits must not add a
            // complex-segment handle to it.
            Assert.DoesNotContain(Handles(), h => h.Tag is LoopComplexSegment);
        }

        // Job 2
        [Fact]
        public void TheInsertionToggleHidesInsertionHandlesAndTheSessionKeepsItForTheNextOutline()
        {
            manager.Attach(new PlateManipulator(Insert(new ContourPlate(), Rectangle)));
            Vertex(0, 0).Select(true);

            // This toggle in the vertex expander hides the extra (insertion) handles; its state is
            // saved in the polygon manipulator session under AllowVertexInsertionTool.Identifier,
            // which ForgetSessionStates clears.
            Expander(Vertex(0, 0)).Children.OfType<ToggleButtonControl>().Single(b => b.Tooltip.Key == "tip_PointInsertionHandles").Click();
            // A fresh manager and plate must read that saved state when attached, so their
            // segments show no extra handles either.
            var next = new ManipulatorManager();
            next.Attach(new PlateManipulator(Insert(new ContourPlate(), Rectangle)));

            Assert.Equal(0, Handles().Count(h => h.Type.Location == HandleLocationType.Extra));
            Assert.Equal(0, next.Handles.OfType<Handle>().Count(h => h.Tag is LoopSegment && h.Type.Location == HandleLocationType.Extra));
        }

        [Fact]
        public void AnExpanderOpenedOnOneVertexIsOpenOnTheNextSelectedOne()
        {
            manager.Attach(new PlateManipulator(Insert(new ContourPlate(), Rectangle)));
            Vertex(0, 0).Select(true);
            Expander(Vertex(0, 0)).IsExpanded = true;

            // Selecting another vertex builds that vertex's controls; the assertion needs its
            // expander to open expanded because the previous one was.
            Vertex(1000, 0).Select(true);

            Assert.True(Expander(Vertex(1000, 0)).IsExpanded);
        }

        // Job 3
        [Fact]
        public void APickedEndPointMovesTheEndVertexIntoThePlaneAndInsertsAVertexAtItsOldPlace()
        {
            // Beam points (0,0), (1000,0), (1000,1000); the end vertex is selected so that its
            // add-point button applies.
            var beam = Insert(new PolyBeam(), (0, 0), (1000, 0), (1000, 1000));
            manager.Attach(new PolyBeamManipulator(beam));
            Vertex(1000, 1000).Select(true);
            var commits = Model.CommittedCommands.Count;

            AddPointButton(Vertex(1000, 1000)).Click();
            // The pick (1500,1500,300) is brought into the beam's plane at z 0: the end vertex
            // goes to (1500,1500,0) and a vertex is inserted at its old place (1000,1000,0).
            PickerService.Host.Pick(new Vector3(1500, 1500, 300));

            Assert.Equal("(0, 0, 0) (1000, 0, 0) (1000, 1000, 0) (1500, 1500, 0)", Stored(beam));
            // The move and the insertion together make a single commit.
            Assert.Equal(commits + 1, Model.CommittedCommands.Count);
        }

        // Job 4
        [Fact]
        public void AChosenVertexTolerationRestrictsTheDragAndIsAppliedToTheNextOutline()
        {
            var beam = Insert(new PolyBeam(), (0, 0), (1000, 0), (1000, 1000));
            manager.Attach(new PolyBeamManipulator(beam));
            Vertex(1000, 0).Select(true);

            // With the Z-direction option, only the Z part of the (100,100,100) drag is kept, so
            // the vertex is stored as (1000,0,100).
            ClickOption(Vertex(1000, 0), "tip_MoveInZDirection");
            Vertex(1000, 0).Drag(new Vector3(100, 100, 100));
            // A second beam in its own manager; selecting its vertex 1, (800,2000), must show that
            // the saved point toleration is now a line toleration.
            var next = new PolyBeamManipulator(Insert(new PolyBeam(), (0, 2000), (800, 2000), (800, 2600)));
            new ManipulatorManager().Attach(next);
            ((Handle)next.Polygon.Vertices[1].Handle).Select(true);

            Assert.Equal("(0, 0, 0) (1000, 0, 100) (1000, 1000, 0)", Stored(beam));
            Assert.True(next.Configuration.DragConfiguration.TolerationBehavior.IsLineTolerationForPoint());
        }

        // Job 5
        [Fact]
        public void APointHandleToolShowsTheHandlesBehaviourAndSetsANewOne()
        {
            var owner = new HandleOwner();
            manager.Attach(owner);
            var tool = new SetPointHandleTolerationBehaviorTool();
            manager.Attach(tool);

            // The first control is the toleration toggle; its tooltip names the current behaviour,
            // here tip_MoveInXYPlane before any change, and its children are the options.
            var button = (ToggleButtonControl)tool.CreateNewControls(owner.Point).First();
            var shown = button.Tooltip.Key;
            // Choosing the Z option changes both the handle's behaviour and the parent's tooltip;
            // the drag of (100,100,100) from the origin then keeps only Z and ends at (0,0,100).
            button.Children.Cast<ToggleButtonControl>().Single(b => b.Tooltip.Key == "tip_MoveInZDirection").Click();
            owner.Point.Drag(new Vector3(100, 100, 100));

            Assert.Equal("tip_MoveInXYPlane", shown);
            Assert.Equal("tip_MoveInZDirection", button.Tooltip.Key);
            Assert.Equal(new Vector3(0, 0, 100), owner.Point.Location);
        }

        // Job 6
        [Fact]
        public void ContextToolbarButtonsSwitchBetweenTheirTwoOptionsAndReportThem()
        {
            // Distance is the starting dimension option and All its other one; each button
            // switches between its two options and raises its event with the new value.
            var builder = new ContextualToolsBuilder(DimensionOrientationTypes.Distance, DimensionOrientationTypes.All);
            var reported = new List<object>();
            builder.DimensionsVisibilityButton.DimensionsOrientationOptionChanged += option => reported.Add(option);
            builder.TolerationBehaviorButton.TolerationBehaviorOptionChanged += option => reported.Add(option);
            // Control 0 is the dimensions button, starting at Distance, and control 1 the
            // toleration button, starting at Plane.
            var group = (ControlsGroup)builder.GetForDimensionsVisibilityAndTolerationBehavior(new ControlsService(), DimensionOrientationTypes.Distance, RestrictedTolerationTypes.Plane);

            ((ButtonControl)group.Controls[0]).Click();
            ((ButtonControl)group.Controls[0]).Click();
            ((ButtonControl)group.Controls[1]).Click();

            // Trace: the first click goes Distance to All, the second goes All back to Distance,
            // and the toleration click goes Plane to Line, reported in that order.
            Assert.Equal(new object[] { DimensionOrientationTypes.All, DimensionOrientationTypes.Distance, RestrictedTolerationTypes.Line }, reported);
            // After two clicks the dimensions button is unchecked again; after one click the
            // toleration button is checked.
            Assert.Equal(new[] { false, true }, group.Controls.Cast<ToggleButtonControl>().Select(b => b.Checked));
        }

        // Job 7
        [Fact]
        public void TheFacePickerHighlightsTheFaceUnderTheCursorAndReportsThePickedOne()
        {
            var picker = new FacePicker();
            manager.Attach(picker);
            var picked = new List<Face3>();
            picker.FacePicked += picked.Add;
            // A triangle at z 500 with its normal along Z; Hit wraps it with an empty identifier,
            // its centre and its normal.
            var top = new Face3(new[] { new Vector3(0, 0, 500), new Vector3(1000, 0, 500), new Vector3(1000, 1000, 500) });

            picker.Start();
            // Hovering must draw exactly one mesh, the hovered face; Single fails on none or
            // several.
            PickerService.Host.Hover(new Vector3(500, 200, 500), Hit(top));
            var highlighted = manager.Drawn.OfType<Tekla.BIM.DirectManipulation.Services.Graphics.DrawnMesh>().Single().Face;
            // The pick must report that same face instance (Assert.Same) and end the pick, after
            // which nothing is drawn.
            PickerService.Host.Pick(new Vector3(500, 200, 500), Hit(top));

            Assert.Same(top, highlighted);
            Assert.Same(top, picked.Single());
            Assert.Empty(manager.Drawn);
        }

        /// <summary>
        /// Indices 1, 4 and 7 of the full type list are line, arc-point and line-arc; after the
        /// edit the vertex is deselected and reselected, and the rebuilt list and box must show the
        /// stored chamfer without a further commit.
        /// </summary>
        [Theory]
        [InlineData(1, Chamfer.ChamferTypeEnum.CHAMFER_LINE)]
        [InlineData(4, Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)]
        [InlineData(7, Chamfer.ChamferTypeEnum.CHAMFER_LINE_ARC)]
        public void ReopeningTheChamferToolShowsTheStoredChamferAndWritesNothing(int index, Chamfer.ChamferTypeEnum type)
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            manager.Attach(new PlateManipulator(plate));
            Vertex(1000, 0).Select(true);
            Controls(Vertex(1000, 0)).OfType<DropDownListControl>().Single().Select(index);
            // The second value box (index 1), unlike the first used in the chamfer-writing test;
            // 25 must come back in it.
            Controls(Vertex(1000, 0)).OfType<ValueBoxControl>().ElementAt(1).TypeValue(25);
            var commits = Model.CommittedCommands.Count;

            // Deselecting and reselecting makes the vertex's controls be built again.
            Vertex(1000, 0).Select(false);
            Vertex(1000, 0).Select(true);
            var controls = Controls(Vertex(1000, 0));

            var list = controls.OfType<DropDownListControl>().Single();
            Assert.Equal(index, list.Items.IndexOf(list.SelectedItem));
            Assert.Equal(25, controls.OfType<ValueBoxControl>().ElementAt(1).Value);
            Assert.Equal(type, StoredChamfers(plate)[1].Type);
            Assert.Equal(commits, Model.CommittedCommands.Count);
        }

        [Fact]
        public void DisabledChamferTypesAreNotOfferedAndAStoredOneShowsAsNone()
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            ((ContourPoint)plate.Contour.ContourPoints[1]).Chamfer.Type = Chamfer.ChamferTypeEnum.CHAMFER_LINE_ARC;
            plate.Modify();
            var manipulator = new PlateManipulator(plate);
            // Single requires exactly one chamfer tool in the manipulator's vertex configuration.
            var tool = manipulator.Configuration.Vertex.OfType<ChamferPropertiesTool>().Single();
            tool.DisableArcPoint = true;
            tool.DisableLineAndArc = true;
            manager.Attach(manipulator);

            Vertex(1000, 0).Select(true);

            var list = Controls(Vertex(1000, 0)).OfType<DropDownListControl>().Single();
            // Disabled types stay in the list with Visible false, so only the visible items are
            // compared.
            Assert.Equal(new[] { "albl_None", "albl_Line", "albl_Rounding", "albl_Arc", "albl_Square", "albl_Square_Parallel" },
                list.Items.Cast<ControlBase>().Where(item => item.Visible).Select(item => item.Text.Key));
            // The stored line-and-arc type is disabled, so the list selects its first item, None.
            Assert.Same(list.Items[0], list.SelectedItem);
        }

        [Fact]
        public void DimensionButtonsToggleOnlyTheirOwnAxesOnEverySegment()
        {
            var manipulator = new PlateManipulator(Insert(new ContourPlate(), Rectangle));
            manager.Attach(manipulator);
            // The bottom segment is highlighted before the vertex is selected, so that a segment
            // dimension exists for the second assertion to read.
            Segment(500, 0).Highlight(true);
            Vertex(0, 0).Select(true);
            // The first child of the vertex expander is the dimensions toggle; its children are
            // the per-axis buttons.
            var buttons = ((ToggleButtonControl)Expander(Vertex(0, 0)).Children[0]).Children.Cast<ToggleButtonControl>().ToList();

            // Button 1 is clicked twice around one click on button 0, so it ends in its starting
            // state. The asserted axes, and its EyeHidden image, must hold on the configuration
            // and on the segment dimension alike.
            buttons[1].Click();
            buttons[0].Click();
            buttons[1].Click();

            Assert.Equal(DimensionOrientationTypes.Distance | DimensionOrientationTypes.All, manipulator.Configuration.DimensionsConfiguration.VisibleAxes);
            Assert.Equal(DimensionOrientationTypes.Distance | DimensionOrientationTypes.All, ((SegmentDimensionManipulator)manager.Dimensions.First()).VisibleAxes);
            Assert.Equal("Geometry.EyeHidden", buttons[1].Image);
        }

        [Fact]
        public void AnInterruptedPickChangesNothing()
        {
            var beam = Insert(new PolyBeam(), (0, 0), (1000, 0), (1000, 1000));
            manager.Attach(new PolyBeamManipulator(beam));
            Vertex(1000, 1000).Select(true);
            var commits = Model.CommittedCommands.Count;

            AddPointButton(Vertex(1000, 1000)).Click();
            // The hover only previews; interrupting must leave the stored points, the commit count
            // and the three vertex handles as they were.
            PickerService.Host.Hover(new Vector3(1500, 1500, 0));
            PickerService.Host.Interrupt();

            Assert.Equal("(0, 0, 0) (1000, 0, 0) (1000, 1000, 0)", Stored(beam));
            Assert.Equal(commits, Model.CommittedCommands.Count);
            Assert.Equal(3, Handles().Count(h => h.Tag is LoopVertex));
        }

        [Fact]
        public void APickAtTheFirstEndVertexInsertsTheOldPlaceAfterIt()
        {
            var beam = Insert(new PolyBeam(), (0, 0), (1000, 0), (1000, 1000));
            manager.Attach(new PolyBeamManipulator(beam));
            Vertex(0, 0).Select(true);

            AddPointButton(Vertex(0, 0)).Click();
            // At the first end vertex the pick (-500,0,0) becomes the new first point and the old
            // place (0,0,0) follows it, giving four points.
            PickerService.Host.Pick(new Vector3(-500, 0, 0));

            Assert.Equal("(-500, 0, 0) (0, 0, 0) (1000, 0, 0) (1000, 1000, 0)", Stored(beam));
        }

        /// <summary>
        /// Ctrl steps to the next toleration option: tip_MoveIn3D goes to tip_MoveInXYPlane, and
        /// tip_MoveAlongLine wraps round to tip_MoveIn3D.
        /// </summary>
        [Theory]
        [InlineData("tip_MoveIn3D", "tip_MoveInXYPlane")]
        [InlineData("tip_MoveAlongLine", "tip_MoveIn3D")]
        public void CtrlSwitchesToTheNextOptionAndWrapsAround(string chosen, string expected)
        {
            var beam = Insert(new PolyBeam(), (0, 0), (1000, 0), (1000, 1000));
            var manipulator = new PolyBeamManipulator(beam);
            manager.Attach(manipulator);
            Vertex(1000, 1000).Select(true);
            ClickOption(Vertex(1000, 1000), chosen);

            // PressKey returns whether the key was handled, which must be true here.
            var handled = Vertex(1000, 1000).PressKey(Keys.Ctrl);

            Assert.True(handled);
            Assert.Equal(expected, TolerationButton(Vertex(1000, 1000)).Tooltip.Key);
            // Only the 3D option must report Is3DToleration.
            Assert.Equal(expected == "tip_MoveIn3D", manipulator.Configuration.DragConfiguration.TolerationBehavior.Is3DToleration());
        }

        [Fact]
        public void APickedFacePlaneRestrictsTheVerticesAfterReselectionAndCtrlIsIgnoredWhilePicking()
        {
            var beam = Insert(new PolyBeam(), (0, 0), (1000, 0), (1000, 1000));
            manager.Attach(new PolyBeamManipulator(beam));
            Vertex(1000, 0).Select(true);
            ClickOption(Vertex(1000, 0), "tip_MoveInXYPlane");
            // Choosing tip_MoveInSelectedPlane starts a face pick; the Ctrl press below happens
            // during it and must not be handled.
            Controls(Vertex(1000, 0)).OfType<ToggleButtonControl>().Single(b => b.Tooltip.Key == "tip_MoveInSelectedPlane").Click();
            // The wall lies in the plane x = 0, spanned by (0,0,0), (0,3000,0) and (0,3000,1000),
            // so its normal runs along X.
            var wall = new Face3(new[] { new Vector3(0, 0, 0), new Vector3(0, 3000, 0), new Vector3(0, 3000, 1000) });

            var handledWhilePicking = Vertex(1000, 0).PressKey(Keys.Ctrl);
            PickerService.Host.Pick(new Vector3(0, 100, 100), Hit(wall));
            // Two deselect and reselect cycles check that the picked plane outlasts reselection.
            foreach (var selected in new[] { false, true, false, true }) Vertex(1000, 0).Select(selected);
            // In a plane normal to X the drag keeps its Y and Z parts, so (1000,0,0) becomes
            // (1000,100,100).
            Vertex(1000, 0).Drag(new Vector3(100, 100, 100));

            Assert.False(handledWhilePicking);
            Assert.Equal("(0, 0, 0) (1000, 100, 100) (1000, 1000, 0)", Stored(beam));
        }

        [Fact]
        public void SegmentTolerationIsOfferedOnlyForALoneSegment()
        {
            // Segment (500,0) of the three-point beam has neighbouring segments; the two-point
            // beam in its own manager has a single segment, found as its only segment-located
            // LoopSegment handle.
            manager.Attach(new PolyBeamManipulator(Insert(new PolyBeam(), (0, 0), (1000, 0), (1000, 1000))));
            var lone = new ManipulatorManager();
            lone.Attach(new PolyBeamManipulator(Insert(new PolyBeam(), (0, 2000), (1000, 2000))));
            var loneSegment = lone.Handles.OfType<Handle>().Single(h => h.Tag is LoopSegment && h.Type.Location == HandleLocationType.Segment);

            Segment(500, 0).Select(true);
            loneSegment.Select(true);

            // No toggle is offered for the segment with neighbours, while the lone segment gets
            // these three options in this order.
            Assert.Empty(Controls(Segment(500, 0)).OfType<ToggleButtonControl>());
            Assert.Equal(new[] { "tip_MoveIn3D", "tip_MoveInParallelDirection", "tip_MoveInPerpendicularDirection" },
                TolerationButton(loneSegment).Children.Cast<ToggleButtonControl>().Select(b => b.Tooltip.Key));
        }

        /// <summary>
        /// The stored state is given once as the enum value and once as the string "4"; both must
        /// give the same perpendicular tooltip and drag.
        /// </summary>
        [Theory]
        [InlineData(SegmentTolerationTypes.Perpendicular)]
        [InlineData("4")]
        public void AStoredSegmentStateIsReadAsEnumNameOrNumber(object state)
        {
            var owner = new HandleOwner();
            manager.Attach(owner);
            var tool = new SetSegmentHandleTolerationBehaviorTool();
            manager.Attach(tool);
            TolerationStates.Save(SetTolerationBehaviorToolBase.SegmentTolerationId, state);

            var button = (ToggleButtonControl)tool.CreateNewControls(owner.Segment).Single();
            // The drag of (100,100,100) must move the segment along X only by the 100 in Y, giving
            // (0,100,0)-(1000,100,0).
            owner.Segment.Drag(new Vector3(100, 100, 100));

            Assert.Equal("tip_MoveInPerpendicularDirection", button.Tooltip.Key);
            Assert.Equal("(0, 100, 0)-(1000, 100, 0)", owner.Segment.Segment.ToString());
        }

        [Fact]
        public void PerpendicularTolerationOfAVerticalSegmentIsShownAndKeptByTheNextToolbar()
        {
            var owner = new HandleOwner();
            manager.Attach(owner);
            // The segment is made vertical, from (900,0,0) to (900,0,600).
            owner.Segment.Segment = new Segment3(new Vector3(900, 0, 0), new Vector3(900, 0, 600));
            var tool = new SetSegmentHandleTolerationBehaviorTool();
            manager.Attach(tool);

            ((ToggleButtonControl)tool.CreateNewControls(owner.Segment).Single()).Children.Cast<ToggleButtonControl>().Single(b => b.Tooltip.Key == "tip_MoveInPerpendicularDirection").Click();
            var button = (ToggleButtonControl)tool.CreateNewControls(owner.Segment).Single();
            // The drag moves the vertical segment by 100 in X and Y but not Z, giving
            // (1000,100,0)-(1000,100,600), and the snapping plane must pass through the handle's
            // new location.
            owner.Segment.Drag(new Vector3(100, 100, 100));

            Assert.Equal("tip_MoveInPerpendicularDirection", button.Tooltip.Key);
            Assert.Equal("(1000, 100, 0)-(1000, 100, 600)", owner.Segment.Segment.ToString());
            Assert.True(((Plane3)owner.Segment.DragConfiguration.Snapping.SnapReference).Contains(owner.Segment.Location));
        }

        [Fact]
        public void TheComplexSegmentToolAppliesTheStoredSegmentStateToTheOutline()
        {
            var manipulator = new PlateManipulator(Insert(new ContourPlate(), Rectangle), complexHandle: true);
            // With complexHandle the plate gets a LoopComplexSegment handle, and the
            // complex-geometry tool is added to its tools.
            manipulator.Tools.Add(new SetComplexGeometryTolerationBehaviorTool());
            manager.Attach(manipulator);
            // The state is saved after attaching but before selection; selecting the complex
            // handle must apply it and show it as tip_MoveInParallelDirection.
            TolerationStates.Save(SetTolerationBehaviorToolBase.SegmentTolerationId, SegmentTolerationTypes.Longitudinal);
            var complex = Handles().Single(h => h.Tag is LoopComplexSegment);

            complex.Select(true);

            Assert.Equal(SegmentTolerationTypes.Longitudinal, manipulator.Configuration.DragConfiguration.TolerationBehavior.GetSegmentTolerationTypes());
            Assert.Equal("tip_MoveInParallelDirection", TolerationButton(complex).Tooltip.Key);
        }

        [Fact]
        public void ASecondStartCancelsThePickWithoutReportingAFace()
        {
            var picker = new FacePicker();
            manager.Attach(picker);
            var reported = 0;
            picker.FacePicked += face => reported++;

            picker.Start();
            // A second Start while picking cancels the pick instead of restarting it, and no face
            // is reported.
            picker.Start();

            Assert.False(picker.Picking);
            Assert.Equal(0, reported);
        }

        /// <summary>
        /// Saves null for the point and segment toleration ids and for the vertex insertion id, so
        /// no choice from an earlier test is read back.
        /// </summary>
        private static void ForgetSessionStates()
        {
            TolerationStates.Save(SetTolerationBehaviorToolBase.PointTolerationId, null);
            TolerationStates.Save(SetTolerationBehaviorToolBase.SegmentTolerationId, null);
            Session.Global.OpenContext(PolygonManipulatorBase.SessionName).Save(AllowVertexInsertionTool.Identifier, null);
        }

        /// <summary>
        /// A tolerated face with a new Identifier, the face's centre as the hit point and its
        /// normal.
        /// </summary>
        private static ToleratedFace Hit(Face3 face) => new ToleratedFace(new Identifier(), face, face.Center, face.Normal);

        /// <summary>
        /// Reads the plate back from the model by its identifier and lists the chamfers in contour
        /// order.
        /// </summary>
        private static List<Chamfer> StoredChamfers(ContourPlate plate) =>
            ((ContourPlate)new Model().SelectModelObject(plate.Identifier)).Contour.ContourPoints.Cast<ContourPoint>().Select(p => p.Chamfer).ToList();

        /// <summary>
        /// The cast to ControlsGroup throws if a handle's contextual tools are of another kind.
        /// </summary>
        private static List<ControlBase> Controls(Handle handle) => ((ControlsGroup)handle.ContextualTools).Controls.ToList();

        private static ControlExpander Expander(Handle handle) => Controls(handle).OfType<ControlExpander>().Single();

        /// <summary>
        /// Single requires exactly one button with the albl_AddNewPoint tooltip.
        /// </summary>
        private static ButtonControl AddPointButton(Handle handle) => Controls(handle).OfType<ButtonControl>().Single(b => b.Tooltip.Key == "albl_AddNewPoint");

        /// <summary>
        /// The toggle is found by its tip_MoveIn3D child, because its own tooltip changes with the
        /// chosen option.
        /// </summary>
        private static ToggleButtonControl TolerationButton(Handle handle) =>
            Controls(handle).OfType<ToggleButtonControl>().Single(b => b.Children.OfType<ToggleButtonControl>().Any(child => child.Tooltip.Key == "tip_MoveIn3D"));

        /// <summary>
        /// Clicks the option child with the given tooltip, which chooses that toleration.
        /// </summary>
        private static void ClickOption(Handle handle, string tooltip) =>
            TolerationButton(handle).Children.Cast<ToggleButtonControl>().Single(b => b.Tooltip.Key == tooltip).Click();
    }
}

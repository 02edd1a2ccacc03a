/*
 * Tests OrientationLineManipulator on a control line inserted into the model, with handles at the
 * start, end and midpoint and one arrow along the line. Dragging the end moves only the end, while
 * dragging the midpoint moves the whole line. Typing coordinates on the midpoint turns the line
 * about its start and keeps its length. Each finished change is written to the model and committed
 * once, while an interrupted drag restores the handles and the arrow and writes nothing. Refresh
 * rebuilds the handles and the arrow from a given line and removes them all for null.
 */
using System.Linq;
using QuavoVan.Common.OrientationModification;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

namespace QuavoVan.Common.Tests
{
    public class OrientationLineManipulatorTests
    {
        private static (ControlLine Line, OrientationLineManipulator Manipulator, ManipulatorManager Manager) Create(Point start, Point end)
        {
            var line = new ControlLine { Line = new LineSegment(start, end) };
            line.Insert();
            var manipulator = new OrientationLineManipulator(line, line.Line, 500);
            var manager = new ManipulatorManager();
            manager.Attach(manipulator);
            return (line, manipulator, manager);
        }

        /// <summary>
        /// Handles come in creation order: 0 start, 1 end, 2 midpoint.
        /// </summary>
        private static Handle HandleAt(ManipulatorManager manager, int index) => manager.Handles.Cast<Handle>().ElementAt(index);

        /// <summary>
        /// Reads the line back from the model, so the assertions check what was stored there.
        /// </summary>
        private static LineSegment Stored(ControlLine line) => ((ControlLine)new Model().SelectModelObject(line.Identifier)).Line;

        private static void AssertLine(LineSegment line, Vector3 start, Vector3 end)
        {
            Assert.True(line.Point1.ToVector3().Equivalent(start), $"start {line.Point1}");
            Assert.True(line.Point2.ToVector3().Equivalent(end), $"end {line.Point2}");
        }

        [Fact]
        public void DraggingTheEndWritesTheLineIntoTheModelAndCommits()
        {
            var (line, _, manager) = Create(new Point(0, 0, 0), new Point(1000, 0, 0));
            var commits = Model.CommittedCommands.Count;

            // The end moves from (1000, 0, 0) to (1000, 1000, 0) and the start stays put. The
            // arrow turns to the normalised (1, 1, 0), and exactly one command is committed.
            HandleAt(manager, 1).Drag(new Vector3(0, 1000, 0));

            AssertLine(Stored(line), Vector3.Zero, new Vector3(1000, 1000, 0));
            Assert.Equal("TsCommand:Common.DirectModification", Assert.Single(Model.CommittedCommands.Skip(commits)));
            var arrow = Assert.IsType<ViewDependentArrowGraphic>(Assert.Single(manager.Drawn.OfType<ViewDependentArrowGraphic>()));
            Assert.True(arrow.Direction.Equivalent(new Vector3(1, 1, 0).GetNormalized()));
        }

        [Fact]
        public void DraggingTheMiddleMovesBothEnds()
        {
            var (line, _, manager) = Create(new Point(0, 0, 0), new Point(1000, 0, 0));

            // The midpoint drag (0, 200, 300) is added to both ends, and the start handle follows.
            HandleAt(manager, 2).Drag(new Vector3(0, 200, 300));

            AssertLine(Stored(line), new Vector3(0, 200, 300), new Vector3(1000, 200, 300));
            Assert.True(HandleAt(manager, 0).Location.Equivalent(new Vector3(0, 200, 300)));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void AnInterruptedDragLeavesTheModelTheHandlesAndTheArrowAsTheyWere(int handle)
        {
            var (line, _, manager) = Create(new Point(0, 0, 0), new Point(1000, 0, 0));
            var commits = Model.CommittedCommands.Count;

            HandleAt(manager, handle).Drag(new Vector3(0, 1000, 0), interrupted: true);

            AssertLine(Stored(line), Vector3.Zero, new Vector3(1000, 0, 0));
            Assert.Equal(commits, Model.CommittedCommands.Count);
            // The handles are back at the start, the end and the midpoint (500, 0, 0).
            Assert.Equal(new[] { Vector3.Zero, new Vector3(1000, 0, 0), new Vector3(500, 0, 0) }, manager.Handles.Cast<Handle>().Select(h => h.Location));
            Assert.True(Assert.Single(manager.Drawn.OfType<ViewDependentArrowGraphic>()).Direction.Equivalent(UnitVector3.UnitX));
        }

        /// <summary>
        /// The line runs from the origin to (0, 1000, 0) and is 1000 long. Typing (0, -3, 4)
        /// normalises to (0, -0.6, 0.8) and scales by 1000 to end at (0, -600, 800). A zero vector
        /// with the Z prefix points the line up Z to (0, 0, 1000). A zero vector without a prefix,
        /// or a canceled entry, leaves the end at (0, 1000, 0).
        /// </summary>
        [Theory]
        [InlineData(0, -3, 4, NumericAxisPrefix.None, false, 0, -600, 800)]
        [InlineData(0, 0, 0, NumericAxisPrefix.Z, false, 0, 0, 1000)]
        [InlineData(0, 0, 0, NumericAxisPrefix.None, false, 0, 1000, 0)]
        [InlineData(1, 0, 0, NumericAxisPrefix.None, true, 0, 1000, 0)]
        public void TypedDirectionTurnsTheLineAroundItsStart(double x, double y, double z, NumericAxisPrefix prefix, bool canceled, double endX, double endY, double endZ)
        {
            var (line, _, manager) = Create(new Point(0, 0, 0), new Point(0, 1000, 0));

            HandleAt(manager, 2).TypeCoordinates(new Vector3(x, y, z), prefix, canceled);

            AssertLine(Stored(line), Vector3.Zero, new Vector3(endX, endY, endZ));
        }

        [Fact]
        public void RefreshLeavesOnlyTheNewHandlesAndArrow()
        {
            var (line, manipulator, manager) = Create(new Point(0, 0, 0), new Point(1000, 0, 0));
            // Typing (0, 1, 0) turns the 1000 long line onto +Y, so it ends at (0, 1000, 0).
            HandleAt(manager, 2).TypeCoordinates(new Vector3(0, 1, 0));

            manipulator.Refresh(line.Line);

            // Three handles rather than six, and one arrow, so Refresh removes the earlier handles
            // and arrow before making new ones.
            Assert.Equal(3, manager.Handles.Count());
            Assert.True(HandleAt(manager, 1).Location.Equivalent(new Vector3(0, 1000, 0)));
            var arrow = Assert.Single(manager.Drawn.OfType<ViewDependentArrowGraphic>());
            Assert.True(arrow.Direction.Equivalent(UnitVector3.UnitY));
        }

        [Fact]
        public void ALineOfNoLengthHasNoArrowAndNoLineHasNoHandles()
        {
            // A zero-length line still gets its three handles but no arrow, since it has no
            // direction to point.
            var (_, manipulator, manager) = Create(new Point(5, 5, 5), new Point(5, 5, 5));
            Assert.Equal(3, manager.Handles.Count());
            Assert.Empty(manager.Drawn);

            // Refresh with null removes the handles and draws nothing.
            manipulator.Refresh(null);

            Assert.Empty(manager.Handles);
            Assert.Empty(manager.Drawn);
        }
    }
}

/*
 * Checks the polygon editing layer end to end: a manipulator is attached to the shared manager,
 * vertex, segment, insertion or whole-outline handles are picked by location and then selected,
 * dragged, deleted or given a typed measure, and the outline stored in the model is read back as a
 * point string. Most tests also check commit counts in Model.CommittedCommands, the handles left
 * afterwards, or how far an invalid edit got. Closed plates, open polybeams, plain point lists and
 * a node factory that builds nothing are each tried. Inherited helpers supply the manager, the
 * Rectangle outline (0,0) (1000,0) (1000,500) (0,500) and the handle lookups.
 */
using System.Collections;
using System.Linq;
using QuavoVan.Common.PolygonManipulation;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

namespace QuavoVan.Common.Tests
{
    public class PolygonManipulationTests : OutlineTests
    {
        /// <summary>
        /// Open polygon manipulator for a polybeam, so the open-outline rules (end vertices,
        /// first-segment deletion) can be tested next to the closed plate.
        /// </summary>
        private sealed class PolyBeamManipulator : OpenPolygonalObjectManipulator<PolyBeam, ContourPoint>
        {
            public PolyBeamManipulator(PolyBeam beam) : base(beam) { }

            /// <summary>
            /// The manipulator reads and writes the contour through this list, so edits land
            /// directly in the beam's ContourPoints.
            /// </summary>
            protected override ArrayList Vertices => Target.Contour.ContourPoints;
        }

        /// <summary>
        /// Node factory whose every Construct method returns null, used to check that an outline
        /// copes when no nodes are built.
        /// </summary>
        private sealed class FactoryWithoutNodes : ILoopNodeFactory
        {
            public LoopComplexSegment ConstructComplexSegment() => null;
            public LoopSegment ConstructSegment() => null;
            public LoopVertex ConstructVertex(PolygonPoint polygonPoint) => null;
            public LoopVertex ConstructVertex(Vector3 vertexLocation) => null;
            public LoopVertex ConstructVertex(IPointHandle vertexHandle, System.Action<LoopNode> doInsert) => null;
            public void InitializeNode(LoopNode loopNode) { }
        }

        [Fact]
        public void DraggingSelectedVerticesWritesTheContourAndCommits()
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            manager.Attach(new PlateManipulator(plate));
            // Both right-hand vertices are selected, so dragging one of them carries the other:
            // each x goes from 1000 to 1200.
            Vertex(1000, 0).Select(true);
            Vertex(1000, 500).Select(true);

            Vertex(1000, 0).Drag(new Vector3(200, 0, 0));

            Assert.Equal("(0, 0, 0) (1200, 0, 0) (1200, 500, 0) (0, 500, 0)", Stored(plate));
            Assert.Equal("TsCommand:Common.DirectModification", Model.CommittedCommands.Last());
        }

        [Fact]
        public void AnInterruptedDragRestoresTheOutlineWithoutCommitting()
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            manager.Attach(new PlateManipulator(plate));
            var commits = Model.CommittedCommands.Count;
            Vertex(1000, 500).Select(true);

            // The interrupted drag must undo the preview, leaving the stored outline and commit
            // count unchanged and exactly one vertex handle back at (1000,500).
            Vertex(1000, 500).Drag(new Vector3(0, 300, 0), interrupted: true);

            Assert.Equal("(0, 0, 0) (1000, 0, 0) (1000, 500, 0) (0, 500, 0)", Stored(plate));
            Assert.Equal(commits, Model.CommittedCommands.Count);
            Assert.Single(Handles(), h => h.Tag is LoopVertex && h.Location.Equivalent(new Vector3(1000, 500, 0)));
        }

        [Fact]
        public void AFreelyDraggedSegmentMovesWithItsVertices()
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            manager.Attach(new PlateManipulator(plate));
            Segment(500, 0).Select(true);

            // The bottom segment, found by its midpoint, moves freely, so both its vertices shift
            // by the whole (50,-100): (0,0) becomes (50,-100) and (1000,0) becomes (1050,-100).
            Segment(500, 0).Drag(new Vector3(50, -100, 0));

            Assert.Equal("(50, -100, 0) (1050, -100, 0) (1000, 500, 0) (0, 500, 0)", Stored(plate));
        }

        [Fact]
        public void UnderRestrictedTolerationASegmentIsOffsetAndItsNeighboursKeepTheirLines()
        {
            var plate = Insert(new ContourPlate(), (0, 0), (1000, 0), (800, 500), (200, 500));
            var manipulator = new PlateManipulator(plate);
            manager.Attach(manipulator);
            // Restricted toleration keeps a segment drag to its normal and slides its ends along
            // the neighbouring edges.
            manipulator.Configuration.DragConfiguration.CreateRestrictedTolerationBehavior();
            Segment(500, 500).Select(true);

            // Only the 100 along the normal counts. The right edge (1000,0)-(800,500) reaches y
            // 600 at x 1000-200*600/500 = 760, and the left edge reaches it at x 240.
            Segment(500, 500).Drag(new Vector3(30, 100, 0));

            Assert.Equal("(0, 0, 0) (1000, 0, 0) (760, 600, 0) (240, 600, 0)", Stored(plate));
        }

        [Fact]
        public void DraggingAnInsertionHandleInsertsAVertex()
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            manager.Attach(new PlateManipulator(plate));
            // Extra handles sit at segment midpoints. The one at (500,0) belongs to the bottom
            // edge, and dragging it puts a new vertex at (500,-100) between the first two.
            var insertion = Handles().Single(h => h.Type.Location == HandleLocationType.Extra && h.Location.Equivalent(new Vector3(500, 0, 0)));
            insertion.Select(true);

            insertion.Drag(new Vector3(0, -100, 0));

            Assert.Equal("(0, 0, 0) (500, -100, 0) (1000, 0, 0) (1000, 500, 0) (0, 500, 0)", Stored(plate));
            Assert.Equal(5, Handles().Count(h => h.Tag is LoopVertex));
        }

        [Fact]
        public void AnInsertedVertexDraggedOntoTheLastVertexTakesItsPlace()
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            var manipulator = new PlateManipulator(plate);
            // With no minimum edge length and self-intersection allowed, the drag onto (0,500) is
            // not refused as invalid, so the merge of the coincident vertex can be observed.
            manipulator.Polygon.Requirements.MinimumEdgeLength = 0;
            manipulator.Polygon.Requirements.SelfIntersectable = true;
            manager.Attach(manipulator);
            // Midpoint of the closing edge from (0,500) back to (0,0). Dragging it by 250 in y
            // lands the new vertex exactly on the last vertex, and the outline keeps four points.
            var insertion = Handles().Single(h => h.Type.Location == HandleLocationType.Extra && h.Location.Equivalent(new Vector3(0, 250, 0)));
            insertion.Select(true);

            insertion.Drag(new Vector3(0, 250, 0));

            Assert.Equal("(0, 0, 0) (1000, 0, 0) (1000, 500, 0) (0, 500, 0)", Stored(plate));
        }

        [Fact]
        public void DeletingAVertexOrASegmentRemovesItsVertices()
        {
            var plate = Insert(new ContourPlate(), (0, 0), (500, -100), (1000, 0), (1000, 500), (500, 600), (0, 500));
            manager.Attach(new PlateManipulator(plate));
            Vertex(500, -100).Select(true);
            Assert.True(Vertex(500, -100).Delete());
            // (750,550) is the midpoint of the edge from (1000,500) to (500,600). Deleting it
            // removes both ends and leaves the triangle asserted below.
            Segment(750, 550).Select(true);

            Assert.True(Segment(750, 550).Delete());

            Assert.Equal("(0, 0, 0) (1000, 0, 0) (0, 500, 0)", Stored(plate));
        }

        [Theory]
        [InlineData(true, "(1000, 500, 0) (500, 800, 0) (0, 500, 0)")]
        [InlineData(false, "(1000, 0, 0) (1000, 500, 0) (500, 800, 0) (0, 500, 0)")]
        public void DeletingTheFirstSegmentRemovesBothItsVerticesUnlessItEndsAnOpenOutline(bool closed, string expected)
        {
            var points = new (double, double)[] { (0, 0), (1000, 0), (1000, 500), (500, 800), (0, 500) };
            // The same five points become a closed plate or an open polybeam. On the open one the
            // first segment ends the outline, so only its free end (0,0) is removed, while the
            // closed plate also loses (1000,0).
            Manipulator manipulator = closed ? new PlateManipulator(Insert(new ContourPlate(), points)) : new PolyBeamManipulator(Insert(new PolyBeam(), points));
            manager.Attach(manipulator);
            Segment(500, 0).Select(true);

            Assert.True(Segment(500, 0).Delete());

            // The manipulator's Parent is the model object being edited. It is cast back to read
            // its stored points.
            Assert.Equal(expected, Stored((ModelObject)manipulator.Parent));
        }

        [Theory]
        [InlineData(false, false, "(0, 0, 0) (1000, 0, 0) (0, 500, 0)")]
        [InlineData(true, false, "")]
        [InlineData(true, true, "")]
        public void BelowTheMinimumCountOnlyAnAllowedOutlineDeletionGoesAheadAndTheHostUpdatesAfterIt(bool allowPolygonDelete, bool complexHandle, string expected)
        {
            var plate = Insert(new ContourPlate(), (0, 0), (1000, 0), (0, 500));
            // A triangle is the smallest outline here, so deleting any vertex would fall below the
            // minimum count.
            var manipulator = new PlateManipulator(plate, complexHandle);
            manipulator.Configuration.AllowPolygonDelete = allowPolygonDelete;
            manager.Attach(manipulator);
            Vertex(0, 0).Select(true);

            // Delete reports whether it went ahead. Only with AllowPolygonDelete does it, and the
            // outline is then removed, which Stored shows as an empty string after Update
            // refreshes the host.
            Assert.Equal(allowPolygonDelete, Vertex(0, 0).Delete());
            manipulator.Update(plate.Identifier);
            Assert.Equal(expected, Stored(plate));
        }

        [Fact]
        public void ATypedSegmentLengthMovesItsEndsAndTheEdgesAtRightAngles()
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            manager.Attach(new PlateManipulator(plate));
            // Highlighting the bottom segment exposes one dimension, and typing into it is
            // expected to resize that edge.
            Segment(500, 0).Highlight(true);

            // The edge grows from 1000 to 1250, split evenly: each end moves 125 outward, and the
            // perpendicular side edges move with their ends.
            manager.Dimensions.Single().TypeMeasure(1250);

            Assert.Equal("(-125, 0, 0) (1125, 0, 0) (1125, 500, 0) (-125, 500, 0)", Stored(plate));
        }

        [Fact]
        public void TheComplexSegmentHandleMovesTheWholeOutlineAndCommitsOnlyAValidMove()
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            manager.Attach(new PlateManipulator(plate, complexHandle: true));
            // With the complex handle there are no per-segment handles, and the whole outline is
            // dragged through the single LoopComplexSegment handle.
            Assert.DoesNotContain(Handles(), h => h.Type.Location == HandleLocationType.Segment);
            var outline = Handles().Single(h => h.Tag is LoopComplexSegment);

            // First drag moves everything by (100,200) and commits. The interrupted drag that
            // follows is undone, and the count is taken only after both.
            outline.Drag(new Vector3(100, 200, 0));
            outline.Drag(new Vector3(300, 300, 0), interrupted: true);
            var commits = Model.CommittedCommands.Count;
            // Of the three later edits, only the (0,-200) drag adds a commit. The zero drag and
            // the final vertex drag leave the stored outline at (100,0) (1100,0) (1100,500)
            // (100,500).
            outline.Drag(Vector3.Zero);
            outline.Drag(new Vector3(0, -200, 0));
            Vertex(1100, 500).Select(true);
            Vertex(1100, 500).Drag(new Vector3(-1500, -800, 0));

            Assert.Equal("(100, 0, 0) (1100, 0, 0) (1100, 500, 0) (100, 500, 0)", Stored(plate));
            Assert.Equal(commits + 1, Model.CommittedCommands.Count);
        }

        [Fact]
        public void AnOutlineWhoseFactoryGivesNoComplexSegmentStillResetsAndUpdatesItsView()
        {
            // With a factory that returns null for every node, the collection has to come through
            // Reset and UpdateView without a complex segment.
            var outline = new LoopNodeCollection(new FactoryWithoutNodes()) { CreateComplexSegmentHandle = true };

            outline.Reset(Enumerable.Empty<PolygonPoint>());
            outline.UpdateView();

            Assert.True(outline.Valid);
            Assert.Null(outline.ComplexSegment);
        }

        [Fact]
        public void AVertexCreatedFromAHandleIsIdentifiedByTheGivenParent()
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            // A second plate is attached only so that Vertex(0,0) finds a handle to build from.
            // The asserted Parent must come from the first plate passed in.
            manager.Attach(new PlateManipulator(Insert(new ContourPlate(), Rectangle)));

            var vertex = LoopVertex.CreateFromHandle(plate, new LoopNodeCollection(new FactoryWithoutNodes()), new PolygonalObjectManipulatorConfiguration(),
                new PolygonPoint(new Point(0, 0, 0)), node => { new System.Collections.Generic.LinkedList<LoopNode>().AddLast(node.Link); manager.Attach(node); }, (IPointHandle)Vertex(0, 0));

            Assert.Equal(plate.Identifier.ID, ((Tekla.Structures.Internal.dotIdentifier_t)vertex.Parent).ID);
        }

        [Fact]
        public void AnOpenPolyBeamHasEndVerticesAndCommitsItsDrags()
        {
            var beam = Insert(new PolyBeam(), (0, 0), (1000, 0), (1000, 1000));
            manager.Attach(new PolyBeamManipulator(beam));
            // A three-point open polybeam has two ends and two segments, and both kinds are
            // counted by handle tag.
            Assert.Equal(2, Handles().Count(h => h.Tag is OpenLoopEndVertex));
            Assert.Equal(2, Handles().Count(h => h.Tag is LoopSegment && h.Type.Location == HandleLocationType.Segment));
            Vertex(1000, 1000).Select(true);

            Vertex(1000, 1000).Drag(new Vector3(0, 500, 0));

            Assert.Equal("(0, 0, 0) (1000, 0, 0) (1000, 1500, 0)", Stored(beam));
        }

        [Fact]
        public void APolygonManipulatorOnAnyParentReportsCommitsAndDrawsOnlyTheOutlineWhenDisabled()
        {
            // The generic manipulator works on a bare point list with no model object behind it.
            // OnCommit is the only way the test sees the result.
            var manipulator = new PolygonManipulator<Point>(true, "sketch");
            manipulator.Vertices.AddRange(new[] { new Point(0, 0, 0), new Point(300, 0, 0), new Point(300, 300, 0) });
            string committed = null;
            manipulator.OnCommit += () => committed = string.Join(" ", manipulator.Vertices.Cast<Point>());
            manager.Attach(manipulator);
            Vertex(300, 300).Select(true);

            // Moving (300,300) by (-300,0) gives (0,300), which the commit handler records as the
            // joined point list.
            Vertex(300, 300).Drag(new Vector3(-300, 0, 0));
            // Once disabled, no handles remain, but the outline is still drawn as three items.
            manipulator.SetEnabled(false);

            Assert.Equal("(0, 0, 0) (300, 0, 0) (0, 300, 0)", committed);
            Assert.Empty(Handles());
            Assert.Equal(3, manager.Drawn.Count());
        }

        [Fact]
        public void APolygonManipulatorOfPlainPointsMovesItsWholeOutline()
        {
            var manipulator = new PolygonManipulator<Point>(true, "sketch");
            manipulator.Vertices.AddRange(new[] { new Point(0, 0, 0), new Point(300, 0, 0), new Point(300, 300, 0) });
            // Requesting the complex segment handle before attaching gives a single handle that
            // shifts every point by the same vector.
            manipulator.Polygon.CreateComplexSegmentHandle = true;
            manager.Attach(manipulator);

            Handles().Single(h => h.Tag is LoopComplexSegment).Drag(new Vector3(100, 0, 0));

            Assert.Equal("(100, 0, 0) (400, 0, 0) (400, 300, 0)", string.Join(" ", manipulator.Vertices.Cast<Point>()));
        }

        [Theory]
        [InlineData(0, -700, 0, false, 4)]
        [InlineData(0, 0, 100, false, 4)]
        [InlineData(0, -499.8, 0, false, 4)]
        [InlineData(0, -700, 0, true, 1)]
        public void SelfIntersectingNonPlanarOrTooShortEditsAreShownInvalidAndRefused(double x, double y, double z, bool complexHandle, int invalid)
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            manager.Attach(new PlateManipulator(plate, complexHandle));
            var handle = Vertex(1000, 500);
            handle.Select(true);
            var invalidWhileDragging = 0;
            // Handles are counted during the drag, from DragOngoing, which is subscribed only once
            // the drag has started. Afterwards the stored outline must be the untouched rectangle,
            // because the refused edit was never written.
            handle.DragStarted += (sender, args) => handle.DragOngoing += (s, a) => invalidWhileDragging = Handles().Count(h => h.Invalid);

            handle.Drag(new Vector3(x, y, z));

            Assert.Equal(invalid, invalidWhileDragging);
            Assert.Equal("(0, 0, 0) (1000, 0, 0) (1000, 500, 0) (0, 500, 0)", Stored(plate));
        }

        [Fact]
        public void AnUpdatedTargetWithTheSameIdentifierKeepsItsVerticesAndTakesTheNewPoints()
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            var manipulator = new PlateManipulator(plate);
            manager.Attach(manipulator);
            var vertices = manipulator.Polygon.Vertices.ToList();
            // A separate copy with the same identifier changes the third contour point's x to 1100
            // in the model, behind the manipulator's back.
            var changed = new ContourPlate { Identifier = plate.Identifier };
            changed.Select();
            ((ContourPoint)changed.Contour.ContourPoints[2]).X = 1100;
            changed.Modify();

            manipulator.Update(plate.Identifier);

            // Update keeps the same vertex objects in the same order and only moves the third one
            // to the new point.
            Assert.Equal(vertices, manipulator.Polygon.Vertices);
            Assert.Equal(new Vector3(1100, 500, 0), manipulator.Polygon.Vertices[2].Location);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void ACtrlDragOfASegmentIsReportedOnlyWhenCopyDraggingIsAllowed(bool allowCtrlDragCopy, bool reported)
        {
            var plate = Insert(new ContourPlate(), Rectangle);
            var manipulator = new PlateManipulator(plate);
            manipulator.Configuration.AllowCtrlDragCopy = allowCtrlDragCopy;
            manager.Attach(manipulator);
            var modifiedDragEnded = false;
            manipulator.OnModifiedDragEnded += (sender, e) => modifiedDragEnded = true;
            Segment(500, 0).Select(true);

            // The Ctrl modifier marks the drag as a copy drag. OnModifiedDragEnded is expected
            // only when AllowCtrlDragCopy is set.
            Segment(500, 0).Drag(new Vector3(0, -100, 0), InputModifiers.Ctrl);

            Assert.Equal(reported, modifiedDragEnded);
        }
    }
}

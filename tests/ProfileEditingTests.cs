/*
 * Drives the profile editors for beams and polybeams, then checks the section strings, end points,
 * contours and solid faces that are written back to the model. Each test builds a part, derives a
 * ProfileInformation from its start face, lets a rectangle or circle profile editor place handles
 * in a HandleInteractor or ManipulatorManager, then drags or types into handles chosen by integer
 * tag. The later tests exercise RectangleManipulator on its own through its OnModify reports, and
 * the RectangleLimiter and CubeLimiter clamps, which stop a corner or face one unit short of the
 * opposite side.
 */
using System.Collections.Generic;
using System.Linq;
using QuavoVan.Common.ProfileEditing;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

namespace QuavoVan.Common.Tests
{
    public class ProfileEditingTests
    {
        /// <summary>
        /// Places a 3000 long beam along global x with the given profile and position, already
        /// inserted in the model.
        /// </summary>
        private static Beam Beam(string profile, Position position = null)
        {
            var beam = new Beam { StartPoint = new Point(0, 0, 0), EndPoint = new Point(3000, 0, 0), Position = position ?? new Position() };
            beam.Profile.ProfileString = profile;
            beam.Insert();
            return beam;
        }

        /// <summary>What a plug-in hands to the library: the section's corners around the centre of the start face.</summary>
        private static ProfileInformation Info(Part part)
        {
            // The start face is the one facing against the part's local x axis, with a dot product
            // below -0.98. The frame's third axis is x cross y, normalised.
            var system = part.GetCoordinateSystem();
            var axisX = system.AxisX.ToUnitVector3();
            var axisY = system.AxisY.ToUnitVector3();
            var startFace = part.GetSolid().GetFaces().First(face => face.Normal.Dot(axisX) < -0.98);
            return new ProfileInformation(part.Profile.ProfileString, new CoordinateSystem3(startFace.Center, axisX, axisY, axisX.Cross(axisY).GetNormalized()));
        }

        private static HandleInteractor EditBeam(Beam beam, ManipulatorManager manager = null, GraphicsContext graphics = null)
        {
            var handles = new HandleInteractor();
            // The same profile information is passed both to construct the editor and to
            // UpdateProfile, which is what places the handles.
            new BeamRectangleProfile(Info(beam), handles, graphics ?? new GraphicsContext(), manager ?? new ManipulatorManager()).UpdateProfile(beam, Info(beam));
            return handles;
        }

        /// <summary>
        /// Finds exactly one Handle with the given int tag. Because &gt; binds tighter than ==, a
        /// face handle always matches, while other handles match when having a non-zero segment
        /// equals the segment flag, so segment picks edge handles and its default picks point
        /// handles. Single throws on zero or several matches.
        /// </summary>
        private static Handle Tagged(IEnumerable<IHandle> handles, int tag, bool segment = false) =>
            handles.OfType<Handle>().Single(h => h.Tag is int t && t == tag && (h.Face != null || h.Segment.Length() > 0 == segment));

        /// <summary>
        /// Reads a fresh copy from the model, so the asserts see what was stored rather than the
        /// local object.
        /// </summary>
        private static Beam ReadBack(Beam beam) => (Beam)new Model().SelectModelObject(beam.Identifier);

        private static void AssertVector(Vector3 expected, Vector3 actual) =>
            Assert.True(expected.Equivalent(actual, new GeometryTolerance(1e-6, 1e-6)), $"expected {expected}, got {actual}");

        private static void AssertPoint(double x, double y, double z, Point point)
        {
            Assert.Equal(x, point.X, 6);
            Assert.Equal(y, point.Y, 6);
            Assert.Equal(z, point.Z, 6);
        }

        [Fact]
        public void BeamRectangleProfileResizesTheSectionAndMovesTheEnds()
        {
            var beam = Beam("300*200");
            var manager = new ManipulatorManager();
            var handles = new HandleInteractor();
            var graphics = new GraphicsContext();
            var profile = new BeamRectangleProfile(Info(beam), handles, graphics, manager);
            profile.UpdateProfile(beam, Info(beam));
            var commits = Model.CommittedCommands.Count;

            // Tag 2 widens the 200 side by 50 on one side only, so the section becomes 300*250 and
            // both end points move 25 in -y. Tag 5 then moves the end by 500 in x.
            Tagged(handles.Handles, 2).Drag(new Vector3(0, -50, 0));
            Tagged(handles.Handles, 5).Drag(new Vector3(500, 0, 0));

            var stored = ReadBack(beam);
            Assert.Equal("300.00*250.00", stored.Profile.ProfileString);
            AssertPoint(0, -25, 0, stored.StartPoint);
            AssertPoint(3500, -25, 0, stored.EndPoint);
            // Each drag commits once, and no preview drawing is left behind.
            Assert.Equal(commits + 2, Model.CommittedCommands.Count);
            Assert.Empty(graphics.Drawn);
            // After refreshing, the four corner handles in the manager span y from -150 to 100 and
            // z from -150 to 150, which is the 250 by 300 section centred 25 below the axis.
            profile.UpdateProfile(stored, Info(stored));
            Assert.Equal(new[] { "(0, -150, -150)", "(0, -150, 150)", "(0, 100, -150)", "(0, 100, 150)" },
                Enumerable.Range(0, 4).Select(tag => Tagged(manager.Handles, tag).Location.ToString()).OrderBy(p => p, System.StringComparer.Ordinal));
        }

        [Fact]
        public void TypedValueIsTheFullSizeFromTheOppositeFace()
        {
            var beam = Beam("300*200");

            // The typed 400 is the full size measured from the opposite face. All 100 of growth
            // goes to the typed side, so the centre line moves 50 in -z.
            Tagged(EditBeam(beam).Handles, 3).TypeValue(400);

            Assert.Equal("400.00*200.00", ReadBack(beam).Profile.ProfileString);
            AssertPoint(0, 0, -50, ReadBack(beam).StartPoint);
        }

        [Fact]
        public void CornerDragOfTheStartFaceChangesBothSizes()
        {
            var beam = Beam("300*200");
            var manager = new ManipulatorManager();
            EditBeam(beam, manager);

            // A corner handle moves two faces at once: 300 grows by 20 and 200 by 30, and the
            // centre shifts by half of each, to (0,-15,10).
            Tagged(manager.Handles, 2).Drag(new Vector3(0, -30, 20));

            var stored = ReadBack(beam);
            Assert.Equal("320.00*230.00", stored.Profile.ProfileString);
            AssertPoint(0, -15, 10, stored.StartPoint);
        }

        [Fact]
        public void ProfileWithPrefixGetsNoHandles()
        {
            // A prefixed plate profile gets no rectangle handles.
            Assert.Empty(EditBeam(Beam("PL20*300")).Handles);
        }

        [Fact]
        public void UpdateThatMapsNoFaceToASideLeavesNoHandles()
        {
            var beam = Beam("200*200");
            var handles = new HandleInteractor();
            var info = Info(beam);
            var profile = new BeamRectangleProfile(info, handles, new GraphicsContext(), new ManipulatorManager());
            profile.UpdateProfile(beam, info);
            // An unrotated square section gets six handles.
            Assert.Equal(6, handles.Handles.Count);

            // A 45 degree offset leaves no face lined up with a section side, so the same editor
            // clears all its handles.
            beam.Position.RotationOffset = 45;
            profile.UpdateProfile(beam, info);

            Assert.Empty(handles.Handles);
        }

        /// <summary>
        /// Every combination of rotation, depth and plane, so the face mapping is checked for each
        /// beam placement.
        /// </summary>
        public static IEnumerable<object[]> Positions() =>
            from Position.RotationEnum rotation in System.Enum.GetValues(typeof(Position.RotationEnum))
            from Position.DepthEnum depth in System.Enum.GetValues(typeof(Position.DepthEnum))
            from Position.PlaneEnum plane in System.Enum.GetValues(typeof(Position.PlaneEnum))
            select new object[] { rotation, depth, plane };

        /// <summary>For every position the dragged side face moves by the drag and the opposite face stays.</summary>
        [Theory]
        [MemberData(nameof(Positions))]
        public void SideFaceDragKeepsTheOppositeFace(Position.RotationEnum rotation, Position.DepthEnum depth, Position.PlaneEnum plane)
        {
            // A fresh beam for each of the four side tags, so one drag cannot affect the next.
            for (var tag = 0; tag < 4; tag++)
            {
                var beam = Beam("300*200", new Position { Rotation = rotation, Depth = depth, Plane = plane });
                var handle = Tagged(EditBeam(beam).Handles, tag);
                var normal = handle.Face.Normal;
                // The face opposite the dragged one, taken before the drag, is the one expected to
                // stay put.
                var opposite = beam.GetSolid().GetFaces().Single(face => face.Normal.Dot(normal) < -0.99);

                handle.Drag(normal * 40);

                var faces = ReadBack(beam).GetSolid().GetFaces();
                var moved = faces.Single(face => face.Normal.Dot(normal) > 0.99);
                var kept = faces.Single(face => face.Normal.Dot(normal) < -0.99);
                // The face now facing along the drag normal must lie in the handle face's plane,
                // and the opposite face must keep its distance.
                Assert.Equal(handle.Face.Plane.Distance, moved.Plane.Distance, 6);
                Assert.Equal(opposite.Plane.Distance, kept.Plane.Distance, 6);
            }
        }

        [Fact]
        public void BeamCircleProfileChangesTheDiameter()
        {
            // A D150 circle gets a single handle. The drag below grows the diameter by the 50
            // moved, to 200, not the radius.
            var beam = Beam("D150", new Position { Depth = Position.DepthEnum.FRONT });
            var handles = new HandleInteractor();
            var graphics = new GraphicsContext();
            new BeamCircleProfile(Info(beam), handles, graphics, new ManipulatorManager()).UpdateProfile(beam, Info(beam));
            var drawn = new List<object>();
            // Graphics are captured while the drag is running, because the preview is no longer
            // drawn once the drag is over.
            handles.Handles.Single().Events.DragOngoing += (sender, args) => drawn.AddRange(graphics.Drawn);

            handles.Handles.Single().Drag(new Vector3(0, -50, 0));

            Assert.Equal("D200.00", ReadBack(beam).Profile.ProfileString);
            // The preview circle has radius 100 and the measurement shows the full diameter of
            // 200.
            Assert.Equal(100, drawn.OfType<DrawnCircle>().Single().Radius, 6);
            Assert.Equal(200, drawn.OfType<DrawnMeasurement>().Single().Value, 6);
        }

        [Fact]
        public void BeamCircleProfileKeepsOneHandleAndDropsAnInterruptedOrEmptyDrag()
        {
            var beam = Beam("CHS168.3X8", new Position { Depth = Position.DepthEnum.FRONT });
            var handles = new HandleInteractor();
            var profile = new BeamCircleProfile(Info(beam), handles, new GraphicsContext(), new ManipulatorManager());
            profile.UpdateProfile(beam, Info(beam));
            beam.EndPoint = new Point(4000, 0, 0);
            // Calling UpdateProfile a second time after changing the end point must still leave
            // one handle.
            profile.UpdateProfile(beam, Info(beam));
            var commits = Model.CommittedCommands.Count;

            // An interrupted drag and a zero-length drag both leave the profile string and the
            // commit count unchanged.
            handles.Handles.Single().Drag(new Vector3(0, -80, 0), interrupted: true);
            handles.Handles.Single().Drag(Vector3.Zero);

            Assert.Equal("CHS168.3X8", beam.Profile.ProfileString);
            Assert.Equal(commits, Model.CommittedCommands.Count);
            handles.Handles.Single().Drag(new Vector3(0, -50, 0));
            // The 50 drag raises 168.3 to 218.30, and the 8 wall thickness is kept and written
            // back with two decimals.
            Assert.Equal("CHS218.30X8.00", ReadBack(beam).Profile.ProfileString);
        }

        private static PolyBeam PolyBeam(int points = 3)
        {
            var polyBeam = new PolyBeam();
            // Takes the first points corners of a 2000 by 1500 rectangle, so two, three or four
            // points give one to three segments.
            foreach (var (x, y) in new[] { (0.0, 0.0), (2000.0, 0.0), (2000.0, 1500.0), (0.0, 1500.0) }.Take(points))
            {
                polyBeam.Contour.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            polyBeam.Profile.ProfileString = "200*100";
            polyBeam.Insert();
            return polyBeam;
        }

        private static List<Vector3> Contour(PolyBeam polyBeam)
        {
            var stored = (PolyBeam)new Model().SelectModelObject(polyBeam.Identifier);
            return stored.Contour.ContourPoints.ToVector3List();
        }

        [Fact]
        public void PolyBeamRectangleProfileOffsetsTheContourAndMovesItsEnds()
        {
            var polyBeam = PolyBeam();
            var manager = new ManipulatorManager();
            // The first segment runs along x, so the start face normal points along +x.
            AssertVector(new Vector3(1, 0, 0), Info(polyBeam).Normal);
            new PolyBeamRectangleProfile(polyBeam, Info(polyBeam), new HandleInteractor(), new GraphicsContext(), manager).UpdateProfile(polyBeam, Info(polyBeam));
            var faceHandles = manager.Handles.OfType<Handle>().Where(h => h.Face != null).ToList();
            // Each of the four side tags gets one handle per segment of the three-point polybeam,
            // while start and end faces (tags 4 and 5) get one each.
            Assert.Equal(new[] { 2, 2, 2, 2, 1, 1 }, Enumerable.Range(0, 6).Select(tag => faceHandles.Count(h => (int)h.Tag == tag)));

            // Dragging the right side 30 outward makes 100 into 130. The contour line is offset
            // half of that, 15, so (2000,0) becomes (2015,-15).
            faceHandles.First(h => (int)h.Tag == (int)SolidFaceType.Right).Drag(new Vector3(0, -30, 0));
            // The end face handle moves the last contour point 500 along the last segment, from y
            // 1500 to 2000.
            faceHandles.Single(h => (int)h.Tag == (int)SolidFaceType.End).Drag(new Vector3(0, 500, 0));

            Assert.Equal("200.00*130.00", polyBeam.Profile.ProfileString);
            var contour = Contour(polyBeam);
            AssertVector(new Vector3(0, -15, 0), contour[0]);
            AssertVector(new Vector3(2015, -15, 0), contour[1]);
            AssertVector(new Vector3(2015, 2000, 0), contour[2]);
        }

        /// <summary>Each side face of the polybeam, bent or straight, moves by the drag while the opposite side stays, tags 0 and 3 included.</summary>
        [Theory]
        [InlineData(SolidFaceType.Left, 3)]
        [InlineData(SolidFaceType.Top, 3)]
        [InlineData(SolidFaceType.Bottom, 3)]
        [InlineData(SolidFaceType.Left, 2)]
        [InlineData(SolidFaceType.Top, 2)]
        [InlineData(SolidFaceType.Bottom, 2)]
        public void PolyBeamSideFaceDragKeepsTheOppositeFace(SolidFaceType type, int points)
        {
            var polyBeam = PolyBeam(points);
            var manager = new ManipulatorManager();
            new PolyBeamRectangleProfile(polyBeam, Info(polyBeam), new HandleInteractor(), new GraphicsContext(), manager).UpdateProfile(polyBeam, Info(polyBeam));
            var handle = manager.Handles.OfType<Handle>().First(h => h.Face != null && (int)h.Tag == (int)type);
            var normal = handle.Face.Normal;
            var center = handle.Face.Center;
            // With several segments a side has several faces of the same facing, so the face
            // nearest the dragged one's centre is taken on each side.
            Face3 Nearest(IEnumerable<Face3> faces, double sign) =>
                faces.Where(face => face.Normal.Dot(normal) * sign > 0.99).OrderBy(face => (face.Center - center).Length).First();
            var opposite = Nearest(polyBeam.GetSolid().GetFaces(), -1);

            handle.Drag(normal * 40);

            var faces = ((PolyBeam)new Model().SelectModelObject(polyBeam.Identifier)).GetSolid().GetFaces();
            Assert.Equal(handle.Face.Plane.Distance, Nearest(faces, 1).Plane.Distance, 6);
            Assert.Equal(opposite.Plane.Distance, Nearest(faces, -1).Plane.Distance, 6);
        }

        [Fact]
        public void InterruptedPolyBeamSideDragPutsTheOtherHandlesOfTheSideBack()
        {
            var polyBeam = PolyBeam(4);
            var manager = new ManipulatorManager();
            new PolyBeamRectangleProfile(polyBeam, Info(polyBeam), new HandleInteractor(), new GraphicsContext(), manager).UpdateProfile(polyBeam, Info(polyBeam));
            IEnumerable<Handle> Left() => manager.Handles.OfType<Handle>().Where(h => h.Face != null && (int)h.Tag == (int)SolidFaceType.Left);
            // The four-point polybeam has three left-side handles. Their locations are saved
            // before an interrupted drag on one of them.
            var locations = Left().Select(h => h.Location).ToList();

            Left().First().Drag(Left().First().Face.Normal * 30, interrupted: true);

            // The interrupted drag must put every handle of that side back where it was.
            Assert.Equal(locations, Left().Select(h => h.Location));
        }

        private static (RectangleManipulator Manipulator, ManipulatorManager Manager, List<ModifiedEventArgs> Modified) Rectangle()
        {
            var vertices = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0, 300, 0), new Vector3(400, 300, 0), new Vector3(400, 0, 0) };
            // The rectangle manipulator works on a bare vertex list with no model part. Vertex 0
            // is (0,0), vertex 1 is (0,300), vertex 2 is (400,300) and vertex 3 is (400,0).
            var manipulator = new RectangleManipulator(null, vertices, UnitVector3.UnitZ, 4);
            var modified = new List<ModifiedEventArgs>();
            manipulator.OnModify += (sender, args) => modified.Add(args);
            var manager = new ManipulatorManager();
            manager.Attach(manipulator);
            return (manipulator, manager, modified);
        }

        /// <summary>
        /// Each change is expected to report exactly one moving vertex and one change for each of
        /// the two dimensions.
        /// </summary>
        private static void AssertModified(ModifiedEventArgs args, int vertex, double change01, double change03)
        {
            Assert.Equal(new[] { vertex }, args.MovingVertices);
            Assert.Equal(change01, args.Dimension01Changes.Single(), 6);
            Assert.Equal(change03, args.Dimension03Changes.Single(), 6);
        }

        [Theory]
        [InlineData(0, -30, -20, 20, 30)]
        [InlineData(3, 30, -20, 20, 30)]
        public void CornerDragReportsBothDimensionChanges(int corner, double x, double y, double change01, double change03)
        {
            var (_, manager, modified) = Rectangle();

            // The z component of 5 is ignored. For corner 0, moving (-30,-20) lengthens the 300
            // edge from 0 to 1 by 20 and the 400 edge from 0 to 3 by 30.
            Tagged(manager.Handles, corner).Drag(new Vector3(x, y, 5));

            AssertModified(modified.Single(), corner, change01, change03);
        }

        [Fact]
        public void EdgeDragStopsOneUnitBeforeTheOppositeEdge()
        {
            var (manipulator, manager, modified) = Rectangle();

            // The top edge, dragged 1000 down, stops at y 1 instead of crossing y 0, so the
            // reported change is 1-300 = -299.
            Tagged(manager.Handles, 1, segment: true).Drag(new Vector3(0, -1000, 0));

            AssertModified(modified.Single(), 1, -299, 0);
            AssertVector(new Vector3(400, 1, 0), manipulator.Vertices[2]);
        }

        [Fact]
        public void TypedDimensionReportsTheChangeOfItsEdge()
        {
            var (_, manager, modified) = Rectangle();
            Tagged(manager.Handles, 3, segment: true).Highlight(true);

            // The 400 dimension becomes 500, which is reported as a change of 100 with vertex 2
            // moving.
            manager.Dimensions.Single().TypeMeasure(500);

            AssertModified(modified.Single(), 2, 0, 100);
            // The dimension already stands at 500, so typing 600 on edge 0 reports another 100,
            // this time moving vertex 0.
            Tagged(manager.Handles, 0, segment: true).TypeValue(600);
            AssertModified(modified.Last(), 0, 0, 100);
        }

        [Fact]
        public void HandlesAndTypedEdgesFollowTheVerticesAfterEachChange()
        {
            var (manipulator, manager, modified) = Rectangle();
            void AssertHandlesOnVertices() => Assert.All(Enumerable.Range(0, 4), corner => AssertVector(manipulator.Vertices[corner], Tagged(manager.Handles, corner).Location));

            // After an interrupted corner drag, every corner handle must still coincide with its
            // vertex.
            Tagged(manager.Handles, 0).Drag(new Vector3(-50, -50, 0), interrupted: true);
            AssertHandlesOnVertices();
            Tagged(manager.Handles, 2).Drag(new Vector3(30, 0, 0));
            // The corner 2 drag widened 400 to 430, so typing 500 reports 70. This shows the typed
            // edge read the new vertices.
            Tagged(manager.Handles, 0, segment: true).TypeValue(500);

            AssertModified(modified.Last(), 0, 0, 70);
            AssertHandlesOnVertices();
        }

        [Theory]
        [InlineData(50, 50, true, 50, 50)]
        [InlineData(-10, 50, false, 1, 50)]
        public void RectangleLimiterKeepsTheCornerOneUnitFromTheOppositeSides(double x, double y, bool inBounds, double limitedX, double limitedY)
        {
            // Corner 0 at (100,100) of a 100 square. The opposite sides lie at x 0 and y 0.
            var vertices = new List<Vector3> { new Vector3(100, 100, 0), new Vector3(100, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 100, 0) };

            // (50,50) stays inside and is returned as is. For (-10,50), x is clamped to 1, one
            // unit before the opposite side, and false is returned.
            var result = new RectangleLimiter(vertices, 0).IsInBounds(vertices[0], vertices[0], new Vector3(x, y, 0), out var limited);

            Assert.Equal(inBounds, result);
            AssertVector(new Vector3(limitedX, limitedY, 0), limited);
        }

        [Fact]
        public void CubeLimiterKeepsTheFaceOneUnitFromTheOppositeFace()
        {
            // The face faces +z and the opposite face lies at z -200. A move to -250 is refused
            // and clamped to -199.
            var limiter = new CubeLimiter(UnitVector3.UnitZ, new Vector3(0, 0, -200));

            var result = limiter.IsInBounds(Vector3.Zero, Vector3.Zero, new Vector3(0, 0, -250), out var limited);

            Assert.False(result);
            AssertVector(new Vector3(0, 0, -199), limited);
        }
    }
}

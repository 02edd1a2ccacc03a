/*
 * Exercises FaceDraggingManipulator through a subclass that records every reported face change,
 * attached to a ManipulatorManager. The base class takes the faces from GetFaces and drops those
 * that fail Validate or whose outline crosses itself. It places one handle at the centre of each
 * kept face and tags it with that face's index among the kept faces. Dragging a handle or typing a
 * distance on it reaches OnFaceChanged as a move along the face normal. Handle visibility follows
 * selection, highlighting and dragging. Each plate is a 20 thick, 1000 by 500 contour plate
 * inserted into the model.
 */
using System.Collections.Generic;
using System.Linq;
using QuavoVan.Common.FaceManipulation;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

// The stand-in model is one store for the whole test run, so tests that use it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuavoVan.Common.Tests
{
    public class FaceDraggingManipulatorTests
    {
        /// <summary>A plug-in's face manipulator that records what it is told.</summary>
        private sealed class RecordingManipulator : FaceDraggingManipulator<ContourPlate>
        {
            /// <summary>
            /// Face source and filter that a test can swap in; when left null they fall back to the
            /// target's solid faces and to accepting every face.
            /// </summary>
            private readonly System.Func<ICollection<Face3>> faces;
            private readonly System.Func<Face3, bool> validate;

            public RecordingManipulator(ContourPlate plate, System.Func<ICollection<Face3>> faces = null, System.Func<Face3, bool> validate = null)
                : base(plate)
            {
                // The lambda reads Target when GetFaces is called, not when the manipulator is
                // constructed.
                this.faces = faces ?? (() => Target.GetSolid().GetFaces());
                this.validate = validate ?? (face => true);
            }

            /// <summary>
            /// One entry per OnFaceChanged call: the handle's tag and the reported translation.
            /// </summary>
            public List<(int Tag, Vector3 Translation)> Changes { get; } = new List<(int, Vector3)>();

            /// <summary>
            /// Exposes the base class's kept faces so tests can compare them with the handles.
            /// </summary>
            public IList<Face3> KeptFaces => Faces;

            protected override ICollection<Face3> GetFaces() => faces();

            protected override bool Validate(Face3 face) => validate(face);

            protected override void OnFaceChanged(IHandle sender, HandleLocationChangedEventArgs args) => Changes.Add(((int)sender.Tag, args.Translation));

            /// <summary>
            /// Only requests a view update after the target changes.
            /// </summary>
            protected override void OnTargetObjectUpdated(ContourPlate oldInstance) => InvokeUpdateView();
        }

        private static ContourPlate Plate()
        {
            var plate = new ContourPlate();
            foreach (var (x, y) in new[] { (0.0, 0.0), (1000.0, 0.0), (1000.0, 500.0), (0.0, 500.0) })
            {
                plate.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            plate.Profile.ProfileString = "PL20";
            plate.Insert();
            return plate;
        }

        private static (RecordingManipulator Manipulator, ManipulatorManager Manager) Attach(RecordingManipulator manipulator)
        {
            var manager = new ManipulatorManager();
            manager.Attach(manipulator);
            return (manipulator, manager);
        }

        /// <summary>
        /// Finds a handle by tag, which is the face's index among the kept faces; Single fails if
        /// the tag is missing or repeated.
        /// </summary>
        private static Handle HandleOf(ManipulatorManager manager, int tag) => manager.Handles.Cast<Handle>().Single(h => (int)h.Tag == tag);

        [Fact]
        public void DraggingAFaceReportsItAndTheMoveAlongItsNormal()
        {
            var (manipulator, manager) = Attach(new RecordingManipulator(Plate()));

            // The handle locations are the face centres in the solid's order: top, bottom, then
            // the sides along the contour, starting with the edge on y 0. All handles start
            // hidden.
            Assert.Equal(new[] { new Vector3(500, 250, 10), new Vector3(500, 250, -10), new Vector3(500, 0, 0), new Vector3(1000, 250, 0), new Vector3(500, 500, 0), new Vector3(0, 250, 0) },
                manager.Handles.Select(h => h.Location));
            Assert.All(manager.Handles, h => Assert.False(h.Visible));

            // Handle 3 belongs to the face at x 1000 with normal +X; of the drag (40, 30, 20),
            // only the part along that normal, 40, is reported.
            HandleOf(manager, 3).Drag(new Vector3(40, 30, 20));

            var change = Assert.Single(manipulator.Changes);
            Assert.Equal(3, change.Tag);
            Assert.True(change.Translation.Equivalent(new Vector3(40, 0, 0)));
        }

        [Fact]
        public void TypedDistanceIsReportedAlongTheNormalAndACancelledDragIsNot()
        {
            var (manipulator, manager) = Attach(new RecordingManipulator(Plate()));

            // Handle 1 is the bottom face, whose normal is -Z. The interrupted drag reports
            // nothing, and the typed 15 is reported as 15 along that normal, (0, 0, -15).
            HandleOf(manager, 1).Drag(new Vector3(0, 0, -5), interrupted: true);
            HandleOf(manager, 1).TypeValue(15);

            var change = Assert.Single(manipulator.Changes);
            Assert.Equal(1, change.Tag);
            Assert.True(change.Translation.Equivalent(new Vector3(0, 0, -15)));
        }

        /// <summary>
        /// Highlighting shows a handle whatever its selection; removing the highlight hides it
        /// again unless it is selected.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void AHandleStaysVisibleAfterHighlightOnlyWhenSelected(bool selected, bool visibleAfter)
        {
            var (_, manager) = Attach(new RecordingManipulator(Plate()));
            var handle = HandleOf(manager, 0);
            handle.Select(selected);

            handle.Highlight(true);
            Assert.True(handle.Visible);
            handle.Highlight(false);

            Assert.Equal(visibleAfter, handle.Visible);
        }

        [Fact]
        public void UnselectingHidesAndDraggingShowsAHandle()
        {
            var (_, manager) = Attach(new RecordingManipulator(Plate()));
            var handle = HandleOf(manager, 2);

            handle.Select(true);
            handle.Select(false);
            Assert.False(handle.Visible);

            // Even an interrupted drag with no move makes the handle visible.
            handle.Drag(Vector3.Zero, interrupted: true);
            Assert.True(handle.Visible);
        }

        [Fact]
        public void RejectedAndSelfIntersectingFacesGetNoHandleAndTagsFollowTheKeptFaces()
        {
            // Of the four candidates, square is kept and bowTie is dropped because its points
            // cross each other. rejected fails the Validate filter and last is kept. The tags then
            // run 0 and 1 over the kept faces, so last gets tag 1 rather than its index 3 in the
            // candidate list.
            var square = new Face3(new List<Vector3> { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 10, 0), new Vector3(0, 10, 0) });
            var bowTie = new Face3(new List<Vector3> { new Vector3(0, 0, 5), new Vector3(10, 10, 5), new Vector3(10, 0, 5), new Vector3(0, 10, 5) });
            var rejected = new Face3(new List<Vector3> { new Vector3(0, 0, 9), new Vector3(10, 0, 9), new Vector3(10, 10, 9) });
            var last = new Face3(new List<Vector3> { new Vector3(0, 0, 20), new Vector3(10, 0, 20), new Vector3(0, 10, 20) });
            var (manipulator, manager) = Attach(new RecordingManipulator(Plate(), () => new[] { square, bowTie, rejected, last }, face => face != rejected));

            Assert.Equal(new[] { square, last }, manipulator.KeptFaces);
            Assert.Equal(new object[] { 0, 1 }, manager.Handles.Select(h => h.Tag));
            Assert.True(HandleOf(manager, 1).Location.Equivalent(last.Center));
        }

        [Fact]
        public void AnEmptyFaceSetKeepsTheHandlesAndFaces()
        {
            var plate = Plate();
            // The lambda captures the variable faces, not the list, so reassigning the variable
            // below changes what GetFaces returns on the next update.
            var faces = plate.GetSolid().GetFaces();
            var (manipulator, manager) = Attach(new RecordingManipulator(plate, () => faces));

            faces = new List<Face3>();
            // An update that yields no faces leaves the six handles and faces from the attach in
            // place instead of clearing them.
            manipulator.Update(plate.Identifier);

            Assert.Equal(6, manager.Handles.Count());
            Assert.Equal(6, manipulator.KeptFaces.Count);
        }
    }
}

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

namespace QuavoVan.Common.Example
{
    /// <summary>
    /// Edits the sections and ends of a beam, a round beam and a polybeam through their handles, and a rectangle
    /// manipulator on its own. After each change the host tells the plug-in, which hands the part and its new
    /// profile information to the library again.
    /// </summary>
    internal static class ProfileEditingExample
    {
        public static void Run()
        {
            RectangularBeam();
            RoundBeams();
            RectangularPolyBeam();
            RectangleManipulatorAlone();
        }

        private static void RectangularBeam()
        {
            System.Console.WriteLine("== Profile editing 1: a beam's rectangular section and length (BeamRectangleProfile, RectangleManipulator)");
            var beam = new Beam { StartPoint = new Point(0, 0, 0), EndPoint = new Point(3000, 0, 0) };
            beam.Profile.ProfileString = "300*200";
            beam.Insert();
            Print(beam);

            var handleInteractor = new HandleInteractor();
            var manipulatorManager = new ManipulatorManager();
            var profile = new BeamRectangleProfile(ProfileInfo(beam), handleInteractor, new GraphicsContext(), manipulatorManager);
            profile.UpdateProfile(beam, ProfileInfo(beam));
            System.Console.WriteLine($"face handles (tag: normal): {string.Join(", ", handleInteractor.Handles.Select(h => $"{h.Tag}: {h.Face.Normal}"))}");
            System.Console.WriteLine($"start-face manipulator: {manipulatorManager.Handles.Count()} handles");

            FaceHandle(handleInteractor, 2).Drag(new Vector3(0, -50, 0));
            System.Console.WriteLine("drag face 2 (width side) outwards by 50:");
            Refresh(profile, beam);

            FaceHandle(handleInteractor, 1).TypeValue(400);
            System.Console.WriteLine("type 400 into face 1 (height side):");
            Refresh(profile, beam);

            FaceHandle(handleInteractor, 5).Drag(new Vector3(500, 0, 0));
            System.Console.WriteLine("drag face 5 (end) by 500:");
            Refresh(profile, beam);

            var corner = Corner(manipulatorManager, 2);
            corner.Drag(new Vector3(0, -30, 20));
            System.Console.WriteLine("drag corner 2 of the start face by 20 up and 30 outwards:");
            Refresh(profile, beam);

            var plate = new Beam { StartPoint = new Point(0, 1000, 0), EndPoint = new Point(3000, 1000, 0) };
            plate.Profile.ProfileString = "PL20*300";
            plate.Insert();
            var plateHandles = new HandleInteractor();
            new BeamRectangleProfile(ProfileInfo(plate), plateHandles, new GraphicsContext(), new ManipulatorManager()).UpdateProfile(plate, ProfileInfo(plate));
            System.Console.WriteLine($"PL20*300 (a profile with a prefix): {plateHandles.Handles.Count} face handles");
        }

        private static void RoundBeams()
        {
            System.Console.WriteLine("== Profile editing 2: a beam's round section (BeamCircleProfile)");
            foreach (var name in new[] { "D150", "ROD40", "CHS150X5" })
            {
                var beam = new Beam { StartPoint = new Point(0, 2000, 0), EndPoint = new Point(3000, 2000, 0) };
                beam.Profile.ProfileString = name;
                beam.Position.Depth = Position.DepthEnum.FRONT;
                beam.Insert();

                var handleInteractor = new HandleInteractor();
                var graphicsContext = new GraphicsContext();
                var profile = new BeamCircleProfile(ProfileInfo(beam), handleInteractor, graphicsContext, new ManipulatorManager());
                profile.UpdateProfile(beam, ProfileInfo(beam));
                var radial = handleInteractor.Handles.Single();
                System.Console.WriteLine($"{name}: radial handle at {radial.Location}");

                // The host shows what the library draws while the handle moves.
                radial.Events.DragOngoing += (sender, args) =>
                    System.Console.WriteLine("  while dragging: " + string.Join("; ", graphicsContext.Drawn));
                radial.Drag(new Vector3(0, -50, 0));
                System.Console.WriteLine($"  dragged outwards by 50: profile {ReadBack(beam).Profile.ProfileString}, last command {LastCommand()}");
            }
        }

        private static void RectangularPolyBeam()
        {
            System.Console.WriteLine("== Profile editing 3: a polybeam's rectangular section and ends (PolyBeamRectangleProfile, SolidFaceClassifier)");
            var polyBeam = new PolyBeam();
            foreach (var (x, y) in new[] { (0.0, 0.0), (2000.0, 0.0), (2000.0, 1500.0) })
            {
                polyBeam.Contour.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            polyBeam.Profile.ProfileString = "200*100";
            polyBeam.Insert();
            Print(polyBeam);

            var manipulatorManager = new ManipulatorManager();
            var profile = new PolyBeamRectangleProfile(polyBeam, ProfileInfo(polyBeam), new HandleInteractor(), new GraphicsContext(), manipulatorManager);
            profile.UpdateProfile(polyBeam, ProfileInfo(polyBeam));
            var faceHandles = manipulatorManager.Handles.OfType<Handle>().Where(h => h.Face != null).ToList();
            System.Console.WriteLine("classified faces: " + string.Join(", ", faceHandles.GroupBy(h => (SolidFaceType)h.Tag)
                .Select(g => $"{g.Key} {string.Join("/", g.Select(h => h.Face.Normal))}")));

            FaceHandle(manipulatorManager, SolidFaceType.Top).Drag(new Vector3(0, 0, 40));
            System.Console.WriteLine("drag the top face up by 40:");
            Refresh(profile, polyBeam);

            FaceHandle(manipulatorManager, SolidFaceType.Right).Drag(new Vector3(0, -30, 0));
            System.Console.WriteLine("drag the right face of the first segment outwards by 30:");
            Refresh(profile, polyBeam);

            FaceHandle(manipulatorManager, SolidFaceType.End).Drag(new Vector3(0, 500, 0));
            System.Console.WriteLine("drag the end face by 500:");
            Refresh(profile, polyBeam);

            FaceHandle(manipulatorManager, SolidFaceType.Start).Drag(new Vector3(-250, 0, 0));
            System.Console.WriteLine("drag the start face by 250:");
            Refresh(profile, polyBeam);
        }

        private static void RectangleManipulatorAlone()
        {
            System.Console.WriteLine("== Profile editing 4: the rectangle manipulator on its own (RectangleManipulator, RectangleLimiter, CubeLimiter)");
            var vertices = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0, 300, 0), new Vector3(400, 300, 0), new Vector3(400, 0, 0) };
            var manipulator = new RectangleManipulator(null, vertices, UnitVector3.UnitZ, 4);
            manipulator.OnModify += (sender, args) => System.Console.WriteLine(
                $"  OnModify: tag {args.Tag}, vertices {string.Join(" ", args.MovingVertices)}, " +
                $"dimension 01 changes {string.Join(" ", args.Dimension01Changes)}, dimension 03 changes {string.Join(" ", args.Dimension03Changes)}");
            var manager = new ManipulatorManager();
            manager.Attach(manipulator);
            PrintRectangle(manager);

            System.Console.WriteLine("drag corner 2 by (30, 20, 5):");
            Corner(manager, 2).Drag(new Vector3(30, 20, 5));
            PrintRectangle(manager);

            System.Console.WriteLine("drag edge 1 by (0, -1000, 0), past the opposite edge:");
            Edge(manager, 1).Drag(new Vector3(0, -1000, 0));
            PrintRectangle(manager);

            System.Console.WriteLine("highlight edge 0 and type 250 into its dimension:");
            Edge(manager, 0).Highlight(true);
            manager.Dimensions.Single().TypeMeasure(250);
            PrintRectangle(manager);

            System.Console.WriteLine("set Vertices to a 100 x 50 rectangle at (1000, 0, 0):");
            manipulator.Vertices = new List<Vector3> { new Vector3(1000, 0, 0), new Vector3(1000, 50, 0), new Vector3(1100, 50, 0), new Vector3(1100, 0, 0) };
            PrintRectangle(manager);

            var beam = new Beam { StartPoint = new Point(0, 3000, 0), EndPoint = new Point(3000, 3000, 0) };
            beam.Profile.ProfileString = "300*200";
            var faces = new Face3[6];
            var handleInteractor = new HandleInteractor();
            foreach (var face in beam.GetSolid().GetFaces())
            {
                faces[RectangleProfileHelper.GetFaceTag(face, UnitVector3.UnitX, ProfileInfo(beam).OriginalGlobalCorners)] = face;
            }
            var topHandle = handleInteractor.CreateFaceHandle(faces[1], HandleLocationType.Relative, HandleTargetType.General, new Line3(faces[1].Points[0], faces[1].Normal));
            topHandle.Tag = 1;
            RectangleProfileHelper.ConfigureFaceHandleForNumericInput(topHandle, faces);
            var start = topHandle.Location;
            ((Handle)topHandle).Drag(new Vector3(0, 0, -1000));
            System.Console.WriteLine($"CubeLimiter: the top face of a 300 high beam dragged down by 1000 stops {(start - topHandle.Location).Length:0.###} lower");
        }

        /// <summary>What the plug-in hands to the library: the section's corners around the centre of the part's start face.</summary>
        private static ProfileInformation ProfileInfo(Part part)
        {
            var system = part.GetCoordinateSystem();
            var axisX = system.AxisX.ToUnitVector3();
            var axisY = system.AxisY.ToUnitVector3();
            var startFace = part.GetSolid().GetFaces().First(face => face.Normal.Dot(axisX) < -0.98);
            return new ProfileInformation(part.Profile.ProfileString,
                new CoordinateSystem3(startFace.Center, axisX, axisY, axisX.Cross(axisY).GetNormalized()));
        }

        /// <summary>The host reads the changed part back and tells the plug-in, which updates the library's handles.</summary>
        private static void Refresh(ShapeProfile profile, Part part)
        {
            part.Select();
            Print(part);
            profile.UpdateProfile(part, ProfileInfo(part));
        }

        private static Part ReadBack(Part part) => (Part)new Model().SelectModelObject(part.Identifier);

        private static string LastCommand() => Model.CommittedCommands.Count == 0 ? "none" : Model.CommittedCommands[Model.CommittedCommands.Count - 1];

        private static Handle FaceHandle(HandleInteractor handleInteractor, int tag) => handleInteractor.Handles.Single(h => h.Tag is int t && t == tag);

        private static Handle FaceHandle(ManipulatorManager manager, SolidFaceType type) =>
            manager.Handles.OfType<Handle>().First(h => h.Face != null && h.Tag is int t && t == (int)type);

        private static Handle Corner(ManipulatorManager manager, int tag) =>
            manager.Handles.OfType<Handle>().Single(h => h.Tag is int t && t == tag && h.Segment.Length() == 0 && h.Face == null);

        private static Handle Edge(ManipulatorManager manager, int tag) =>
            manager.Handles.OfType<Handle>().Single(h => h.Tag is int t && t == tag && h.Segment.Length() > 0);

        private static void PrintRectangle(ManipulatorManager manager) =>
            System.Console.WriteLine("  corners " + string.Join(" ", Enumerable.Range(0, 4).Select(i => Corner(manager, i).Location)));

        private static void Print(Part part)
        {
            var model = ReadBack(part);
            var where = model is Beam beam ? $"start {beam.StartPoint}, end {beam.EndPoint}" :
                "contour " + string.Join(" ", ((PolyBeam)model).Contour.ContourPoints.Cast<Point>());
            System.Console.WriteLine($"  in the model: profile {model.Profile.ProfileString}, {where}; commits {Model.CommittedCommands.Count}, last {LastCommand()}");
        }
    }
}

using System.Collections;
using System.Linq;
using QuavoVan.Common.PlateModification;
using QuavoVan.Common.PolygonManipulation;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.Example
{
    /// <summary>
    /// Does the host's part: builds one contour plate through the stand-ins, attaches the plug-in's outline
    /// manipulator, plays the user (selects a vertex and drags it), then drags the plate's top face through
    /// ContourPlateModifier, and prints the plate as read back from the model after each step.
    /// </summary>
    internal static class Program
    {
        /// <summary>The plug-in's plate outline editor: the vertices are the plate's contour points.</summary>
        private sealed class PlateOutlineManipulator : ClosedPolygonalObjectManipulator<ContourPlate, ContourPoint>
        {
            public PlateOutlineManipulator(ContourPlate plate)
                : base(plate)
            {
            }

            protected override ArrayList Vertices => Target.Contour.ContourPoints;
        }

        private static void Main()
        {
            var plate = new ContourPlate();
            foreach (var (x, y) in new[] { (0.0, 0.0), (1000.0, 0.0), (1000.0, 500.0), (0.0, 500.0) })
            {
                plate.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            plate.Profile.ProfileString = "PL20";
            plate.Position.Depth = Position.DepthEnum.MIDDLE;
            plate.Insert();
            Print("inserted", plate);

            // The host attaches the plug-in's manipulator; the user selects the vertex (1000, 500) and drags it by (200, 100, 0).
            var manager = new ManipulatorManager();
            manager.Attach(new PlateOutlineManipulator(plate));
            var vertex = manager.Handles.OfType<Handle>()
                .Single(handle => handle.Tag is LoopVertex && handle.Location.Equivalent(new Vector3(1000, 500, 0)));
            vertex.Select(true);
            vertex.Drag(new Vector3(200, 100, 0));
            Print("vertex (1000, 500) dragged by (200, 100, 0)", plate);

            // The user drags the plate's top face up by 10.
            var stored = Select(plate);
            var faces = stored.GetSolid().GetFaces().ToList();
            var top = faces.First(face => face.Normal.Z > 0.5);
            var modifier = new ContourPlateModifier(stored, faces);
            if (modifier.TranslateFace(top, new Vector3(0, 0, 10), stored.Position.Depth))
            {
                stored.Modify();
                new Model().CommitChanges("Modify contour plate");
            }
            Print("top face dragged by (0, 0, 10)", plate);
        }

        private static ContourPlate Select(ContourPlate plate)
        {
            var stored = new ContourPlate { Identifier = plate.Identifier };
            stored.Select();
            return stored;
        }

        /// <summary>Reads the plate back from the model and prints its profile and contour.</summary>
        private static void Print(string step, ContourPlate plate)
        {
            var stored = Select(plate);
            var points = string.Join(" ", stored.Contour.ContourPoints.Cast<ContourPoint>().Select(point => point.ToString()));
            System.Console.WriteLine($"{step}:\n  profile {stored.Profile.ProfileString}, contour {points}");
        }
    }
}

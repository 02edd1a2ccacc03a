using System.Collections.Generic;
using System.Linq;
using QuavoVan.Common.PlateModification;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.Example
{
    /// <summary>Edits a rectangular PL20 plate by its faces: one top-face drag, one side-face drag.</summary>
    internal static class PlateModificationExample
    {
        public static void Run()
        {
            System.Console.WriteLine("== Contour plate modification");
            var plate = new ContourPlate();
            foreach (var (x, y) in new[] { (0.0, 0.0), (1000.0, 0.0), (1000.0, 500.0), (0.0, 500.0) })
            {
                plate.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            plate.Profile.ProfileString = "PL20";
            plate.Position.Depth = Position.DepthEnum.MIDDLE;
            plate.Insert();
            Print(plate);

            var faces = PlateFaces(plate);
            var top = faces.First(face => face.Normal.Z > 0.5);
            Drag(plate, faces, top, new Vector3(0, 0, 10));

            faces = PlateFaces(plate);
            var side = faces.First(face => face.Normal.X > 0.5);
            Drag(plate, faces, side, new Vector3(100, 0, 0));

            var selected = new ContourPlate { Identifier = plate.Identifier };
            selected.Select();
            System.Console.WriteLine("read back from the model:");
            Print(selected);
        }

        private static void Drag(ContourPlate plate, List<Face3> faces, Face3 face, Vector3 translation)
        {
            var modifier = new ContourPlateModifier(plate, faces);
            var modified = modifier.TranslateFace(face, translation, plate.Position.Depth);
            System.Console.WriteLine($"drag face with normal {face.Normal} by {translation}: modified {modified}");
            if (modified)
            {
                plate.Modify();
                new Model().CommitChanges("Modify contour plate");
            }
            Print(plate);
        }

        private static void Print(ContourPlate plate)
        {
            var points = string.Join(" ", plate.Contour.ContourPoints.Cast<ContourPoint>().Select(p => p.ToString()));
            System.Console.WriteLine($"  profile {plate.Profile.ProfileString}, contour {points}");
        }

        /// <summary>The faces of the plate's solid in the model.</summary>
        internal static List<Face3> PlateFaces(ContourPlate plate) => plate.GetSolid().GetFaces().ToList();
    }
}

using QuavoVan.Common.ProfileEditing;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.Example
{
    /// <summary>Parses a few profile names and rebuilds them with new sizes.</summary>
    internal static class ProfileNameExample
    {
        public static void Run()
        {
            System.Console.WriteLine("== Profile names");
            var beamSystem = new CoordinateSystem3(new Vector3(0, 0, 1000), UnitVector3.UnitX, UnitVector3.UnitY, UnitVector3.UnitZ);
            foreach (var name in new[] { "300*200", "300X200", "PL20*300", "D150", "ROD40", "CHS150X5", "HEA" })
            {
                var info = new ProfileInformation(name, beamSystem);
                System.Console.WriteLine(
                    $"{name}: valid {info.IsValid}, prefix '{info.Prefix}', height {info.OriginalHeight}, width {info.OriginalWidth}, " +
                    $"thickness {info.OriginalThickness}, round {info.IsCircular}, corner 2 {info.OriginalGlobalCorners[2]}");
            }

            var rectangle = new ProfileInformation("300*200", beamSystem);
            System.Console.WriteLine("300*200 dragged by handle 2, 50 along Z: " + rectangle.GetNewProfile(
                Vector3.Zero, new Vector3(0, 0, 50), 2, UnitVector3.UnitY, UnitVector3.UnitZ, out var heightChange, out var widthChange) +
                $" (height change {heightChange}, width change {widthChange})");
            System.Console.WriteLine("300*200 grown by 10 and 20: " + rectangle.GetNewProfile(10, 20));
            System.Console.WriteLine("CHS150X5 at diameter 200: " + new ProfileInformation("CHS150X5", beamSystem).GetNewProfile(200));
        }
    }
}

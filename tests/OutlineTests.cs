using System.Collections;
using System.Linq;
using QuavoVan.Common.PolygonManipulation;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.Tests
{
    /// <summary>What the outline tests share: a plug-in's plate manipulator, outlines in the model and the handles the user reaches.</summary>
    public abstract class OutlineTests
    {
        protected sealed class PlateManipulator : ClosedPolygonalObjectManipulator<ContourPlate, ContourPoint>
        {
            public PlateManipulator(ContourPlate plate, bool complexHandle = false) : base(plate)
            {
                Polygon.CreateComplexSegmentHandle = complexHandle;
            }

            protected override ArrayList Vertices => Target.Contour.ContourPoints;
        }

        protected static readonly (double, double)[] Rectangle = { (0, 0), (1000, 0), (1000, 500), (0, 500) };

        protected readonly ManipulatorManager manager = new ManipulatorManager();

        protected static T Insert<T>(T part, params (double X, double Y)[] points) where T : Part
        {
            var contour = part is ContourPlate plate ? plate.Contour : ((PolyBeam)(object)part).Contour;
            foreach (var (x, y) in points)
            {
                contour.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            part.Insert();
            return part;
        }

        protected static string Stored(ModelObject modelObject)
        {
            var stored = new Model().SelectModelObject(modelObject.Identifier);
            var contour = stored is ContourPlate plate ? plate.Contour : ((PolyBeam)stored).Contour;
            return string.Join(" ", contour.ContourPoints.Cast<Point>());
        }

        protected Handle[] Handles() => manager.Handles.OfType<Handle>().Where(h => h.Tag is LoopNode).Distinct().ToArray();

        protected Handle Vertex(double x, double y) =>
            Handles().Single(h => h.Tag is LoopVertex && h.Location.Equivalent(new Vector3(x, y, 0)));

        protected Handle Segment(double x, double y) =>
            Handles().Single(h => h.Tag is LoopSegment && h.Type.Location == HandleLocationType.Segment && h.Location.Equivalent(new Vector3(x, y, 0)));
    }
}

/*
 * Holds dimension display settings for loop nodes. VisibleAxes starts as Distance; the other two
 * properties keep their type defaults.
 */
using Tekla.BIM.DirectManipulation.Services.Manipulators;

namespace QuavoVan.Common.PolygonManipulation
{
    public sealed class NodeDimensionsConfiguration
    {
        public NodeDimensionsConfiguration()
        {
            VisibleAxes = DimensionOrientationTypes.Distance;
        }

        public bool AlwaysVisible { get; set; }

        public DimensionOrientationTypes VisibleAxes { get; set; }

        public DimensionInputDirection InputDirection { get; set; }
    }
}

// Stand-in for the host program's direct-manipulation services (circles and measurements drawn into graphics contexts), written from the calls in src/.
using System.Drawing;
using Tekla.BIM.DirectManipulation.Primitives;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Primitives
{
    public enum MeasurementEndPointSizeType { Normal }
}

namespace Tekla.BIM.DirectManipulation.Services.Graphics
{
    /// <summary>One circle drawn by a graphics context.</summary>
    public partial class DrawnCircle
    {
        public DrawnCircle(Vector3 center, UnitVector3 normal, double radius, CurveType curveType)
        {
            Center = center; Normal = normal; Radius = radius; CurveType = curveType;
        }

        public Vector3 Center { get; }
        public UnitVector3 Normal { get; }
        public double Radius { get; }
        public CurveType CurveType { get; }

        public override string ToString() => System.FormattableString.Invariant($"circle at {Center}, normal {Normal}, radius {Radius:0.###} ({CurveType})");
    }

    /// <summary>One measurement drawn by a graphics context: the distance between its two points.</summary>
    public partial class DrawnMeasurement
    {
        public DrawnMeasurement(Vector3 start, Vector3 end) { Start = start; End = end; }

        public Vector3 Start { get; }
        public Vector3 End { get; }
        public double Value => (End - Start).Length;

        public override string ToString() => System.FormattableString.Invariant($"measurement {Start}-{End}: {Value:0.###}");
    }

    public partial interface IGraphicsContext
    {
        void DrawCircle(Vector3 center, UnitVector3 normal, double radius, CurveType curveType, Color? color = null);
    }

    public partial class GraphicsContext
    {
        public void DrawCircle(Vector3 center, UnitVector3 normal, double radius, CurveType curveType, Color? color = null) =>
            drawn.Add(new DrawnCircle(center, normal, radius, curveType));

        internal void DrawMeasurement(Vector3 start, Vector3 end) => drawn.Add(new DrawnMeasurement(start, end));
    }

    public static partial class AdvancedGraphicFactory
    {
        /// <summary>Draws the measurement of the distance between the two points into the context.</summary>
        public static void DrawMeasurement(IGraphicsContext graphicsContext, Vector3 start, Vector3 end, MeasurementEndPointSizeType endPointSize, Color? color)
        {
            (graphicsContext as GraphicsContext)?.DrawMeasurement(start, end);
        }
    }
}

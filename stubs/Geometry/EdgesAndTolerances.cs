// Stand-in for the host program's geometry library (a small replacement written from the calls in src/): segment origins, collinearity, faces parallel to segments, tolerance comparisons.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace Tekla.BIM.Geometry
{
    public partial class Face3
    {
        /// <summary>A face whose normal is given rather than taken from the turning of its points (used by the model's solids).</summary>
        internal Face3(IList<Vector3> points, UnitVector3 normal)
        {
            Points = points.ToList();
            Holes = new List<Face3>();
            Plane = new Plane3(normal, Points.Aggregate(Vector3.Zero, (sum, p) => sum + p) / Points.Count);
        }

        /// <summary>The face moved by the translation; its normal stays as it was.</summary>
        internal Face3 Translated(Vector3 translation) => new Face3(Points.Select(p => p + translation).ToList(), Normal);

        /// <summary>True when the segment runs parallel to the face's plane.</summary>
        public bool ParallelTo(Segment3 segment) => Math.Abs(Normal.Dot(segment.Direction)) < GeometryTolerance.Model.Angle;
    }
}

namespace Tekla.Common.Geometry
{
    public partial struct Segment3
    {
        /// <summary>The middle of the segment, from which its negative and positive ends extend.</summary>
        public Vector3 Origin => (NegativeEnd + PositiveEnd) * 0.5;

        /// <summary>True when both segments lie on one line, in either direction.</summary>
        public bool Collinear(Segment3 other) => CollinearSegment3.Collinear(this, other, GeometryTolerance.Model);
    }

    public static class CollinearSegment3
    {
        public static bool Collinear(Segment3 first, Segment3 second, GeometryTolerance tolerance)
        {
            var line = first.AsLine3();
            return (line.ClosestPointTo(second.NegativeEnd) - second.NegativeEnd).Length <= tolerance.Distance &&
                   (line.ClosestPointTo(second.PositiveEnd) - second.PositiveEnd).Length <= tolerance.Distance;
        }
    }

    public partial struct Plane3
    {
        public bool Contains(Vector3 point) => Contains(point, GeometryTolerance.Model);
    }

    public static partial class ScalarExtensions
    {
        /// <summary>True when the value is smaller than the other by more than the model's distance tolerance.</summary>
        public static bool LessThan(this double value, double other) => value < other - GeometryTolerance.Model.Distance;
    }
}

namespace Tekla.Structures.Geometry3d
{
    public static partial class VectorConversions
    {
        public static Tekla.BIM.Geometry.CoordinateSystem3 ToCoordinateSystem3(this CoordinateSystem coordinateSystem)
        {
            var axisX = coordinateSystem.AxisX.ToUnitVector3();
            var axisY = coordinateSystem.AxisY.ToUnitVector3();
            return new Tekla.BIM.Geometry.CoordinateSystem3(coordinateSystem.Origin.ToVector3(), axisX, axisY, axisX.Cross(axisY).GetNormalized());
        }
    }
}

namespace Tekla.Structures.Model
{
    public static partial class ModelCoordinateExtensions
    {
        /// <summary>A point given in the coordinate system, in global coordinates.</summary>
        public static Tekla.Common.Geometry.Vector3 ToGlobal(this Tekla.Common.Geometry.Vector3 local, Tekla.Structures.Geometry3d.CoordinateSystem coordinateSystem) =>
            local.ToGlobal(Tekla.Structures.Geometry3d.VectorConversions.ToCoordinateSystem3(coordinateSystem));
    }
}

// Stand-in for the host program's geometry library (a small replacement written from the calls in src/): face edges, line containment.
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace Tekla.BIM.Geometry
{
    public partial class Face3
    {
        /// <summary>The edges of the outer polygon, in its order, the last one closing the loop.</summary>
        public IList<Segment3> GetEdgeSegments() => Points.Select((p, i) => new Segment3(p, Points[(i + 1) % Points.Count])).ToList();
    }
}

namespace Tekla.Common.Geometry
{
    public partial struct Line3
    {
        public bool Contains(Vector3 point, GeometryTolerance tolerance) => (ClosestPointTo(point) - point).Length <= tolerance.Distance;
    }
}

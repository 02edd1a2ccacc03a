/*
 * Holds a point on an edge, that edge as a segment and a distance, all set once in the constructor
 * and read-only afterwards.
 */
using Tekla.Common.Geometry;

namespace QuavoVan.Common
{
	public class EdgeReferencePoint
	{
		public EdgeReferencePoint(
			Vector3 edgePoint,
			Segment3 edge,
			double distance)
		{
			this.PointOnEdge = edgePoint;
			this.Edge = edge;
			this.Distance = distance;
		}

		public Vector3 PointOnEdge { get; private set; }

		public Segment3 Edge { get; private set; }

		public double Distance { get; private set; }
	}
}

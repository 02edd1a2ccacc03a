/*
 * Holds the constraints a manipulated polygon should meet. By default it is planar, not
 * self-intersecting, with a constant normal, 3 to 1000 vertices, edges of at least 0.3, and open
 * unless Closed is set.
 */
namespace QuavoVan.Common.PolygonManipulation
{
	public sealed class PolygonRequirements
	{
		public PolygonRequirements()
		{
			ConstantPlaneNormal = true;
			MinimumEdgeLength = 0.3;
			MaximumVertexCount = 1000;
			MinimumVertexCount = 3;
			Planar = true;
			SelfIntersectable = false;
		}

		public bool Closed { get; set; }

		public bool ConstantPlaneNormal { get; set; }

		public double MinimumEdgeLength { get; set; }

		public int MaximumVertexCount { get; set; }

		public int MinimumVertexCount { get; set; }

		public bool Planar { get; set; }

		public bool SelfIntersectable { get; set; }
	}
}

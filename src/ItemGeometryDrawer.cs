/*
 * Draws an item's edges as lines. It gathers segments from the faces and loose edges in
 * ItemProperties and passes them through the base class's simplification. Each endpoint is mapped
 * from extrema-local coordinates into ItemProperties.ExtremaCoordinateSystem and then transformed
 * relative to CoordinateSystem. Both setters request a redraw. UpdateView and GetGeometryEdges
 * read ItemProperties without a null check, so it must be assigned before any redraw.
 */
using System.Collections.Generic;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using QuavoVan.Common.Graphics;

namespace QuavoVan.Common
{
	public class ItemGeometryDrawer : GeometryPreviewGraphic
	{
		private ItemProperties itemProperties;
		private CoordinateSystem3 coordinateSystem;

		public ItemGeometryDrawer()
			: base(default(Segment3), Angle.Zero, Tekla.BIM.DirectManipulation.Services.Graphics.CurveType.ExtremaEdgeItem)
		{
			this.coordinateSystem = CoordinateSystem3.WorkPlane;
		}

		public CoordinateSystem3 CoordinateSystem
		{
			get
			{
				return this.coordinateSystem;
			}

			set
			{
				this.SetValueAndUpdateView(ref this.coordinateSystem, value);
			}
		}

		public ItemProperties ItemProperties
		{
			get
			{
				return this.itemProperties;
			}

			set
			{
				// Unlike CoordinateSystem, the value is stored directly and a redraw is requested
				// every time it is set.
				this.itemProperties = value;
				this.InvokeUpdateView();
			}
		}

		public void RemoveDrawnGeometry()
		{
			this.Graphics.Clear();
		}

		protected override void UpdateView()
		{
			this.Graphics.Clear();
			var edgeList = this.GetGeometryEdges();
			// The transform function is obtained once and applied to both ends of every segment.
			var transform = this.coordinateSystem.GetTransformMethod(CoordinateSystem3.WorkPlane);
			foreach (var segment in this.GetSimplifiedGraphics(edgeList))
			{
				var extremaLocalNegativeEndPoint = segment.NegativeEnd;
				// The axes are swapped as in ExtremaBoxDrawer: local (1,2,3) becomes Origin +
				// 1·UnitX − 3·UnitY + 2·UnitZ.
				var inputPointNegativeEnd =
					this.ItemProperties.ExtremaCoordinateSystem.Origin +
					extremaLocalNegativeEndPoint.X * itemProperties.ExtremaCoordinateSystem.UnitX -
					extremaLocalNegativeEndPoint.Z * itemProperties.ExtremaCoordinateSystem.UnitY +
					extremaLocalNegativeEndPoint.Y * itemProperties.ExtremaCoordinateSystem.UnitZ;

				var extremaLocalPositiveEndPoint = segment.PositiveEnd;
				var inputPointPositiveEnd =
					this.ItemProperties.ExtremaCoordinateSystem.Origin +
					extremaLocalPositiveEndPoint.X * itemProperties.ExtremaCoordinateSystem.UnitX -
					extremaLocalPositiveEndPoint.Z * itemProperties.ExtremaCoordinateSystem.UnitY +
					extremaLocalPositiveEndPoint.Y * itemProperties.ExtremaCoordinateSystem.UnitZ;

				var transformedSegment = new Segment3(
					transform(inputPointNegativeEnd),
					transform(inputPointPositiveEnd));

				this.Graphics.DrawLine(transformedSegment, this.CurveType);
			}
		}

		protected override IList<Segment3> GetGeometryEdges()
		{
			var edgeList = new List<Segment3>();
			// Null face or edge collections are skipped. An edge shared by two faces is added once
			// per face, because AddRange keeps duplicates.
			if (this.itemProperties.ItemGeometryFaces != null)
			{
				foreach (var face in this.itemProperties.ItemGeometryFaces)
				{
					edgeList.AddRange(face.GetEdgeSegments());
				}
			}

			if (this.itemProperties.ItemGeometryEdges != null)
			{
				edgeList.AddRange(this.itemProperties.ItemGeometryEdges);
			}

			return edgeList;
		}
	}
}

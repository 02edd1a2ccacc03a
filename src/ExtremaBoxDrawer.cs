/*
 * Draws the edges of a box as lines coloured by which side of a plane each edge lies on, and can
 * fill the polygon where the box meets that plane. Every property setter requests a redraw.
 * UpdateView clears both graphics contexts and remaps the box into ExtremaCoordinateSystem. It
 * then walks the box's bottom loop, top loop and vertical edges from the offset corner, sorting
 * each edge into outside, inside or on-plane lists and splitting edges that cross the plane. It
 * draws those lists and then empties them. OnInitialize must run before UpdateView or
 * RemoveDrawnGeometry, because both clear the contexts it opens.
 */
using System;
using System.Collections.Generic;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common
{
	public class ExtremaBoxDrawer : AdvancedGraphic
	{
		/// <summary>
		/// Scratch lists filled by ProcessEdge during one UpdateView pass and emptied by
		/// ClearSegments afterwards: edges on the plane's plus side, on its minus side, and lying
		/// in the plane.
		/// </summary>
		private readonly List<Segment3> segmentsOutside;
		private readonly List<Segment3> segmentsInside;
		private readonly List<Segment3> segmentsOnFace;
		/// <summary>
		/// Box lines go to this context and the plane polygon to offsetPlaneGraphics; both stay
		/// null until OnInitialize opens them.
		/// </summary>
		private IGraphicsContext extremaBoxGraphics;
		private IGraphicsContext offsetPlaneGraphics;
		private bool useOffsetPlaneGraphics;
		private Box3 extremaBox;
		private Vector3 extremaBoxOffset;
		/// <summary>
		/// The box after remapping into ExtremaCoordinateSystem, rebuilt at the start of each
		/// ComputeSegmentsAndTypes and read by the edge walkers.
		/// </summary>
		private Box3 updatedExtremaBox;
		private CoordinateSystem3 extremaCoordinateSystem;
		private Plane3 offsetPlane;
		private bool isPreviewExtrema;
		private IList<Vector3> faceProjectionPolygon;

		/// <summary>
		/// Points where box edges cross offsetPlane, replaced by a fresh list each pass and used to
		/// build the plane polygon.
		/// </summary>
		private IList<Vector3> faceIntersectionPoints;

		public ExtremaBoxDrawer()
		{
			this.segmentsOutside = new List<Segment3>();
			this.segmentsInside = new List<Segment3>();
			this.segmentsOnFace = new List<Segment3>();
			this.faceProjectionPolygon = new List<Vector3>();
			this.isPreviewExtrema = true;
			// The plane defaults to the work plane, and edge classification uses it until
			// OffsetPlane is set.
			this.offsetPlane = CoordinateSystem3.WorkPlane.AsPlane3();
		}

		public ExtremaBoxDrawer(Box3 extremaBox, Vector3 extremaOffset, CoordinateSystem3 extremaCoordinateSystem)
			: this()
		{
			// Fields are assigned directly here, so construction itself requests no redraw.
			this.extremaBox = extremaBox;
			this.extremaBoxOffset = extremaOffset;
			this.extremaCoordinateSystem = extremaCoordinateSystem;
		}

		/// <summary>
		/// Each setter in this group stores through SetValueAndUpdateView, so changing the box,
		/// offset, coordinate system, preview flag, plane or face flag schedules a redraw.
		/// </summary>
		public Box3 ExtremaBox
		{
			get
			{
				return this.extremaBox;
			}

			set
			{
				this.SetValueAndUpdateView(ref this.extremaBox, value);
			}
		}

		public Vector3 ExtremaBoxOffset
		{
			get
			{
				return this.extremaBoxOffset;
			}

			set
			{
				this.SetValueAndUpdateView(ref this.extremaBoxOffset, value);
			}
		}

		public CoordinateSystem3 ExtremaCoordinateSystem
		{
			get
			{
				return this.extremaCoordinateSystem;
			}

			set
			{
				this.SetValueAndUpdateView(ref this.extremaCoordinateSystem, value);
			}
		}

		public bool IsPreviewExtrema
		{
			get
			{
				return this.isPreviewExtrema;
			}

			set
			{
				this.SetValueAndUpdateView(ref this.isPreviewExtrema, value);
			}
		}

		public Plane3 OffsetPlane
		{
			get
			{
				return this.offsetPlane;
			}

			set
			{
				this.SetValueAndUpdateView(ref this.offsetPlane, value);
			}
		}

		public bool UseOffsetPlaneGraphics
		{
			get
			{
				return this.useOffsetPlaneGraphics;
			}

			set
			{
				this.SetValueAndUpdateView(ref this.useOffsetPlaneGraphics, value);
			}
		}

		public void RemoveDrawnGeometry()
		{
			// Only the drawn graphics go; the stored box, offset and plane remain, so the next
			// UpdateView draws them again.
			this.extremaBoxGraphics.Clear();
			this.offsetPlaneGraphics.Clear();
		}

		public void Refresh()
		{
			this.InvokeUpdateView();
		}

		protected override void OnInitialize(IGraphicsDrawerService service)
		{
			this.extremaBoxGraphics = service.OpenContext();
			this.offsetPlaneGraphics = service.OpenContext();
		}

		/// <summary>
		/// ComputeSegmentsAndTypes only appends to the lists, so ClearSegments after Draw keeps one
		/// pass's segments from being drawn again on the next.
		/// </summary>
		protected override void UpdateView()
		{
			this.extremaBoxGraphics.Clear();
			this.offsetPlaneGraphics.Clear();
			this.ComputeSegmentsAndTypes();
			this.Draw();
			this.ClearSegments();
		}

		private void Draw()
		{
			this.DrawSegments(this.segmentsOutside, this.GetCurveType(CurveType.ExtremaPointBorderOutside));
			this.DrawSegments(this.segmentsInside, this.GetCurveType(CurveType.ExtremaPointBorderInside));
			this.DrawSegments(this.segmentsOnFace, this.GetCurveType(CurveType.ExtremaPointBorderFaceBased));
			if (this.UseOffsetPlaneGraphics)
			{
				this.DrawFace(this.faceProjectionPolygon, FaceType.OffsetPlane);
			}
		}

		/// <summary>
		/// While IsPreviewExtrema is true the given type is returned as is; when false each of the
		/// three border types becomes its Preview counterpart, and any other type passes through.
		/// </summary>
		private CurveType GetCurveType(CurveType curveType)
		{
			if (this.IsPreviewExtrema)
			{
				return curveType;
			}

			switch (curveType)
			{
				case CurveType.ExtremaPointBorderInside:
					return CurveType.ExtremaPointBorderInsidePreview;
				case CurveType.ExtremaPointBorderOutside:
					return CurveType.ExtremaPointBorderOutsidePreview;
				case CurveType.ExtremaPointBorderFaceBased:
					return CurveType.ExtremaPointBorderFaceBasedPreview;
				default:
					return curveType;
			}
		}

		private void ClearSegments()
		{
			this.segmentsOutside.Clear();
			this.segmentsInside.Clear();
			this.segmentsOnFace.Clear();
			this.faceProjectionPolygon.Clear();
		}

		private void ComputeSegmentsAndTypes()
		{
			this.updatedExtremaBox = this.CreateUpdatedExtremaBox();
			// The system has its origin at zero and axes Axis0 and Axis1 of the remapped box, so
			// the matrix only rotates ExtremaBoxOffset from box axes into a model-space vector.
			var boxOffset = MatrixFactory.FromCoordinateSystem(
				new CoordinateSystem(
					new Point(0, 0, 0),
					this.updatedExtremaBox.Axis0.ToVector(),
					this.updatedExtremaBox.Axis1.ToVector())).Transform(this.ExtremaBoxOffset.ToPoint()).ToVector3();

			// Must come before any edge is processed, because ProcessIntersectionEdge appends
			// crossing points to this list.
			this.ResetFaceIntersectionPoints();
			var baseCenterStart = this.updatedExtremaBox.Center - boxOffset;
			this.ComputeHorizontalLoopEdges(baseCenterStart);

			baseCenterStart = this.updatedExtremaBox.Center - boxOffset; 
			// The top loop is the bottom loop lifted by the full Axis2 extent.
			baseCenterStart += this.updatedExtremaBox.Axis2 * this.updatedExtremaBox.Extent2;
			this.ComputeHorizontalLoopEdges(baseCenterStart);
			
			baseCenterStart = this.updatedExtremaBox.Center - boxOffset;
			// The vertical edges join the same four bottom corners, in the same order, to the top
			// loop.
			this.ComputeVerticalEdges(baseCenterStart);

			if (this.UseOffsetPlaneGraphics)
			{
				this.ComputeFaceProjectionLoop();
			}
		}

		private void ResetFaceIntersectionPoints()
		{
			if (this.faceIntersectionPoints != null)
			{
				this.faceIntersectionPoints.Clear();
				this.faceIntersectionPoints = null;
			}

			this.faceIntersectionPoints = new List<Vector3>();
		}

		private void ProcessEdge(Vector3 startPoint, Vector3 endPoint)
		{
			// Edges shorter than model tolerance are dropped, so a box with a zero extent produces
			// fewer than twelve edges.
			var edgeDistance = startPoint.DistanceTo(endPoint);
			var safetyDistance = GeometryTolerance.Model;
			if (edgeDistance < safetyDistance.Distance)
			{
				return;
			}

			var startPointSide = this.offsetPlane.SideClassification(startPoint);
			var endPointSide = this.offsetPlane.SideClassification(endPoint);
			if (startPointSide == PlaneSideClassification.OnPlane && endPointSide == PlaneSideClassification.OnPlane)
			{
				this.segmentsOnFace.Add(new Segment3(startPoint, endPoint));
				return;
			}
			else if (startPointSide == PlaneSideClassification.PlusSide && endPointSide == PlaneSideClassification.PlusSide)
			{
				this.segmentsOutside.Add(new Segment3(startPoint, endPoint));
				return;
			}
			else if (startPointSide == PlaneSideClassification.MinusSide && endPointSide == PlaneSideClassification.MinusSide)
			{
				this.segmentsInside.Add(new Segment3(startPoint, endPoint));
				return;
			}

			// Mixed cases land here, including an edge with one end on the plane and the other off
			// it.
			this.ProcessIntersectionEdge(startPoint, endPoint, startPointSide);
		}

		private void ProcessIntersectionEdge(Vector3 startPoint, Vector3 endPoint, PlaneSideClassification startPointSide)
		{
			// The direction runs from end to start, but only the line through startPoint matters
			// for the plane intersection.
			var directionVector = (startPoint - endPoint).GetNormalized();
			var intersection = this.offsetPlane.IntersectionWith(new Line3(startPoint, directionVector));
			if (intersection == null)
			{
				throw new ApplicationException("Unable to find import part extrema box edge location.");
			}

			// Each crossing is recorded so ComputeFaceProjectionLoop can build the section polygon
			// from it.
			this.faceIntersectionPoints.Add(intersection.Value);
			// Example: if the start is on the plane and the end is on the plus side, the hit is
			// the start itself, so an empty start-to-hit piece goes inside and end-to-hit goes
			// outside.
			if (startPointSide == PlaneSideClassification.PlusSide)
			{
				this.segmentsOutside.Add(new Segment3(startPoint, intersection.Value));
				this.segmentsInside.Add(new Segment3(endPoint, intersection.Value));
				return;
			}

			this.segmentsInside.Add(new Segment3(startPoint, intersection.Value));
			this.segmentsOutside.Add(new Segment3(endPoint, intersection.Value));
		}

		private void ComputeHorizontalLoopEdges(Vector3 startPoint)
		{
			// Walks a closed rectangle back to its start. With start (0,0,0), axes X and Y and
			// extents 2 and 3, the edges are (0,0)→(2,0)→(2,3)→(0,3)→(0,0).
			var endPoint = startPoint + (this.updatedExtremaBox.Axis0 * this.updatedExtremaBox.Extent0); 
			this.ProcessEdge(startPoint, endPoint);
			startPoint = endPoint;
			endPoint = startPoint + (this.updatedExtremaBox.Axis1 * this.updatedExtremaBox.Extent1);
			this.ProcessEdge(startPoint, endPoint);
			startPoint = endPoint;
			endPoint = startPoint - (this.updatedExtremaBox.Axis0 * this.updatedExtremaBox.Extent0);
			this.ProcessEdge(startPoint, endPoint);
			startPoint = endPoint;
			endPoint = startPoint - (this.updatedExtremaBox.Axis1 * this.updatedExtremaBox.Extent1);
			this.ProcessEdge(startPoint, endPoint);
		}

		private void ComputeVerticalEdges(Vector3 startPoint)
		{
			// Both ends move together around the rectangle, giving four edges of length Extent2
			// along Axis2.
			var endPoint = startPoint + (this.updatedExtremaBox.Axis2 * this.updatedExtremaBox.Extent2);
			this.ProcessEdge(startPoint, endPoint);
			startPoint = startPoint + (this.updatedExtremaBox.Axis0 * this.updatedExtremaBox.Extent0);
			endPoint = endPoint + (this.updatedExtremaBox.Axis0 * this.updatedExtremaBox.Extent0);
			this.ProcessEdge(startPoint, endPoint);
			startPoint = startPoint + (this.updatedExtremaBox.Axis1 * this.updatedExtremaBox.Extent1);
			endPoint = endPoint + (this.updatedExtremaBox.Axis1 * this.updatedExtremaBox.Extent1);
			this.ProcessEdge(startPoint, endPoint);
			startPoint = startPoint - (this.updatedExtremaBox.Axis0 * this.updatedExtremaBox.Extent0);
			endPoint = endPoint - (this.updatedExtremaBox.Axis0 * this.updatedExtremaBox.Extent0);
			this.ProcessEdge(startPoint, endPoint);
		}

		private void ComputeFaceProjectionLoop()
		{
			// With no crossings the box does not cut the plane, so its edge ends are projected
			// onto the plane instead.
			if (this.faceIntersectionPoints.Count == 0)
			{
				this.GetProjectedCornerPoints();
			}

			if (this.faceIntersectionPoints.Count != 0)
			{
				try
				{
					// A convex hull of points in the plane that the hull call rejects with
					// ArgumentException leaves an empty polygon, and nothing is filled.
					this.faceProjectionPolygon = ConvexHullVector3.MakeConvexPolygon(this.faceIntersectionPoints, this.offsetPlane);
				}
				catch (ArgumentException)
				{
					this.faceProjectionPolygon = new List<Vector3>();
				}
			}
			else
			{
				this.faceProjectionPolygon = new List<Vector3>();
			}
		}

		private void GetProjectedCornerPoints()
		{
			// Only each segment's PositiveEnd is projected, and on-plane segments are skipped;
			// across a closed loop each corner still appears at least once.
			foreach (var edge in this.segmentsInside)
			{
				var projectedPos = this.offsetPlane.ClosestPointTo(edge.PositiveEnd);
				this.faceIntersectionPoints.Add(projectedPos);
			}

			foreach (var edge in this.segmentsOutside)
			{
				var projectedPos = this.offsetPlane.ClosestPointTo(edge.PositiveEnd);
				this.faceIntersectionPoints.Add(projectedPos);
			}
		}

		private void DrawSegments(IEnumerable<Segment3> segments, CurveType curveType)
		{
			foreach (var segment in segments)
			{
				this.extremaBoxGraphics.DrawLine(segment.NegativeEnd, segment.PositiveEnd, curveType);
			}
		}

		private void DrawFace(IList<Vector3> points, FaceType faceType)
		{
			// Fewer than three points cannot form a face, and exceptions from DrawMesh are
			// swallowed, so a failed fill only leaves the plane unfilled.
			if (points.Count >= 3)
			{
				try
				{
					this.offsetPlaneGraphics.DrawMesh(points, faceType, true);
				}
				catch (ArgumentException)
				{
				}
				catch (ApplicationException)
				{
				}
			}
		}

		private Box3 CreateUpdatedExtremaBox()
		{
			// A system at the box centre with the box's own Axis0 and Axis1, used to express the
			// centre and centre+axis points locally.
			var extremaBoxSystem = new CoordinateSystem(extremaBox.Center.ToPoint(), extremaBox.Axis0.ToVector(), extremaBox.Axis1.ToVector());
			var extremaBoxCenterPointLocalInExtremaBoxSystem =
				extremaBox.Center.ToLocal(extremaBoxSystem);

			var extremaBoxAxis0PointLocalInExtremaBoxSystem =
				(extremaBox.Center +
				extremaBox.Axis0.ToVector().ToVector3()).ToLocal(extremaBoxSystem);

			var extremaBoxAxis1PointLocalInExtremaBoxSystem =
				(extremaBox.Center +
				extremaBox.Axis1.ToVector().ToVector3()).ToLocal(extremaBoxSystem);

			var extremaBoxAxis2PointLocalInExtremaBoxSystem =
				(extremaBox.Center +
				extremaBox.Axis2.ToVector().ToVector3()).ToLocal(extremaBoxSystem);

			// Each local point is mapped into ExtremaCoordinateSystem with X→UnitX, Y→UnitZ and
			// Z→−UnitY. For example, the Axis1 point at local (0,1,0) becomes Origin+UnitZ before
			// ToGlobal.
			var extremaBoxCenterPoint = (this.ExtremaCoordinateSystem.Origin +
				extremaBoxCenterPointLocalInExtremaBoxSystem.X * this.ExtremaCoordinateSystem.UnitX -
				extremaBoxCenterPointLocalInExtremaBoxSystem.Z * this.ExtremaCoordinateSystem.UnitY +
				extremaBoxCenterPointLocalInExtremaBoxSystem.Y * this.ExtremaCoordinateSystem.UnitZ).ToGlobal(extremaBoxSystem);

			var extremaBoxAxis0Point = (this.ExtremaCoordinateSystem.Origin +
				extremaBoxAxis0PointLocalInExtremaBoxSystem.X * this.ExtremaCoordinateSystem.UnitX -
				extremaBoxAxis0PointLocalInExtremaBoxSystem.Z * this.ExtremaCoordinateSystem.UnitY +
				extremaBoxAxis0PointLocalInExtremaBoxSystem.Y * this.ExtremaCoordinateSystem.UnitZ).ToGlobal(extremaBoxSystem);

			var extremaBoxAxis1Point = (this.ExtremaCoordinateSystem.Origin +
				extremaBoxAxis1PointLocalInExtremaBoxSystem.X * this.ExtremaCoordinateSystem.UnitX -
				extremaBoxAxis1PointLocalInExtremaBoxSystem.Z * this.ExtremaCoordinateSystem.UnitY +
				extremaBoxAxis1PointLocalInExtremaBoxSystem.Y * this.ExtremaCoordinateSystem.UnitZ).ToGlobal(extremaBoxSystem);

			var extremaBoxAxis2Point = (this.ExtremaCoordinateSystem.Origin +
				extremaBoxAxis2PointLocalInExtremaBoxSystem.X * this.ExtremaCoordinateSystem.UnitX -
				extremaBoxAxis2PointLocalInExtremaBoxSystem.Z * this.ExtremaCoordinateSystem.UnitY +
				extremaBoxAxis2PointLocalInExtremaBoxSystem.Y * this.ExtremaCoordinateSystem.UnitZ).ToGlobal(extremaBoxSystem);

			// The new axes are the unit differences between the mapped axis points and the mapped
			// centre.
			var extremaBoxAxis0Direction = (extremaBoxAxis0Point - extremaBoxCenterPoint)
				.ToVector()
				.ToUnitVector3();
			var extremaBoxAxis1Direction = (extremaBoxAxis1Point - extremaBoxCenterPoint)
				.ToVector()
				.ToUnitVector3();
			var extremaBoxAxis2Direction = (extremaBoxAxis2Point - extremaBoxCenterPoint)
				.ToVector()
				.ToUnitVector3();

			// Only the position and orientation change; the three extents are copied from the
			// input box.
			return new Box3(extremaBoxCenterPoint, extremaBoxAxis0Direction, extremaBoxAxis1Direction, extremaBoxAxis2Direction, extremaBox.Extent0, extremaBox.Extent1, extremaBox.Extent2);
		}
	}
}

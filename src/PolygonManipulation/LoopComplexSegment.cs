using System.Diagnostics;

using Tekla.BIM.DirectManipulation.Geometry;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;

using Contour = Tekla.Structures.Model.Contour;
using ContourPoint = Tekla.Structures.Model.ContourPoint;

namespace QuavoVan.Common.PolygonManipulation
{
	[DebuggerDisplay("LoopComplexSegment = {ComplexSegment}")]
	public class LoopComplexSegment : LoopNode
	{
		private IComplexHandle complexHandle;

		public LoopComplexSegment(LoopNodeCollection owningPolygon, ComplexGeometry geometry, ILoopNodeConfiguration configuration) : base (owningPolygon, configuration)
		{
			ComplexGeometry = geometry;
			OriginalLocation = geometry.Location;
		}

		public Vector3 OriginalLocation { get; set; }

		/// <summary>
		/// Gets or sets the complex segment.
		/// </summary>
		/// <value>
		/// The complex segment.
		/// </value>
		public LoopComplexSegment ComplexSegment { get; set; }

		public ComplexGeometry ComplexGeometry { get; set; }

		/// <summary>
		/// Always reports unmodified and always visible, so the handle is never detached by
		/// UpdateView.
		/// </summary>
		public override bool IsModified
		{
			get
			{
				return false;
			}
		}

		public override bool Selected
		{
			get
			{
				return complexHandle != null && complexHandle.Selected;
			}
		}

		public override bool Invalid
		{
			get
			{
				return complexHandle != null && complexHandle.Invalid;
			}

			set
			{
				if (complexHandle != null)
				{
					complexHandle.Invalid = value;
				}
			}
		}

		public override bool Visible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Requests the delete.
		/// </summary>
		public void RequestDelete()
		{
			// Passing the complex handle makes OnDeleteRequested mark every vertex of the polygon
			// for deletion.
			OnDeleteRequested(complexHandle, null);
		}

		/// <summary>
		/// Updates the toleration behavior.
		/// </summary>
		public override void UpdateTolerationBehavior()
		{
			if (complexHandle != null)
			{
				Configuration.DragConfiguration.ApplyOn(complexHandle, Polygon);
			}
		}

		/// <summary>
		/// Sets the handle selected.
		/// </summary>
		/// <param name="invokeContextualTools">if set to <c>true</c> [invoke contextual tools].</param>
		public void SetHandleSelected(bool invokeContextualTools = true)
		{
			if (HandleInteractor.SetSelected(complexHandle, true) && invokeContextualTools)
			{
				HandleInteractor.SetContextualTools(complexHandle, true);
			}
		}

		/// <summary>
		/// Updates the view.
		/// </summary>
		protected override void UpdateView()
		{
			if (Visible)
			{
				if (complexHandle == null)
				{
					// The handle is created once; later updates only replace its geometry from the
					// current vertex locations.
					complexHandle = HandleInteractor.CreateComplexHandle(
						ComplexGeometry,
						HandleLocationType.Any,
						HandleTargetType.Handle,
						true,
						HandleCursorType.Arrow);

					complexHandle.Type.Color = Polygon.HandleColor;

					// Attaching sets the handle's Tag and hooks the node events; the appearance is
					// applied after attaching.
					AttachHandle(complexHandle);
					complexHandle.Type.Appearance = Configuration.HandleAppearance;
				}
				else
				{
					complexHandle.Geometries = ConstructComplexGeometry();
				}

				GraphicsContext.Clear();

				// Draws an open chain from the first to the last vertex; with no vertex nothing is
				// drawn.
				Vector3 previousPoint = Polygon.Vertices.Select(vertex => vertex.Point.Point.ToVector3()).FirstOrDefault();
				for (int index = 1; index < Polygon.Vertices.Count; index++)
				{
					Vector3 point = Polygon.Vertices[index].Point.Point.ToVector3();
					GraphicsContext.DrawLine(previousPoint, point, CurveType.Loop, null, false);
					previousPoint = point;
				}

				// Required to update the toleration level
				UpdateTolerationBehavior();
			}
			else
			{
				if (complexHandle != null)
				{
					DetachHandle(complexHandle);
					complexHandle.Dispose();
					complexHandle = null;
				}
			}
		}

		private ComplexGeometry ConstructComplexGeometry()
		{
			ComplexGeometry newGeometry = new ComplexGeometry();
			Tekla.Structures.Model.Polygon polygon = new Tekla.Structures.Model.Polygon();
			Contour contour = new Contour();
			foreach (LoopVertex loopVertex in Polygon.Vertices)
			{
				// Copies of the points at the current vertex locations, so the geometry reflects
				// drags while the vertices keep their original locations.
				contour.ContourPoints.Add(new ContourPoint(loopVertex.Location.ToPoint(), (loopVertex.Point.Point as ContourPoint)?.Chamfer));
			}

			// If the contour cannot be turned into a polygon, falls back to straight segments;
			// with fewer than two points the geometry stays empty.
			if (contour.CalculatePolygon(out polygon))
			{
				foreach (Segment3 segment in polygon.ToPolySegment3())
				{
					newGeometry.Add(segment);
				}
			}
			else if (contour.ContourPoints.Count > 1)
			{
				// When CalculatePolygon() method fails, create lines between all points
				var vertices = Polygon.Vertices;
				var previousPoint = new Vector3(vertices[0].Location.X, vertices[0].Location.Y, vertices[0].Location.Z);
				for (int index = 1; index < vertices.Count; index++)
				{
					var point = new Vector3(vertices[index].Location.X, vertices[index].Location.Y, vertices[index].Location.Z);
					var segment = new Segment3(previousPoint, point);
					newGeometry.Add(segment);
					previousPoint = point;
				}
			}

			return newGeometry;
		}
	}
}

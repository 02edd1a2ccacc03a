/*
 * Constrains dragging of a loop polygon's handles by giving each handle's snapping a toleration
 * behavior chosen by two enum settings. A point handle is held to the polygon or custom plane, to
 * a line along that plane's normal, or to the extended neighbouring segments. A segment handle
 * moves along an in-plane perpendicular, along its own direction when longitudinal with no
 * neighbour segments, or on a plane normal to it when no perpendicular exists.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.Geometry;
using Tekla.BIM.Toolkit;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.PolygonManipulation
{
	public class RestrictedTolerationBehaviorSetting : TolerationBehaviorSetting
	{
		private RestrictedTolerationTypes restrictedPointHandleTolerationType;

		public RestrictedTolerationBehaviorSetting()
		{
			RestrictedPointHandleTolerationType = RestrictedTolerationTypes.Plane;
			RestrictedSegmentHandleTolerationType = RestrictedTolerationTypes.Perpendicular;
		}

		public RestrictedTolerationBehaviorSetting(RestrictedTolerationBehaviorSetting source)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			RestrictedPointHandleTolerationType = source.RestrictedPointHandleTolerationType;
			RestrictedSegmentHandleTolerationType = source.RestrictedSegmentHandleTolerationType;
			CustomPointReferencePlane = source.CustomPointReferencePlane;
		}

		public override string Name => "Restricted";

		public override string Description => "Restricted toleration behavior";

		public RestrictedTolerationTypes RestrictedPointHandleTolerationType
		{
			get
			{
				return restrictedPointHandleTolerationType;
			}

			set
			{
				// Setting the point type always discards a custom plane, so assign
				// CustomPointReferencePlane after the type, as the copy constructor does.
				CustomPointReferencePlane = null;
				restrictedPointHandleTolerationType = value;
			}
		}

		public RestrictedTolerationTypes RestrictedSegmentHandleTolerationType { get; set; }

		public Plane3? CustomPointReferencePlane { get; set; }

		protected override void ApplyOn(IPointHandle handle, Plane3 referencePlane)
		{
			if (handle == null)
			{
				return;
			}

			// A custom plane, when set, overrides the polygon's plane in every point mode.
			Plane3 plane = CustomPointReferencePlane ?? referencePlane;
			if (RestrictedPointHandleTolerationType == RestrictedTolerationTypes.Line)
			{
				handle.DragConfiguration.Snapping.SetTolerationBehavior(new Line3(handle.Location, plane.Normal));
			}
			else if (RestrictedPointHandleTolerationType == RestrictedTolerationTypes.Longitudinal)
			{
				////X---X---O---X---X, where O is the point that we are trying to toleration behavior set, we find the X points, the previous and the next in segments
				if (handle.Tag is LoopNode node)
				{
					// A neighbour counts only when it is a LoopSegment; others drop out, so the
					// handle may get two, one or no lines.
					Func<LoopNode, Segment3?> selector = (input) =>
					{
						return input is LoopSegment inputSegment ? inputSegment.Segment : (Segment3?)null;
					};
					// Each segment is extended by int.MaxValue so the drag can follow its whole
					// line. The list is typed as objects to suit the snapping call.
					var lines = new[] { node.Previous, node.Next }
						.Select(selector)
						.Where(l => l is not null)
						.Select(l => l.Value.Extend(int.MaxValue)).OfType<object>()
						.ToList();
					handle.DragConfiguration.Snapping.SetTolerationBehavior(lines);
				}
				else
				{
					// Without a loop node there are no neighbours to follow, so no behavior is set
					// here and an error is traced.
					Trace.TraceError($"DM [{GetType()}]: Failed to set toleration behavior for {handle}");
				}
			}
			else
			{
				handle.DragConfiguration.Snapping.SetTolerationBehavior(plane);
			}
		}

		protected override void ApplyTypeChange(IPointHandle handle, LoopNodeCollection polygon)
		{
			if (handle == null)
			{
				return;
			}

			// A type change reruns the public entry, which dispatches back to the plane-based
			// overloads with the polygon's plane.
			base.ApplyOn(handle, polygon);
		}

		protected override void ApplyOn(ISegmentHandle handle, Plane3 referencePlane)
		{
			if (handle == null)
			{
				return;
			}

			LoopNode node = handle.Tag as LoopNode;

			// The segment's own direction is used only for a longitudinal drag with no
			// neighbouring segment on either side.
			if (RestrictedSegmentHandleTolerationType == RestrictedTolerationTypes.Longitudinal && node.NextSegment() is null && node.PreviousSegment() is null)
			{
				handle.DragConfiguration.Snapping.SetTolerationBehavior(new Line3(Vector3.Zero, handle.Segment.Direction));
				handle.DragConfiguration.DrawTolerationBehavior = true;
			}
			else
			{
				// Crossing the direction with the plane normal gives the in-plane perpendicular.
				// If they are parallel, for example a segment along Z in a plane with normal Z, no
				// unit cross exists and the handle falls back to a plane through its location.
				if (handle.Segment.Direction.TryGetUnitCross(referencePlane.Normal, out UnitVector3 cross))
				{
					handle.DragConfiguration.Snapping.SetTolerationBehavior(new Line3(Vector3.Zero, cross));
					handle.DragConfiguration.DrawTolerationBehavior = true;
				}
				else
				{
					handle.DragConfiguration.Snapping.SetTolerationBehavior(new Plane3(handle.Segment.Direction, handle.Location));
				}
			}
		}
	}
}

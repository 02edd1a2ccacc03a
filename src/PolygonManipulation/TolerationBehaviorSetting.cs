/*
 * Serves as the base for named strategies that set drag constraints on polygon handles. The public
 * ApplyOn ignores null input and routes point and segment handles to the abstract overloads with
 * the polygon's plane. ApplyTypeChange forwards only point handles that come with a polygon.
 */
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.PolygonManipulation
{
	public abstract class TolerationBehaviorSetting
	{
		public abstract string Name { get; }

		public abstract string Description { get; }

		protected abstract void ApplyTypeChange(IPointHandle handle, LoopNodeCollection polygon);

		protected abstract void ApplyOn(IPointHandle handle, Plane3 referencePlane);

		protected abstract void ApplyOn(ISegmentHandle handle, Plane3 referencePlane);

		public void ApplyOn(IHandle handle, LoopNodeCollection polygon)
		{
			if (handle == null || polygon == null)
			{
				return;
			}

			if (handle is IPointHandle pointHandle)
			{
				ApplyOn(pointHandle, polygon.Plane);
			}

			// This is not an else: a handle implementing both interfaces gets both overloads, with
			// the segment one applied last.
			if (handle is ISegmentHandle segmentHandle)
			{
				ApplyOn(segmentHandle, polygon.Plane);
			}
		}

		public void ApplyTypeChange(IHandle handle, LoopNodeCollection polygon)
		{
			if (handle is IPointHandle pointHandle && polygon is not null)
			{
				ApplyTypeChange(pointHandle, polygon);
			}
		}
	}
}

/*
 * Lets handles move freely. Point handles move anywhere on the reference plane, and segment
 * handles use free toleration with ortho references.
 */
using System;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.PolygonManipulation
{
	public class UnrestrictedTolerationBehaviorSetting : TolerationBehaviorSetting
	{
		public override string Name => "Unrestricted";

		public override string Description => "Unrestricted toleration behavior";

		protected override void ApplyTypeChange(IPointHandle handle, LoopNodeCollection polygon)
		{
			if (handle == null)
			{
				return;
			}

			// A type change just reapplies the normal behavior through the base dispatch, which
			// supplies the polygon's plane.
			base.ApplyOn(handle, polygon);
		}

		protected override void ApplyOn(IPointHandle handle, Plane3 referencePlane)
		{
			if (handle == null)
			{
				// Unlike the restricted setting, a null handle throws here instead of being
				// skipped, though the public base entry already filters nulls.
				throw new ArgumentNullException(nameof(handle));
			}

			handle.DragConfiguration.Snapping.SetTolerationBehavior(TolerationBehaviors.FreeOn(referencePlane));
		}

		protected override void ApplyOn(ISegmentHandle handle, Plane3 referencePlane)
		{
			if (handle == null)
			{
				throw new ArgumentNullException(nameof(handle));
			}

			handle.SetFreeTolerationWithOrthoReferences();
		}
	}
}

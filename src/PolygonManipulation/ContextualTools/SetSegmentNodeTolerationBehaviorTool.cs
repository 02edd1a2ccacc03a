namespace QuavoVan.Common.PolygonManipulation.ContextualTools
{
	using System;
	using Tekla.BIM.Collections;
	using Tekla.BIM.DirectManipulation.Services.Controls;
	using Tekla.BIM.DirectManipulation.Services.Interaction;
	using Tekla.BIM.Toolkit;
	using QuavoVan.Common.Tools;

	/// <summary>
	/// Implements a contextual tool to set the toleration behavior for a loop node.
	/// </summary>
	public class SetSegmentNodeTolerationBehaviorTool : SetSegmentTolerationBehaviorTool<LoopSegment>, IContextualTool<LoopSegment>
	{
		///<inheritdoc/>
		override protected Guid Id
		{
			get
			{
				return SetTolerationBehaviorToolBase.SegmentTolerationId;
			}
		}

		///<inheritdoc/>
		public bool InvokeByAccelerator(LoopNode targetNode, Keys accelerator)
		{
			return false;
		}

		///<inheritdoc/>
		override protected PairList<ToggleButtonControl, TolerationToolTag<LoopSegment, SegmentTolerationTypes>> CreateToggleButtons(LoopSegment target)
		{
			// Returning null instead of an empty list means no toggle buttons are shown for this
			// segment.
			if (!CanCreateControls(target))
			{
				return null;
			}

			return base.CreateToggleButtons(target);
		}

		///<summary>
		/// Checks if the tolerations controls can be created.
		/// </summary>
		/// <param name="target">The target node for which the tool is invoked.</param>
		/// <returns>True if the tolerations can be created, otherwise false.</returns>
		virtual protected bool CanCreateControls(LoopSegment target)
		{
			// Controls are offered only for a segment with neither a next nor a previous segment,
			// meaning a lone segment.
			return target.NextSegment() == null && target.PreviousSegment() == null;
		}

		/// <summary>
		/// Creates a custom tolerance behavior setting instance that can be downcasted to required dependency behavior type.
		/// </summary>
		/// <param name="configuration">Current node drag configuration.</param>
		/// <returns>Created tolerance behavior setting.</returns>
		virtual protected RestrictedTolerationBehaviorSetting CreateRestrictedTolerationBehavior(NodeDragConfiguration configuration)
		{
			return configuration.CreateRestrictedTolerationBehavior();
		}

		///<inheritdoc/>
		override protected bool Is3DToleration(LoopSegment target)
		{
			return target.Configuration.DragConfiguration.TolerationBehavior.Is3DToleration();
		}

		///<inheritdoc/>
		override protected bool IsLongitudinalToleration(LoopSegment target)
		{
			return target.Configuration.DragConfiguration.TolerationBehavior.IsLongitudinalTolerationForSegment();
		}

		///<inheritdoc/>
		override protected bool IsPerpendicularToleration(LoopSegment target)
		{
			return target.Configuration.DragConfiguration.TolerationBehavior.IsPerpendicularTolerationForSegment();
		}

		///<inheritdoc/>
		override protected bool Set3DToleration(LoopSegment target)
		{
			target.Configuration.DragConfiguration.Set3DToleration();
			return true;
		}

		///<inheritdoc/>
		override protected bool SetLongitudinalToleration(LoopSegment target)
		{
			this.CreateRestrictedTolerationBehavior(target.Configuration.DragConfiguration).RestrictedSegmentHandleTolerationType = RestrictedTolerationTypes.Longitudinal;
			return true;
		}

		///<inheritdoc/>
		override protected bool SetPerpendicularToleration(LoopSegment target)
		{
			this.CreateRestrictedTolerationBehavior(target.Configuration.DragConfiguration).RestrictedSegmentHandleTolerationType = RestrictedTolerationTypes.Perpendicular;
			return true;
		}

		///<inheritdoc/>
		override protected void OnTolerationBehaviorChanged(LoopSegment target, SegmentTolerationTypes tolerationTypes)
		{
			// Toleration is refreshed on every segment of the polygon before the base
			// notification, so listeners see the already-updated state.
			target.Polygon.Segments
				.ForEach(s => s.UpdateTolerationBehavior());
			base.OnTolerationBehaviorChanged(target, tolerationTypes);
		}
	}
}

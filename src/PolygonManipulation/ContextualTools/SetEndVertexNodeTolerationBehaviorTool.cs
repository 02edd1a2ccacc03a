namespace QuavoVan.Common.PolygonManipulation.ContextualTools
{
	/// <summary>
	/// Implements a contextual tool to set the toleration behavior for a loop node.
	/// </summary>
	public sealed class SetEndVertexNodeTolerationBehaviorTool : SetVertexTolerationBehaviorTool<OpenLoopEndVertex>
	{
		///<inheritdoc/>
		protected override bool IsAlongLineToleration(OpenLoopEndVertex target)
		{
			// A missing configuration anywhere along the chain counts as "not along line", so it
			// never throws.
			return target?.Configuration?.DragConfiguration?.TolerationBehavior?.IsAlongLineTolerationForPoint() ?? false;
		}

		///<inheritdoc/>
		protected override bool SetAlongLineToleration(OpenLoopEndVertex target)
		{
			// Returns false without changing anything when the target or its configuration is
			// null.
			var restrictedTolerationSetting = target?.Configuration?.DragConfiguration?.CreateRestrictedTolerationBehavior();

			if (restrictedTolerationSetting == null)
			{
				return false;
			}

			// For an end vertex, "along line" is stored as the longitudinal point restriction.
			restrictedTolerationSetting.RestrictedPointHandleTolerationType = RestrictedTolerationTypes.Longitudinal;
			return true;
		}
	}
}

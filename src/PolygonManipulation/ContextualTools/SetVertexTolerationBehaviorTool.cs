/*
 * Generic point toleration tool for loop vertices that maps the base class's query and setter
 * hooks onto the vertex drag configuration. Queries read the current toleration behavior. Setters
 * either switch to 3D or create a restricted behavior and set its point handle type to line or
 * plane, adding a reference plane in the custom case. After a change, every vertex of the polygon
 * refreshes its toleration before the base handling runs.
 */
namespace QuavoVan.Common.PolygonManipulation.ContextualTools
{
	using Tekla.BIM.DirectManipulation.Services.Controls;
	using Tekla.BIM.DirectManipulation.Services.Interaction;
	using Tekla.BIM.DirectManipulation.Services.Localization;
	using Tekla.BIM.Toolkit;
	using Tekla.Common.Geometry;
	using QuavoVan.Common.Tools;

	/// <summary>
	/// Implements a contextual tool to set the toleration behavior for a loop node.
	/// </summary>
	public class SetVertexTolerationBehaviorTool<TVertex> : SetPointTolerationBehaviorTool<TVertex>, IContextualTool<TVertex>
		where TVertex : LoopVertex
	{
		/// <inheritdoc/>
		public bool InvokeByAccelerator(LoopNode targetNode, Keys accelerator)
		{
			// The node is cast to TVertex, so a node of any other type throws InvalidCastException
			// here instead of returning false.
			return base.InvokeByAccelerator((TVertex)targetNode, accelerator);
		}

		///<inheritdoc/>
		override protected Plane3? GetCustomPlane(TVertex target)
		{
			return target.Configuration.DragConfiguration.TolerationBehavior.GetCustomPlaneTolerationForPoint();
		}

		///<inheritdoc/>
		override protected bool Is3DToleration(TVertex target)
		{
			return target.Configuration.DragConfiguration.TolerationBehavior.Is3DToleration();
		}

		///<inheritdoc/>
		override protected bool IsCustomPlaneToleration(TVertex target)
		{
			return target.Configuration.DragConfiguration.TolerationBehavior.IsCustomPlaneTolerationForPoint();
		}

		///<inheritdoc/>
		override protected bool IsDefaultPlaneToleration(TVertex target)
		{
			return target.Configuration.DragConfiguration.TolerationBehavior.IsDefaultPlaneTolerationForPoint();
		}

		///<inheritdoc/>
		override protected bool IsLineToleration(TVertex target)
		{
			return target.Configuration.DragConfiguration.TolerationBehavior.IsLineTolerationForPoint();
		}

		///<inheritdoc/>
		override protected bool SetLineToleration(TVertex target)
		{
			target.Configuration.DragConfiguration.CreateRestrictedTolerationBehavior().RestrictedPointHandleTolerationType = RestrictedTolerationTypes.Line;
			return true;
		}

		///<inheritdoc/>
		override protected bool SetDefaultPlaneToleration(TVertex target)
		{
			// The default and custom plane settings share the Plane type; only the custom case
			// also sets CustomPointReferencePlane.
			target.Configuration.DragConfiguration.CreateRestrictedTolerationBehavior().RestrictedPointHandleTolerationType = RestrictedTolerationTypes.Plane;
			return true;
		}

		///<inheritdoc/>
		override protected bool Set3DToleration(TVertex target)
		{
			target.Configuration.DragConfiguration.Set3DToleration();
			return true;
		}

		///<inheritdoc/>
		override protected void SetCustomPlaneToleration(TVertex target, Plane3 plane)
		{
			var tolerationSetting = target.Configuration.DragConfiguration.CreateRestrictedTolerationBehavior();

			tolerationSetting.RestrictedPointHandleTolerationType = RestrictedTolerationTypes.Plane;
			tolerationSetting.CustomPointReferencePlane = plane;
		}

		///<inheritdoc/>
		override protected void OnTolerationBehaviorChanged(TVertex target, PointTolerationTypes tolerationTypes)
		{
			// All vertices of the polygon are refreshed, not just the target, before
			// base.OnTolerationBehaviorChanged runs.
			target.Polygon.Vertices
				.ForEach(v => v.UpdateTolerationBehavior());
			base.OnTolerationBehaviorChanged(target, tolerationTypes);
		}
	}
}

/*
 * Base for loop-node contextual tools: subclasses supply the tool type and controls, while by
 * default there is no accelerator key and every accelerator invocation is declined by returning
 * false.
 */
namespace QuavoVan.Common.PolygonManipulation.ContextualTools
{
	using System.Collections.Generic;
	using Tekla.BIM.DirectManipulation.Services.Controls;
	using Tekla.BIM.DirectManipulation.Services.Interaction;
	using Tekla.BIM.DirectManipulation.Services.Localization;
	using Tekla.Common.Geometry;

	public abstract class ToolBase<TNode> :
		IContextualTool<TNode>
		where TNode : LoopNode
	{
		///<inheritdoc/>
		public abstract ContextualToolType ToolType
		{
			get;
		}

		///<inheritdoc/>
		public abstract IEnumerable<ControlBase> CreateNewControls(
			TNode targetNode);

		///<inheritdoc/>
		public virtual Keys? Accelerator
		{
			get
			{
				return null;
			}
		}

		///<inheritdoc/>
		public virtual bool InvokeByAccelerator(LoopNode targetNode, Keys accelerator)
		{
			return false;
		}
	}
}

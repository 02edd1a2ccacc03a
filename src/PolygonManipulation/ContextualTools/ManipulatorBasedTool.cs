/*
 * Base for contextual tools that are also manipulators. Subclasses supply the tool type and the
 * controls; by default there is no accelerator and InvokeByAccelerator returns false.
 */
namespace QuavoVan.Common.PolygonManipulation.ContextualTools;

using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;

public abstract class ManipulatorBasedTool<TNode> : Manipulator, IContextualTool<TNode> where TNode : LoopNode
{
	protected ManipulatorBasedTool(object parent = null) : base(parent)
	{
	}

	public Guid Identifier { get; set; }

	public abstract ContextualToolType ToolType { get; }

	public virtual Keys? Accelerator => null;

	public abstract IEnumerable<ControlBase> CreateNewControls(TNode targetNode);

	/// <summary>
	/// Takes a LoopNode, not TNode, so overrides must cope with any node.
	/// </summary>
	public virtual bool InvokeByAccelerator(LoopNode targetNode, Keys accelerator)
	{
		return false;
	}
}

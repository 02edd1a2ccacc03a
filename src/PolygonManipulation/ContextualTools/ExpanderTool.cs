/*
 * Groups several contextual tools behind one collapsible control; the class is itself the list of
 * child tools. CreateNewControls concatenates each child's controls, in list order, into a single
 * ControlExpander. When a session is set, the expanded state is saved and restored under a fixed
 * identifier.
 */
namespace QuavoVan.Common.PolygonManipulation.ContextualTools;

using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.BIM.DirectManipulation.Services.Session;

public class ExpanderTool : List<IContextualTool<LoopNode>>, IContextualTool<LoopNode>
{
	/// <summary>
	/// Static, so every ExpanderTool instance uses the same session key.
	/// </summary>
	private static readonly Guid Identifier = new("ec04164d-d850-076c-90d3-af6064c8bc19");

	private readonly LocalizedString tooltip;

	public ExpanderTool(LocalizedString tooltip, params IContextualTool<LoopNode>[] tools)
	{
		this.tooltip = tooltip;

		// A null array leaves the list empty, giving an expander with no content.
		if (tools != null)
			AddRange(tools);
	}

	public Keys? Accelerator => null;
	public ContextualToolType ToolType => ContextualToolType.Appearance;
	public ISession ContextualSession { get; set; }

	public IEnumerable<ControlBase> CreateNewControls(LoopNode targetNode)
	{
		// ToArray enumerates every child's controls at once, so deferred child builders such as
		// ChamferPropertiesTool run at this point.
		var expander = new ControlExpander(this.SelectMany(tool => tool.CreateNewControls(targetNode)).Cast<IControl>().ToArray())
		{
			Tooltip = tooltip
		};

		// enable storage and restoration of the expanded state of the field whenever user reselects the toolbar element
		if (ContextualSession is not null)
		{
			// Hands the session a setter and a getter for the expander's IsExpanded state.
			ContextualSession.Start(Identifier,
				isExpanded => { expander.IsExpanded = isExpanded; },
				() => expander.IsExpanded);
		}

		yield return expander;
	}

	/// <summary>
	/// Has no accelerator, so it never handles a key.
	/// </summary>
	public bool InvokeByAccelerator(LoopNode targetNode, Keys accelerator)
	{
		return false;
	}
}

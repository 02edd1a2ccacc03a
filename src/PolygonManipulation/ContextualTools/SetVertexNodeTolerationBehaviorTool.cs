namespace QuavoVan.Common.PolygonManipulation.ContextualTools
{
	/// <summary>
	/// Implements a contextual tool to set the toleration behavior for a loop node.
	/// </summary>
	public sealed class SetVertexNodeTolerationBehaviorTool : SetVertexTolerationBehaviorTool<LoopVertex>
	{
	}
}

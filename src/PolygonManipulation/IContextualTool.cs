/*
 * Contract for tools attached to loop nodes: each reports its kind and optional shortcut key, and
 * can run from that key.
 */
using System.Collections.Generic;
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using QuavoVan.Common.PolygonManipulation.ContextualTools;

namespace QuavoVan.Common.PolygonManipulation
{
    public interface IContextualTool
    {
        /// <summary>
        /// Null means the tool has no shortcut key.
        /// </summary>
        Keys? Accelerator { get; }

        ContextualToolType ToolType { get; }

        bool InvokeByAccelerator(LoopNode targetNode, Keys accelerator);
    }

    /// <summary>
    /// Contravariant in TNode, so a tool for any LoopNode can serve where a tool for a derived node
    /// is expected.
    /// </summary>
    public interface IContextualTool<in TNode> : IContextualTool where TNode : LoopNode
    {
        IEnumerable<ControlBase> CreateNewControls(TNode targetNode);
    }
}

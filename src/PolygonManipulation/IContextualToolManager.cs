/*
 * Contract for a registry of contextual tools, kept in lists by the node type they target and
 * enumerable as one sequence of every tool.
 */
using System.Collections.Generic;
using QuavoVan.Common.PolygonManipulation.ContextualTools;

namespace QuavoVan.Common.PolygonManipulation
{
    public interface IContextualToolManager : IEnumerable<IContextualTool>
    {
        IList<IContextualTool<LoopNode>> Common { get; }

        IList<IContextualTool<OpenLoopEndVertex>> EndVertex { get; }

        IList<IContextualTool<LoopSegment>> Segment { get; }

        IList<IContextualTool<LoopComplexSegment>> ComplexSegment { get; }

        IList<IContextualTool<LoopVertex>> Vertex { get; }

        /// <summary>
        /// TNode names the node type the tool targets, matching the typed lists above.
        /// </summary>
        void Add<TNode>(IContextualTool<TNode> tool) where TNode : LoopNode;

        void Remove<TTool>();

        /// <summary>
        /// Removes tools by their flag kind rather than by class.
        /// </summary>
        void Remove(ContextualToolType toolType);

        void Clear();
    }
}

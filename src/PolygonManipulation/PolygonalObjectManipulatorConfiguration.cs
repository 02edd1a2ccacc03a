using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tekla.BIM.Collections;
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.Toolkit;
using QuavoVan.Common.PolygonManipulation.ContextualTools;

namespace QuavoVan.Common.PolygonManipulation
{
    /// <summary>
    /// Provides the configuration for polygonal object manipulation;
    /// </summary>
    public sealed class PolygonalObjectManipulatorConfiguration : ILoopNodeConfiguration, IContextualToolManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonalObjectManipulatorConfiguration"/> class.
        /// </summary>
        public PolygonalObjectManipulatorConfiguration()
        {
            this.Common = new List<IContextualTool<LoopNode>>();
            this.EndVertex = new List<IContextualTool<OpenLoopEndVertex>>();
            this.Segment = new List<IContextualTool<LoopSegment>>();
            this.Vertex = new List<IContextualTool<LoopVertex>>();
            this.ComplexSegment = new List<IContextualTool<LoopComplexSegment>>();
            this.EnabledHandleTypes = LoopNodeTypes.Point | LoopNodeTypes.Segment | LoopNodeTypes.EndPoint | LoopNodeTypes.InsertionPoint;
            this.DimensionsConfiguration = new NodeDimensionsConfiguration();
            this.DragConfiguration = new NodeDragConfiguration();
        }

        /// <summary>
        /// Gets the collection of contextual tools for nodes.
        /// </summary>
        public IList<IContextualTool<LoopNode>> Common { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show direction graphic for the polygon manipulator.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show direction graphic; otherwise, <c>false</c>.
        /// </value>
        public bool ShowDirectionGraphic { get; set; }

        /// <summary>
        /// Gets the collection of contextual tools for end vertex nodes.
        /// </summary>
        public IList<IContextualTool<OpenLoopEndVertex>> EndVertex { get; private set; }

        /// <summary>
        /// Gets the collection of contextual tools for segment nodes.
        /// </summary>
        public IList<IContextualTool<LoopSegment>> Segment { get; private set; }

        /// <summary>
        /// Gets the collection of contextual tools for complex segment nodes.
        /// </summary>
        public IList<IContextualTool<LoopComplexSegment>> ComplexSegment { get; private set; }

        /// <summary>
        /// Gets the collection of contextual tools for vertex nodes.
        /// </summary>
        public IList<IContextualTool<LoopVertex>> Vertex { get; private set; }

        /// <summary>
        /// Gets or sets the enabled handle types.
        /// </summary>
        public LoopNodeTypes EnabledHandleTypes { get; set; }

        /// <summary>
        /// Gets the dimensions configuration.
        /// </summary>
        public NodeDimensionsConfiguration DimensionsConfiguration { get; private set; }

        /// <summary>
        /// Gets the drag configuration.
        /// </summary>
        public NodeDragConfiguration DragConfiguration { get; private set; }

        /// <summary>
        /// Gets or sets the handle's appearance.
        /// </summary>
        public HandleAppearanceType HandleAppearance { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether allow the polygon removing.
        /// </summary>
        public bool AllowPolygonDelete { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to allow CTRL+drag-copying.
        /// </summary>
        public bool AllowCtrlDragCopy { get; set; }

        /// <summary>
        /// Gets the tools.
        /// </summary>
        private IEnumerable<IContextualTool> Tools
        {
            get
            {
                // Tool order here sets the order in which tools are attached and enumerated:
                // segment, end vertex, complex segment, vertex, common.
                return this.Segment.Concat<IContextualTool>(this.EndVertex).Concat(this.ComplexSegment).Concat(this.Vertex).Concat(this.Common);
            }
        }

        /// <summary>
        /// Gets the contextual tools for the selected node type, if available
        /// </summary>
        /// <param name="node">The node.</param>
        public IEnumerable<ControlBase> GetContextualToolsFor(LoopNode node)
        {
            IEnumerable<ControlBase> itemControls;
            // LoopSegment is checked before the other types; any node that matches none of them is
            // cast to LoopVertex and throws if it is not one.
            if (node is LoopSegment)
            {
                itemControls = this.Segment.SelectMany(tool => tool.CreateNewControls((LoopSegment)node));
            }
            else if (node is OpenLoopEndVertex)
            {
                itemControls = this.EndVertex.SelectMany(tool => tool.CreateNewControls((OpenLoopEndVertex)node));
            }
            else if (node is LoopComplexSegment)
            {
                itemControls = this.ComplexSegment.SelectMany(tool => tool.CreateNewControls((LoopComplexSegment)node));
            }
            else
            {
                itemControls = this.Vertex.SelectMany(tool => tool.CreateNewControls((LoopVertex)node));
            }

            foreach (var itemControl in itemControls)
            {
                yield return itemControl;
            }

            // Common tools always follow the type-specific controls, for every node type.
            var commonControls = this.Common.SelectMany(tool => tool.CreateNewControls(node));
            foreach (var commonControl in commonControls)
            {
                yield return commonControl;
            }
        }

        /// <summary>
        /// Adds a the specified tool;
        /// </summary>
        public void Add<TNode>(IContextualTool<TNode> tool) where TNode : LoopNode
        {
            // Matching is on the exact generic type argument, so a tool added as a subtype or an
            // unknown type is only traced as an error and not stored.
            if (typeof(TNode) == typeof(OpenLoopEndVertex))
            {
                this.EndVertex.Add((IContextualTool<OpenLoopEndVertex>)tool);
            }
            else if (typeof(TNode) == typeof(LoopVertex))
            {
                this.Vertex.Add((IContextualTool<LoopVertex>)tool);
            }
            else if (typeof(TNode) == typeof(LoopSegment))
            {
                this.Segment.Add((IContextualTool<LoopSegment>)tool);
            }
            else if (typeof(TNode) == typeof(LoopComplexSegment))
            {
                this.ComplexSegment.Add((IContextualTool<LoopComplexSegment>)tool);
            }
            else if (typeof(TNode) == typeof(LoopNode))
            {
                this.Common.Add((IContextualTool<LoopNode>)tool);
            }
            else
            {
                Trace.TraceError("Attempting to add unsupported contextual toleration tool: " + tool);
            }
        }

        /// <summary>
        /// Removes the instance of the specified tool type;
        /// </summary>
        public void Remove<TTool>()
        {
            this.RemoveTools(tool => tool is TTool);
        }

        /// <summary>
        /// Removes the instance of the specified tool type;
        /// </summary>
        public void Remove(ContextualToolType toolType)
        {
            // HasFlag matches any tool whose type flags include every flag in toolType.
            this.RemoveTools(tool => tool is IContextualTool && ((IContextualTool)tool).ToolType.HasFlag(toolType));
        }

        /// <summary>
        /// Removes all of the configured tools;
        /// </summary>
        public void Clear()
        {
            // Manipulator tools are disposed before the lists are emptied, because they cannot be
            // reached once cleared.
            this.Tools.OfType<Manipulator>().ForEach(m => m.Dispose());
            this.Common.Clear();
            this.Vertex.Clear();
            this.EndVertex.Clear();
            this.Segment.Clear();
            this.ComplexSegment.Clear();
        }

        /// <summary>
        /// This method definict a way for the configuration to attach all the contextual tools (manipulators) and register them into the manipulator service.
        /// </summary>
        /// <param name="manipulatorManager">Manipulator manager, who receives the manipulators into it.</param>
        public void Attach(IManipulatorService manipulatorManager)
        {
            if (manipulatorManager == null)
            {
                throw new System.ArgumentNullException("manipulatorManager");
            }

            // Attach all manipulators in all tools to given manager
            foreach (var manipulator in this.Tools.OfType<Manipulator>())
            {
                manipulatorManager.Attach(manipulator);
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A <see cref="System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
        public IEnumerator<IContextualTool> GetEnumerator()
        {
            return this.Tools.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private static void RemoveTools<TNodeType>(ICollection<IContextualTool<TNodeType>> tools, System.Func<object, bool> predicate) where TNodeType : LoopNode
        {
            IContextualTool<TNodeType> found;
            // Each match is disposed and removed before the next search, so the collection is
            // never changed while it is being enumerated.
            while (tools.Any(predicate, out found))
            {
                var disposable = found as System.IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }

                tools.Remove(found);
            }

            // Composite tools that are lists are searched too, and an emptied composite is
            // dropped; a snapshot is iterated because tools can be removed in the loop.
            foreach (var tool in tools.ToArray())
            {
                // Tools contains multiple tools
                var subToolCollection = tool as IList;
                if (subToolCollection != null)
                {
                    var foundTools = subToolCollection.OfType<IContextualTool<TNodeType>>().Where(t => predicate(t)).ToArray();
                    foundTools.OfType<System.IDisposable>().ForEach(m => m.Dispose());
                    subToolCollection.RemoveRange(foundTools);
                    if (subToolCollection.Count == 0)
                    {
                        tools.Remove(tool);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the tools matching the predicate from all of the tool collections;
        /// </summary>
        private void RemoveTools(System.Func<object, bool> predicate)
        {
            RemoveTools(this.Common, predicate);
            RemoveTools(this.Vertex, predicate);
            RemoveTools(this.EndVertex, predicate);
            RemoveTools(this.Segment, predicate);
            RemoveTools(this.ComplexSegment, predicate);
        }
    }
}
